/*
 * Tests of the alarm manager, run both as a hosted program fed through the "alarms" topic file and
 * by calling GenericAlarmManager and InformationFromParameter directly. The assets are TD-1, DU-1
 * and a disabled TD-9. Definitions exist only for DIAGNOSTIC on traffic detectors (with TypeId and
 * ObjId parameters) and POWER on detection units (Id 10). The hosted tests send AlarmCollection
 * messages and wait for the alarm store file to change. The direct tests check opening, closing,
 * bouncing, definition lookup and parameter merging in one synchronous call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.AlarmManager;
using Braroro.Elvovia.TC.AlarmManager.Config;
using Braroro.Elvovia.TC.AlarmManager.Logic;
using Braroro.Elvovia.TC.Libs.DataLayer.Alarms;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Xunit;

namespace Braroro.Elvovia.Tests
{
    public class AlarmManagerTests : IDisposable
    {
        private readonly TestFolder folder = new TestFolder();

        public AlarmManagerTests()
        {
            // TD-9 is built directly so it can be marked Disabled, which the helper's arguments
            // cannot express.
            folder.Write("assets.json", new[]
            {
                TestFolder.Asset(1, "TD-1", AssetType.TrafficDetector),
                TestFolder.Asset(2, "DU-1", AssetType.DetectionUnit),
                new Asset { Id = 3, Uid = "TD-9", Type = AssetType.TrafficDetector, Disabled = true }
            });
            // The definition's TypeId and ObjId parameters let the first test show that these do
            // not end up on the stored alarm.
            folder.Write("definitions.json", new[]
            {
                new AlarmDefinition { AssetType = AssetType.TrafficDetector, Code = "DIAGNOSTIC", Parameters = new List<Parameter> { Param("TypeId", "30"), Param("ObjId", "1") } },
                new AlarmDefinition { AssetType = AssetType.DetectionUnit, Code = "POWER", Id = 10 }
            });
        }

        public void Dispose() => folder.Dispose();

        private static Parameter Param(string key, object value) => new Parameter { Key = key, Value = value };

        /// <summary>
        /// Each alarm gets a new Guid as its Uid, so alarms sent later cannot match stored ones by
        /// Uid. They differ only by asset, code, end time and the Details value.
        /// </summary>
        private static Alarm Alarm(string asset, string code = "DIAGNOSTIC", DateTime? end = null, string details = "X") => new Alarm
        {
            Uid = Guid.NewGuid().ToString(),
            AssociatedAsset = asset,
            Code = code,
            Description = "desc",
            StartTime = DateTime.Now,
            EndTime = end,
            Parameters = new List<Parameter> { Param("Details", details) }
        };

        /// <summary>
        /// Sends one message with one AssetAlarms entry per asset, so alarms for two assets arrive
        /// as two snapshots in one message.
        /// </summary>
        private void Send(params Alarm[] alarms)
        {
            var collection = new AlarmCollection
            {
                Items = alarms.GroupBy(a => a.AssociatedAsset).Select(g => new AssetAlarms { AssetUid = g.Key, Alarms = g.ToList() }).ToList()
            };
            // A failed send would leave the test waiting until it times out, so it fails here
            // instead.
            Assert.True(new FileMessageBroker(folder.Settings).Send("alarms", collection));
        }

        private GenericAlarmManager Manager(int bouncePeriod = 60) => new GenericAlarmManager(
            new FileAlarmAgent(folder.Settings), new InformationFromParameter(), new AlarmManagerConfig { AlarmBouncePeriodInSeconds = bouncePeriod });

        /// <summary>
        /// The snapshot's asset is taken from the first alarm, so at least one alarm must be
        /// passed.
        /// </summary>
        private static AssetAlarms Snapshot(params Alarm[] alarms) => new AssetAlarms { AssetUid = alarms[0].AssociatedAsset, Alarms = alarms };

        [Fact]
        public void NewAlarmOfKnownAssetIsStoredWithItsParametersOnly()
        {
            using var host = folder.Start(DependencyFactory.Instance, "--AlarmManager:IncomingMessageBrokerTopics:0=alarms");
            Send(Alarm("TD-1"));

            // The wait is for the single stored alarm to have parameters, not just for it to
            // exist.
            TestFolder.WaitUntil(() => folder.StoredAlarms().SingleOrDefault()?.Parameters.Count > 0);
            var stored = folder.StoredAlarms().Single();
            Assert.Equal(("TD-1", "DIAGNOSTIC", (DateTime?)null), (stored.AssociatedAsset, stored.Code, stored.EndTime));
            Assert.Equal(AssetType.TrafficDetector, stored.AssetType);
            // Only "Details=X" is stored; the definition's TypeId and ObjId are not added to the
            // stored alarm.
            Assert.Equal("Details=X", string.Join(",", stored.Parameters.Select(p => $"{p.Key}={p.Value}")));
        }

        [Fact]
        public void AlarmArrivingWithEndTimeClosesItsStoredMatch()
        {
            using var host = folder.Start(DependencyFactory.Instance, "--AlarmManager:IncomingMessageBrokerTopics:0=alarms");
            Send(Alarm("TD-1"));
            TestFolder.WaitUntil(() => folder.StoredAlarms().Count == 1);

            var end = DateTime.Now.AddSeconds(-1);
            // A new alarm with the same asset, code and details but a past end time is expected to
            // end the stored one with that exact time rather than be stored as a second alarm.
            Send(Alarm("TD-1", end: end));

            TestFolder.WaitUntil(() => folder.StoredAlarms().Single().EndTime != null);
            Assert.Equal(end, folder.StoredAlarms().Single().EndTime);
        }

        [Fact]
        public void StoredAlarmMissingFromTheNextSnapshotIsClosed()
        {
            using var host = folder.Start(DependencyFactory.Instance, "--AlarmManager:IncomingMessageBrokerTopics:0=alarms");
            // The two alarms differ only by Details, so the second snapshot keeps one and leaves
            // out the other.
            Send(Alarm("TD-1", details: "kept"), Alarm("TD-1", details: "gone"));
            TestFolder.WaitUntil(() => folder.StoredAlarms().Count == 2);

            Send(Alarm("TD-1", details: "kept"));

            TestFolder.WaitUntil(() => folder.StoredAlarms().Any(a => a.EndTime != null));
            Assert.Equal(new[] { "gone" }, folder.StoredAlarms().Where(a => a.EndTime != null).Select(a => a.Parameters.Single().Value));
            // Still two alarms: the kept one is not stored again, and the missing one is closed,
            // not deleted.
            Assert.Equal(2, folder.StoredAlarms().Count);
        }

        [Fact]
        public void UnknownAndDisabledAssetsChangeNothingAndAreLogged()
        {
            string output = TestFolder.ConsoleOutput(() =>
            {
                using var host = folder.Start(DependencyFactory.Instance, "--AlarmManager:IncomingMessageBrokerTopics:0=alarms");
                Send(Alarm("NOPE"), Alarm("TD-9"));
                Send(Alarm("TD-1"));
                TestFolder.WaitUntil(() => folder.StoredAlarms().Count == 1);
            });

            Assert.Equal("TD-1", folder.StoredAlarms().Single().AssociatedAsset);
            Assert.Contains("Asset not found NOPE", output);
            Assert.Contains("Asset TD-9 is disabled", output);
        }

        [Fact]
        public void ForwardModeStoresTheSnapshotWhole()
        {
            using var host = folder.Start(DependencyFactory.Instance, "--AlarmManager:IncomingMessageBrokerTopics:0=alarms", "--AlarmManager:ForwardToOmniaServer=true");
            // In forward mode even an unknown asset with an undefined code and a disabled asset
            // are stored as sent, the opposite of the checks tested above.
            Send(Alarm("NOPE", code: "ANY"), Alarm("TD-9"));

            TestFolder.WaitUntil(() => folder.StoredAlarms().Count == 2);
            Assert.Equal(new[] { "NOPE/ANY", "TD-9/DIAGNOSTIC" }, folder.StoredAlarms().Select(a => $"{a.AssociatedAsset}/{a.Code}"));
        }

        [Fact]
        public void WithoutTopicsTheBrokerIsDisabled()
        {
            // Started with no IncomingMessageBrokerTopics, the host logs that the broker is
            // disabled; it is disposed at once after starting.
            string output = TestFolder.ConsoleOutput(() => folder.Start(DependencyFactory.Instance).Dispose());

            Assert.Contains("Message broker is disabled", output);
        }

        [Fact]
        public void AlarmEndedWithinTheBouncePeriodIsReopenedAndOneEndedBeforeIsOpenedAnew()
        {
            var manager = Manager(bouncePeriod: 60);
            // Three snapshots in turn: open, ended five seconds ago, then open again. With a
            // 60-second bounce period the third snapshot reopens the stored alarm: no end time and
            // Count 2, instead of a second alarm.
            manager.ManageAlarms(Snapshot(Alarm("TD-1")), AssetType.TrafficDetector);
            manager.ManageAlarms(Snapshot(Alarm("TD-1", end: DateTime.Now.AddSeconds(-5))), AssetType.TrafficDetector);

            manager.ManageAlarms(Snapshot(Alarm("TD-1")), AssetType.TrafficDetector);

            var reopened = folder.StoredAlarms().Single();
            Assert.Equal((null, 2), (reopened.EndTime, reopened.Count));

            // With a 1-second period, ending the alarm five seconds ago falls outside the period,
            // so the next open alarm is stored as a new one. That gives two alarms, one still
            // open.
            Manager(bouncePeriod: 1).ManageAlarms(Snapshot(Alarm("TD-1", end: DateTime.Now.AddSeconds(-5))), AssetType.TrafficDetector);
            Manager(bouncePeriod: 1).ManageAlarms(Snapshot(Alarm("TD-1")), AssetType.TrafficDetector);

            Assert.Equal(2, folder.StoredAlarms().Count);
            Assert.Single(folder.StoredAlarms(), a => a.EndTime == null);
        }

        [Fact]
        public void AlarmWithoutDefinitionIsNotStored()
        {
            // Neither alarm has a definition: UNDEFINED has none at all, and DIAGNOSTIC is defined
            // only for traffic detectors, not for DU-1's type.
            Manager().ManageAlarms(Snapshot(Alarm("TD-1", code: "UNDEFINED")), AssetType.TrafficDetector);
            Manager().ManageAlarms(Snapshot(Alarm("DU-1", code: "DIAGNOSTIC")), AssetType.DetectionUnit);

            Assert.Empty(folder.StoredAlarms());
        }

        [Fact]
        public void LooseAlarmsAreManagedPerAssetWithTheirType()
        {
            // Alarms for different assets and types are passed in one call. Each is managed with
            // the type beside it, so DU-1's alarm gets the POWER definition's Id 10, and both TD-1
            // alarms (Details X and Y) are stored.
            Manager().ManageAlarms(new[]
            {
                (Alarm("TD-1"), AssetType.TrafficDetector),
                (Alarm("DU-1", code: "POWER"), AssetType.DetectionUnit),
                (Alarm("TD-1", details: "Y"), AssetType.TrafficDetector)
            });

            var stored = folder.StoredAlarms();
            Assert.Equal(3, stored.Count);
            Assert.Equal(AssetType.DetectionUnit, stored.Single(a => a.AssociatedAsset == "DU-1").AssetType);
            Assert.Equal(10, stored.Single(a => a.AssociatedAsset == "DU-1").DefinitionId);
            Assert.All(stored.Where(a => a.AssociatedAsset == "TD-1"), a => Assert.Equal(AssetType.TrafficDetector, a.AssetType));
        }

        [Fact]
        public void ParametersAreReadByKeyTypeWithTheLastMatchWinning()
        {
            var info = new InformationFromParameter();
            // Keys match without regard to case, and the last match wins, so TypeId gives 2 from
            // "TYPEID", not 1. The test expects the value stored under key "99" for AlarmType, and
            // null for ObjId, which is absent.
            var parameters = new List<Parameter> { Param("typeid", 1), Param("Details", "a"), Param("TYPEID", 2), Param("99", "b") };

            Assert.Equal(2, info.GetValue(parameters, AlarmParameterType.TypeId));
            Assert.Equal("b", info.GetValue(parameters, AlarmParameterType.AlarmType));
            Assert.Null(info.GetValue(parameters, AlarmParameterType.ObjId));
        }

        [Fact]
        public void SetParameterReplacesByKeyTypeAndAppendsTheRest()
        {
            var info = new InformationFromParameter();
            // The incoming "objid" 5 replaces the existing ObjId's value but keeps its key
            // spelling and position; TypeId, which has no match, is appended. A null list starts
            // empty, and null for both gives an empty list.
            var merged = info.SetParameter(new List<Parameter> { Param("ObjId", 1), Param("Details", "a") }, new List<Parameter> { Param("objid", 5), Param("TypeId", 7) });

            Assert.Equal(new[] { "ObjId=5", "Details=a", "TypeId=7" }, merged.Select(p => $"{p.Key}={p.Value}"));
            Assert.Equal(new[] { "TypeId" }, info.SetParameter(null, new List<Parameter> { Param("TypeId", 7) }).Select(p => p.Key));
            Assert.Empty(info.SetParameter(null, null));
        }

        [Fact]
        public void RemoveParameterKeepsOnlyAlarmTypeKeys()
        {
            var info = new InformationFromParameter();
            var alarm = new Alarm { Parameters = new List<Parameter> { Param("TypeId", 1), Param("Details", "a"), Param("OBJID", 2), Param("99", "b") } };

            // TypeId and OBJID are removed regardless of case, while Details and "99" are kept. An
            // alarm with null Parameters keeps null rather than getting an empty list.
            Assert.Equal(new[] { "Details", "99" }, info.RemoveParameter(alarm).Parameters.Select(p => p.Key));
            Assert.Null(info.RemoveParameter(new Alarm()).Parameters);
        }
    }
}
