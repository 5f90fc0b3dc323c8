using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence;
using Braroro.Elvovia.TC.Libs.DataLayer.Alarms;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.AlarmManagerClient;
using SurvisionAdapter.Config;
using SurvisionAdapter.DataModel;
using SurvisionAdapter.Logic;
using SurvisionAdapter.Tasks;
using Xunit;
using AlarmManagerFactory = Braroro.Elvovia.TC.AlarmManager.DependencyFactory;
using AdapterFactory = SurvisionAdapter.DependencyFactory;

namespace Braroro.Elvovia.Tests
{
    /// <summary>
    /// Each test gets a fresh instance, so each gets its own folder, and Dispose removes that
    /// folder after the test.
    /// </summary>
    public class AdapterTaskTests : IDisposable
    {
        private const string Details = "Details";
        private readonly TestFolder folder = new TestFolder();

        public AdapterTaskTests()
        {
            WriteAssets("0.0.0.1");
            folder.Write("definitions.json", new[] { new AlarmDefinition { AssetType = AssetType.TrafficDetector, Code = "DIAGNOSTIC" } });
        }

        public void Dispose() => folder.Dispose();

        /// <summary>
        /// Detectors name their unit by its asset id, not its uid: "1" is DU-A and "4" is DU-B.
        /// Rewriting this file while a host runs is seen at once, because FileStatusMap reads the
        /// file on every call.
        /// </summary>
        private void WriteAssets(string secondUnitAddress) => folder.Write("assets.json", new[]
        {
            TestFolder.Asset(1, "DU-A", AssetType.DetectionUnit, ("IP_ADDRESS", "127.0.0.1")),
            TestFolder.Asset(2, "TD-A1", AssetType.TrafficDetector, ("DETECTION_UNIT_ID", "1"), ("LANE_ID", "1")),
            TestFolder.Asset(3, "TD-A2", AssetType.TrafficDetector, ("DETECTION_UNIT_ID", "1"), ("LANE_ID", "2")),
            TestFolder.Asset(4, "DU-B", AssetType.DetectionUnit, ("IP_ADDRESS", secondUnitAddress)),
            TestFolder.Asset(5, "TD-B", AssetType.TrafficDetector, ("DETECTION_UNIT_ID", "4"), ("LANE_ID", "1"))
        });

        /// <summary>
        /// Maps each asset uid to the Status of its latest item across all messages on the "status"
        /// topic. A Count of 5 therefore means every asset has reported at least once.
        /// </summary>
        private Dictionary<string, int> Statuses() => folder.Messages("status")
            .SelectMany(m => m["Items"]).GroupBy(i => (string)i["AssociatedAsset"]).ToDictionary(g => g.Key, g => (int)g.Last()["Status"]);

        /// <summary>
        /// A broker whose folder is a file, so every send fails.
        /// </summary>
        private FileMessageBroker FailingBroker() => new FileMessageBroker(new StubSettings { BrokerFolder = folder.File("assets.json") });

        /// <summary>
        /// DeviceType "DetectionUnit" is passed the same way the hosted tests pass it on the
        /// command line.
        /// </summary>
        private IDetectorsCache DetectorsCache() => new DetectorsCache(new FileStatusMap(folder.Settings), new DetectorsCacheConfig { DeviceType = "DetectionUnit" });

        /// <summary>
        /// Alarms go to the given cache, not to a topic. Open alarms are read through an
        /// AlarmManagerClient over the same folder's alarm store, so alarms a test inserts there
        /// count as already open.
        /// </summary>
        private TickingDiagnosticTask DiagnosticTask(IAlarmCache alarmCache, ConcurrentDictionary<string, WellKnownDetectionUnitStatusType> unitStatuses) => new TickingDiagnosticTask(
            new FileMessageBroker(folder.Settings), new DiagnosticTaskConfig { DiagnosticStatusQueue = "status" }, DetectorsCache(),
            new AlarmManagerClient(new FileAlarmAgent(folder.Settings)), alarmCache, unitStatuses);

