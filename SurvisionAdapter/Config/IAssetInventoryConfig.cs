using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.Messaging.Kafka.Config;

namespace SurvisionAdapter.Config
{
    /// <summary>
    /// Settings for the asset inventory task.
    /// </summary>
    public interface IAssetInventoryConfig
    {
        /// <summary>
        /// Indicates whether this task is enabled
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// Schedule on which the inventory task runs.
        /// </summary>
        TimerOptions Timer { get; set; }

        /// <summary>
        /// Represent the queue for sending DiagnosticStatus to ETL
        /// </summary>
        string DiagnosticStatusQueue { get; set; }

        /// <summary>
        /// Specifies interval between consecutive attempts to recover from errors
        /// </summary>
        int RecoveryTimerInterval { get; set; }

        /// <summary>
        /// Specifies interval between consecutive writes to database
        /// </summary>
        int StoreTimerInterval { get; set; }

        /// <summary>
        /// Topics to which LPR asset inventory is published.
        /// </summary>
        string[] LPRAsset { get; set; }

        /// <summary>
        /// Get the configuration of kafka communication
        /// </summary>
        KafkaConfiguration MoiClientConfiguration { get; }

        /// <summary>
        /// Turns extra logging on or off for this task.
        /// </summary>
        bool LogEnable { get; set; }

        /// <summary>
        /// Topic on which asset inventory requests are made.
        /// </summary>
        string RequestAssetTopic { get; }
    }
}
