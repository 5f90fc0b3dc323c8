// Stand-in for the platform library Braroro.Elvovia.TC.Libs.Mapping.AutoMapper: replaces its mapping profile base.
using AutoMapper;

namespace Braroro.Elvovia.TC.Libs.Mapping.AutoMapper
{
    /// <summary>
    /// An AutoMapper profile that takes its maps from OnRegisterMappings.
    /// </summary>
    public abstract class MapperConfigBase : Profile
    {
        protected MapperConfigBase()
        {
            OnRegisterMappings();
        }

        protected abstract void OnRegisterMappings();
    }
}
