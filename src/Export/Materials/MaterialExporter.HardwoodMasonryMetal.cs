/*
 * Converts Revit's hardwood, masonry/CMU and metal appearance schemas into MaterialData. Each
 * converter starts from ImportFromRenderMaterial for an empty appearance and the common tint, and
 * reads its schema properties with a fixed default for each missing one. It then fills the
 * appearance in a set order: surface type, albedo, tint through ApplyTintToAlbedo, roughness and
 * reflectivity from a lookup table, normal maps, and keywords last. The tint comes after the
 * albedo so it acts on whichever albedo was chosen. A finish or type absent from a table leaves
 * roughness and reflectivity as the new appearance had them.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using LiveSyncNET;
using System.Drawing;
using System.IO;
using System.Numerics;



namespace ElraLor.LiveSync.Revit.Export.Materials
{
    public partial class MaterialExporter
    {
        /// <summary>
        /// Hardwood: the color texture becomes the albedo, optionally faded toward the tint color,
        /// and with automatic imperfections the same texture also serves as the height map.
        /// </summary>
        private MaterialData ImportFromAssetHardwood(Asset appearance)
        {
            var materialData = ImportFromRenderMaterial(appearance, out var appearanceTint);
            var materialAppearance = materialData.Appearance;

            var hardwoodColor = GetTexture(appearance.Get(Hardwood.HardwoodColor));
            // A missing tint color defaults to white.
            var tintColor = appearance.Get(Hardwood.HardwoodTintColor)?.AsColor() ?? Vector3.One;
            // Cast to int so the check below compares the enum's underlying value with 1.
            var tintEnabled = (int)(appearance.Get(Hardwood.HardwoodTintEnabled)?.AsEnum<HardwoodTintEnabledType>() ?? HardwoodTintEnabledType.NoColor);
            var finishType = appearance.Get(Hardwood.HardwoodFinish)?.AsEnum<HardwoodFinishType>() ?? HardwoodFinishType.Satin;
            var application = appearance.Get(Hardwood.HardwoodApplication)?.AsEnum<HardwoodApplicationType>() ?? HardwoodApplicationType.looring;
            var imperf = appearance.Get(Hardwood.HardwoodImperfections)?.AsEnum<HardwoodImperfectionsType>() ?? HardwoodImperfectionsType.Automatic;
            var imperfAmount = appearance.Get(Hardwood.HardwoodImperfectionsAmount)?.AsDouble() ?? 0.3;
            // Custom imperfections use a tenth of the amount as bump strength, so the default 0.3
            // gives 0.03.
            var imperfHeight = GetHeightTexture(appearance.Get(Hardwood.HardwoodImperfectionsShader), imperfAmount / 10);

            materialAppearance.SurfaceType = MaterialAsset.TypeWood;
            if (hardwoodColor != null)
            {
                materialAppearance.AlbedoMap = ToTextureDeclaration(hardwoodColor);
            }
            if (tintEnabled == 1)
            {
                // Wraps the current albedo map in a fade processor that mixes it halfway toward
                // the tint color.
                materialAppearance.AlbedoMap = AddImageProcessor(materialAppearance.AlbedoMap, new ImageProcessor.ImageFadeImageProcessor
                {
                    Color = tintColor,
                    ImageFade = 0.5
                });
            }
            // The common render tint goes on top of the wood tint.
            ApplyTintToAlbedo(materialAppearance, appearanceTint);

            if (HardwoodProperties.TryGetValue(finishType, out var properties))
            {
                // Glossiness becomes roughness as its complement, so a table glossiness of 0.8
                // gives 0.2.
                materialAppearance.Roughness = 1 - properties.Glossiness;
                SetReflectivity(materialAppearance, properties.Reflectance, properties.ReflectivityAt90Deg);
            }
            switch (imperf)
            {
                // Automatic reuses the albedo texture's path, transform, brightness and invert as
                // a height map, so the bumps follow the grain; without a color texture no normal
                // map is set.
                case HardwoodImperfectionsType.Automatic:
                    if (hardwoodColor != null)
                    {
                        SetNormalMap(materialAppearance, new NormalTextureData
                        {
                            Path = hardwoodColor.Path,
                            Transformation = hardwoodColor.Transformation,
                            Brightness = hardwoodColor.Brightness,
                            Invert = hardwoodColor.Invert,
                            IsHeightMap = true,
                            Amount = imperfAmount / 10,
                        });
                    }
                    break;
                case HardwoodImperfectionsType.Custom:
                    SetNormalMap(materialAppearance, imperfHeight);
                    break;
            }

            // Only these three finishes add a keyword; the others add none.
            switch (finishType)
            {
                case HardwoodFinishType.Gloss:
                    materialData.AddKeyword("glossy");
                    break;
                case HardwoodFinishType.Semigloss:
                    materialData.AddKeyword("semi-gloss");
                    break;
                case HardwoodFinishType.Unfinished:
                    materialData.AddKeyword("unfinished");
                    break;
            }

            // Applications other than these two add no keyword.
            switch (application)
            {
                case HardwoodApplicationType.looring:
                    materialData.AddKeyword("application-flooring");
                    break;
                case HardwoodApplicationType.urniture:
                    materialData.AddKeyword("application-furniture");
                    break;
            }

            return materialData;
        }

        /// <summary>
        /// Masonry/CMU: the albedo comes from the color property's texture when it has one, else
        /// from its color, and a custom pattern adds a height-map normal.
        /// </summary>
        private MaterialData ImportFromAssetMasonry(Asset appearance)
        {
            var materialData = ImportFromRenderMaterial(appearance, out var appearanceTint);
            var materialAppearance = materialData.Appearance;

            var type = appearance.Get(MasonryCMU.MasonryCMUType)?.AsEnum<MasonryCMUType>() ?? MasonryCMUType.Masonry;
            var colorByObject = appearance.Get(MasonryCMU.MasonryCMUColorByObject)?.AsBoolean();
            // With no color property the albedo falls back to 0.471 on every channel.
            var (masonryColor, colorTexture) = GetColorOrTexture(appearance.Get(MasonryCMU.MasonryCMUColor)) ?? (new Vector3(0.471f), null);
            var application = appearance.Get(MasonryCMU.MasonryCMUApplication)?.AsEnum<MasonryCMUApplicationType>() ?? MasonryCMUApplicationType.Unfinished;
            var pattern = appearance.Get(MasonryCMU.MasonryCMUPattern)?.AsEnum<MasonryCMUPatternType>() ?? MasonryCMUPatternType.None;
            var patternHeight = appearance.Get(MasonryCMU.MasonryCMUPatternHeight)?.AsDouble() ?? 0.15;
            // The pattern height is halved for bump strength, so the default 0.15 gives 0.075.
            var patternHeightTexture =
                GetHeightTexture(appearance.Get(MasonryCMU.MasonryCMUPatternMap), patternHeight / 2);

            materialAppearance.SurfaceType = MaterialAsset.TypeMasonry;
            if (colorTexture != null)
            {
                materialAppearance.AlbedoMap = ToTextureDeclaration(colorTexture);
            }
            else
            {
                materialAppearance.AlbedoColor = masonryColor;
            }
            ApplyTintToAlbedo(materialAppearance, appearanceTint);

            // Other patterns leave the normal map unset.
            if (pattern == MasonryCMUPatternType.Custom)
            {
                SetNormalMap(materialAppearance, patternHeightTexture);
            }

            // The table key is the (type, application) pair, so the same application can map
            // differently for masonry and for CMU.
            if (MasonryProperties.TryGetValue((type, application), out var properties))
            {
                materialAppearance.Roughness = 1 - properties.Glossiness;
                // Reflectivity at 90° is fixed at 0.5 here, while hardwood takes it from its
                // table.
                SetReflectivity(materialAppearance, properties.Reflectance, 0.5);
            }

            // Only CMU adds a type keyword.
            if (type == MasonryCMUType.Cmu)
            {
                materialData.AddKeyword("cmu");
            }

            switch (application)
            {
                case MasonryCMUApplicationType.Glossy:
                    materialData.AddKeyword("glossy");
                    break;
                case MasonryCMUApplicationType.Matte:
                    materialData.AddKeyword("mate");
                    break;
                case MasonryCMUApplicationType.Unfinished:
                    materialData.AddKeyword("unfinished");
                    break;
            }

            return materialData;
        }
            

        /// <summary>
        /// Metal: fully opaque and fully metallic, with albedo from a per-type color table,
        /// roughness by finish, and optional pattern normals, brushed reflectivity and custom
        /// perforation alpha.
        /// </summary>
        private MaterialData ImportFromAssetMetal(Asset appearance)
        {
            var materialData = ImportFromRenderMaterial(appearance, out var appearanceTint);
            var materialAppearance = materialData.Appearance;

            var metalType = appearance.Get(Metal.MetalType)?.AsEnum<MetalType>() ?? MetalType.Aluminum;
            // Read for the GalvanizedAlu branch below; a missing property gives 0.6 on each
            // channel.
            var (metalColor, metalColorMap) = GetColorOrTexture(appearance.Get(Metal.MetalColor)) ?? (new Vector3(0.6f), null);
            // Patina serves as a blend weight and, for copper and bronze, as the roughness.
            var metalPatina = appearance.Get(Metal.MetalPatina)?.AsDouble() ?? 0.0;
            // Nullable so that types without a finish can clear it.
            MetalFinishType? metalFinish = appearance.Get(Metal.MetalFinish)?.AsEnum<MetalFinishType>() ?? MetalFinishType.Polished;
            var pattern = appearance.Get(Metal.MetalPattern)?.AsEnum<MetalPatternType>() ?? MetalPatternType.None;
            var patternHeight = appearance.Get(Metal.MetalPatternHeight)?.AsDouble() ?? 0.3;
            var patternScale = appearance.Get(Metal.MetalPatternScale)?.AsDouble() ?? 1.0;
            var patternHeightTexture = GetHeightTexture(appearance.Get(Metal.MetalPatternShader), patternHeight / 2);
            var perforations = appearance.Get(Metal.MetalPerforations)?.AsEnum<MetalPerforationsType>() ?? MetalPerforationsType.None;
            var perforationsScale = appearance.Get(Metal.MetalPerforationsSize)?.AsDouble();
            var perforationsCenter = appearance.Get(Metal.MetalPerforationsCenter)?.AsDouble();
            var perforationsSpace = appearance.Get("metal_perforations_space")?.AsDouble();
            var perforationsShader = GetTexture(appearance.Get(Metal.MetalPerforationsShader));

            materialAppearance.SurfaceType = MaterialAsset.TypeMetal;
            materialAppearance.Alpha = 1.0f;
            materialAppearance.Metalness = 1.0;

            // GalvanizedAlu and Zinc drop the finish: the property table is then looked up with a
            // null finish, and no finish keyword or brushed map is added.
            if (metalType == MetalType.GalvanizedAlu || metalType == MetalType.Zinc)
            {
                metalFinish = null;
            }

            if (MetalColors.TryGetValue(metalType, out var colors))
            {
                if (colors.PatinaColor.HasValue)
                {
                    // Linear blend by patina: 0.25 gives 75% of the base color plus 25% of the
                    // patina color.
                    materialAppearance.AlbedoColor = colors.Color * (float)(1 - metalPatina) + colors.PatinaColor.Value * (float)metalPatina;
                }
                else
                {
                    materialAppearance.AlbedoColor = colors.Color;
                }
            }
            else if (metalType == MetalType.GalvanizedAlu)
            {
                // Reached only when GalvanizedAlu has no MetalColors entry; the asset's own
                // texture takes precedence over its color.
                if (metalColorMap != null)
                {
                    materialAppearance.AlbedoMap = ToTextureDeclaration(metalColorMap);
                }
                else
                {
                    materialAppearance.AlbedoColor = metalColor;
                }
            }

            ApplyTintToAlbedo(materialAppearance, appearanceTint);

            // The key pairs the type with the finish, which is null for GalvanizedAlu and Zinc.
            if (MetalProperties.TryGetValue((metalType, metalFinish), out var props))
            {
                materialAppearance.Roughness = 1 - props.Glossiness;
                // Metals use full reflectivity at 90°.
                SetReflectivity(materialAppearance, props.Reflectance, 1.0);
            }

            switch (pattern)
            {
                case MetalPatternType.DiamondPlate:
                    // Copies the pattern texture, keeping its transform and half-height strength,
                    // and puts in the asset's diamond bump map as the path.
                    SetNormalMap(materialAppearance, patternHeightTexture with
                    {
                        Path = fileFinder.FixTexturePath(appearance.Get("bump_diamond_map")?.AsString())
                    });
                    break;
                case MetalPatternType.CheckerPlate:
                    // Same copy, with the checker bump map as the path.
                    SetNormalMap(materialAppearance, patternHeightTexture with
                    {
                        Path = fileFinder.FixTexturePath(appearance.Get("bump_checker_map")?.AsString())
                    });
                    break;
                case MetalPatternType.Custom:
                    SetNormalMap(materialAppearance, patternHeightTexture);
                    break;
                // None and Knurl set no normal map.
                case MetalPatternType.None:
                    break;
                case MetalPatternType.Knurl:
                    break;
            }

            if (metalFinish == MetalFinishType.Brushed)
            {
                // Brushed metal gets the asset's brush map as a grayscale reflectivity map with an
                // identity transform.
                materialAppearance.ReflectivityMap = ToTextureDeclaration(new TextureData { Path = fileFinder.FixTexturePath(appearance.Get("brush_def_map")?.AsString()), Transformation = TextureTransformation.Identity }, grayScale: true);
            }

            if (metalType == MetalType.Copper || metalType == MetalType.Bronze)
            {
                // Copper and bronze replace the table roughness with the patina value, so this
                // step must stay after the table lookup; patina 0 gives roughness 0.
                materialAppearance.Roughness = metalPatina;
            }

            switch (perforations)
            {
                case MetalPerforationsType.Custom:
                    // Only a custom perforation shader becomes a grayscale alpha map; the built-in
                    // patterns leave alpha at 1.
                    materialAppearance.AlphaMap = ToTextureDeclaration(perforationsShader, grayScale: true);
                    break;
                case MetalPerforationsType.None:
                    break;
                case MetalPerforationsType.CirclesStaggered:
                    break;
                case MetalPerforationsType.CirclesStraight:
                    break;
                case MetalPerforationsType.Squares:
                    break;
                case MetalPerforationsType.Grecian:
                    break;
                case MetalPerforationsType.Cloverleaf:
                    break;
                case MetalPerforationsType.Hexagon:
                    break;
            }

            // Each type listed here adds its one keyword.
            switch (metalType)
            {
                case MetalType.Aluminum:
                    materialData.AddKeyword("aluminum");
                    break;
                case MetalType.GalvanizedAlu:
                    materialData.AddKeyword("anodized-aluminum");
                    break;
                case MetalType.Chrome:
                    materialData.AddKeyword("chrome");
                    break;
                case MetalType.Copper:
                    materialData.AddKeyword("cooper");
                    break;
                case MetalType.Brass:
                    materialData.AddKeyword("brass");
                    break;
                case MetalType.Bronze:
                    materialData.AddKeyword("bronze");
                    break;
                case MetalType.StainlessSteel:
                    materialData.AddKeyword("stainless-steel");
                    break;
                case MetalType.Zinc:
                    materialData.AddKeyword("zinc");
                    break;
            }

            // Skipped for the finishes cleared above.
            if (metalFinish != null)
            {
                switch (metalFinish.Value)
                {
                    case MetalFinishType.Polished:
                        materialData.AddKeyword("polished");
                        break;
                    case MetalFinishType.SemiPolished:
                        materialData.AddKeyword("semi-polished");
                        break;
                    case MetalFinishType.Satin:
                        materialData.AddKeyword("satin");
                        break;
                    case MetalFinishType.Brushed:
                        materialData.AddKeyword("brushed");
                        break;
                }
            }

            return materialData;
        }
    }
}
