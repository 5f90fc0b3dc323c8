/*
 * Reconciles one asset's incoming alarm snapshot with the alarms held by the alarm agent. An
 * incoming alarm matches a stored one when Utils.IsSameAlarm holds and the parameters are equal.
 * Depending on the end times, each incoming alarm then closes, reopens or leaves its stored match,
 * or goes to ValidateOpenAlarm when nothing matches. After the loop, every stored alarm with no
 * matching still-open entry in the snapshot is closed at Clock.Now. Inserts go through
 * InsertAlarm, which requires an existing alarm of the same code, merges that alarm's parameters
 * and writes the instance and the parameters that remain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using Braroro.Elvovia.TC.AlarmManager.Config;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.DataLayer.Alarms;

namespace Braroro.Elvovia.TC.AlarmManager.Logic
{
    public class GenericAlarmManager : IGenericAlarmManager
    {
        private readonly IAlarmAgent alarmAgent;
        private readonly IInformationFromParameter informationFromParameter;
        private readonly IAlarmManagerConfig config;

        public GenericAlarmManager(IAlarmAgent alarmAgent, IInformationFromParameter informationFromParameter, IAlarmManagerConfig config)
        {
            this.informationFromParameter = informationFromParameter ?? throw new ArgumentNullException(nameof(informationFromParameter));
            this.alarmAgent = alarmAgent ?? throw new ArgumentNullException(nameof(alarmAgent));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// Groups flat (alarm, type) pairs by AssociatedAsset and takes the type from each group's
        /// first pair; e.g. two pairs for asset A and one for B give two calls to the overload
        /// below.
        /// </summary>
        public void ManageAlarms((Alarm, AssetType)[] alarms)
        {
            var groupedAlarms = alarms.GroupBy(a => a.Item1.AssociatedAsset);
            foreach (var alarmArray in groupedAlarms)
            {
                ManageAlarms(
                    new AssetAlarms
                    {
                        Alarms = alarmArray.Select(a => a.Item1),
                        AssetUid = alarmArray.Key
                    },
                    alarmArray.First().Item2);
            }
        }

        public void ManageAlarms(AssetAlarms assetAlarms, AssetType type)
        {
            foreach (Alarm alarm in assetAlarms.Alarms)
            {
                // Re-read for every incoming alarm, so each alarm sees the inserts and updates
                // made for the alarms before it; the bounce period is passed as the agent's third
                // argument.
                List<Alarm> currentActiveAlarms = alarmAgent.Select(type, assetAlarms.AssetUid, config.AlarmBouncePeriodInSeconds).ToList();
                try
                {
                    if (currentActiveAlarms == null)
                    {
                        ValidateOpenAlarm(alarm, type);
                        continue;
                    }
                    bool isOnCurrentList = false;
                    foreach (Alarm currentActiveDatabaseAlarm in currentActiveAlarms)
                    {
                        if (Utils.IsSameAlarm(currentActiveDatabaseAlarm, alarm))
                        {
                            // Stored parameters are loaded only for rows whose code and
                            // description already match, so the extra query is avoided for the
                            // others.
                            currentActiveDatabaseAlarm.Parameters = alarmAgent.SelectParameter(type, currentActiveDatabaseAlarm.Id).ToList();
                            if (alarm.Parameters.AreParametersEquals(currentActiveDatabaseAlarm.Parameters))
                            {
                                isOnCurrentList = true;
                                // An incoming end time on a stored alarm that is still open closes
                                // it with that end time, and no further stored rows are examined.
                                if (alarm.EndTime != null && currentActiveDatabaseAlarm.EndTime == null)
                                {
                                    /*update end time because is closing*/
                                    CloseAlarm(currentActiveDatabaseAlarm, alarm.EndTime.Value, type);
                                    break;
                                }
                                // Nothing is written when the incoming alarm already ended, or the
                                // stored one is open or ends in the future; the match still
                                // counts, so no insert follows.
                                if ((alarm.EndTime != null && alarm.EndTime <= Clock.Now) || currentActiveDatabaseAlarm.EndTime == null || currentActiveDatabaseAlarm.EndTime >= Clock.Now)
                                {
                                    /*already close or reopen before bounce_delay_ms exceed*/
                                    break;
                                }
                                else
                                {
                                    /*reopening for now*/
                                    currentActiveDatabaseAlarm.EndTime = alarm.EndTime;
                                    // Reached only when the stored end time is already past and
                                    // the incoming one is null or in the future. For example, a
                                    // stored end 10 s ago with an open incoming alarm clears the
                                    // end time to null and writes it back through UpdateCount.
                                    if (alarmAgent.UpdateCount(type, currentActiveDatabaseAlarm))
                                        Logger.Debug("update for reopenAlarm on alarm " + JsonSerializer.Serialize(currentActiveDatabaseAlarm) + " by alarm cmd " + JsonSerializer.Serialize(alarm));
                                    else
                                        Logger.Warn("warning the update for reopenAlarm fails " + JsonSerializer.Serialize(currentActiveDatabaseAlarm) + " by alarm cmd " + JsonSerializer.Serialize(alarm));
                                    break;
                                }
                            }
                        }
                    }
                    // No stored row matched on code, description and parameters, so the alarm is
                    // treated as new.
                    if (isOnCurrentList == false)
                    {
                        Logger.Debug("ValidateOpenAlarm because new: " + "\n " + JsonSerializer.Serialize(alarm) + " currentActiveAlarms: \n " + JsonSerializer.Serialize(currentActiveAlarms));
                        ValidateOpenAlarm(alarm, type);
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one alarm is logged with the alarm and the stored list, and
                    // processing moves on to the next incoming alarm.
                    Logger.Error($@"Error processing alarm 
                        ALARM:
                        {JsonSerializer.Serialize(alarm)} 
                        CURRENT ACTIVE ALARMS:
                        {JsonSerializer.Serialize(currentActiveAlarms)}
                        EXCEPTION:
                        {ex}");
                }
            }

            /* search if some currentActiveDatabaseAlarm is not in the new snapshoot and close it */
            List<Alarm> currentAlarms = alarmAgent.Select(type, assetAlarms.AssetUid, 0).ToList();
            // Only snapshot alarms with no end time or a future one count as present. An incoming
            // alarm whose end time has already passed therefore does not keep its stored match
            // open.
            List <Alarm> alarmsListFromSnapshoot =
                assetAlarms.Alarms.Where(a => a.EndTime == null || (a.EndTime != null && a.EndTime > Clock.Now)).ToList();

            // Any stored alarm without a present snapshot entry that has the same code,
            // description and parameters is closed with Clock.Now as its end time.
            foreach (Alarm currentAlarm in currentAlarms)
            {
                bool isOnSnapshoot = false;
                foreach (Alarm alarmInSnapshoot in alarmsListFromSnapshoot)
                {
                    if (Utils.IsSameAlarm(alarmInSnapshoot, currentAlarm))
                    {
                        currentAlarm.Parameters = alarmAgent.SelectParameter(type, currentAlarm.Id).ToList();
                        if (currentAlarm.Parameters.AreParametersEquals(alarmInSnapshoot.Parameters))
                        {
                            isOnSnapshoot = true;
                            break;
                        }
                    }
                }

                if (isOnSnapshoot == false)
                {
                    Logger.Debug("Closing alarm because not found in snapshot " + JsonSerializer.Serialize(currentAlarm));
                    CloseAlarm(currentAlarm, Clock.Now, type);
                }
            }
        }

        private void ValidateOpenAlarm(Alarm alarm, AssetType type)
        {
            // An alarm is inserted when it has no end time or its end time is not after now; one
            // whose end time lies in the future is not inserted.
            bool isClosing = (alarm.EndTime != null && alarm.EndTime > Clock.Now);
            if (isClosing == false)
                InsertAlarm(type, alarm);
        }

        /// <summary>
        /// Sets the end time on the passed object before the update, so the caller's copy holds the
        /// new value even if the update reports failure.
        /// </summary>
        private void CloseAlarm(Alarm currentActiveDatabaseAlarm, DateTime endTime, AssetType type)
        {
            currentActiveDatabaseAlarm.EndTime = endTime;
            if (alarmAgent.UpdateEndTime(type, currentActiveDatabaseAlarm))
                Logger.Debug("update the endTime on alarm " + JsonSerializer.Serialize(currentActiveDatabaseAlarm));
            else
                Logger.Error("unable to update EndTime for Uid: " + JsonSerializer.Serialize(currentActiveDatabaseAlarm));
        }

        private bool InsertAlarm(AssetType type, Alarm alarm)
        {
            // Looks up alarms for this asset and code; with none found the incoming alarm is not
            // stored at all.
            IEnumerable<Alarm> alarms = alarmAgent.Select(type, alarm.AssociatedAsset, alarm.Code);
            if (alarms.IsNullOrEmpty())
            {
                return false;
            }

            /*alarm type*/
            Alarm existingAlarm = alarms.FirstOrDefault();
            // The merge keeps the incoming list and overwrites or appends with the existing
            // alarm's parameters, so for a shared parameter type the existing alarm's value wins.
            alarm.Parameters = informationFromParameter.SetParameter(alarm.Parameters, existingAlarm.Parameters);

            int alarmId = existingAlarm.Id;
            // An existing Id of 0 means a new alarm id is created first; a null result stops the
            // insert.
            if (alarmId == 0)
            {
                Alarm insertedAlarmId = alarmAgent.InsertAlarmId(type, alarm);
                if (insertedAlarmId == null)
                    return false;

                alarmId = insertedAlarmId.Id;
            }

            // Ids below 1, whether from the existing alarm or the created one, stop the insert
            // before any instance is written.
            if (alarmId < 1)
                return false;

            alarm.Id = alarmId;
            Alarm result = alarmAgent.InsertAlarmInstances(type, alarm);
            // An instance result that is null or has Id -1 stops the insert; otherwise the
            // instance id replaces the alarm id for the parameter writes that follow.
            if (result == null || result.Id == -1)
                return false;

            alarm.Id = result.Id;

            /* remove parameter of association because not to save */
            alarm = informationFromParameter.RemoveParameter(alarm);

            // The parameter write is skipped when stripping leaves no parameters.
            if (alarm.Parameters.Count > 0)
                alarmAgent.InsertParameter(type, alarm);

            // Called after every successful instance insert, whether or not any parameters were
            // written.
            alarmAgent.TryUpdateBlockedAlarm(type, alarm);

            Logger.Debug("insert Alarm " + JsonSerializer.Serialize(alarm));
            return true;
        }
    }
}
