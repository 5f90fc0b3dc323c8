/*
 * Periodically retries delivery of stored transits. On each tick it loads all of them and splits
 * them by measurement time, then by detection unit. For each batch it asks the detectors cache
 * which measurements still need sending. Each non-empty result goes as one MeasurementCollection
 * to the outgoing queue. The batch's stored transits are deleted only when that send reports
 * success, and otherwise they stay for the next tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SurvisionAdapter.Config;
using SurvisionAdapter.DataModel;
using SurvisionAdapter.Logic;
using Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.PubSub;

namespace SurvisionAdapter.Tasks
{
    /// <summary>
    /// Periodic job that resends stored transits that were never delivered, and deletes them only
    /// after a successful send or when nothing of them is left to send.
    /// </summary>
    internal class MeasurementRecoveryTask : HostedServiceBase
    {
        private readonly IMessageBroker messageBroker;
        private readonly IDetectorsCache detectorsCache;
        private readonly IRepository<Transit> transitsRepository;
        private readonly IMeasurementRecoveryTaskConfig config;

        protected Dictionary<int, List<Transit>> transitsCache = new Dictionary<int, List<Transit>>();

        public MeasurementRecoveryTask(IMessageBroker messageBroker, IDetectorsCache detectorsCache, IRepository<Transit> transitsRepository, IMeasurementRecoveryTaskConfig config)
        {
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.detectorsCache = detectorsCache ?? throw new ArgumentNullException(nameof(detectorsCache));

            this.transitsRepository = transitsRepository ?? throw new ArgumentNullException(nameof(transitsRepository));

            this.config = config ?? throw new ArgumentNullException(nameof(config));
        }

        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // When disabled, no timer starts and stored transits are left untouched.
            if (!config.Enabled)
                return Task.CompletedTask;

            StartTimer(config.Timer);

            return Task.CompletedTask;
        }

        protected override void OnTimerElapsed(object state)
        {
            var measurements = transitsRepository.GetAll();

            // An empty repository ends the tick with nothing logged or sent.
            if (!measurements.Any())
                return;

            // Example: transits at T1 for units 1 and 2 and at T2 for unit 1 form three batches,
            // (T1,1), (T1,2) and (T2,1), each sent and deleted on its own.
            var measurementEndTimes = measurements.Select(m => m.MeasurementTime).Distinct();

            foreach (var endPeriod in measurementEndTimes)
            {
                var measurementsGroupByEndtime = measurements.Where(m => m.MeasurementTime == endPeriod).ToList();

                var detectionUnitIds = measurementsGroupByEndtime.Select(m => m.DetectionUnitId).Distinct();

                foreach (var detectionUnitId in detectionUnitIds)
                {
                    var measurementsFiltered = measurementsGroupByEndtime.Where(m => m.DetectionUnitId == detectionUnitId).ToList();

                    Logger.Info($"Recovering DetectionUnitId {detectionUnitId}, MeasurementTime {endPeriod}: {measurementsFiltered.Count} measures");

                    // The batch, its end time and its unit id are passed together; whatever comes
                    // back is what gets published for this batch.
                    var measurementsToSend = detectorsCache.GetNotAggregatedMeasurements(measurementsFiltered, endPeriod, detectionUnitId);

                    // If nothing comes back to send, the stored rows are deleted, since no later
                    // tick would send them either.
                    if (measurementsToSend.Any())
                    {
                        Logger.Info("Sending measures to topic " + config.OutcomingQueue);

                        // One message per batch, so a failure affects only this time and unit pair
                        // and not the other batches of the tick.
                        var sendStatus = messageBroker.Send(config.OutcomingQueue, new MeasurementCollection(measurementsToSend));

                        // A failed send deletes nothing, so the same transits are read again by
                        // GetAll on a later tick.
                        if (sendStatus)
                            measurementsFiltered.ForEach(m => transitsRepository.Delete(m));
                    }
                    else
                        measurementsFiltered.ForEach(m => transitsRepository.Delete(m));
                }
            }
        }
    }
}
