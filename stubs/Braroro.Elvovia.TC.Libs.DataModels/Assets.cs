// Stand-in for the platform library Braroro.Elvovia.TC.Libs.DataModels: replaces its asset model.
using System;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.DataModels.Geography;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public enum AssetType
    {
        DetectionUnit,
        TrafficDetector,
        LicencePlateDetector
    }

    public enum AssetCategoryType
    {
        Device,
        Vehicle
    }

    public enum RequestType
    {
        Create,
        Update,
        Remove
    }

    public class Asset
    {
        public int Id { get; set; }
        public string Uid { get; set; }
        public string ExternalId { get; set; }
        public AssetType Type { get; set; }
        public AssetCategoryType Category { get; set; }
        public bool Disabled { get; set; }
        public Geometry Geometry { get; set; }
        public DateTime LastUpdate { get; set; }
        public List<AssetParameter> Parameters { get; set; }
    }

    public class AssetParameter
    {
        public string Key { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// An asset as the camera side knows it.
    /// </summary>
    public class LprAsset
    {
        public int Id { get; set; }
        public DateTime LastUpdate { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public AssetType Type { get; set; }
        public List<SimpleParameter> Parameters { get; set; }
    }

    public class SimpleParameter
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}

namespace Braroro.Elvovia.TC.Libs.DataModels.Geography
{
    /// <summary>
    /// The location of an asset.
    /// </summary>
    public class Geometry
    {
        public Point Point { get; set; }

        public Point GetPoint() => Point;
    }

    public class Point
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
