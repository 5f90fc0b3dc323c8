/*
 * Holds settings for the alarm task: an on/off switch, timer options and an optional alarm queue
 * name.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace SurvisionAdapter.Config
{
    [ConfigSection("TaskAlarm")]
    public class AlarmTaskConfig : IAlarmTaskConfig
    {
        public bool Enabled { get; set; }

        public TimerOptions Timer { get; set; }

        public string? AlarmQueue { get; set; }
    }
}
