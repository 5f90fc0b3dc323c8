/*
 * Exposes one setting, a device type string, read from configuration.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace SurvisionAdapter.Config
{
    public interface IOmniaMappingConfiguration
    {
        string DeviceType { get; }
    }
}
