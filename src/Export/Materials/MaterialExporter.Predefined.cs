/*
 * Converts Revit appearance assets into a MaterialData whose Appearance holds PBR-style values,
 * one reader per asset schema: metallic paint, mirror, plastic/vinyl, and the advanced opaque,
 * glazing, layered and metal schemas. The first three start from ImportFromRenderMaterial, which
 * also hands back a tint that is applied once the schema's own albedo is in place. The advanced
 * readers start from ImportFromPrismCommon, which reads the shared surface albedo, cutout, normal
 * and roughness. Each reader reads its parameters through appearance.Get, falls back to a fixed
 * default when a value is absent, and prefers a texture over a constant wherever a parameter can
 * be either. Several readers also add keywords naming the chosen variant, and two lookup tables
 * supply reflectance and glossiness for preset paint and plastic variants.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using LiveSyncNET;
using Microsoft.Extensions.Logging;
using System.Numerics;

namespace ElraLor.LiveSync.Revit.Export.Materials {
    partial class MaterialExporter {
        MaterialData ImportFromAssetMetallicPaint(Asset appearance) {

            // The render-material pass supplies the starting appearance; the values set below
            // overwrite parts of it, and anything not set here keeps what that pass produced.
            var data = ImportFromRenderMaterial(appearance, out var tint);
            var m = data.Appearance;
            var _ = appearance.Get(MetallicPaint.MetallicpaintBaseColorByObject)?.AsBoolean();
            // A missing or unreadable base colour falls back to an untextured grey of 204/255,
            // about 0.8 in each channel.
            var baseColor = GetColorOrTexture(appearance.Get(MetallicPaint.MetallicpaintBaseColor)) ?? (new Vector3(204f / 255), null);
            var baseHighlightSpread = appearance.Get(MetallicPaint.MetallicpaintBaseHighlightspread)?.AsDouble();
            // Missing enums default to flecks Enable, pearl Chromatic and topcoat Carpaint, so an
            // asset with none of them set ends up with the keywords flecked, chromatic, pearl and
            // car-paint.
            var flecks = appearance.Get(MetallicPaint.MetallicpaintFlecks)?.AsEnum<MetallicpaintFlecksType>() ?? MetallicpaintFlecksType.Enable;
            var flecksColorByObject = appearance.Get(MetallicPaint.MetallicpaintFlecksColorByObject)?.AsBoolean();
            var flecksColor = GetColorOrTexture(appearance.Get(MetallicPaint.MetallicpaintFlecksColor)) ?? (new Vector3(0.471f), null);
            var flecksSize = appearance.Get(MetallicPaint.MetallicpaintFlecksSize)?.AsDouble();

            var pearl = appearance.Get(MetallicPaint.MetallicpaintPearl)?.AsEnum<MetallicpaintPearlType>() ?? MetallicpaintPearlType.Chromatic;
            var pearlAmount = appearance.Get(MetallicPaint.MetallicpaintPearlAmount)?.AsDouble();
            var pearlColorByObject = appearance.Get(MetallicPaint.MetallicpaintPearlColorByObject)?.AsBoolean();
            var pearlColor = GetColorOrTexture(appearance.Get(MetallicPaint.MetallicpaintPearlColor)) ?? (new Vector3(0.8f, 0.118f, 0.0f), null);
            var pearlIor = appearance.Get(MetallicPaint.MetallicpaintPearlIor)?.AsDouble();
            var topcoat = appearance.Get(MetallicPaint.MetallicpaintTopcoat)?.AsEnum<MetallicpaintTopcoatType>() ?? MetallicpaintTopcoatType.Carpaint;
            var topcoatGlossy = appearance.Get(MetallicPaint.MetallicpaintTopcoatGlossy)?.AsDouble() ?? 0.8;
            var topcoatFalloff = appearance.Get(MetallicPaint.MetallicpaintTopcoatFalloff)?.AsDouble() ?? 0.2;
            var finish = appearance.Get(MetallicPaint.MetallicpaintFinish)?.AsEnum<MetallicpaintFinishType>() ?? MetallicpaintFinishType.Smooth;
            var finishPeelAmount = appearance.Get(MetallicPaint.MetallicpaintFinishPeelamount)?.AsDouble();

            m.SurfaceType = MaterialAsset.TypeMetal;
            // Only one of AlbedoMap and AlbedoColor is written: a texture wins, otherwise the
            // constant colour is used.
            if (baseColor.Texture is not null) {
                m.AlbedoMap = ToTextureDeclaration(baseColor.Texture);
            }
            else {
                m.AlbedoColor = baseColor.Color;
            }
            // Runs after the albedo has been chosen, so the tint from the render-material pass is
            // applied to this schema's colour or map.
            ApplyTintToAlbedo(m, tint);
            const double defaultMetalness = 0.5;
            // Preset topcoats take reflectance, reflectivity at 90 degrees and glossiness from the
            // table. A preset missing from the table leaves reflectivity and roughness as the
            // render-material pass set them.
            if (topcoat != MetallicpaintTopcoatType.Custom && MetallicPaintProperties.TryGetValue(topcoat, out var c)) {
                SetReflectivity(m, c.Reflectance, c.ReflectivityAt90Deg);
                m.Roughness = 1 - c.Glossiness;
            }
            else if (topcoat == MetallicpaintTopcoatType.Custom) {
                // Custom topcoat: with the defaults of glossy 0.8 and falloff 0.2 this gives
                // Reflectiveness 0.8 and Roughness (1 - 0.8) / 2 = 0.1.
                m.Reflectiveness = 1 - topcoatFalloff;
                m.Roughness = (1 - topcoatGlossy) / 2;
            }
            // Metalness is 0.5 for every topcoat, Custom included.
            m.Metalness = defaultMetalness;
            if (flecks == MetallicpaintFlecksType.Enable) {
                data.AddKeyword("flecked");
            }
            // Chromatic pearl adds both chromatic and pearl, Custom adds only pearl, and any other
            // value adds nothing.
            switch (pearl) {
            default:
                break;
            case MetallicpaintPearlType.Chromatic:
                data.AddKeyword("chromatic");
                data.AddKeyword("pearl");
                break;
            case MetallicpaintPearlType.Custom:
                data.AddKeyword("pearl");
                break;
            }
            // Custom topcoat, and any value not listed, adds no topcoat keyword.
            switch (topcoat) {
            default:
                break;
            case MetallicpaintTopcoatType.Carpaint:
                data.AddKeyword("car-paint");
                break;
            case MetallicpaintTopcoatType.Chrome:
                data.AddKeyword("chrome");
                break;
            case MetallicpaintTopcoatType.Matte:
                data.AddKeyword("matte");
                break;
            }
            if (finish == MetallicpaintFinishType.Peeling) {
                data.AddKeyword("orange-peel");
            }
            return data;
        }

        /// <summary>
        /// Builds a perfect mirror: fully opaque, zero roughness, full reflectiveness and
        /// metalness. The mirror tint, white by default, becomes the albedo before the
        /// render-material tint is applied. SurfaceType is the literal "Generic" and not one of the
        /// MaterialAsset constants.
        /// </summary>
        MaterialData ImportFromAssetMirror(Asset appearance) {
            var data = ImportFromRenderMaterial(appearance, out var tint);
            var m = data.Appearance;
            var _ = appearance.Get(Mirror.MirrorColorByObject)?.AsBoolean() ?? false;
            var tintColor = GetColorOrTexture(appearance.Get(Mirror.MirrorTintcolor)) ?? (Vector3.One, null);
            m.SurfaceType = "Generic";
            m.Alpha = 1;
            m.Roughness = 0;
            m.Reflectiveness = 1;
            m.Metalness = 1;
            if (tintColor.Texture is not null) {
                m.AlbedoMap = ToTextureDeclaration(tintColor.Texture);
            }
            else {
                m.AlbedoColor = tintColor.Color;
            }
            ApplyTintToAlbedo(m, tint);
            data.AddKeyword("mirror");
            return data;
        }

        /// <summary>
        /// Maps plastic and vinyl assets. Both height textures are built before it is known which
        /// one will be used, and the variant is picked from the (type, application) pair.
        /// </summary>
        MaterialData ImportFromAssetPlasticVinyl(Asset appearance) {
            var data = ImportFromRenderMaterial(appearance, out var tint);
            var m = data.Appearance;
            var type = appearance.Get(PlasticVinyl.PlasticvinylType)?.AsEnum<PlasticvinylType>() ?? PlasticvinylType.Plasticsolid;
            var _ = appearance.Get(PlasticVinyl.PlasticvinylColorByObject)?.AsBoolean() ?? false;
            var baseColor = GetColorOrTexture(appearance.Get(PlasticVinyl.PlasticvinylColor)) ?? (Vector3.One, null);
            var application = appearance.Get(PlasticVinyl.PlasticvinylApplication)?.AsEnum<PlasticvinylApplicationType>() ?? PlasticvinylApplicationType.Polished;
            var bumpType = appearance.Get(PlasticVinyl.PlasticvinylBump)?.AsEnum<PlasticvinylBumpType>() ?? PlasticvinylBumpType.None;
            // The relief bump amount defaults to 0.05. The pattern amount defaults to 0.25 and is
            // halved before its height texture is built, so the default pattern is built with
            // 0.125.
            var bumpAmount = appearance.Get(PlasticVinyl.PlasticvinylBumpAmount)?.AsDouble() ?? 0.05;
            var reliefBumpTexture = GetHeightTexture(appearance.Get(PlasticVinyl.PlasticvinylBumpMap), bumpAmount);
            var patternType = appearance.Get(PlasticVinyl.PlasticvinylPattern)?.AsEnum<PlasticvinylPatternType>() ?? PlasticvinylPatternType.None;
            var patternAmount = appearance.Get(PlasticVinyl.PlasticvinylPatternAmount)?.AsDouble() ?? 0.25;
            var perlinPatternTexture = GetHeightTexture(appearance.Get(PlasticVinyl.PlasticvinylPatternMap), patternAmount / 2);
            m.SurfaceType = MaterialAsset.TypePlastic;
            if (baseColor.Texture is not null) {
                m.AlbedoMap = ToTextureDeclaration(baseColor.Texture);
            }
            else {
                m.AlbedoColor = baseColor.Color;
            }
            ApplyTintToAlbedo(m, tint);
            // Keyed by the pair of type and application. A pair missing from the table leaves
            // roughness, reflectivity and alpha as they came from the render-material pass. Alpha
            // is 1 minus the table's transparency, so a transparency of 0.3 gives Alpha 0.7.
            if (PlasticVinylProperties.TryGetValue((type, application), out var refl)) {
                m.Roughness = 1 - refl.Glossiness;
                SetReflectivity(m, refl.Reflectance, 1.0);
                m.Alpha = 1 - refl.Transparency;
            }
            // A custom pattern sets its normal map first. A custom relief bump replaces it only
            // when its Amount is strictly larger, with a null texture counting as 0. For example,
            // a pattern Amount of 0.125 against a relief Amount of 0.05 keeps the pattern.
            if (patternType == PlasticvinylPatternType.Custom) {
                SetNormalMap(m, perlinPatternTexture);
                var patternNormalAmount = perlinPatternTexture?.Amount ?? 0.0;
                if (bumpType == PlasticvinylBumpType.Custom) {
                    var reliefNormalAmount = reliefBumpTexture?.Amount ?? 0.0;
                    if (reliefNormalAmount > patternNormalAmount) {
                        SetNormalMap(m, reliefBumpTexture);
                    }
                }
            }
            else if (bumpType == PlasticvinylBumpType.Custom) {
                SetNormalMap(m, reliefBumpTexture);
                // Bump is set only on this relief-only path; the pattern paths leave it as it was.
                m.Bump = reliefBumpTexture?.Amount;
            }
            // Type and application each add at most one keyword; values that are not listed add
            // none.
            switch (type) {
            default:
                break;
            case PlasticvinylType.Plasticsolid:
                data.AddKeyword("solid");
                break;
            case PlasticvinylType.Plastictransparent:
                data.AddKeyword("transparent");
                break;
            case PlasticvinylType.Vinyl:
                data.AddKeyword("vinyl");
                break;
            }
            switch (application) {
            default:
                break;
            case PlasticvinylApplicationType.Polished:
                data.AddKeyword("polished");
                break;
            case PlasticvinylApplicationType.Glossy:
                data.AddKeyword("glossy");
                break;
            case PlasticvinylApplicationType.Matte:
                data.AddKeyword("matte");
                break;
            }
            return data;
        }

        /// <summary>
        /// Builds a fresh appearance instead of starting from the render-material pass, so no tint
        /// is applied and no SurfaceType is set; callers set SurfaceType themselves where they need
        /// one.
        /// </summary>
        MaterialData ImportFromPrismCommon(Asset appearance) {
            // A surface normal texture is used only when GetTexture returns a NormalTextureData;
            // any other texture type ends up as null.
            var normalTexture = GetTexture(appearance.Get(AdvancedOpaque.SurfaceNormal)) as NormalTextureData;
            var cutoutTexture = GetTexture(appearance.Get(AdvancedOpaque.SurfaceCutout));
            var albedo = GetColorOrTexture(appearance.Get(AdvancedOpaque.SurfaceAlbedo)) ?? (Vector3.One, null);
            var ndf = appearance.Get(AdvancedOpaque.SurfaceNdfType)?.AsEnum<SurfaceNdfType>() ?? SurfaceNdfType.Ggx;
            // Roughness defaults to a constant 0.2 when the property is absent.
            var roughness = GetDoubleOrTexture(appearance.Get(AdvancedOpaque.SurfaceRoughness)) ?? (0.2, null);
            var anisotropy = GetDoubleOrTexture(appearance.Get(AdvancedOpaque.SurfaceAnisotropy)) ?? (0.0, null);
            var rotation = GetDoubleOrTexture(appearance.Get(AdvancedOpaque.SurfaceRotation)) ?? (0.0, null);
            var material = new MaterialAppearance();
            var data = new MaterialData { Appearance = material };
            if (albedo.Texture is not null) {
                material.AlbedoMap = ToTextureDeclaration(albedo.Texture);
            }
            else {
                material.AlbedoColor = albedo.Color;
            }
            material.AlphaMap = ToTextureDeclaration(cutoutTexture, true);
            SetNormalMap(material, normalTexture);
            // As with albedo, a roughness texture becomes RoughnessMap and takes precedence over
            // the constant Roughness level.
            if (roughness.Texture is not null) {
                material.RoughnessMap = ToTextureDeclaration(roughness.Texture, true);
            }
            else {
                material.Roughness = roughness.Level;
            }
            return data;
        }

        /// <summary>
        /// Glazing starts from the common surface values and then replaces albedo with the
        /// transmission colour, white by default. It clears whichever of map or colour the common
        /// pass set, so only one remains.
        /// </summary>
        MaterialData ImportFromPrismGlazing(Asset appearance) {
            var data = ImportFromPrismCommon(appearance);
            var m = data.Appearance;
            var trColor = GetColorOrTexture(appearance.Get(AdvancedGlazing.GlazingTransmissionColor)) ?? (Vector3.One, null);
            var trRoughness = GetDoubleOrTexture(appearance.Get(AdvancedGlazing.GlazingTransmissionRoughness)) ?? (0.2, null);
            var f0 = GetColorOrTexture(appearance.Get(AdvancedGlazing.GlazingF0)) ?? (new Vector3(0.08f), null);
            m.SurfaceType = MaterialAsset.TypeGlass;
            if (trColor.Texture is not null) {
                m.AlbedoMap = ToTextureDeclaration(trColor.Texture);
                m.AlbedoColor = null;
            }
            else {
                m.AlbedoMap = null;
                m.AlbedoColor = trColor.Color;
            }

            // Transmission roughness drives the alpha: a texture becomes AlphaMap with Alpha
            // cleared, otherwise its level, 0.2 by default, becomes Alpha with AlphaMap cleared.
            // Either way this replaces the cutout map that the common pass set.
            if (trRoughness.Texture is not null) {
                m.AlphaMap = ToTextureDeclaration(trRoughness.Texture, true);
                m.Alpha = null;
            }
            else {
                m.AlphaMap = null;
                m.Alpha = trRoughness.Level;
            }

            // A constant F0 colour, grey 0.08 by default, is reduced to its luminance and used as
            // reflectance, with 0 reflectivity at 90 degrees.
            if (f0.Texture is not null) {
                m.ReflectivityMap = ToTextureDeclaration(f0.Texture, true);
            }
            else {
                SetReflectivity(m, ColorTools.GetColorLuminance(f0.Color), 0.0);
            }
            return data;
        }

        /// <summary>
        /// Layered assets are mapped onto a new appearance. The common pass is kept only for its
        /// cutout AlphaMap and as a fallback source of the normal map and bump, so its albedo and
        /// roughness are dropped. SurfaceType is left unset.
        /// </summary>
        MaterialData ImportFromPrismLayered(Asset appearance) {
            var baseData = ImportFromPrismCommon(appearance);
            var baseAppearance = baseData.Appearance;
            var f0 = GetDoubleOrTexture(appearance.Get(AdvancedLayered.LayeredF0)) ?? (0.02, null);
            var thickness = GetDoubleOrTexture(appearance.Get(AdvancedLayered.LayeredFraction)) ?? (1.0, null);
            var bottomF0 = GetColorOrTexture(appearance.Get(AdvancedLayered.LayeredBottomF0)) ?? (Vector3.One, null);
            var diffuse = GetColorOrTexture(appearance.Get(AdvancedLayered.LayeredDiffuse)) ?? (Vector3.One, null);
            var normalTexture = GetTexture(appearance.Get(AdvancedLayered.LayeredNormal)) as NormalTextureData;
            var bottomNdf = appearance.Get(AdvancedLayered.LayeredNdfType)?.AsEnum<LayeredNdfType>() ?? LayeredNdfType.Ggx;
            var bottomRoughness = GetDoubleOrTexture(appearance.Get(AdvancedLayered.LayeredRoughness)) ?? (0.2, null);
            var bottomAnisotropy = GetDoubleOrTexture(appearance.Get(AdvancedLayered.LayeredAnisotropy)) ?? (0.0, null);
            var bottomRotation = appearance.Get(AdvancedLayered.LayeredRotation)?.AsDouble() ?? 0.0;
            var material = new MaterialAppearance();
            var data = new MaterialData { Appearance = material };
            material.AlphaMap = baseAppearance.AlphaMap;
            if (diffuse.Texture is not null) {
                material.AlbedoMap = ToTextureDeclaration(diffuse.Texture);
            }
            else {
                material.AlbedoColor = diffuse.Color;
            }
            if (bottomRoughness.Texture is not null) {
                material.RoughnessMap = ToTextureDeclaration(bottomRoughness.Texture, true);
            }
            else {
                material.Roughness = bottomRoughness.Level;
            }
            // Reflectivity priority: a top-layer F0 texture first, then a bottom-layer F0 texture,
            // otherwise the constant top F0 level, 0.02 by default.
            if (f0.Texture is not null) {
                material.ReflectivityMap = ToTextureDeclaration(f0.Texture, true);
            }
            else if (bottomF0.Texture is not null) {
                material.ReflectivityMap = ToTextureDeclaration(bottomF0.Texture, true);
            }
            else {
                material.Reflectiveness = f0.Level;
            }
            // A layered normal that is a NormalTextureData wins. Otherwise both NormalMap and Bump
            // are copied from the common pass so that the two stay paired.
            if (normalTexture is not null) {
                SetNormalMap(material, normalTexture);
            }
            else {
                material.NormalMap = baseAppearance.NormalMap;
                material.Bump = baseAppearance.Bump;
            }

            return data;
        }


        /// <summary>
        /// Metal keeps the common pass's roughness, cutout and normal map. Its F0 colour, white by
        /// default, replaces the albedo, and whichever of map or colour is not used is cleared.
        /// </summary>
        MaterialData ImportFromPrismMetal(Asset appearance) {
            var data = ImportFromPrismCommon(appearance);
            var m = data.Appearance;
            var f0 = GetColorOrTexture(appearance.Get(AdvancedMetal.MetalF0)) ?? (Vector3.One, null);
            m.SurfaceType = MaterialAsset.TypeMetal;
            m.Metalness = 1;
            if (f0.Texture is not null) {
                m.AlbedoMap = ToTextureDeclaration(f0.Texture);
                m.AlbedoColor = null;
            }
            else {
                m.AlbedoMap = null;
                m.AlbedoColor = f0.Color;
            }
            // Reflectiveness is fixed at 1.0, matching Metalness 1, whatever the F0 value is.
            m.Reflectiveness = 1.0;
            return data;
        }
    }
}
