using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace SurvisionAdapter.Config
{
    /// <summary>
    /// Settings for the measurement recovery task.
    /// </summary>
    public interface IMeasurementRecoveryTaskConfig
    {
        /// <summary>
        /// Indicates whether this task is enabled
        /// </summary>
        bool Enabled { get; }

        /// <summary>
        /// Queue that recovered measurements are sent to.
        /// </summary>
        string OutcomingQueue { get; }

        /// <summary>
        /// Schedule on which recovery runs.
        /// </summary>
        TimerOptions Timer { get; }
    }
}
