using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace SurvisionAdapter.Config
{
    /// <summary>
    /// Settings for the diagnostic task.
    /// </summary>
    public interface IDiagnosticTaskConfig
    {
        /// <summary>
        /// Indicates whether this task is enabled
        /// </summary>
        bool Enabled { get; }

        /// <summary>
        /// Indicates whether to use the detectors cache.
        /// </summary>
        bool EnableAdapterCache { get; }

        /// <summary>
        /// Defines the timer for sending Diagnostic data
        /// </summary>
        TimerOptions Timer { get; }

        /// <summary>
        /// Represents the queue for sending data to the Manager
        /// </summary>
        string AlarmQueue { get; }

        /// <summary>
        /// Queue that diagnostic status messages go to.
        /// </summary>
        string DiagnosticStatusQueue { get; }

        /// <summary>
        /// Defines the number of consecutive PDUs (protocol data units) that have not been confirmed by the
        /// recipient before the transmitting Entity assumes a communications failure.
        /// </summary>
        int MaxNumberOfTries { get; }
        /// <summary>
        /// Specifies interval between consecutive attempts to recover from errors
        /// </summary>
        int RecoveryTimerInterval { get; }

        /// <summary>
        /// Specifies interval between consecutive writes to database
        /// </summary>
        int StoreTimerInterval { get; }
    }
}
