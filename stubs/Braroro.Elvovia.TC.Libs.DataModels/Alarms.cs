// Stand-in for the platform library Braroro.Elvovia.TC.Libs.DataModels: replaces its alarm model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    /// <summary>
    /// One alarm of an asset; open while EndTime is null.
    /// </summary>
    public class Alarm
    {
        public int Id { get; set; }
        public string Uid { get; set; }
        public string AssociatedAsset { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string ExternalId { get; set; }
        public List<Parameter> Parameters { get; set; }
    }

    public class Parameter
    {
        public string Key { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// The alarm snapshot of one asset.
    /// </summary>
    public class AssetAlarms
    {
        public string AssetUid { get; set; }
        public IEnumerable<Alarm> Alarms { get; set; }
    }

    /// <summary>
    /// A message of alarm snapshots, one per asset; serialized as an object with its Items.
    /// </summary>
    [JsonObject]
    public class AlarmCollection : IEnumerable<AssetAlarms>
    {
        public List<AssetAlarms> Items { get; set; } = new List<AssetAlarms>();

        public IEnumerator<AssetAlarms> GetEnumerator() => (Items ?? new List<AssetAlarms>()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class ParameterExtensions
    {
        /// <summary>
        /// True when both lists hold the same keys with equal values, order aside; null counts as empty.
        /// </summary>
        public static bool AreParametersEquals(this List<Parameter> parameters, List<Parameter> others)
        {
            var left = parameters ?? new List<Parameter>();
            var right = others ?? new List<Parameter>();
            return left.Count == right.Count
                && left.All(p => right.Any(o => o.Key == p.Key && Equals(o.Value?.ToString(), p.Value?.ToString())));
        }
    }
}
