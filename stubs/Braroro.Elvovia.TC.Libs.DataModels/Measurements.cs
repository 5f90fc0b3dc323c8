// Stand-in for the platform library Braroro.Elvovia.TC.Libs.DataModels: replaces its status, measurement
// and plate transaction model.
using System;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public enum WellKnownDetectionUnitStatusType
    {
        Default,
        Running,
        Dead,
        ON
    }

    public enum WellKnownTrafficDetectorStatusType
    {
        WellKnownTrafficDetectorStatusOk,
        WellKnownTrafficDetectorStatusErrUnknown,
        WellKnownTrafficDetectorStatusErrInterfaceDef,
        Fault
    }

    public class DiagnosticStatus
    {
        public string AssociatedAsset { get; set; }
        public DateTime StatusTime { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public int Status { get; set; }
    }

    /// <summary>
    /// The count of transits a detector saw in the period ending at MeasurementTime.
    /// </summary>
    public class Measurement
    {
        public string AssociatedAsset { get; set; }
        public DateTime MeasurementTime { get; set; }
        public int Count { get; set; }
    }

    public class LprTransactionLite
    {
        public long Id { get; set; }
        public string TransactionId { get; set; }
        public string CameraId { get; set; }
        public DateTime DetectionDateTime { get; set; }
        public DateTime TransactionDateTime { get; set; }
        public string PlateNumber { get; set; }
        public byte[] PlateImage { get; set; }
        public string PlateType { get; set; }
        public string PlateCountry { get; set; }
        public string PlateCoordinates { get; set; }
        public bool PlateRecognition { get; set; }
        public int Confidence { get; set; }
    }

    public class LprTransactionFull : LprTransactionLite
    {
        public byte[] OverviewImage { get; set; }
    }
}