        [Fact]
        public void DiagnosticsPublishStatusesAndKeepOneAlarmPerFaultyDetectorInTheAlarmManager()
        {
            // The alarm manager subscribes to "alarms", the topic the adapter's AlarmQueue sends
            // to, so an alarm the adapter raises ends up in the shared alarm store.
            using var alarmManager = folder.Start(AlarmManagerFactory.Instance, "--AlarmManager:IncomingMessageBrokerTopics:0=alarms");
            using var adapter = folder.Start(AdapterFactory.Instance, "--DiagnosticTask:Enabled=true", "--DiagnosticTask:Timer:Period=00:00:01",
                "--DiagnosticTask:DiagnosticStatusQueue=status", "--DiagnosticTask:AlarmQueue=alarms", "--DetectorsCache:DeviceType=DetectionUnit");

            // The wait has two parts: all five assets have reported, and exactly one alarm is
            // stored and already has its parameters.
            TestFolder.WaitUntil(() => Statuses().Count == 5 && folder.StoredAlarms().SingleOrDefault()?.Parameters.Count > 0);
            var statuses = Statuses();
            Assert.Equal((int)WellKnownDetectionUnitStatusType.Running, statuses["DU-A"]);
            Assert.Equal((int)WellKnownTrafficDetectorStatusType.WellKnownTrafficDetectorStatusOk, statuses["TD-A2"]);
            Assert.Equal((int)WellKnownDetectionUnitStatusType.Dead, statuses["DU-B"]);
            Assert.Equal((int)WellKnownTrafficDetectorStatusType.WellKnownTrafficDetectorStatusErrInterfaceDef, statuses["TD-B"]);
            var alarm = folder.StoredAlarms().Single();
            Assert.Equal(("TD-B", "DIAGNOSTIC", "WellKnownTrafficDetectorStatusErrInterfaceDef"), (alarm.AssociatedAsset, alarm.Code, (string)alarm.Parameters.Single(p => p.Key == Details).Value));

            // Each tick sends one status message per asset (10 after two ticks in the next test),
            // so 15 means at least three rounds. One stored alarm after them shows that repeated
            // rounds neither duplicate nor reopen it.
            TestFolder.WaitUntil(() => folder.Messages("status").Count >= 15);
            Assert.Single(folder.StoredAlarms());

            // DU-B now gets DU-A's reachable address. The running adapter reads it on its next
            // tick, and the test waits for the stored alarm to be given an end time.
            WriteAssets("127.0.0.1");
            TestFolder.WaitUntil(() => folder.StoredAlarms().Single().EndTime != null);
        }

        [Fact]
        public void DeadUnitGivesInterfaceFaultsAndOneAlarm()
        {
            var alarmCache = new RecordingAlarmCache();
            var unitStatuses = new ConcurrentDictionary<string, WellKnownDetectionUnitStatusType>();
            var task = DiagnosticTask(alarmCache, unitStatuses);

            // Runs one diagnostic round. The first round's results are awaited with WaitUntil
            // below, while the second round's are asserted right after Tick returns.
            task.Tick();

            TestFolder.WaitUntil(() => alarmCache.Alarms.Count == 1 && Statuses().Count == 5);
            var alarm = alarmCache.Alarms.Single();
            Assert.Equal(("TD-B", null), (alarm.AssociatedAsset, alarm.EndTime));
            Assert.Equal("WellKnownTrafficDetectorStatusErrInterfaceDef", alarm.Parameters.Single(p => p.Key == Details).Value);
            // Unit statuses are keyed by detector uid: each detector carries its unit's state,
            // Dead for TD-B and Running for TD-A1.
            Assert.Equal(WellKnownDetectionUnitStatusType.Dead, unitStatuses["TD-B"]);
            Assert.Equal(WellKnownDetectionUnitStatusType.Running, unitStatuses["TD-A1"]);

            // Storing the alarm makes it one of TD-B's open alarms. The second tick then adds 5
            // status messages (10 in all) and sets no new alarm.
            new FileAlarmAgent(folder.Settings).Insert(new AlarmCollection { Items = new List<AssetAlarms> { new AssetAlarms { AssetUid = "TD-B", Alarms = new[] { alarm } } } });
            alarmCache.Clear();
            task.Tick();
            Assert.Equal(10, folder.Messages("status").Count);
            Assert.Empty(alarmCache.Alarms);
        }

