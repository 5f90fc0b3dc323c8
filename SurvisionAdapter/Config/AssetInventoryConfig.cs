/*
 * Settings for asset inventory: an on/off switch, an optional timer, queue and topic names, two
 * integer intervals, an array of asset identifiers and a Kafka client configuration.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.Messaging.Kafka.Config;

namespace SurvisionAdapter.Config
{
    [ConfigSection("AssetInventory")]
    public class AssetInventoryConfig : IAssetInventoryConfig
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// Nullable, unlike the alarm task's Timer, so it may be left unset.
        /// </summary>
        public TimerOptions? Timer { get; set; }

        public string DiagnosticStatusQueue { get; set; }

        public int RecoveryTimerInterval { get; set; }

        public int StoreTimerInterval { get; set; }

        public string[] LPRAsset { get; set; }

        public KafkaConfiguration MoiClientConfiguration { get; set; }

        public bool LogEnable { get; set; }

        public string RequestAssetTopic { get; set; }
    }
}
