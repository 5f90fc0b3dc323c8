/*
 * Runs a timed health check of detection units. On each tick it pings every unit in the detectors
 * cache. Each ping result drives the diagnostic statuses and alarms of that unit and of its
 * associated traffic detectors. Ping completions call DetectionUnitStatusRetrieved, which
 * publishes the unit status, records it for each detector in the shared status dictionary, maps it
 * to a detector status, publishes that, and reconciles DIAGNOSTIC alarms. New and closing alarms
 * are gathered in the alarm cache and flushed once per tick after all pings finish, and nothing
 * runs unless the config is enabled.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using SurvisionAdapter.Config;
using SurvisionAdapter.Logic;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.PubSub;
using Braroro.Elvovia.TC.Omnia.Adapters.Utils;
using Braroro.Elvovia.TC.Omnia.AlarmManagerClient;
using Clock = Braroro.Elvovia.TC.Libs.Abstractions.Clock;

namespace SurvisionAdapter.Tasks
{
    internal class DiagnosticTask : HostedServiceBase
    {
        /// <summary>
        /// Alarm code that marks an alarm as one of this task's; both alarm lookups below match
        /// open alarms on this code.
        /// </summary>
        private const string DIAGNOSTIC_ALARM_CODE = "DIAGNOSTIC";
        private const string DIAGNOSTIC_ALARM_DESCRIPTION = "Generic DIAGNOSTIC Alarm";
        /// <summary>
        /// Key of the single parameter on each diagnostic alarm; its value holds a traffic-detector
        /// status name, which closing compares with the current status.
        /// </summary>
        private const string DIAGNOSTIC_ALARM_DETAILS = "Details";

        private readonly IMessageBroker messageBroker;
        private readonly IAlarmCache alarmCache;
        private readonly IDiagnosticTaskConfig config;
        private readonly IAlarmManagerClient alarmManagerClient;
        private readonly IDetectorsCache detectorsCache;

        /// <summary>
        /// Shared with the constructor's caller; this task writes the latest unit status under the
        /// Uid of each detector associated with that unit.
        /// </summary>
        private readonly ConcurrentDictionary<string, WellKnownDetectionUnitStatusType> detectionUnitStatusCache;

        /// <summary>
        /// Serializes alarm reconciliation across ping callbacks of this instance, so one
        /// callback's close, check and open steps for a detector do not interleave with another
        /// callback's.
        /// </summary>
        private readonly object locker = new object();

        public DiagnosticTask(IMessageBroker messageBroker, IDiagnosticTaskConfig config, IDetectorsCache detectorsCache, IAlarmManagerClient alarmManagerClient, IAlarmCache alarmCache, ConcurrentDictionary<string, WellKnownDetectionUnitStatusType> detectionUnitStatusCache)
        {
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.detectorsCache = detectorsCache ?? throw new ArgumentNullException(nameof(detectorsCache));

            this.detectionUnitStatusCache = detectionUnitStatusCache ?? throw new ArgumentNullException(nameof(detectionUnitStatusCache));

            this.alarmManagerClient = alarmManagerClient ?? throw new ArgumentNullException(nameof(alarmManagerClient));

            this.alarmCache = alarmCache ?? throw new ArgumentNullException(nameof(alarmCache));
        }

        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // When disabled, no timer starts, so OnTimerElapsed never runs and no statuses or
            // alarms are produced.
            if (config.Enabled == false)
                return Task.CompletedTask;

            // The broker takes the class name, DiagnosticTask, before any tick can send through
            // it.
            messageBroker.Name = GetType().Name;

            // Ticks of this timer are handled by OnTimerElapsed below.
            StartTimer(config.Timer);

            return Task.CompletedTask;
        }

        protected override void OnTimerElapsed(object state)
        {
            // With the adapter cache off, units and detectors are reloaded on every tick; with it
            // on, whatever the cache already holds is used.
            if (config.EnableAdapterCache == false)
            {
                detectorsCache.LoadDetectionUnits();
                detectorsCache.LoadTrafficDetectors();
            }

            var devices = detectorsCache.GetDetectorUnits();

            if (!devices.Any())
            {
                Logger.Info("No detector units found");
                return;
            }

            Logger.Info("Work has been started...");

            var pings = new List<Task>();
            for (var i = 0; i < devices.Length; ++i)
            {
                Logger.Debug($"[{i + 1}/{devices.Length}] Getting diagnostic info of detection unit {devices[i].asset.Uid}");

                // IPAddress.Parse throws on a malformed address string, and nothing here catches
                // it, so the tick ends before WaitAll and Flush while pings that already started
                // keep running.
                var pinger = new Pinger(IPAddress.Parse(devices[i].ipAddress), devices[i].asset, 4000);
                // The handler is attached before SendAsync starts, so even a fast result reaches
                // DetectionUnitStatusRetrieved.
                pinger.StatusRetrieved += DetectionUnitStatusRetrieved;
                pings.Add(pinger.SendAsync());
            }

            // The flush waits for every ping and its callback, so the alarms set in this round
            // are part of this flush.
            Task.WaitAll(pings.ToArray());
            alarmCache.Flush();

            Logger.Info("Work done.");
        }

        private void DetectionUnitStatusRetrieved(PingerStatus pingStatus, Asset detectionUnit)
        {
            try
            {
                // Only reachability is judged: Reachable gives Running, and every other pinger
                // status gives Dead.
                WellKnownDetectionUnitStatusType diagnosticDetUnitStatus = (pingStatus == PingerStatus.Reachable) ? WellKnownDetectionUnitStatusType.Running : WellKnownDetectionUnitStatusType.Dead;

                SendDiagnosticStatus(diagnosticDetUnitStatus, detectionUnit, AssetType.DetectionUnit);

                // Detectors are looked up by the unit's Id, while statuses and alarms are keyed by
                // Uid.
                var detectors = detectorsCache.GetAssociatedDetectors(detectionUnit.Id);

                if (detectors.Any())
                {
                    foreach (var detector in detectors)
                    {
                        detectionUnitStatusCache.AddOrUpdate(detector.Uid, diagnosticDetUnitStatus);

                        WellKnownTrafficDetectorStatusType trafficDetStatus = WellKnownTrafficDetectorStatusType.WellKnownTrafficDetectorStatusErrUnknown;

                        // Because the unit status here is only Running or Dead, this maps to Ok or
                        // ErrInterfaceDef; for example, an unreachable unit with two detectors
                        // yields two ErrInterfaceDef statuses and two alarm checks.
                        switch (diagnosticDetUnitStatus)
                        {
                            case WellKnownDetectionUnitStatusType.Dead:
                                trafficDetStatus = WellKnownTrafficDetectorStatusType.WellKnownTrafficDetectorStatusErrInterfaceDef;
                                break;
                            case WellKnownDetectionUnitStatusType.Default:
                                trafficDetStatus = WellKnownTrafficDetectorStatusType.WellKnownTrafficDetectorStatusErrUnknown;
                                break;
                            case WellKnownDetectionUnitStatusType.Running: trafficDetStatus = WellKnownTrafficDetectorStatusType.WellKnownTrafficDetectorStatusOk;
                                break;
                            default:
                                trafficDetStatus = WellKnownTrafficDetectorStatusType.WellKnownTrafficDetectorStatusErrUnknown;
                                break;
                        }

                        SendDetectorDiagnosticStatus(trafficDetStatus, detector, AssetType.TrafficDetector);
                    }
                }
                else
                    Logger.Warn("Detectors not found for detection unit " + detectionUnit.Uid);
            }
            catch (Exception ex)
            {
                // Any exception, including one from the alarm lookups, is logged and not rethrown;
                // detectors after the failing one are skipped in this round.
                Logger.Warn($"Unable to send diagnostic (and/or alarms): {ex}");
            }
        }

        private void SendDiagnosticStatus(WellKnownDetectionUnitStatusType status, Asset asset, AssetType assetType)
        {
            Logger.Debug($"Sending diagnostic status {status} to {assetType} with UID {asset.Uid}");

            // A one-item collection whose two timestamps are UTC from separate Clock.Now reads;
            // the status enum goes out as its integer value.
            var diagnostic = new DiagnosticStatusCollection
            {
                Items = new List<DiagnosticStatus>()
                {
                    new DiagnosticStatus
                    {
                        AssociatedAsset = asset.Uid,
                        StatusTime = Clock.Now.ToUniversalTime(),
                        LastUpdateTime = Clock.Now.ToUniversalTime(),
                        Status = (int) status
                    }
                }
            };

            Logger.Debug($"Sending diagnostic status: {status}");

            // A failed send is only logged and not retried, so the next tick's ping is the next
            // chance to publish.
            if (!messageBroker.Send(config.DiagnosticStatusQueue, diagnostic))
                Logger.Warn("Current diagnostic status has not been sent");
        }

        private void SendDetectorDiagnosticStatus(WellKnownTrafficDetectorStatusType status, Asset asset, AssetType assetType)
        {
            Logger.Debug($"Sending diagnostic status {status} to {assetType} with UID {asset.Uid}");

            var diagnostic = new DiagnosticStatusCollection
            {
                Items = new List<DiagnosticStatus>()
                {
                    new DiagnosticStatus
                    {
                        AssociatedAsset = asset.Uid,
                        StatusTime = Clock.Now.ToUniversalTime(),
                        LastUpdateTime = Clock.Now.ToUniversalTime(),
                        Status = (int) status
                    }
                }
            };

            Logger.Debug($"Sending diagnostic status: {status}");

            if (!messageBroker.Send(config.DiagnosticStatusQueue, diagnostic))
                Logger.Warn("Current diagnostic status has not been sent");

            lock (locker)
            {
                CloseAllDiagnosticAlarmsDifferentThanCurrent(asset, status);

                // Stale diagnostic alarms are closed first, and only then is a new one opened, unless
                // one for the same fault is already open. A healthy detector therefore ends up with
                // no open diagnostic alarm.
                if (status != WellKnownTrafficDetectorStatusType.WellKnownTrafficDetectorStatusOk
                    && !alarmManagerClient.GetAlarmsToCloseCurrentOpenedAlarms(asset.Uid, Clock.Now)
                        .Any(x => x.Code == DIAGNOSTIC_ALARM_CODE
                                  && x.Parameters.Any(p => p.Key.Equals(DIAGNOSTIC_ALARM_DETAILS) && p.Value.Equals(WellKnownTrafficDetectorStatusType.WellKnownTrafficDetectorStatusErrInterfaceDef.ToString()))))
                    OpenAlarm(asset, WellKnownTrafficDetectorStatusType.WellKnownTrafficDetectorStatusErrInterfaceDef.ToString());
            }
        }

        /// <summary>
        /// Queues a new open alarm with a fresh Uid and no EndTime in the alarm cache; it becomes
        /// part of the Flush at the end of the tick.
        /// </summary>
        internal void OpenAlarm(Asset device, string alarmDetails)
        {
            alarmCache.SetAlarm(new Alarm
            {
                Uid = Guid.NewGuid().ToString(),
                AssociatedAsset = device.Uid,
                Code = DIAGNOSTIC_ALARM_CODE,
                Description = DIAGNOSTIC_ALARM_DESCRIPTION,
                StartTime = Clock.Now.ToUniversalTime(),
                EndTime = null,
                ExternalId = device.ExternalId,
                Parameters = new List<Parameter>
                {
                    new Parameter
                    {
                        Key = DIAGNOSTIC_ALARM_DETAILS,
                        Value = alarmDetails
                    }
                }
            });

            Logger.Info($"Alarm detector diagnostic added to {device.Type} Id={device.Id} Uid={device.Uid}");
        }

        private void CloseAllDiagnosticAlarmsDifferentThanCurrent(Asset device, WellKnownTrafficDetectorStatusType deviceStatus)
        {
            // Selects the device's open DIAGNOSTIC alarms whose Details value differs from the
            // current status name; for example, an alarm with ErrInterfaceDef details is selected
            // when the status is Ok. First throws if a DIAGNOSTIC alarm has no Details parameter,
            // and the callback's catch then logs it.
            var alarmsToClose = alarmManagerClient.GetAlarmsToCloseCurrentOpenedAlarms(device.Uid, Clock.Now)
                .Where(x => x.Code == DIAGNOSTIC_ALARM_CODE
                            && !x.Parameters.First(p => p.Key.Equals(DIAGNOSTIC_ALARM_DETAILS)).Value.Equals(deviceStatus.ToString()));

            if (!alarmsToClose.Any())
                return;

            // The selected alarms go into the alarm cache to be flushed with the rest of the
            // tick's alarms.
            alarmCache.SetAlarms(alarmsToClose);

            Logger.Debug($"{alarmsToClose.Count()} Diagnostic Alarms closed to device Id=" + device.Id);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The injected broker is disposed together with this task, so this task owns it.
            if (disposing)
                messageBroker?.Dispose();
        }
    }
}
