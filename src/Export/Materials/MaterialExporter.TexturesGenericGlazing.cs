/*
 * Turns Revit appearance assets into MaterialData and supplies the texture helpers they share.
 * Property readers resolve an AssetProperty to its own color or number, or to a texture read from
 * a connected asset by base schema. The "Or" readers return one of the two, while the "And"
 * readers always return the value plus an optional texture. ToTextureDeclaration and
 * AddImageProcessor build declarations from that data, appending image processors to copies rather
 * than editing in place. The decal, generic and glazing importers read their properties, and the
 * latter two start from ImportFromRenderMaterial, overwrite fields, and tint only after the albedo
 * is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using LiveSyncNET;

namespace ElraLor.LiveSync.Revit.Export.Materials
{
    public partial class MaterialExporter
    {
        /// <summary>
        /// Returns the first type name in the array below that occurs as a case-insensitive
        /// substring of the name, any keyword or the description. Null words are skipped, and null
        /// is returned when nothing matches. Priority follows the array, not word position: a name
        /// containing the metal text and a description containing the glass text yields the glass
        /// type, because glass is tested first. Substring matching also hits longer words that
        /// contain a type name.
        /// </summary>
        private static string? GuessSurfaceType(MaterialData materialData)
        {
            // Array order is match priority; moving an entry changes which type wins when several
            // occur.
            string[] typeNames = [ 
                MaterialAsset.TypeGlass, 
                MaterialAsset.TypeWater, 
                MaterialAsset.TypeConcrete, 
                MaterialAsset.TypeMetal, 
                MaterialAsset.TypeWood, 
                MaterialAsset.TypeBrick, 
                MaterialAsset.TypeCeramic, 
                MaterialAsset.TypeFabric, 
                MaterialAsset.TypePlastic, 
                MaterialAsset.TypeMasonry, 
                MaterialAsset.TypeStone, 
                MaterialAsset.TypeGrass
            ];
            // The name is tried first and the description last; this lazy sequence is enumerated
            // again for each type name tried.
            var words = materialData.Keywords.Prepend(materialData.Name).Append(materialData.Description);
            return typeNames.FirstOrDefault(type => words.Any(word => word != null && word.Contains(type, StringComparison.InvariantCultureIgnoreCase)));
        }

        /// <summary>
        /// Picks the reader by base schema: only unified bitmaps and bump maps produce a texture.
        /// Any other schema, or a missing schema property (through the null-conditional call),
        /// gives null.
        /// </summary>
        private TextureData? GetTexture(Asset asset)
        {
            var baseSchema = asset.Get(SchemaCommon.BaseSchema)?.AsString();
            return baseSchema switch
            {
                "UnifiedBitmapSchema" => GetUnifiedBitmap(asset),
                "BumpMapSchema" => GetBumpMap(asset),
                _ => null,
            };
        }

        /// <summary>
        /// Only the first connected Asset is read, because the loop returns on its first pass. A
        /// later asset is never tried, even when the first asset's schema gives null.
        /// </summary>
        private TextureData? GetTexture(AssetProperty? property)
        {
            if (property == null)
            {
                return null;
            }

            foreach (var propAsset in property.GetAllConnectedProperties().OfType<Asset>())
            {
                return GetTexture(propAsset);
            }

            return null;
        }

        /// <summary>
        /// Wraps a found texture as a height map. IsHeightMap makes ToTextureDeclaration request
        /// conversion to a normal map, and amount travels along as the strength that SetNormalMap
        /// copies to Bump. RelativeHeight is not set here.
        /// </summary>
        private NormalTextureData? GetHeightTexture(AssetProperty? property, double amount)
        {
            var texture = GetTexture(property);
            if (texture == null)
            {
                return null;
            }

            return new NormalTextureData
            {
                Path = texture.Path,
                Transformation = texture.Transformation,
                Brightness = texture.Brightness,
                Invert = texture.Invert,
                IsHeightMap = true,
                Amount = amount
            };
        }

        /// <summary>
        /// Has three outcomes. With no connected asset it returns (property color, null). With a
        /// readable texture it returns (Vector3.Zero, texture), where the zero color is a
        /// placeholder. With a connected asset of an unread schema it returns null, like a null
        /// property, so the caller's ?? default replaces the property's own color.
        /// </summary>
        private (Vector3 Color, TextureData? Texture)? GetColorOrTexture(AssetProperty? property)
        {
            if (property == null)
            {
                return null;
            }
            var asset = property.GetSingleConnectedAsset();
            if (asset == null)
            {
                return (property.AsColor(), null);
            }
            var texture = GetTexture(asset);
            if (texture == null)
            {
                return null;
            }
            return (Vector3.Zero, texture);
        }
        /// <summary>
        /// Unlike GetColorOrTexture, this keeps the property's color even when a texture is
        /// connected, so the generic importer can hand that color to its image-fade processor.
        /// </summary>
        private (Vector3 Color, TextureData? Texture)? GetColorAndTexture(AssetProperty? property)
        {
            if (property == null)
            {
                return null;
            }
            var asset = property.GetSingleConnectedAsset();
            var texture = asset != null ? GetTexture(asset) : null;
            return (property.AsColor(), texture);
        }

        /// <summary>
        /// Same three outcomes as GetColorOrTexture, but for a number: (value, null) without a
        /// connected asset, (0, texture) with a readable texture, and null otherwise.
        /// </summary>
        private (double Level, TextureData? Texture)? GetDoubleOrTexture(AssetProperty? property)
        {
            if (property == null)
            {
                return null;
            }

            var asset = property.GetSingleConnectedAsset();
            if (asset == null)
            {
                return (property.AsDouble(), null);
            }
            var texture = GetTexture(asset);
            if (texture == null)
            {
                return null;
            }

            return (0, texture);
        }
        /// <summary>
        /// Always returns the property's number; the generic importer turns it into the fade color
        /// behind a transparency map.
        /// </summary>
        private (double Level, TextureData? Texture)? GetDoubleAndTexture(AssetProperty? property)
        {
            if (property == null)
            {
                return null;
            }
            var asset = property.GetSingleConnectedAsset();
            var texture = asset != null ? GetTexture(asset) : null;
            return (property.AsDouble(), texture);
        }

        /// <summary>
        /// Returns null for null input, so optional textures pass straight through. Processors are
        /// added in a fixed order: brightness/invert, then the normal-map fix, then grayscale. For
        /// example, Brightness 0.8 with grayScale true yields [Default{0.8}, Grayscale].
        /// </summary>
        private static TextureDeclaration? ToTextureDeclaration(TextureData? texture, bool grayScale = false)
        {
            if (texture == null)
            {
                return null;
            }
            // The brightness/invert processor is added only when the values differ from neutral.
            // The comparison is exact, so a brightness of 0.9999 still adds one.
            ImageProcessor.DefaultImageProcessor? defaultProcessor = texture.Brightness.Equals(1.0) && !texture.Invert ? null : new ImageProcessor.DefaultImageProcessor { Brightness = texture.Brightness, Invert = texture.Invert };
            var result = new TextureDeclaration
            {
                Image = new TextureImageDeclaration
                {
                    Path = texture.Path,
                    ConvertToNormalMap = texture is NormalTextureData { IsHeightMap: true },
                    RelativeHeight = (texture as NormalTextureData)?.RelativeHeight,
                    ProcessBeforeNormalMap = defaultProcessor != null ? [defaultProcessor] : []
                },
                Transformation = texture.Transformation
            };
            // Only true normal maps get the fix processor. Height maps are flagged
            // ConvertToNormalMap above instead, and plain TextureData gets neither.
            if (texture is NormalTextureData { IsHeightMap: false })
            {
                result = AddImageProcessor(result, new ImageProcessor.FixNormalMapImageProcessor());
            }

            // Grayscale runs after any brightness, invert or normal fix; the importers request it
            // for alpha, reflectivity and roughness maps.
            if (grayScale)
            {
                result = AddImageProcessor(result, new ImageProcessor.GrayscaleImageProcessor());
            }

            return result;
        }

        /// <summary>
        /// Returns a new declaration whose processor list is the old list with imageProcessor
        /// appended. The input and its list are left unchanged, because copies are made with "with"
        /// and a fresh array is built. Null input gives null, so chained calls on an absent map
        /// stay null. Each call appends, so adding the same processor twice applies it twice.
        /// </summary>
        public static TextureDeclaration? AddImageProcessor(TextureDeclaration? texture, ImageProcessor imageProcessor)
        {
            if (texture == null)
            {
                return null;
            }
            // These are shallow copies: Transformation and the existing processor objects are
            // shared with the source declaration.
            var result = texture with {};
            var image = texture.Image with {};
            var imageProcessors = new List<ImageProcessor>();
            foreach (var imageProcessorBeforeNormal in texture.Image.ProcessBeforeNormalMap)
            {
                imageProcessors.Add(imageProcessorBeforeNormal);
            }
            imageProcessors.Add(imageProcessor);
            image = image with { ProcessBeforeNormalMap = [.. imageProcessors] };
            result = result with { Image = image };
            return result;
        }

        /// <summary>
        /// Always writes both fields, so a null texture clears any NormalMap and Bump set earlier
        /// on result.
        /// </summary>
        private static void SetNormalMap(MaterialAppearance result, NormalTextureData? texture)
        {
            result.NormalMap = ToTextureDeclaration(texture);
            result.Bump = texture?.Amount;
        }

        /// <summary>
        /// Multiplies the albedo color channel by channel: (0.5, 0.5, 0.5) tinted by (1, 0.5, 0)
        /// becomes (0.5, 0.25, 0). It also appends a tint processor to the albedo map, which stays
        /// null if absent. It must run after the albedo is chosen, or a later assignment would
        /// replace the tinted value.
        /// </summary>
        private static void ApplyTintToAlbedo(MaterialAppearance result, Vector3? tint)
        {
            if (tint == null)
            {
                return;
            }
            if (result.AlbedoColor != null)
            {
                result.AlbedoColor *= tint;
            }
            result.AlbedoMap = AddImageProcessor(result.AlbedoMap, new ImageProcessor.TintImageProcessor { Color = tint.Value });
        }

        /// <summary>
        /// Blends the two reflectivities 90:10 into one value: 0.15 at 0 degrees and 1.0 at 90
        /// degrees gives 0.135 + 0.1 = 0.235.
        /// </summary>
        static void SetReflectivity(MaterialAppearance result, double reflectivityAt0Deg, double reflectivityAt90Deg)
        {
            result.Reflectiveness = 0.9 * reflectivityAt0Deg + 0.1 * reflectivityAt90Deg;
        }

        /// <summary>
        /// Builds a new material from decal properties alone, without ImportFromRenderMaterial or a
        /// tint; each missing property takes the default after its ??.
        /// </summary>
        private MaterialData ImportFromAssetDecalAppearance(Asset appearance)
        {
            var result = new MaterialData
            {
                Appearance = new MaterialAppearance()
            };
            var materialAppearance = result.Appearance;
            var diffuse = GetTexture(appearance.Get("decApp_diffuse"));
            var reflectivityAt0Deg = appearance.Get("decApp_reflectivity_at_0deg")?.AsDouble() ?? 0.0;
            var reflectivityAt90Deg = appearance.Get("decApp_reflectivity_at_90deg")?.AsDouble() ?? 0.0;
            var transparency = appearance.Get("decApp_transparency")?.AsDouble() ?? 0.0;
            var glossiness = appearance.Get("decApp_glossiness")?.AsDouble() ?? 0.0;
            var selfIllumColorTemperature = appearance.Get("decApp_self_illum_color_temperature")?.AsDouble() ?? 6500;
            var selfIllumFilterColor = appearance.Get("decApp_self_illum_filter_map")?.AsColor() ?? Vector3.One;
            var selfIllumLuminance = appearance.Get("decApp_self_illum_luminance")?.AsDouble() ?? 0;
            var cutoutOpacity = GetTexture(appearance.Get("decApp_cutout_opacity"));
            var bumpAmount = appearance.Get("decApp_bump_amount")?.AsDouble() ?? 0;
            var bumpMap = GetHeightTexture(appearance.Get("decApp_bump_map"), bumpAmount);
            // Without a diffuse texture the albedo is plain white.
            if (diffuse != null)
            {
                materialAppearance.AlbedoMap = ToTextureDeclaration(diffuse);
            }
            else
            {
                materialAppearance.AlbedoColor = Vector3.One;
            }

            SetReflectivity(materialAppearance, reflectivityAt0Deg, reflectivityAt90Deg);
            // Alpha and roughness are complements: transparency 0.25 gives alpha 0.75, and
            // glossiness 0.8 gives roughness 0.2.
            materialAppearance.Alpha = 1 - transparency;
            materialAppearance.Roughness = 1 - glossiness;
            // Emission is set only for positive luminance. The value is divided by 1000, so 1500
            // becomes 1.5, and the filter color scales the temperature's RGB per channel.
            if (selfIllumLuminance > 0)
            {
                materialAppearance.Emissiveness = selfIllumLuminance / 1000;
                var color = ColorTools.ConvertColorTemperatureToRgb(selfIllumColorTemperature);
                materialAppearance.EmissiveColor = selfIllumFilterColor * color;
            }
            // Assigned even when null, which clears the map.
            materialAppearance.AlphaMap = ToTextureDeclaration(cutoutOpacity);
            SetNormalMap(materialAppearance, bumpMap);
            return result;
        }

        /// <summary>
        /// Starts from ImportFromRenderMaterial and overwrites albedo, alpha, normal map,
        /// reflectivity and roughness. Emission and metalness are written only when they apply.
        /// </summary>
        private MaterialData ImportFromAssetGeneric(Asset appearance)
        {
            var colorByObject = appearance.Get(Generic.ColorByObject)?.AsBoolean();
            // A missing diffuse gives gray 0.315 with no texture.
            var diffuse = GetColorAndTexture(appearance.Get(Generic.GenericDiffuse)) ?? (new Vector3(0.315f), null);
            var diffuseImageFade = appearance.Get(Generic.GenericDiffuseImageFade)?.AsDouble() ?? 1;
            // When a connected texture cannot be read, these Or readers fall back to the defaults
            // after ??.
            var reflectivityAt0deg = GetDoubleOrTexture(appearance.Get(Generic.GenericReflectivityAt0deg)) ?? (0, null);
            var reflectivityAt90deg = GetDoubleOrTexture(appearance.Get(Generic.GenericReflectivityAt90deg)) ?? (0, null);
            var genericGlossiness = GetDoubleOrTexture(appearance.Get(Generic.GenericGlossiness)) ?? (0.5, null);
            var isMetal = (appearance.Get(Generic.GenericIsMetal)?.AsBoolean()) ?? false;
            var transparency = GetDoubleAndTexture(appearance.Get(Generic.GenericTransparency)) ?? (0, null);
            var transparencyImageFade = appearance.Get(Generic.GenericTransparencyImageFade)?.AsDouble() ?? 1;
            var refractionIndex = appearance.Get(Generic.GenericRefractionIndex)?.AsDouble();
            var refractionTranslucencyWeight = appearance.Get(Generic.GenericRefractionTranslucencyWeight)?.AsDouble();

            var cutoutOpacity = GetTexture(appearance.Get(Generic.GenericCutoutOpacity));
            var selfIllumLuminance = appearance.Get(Generic.GenericSelfIllumLuminance)?.AsDouble() ?? 0;
            var selfIllumColorTemperature = appearance.Get(Generic.GenericSelfIllumColorTemperature)?.AsDouble() ?? 6500;
            var selfIllumFilterMap = GetColorOrTexture(appearance.Get(Generic.GenericSelfIllumFilterMap)) ?? (Vector3.One, null);

            // The bump amount is scaled down tenfold: the default 0.3 becomes 0.03.
            var generalBumpAmount = appearance.Get(Generic.GenericBumpAmount)?.AsDouble() ?? 0.3;
            var generalBumpMap = GetHeightTexture(appearance.Get(Generic.GenericBumpMap), generalBumpAmount / 10.0);

            // tintColor comes from the render-material step and is applied below, after the albedo
            // is set.
            var result = ImportFromRenderMaterial(appearance, out var tintColor);

            var materialAppearance = result.Appearance;
            // A texture with fade 0 is dropped in favor of the diffuse color. A fade strictly
            // between 0 and 1 keeps the map and appends a fade processor carrying the fade and the
            // diffuse color. A fade of 1 uses the map alone.
            if (diffuse.Texture != null && diffuseImageFade > 0)
            {
                materialAppearance.AlbedoMap = ToTextureDeclaration(diffuse.Texture);
                if (diffuseImageFade < 1)
                {
                    materialAppearance.AlbedoMap = AddImageProcessor(materialAppearance.AlbedoMap, new ImageProcessor.ImageFadeImageProcessor { Color = diffuse.Color, ImageFade = diffuseImageFade });
                }
            }
            else
            {
                materialAppearance.AlbedoColor = diffuse.Color;
            }
            ApplyTintToAlbedo(materialAppearance, tintColor);
            // A transparency map is grayscaled and inverted, because high transparency means low
            // alpha. With fade below 1 the fade color is 1 - level, so level 0.3 gives gray 0.7.
            // The scalar Alpha is not written in this branch.
            if (transparency.Texture != null)
            {
                materialAppearance.AlphaMap = ToTextureDeclaration(transparency.Texture, true);
                materialAppearance.AlphaMap = AddImageProcessor(materialAppearance.AlphaMap, new ImageProcessor.DefaultImageProcessor { Invert = true });
                if (transparencyImageFade < 1)
                {
                    materialAppearance.AlphaMap = AddImageProcessor(materialAppearance.AlphaMap, new ImageProcessor.ImageFadeImageProcessor { Color = new Vector3((float)(1 - transparency.Level)), ImageFade = transparencyImageFade });
                }
            }
            else
            {
                // Without a transparency map, a cutout texture becomes the grayscale alpha map
                // without inversion, and the scalar alpha is still 1 - level. A cutout is ignored
                // whenever a transparency map exists.
                if (cutoutOpacity != null)
                {
                    materialAppearance.AlphaMap = ToTextureDeclaration(cutoutOpacity, true);
                }
                materialAppearance.Alpha = 1 - transparency.Level;
            }
            SetNormalMap(materialAppearance, generalBumpMap);
            // The 0-degree map takes precedence over the 90-degree map. When either map exists,
            // Reflectiveness is not written here; only when neither exists are the two levels
            // blended.
            if (reflectivityAt0deg.Texture != null)
            {
                materialAppearance.ReflectivityMap = ToTextureDeclaration(reflectivityAt0deg.Texture, true);
            }
            else if (reflectivityAt90deg.Texture != null)
            {
                materialAppearance.ReflectivityMap = ToTextureDeclaration(reflectivityAt90deg.Texture, true);
            }
            else
            {
                SetReflectivity(materialAppearance, reflectivityAt0deg.Level, reflectivityAt90deg.Level);
            }
            // Emission needs positive luminance. A filter texture replaces the computed color;
            // otherwise the filter color multiplies the temperature RGB.
            if (selfIllumLuminance > 0)
            {
                materialAppearance.Emissiveness = selfIllumLuminance / 1000;
                if (selfIllumFilterMap.Texture != null)
                {
                    materialAppearance.EmissiveMap = ToTextureDeclaration(selfIllumFilterMap.Texture);
                }
                else
                {
                    var color = ColorTools.ConvertColorTemperatureToRgb(selfIllumColorTemperature);
                    materialAppearance.EmissiveColor = selfIllumFilterMap.Color * color;
                }
            }
            // Metalness is only ever raised to 1; a false flag keeps whatever the render-material
            // step set.
            if (isMetal)
            {
                materialAppearance.Metalness = 1;
            }
            // A glossiness map is grayscaled and inverted into a roughness map. Otherwise
            // roughness is 1 - glossiness, which is 0.5 with the default.
            if (genericGlossiness.Texture != null)
            {
                materialAppearance.RoughnessMap = ToTextureDeclaration(genericGlossiness.Texture, true);
                materialAppearance.RoughnessMap = AddImageProcessor(materialAppearance.RoughnessMap, new ImageProcessor.DefaultImageProcessor { Invert = true });
            }
            else
            {
                materialAppearance.Roughness = 1 - genericGlossiness.Level;
            }

            return result;
        }

        /// <summary>
        /// Starts from ImportFromRenderMaterial, then fixes the surface type to glass and alpha to
        /// 0.3 regardless of the asset. It chooses an albedo from the transmittance setting, tints
        /// it, and uses the reflectance (default 0.15) directly as Reflectiveness, without
        /// SetReflectivity.
        /// </summary>
        private MaterialData ImportFromAssetGlazing(Asset appearance)
        {
            var result = ImportFromRenderMaterial(appearance, out var tintColor);
            var materialAppearance = result.Appearance;
            var glazingColorByObject = appearance.Get(Glazing.GlazingColorByObject)?.AsBoolean();
            var transmittanceColor = appearance.Get(Glazing.GlazingTransmittanceColor)?.AsEnum<GlazingTransmittanceColorType>() ?? GlazingTransmittanceColorType.Clear;
            // With no property, or a connected texture that cannot be read, the color (0.776,
            // 0.827, 0.769) is used.
            var transmittanceMap = GetColorOrTexture(appearance.Get(Glazing.GlazingTransmittanceMap)) ?? (new Vector3(0.776f, 0.827f, 0.769f), null);
            var noLevels = appearance.Get(Glazing.GlazingNoLevels)?.AsInteger();
            var reflectance = appearance.Get(Glazing.GlazingReflectance)?.AsDouble() ?? 0.15;
            materialAppearance.SurfaceType = MaterialAsset.TypeGlass;
            materialAppearance.Alpha = 0.3f;
            // Custom takes the map's texture or color, and presets come from GlazingProperties. An
            // enum value without a row leaves the albedo from the render-material step.
            if (transmittanceColor == GlazingTransmittanceColorType.Custom)
            {
                if (transmittanceMap.Texture != null)
                {
                    materialAppearance.AlbedoMap = ToTextureDeclaration(transmittanceMap.Texture);
                }
                else
                {
                    materialAppearance.AlbedoColor = transmittanceMap.Color;
                }
            }
            else if (GlazingProperties.TryGetValue(transmittanceColor, out var albedoColor))
            {
                materialAppearance.AlbedoColor = albedoColor;
            }
            ApplyTintToAlbedo(materialAppearance, tintColor);
            materialAppearance.Reflectiveness = reflectance;
            return result;
        }
    }
}
