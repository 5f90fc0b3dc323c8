// Stand-in for the platform library Braroro.Elvovia.TC.Libs.Messaging: replaces its message broker
// interface and the Kafka settings class.
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Libs.Messaging
{
    public class MessageEventArgs : EventArgs
    {
        public object Message { get; set; }
    }

    public interface IMessageBroker : IDisposable
    {
        event EventHandler<MessageEventArgs> MessageReceived;

        string Name { get; set; }

        void Subscribe(IEnumerable<string> topics);

        bool Send(string topic, object message);
    }
}

namespace Braroro.Elvovia.TC.Libs.Messaging.Kafka.Config
{
    /// <summary>
    /// Settings of a Kafka client; nothing here reads them.
    /// </summary>
    public class KafkaConfiguration
    {
    }
}
