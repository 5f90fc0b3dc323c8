/*
 * Settings for the diagnostic task: on/off switches, timer options, status and alarm queue names,
 * a try limit and two integer intervals.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace SurvisionAdapter.Config
{
    [ConfigSection("DiagnosticTask")]
    public class DiagnosticTaskConfig : IDiagnosticTaskConfig
    {
        public bool Enabled { get; set; }

        public bool EnableAdapterCache { get; set; }

        public TimerOptions Timer { get; set; }

        public string DiagnosticStatusQueue { get; set; }

        /// <summary>
        /// Only the alarm queue is nullable here, so it may be left unset.
        /// </summary>
        public string? AlarmQueue { get; set; }

        public int MaxNumberOfTries { get; set; }

        public int RecoveryTimerInterval { get; set; }

        public int StoreTimerInterval { get; set; }
    }
}
