/*
 * Maps alarm parameter keys to AlarmParameterType and uses that mapping to read, merge and strip
 * parameter lists. Every key goes through GetAlarmParameterType, which falls back to AlarmType for
 * any key that is not a defined member. As a result, all unknown keys share the AlarmType slot
 * when searching, merging or removing.
 */
using System;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.AlarmManager.Logic
{
    public class InformationFromParameter : IInformationFromParameter
    {
        /// <summary>
        /// Scans the whole list without stopping, so when several keys map to the same type the
        /// last one's value is returned; null when none match.
        /// </summary>
        public object GetValue(List <Parameter> parameters, AlarmParameterType alarmParameterType)
        {
            object ret = null;

            for (int index = 0; index < parameters.Count; index++)
            {
                var correctFormatParam = GetAlarmParameterType(parameters[index].Key);
                if (alarmParameterType == correctFormatParam)
                {
                    ret = parameters[index].Value;
                }
            }
            return ret;
        }

        /// <summary>
        /// Mutates and returns the old list when one is given: values of matching types are
        /// overwritten in place, and unmatched new parameters are appended as the same objects.
        /// </summary>
        public List <Parameter> SetParameter(List <Parameter> oldParameters, List <Parameter> newParameters)
        {
            if (oldParameters == null)
            {
                oldParameters = new List <Parameter>();
            }

            if (newParameters == null)
            {
                newParameters = new List <Parameter>();
            }

            for (int index = 0; index < newParameters.Count; index++)
            {
                AlarmParameterType correctFormatParam = GetAlarmParameterType(newParameters[index].Key);
                int                i                  = SearchParameter(oldParameters, correctFormatParam);

                if (i != -1)
                {
                    // Writing the value onto the existing entry keeps one entry per type instead
                    // of adding a second one.
                    oldParameters[i].Value = newParameters[index].Value;

                    // the ovveride piont not to duplicate
                }
                else
                {
                    oldParameters.Add(newParameters[index]);
                }
            }

            return oldParameters;
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries still to be visited; it keeps
        /// AlarmType keys and any key that falls back to AlarmType.
        /// </summary>
        public Alarm RemoveParameter(Alarm alarm)
        {
            if (alarm.Parameters == null)
            {
                return alarm;
            }

            for (int index = alarm.Parameters.Count - 1; index >= 0; index--)
            {
                AlarmParameterType correctFormatParam = GetAlarmParameterType(alarm.Parameters[index].Key);

                if (correctFormatParam != AlarmParameterType.AlarmType)
                {
                    alarm.Parameters.RemoveAt(index);
                }
            }

            return alarm;
        }

        /// <summary>
        /// Returns the index of the last entry of the given type, or -1 when there is none.
        /// </summary>
        private static int SearchParameter(List <Parameter> parameters, AlarmParameterType alarmParameterType)
        {
            int ret = -1;
            for (int index = 0; index < parameters.Count; index++)
            {
                AlarmParameterType correctFormatParam = GetAlarmParameterType(parameters[index].Key);
                if (alarmParameterType == correctFormatParam)
                {
                    ret = index;
                }
            }

            return ret;
        }

        private static AlarmParameterType GetAlarmParameterType(string key)
        {
            AlarmParameterType correctFormatParam;

            // Parsing ignores case; numeric strings that parse but name no defined member are
            // rejected by IsDefined, so for example an undefined number also yields AlarmType.
            if (!Enum.TryParse(key, true, out correctFormatParam) || !Enum.IsDefined(typeof(AlarmParameterType), correctFormatParam))
            {
                return AlarmParameterType.AlarmType;
            }

            return correctFormatParam;
        }
    }
}
