/*
 * Builds three lookup tables from all the assets the status map returns, and answers detector
 * queries from them. The constructor fills every table through the public Load methods. Calling
 * one of them again rebuilds that table from the current assets and replaces the field. Lookups of
 * an unknown key give null or an empty array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.StatusMap;
using SurvisionAdapter.Config;
using SurvisionAdapter.DataModel;

namespace SurvisionAdapter.Logic
{
    /// <summary>
    /// Lookup tables over the status map's assets: detection units and licence plate detectors by
    /// IP address, traffic detectors by the Id of the unit each names in DETECTION_UNIT_ID.
    /// </summary>
    internal class DetectorsCache : IDetectorsCache
    {
        private const string DETECTION_UNIT_ID = "DETECTION_UNIT_ID";
        private const string LANE_ID = "LANE_ID";

        private readonly IStatusMap statusMap;
        private readonly IDetectorsCacheConfig config;

        private Dictionary<string, Asset> detectionUnits;
        private Dictionary<int, Asset[]> trafficDetectors;
        private Dictionary<string, Asset> licencePlateDetectors;

        public DetectorsCache(IStatusMap statusMap, IDetectorsCacheConfig config)
        {
            this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));
            this.config = config ?? throw new ArgumentNullException(nameof(config));

            LoadDetectionUnits();
            LoadTrafficDetectors();
            LoadLicencePlateDetectors();
        }

        public Dictionary<string, Asset> LoadDetectionUnits()
        {
            // The enum's name, such as DetectionUnit, is compared with DeviceType as an exact
            // case-sensitive string. A config value of detectionunit therefore selects nothing.
            return detectionUnits = ByIpAddress(a => a.Type.ToString() == config.DeviceType);
        }

        public Dictionary<int, Asset[]> LoadTrafficDetectors()
        {
            // The Where drops assets whose DETECTION_UNIT_ID is missing or not an integer, before
            // GroupBy parses it again. For example, values "7", "7" and "x" give key 7 with two
            // detectors.
            return trafficDetectors = statusMap.Asset.GetAll()
                .Where(a => a.Type == AssetType.TrafficDetector && int.TryParse(GetParameter(a, DETECTION_UNIT_ID), out _))
                .GroupBy(a => int.Parse(GetParameter(a, DETECTION_UNIT_ID)))
                .ToDictionary(g => g.Key, g => g.ToArray());
        }

        public Dictionary<string, Asset> LoadLicencePlateDetectors()
        {
            return licencePlateDetectors = ByIpAddress(a => a.Type == AssetType.LicencePlateDetector);
        }

        /// <summary>
        /// A null ipAddress throws ArgumentNullException from the dictionary lookup, while an
        /// unknown address gives null.
        /// </summary>
        public Asset GetDetectorUnit(string ipAddress) => detectionUnits.GetValueOrDefault(ipAddress);

        public (string ipAddress, Asset asset)[] GetDetectorUnits() => detectionUnits.Select(u => (u.Key, u.Value)).ToArray();

        /// <summary>
        /// The unit's detector whose LANE_ID is the given code, or null.
        /// </summary>
        public Asset GetAssociatedDetector(int id, string code) => GetAssociatedDetectors(id).FirstOrDefault(d => GetParameter(d, LANE_ID) == code);

        public bool HasDetectorsAssociated(int id) => GetAssociatedDetectors(id).Length > 0;

        /// <summary>
        /// An unknown unit id yields an empty array instead of null, so the two methods above need
        /// no null check.
        /// </summary>
        public Asset[] GetAssociatedDetectors(int id) => trafficDetectors.GetValueOrDefault(id) ?? Array.Empty<Asset>();

        public Asset GetLicencePlateDetector(string ipAddress) => licencePlateDetectors.GetValueOrDefault(ipAddress);

        /// <summary>
        /// Counts the transits per lane: one measurement for each lane that has a detector of the unit.
        /// </summary>
        public List<Measurement> GetNotAggregatedMeasurements(List<Transit> measurements, DateTime endPeriod, int detectionUnitId)
        {
            var result = new List<Measurement>();
            // Transits on lanes 1, 1 and 2 give counts 2 and 1, both stamped with endPeriod. A
            // lane with no detector whose LANE_ID text equals the lane key's text gets no
            // measurement.
            foreach (var lane in measurements.GroupBy(m => m.LaneId))
            {
                var detector = GetAssociatedDetector(detectionUnitId, lane.Key.ToString());
                if (detector != null)
                    result.Add(new Measurement { AssociatedAsset = detector.Uid, MeasurementTime = endPeriod, Count = lane.Count() });
            }
            return result;
        }

        /// <summary>
        /// A later asset with the same address replaces an earlier one.
        /// </summary>
        private Dictionary<string, Asset> ByIpAddress(Func<Asset, bool> filter)
        {
            var map = new Dictionary<string, Asset>();
            foreach (var asset in statusMap.Asset.GetAll().Where(filter))
            {
                var ipAddress = asset.Parameters?.GetIpAddress();
                if (ipAddress != null)
                    map[ipAddress] = asset;
            }
            return map;
        }

        /// <summary>
        /// A missing Parameters list, a missing key or a null value all give null. Null fails
        /// int.TryParse and never equals a lane code.
        /// </summary>
        private static string GetParameter(Asset asset, string key) => asset.Parameters?.FirstOrDefault(p => p.Key == key)?.Value?.ToString();
    }
}
