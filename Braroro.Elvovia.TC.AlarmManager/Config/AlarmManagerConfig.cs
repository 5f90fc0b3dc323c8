/*
 * Holds the AlarmManager config section values. The config loader fills them in, and the rest of
 * the service reads them through IAlarmManagerConfig.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace Braroro.Elvovia.TC.AlarmManager.Config
{
    [ConfigSection("AlarmManager")]
    public class AlarmManagerConfig : IAlarmManagerConfig
    {
        public List<string> IncomingMessageBrokerTopics { get; set; }
        public bool ForwardToOmniaServer { get; set; }
        public int AlarmBouncePeriodInSeconds { get; set; }
    }
}
