// Stands in for Revit's visual asset schema classes (Autodesk.Revit.DB.Visual): static classes whose string
// properties give the names under which an appearance asset holds each property. Only the names src reads.
namespace Autodesk.Revit.DB.Visual
{
    public static class SchemaCommon
    {
        public static string BaseSchema => "BaseSchema";
    }

    public static class Generic
    {
        public static string ColorByObject => "color_by_object";
        public static string CommonTintColor => "common_Tint_color";
        public static string CommonTintToggle => "common_Tint_toggle";
        public static string GenericBumpAmount => "generic_bump_amount";
        public static string GenericBumpMap => "generic_bump_map";
        public static string GenericCutoutOpacity => "generic_cutout_opacity";
        public static string GenericDiffuse => "generic_diffuse";
        public static string GenericDiffuseImageFade => "generic_diffuse_image_fade";
        public static string GenericGlossiness => "generic_glossiness";
        public static string GenericIsMetal => "generic_is_metal";
        public static string GenericReflectivityAt0deg => "generic_reflectivity_at_0deg";
        public static string GenericReflectivityAt90deg => "generic_reflectivity_at_90deg";
        public static string GenericRefractionIndex => "generic_refraction_index";
        public static string GenericRefractionTranslucencyWeight => "generic_refraction_translucency_weight";
        public static string GenericSelfIllumColorTemperature => "generic_self_illum_color_temperature";
        public static string GenericSelfIllumFilterMap => "generic_self_illum_filter_map";
        public static string GenericSelfIllumLuminance => "generic_self_illum_luminance";
        public static string GenericTransparency => "generic_transparency";
        public static string GenericTransparencyImageFade => "generic_transparency_image_fade";
    }

    public static class UnifiedBitmap
    {
        public static string TextureRealWorldOffsetX => "texture_RealWorldOffsetX";
        public static string TextureRealWorldOffsetY => "texture_RealWorldOffsetY";
        public static string TextureRealWorldScaleX => "texture_RealWorldScaleX";
        public static string TextureRealWorldScaleY => "texture_RealWorldScaleY";
        public static string TextureURepeat => "texture_URepeat";
        public static string TextureVRepeat => "texture_VRepeat";
        public static string TextureWAngle => "texture_WAngle";
        public static string UnifiedbitmapBitmap => "unifiedbitmap_Bitmap";
        public static string UnifiedbitmapInvert => "unifiedbitmap_Invert";
        public static string UnifiedbitmapRGBAmount => "unifiedbitmap_RGBAmount";
    }

    public static class BumpMap
    {
        public static string BumpmapBitmap => "bumpmap_Bitmap";
        public static string BumpmapDepth => "bumpmap_Depth";
        public static string BumpmapNormalScale => "bumpmap_NormalScale";
        public static string BumpmapType => "bumpmap_Type";
        public static string TextureRealWorldOffsetX => "texture_RealWorldOffsetX";
        public static string TextureRealWorldOffsetY => "texture_RealWorldOffsetY";
        public static string TextureRealWorldScaleX => "texture_RealWorldScaleX";
        public static string TextureRealWorldScaleY => "texture_RealWorldScaleY";
        public static string TextureURepeat => "texture_URepeat";
        public static string TextureVRepeat => "texture_VRepeat";
        public static string TextureWAngle => "texture_WAngle";
    }

    public static class Ceramic
    {
        public static string CeramicApplication => "ceramic_application";
        public static string CeramicBump => "ceramic_bump";
        public static string CeramicBumpAmount => "ceramic_bump_amount";
        public static string CeramicBumpMap => "ceramic_bump_map";
        public static string CeramicColor => "ceramic_color";
        public static string CeramicColorByObject => "ceramic_color_by_object";
        public static string CeramicPattern => "ceramic_pattern";
        public static string CeramicPatternAmount => "ceramic_pattern_amount";
        public static string CeramicPatternMap => "ceramic_pattern_map";
        public static string CeramicType => "ceramic_type";
    }

    public static class Concrete
    {
        public static string ConcreteBmMap => "concrete_bm_map";
        public static string ConcreteBrightmode => "concrete_brightmode";
        public static string ConcreteBumpAmount => "concrete_bump_amount";
        public static string ConcreteBumpMap => "concrete_bump_map";
        public static string ConcreteColor => "concrete_color";
        public static string ConcreteFinish => "concrete_finish";
        public static string ConcreteSealant => "concrete_sealant";
    }

