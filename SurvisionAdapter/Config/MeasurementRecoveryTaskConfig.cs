/*
 * Settings for the measurement recovery task: an on/off switch, output queue names, an optional
 * timer, a listening port, and lists of topic names for transactions and for lite or full
 * plate-read transactions, live and recovery.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace SurvisionAdapter.Config
{
    [ConfigSection("MeasurementRecoveryTask")]
    public class MeasurementRecoveryTaskConfig : IMeasurementRecoveryTaskConfig
    {
        public bool Enabled { get; set; }

        public string OutcomingQueue { get; set; }

        public string OutcomingPlateReadQueue { get; set; }

        /// <summary>
        /// Nullable, so it may be left unset.
        /// </summary>
        public TimerOptions? Timer { get; set; }

        public int PortOnListening { get; set; }

        public List<string> TransactionTopics { get; set; }

        public List<string> LPRTransactionLite { get; set; }

        public List<string> LPRTransactionLiteRecovery { get; set; }

        public List<string> LPRTransactionFullRecovery { get; set; }

        public List<string> LPRTransactionFull { get; set; }
    }
}
