using System;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using SurvisionAdapter.Config;

namespace SurvisionAdapter.Logic
{
    /// <summary>
    /// Holds the alarms set since the last flush; Flush sends them to the alarm queue, grouped by
    /// asset.
    /// </summary>
    public class AlarmCache : IAlarmCache
    {
        private readonly List<Alarm> alarms = new List<Alarm>();
        private readonly IMessageBroker messageBroker;
        private readonly IDiagnosticTaskConfig config;

        public AlarmCache(IMessageBroker messageBroker, IDiagnosticTaskConfig config)
        {
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
        }

        public void SetAlarm(Alarm alarm)
        {
            lock (alarms)
                alarms.Add(alarm);
        }

        public void SetAlarms(IEnumerable<Alarm> alarms)
        {
            lock (this.alarms)
                this.alarms.AddRange(alarms);
        }

        public IEnumerable<Alarm> GetAllCurrentAlarms()
        {
            lock (alarms)
                return alarms.ToList();
        }

        public void Clear()
        {
            lock (alarms)
                alarms.Clear();
        }

        /// <summary>
        /// Sends the held alarms as one AlarmCollection and drops what was sent; on a failed send
        /// they are kept for the next flush.
        /// </summary>
        public void Flush()
        {
            var toSend = GetAllCurrentAlarms().ToList();
            if (toSend.Count == 0)
                return;

            var collection = new AlarmCollection
            {
                Items = toSend.GroupBy(a => a.AssociatedAsset)
                    .Select(g => new AssetAlarms { AssetUid = g.Key, Alarms = g.ToList() })
                    .ToList()
            };

            if (!messageBroker.Send(config.AlarmQueue, collection))
            {
                Logger.Warn("Alarms have not been sent");
                return;
            }

            lock (alarms)
                alarms.RemoveAll(toSend.Contains);
        }
    }
}