        [Fact]
        public void HealthyUnitClosesStaleDiagnosticAlarmsAndOpensNone()
        {
            WriteAssets("127.0.0.2");
            var stale = new Alarm { AssociatedAsset = "TD-B", Code = "DIAGNOSTIC", Parameters = new List<Parameter> { new Parameter { Key = Details, Value = "WellKnownTrafficDetectorStatusErrInterfaceDef" } } };
            var other = new Alarm { AssociatedAsset = "TD-B", Code = "POWER", Parameters = new List<Parameter>() };
            // Both alarms are open for TD-B, but only the DIAGNOSTIC one is expected to be closed.
            // The POWER alarm must cause nothing, so no alarm carries code POWER.
            new FileAlarmAgent(folder.Settings).Insert(new AlarmCollection { Items = new List<AssetAlarms> { new AssetAlarms { AssetUid = "TD-B", Alarms = new[] { stale, other } } } });
            var alarmCache = new RecordingAlarmCache();

            DiagnosticTask(alarmCache, new ConcurrentDictionary<string, WellKnownDetectionUnitStatusType>()).Tick();

            TestFolder.WaitUntil(() => Statuses().Count == 5 && alarmCache.Alarms.Count > 0);
            // Gives any further alarms time to arrive, so Single below also proves that only one
            // alarm was set and no new one was opened.
            System.Threading.Thread.Sleep(300);
            var closing = alarmCache.Alarms.Single();
            // The one alarm set is the stale DIAGNOSTIC alarm with an end time; the POWER alarm is
            // left as it was.
            Assert.Equal(("DIAGNOSTIC", true), (closing.Code, closing.EndTime != null));
        }

        [Fact]
        public void FlushSendsTheAlarmsGroupedByAssetAndEmptiesTheCache()
        {
            var config = new DiagnosticTaskConfig { AlarmQueue = "alarms" };
            // With the failing broker, Send returns false. After Flush the alarm is still in the
            // cache, so nothing is lost when sending fails.
            var failing = new AlarmCache(FailingBroker(), config);
            failing.SetAlarm(new Alarm { AssociatedAsset = "TD-A1" });
            failing.Flush();
            Assert.Single(failing.GetAllCurrentAlarms());

            var cache = new AlarmCache(new FileMessageBroker(folder.Settings), config);
            cache.SetAlarm(new Alarm { AssociatedAsset = "TD-A1", Code = "1" });
            // Three alarms are set for two assets, TD-A1's split around TD-B's. The single message
            // groups them by asset in first-seen order, "TD-A1:1,3" then "TD-B:2", and the cache
            // is empty afterwards.
            cache.SetAlarms(new[] { new Alarm { AssociatedAsset = "TD-B", Code = "2" }, new Alarm { AssociatedAsset = "TD-A1", Code = "3" } });
            cache.Flush();

            var sent = folder.Messages("alarms").Single();
            Assert.Equal(new[] { "TD-A1:1,3", "TD-B:2" }, sent["Items"].Select(i => $"{i["AssetUid"]}:{string.Join(",", i["Alarms"].Select(a => a["Code"]))}"));
            Assert.Empty(cache.GetAllCurrentAlarms());
        }

        private static Transit Transit(int id, DateTime time, int unit, int lane) => new Transit { Id = id, MeasurementTime = time, DetectionUnitId = unit, LaneId = lane, TimeStamp = time };

