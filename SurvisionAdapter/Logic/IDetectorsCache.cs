/*
 * Declares internal lookups of Asset records by IP address string or integer id, bulk loaders
 * returning dictionaries, and a method turning Transit lists into Measurement lists for one
 * detection unit up to a period end.
 */
using System;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.DataModels;
using SurvisionAdapter.DataModel;

namespace SurvisionAdapter.Logic
{
    internal interface IDetectorsCache
    {
        Asset GetDetectorUnit(string ipAddress);
        (string ipAddress, Asset asset)[] GetDetectorUnits();
        Dictionary<string, Asset> LoadDetectionUnits();
        Dictionary<int, Asset[]> LoadTrafficDetectors();
        Dictionary<string, Asset> LoadLicencePlateDetectors();
        Asset GetAssociatedDetector(int id, string code);
        bool HasDetectorsAssociated(int id);
        Asset[] GetAssociatedDetectors(int id);
        Asset GetLicencePlateDetector(string ipAddress);
        List<Measurement> GetNotAggregatedMeasurements(List<Transit> measurements, DateTime endPeriod, int detectionUnitId);
    }
}
