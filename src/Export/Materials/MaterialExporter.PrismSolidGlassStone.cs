/*
 * Converts the advanced (Prism) opaque, transparent and wood schemas and the solid-glass and stone
 * schemas into MaterialData, and reads unified bitmap assets into TextureData. The Prism
 * converters build on ImportFromPrismCommon, and the other two build on ImportFromRenderMaterial,
 * which returns an empty appearance and the common tint color. Each color-or-texture pair follows
 * one rule: a texture fills the map and the plain value is cleared or left unset; otherwise the
 * plain value is used. Solid glass and stone then apply the tint, look up roughness and
 * reflectivity by type, set normal maps and add keywords.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Numerics;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using LiveSyncNET;

namespace ElraLor.LiveSync.Revit.Export.Materials {
    public partial class MaterialExporter {
        /// <summary>
        /// Opaque: albedo, optional emission and F0 reflectivity, each taken from either a texture
        /// or a value.
        /// </summary>
        MaterialData ImportFromPrismOpaque(Asset appearance) {
            MaterialData result = ImportFromPrismCommon(appearance);
            var material = result.Appearance;
            var (albedoColor, albedoMap) = GetColorOrTexture(appearance.Get(AdvancedOpaque.OpaqueAlbedo)) ?? (Vector3.One, null);
            // A missing F0 defaults to 0.02.
            var (reflectiveness, reflectivityMap) = GetDoubleOrTexture(appearance.Get(AdvancedOpaque.OpaqueF0)) ?? (0.02, null);

            var translucent =
                appearance.Get(AdvancedOpaque.OpaqueTranslucency)?.AsBoolean() ?? false;
            var transmissionDistance = appearance.Get(AdvancedOpaque.OpaqueMfp)?.AsDistance() ?? 0.0;
            var (subsurfaceAlbedo, subsurfaceAlbedoMap) = GetColorOrTexture(appearance.Get(AdvancedOpaque.OpaqueMfpModifier)) ?? (Vector3.One, null);

            bool emissionEnabled =
                appearance.Get(AdvancedOpaque.OpaqueEmission)?.AsBoolean() ?? false;
            double luminance =
                appearance.Get(AdvancedOpaque.OpaqueLuminance)?.AsDouble() ?? 0.0;
            var (emissiveColor, emissiveMap) = GetColorOrTexture(appearance.Get(AdvancedOpaque.OpaqueLuminanceModifier)) ?? (Vector3.One, null);

            if (albedoMap != null) {
                // The albedo map keeps its color, while the F0 map below is read in grayscale.
                material.AlbedoMap = ToTextureDeclaration(albedoMap, false);
                material.AlbedoColor = null;
            } else {
                material.AlbedoMap = null;
                material.AlbedoColor = albedoColor;
            }

            // Nothing emissive is written unless the emission toggle is on.
            if (emissionEnabled) {
                // Luminance is scaled by 1/1000, so 500 gives an emissiveness of 0.5.
                material.Emissiveness = luminance / 1000.0;
                if (emissiveMap != null) {
                    material.EmissiveMap = ToTextureDeclaration(emissiveMap, false);
                } else {
                    material.EmissiveColor = emissiveColor;
                }
            }

            if (reflectivityMap != null) {
                // F0 textures are read in grayscale, and the scalar is cleared so only the map
                // applies.
                material.ReflectivityMap = ToTextureDeclaration(reflectivityMap, true);
                material.Reflectiveness = null;
            } else {
                material.ReflectivityMap = null;
                material.Reflectiveness = reflectiveness;
            }

            return result;
        }

        /// <summary>
        /// Transparent: albedo from color or texture, and alpha derived from surface roughness.
        /// </summary>
        MaterialData ImportFromPrismTransparent(Asset appearance) {
            MaterialData result = ImportFromPrismCommon(appearance);
            var material = result.Appearance;
            var (albedo, albedoMap) = GetColorOrTexture(appearance.Get(AdvancedTransparent.TransparentColor)) ?? (Vector3.One, null);

            var ior = appearance.Get(AdvancedTransparent.TransparentIor)?.AsDouble() ?? 1.5;
            var transparentDistance =
                appearance.Get(AdvancedTransparent.TransparentDistance)?.AsDistance() ?? 0.0;

            var (roughness, roughnessMap) = GetDoubleOrTexture(appearance.Get(AdvancedTransparent.SurfaceRoughness)) ?? (0.2, null);

            double alpha;
            if (roughnessMap != null) {
                // A roughness texture fixes alpha at 0.1.
                alpha = 0.1f;
            } else {
                // Alpha rises with roughness: 0 gives 0.1, 1 gives 1.0, and the default 0.2 gives
                // 0.28.
                alpha = roughness * 0.9 + 0.1;
            }

            if (albedoMap != null) {
                material.AlbedoMap = ToTextureDeclaration(albedoMap, false);
                material.AlbedoColor = null;
            } else {
                material.AlbedoMap = null;
                material.AlbedoColor = albedo;
            }

            material.Alpha = alpha;
            // Reflectivity is fixed at 0.1, with 0.5 at 90°, whatever the asset holds.
            SetReflectivity(material, 0.1, 0.5);

            return result;
        }

        MaterialData ImportFromPrismWood(Asset appearance) {
            MaterialData result = ImportFromPrismCommon(appearance);
            // Wood only sets the surface type after the common Prism import.
            result.Appearance.SurfaceType = MaterialAsset.TypeWood;
            return result;
        }

        /// <summary>
        /// Base for the hardwood, masonry, metal, solid-glass and stone converters: it returns a
        /// fresh, empty appearance and hands back the tint, which is null when the tint toggle is
        /// off or missing and 0.315 on each channel when the toggle is on but no color is stored.
        /// </summary>
        MaterialData ImportFromRenderMaterial(Asset appearance, out Vector3? tintColor) {
            MaterialData result = new() { Appearance = new MaterialAppearance() };

            bool tintToggle =
                appearance.Get(Generic.CommonTintToggle)?.AsBoolean() ?? false;
            if (tintToggle) {
                tintColor =
                    appearance.Get(Generic.CommonTintColor)?.AsColor() ?? new Vector3(0.315f);
            } else {
                tintColor = null;
            }

            return result;
        }

        MaterialData ImportFromAssetSolidGlass(Asset appearance) {
            MaterialData result = ImportFromRenderMaterial(appearance, out var tintColor);
            var material = result.Appearance;

            bool colorByObject =
                appearance.Get(SolidGlass.SolidglassColorByObject)?.AsBoolean() ?? false;

            // A missing enum property becomes the enum's zero value through default.
            SolidglassTransmittanceType transmittance = appearance.Get(SolidGlass.SolidglassTransmittance)?.AsEnum<SolidglassTransmittanceType>() ?? default;

            var (transColor, transTexture) = GetColorOrTexture(appearance.Get(SolidGlass.SolidglassTransmittanceCustomColor)) ?? (new Vector3(0.865f, 0.91f, 0.866f), null);

            double reflectance =
                appearance.Get(SolidGlass.SolidglassReflectance)?.AsDouble() ?? 0.15;
            double refractionIOR =
                appearance.Get(SolidGlass.SolidglassRefractionIor)?.AsDouble() ?? 1.56;
            double refractionFalloff =
                appearance.Get("solidglass_refr_falloff_distance")?.AsDistance() ?? 0.0;

            double glossiness =
                appearance.Get(SolidGlass.SolidglassGlossiness)?.AsDouble() ?? 0.0;

            SolidglassBumpEnableType bumpEnableType = appearance.Get(SolidGlass.SolidglassBumpEnable)?.AsEnum<SolidglassBumpEnableType>() ?? default;
            double bumpAmount =
                appearance.Get(SolidGlass.SolidglassBumpAmount)?.AsDouble() ?? 0.3;
            var bumpAssetProperty = appearance.Get(SolidGlass.SolidglassBumpMap);
            // Bump strength is half the amount, so the default 0.3 gives 0.15.
            NormalTextureData bumpTexture = GetHeightTexture(bumpAssetProperty, bumpAmount / 2);

            material.SurfaceType = MaterialAsset.TypeGlass;
            // Glass alpha is fixed at 0.15.
            material.Alpha = 0.15f;

            // Preset transmittances take their color from SolidGlassColors, CustomColor uses the
            // asset's texture or color, and any other type leaves the albedo unset.
            if (SolidGlassColors.TryGetValue(transmittance, out var transmittanceColor)) {
                material.AlbedoColor = transmittanceColor;
            } else if (transmittance == SolidglassTransmittanceType.CustomColor) {
                if (transTexture != null) {
                    material.AlbedoMap = ToTextureDeclaration(transTexture, false);
                } else {
                    material.AlbedoColor = transColor;
                }
            }

            ApplyTintToAlbedo(material, tintColor);

            // Only custom bumps get a normal map; rippled and wavy only add keywords below.
            switch (bumpEnableType) {
                case SolidglassBumpEnableType.Custom:
                    SetNormalMap(material, bumpTexture);
                    break;
            }

            // The default glossiness 0 gives full roughness 1.
            material.Roughness = 1.0 - glossiness;
            // Reflectance goes straight into reflectiveness, without SetReflectivity.
            material.Reflectiveness = reflectance;

            switch (transmittance) {
                case SolidglassTransmittanceType.Clear:
                    result.AddKeyword("clear");
                    break;
                case SolidglassTransmittanceType.Green:
                    result.AddKeyword("green");
                    break;
                case SolidglassTransmittanceType.Gray:
                    result.AddKeyword("gray");
                    break;
                case SolidglassTransmittanceType.Blue:
                    result.AddKeyword("blue");
                    break;
                case SolidglassTransmittanceType.Bluegreen:
                    result.AddKeyword("blue-green");
                    break;
                case SolidglassTransmittanceType.Bronze:
                    result.AddKeyword("bronze");
                    break;
            }

            switch (bumpEnableType) {
                case SolidglassBumpEnableType.Rippled:
                    result.AddKeyword("rippled");
                    break;
                case SolidglassBumpEnableType.Wavy:
                    result.AddKeyword("wavy");
                    break;
            }

            return result;
        }

        /// <summary>
        /// Stone: color or texture albedo, then roughness and reflectivity by application, and a
        /// bump normal map that takes priority over a custom pattern.
        /// </summary>
        MaterialData ImportFromAssetStone(Asset appearance) {
            var result = ImportFromRenderMaterial(appearance,
                out var tintColor);

            var material = result.Appearance;

            var (color, colorMap) = GetColorOrTexture(appearance.Get(Stone.StoneColor)) ?? (Vector3.One, null);

            StoneApplicationType stoneApplicationType = appearance.Get(Stone.StoneApplication)?.AsEnum<StoneApplicationType>() ?? default;

            StoneBumpType stoneBumpType = appearance.Get(Stone.StoneBump)?.AsEnum<StoneBumpType>() ?? default;
            var bumpAmount = appearance.Get(Stone.StoneBumpAmount)?.AsDouble() ?? 0.05;
            var bumpAssetProperty = appearance.Get(Stone.StoneBumpMap);
            // Custom bumps use the amount unhalved, while the pattern below halves its own amount,
            // so 0.15 gives 0.075.
            NormalTextureData stoneNormalMap = GetHeightTexture(bumpAssetProperty, bumpAmount);

            StonePatternType pattern = appearance.Get(Stone.StonePattern)?.AsEnum<StonePatternType>() ?? default;
            var amount = appearance.Get(Stone.StonePatternAmount)?.AsDouble() ?? 0.15;
            var patternMap = appearance.Get(Stone.StonePatternMap);
            NormalTextureData patternTexture =
                GetHeightTexture(patternMap, amount / 2);

            material.SurfaceType = MaterialAsset.TypeStone;

            if (colorMap != null) {
                material.AlbedoMap = ToTextureDeclaration(colorMap, false);
            } else {
                material.AlbedoColor = color;
            }

            ApplyTintToAlbedo(material, tintColor);

            // Applications missing from the table leave roughness and reflectivity unset.
            if (StoneProperties.TryGetValue(stoneApplicationType,
                    out (double reflectance, double glossiness) properties)) {
                material.Roughness = 1.0 - properties.glossiness;
                SetReflectivity(material, properties.reflectance, 1.0);
            }

            switch (stoneBumpType) {
                case StoneBumpType.Polishedgranite:
                    // Preset bumps load the asset's own texture through the velveteen helper:
                    // native size 15 gives a scale of 12 / 15 = 0.8 on U and -0.8 on V, with the
                    // bump amount unhalved.
                    SetNormalMap(material,
                        MakeVelveteenNormalMapData(
                            fileFinder.FixTexturePath(appearance.Get("granite_tex")?.AsString()),
                            15.0, bumpAmount));
                    break;
                case StoneBumpType.Stonewall:
                    // Stonewall's native size of 100 gives 0.12 and -0.12.
                    SetNormalMap(material,
                        MakeVelveteenNormalMapData(
                            fileFinder.FixTexturePath(appearance.Get("stonewall_tex")?.AsString()),
                            100.0, bumpAmount));
                    break;
                case StoneBumpType.Glossymarble:
                    SetNormalMap(material,
                        MakeVelveteenNormalMapData(
                            fileFinder.FixTexturePath(appearance.Get("marble_tex")?.AsString()),
                            15.0, bumpAmount));
                    break;
                case StoneBumpType.Custom:
                    SetNormalMap(material, stoneNormalMap);
                    break;
            }

            // The pattern normal is used only when no bump normal map was set, so the bump has
            // priority.
            if (material.NormalMap == null) {
                if (pattern == StonePatternType.Custom) {
                    SetNormalMap(material, patternTexture);
                }
            }

            switch (stoneApplicationType) {
                case StoneApplicationType.Polished:
                    result.AddKeyword("polished");
                    break;
                case StoneApplicationType.Glossy:
                    result.AddKeyword("glossy");
                    break;
                case StoneApplicationType.Matte:
                    result.AddKeyword("matte");
                    break;
                case StoneApplicationType.Unfinished:
                    result.AddKeyword("unfinished");
                    break;
            }

            // Only the three preset bumps add a keyword.
            switch (stoneBumpType) {
                case StoneBumpType.Polishedgranite:
                    result.AddKeyword("polished-granite");
                    break;
                case StoneBumpType.Stonewall:
                    result.AddKeyword("stone-wall");
                    break;
                case StoneBumpType.Glossymarble:
                    result.AddKeyword("glossy-marble");
                    break;
            }

            return result;
        }

        /// <summary>
        /// Reads a unified bitmap asset into TextureData; a missing or empty bitmap path gives
        /// null.
        /// </summary>
        TextureData GetUnifiedBitmap(Asset asset) {
            var path = asset.Get(UnifiedBitmap.UnifiedbitmapBitmap);
            string pathStr = path?.AsString() ?? string.Empty;
            if (pathStr == "") {
                return null;
            }

            double brightness =
                asset.Get(UnifiedBitmap.UnifiedbitmapRGBAmount)?.AsDouble() ?? 1.0;
            var invert = asset.Get(UnifiedBitmap.UnifiedbitmapInvert)?.AsBoolean() ?? false;
            asset.Get("texture_UScale", "unifiedbitmap_UScale")?.AsDouble();
            asset.Get("texture_VScale", "unifiedbitmap_VScale")?.AsDouble();
            double angle =
                asset.Get(UnifiedBitmap.TextureWAngle, "unifiedbitmap_WAngle")?.AsDouble() ?? 0.0;
            asset.Get("texture_UOffset", "unifiedbitmap_UOffset")?.AsDouble();
            asset.Get("texture_VOffset", "unifiedbitmap_VOffset")?.AsDouble();
            double realWorldScale1 = asset.Get(UnifiedBitmap.TextureRealWorldScaleX,
                                          "unifiedbitmap_RealWorldScaleX")?.AsDistance() ??
                                      1.0;
            double realWorldScale2 = asset.Get(UnifiedBitmap.TextureRealWorldScaleY,
                                          "unifiedbitmap_RealWorldScaleY")?.AsDistance() ??
                                      1.0;
            double realWorldOffset1 = asset.Get(UnifiedBitmap.TextureRealWorldOffsetX,
                                          "unifiedbitmap_RealWorldOffsetX")?.AsDistance() ??
                                      0.0;
            double realWorldOffset2 = asset.Get(UnifiedBitmap.TextureRealWorldOffsetY,
                                          "unifiedbitmap_RealWorldOffsetY")?.AsDistance() ??
                                      0.0;
            asset.Get(UnifiedBitmap.TextureURepeat, "unifiedbitmap_URepeat")?.AsBoolean();
            asset.Get(UnifiedBitmap.TextureVRepeat, "unifiedbitmap_VRepeat")?.AsBoolean();

            // The stored path goes through the file finder before it is used.
            string fixedPath = fileFinder.FixTexturePath(pathStr);
            // The scale is the reciprocal of the real-world size, e.g. 2 gives 0.5, and a size of
            // 0 gives infinity because double division does not throw; offsets pass through
            // unchanged, and the angle goes from degrees to radians, so 90 becomes π/2.
            return new TextureData {
                Path = fixedPath,
                Transformation = new TextureTransformation {
                    ScaleU = 1.0 / realWorldScale1,
                    ScaleV = 1.0 / realWorldScale2,
                    OffsetU = realWorldOffset1,
                    OffsetV = realWorldOffset2,
                    RotationAngle = angle / 180.0 * Math.PI
                },
                Brightness = brightness,
                Invert = invert
            };
        }
    }
}
