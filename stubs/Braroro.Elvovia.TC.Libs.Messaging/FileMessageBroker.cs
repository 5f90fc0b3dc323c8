// Stand-in for the platform's Kafka message broker: a folder of topic files, one JSON line per message,
// so that one program's Send feeds another's Subscribe.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Braroro.Elvovia.TC.Libs.Messaging
{
    public class FileMessageBroker : IMessageBroker
    {
        private static readonly object writeLock = new object();

        /// <summary>
        /// The classes a message may name, by class name, looked up once.
        /// </summary>
        private static readonly Dictionary<string, Type> messageTypes = typeof(FileMessageBroker).Assembly.GetTypes()
            .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
        private readonly string folder;
        private readonly CancellationTokenSource stop = new CancellationTokenSource();

        public FileMessageBroker(StubSettings settings)
        {
            folder = settings.BrokerFolder;
        }

        public event EventHandler<MessageEventArgs> MessageReceived;

        public string Name { get; set; }

        /// <summary>
        /// Appends {"Type":"class name","Message":{...}} as one line to the topic's file.
        /// </summary>
        public bool Send(string topic, object message)
        {
            try
            {
                var line = JsonConvert.SerializeObject(new { Type = message.GetType().Name, Message = message }) + "\n";
                lock (writeLock)
                {
                    Directory.CreateDirectory(folder);
                    using var stream = new FileStream(TopicFile(topic), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    var bytes = Encoding.UTF8.GetBytes(line);
                    stream.Write(bytes, 0, bytes.Length);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Cannot send to topic {topic}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Reads each topic file from its start, then polls it for new lines until disposed.
        /// </summary>
        public void Subscribe(IEnumerable<string> topics)
        {
            var positions = topics.ToDictionary(topic => TopicFile(topic), _ => 0L);
            Task.Run(async () =>
            {
                while (!stop.IsCancellationRequested)
                {
                    foreach (var file in positions.Keys.ToList())
                        positions[file] = ReadNewLines(file, positions[file]);
                    await Task.Delay(200);
                }
            });
        }

        private long ReadNewLines(string file, long position)
        {
            if (!File.Exists(file))
                return position;
            byte[] bytes;
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Position = position;
                bytes = new byte[stream.Length - position];
                stream.ReadExactly(bytes);
            }
            // Only whole lines are taken; a line still being written waits for the next poll.
            int end = Array.LastIndexOf(bytes, (byte)'\n');
            if (end < 0)
                return position;
            foreach (var line in Encoding.UTF8.GetString(bytes, 0, end).Split('\n').Where(l => l.Trim().Length > 0))
            {
                try
                {
                    var envelope = JObject.Parse(line);
                    var type = messageTypes.GetValueOrDefault((string)envelope["Type"] ?? "");
                    if (type == null)
                    {
                        Logger.Warn($"Unknown message type {envelope["Type"]} in {file}");
                        continue;
                    }
                    MessageReceived?.Invoke(this, new MessageEventArgs { Message = envelope["Message"].ToObject(type) });
                }
                catch (Exception ex)
                {
                    Logger.Error($"Cannot read message from {file}: {ex.Message}");
                }
            }
            return position + end + 1;
        }

        private string TopicFile(string topic) => Path.Combine(folder, topic + ".jsonl");

        public void Dispose()
        {
            stop.Cancel();
        }
    }
}