    public static class Glazing
    {
        public static string GlazingColorByObject => "glazing_color_by_object";
        public static string GlazingNoLevels => "glazing_no_levels";
        public static string GlazingReflectance => "glazing_reflectance";
        public static string GlazingTransmittanceColor => "glazing_transmittance_color";
        public static string GlazingTransmittanceMap => "glazing_transmittance_map";
    }

    public static class Hardwood
    {
        public static string HardwoodApplication => "hardwood_application";
        public static string HardwoodColor => "hardwood_color";
        public static string HardwoodFinish => "hardwood_finish";
        public static string HardwoodImperfections => "hardwood_imperfections";
        public static string HardwoodImperfectionsAmount => "hardwood_imperfections_amount";
        public static string HardwoodImperfectionsShader => "hardwood_imperfections_shader";
        public static string HardwoodTintColor => "hardwood_tint_color";
        public static string HardwoodTintEnabled => "hardwood_tint_enabled";
    }

    public static class MasonryCMU
    {
        public static string MasonryCMUApplication => "masonrycmu_application";
        public static string MasonryCMUColor => "masonrycmu_color";
        public static string MasonryCMUColorByObject => "masonrycmu_color_by_object";
        public static string MasonryCMUPattern => "masonrycmu_pattern";
        public static string MasonryCMUPatternHeight => "masonrycmu_pattern_height";
        public static string MasonryCMUPatternMap => "masonrycmu_pattern_map";
        public static string MasonryCMUType => "masonrycmu_type";
    }

    public static class Metal
    {
        public static string MetalColor => "metal_color";
        public static string MetalFinish => "metal_finish";
        public static string MetalPatina => "metal_patina";
        public static string MetalPattern => "metal_pattern";
        public static string MetalPatternHeight => "metal_pattern_height";
        public static string MetalPatternScale => "metal_pattern_scale";
        public static string MetalPatternShader => "metal_pattern_shader";
        public static string MetalPerforations => "metal_perforations";
        public static string MetalPerforationsCenter => "metal_perforations_center";
        public static string MetalPerforationsShader => "metal_perforations_shader";
        public static string MetalPerforationsSize => "metal_perforations_size";
        public static string MetalType => "metal_type";
    }

    public static class MetallicPaint
    {
        public static string MetallicpaintBaseColor => "metallicpaint_base_color";
        public static string MetallicpaintBaseColorByObject => "metallicpaint_base_color_by_object";
        public static string MetallicpaintBaseHighlightspread => "metallicpaint_base_highlightspread";
        public static string MetallicpaintFinish => "metallicpaint_finish";
        public static string MetallicpaintFinishPeelamount => "metallicpaint_finish_peelamount";
        public static string MetallicpaintFlecks => "metallicpaint_flecks";
        public static string MetallicpaintFlecksColor => "metallicpaint_flecks_color";
        public static string MetallicpaintFlecksColorByObject => "metallicpaint_flecks_color_by_object";
        public static string MetallicpaintFlecksSize => "metallicpaint_flecks_size";
        public static string MetallicpaintPearl => "metallicpaint_pearl";
        public static string MetallicpaintPearlAmount => "metallicpaint_pearl_amount";
        public static string MetallicpaintPearlColor => "metallicpaint_pearl_color";
        public static string MetallicpaintPearlColorByObject => "metallicpaint_pearl_color_by_object";
        public static string MetallicpaintPearlIor => "metallicpaint_pearl_ior";
        public static string MetallicpaintTopcoat => "metallicpaint_topcoat";
        public static string MetallicpaintTopcoatFalloff => "metallicpaint_topcoat_falloff";
        public static string MetallicpaintTopcoatGlossy => "metallicpaint_topcoat_glossy";
    }

    public static class Mirror
    {
        public static string MirrorColorByObject => "mirror_color_by_object";
        public static string MirrorTintcolor => "mirror_tintcolor";
    }

