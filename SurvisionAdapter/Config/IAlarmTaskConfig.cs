using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace SurvisionAdapter.Config
{
    /// <summary>
    /// Settings for the alarm task.
    /// </summary>
    public interface IAlarmTaskConfig
    {
        /// <summary>
        /// Indicates whether this task is enabled
        /// </summary>
        bool Enabled{get;}

        /// <summary>
        /// Schedule on which the alarm task runs.
        /// </summary>
        TimerOptions Timer { get; }

        /// <summary>
        /// Represents the queue for sending data to Manager
        /// </summary>
        string AlarmQueue { get; }
    }
}
