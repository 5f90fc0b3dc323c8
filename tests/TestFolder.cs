/*
 * Gives each test its own temporary directory and points every file setting of the program at
 * paths inside it. Start passes those paths as command-line settings to ServiceProgram.CreateHost
 * and starts the host; the test then reads back the alarm store and the per-topic message files
 * with StoredAlarms and Messages. Dispose deletes the directory and all it holds. Tests run one at
 * a time, as the assembly attribute requires, since ConsoleOutput swaps the process-wide
 * Console.Out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.DataLayer.Alarms;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Braroro.Elvovia.Tests
{
    /// <summary>
    /// A temporary folder holding the stand-ins' files for one test.
    /// </summary>
    internal sealed class TestFolder : IDisposable
    {
        /// <summary>
        /// A fresh directory with the "elvovia-" prefix is created as each instance is constructed.
        /// </summary>
        public string Path { get; } = Directory.CreateTempSubdirectory("elvovia-").FullName;

        /// <summary>
        /// A new settings object is built on each access; every path lies under Path.
        /// </summary>
        public StubSettings Settings => new StubSettings
        {
            BrokerFolder = File("broker"),
            StatusMapFile = File("assets.json"),
            AlarmDefinitionsFile = File("definitions.json"),
            AlarmStoreFile = File("alarms.json"),
            RepositoryFolder = Path
        };

        public string File(string name) => System.IO.Path.Combine(Path, name);

        public void Write(string name, object content) => System.IO.File.WriteAllText(File(name), JsonConvert.SerializeObject(content));

        /// <summary>
        /// A missing store file means no alarms were written, so an empty list comes back.
        /// </summary>
        public List<StoredAlarm> StoredAlarms() => System.IO.File.Exists(Settings.AlarmStoreFile)
            ? JsonConvert.DeserializeObject<AlarmStoreData>(System.IO.File.ReadAllText(Settings.AlarmStoreFile)).Alarms
            : new List<StoredAlarm>();

        /// <summary>
        /// The messages sent to a topic, as JSON.
        /// </summary>
        public List<JObject> Messages(string topic)
        {
            // Each topic has one file holding one JSON object per line, with the sent message
            // under its "Message" property.
            string file = File($"broker/{topic}.jsonl");
            return System.IO.File.Exists(file) ? System.IO.File.ReadAllLines(file).Select(l => (JObject)JObject.Parse(l)["Message"]).ToList() : new List<JObject>();
        }

        /// <summary>
        /// Starts the program's host on this folder's files, with the given settings.
        /// </summary>
        public IHost Start(DependencyFactoryBase factory, params string[] settings)
        {
            var stubs = Settings;
            // The caller's settings are appended after these defaults, and logging is limited to
            // warnings and above.
            var args = new[]
            {
                "--Stubs:BrokerFolder=" + stubs.BrokerFolder,
                "--Stubs:StatusMapFile=" + stubs.StatusMapFile,
                "--Stubs:AlarmDefinitionsFile=" + stubs.AlarmDefinitionsFile,
                "--Stubs:AlarmStoreFile=" + stubs.AlarmStoreFile,
                "--Stubs:RepositoryFolder=" + stubs.RepositoryFolder,
                "--Logging:LogLevel:Default=Warning"
            };
            var host = ServiceProgram.CreateHost(factory, args.Concat(settings).ToArray());
            // The host is already running when returned; the caller must stop and dispose it.
            host.Start();
            return host;
        }

        public static Asset Asset(int id, string uid, AssetType type, params (string Key, object Value)[] parameters) => new Asset
        {
            Id = id,
            Uid = uid,
            Type = type,
            Parameters = parameters.Select(p => new AssetParameter { Key = p.Key, Value = p.Value }).ToList()
        };

        /// <summary>
        /// Checks the condition every 100 ms until it holds or the timeout (10 s by default)
        /// passes, then asserts it one last time so a timeout fails the test.
        /// </summary>
        public static void WaitUntil(Func<bool> condition, int milliseconds = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.Now < end)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        /// <summary>
        /// What the action writes to the console.
        /// </summary>
        public static string ConsoleOutput(Action action)
        {
            var output = new StringWriter();
            var console = Console.Out;
            // The synchronized writer keeps writes from other threads from interleaving, and the
            // finally block restores the original console even if the action throws.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// Deletes the directory recursively, with every file written during the test.
        /// </summary>
        public void Dispose() => Directory.Delete(Path, true);
    }
}