        [Fact]
        public void RecoverySendsOneMeasurementCollectionPerTimeAndUnitAndDeletesTheTransits()
        {
            var first = new DateTime(2026, 1, 1, 10, 0, 0);
            var second = first.AddMinutes(5);
            // Transits 1 and 2 share time, unit and lane; 3 is another lane on unit 1; 4 is five
            // minutes later; 5 is on DU-B's lane 9, which has no detector. The expected result is
            // two messages, one per time, with counts per detector: 2 for TD-A1 and 1 for TD-A2 at
            // :00, and 1 for TD-A2 at :05. Transit 5 adds nothing.
            folder.Write("Transit.json", new[]
            {
                Transit(1, first, 1, 1), Transit(2, first, 1, 1), Transit(3, first, 1, 2),
                Transit(4, second, 1, 2), Transit(5, first, 4, 9)
            });

            using var adapter = folder.Start(AdapterFactory.Instance, "--MeasurementRecoveryTask:Enabled=true", "--MeasurementRecoveryTask:OutcomingQueue=measurements",
                "--MeasurementRecoveryTask:Timer:Period=00:00:01", "--DetectorsCache:DeviceType=DetectionUnit");

            TestFolder.WaitUntil(() => folder.Messages("measurements").Count == 2);
            var sent = folder.Messages("measurements").Select(m => string.Join(",", m["Items"].Select(i => $"{(DateTime)i["MeasurementTime"]:mm}/{i["AssociatedAsset"]}={i["Count"]}")));
            Assert.Equal(new[] { "00/TD-A1=2,00/TD-A2=1", "05/TD-A2=1" }, sent);
            var repository = new JsonFileRepository<Transit>(folder.Settings);
            // Waiting for the repository to be empty also covers transit 5, so transits without a
            // matching detector are deleted too.
            TestFolder.WaitUntil(() => !repository.GetAll().Any());
        }

        [Fact]
        public void FailedSendKeepsTheTransits()
        {
            folder.Write("Transit.json", new[] { Transit(1, DateTime.Today, 1, 1) });
            var repository = new JsonFileRepository<Transit>(folder.Settings);
            var broker = FailingBroker();

            // The failing broker makes the send of the measurement fail, so the transit must still
            // be in the repository afterwards.
            new TickingRecoveryTask(broker, DetectorsCache(), repository, new MeasurementRecoveryTaskConfig { OutcomingQueue = "measurements" }).Tick();

            Assert.Single(repository.GetAll());
        }

        /// <summary>
        /// Records every alarm instead of sending it, and Flush does nothing. Adding takes a lock
        /// because the task may call from other threads, while Clear runs only between ticks.
        /// </summary>
        private class RecordingAlarmCache : IAlarmCache
        {
            public List<Alarm> Alarms { get; } = new List<Alarm>();
            public void SetAlarm(Alarm alarm) { lock (Alarms) Alarms.Add(alarm); }
            public void SetAlarms(IEnumerable<Alarm> alarms) { lock (Alarms) Alarms.AddRange(alarms); }
            public IEnumerable<Alarm> GetAllCurrentAlarms() => Alarms;
            public void Clear() => Alarms.Clear();
            public void Flush() { }
        }

        /// <summary>
        /// Exposes one round of the diagnostic timer as Tick, so a test runs rounds on demand; the
        /// null stands for the timer state.
        /// </summary>
        private class TickingDiagnosticTask : DiagnosticTask
        {
            public TickingDiagnosticTask(IMessageBroker broker, IDiagnosticTaskConfig config, IDetectorsCache cache, IAlarmManagerClient client, IAlarmCache alarms, ConcurrentDictionary<string, WellKnownDetectionUnitStatusType> statuses)
                : base(broker, config, cache, client, alarms, statuses) { }
            public void Tick() => OnTimerElapsed(null);
        }

        /// <summary>
        /// Runs one round of measurement recovery on demand in the same way, through its protected
        /// timer handler.
        /// </summary>
        private class TickingRecoveryTask : MeasurementRecoveryTask
        {
            public TickingRecoveryTask(IMessageBroker broker, IDetectorsCache cache, IRepository<Transit> repository, IMeasurementRecoveryTaskConfig config)
                : base(broker, cache, repository, config) { }
            public void Tick() => OnTimerElapsed(null);
        }
    }
}
