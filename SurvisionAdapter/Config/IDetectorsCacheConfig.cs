using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace SurvisionAdapter.Config
{
    /// <summary>
    /// Settings for the local detectors cache.
    /// </summary>
    public interface IDetectorsCacheConfig
    {
        /// <summary>
        /// Indicates whether to use the detectors cache.
        /// </summary>
        bool EnableAdapterCache { get; }

        /// <summary>
        /// Device type value used together with the cache.
        /// </summary>
        string DeviceType { get;}
    }
}
