using System;

namespace SurvisionAdapter.DataModel
{
    /// <summary>
    /// Transit records a single vehicle passage on a lane.
    /// </summary>
    public class Transit
    {
        public int Id { get; set; }

        public DateTime TimeStamp { get; set; }

        public DateTime MeasurementTime { get; set; }

        public int LaneId { get; set; }

        public int DetectionUnitId { get; set; } // Id of the detector connected to the specific lane ID.
    }
}
