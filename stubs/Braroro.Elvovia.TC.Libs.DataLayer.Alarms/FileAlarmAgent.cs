// Stand-in for the platform's alarm database: alarm definitions read from a data file, stored alarms kept in
// a JSON file that is read before and written after each change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
using Newtonsoft.Json;

namespace Braroro.Elvovia.TC.Libs.DataLayer.Alarms
{
    /// <summary>
    /// The alarm an asset type may raise under a code.
    /// </summary>
    public class AlarmDefinition
    {
        public AssetType AssetType { get; set; }
        public string Code { get; set; }
        public int Id { get; set; }
        public bool Blocked { get; set; }
        public List<Parameter> Parameters { get; set; }
    }

    public class StoredAlarm : Alarm
    {
        public AssetType? AssetType { get; set; }
        public int DefinitionId { get; set; }
        public int Count { get; set; }
        public bool Blocked { get; set; }
    }

    public class AlarmStoreData
    {
        public int LastId { get; set; }
        public Dictionary<string, int> DefinitionIds { get; set; } = new Dictionary<string, int>();
        public List<StoredAlarm> Alarms { get; set; } = new List<StoredAlarm>();
    }

    public class FileAlarmAgent : IAlarmAgent
    {
        private readonly object storeLock = new object();
        private readonly string definitionsFile;
        private readonly string storeFile;

        public FileAlarmAgent(StubSettings settings)
        {
            definitionsFile = settings.AlarmDefinitionsFile;
            storeFile = settings.AlarmStoreFile;
        }

        public IEnumerable<Alarm> Select(AssetType type, string assetUid, int seconds)
        {
            DateTime since = Clock.Now.AddSeconds(-seconds);
            return Load().Alarms.Where(a => a.AssetType == type && a.AssociatedAsset == assetUid && (a.EndTime == null || a.EndTime >= since)).ToList();
        }

        public IEnumerable<Alarm> Select(AssetType type, string assetUid, string code)
        {
            var store = Load();
            return Definitions(type, code).Select(d => new Alarm
            {
                Id = d.Id != 0 ? d.Id : store.DefinitionIds.GetValueOrDefault(DefinitionKey(type, code)),
                Code = d.Code,
                Parameters = d.Parameters ?? new List<Parameter>()
            }).ToList();
        }

        public IEnumerable<Parameter> SelectParameter(AssetType type, int alarmId)
        {
            return Load().Alarms.FirstOrDefault(a => a.Id == alarmId)?.Parameters ?? new List<Parameter>();
        }

        public Alarm InsertAlarmId(AssetType type, Alarm alarm)
        {
            return Change(store =>
            {
                store.DefinitionIds[DefinitionKey(type, alarm.Code)] = ++store.LastId;
                return new Alarm { Id = store.LastId, Code = alarm.Code };
            });
        }

        public Alarm InsertAlarmInstances(AssetType type, Alarm alarm)
        {
            return Change(store =>
            {
                var stored = Store(store, alarm, type);
                stored.DefinitionId = alarm.Id;
                stored.Parameters = new List<Parameter>();
                return new Alarm { Id = stored.Id, Uid = stored.Uid, AssociatedAsset = stored.AssociatedAsset, Code = stored.Code };
            });
        }

        public bool InsertParameter(AssetType type, Alarm alarm) => Update(alarm.Id, stored => stored.Parameters = alarm.Parameters);

        public bool UpdateEndTime(AssetType type, Alarm alarm) => Update(alarm.Id, stored => stored.EndTime = alarm.EndTime);

        public bool UpdateCount(AssetType type, Alarm alarm) => Update(alarm.Id, stored =>
        {
            stored.EndTime = alarm.EndTime;
            stored.Count++;
        });

        public bool TryUpdateBlockedAlarm(AssetType type, Alarm alarm)
        {
            bool blocked = Definitions(type, alarm.Code).Any(d => d.Blocked);
            return Update(alarm.Id, stored => stored.Blocked = stored.Blocked || blocked);
        }

        public bool Insert(AlarmCollection alarms)
        {
            return Change(store =>
            {
                foreach (var assetAlarms in alarms)
                {
                    foreach (var alarm in assetAlarms.Alarms ?? Enumerable.Empty<Alarm>())
                    {
                        var stored = Store(store, alarm, null);
                        stored.AssociatedAsset ??= assetAlarms.AssetUid;
                    }
                }
                return true;
            });
        }

        /// <summary>
        /// The asset's open alarms, with their parameters.
        /// </summary>
        public IEnumerable<Alarm> SelectOpen(string assetUid)
        {
            return Load().Alarms.Where(a => a.AssociatedAsset == assetUid && a.EndTime == null).ToList();
        }

        private static StoredAlarm Store(AlarmStoreData store, Alarm alarm, AssetType? type)
        {
            var stored = new StoredAlarm
            {
                Id = ++store.LastId,
                AssetType = type,
                Uid = alarm.Uid,
                AssociatedAsset = alarm.AssociatedAsset,
                Code = alarm.Code,
                Description = alarm.Description,
                StartTime = alarm.StartTime,
                EndTime = alarm.EndTime,
                ExternalId = alarm.ExternalId,
                Parameters = alarm.Parameters,
                Count = 1
            };
            store.Alarms.Add(stored);
            return stored;
        }

        private IEnumerable<AlarmDefinition> Definitions(AssetType type, string code)
        {
            var definitions = JsonConvert.DeserializeObject<List<AlarmDefinition>>(File.ReadAllText(definitionsFile));
            return definitions.Where(d => d.AssetType == type && d.Code == code).ToList();
        }

        private static string DefinitionKey(AssetType type, string code) => $"{type}/{code}";

        private bool Update(int id, Action<StoredAlarm> change)
        {
            return Change(store =>
            {
                var stored = store.Alarms.FirstOrDefault(a => a.Id == id);
                if (stored == null)
                    return false;
                change(stored);
                return true;
            });
        }

        private T Change<T>(Func<AlarmStoreData, T> change)
        {
            lock (storeLock)
            {
                var store = Load();
                T result = change(store);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(storeFile)));
                // Written beside and then moved over, so that a reader never sees half a file.
                File.WriteAllText(storeFile + ".tmp", JsonConvert.SerializeObject(store, Formatting.Indented));
                File.Move(storeFile + ".tmp", storeFile, true);
                return result;
            }
        }

        private AlarmStoreData Load()
        {
            return File.Exists(storeFile) ? JsonConvert.DeserializeObject<AlarmStoreData>(File.ReadAllText(storeFile)) : new AlarmStoreData();
        }
    }
}
