/*
 * Exposes the measurement task settings: enable flags, outgoing queues, a timer, a listening port,
 * topic name lists for plain and recovery transaction variants, and a Kafka client configuration.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.Messaging.Kafka.Config;

namespace SurvisionAdapter.Config
{
    public interface IMeasurementTaskConfig
    {
        bool Enabled { get; }
        bool EnableAdapterCache { get; }
        bool IgnoreCameraTime { get; }
        string OutcomingQueue { get; }
        TimerOptions Timer { get; }
        int PortOnListening { get; }
        string OutcomingPlateReadQueue { get; }
        string[] TransactionTopics { get; }
        string[] LPRTransactionLite { get; }
        string[] LPRTransactionFull { get; }
        string[] LPRTransactionLiteRecovery { get; }
        string[] LPRTransactionFullRecovery { get; }
        /// <summary>
        /// Chooses a topic list from the type argument T rather than from a runtime value.
        /// </summary>
        string[] GetLprTransactionTopics<T>();
        string[] LPRAsset { get; set; }

        KafkaConfiguration MoiClientConfiguration { get; }
    }
}
