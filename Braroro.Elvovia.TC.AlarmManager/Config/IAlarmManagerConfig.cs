/*
 * Read-only view of the alarm manager settings, injected into CoreService and GenericAlarmManager.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.AlarmManager.Config
{
    public interface IAlarmManagerConfig
    {
        public List<string> IncomingMessageBrokerTopics { get; }
        public bool ForwardToOmniaServer { get; }
        public int AlarmBouncePeriodInSeconds { get; }
    }
}
