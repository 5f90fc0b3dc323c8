// Stand-in for the platform library Braroro.Elvovia.TC.Libs.DataLayer.Alarms: replaces its alarm data access.
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.Libs.DataLayer.Alarms
{
    public interface IAlarmAgent
    {
        /// <summary>
        /// The asset's stored alarms that are open or ended no earlier than the given seconds ago.
        /// </summary>
        IEnumerable<Alarm> Select(AssetType type, string assetUid, int seconds);

        /// <summary>
        /// The alarm definitions for the asset type and code.
        /// </summary>
        IEnumerable<Alarm> Select(AssetType type, string assetUid, string code);

        IEnumerable<Parameter> SelectParameter(AssetType type, int alarmId);

        /// <summary>
        /// Gives the alarm's definition an id and returns it.
        /// </summary>
        Alarm InsertAlarmId(AssetType type, Alarm alarm);

        /// <summary>
        /// Stores the alarm under the definition its Id names; returns it with its own new id.
        /// </summary>
        Alarm InsertAlarmInstances(AssetType type, Alarm alarm);

        bool InsertParameter(AssetType type, Alarm alarm);

        bool UpdateEndTime(AssetType type, Alarm alarm);

        /// <summary>
        /// Stores the alarm's end time and counts one more occurrence.
        /// </summary>
        bool UpdateCount(AssetType type, Alarm alarm);

        /// <summary>
        /// Marks the alarm blocked when its definition is.
        /// </summary>
        bool TryUpdateBlockedAlarm(AssetType type, Alarm alarm);

        /// <summary>
        /// Stores every alarm of the snapshot as it comes.
        /// </summary>
        bool Insert(AlarmCollection alarms);
    }
}
