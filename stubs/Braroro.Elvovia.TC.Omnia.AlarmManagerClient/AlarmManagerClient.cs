// Stand-in for the platform library Braroro.Elvovia.TC.Omnia.AlarmManagerClient: replaces the client of the
// alarm manager with a reader of the alarm store stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.DataLayer.Alarms;
using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.Omnia.AlarmManagerClient
{
    public interface IAlarmManagerClient
    {
        /// <summary>
        /// The asset's open alarms, each ended at the given time.
        /// </summary>
        IEnumerable<Alarm> GetAlarmsToCloseCurrentOpenedAlarms(string assetUid, DateTime time);
    }

    public class AlarmManagerClient : IAlarmManagerClient
    {
        private readonly FileAlarmAgent alarmStore;

        public AlarmManagerClient(FileAlarmAgent alarmStore)
        {
            this.alarmStore = alarmStore ?? throw new ArgumentNullException(nameof(alarmStore));
        }

        public IEnumerable<Alarm> GetAlarmsToCloseCurrentOpenedAlarms(string assetUid, DateTime time)
        {
            var alarms = alarmStore.SelectOpen(assetUid).ToList();
            alarms.ForEach(a => a.EndTime = time);
            return alarms;
        }
    }
}