    public static class PlasticVinyl
    {
        public static string PlasticvinylApplication => "plasticvinyl_application";
        public static string PlasticvinylBump => "plasticvinyl_bump";
        public static string PlasticvinylBumpAmount => "plasticvinyl_bump_amount";
        public static string PlasticvinylBumpMap => "plasticvinyl_bump_map";
        public static string PlasticvinylColor => "plasticvinyl_color";
        public static string PlasticvinylColorByObject => "plasticvinyl_color_by_object";
        public static string PlasticvinylPattern => "plasticvinyl_pattern";
        public static string PlasticvinylPatternAmount => "plasticvinyl_pattern_amount";
        public static string PlasticvinylPatternMap => "plasticvinyl_pattern_map";
        public static string PlasticvinylType => "plasticvinyl_type";
    }

    public static class SolidGlass
    {
        public static string SolidglassBumpAmount => "solidglass_bump_amount";
        public static string SolidglassBumpEnable => "solidglass_bump_enable";
        public static string SolidglassBumpMap => "solidglass_bump_map";
        public static string SolidglassColorByObject => "solidglass_color_by_object";
        public static string SolidglassGlossiness => "solidglass_glossiness";
        public static string SolidglassReflectance => "solidglass_reflectance";
        public static string SolidglassRefractionIor => "solidglass_refr_ior";
        public static string SolidglassTransmittance => "solidglass_transmittance";
        public static string SolidglassTransmittanceCustomColor => "solidglass_transmittance_custom_color";
    }

    public static class Stone
    {
        public static string StoneApplication => "stone_application";
        public static string StoneBump => "stone_bump";
        public static string StoneBumpAmount => "stone_bump_amount";
        public static string StoneBumpMap => "stone_bump_map";
        public static string StoneColor => "stone_color";
        public static string StonePattern => "stone_pattern";
        public static string StonePatternAmount => "stone_pattern_amount";
        public static string StonePatternMap => "stone_pattern_map";
    }

    public static class WallPaint
    {
        public static string WallpaintApplication => "wallpaint_application";
        public static string WallpaintColor => "wallpaint_color";
        public static string WallpaintFinish => "wallpaint_finish";
    }

    public static class Water
    {
        public static string WaterBumpAmount => "water_bump_amount";
        public static string WaterColorByObject => "water_color_by_object";
        public static string WaterTintColor => "water_tint_color";
        public static string WaterTintEnable => "water_tint_enable";
        public static string WaterType => "water_type";
    }

    public static class AdvancedOpaque
    {
        public static string OpaqueAlbedo => "opaque_albedo";
        public static string OpaqueEmission => "opaque_emission";
        public static string OpaqueF0 => "opaque_f0";
        public static string OpaqueLuminance => "opaque_luminance";
        public static string OpaqueLuminanceModifier => "opaque_luminance_modifier";
        public static string OpaqueMfp => "opaque_mfp";
        public static string OpaqueMfpModifier => "opaque_mfp_modifier";
        public static string OpaqueTranslucency => "opaque_translucency";
        public static string SurfaceAlbedo => "surface_albedo";
        public static string SurfaceAnisotropy => "surface_anisotropy";
        public static string SurfaceCutout => "surface_cutout";
        public static string SurfaceNdfType => "surface_ndf_type";
        public static string SurfaceNormal => "surface_normal";
        public static string SurfaceRotation => "surface_rotation";
        public static string SurfaceRoughness => "surface_roughness";
    }

    public static class AdvancedTransparent
    {
        public static string SurfaceRoughness => "surface_roughness";
        public static string TransparentColor => "transparent_color";
        public static string TransparentDistance => "transparent_distance";
        public static string TransparentIor => "transparent_ior";
    }

    public static class AdvancedGlazing
    {
        public static string GlazingF0 => "glazing_f0";
        public static string GlazingTransmissionColor => "glazing_transmission_color";
        public static string GlazingTransmissionRoughness => "glazing_transmission_roughness";
    }

    public static class AdvancedLayered
    {
        public static string LayeredAnisotropy => "layered_anisotropy";
        public static string LayeredBottomF0 => "layered_bottom_f0";
        public static string LayeredDiffuse => "layered_diffuse";
        public static string LayeredF0 => "layered_f0";
        public static string LayeredFraction => "layered_fraction";
        public static string LayeredNdfType => "layered_ndf_type";
        public static string LayeredNormal => "layered_normal";
        public static string LayeredRotation => "layered_rotation";
        public static string LayeredRoughness => "layered_roughness";
    }

    public static class AdvancedMetal
    {
        public static string MetalF0 => "metal_f0";
    }
}
