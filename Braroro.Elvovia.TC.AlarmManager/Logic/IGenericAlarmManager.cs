using Braroro.Elvovia.TC.Libs.DataModels;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.AlarmManager.Logic
{
    /// <summary>
    /// Two entry points: one for a batch already grouped under a single asset type, one for mixed
    /// alarms each tagged with its own type.
    /// </summary>
    public interface IGenericAlarmManager
    {
        /// <summary>
        /// Manage a list of alarms for a specific asset type
        /// </summary>
        /// <param name="assetAlarms">List of alarms</param>
        /// <param name="type">AssetType of the object</param>
        void ManageAlarms(AssetAlarms assetAlarms, AssetType type);

        /// <summary>
        /// Manage a list of alarms
        /// If alarms come with AssetType, this method sorts them, then manages them
        /// </summary>
        /// <param name="alarms">List of alarms and their AssetType</param>
        void ManageAlarms((Alarm, AssetType)[] alarms);
    }
}
