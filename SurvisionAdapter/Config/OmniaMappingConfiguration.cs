/*
 * Settable implementation of IOmniaMappingConfiguration, tagged with the
 * "OmniaMappingConfiguration" section name and holding only the device type string.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.DataModels;

namespace SurvisionAdapter.Config
{
    [ConfigSection("OmniaMappingConfiguration")]
    public class OmniaMappingConfiguration : IOmniaMappingConfiguration
    {
        public string DeviceType {get;set;}
    }
}
