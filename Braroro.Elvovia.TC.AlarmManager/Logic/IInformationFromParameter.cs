using Braroro.Elvovia.TC.Libs.DataModels;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.AlarmManager.Logic
{
    /// <summary>
    /// Reads, replaces and removes entries in an alarm's parameter list, keyed by
    /// AlarmParameterType.
    /// </summary>
    public interface IInformationFromParameter
    {
        /// <summary>
        /// Returns the required alarm's parameter's value
        /// </summary>
        /// <param name="parameters">List of parameters</param>
        /// <param name="alarmParameterType">type of parameter</param>
        object GetValue(List<Parameter> parameters, AlarmParameterType alarmParameterType);

        /// <summary>
        /// Returns the list of parameters after changing the value of a parameter
        /// </summary>
        /// <param name="oldParameters">List of parameters from the alarm</param>
        /// <param name="newParameters">News parameters to set</param>
        List<Parameter> SetParameter(List<Parameter> oldParameters, List<Parameter> newParameters);

        /// <summary>
        /// Returns the list of parameters after remove a parameter
        /// </summary>
        /// <param name="alarm">Alarm were to remove the parameter</param>
        Alarm RemoveParameter(Alarm alarm);
    }
}
