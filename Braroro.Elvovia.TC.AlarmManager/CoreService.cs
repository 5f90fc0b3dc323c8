/*
 * Hosted service that listens on the configured broker topics and turns each received
 * AlarmCollection into per-asset alarm updates. ExecuteAsync only hooks the MessageReceived
 * handler and subscribes, then returns at once. After that, all work happens in the handler, which
 * either forwards the whole collection to the alarm agent or handles one asset at a time. In that
 * per-asset path it looks the asset up in the status map, skips unknown or disabled assets, and
 * passes the rest to the generic alarm manager with the asset's type. Dispose unhooks the handler
 * before disposing the broker.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.AlarmManager.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataLayer.Alarms;
using Braroro.Elvovia.TC.Libs.StatusMap;
using ServiceStack;
using Braroro.Elvovia.TC.AlarmManager.Logic;

namespace Braroro.Elvovia.TC.AlarmManager
{
    public class CoreService : HostedServiceBase
    {
        private readonly IAlarmAgent alarmAgent;
        private readonly IMessageBroker messageBroker;
        private readonly IStatusMap statusMap;
        private readonly IAlarmManagerConfig config;
        private readonly IGenericAlarmManager genericAlarmManager;
        /// <summary>
        /// Times one batch of per-asset processing; it is restarted at the start of each batch and
        /// read once the batch ends.
        /// </summary>
        private Stopwatch sw = new Stopwatch();

        public CoreService(IAlarmAgent alarmAgent, IMessageBroker messageBroker, IStatusMap statusMap, IGenericAlarmManager genericAlarmManager, IAlarmManagerConfig config)
        {

            this.genericAlarmManager = genericAlarmManager ?? throw new ArgumentNullException(nameof(genericAlarmManager));
            this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));
            this.alarmAgent = alarmAgent ?? throw new ArgumentNullException(nameof(alarmAgent));
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
        }

        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // With a null or empty topic list nothing is subscribed, so the handler is never
            // attached and the service only logs that the broker is off.
            if (config.IncomingMessageBrokerTopics != null && config.IncomingMessageBrokerTopics.Count > 0)
            {
                messageBroker.MessageReceived += MessageReceived;
                messageBroker.Subscribe(config.IncomingMessageBrokerTopics);
            }
            else
            {
                Logger.Info("Message broker is disabled");
            }
            return Task.CompletedTask;
        }

        private void MessageReceived(object sender, MessageEventArgs e)
        {
            // Any message that is not an AlarmCollection, or that carries no asset items, is
            // dropped without logging.
            if (!(e.Message is AlarmCollection alarms) || alarms.Items.IsNullOrEmpty())
                return;

            Logger.Debug($"Received {alarms.Items.Count()} asset alarms, tot {alarms.Items.Sum(a => a.Alarms?.Count() ?? 0)} alarms");
            Logger.Debug(LogHelper.ToStringLog(alarms.Items) ?? "");

            // In forward mode the collection goes to the agent as received, skipping the asset
            // lookup, the disabled check and all bounce handling.
            if (config.ForwardToOmniaServer)
            {
                alarmAgent.Insert(alarms);
                return;
            }
            sw.Restart();
            // A MaxDegreeOfParallelism of 1 makes the loop handle one asset at a time, so the
            // alarm manager never runs for two assets at once from this batch.
            Parallel.ForEach(alarms, new ParallelOptions { MaxDegreeOfParallelism = 1 }, (assetAlarms) =>
            {
                var asset = statusMap.Asset.Get(assetAlarms.AssetUid);
                if (asset == null)
                {
                    Logger.Warn("Cannot process alarm. Asset not found " + assetAlarms.AssetUid);
                    return;
                }
                if (asset.Disabled)
                {
                    Logger.Debug("Discard alarm, Asset " + asset.Uid + " is disabled");
                    return;
                }

                genericAlarmManager.ManageAlarms(assetAlarms, asset.Type);
            });
            sw.Stop();

            // Only batches taking over 30 000 ms are reported, with the total number of alarms
            // across all assets in the batch.
            if (sw.ElapsedMilliseconds > 30 * 1000)
            {
                Logger.Warn($"Heavy load, last queue scan for {alarms.Select(aa => aa.Alarms).SelectMany(a => a).Count()} items took {sw.ElapsedMilliseconds} ms");
            }
        }

        /// <summary>
        /// The handler is removed before the broker is disposed, so no message can reach this
        /// instance once disposal has begun.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (messageBroker != null)
            {
                messageBroker.MessageReceived -= MessageReceived;
                messageBroker.Dispose();
            }
        }


    }
}
