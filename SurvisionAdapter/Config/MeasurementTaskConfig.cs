/*
 * Holds the measurement task settings tagged with the "MeasurementTask" configuration section, and
 * selects which topic list applies to a transaction type.
 */
using System;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging.Kafka.Config;

namespace SurvisionAdapter.Config
{
    [ConfigSection("MeasurementTask")]
    public class MeasurementTaskConfig : IMeasurementTaskConfig
    {
        public bool Enabled { get; set; }
        public bool EnableAdapterCache { get; set; }
        public bool IgnoreCameraTime { get; set; }
        public string OutcomingQueue { get; set; }
        public string OutcomingPlateReadQueue { get; set; }
        public TimerOptions Timer { get; set; }
        /// <summary>
        /// RecoveryTimerInterval is not part of IMeasurementTaskConfig, so callers can reach it
        /// only through this concrete type.
        /// </summary>
        public int RecoveryTimerInterval { get; set; }
        public int PortOnListening { get; set; }
        public string[] TransactionTopics { get; set; }
        public string[] LPRTransactionLite { get; set; }
        public string[] LPRTransactionLiteRecovery { get; set; }
        public string[] LPRTransactionFullRecovery { get; set; }
        public string[] LPRTransactionFull { get; set; }
        public string[] LPRAsset { get; set; }
        public KafkaConfiguration MoiClientConfiguration { get; set; }

        public string[] GetLprTransactionTopics<T>()
        {
            // T is compared for exact equality with LprTransactionFull, so derived types and every
            // other type fall through to LPRTransactionLite; for example,
            // GetLprTransactionTopics<LprTransactionFull>() yields LPRTransactionFull, while any
            // other T yields LPRTransactionLite.
            if (typeof(T).Equals(typeof(LprTransactionFull)))
            {
                return LPRTransactionFull;
            }

            return LPRTransactionLite;
        }
    }
}
