/*
 * Declares a store of alarms that can be set singly or in bulk, then listed, cleared and flushed.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.DataModels;

namespace SurvisionAdapter.Logic
{
    public interface IAlarmCache
    {
        void SetAlarm(Alarm alarm);
        void SetAlarms(IEnumerable<Alarm> alarms);
        IEnumerable<Alarm> GetAllCurrentAlarms();
        void Clear();
        void Flush();

    }
}
