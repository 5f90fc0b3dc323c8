/*
 * Registers the mappings that turn an Asset and its parameters into the LprAsset and
 * SimpleParameter shapes.
 */
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.DataModels.Geography;
using Braroro.Elvovia.TC.Libs.Mapping.AutoMapper;
using System.Collections.Generic;

namespace SurvisionAdapter.Mapping
{
    internal class MapperConfig : MapperConfigBase
    {
        protected override void OnRegisterMappings()
        {
            // Latitude and longitude both come from the geometry's point, and Parameters uses the
            // AssetParameter map below for each element.
            CreateMap<Asset, LprAsset>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
                .ForMember(dest => dest.LastUpdate, opt => opt.MapFrom(src => src.LastUpdate))
                .ForMember(dest => dest.Latitude, opt => opt.MapFrom(src => src.Geometry.GetPoint().Latitude))
                .ForMember(dest => dest.Longitude, opt => opt.MapFrom(src => src.Geometry.GetPoint().Longitude))
                .ForMember(dest => dest.Type, opt => opt.MapFrom(src => src.Type))
                .ForMember(dest => dest.Parameters, opt => opt.MapFrom(src => src.Parameters));


            // A null value becomes an empty string and any other value its ToString text, so a
            // value of 5 maps to "5".
            CreateMap<AssetParameter, SimpleParameter>()
                .ForMember(dest => dest.Key, opt => opt.MapFrom(src => src.Key))
                .ForMember(dest => dest.Value, opt => opt.MapFrom(src => src.Value != null ? src.Value.ToString() : string.Empty));
        }
    }
}
