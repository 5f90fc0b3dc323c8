/*
 * Settings for the detectors cache: whether the adapter cache is on and which device type it
 * serves.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace SurvisionAdapter.Config
{
    [ConfigSection("DetectorsCache")]
    public class DetectorsCacheConfig : IDetectorsCacheConfig
    {
        public bool EnableAdapterCache { get; set; }

        /// <summary>
        /// DetectionUnit, ITransiteCountUnit or ITrafficDetectionUnit.
        /// </summary>
        public string DeviceType { get; set; }
    }
}
