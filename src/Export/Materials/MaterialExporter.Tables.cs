/*
 * Holds fixed lookup data for material export. Static tables map Revit appearance preset enum
 * values (ceramic, concrete, glazing, hardwood, masonry, metal, metallic paint, plastic/vinyl,
 * solid glass, stone, wall paint and water tint) to numeric surface parameters or RGB colors. The
 * file also holds a shared default material and id. Each table is filled once by its collection
 * initializer during static initialization. A lookup needs the exact key, so a preset combination
 * without a row is not found: TryGetValue returns false and the indexer throws
 * KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Numerics;
using ElraLor.LiveSync.Revit.Model;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;

namespace ElraLor.LiveSync.Revit.Export.Materials;

    public partial class MaterialExporter
    {
        /// <summary>
        /// Maps a ceramic kind and finish to (Reflectance, ReflectivityAt90Deg, Glossiness), all
        /// between 0 and 1. Six rows cover Ceramic and Porcelain with each of HighGlossy, Satin and
        /// Matte. The first two values match the two inputs of SetReflectivity: passed there,
        /// Ceramic/HighGlossy gives 0.9*0.09 + 0.1*0.9 = 0.171 and Porcelain/Matte gives 0.027 +
        /// 0.03 = 0.057. The initializer calls Add, so a key listed twice throws during static
        /// initialization and leaves the whole class unusable.
        /// </summary>
        private static readonly Dictionary<
            (CeramicType Type, CeramicApplicationType ApplicationType),
            (double Reflectance, double ReflectivityAt90Deg, double Glossiness)
        > CeramicProperties =
            new()
            {
                {
                    (CeramicType.Ceramic, CeramicApplicationType.HighGlossy),
                    (0.09, 0.9, 0.85)
                },
                {
                    (CeramicType.Ceramic, CeramicApplicationType.Satin),
                    (0.06, 0.6, 0.5)
                },
                {
                    (CeramicType.Ceramic, CeramicApplicationType.Matte),
                    (0.04, 0.4, 0.32)
                },
                {
                    (CeramicType.Porcelain, CeramicApplicationType.HighGlossy),
                    (0.04, 0.38, 0.9)
                },
                {
                    (CeramicType.Porcelain, CeramicApplicationType.Satin),
                    (0.03, 0.32, 0.4)
                },
                {
                    (CeramicType.Porcelain, CeramicApplicationType.Matte),
                    (0.03, 0.3, 0.25)
                }
            };

        /// <summary>
        /// Maps a concrete finish and sealant to (Reflectance, ReflectivityAt90Deg, Tiling,
        /// Glossiness) in 15 rows: five finishes by three sealants. Every Epoxy or Acrylic row has
        /// reflectance 0.15, 90-degree reflectivity 1.0 and glossiness 0.6, so among sealed rows
        /// only Tiling varies. Tiling is nullable: the Custom rows hold null, which is distinct
        /// from the 0.0 of Polished/None. The Custom/None glossiness 140.0 / 255 is computed in
        /// double as about 0.549; with two integer operands it would truncate to 0.
        /// </summary>
        private static readonly Dictionary<
            (ConcreteFinishType finish, ConcreteSealantType sealant),
            (double Reflectance, double ReflectivityAt90Deg, double? Tiling, double Glossiness)
        > ConcreteProperties =
            new()
            {
                {
                    (ConcreteFinishType.Straight, ConcreteSealantType.None),
                    (0.05, 0.05, 50, 0.4)
                },
                {
                    (ConcreteFinishType.Straight, ConcreteSealantType.Epoxy),
                    (0.15, 1.0, 5, 0.6)
                },
                {
                    (ConcreteFinishType.Straight, ConcreteSealantType.Acrylic),
                    (0.15, 1.0, 3, 0.6)
                },
                {
                    (ConcreteFinishType.Curved, ConcreteSealantType.None),
                    (0.05, 0.05, 85.0, 0.4)
                },
                {
                    (ConcreteFinishType.Curved, ConcreteSealantType.Epoxy),
                    (0.15, 1.0, 5, 0.6)
                },
                {
                    (ConcreteFinishType.Curved, ConcreteSealantType.Acrylic),
                    (0.15, 1.0, 3, 0.6)
                },
                {
                    (ConcreteFinishType.Smooth, ConcreteSealantType.None),
                    (0.2, 0.05, 50, 0.3)
                },
                {
                    (ConcreteFinishType.Smooth, ConcreteSealantType.Epoxy),
                    (0.15, 1.0, 5, 0.6)
                },
                {
                    (ConcreteFinishType.Smooth, ConcreteSealantType.Acrylic),
                    (0.15, 1.0, 3, 0.6)
                },
                {
                    (ConcreteFinishType.Polished, ConcreteSealantType.None),
                    (0.15, 0.05, 0.0, 0.6)
                },
                {
                    (ConcreteFinishType.Polished, ConcreteSealantType.Epoxy),
                    (0.15, 1.0, 2, 0.6)
                },
                {
                    (ConcreteFinishType.Polished, ConcreteSealantType.Acrylic),
                    (0.15, 1.0, 1, 0.6)
                },
                {
                    (ConcreteFinishType.Custom, ConcreteSealantType.None),
                    (0.05, 0.05, null, 140.0 / 255)
                },
                {
                    (ConcreteFinishType.Custom, ConcreteSealantType.Epoxy),
                    (0.15, 1.0, null, 0.6)
                },
                {
                    (ConcreteFinishType.Custom, ConcreteSealantType.Acrylic),
                    (0.15, 1.0, null, 0.6)
                }
            };

        /// <summary>
        /// An id pair whose Id and LinkId both come from ElementId.InvalidElementId, so it names no
        /// element in the document.
        /// </summary>
        public static readonly SceneMaterialId DefaultMaterialId =
            new()
            {
                Id = ElementId.InvalidElementId.Value(),
                LinkId = ElementId.InvalidElementId.Value()
            };

        /// <summary>
        /// Fallback material with a Generic surface type and uniform gray albedo: Vector3(0.666f)
        /// sets all three channels to 0.666. It is a single shared instance, and MaterialAppearance
        /// properties are settable, as the import methods show. Any edit made through
        /// DefaultMaterial.Appearance is therefore seen by every later user of this field.
        /// </summary>
        public static readonly MaterialData DefaultMaterial =
            new()
            {
                Name = "Default material",
                Appearance = new MaterialAppearance
                {
                    SurfaceType = "Generic",
                    AlbedoColor = new Vector3(0.666f)
                }
            };

        /// <summary>
        /// Preset glazing transmittance colors keyed by the glazing color enum.
        /// ImportFromAssetGlazing handles Custom before it calls TryGetValue, so Custom needs no
        /// row here. A preset without a row leaves the albedo from the render-material step
        /// unchanged. The RGB values equal those in SolidGlassColors, but the two tables use
        /// different enum types and are edited separately.
        /// </summary>
        private static readonly Dictionary<GlazingTransmittanceColorType, Vector3>
            GlazingProperties =
                new()
                {
                    { GlazingTransmittanceColorType.Clear, new Vector3(0.858f, 0.893f, 0.879f) },
                    { GlazingTransmittanceColorType.Green, new Vector3(0.676f, 0.797f, 0.737f) },
                    { GlazingTransmittanceColorType.Gray, new Vector3(0.451f, 0.449f, 0.472f) },
                    { GlazingTransmittanceColorType.Blue, new Vector3(0.367f, 0.514f, 0.651f) },
                    { GlazingTransmittanceColorType.Bluegreen, new Vector3(0.654f, 0.788f, 0.772f) },
                    { GlazingTransmittanceColorType.Bronze, new Vector3(0.583f, 0.516f, 0.467f) }
                };

        /// <summary>
        /// Maps a hardwood finish to (Reflectance, ReflectivityAt90Deg, Glossiness). Glossiness
        /// falls from Gloss 0.7 through Semigloss 0.55 and Satin 0.38 to Unfinished 0.28. Through
        /// SetReflectivity, Gloss would give 0.9*0.1 + 0.1*0.7 = 0.16 and Unfinished would give
        /// 0.009 + 0.006 = 0.015.
        /// </summary>
        private static readonly Dictionary<
            HardwoodFinishType,
            (double Reflectance, double ReflectivityAt90Deg, double Glossiness)
        > HardwoodProperties =
            new()
            {
                { HardwoodFinishType.Gloss, (0.1, 0.7, 0.7) },
                { HardwoodFinishType.Semigloss, (0.15, 1.0, 0.55) },
                { HardwoodFinishType.Satin, (0.15, 1.0, 0.38) },
                { HardwoodFinishType.Unfinished, (0.01, 0.06, 0.28) }
            };

        /// <summary>
        /// Maps block type and application to (Reflectance, Glossiness). Glossiness is 0.5 in every
        /// row, so only reflectance varies: Glossy is 0.06 for Masonry and 0.08 for Cmu, Matte is
        /// 0.1 for both, and Unfinished is 0.0 for both.
        /// </summary>
        private static readonly Dictionary<
            (MasonryCMUType BlockType, MasonryCMUApplicationType ApplicationType),
            (double Reflectance, double Glossiness)
        > MasonryProperties =
            new()
            {
                { (MasonryCMUType.Masonry, MasonryCMUApplicationType.Glossy), (0.06, 0.5) },
                { (MasonryCMUType.Masonry, MasonryCMUApplicationType.Matte), (0.1, 0.5) },
                { (MasonryCMUType.Masonry, MasonryCMUApplicationType.Unfinished), (0.0, 0.5) },
                {
                    (MasonryCMUType.Cmu, MasonryCMUApplicationType.Glossy),
                    (0.08, 0.5)
                },
                {
                    (MasonryCMUType.Cmu, MasonryCMUApplicationType.Matte),
                    (0.1, 0.5)
                },
                {
                    (MasonryCMUType.Cmu, MasonryCMUApplicationType.Unfinished),
                    (0.0, 0.5)
                }
            };

        /// <summary>
        /// Base color and optional patina color per metal. Copper is the only entry with a patina
        /// color; every other entry stores null, so a reader must check HasValue before using it.
        /// Aluminum and Chrome share the uniform gray Vector3(0.957f). GalvanizedAlu has a row in
        /// MetalProperties but none here.
        /// </summary>
        private static readonly Dictionary<MetalType, (Vector3 Color, Vector3? PatinaColor)>
            MetalColors =
                new()
                {
                    { MetalType.Aluminum, (new Vector3(0.957f), null) },
                    { MetalType.Chrome, (new Vector3(0.957f), null) },
                    {
                        MetalType.Copper,
                        (new Vector3(0.737f, 0.314f, 0.184f), new Vector3(0.627f, 0.737f, 0.576f))
                    },
                    { MetalType.Brass, (new Vector3(0.796f, 0.604f, 0.231f), null) },
                    { MetalType.Bronze, (new Vector3(0.412f, 0.302f, 0.231f), null) },
                    { MetalType.StainlessSteel, (new Vector3(0.745f, 0.737f, 0.729f), null) },
                    { MetalType.Zinc, (new Vector3(0.647f, 0.678f, 0.694f), null) }
                };

        /// <summary>
        /// Maps a metal and an optional finish to (Reflectance, Glossiness). GalvanizedAlu and Zinc
        /// appear only with a null finish. The other six metals appear only with the four named
        /// finishes. Tuple keys compare element by element, so (Zinc, Polished) or (Chrome, null)
        /// finds no row.
        /// </summary>
        private static readonly Dictionary<
            (MetalType metal, MetalFinishType? finish),
            (double Reflectance, double Glossiness)
        > MetalProperties =
            new()
            {
                { (MetalType.Aluminum, MetalFinishType.Polished), (0.4, 1.0) },
                { (MetalType.Aluminum, MetalFinishType.SemiPolished), (0.4, 0.3) },
                { (MetalType.Aluminum, MetalFinishType.Satin), (0.4, 0.22) },
                { (MetalType.Aluminum, MetalFinishType.Brushed), (0.0, 0.0) },
                { (MetalType.GalvanizedAlu, null), (0.0, 0.25) },
                { (MetalType.Chrome, MetalFinishType.Polished), (1.0, 0.92) },
                { (MetalType.Chrome, MetalFinishType.SemiPolished), (1.0, 0.5) },
                { (MetalType.Chrome, MetalFinishType.Satin), (1.0, 0.28) },
                { (MetalType.Chrome, MetalFinishType.Brushed), (0.0, 0.22) },
                { (MetalType.Copper, MetalFinishType.Polished), (0.0, 0.9) },
                { (MetalType.Copper, MetalFinishType.SemiPolished), (0.0, 0.6) },
                { (MetalType.Copper, MetalFinishType.Satin), (0.0, 0.22) },
                { (MetalType.Copper, MetalFinishType.Brushed), (0.0, 0.28) },
                { (MetalType.Brass, MetalFinishType.Polished), (1.0, 0.9) },
                { (MetalType.Brass, MetalFinishType.SemiPolished), (1.0, 0.6) },
                { (MetalType.Brass, MetalFinishType.Satin), (1.0, 0.22) },
                { (MetalType.Brass, MetalFinishType.Brushed), (0.0, 0.28) },
                { (MetalType.Bronze, MetalFinishType.Polished), (0.7, 0.9) },
                { (MetalType.Bronze, MetalFinishType.SemiPolished), (0.7, 0.6) },
                { (MetalType.Bronze, MetalFinishType.Satin), (0.3, 0.25) },
                { (MetalType.Bronze, MetalFinishType.Brushed), (0.9, 0.28) },
                { (MetalType.StainlessSteel, MetalFinishType.Polished), (0.9, 0.9) },
                { (MetalType.StainlessSteel, MetalFinishType.SemiPolished), (0.4, 0.3) },
                { (MetalType.StainlessSteel, MetalFinishType.Satin), (0.8, 0.22) },
                { (MetalType.StainlessSteel, MetalFinishType.Brushed), (0.0, 0.28) },
                { (MetalType.Zinc, null), (0.0, 0.15) }
            };

        /// <summary>
        /// Maps a metallic paint topcoat to (Reflectance, ReflectivityAt90Deg, Glossiness).
        /// Carpaint and Chrome have glossiness 1, Matte has 0.31, and Custom stores zero in all
        /// three fields. Through SetReflectivity, Chrome would give 0.9*0.78 + 0.1*0.72 = 0.774.
        /// </summary>
        private static readonly Dictionary<
            MetallicpaintTopcoatType,
            (double Reflectance, double ReflectivityAt90Deg, double Glossiness)
        > MetallicPaintProperties =
            new()
            {
                { MetallicpaintTopcoatType.Carpaint, (0.2, 0, 1) },
                { MetallicpaintTopcoatType.Chrome, (0.78, 0.72, 1) },
                { MetallicpaintTopcoatType.Matte, (0.12, 0.72, 0.31) },
                { MetallicpaintTopcoatType.Custom, (0.0, 0.0, 0.0) }
            };

        /// <summary>
        /// Maps plastic/vinyl kind and application to (Reflectance, Glossiness, Transparency).
        /// Transparency is 0 for Plasticsolid and Vinyl, and 0.88 to 0.98 for Plastictransparent,
        /// highest when polished. Vinyl Polished and Glossy have identical rows. Turned into alpha
        /// as 1 - transparency, the way the import methods do, Plastictransparent/Matte would give
        /// 0.12.
        /// </summary>
        private static readonly Dictionary<
            (PlasticvinylType type, PlasticvinylApplicationType application),
            (double Reflectance, double Glossiness, double Transparency)
        > PlasticVinylProperties =
            new()
            {
                {
                    (PlasticvinylType.Plasticsolid, PlasticvinylApplicationType.Polished),
                    (0.1, 0.98, 0.0)
                },
                {
                    (PlasticvinylType.Plasticsolid, PlasticvinylApplicationType.Glossy),
                    (0.1, 0.45, 0.0)
                },
                {
                    (PlasticvinylType.Plasticsolid, PlasticvinylApplicationType.Matte),
                    (0.15, 0.2, 0.0)
                },
                {
                    (PlasticvinylType.Plastictransparent, PlasticvinylApplicationType.Polished),
                    (0.15, 0.98, 0.98)
                },
                {
                    (PlasticvinylType.Plastictransparent, PlasticvinylApplicationType.Glossy),
                    (0.10, 0.45, 0.95)
                },
                {
                    (PlasticvinylType.Plastictransparent, PlasticvinylApplicationType.Matte),
                    (0.15, 0.20, 0.88)
                },
                {
                    (PlasticvinylType.Vinyl, PlasticvinylApplicationType.Polished),
                    (0.10, 0.47, 0)
                },
                {
                    (PlasticvinylType.Vinyl, PlasticvinylApplicationType.Glossy),
                    (0.10, 0.47, 0)
                },
                {
                    (PlasticvinylType.Vinyl, PlasticvinylApplicationType.Matte),
                    (0.08, 0.20, 0)
                }
            };

        /// <summary>
        /// Preset solid glass transmittance colors, with the same six RGB values as
        /// GlazingProperties but keyed by the solid glass enum. Only these six values have rows.
        /// </summary>
        private static readonly Dictionary<SolidglassTransmittanceType, Vector3>
            SolidGlassColors =
                new()
                {
                    { SolidglassTransmittanceType.Clear, new Vector3(0.858f, 0.893f, 0.879f) },
                    { SolidglassTransmittanceType.Green, new Vector3(0.676f, 0.797f, 0.737f) },
                    { SolidglassTransmittanceType.Gray, new Vector3(0.451f, 0.449f, 0.472f) },
                    { SolidglassTransmittanceType.Blue, new Vector3(0.367f, 0.514f, 0.651f) },
                    { SolidglassTransmittanceType.Bluegreen, new Vector3(0.654f, 0.788f, 0.772f) },
                    { SolidglassTransmittanceType.Bronze, new Vector3(0.583f, 0.516f, 0.467f) }
                };

        /// <summary>
        /// Maps stone application to (Reflectance, Glossiness). Glossiness falls from Polished 0.8
        /// to Unfinished 0.2, while Matte has the highest reflectance at 0.2.
        /// </summary>
        private static readonly Dictionary<
            StoneApplicationType,
            (double Reflectance, double Glossiness)
        > StoneProperties =
            new()
            {
                { StoneApplicationType.Polished, (0.15, 0.8) },
                { StoneApplicationType.Glossy, (0.13, 0.5) },
                { StoneApplicationType.Matte, (0.2, 0.43) },
                { StoneApplicationType.Unfinished, (0.1, 0.2) }
            };

        /// <summary>
        /// Maps wall paint finish and application method to (Reflectance, ReflectivityAt90Deg,
        /// Glossiness) in 18 rows: six finishes by three methods. Flat is (0, 0, 0.3) for every
        /// method. For the other finishes the method shifts values slightly; Gloss glossiness, for
        /// example, is 0.52 rolled, 0.57 brushed and 0.54 sprayed. Through SetReflectivity,
        /// Pearl/Brush would give 0.9*0.12 + 0.1*0.5 = 0.158.
        /// </summary>
        private static readonly Dictionary<
            (WallpaintFinishType type, WallpaintApplicationType application),
            (double Reflectance, double ReflectivityAt90Deg, double Glossiness)
        > WallPaintProperties =
            new()
            {
                {
                    (WallpaintFinishType.Flat, WallpaintApplicationType.Roller),
                    (0, 0, 0.3)
                },
                {
                    (WallpaintFinishType.Flat, WallpaintApplicationType.Brush),
                    (0, 0, 0.3)
                },
                {
                    (WallpaintFinishType.Flat, WallpaintApplicationType.Spray),
                    (0, 0, 0.3)
                },
                {
                    (WallpaintFinishType.Eggshell, WallpaintApplicationType.Roller),
                    (0, 0.5, 0.2)
                },
                {
                    (WallpaintFinishType.Eggshell, WallpaintApplicationType.Brush),
                    (0, 0.5, 0.22)
                },
                {
                    (WallpaintFinishType.Eggshell, WallpaintApplicationType.Spray),
                    (0, 0.5, 0.21)
                },
                {
                    (WallpaintFinishType.Platinum, WallpaintApplicationType.Roller),
                    (0.03, 0.5, 0.28)
                },
                {
                    (WallpaintFinishType.Platinum, WallpaintApplicationType.Brush),
                    (0.12, 0.5, 0.34)
                },
                {
                    (WallpaintFinishType.Platinum, WallpaintApplicationType.Spray),
                    (0.12, 0.4, 0.3)
                },
                {
                    (WallpaintFinishType.Pearl, WallpaintApplicationType.Roller),
                    (0.12, 0.5, 0.34)
                },
                {
                    (WallpaintFinishType.Pearl, WallpaintApplicationType.Brush),
                    (0.12, 0.5, 0.38)
                },
                {
                    (WallpaintFinishType.Pearl, WallpaintApplicationType.Spray),
                    (0.12, 0.5, 0.35)
                },
                {
                    (WallpaintFinishType.Semigloss, WallpaintApplicationType.Roller),
                    (0.11, 0.5, 0.37)
                },
                {
                    (WallpaintFinishType.Semigloss, WallpaintApplicationType.Brush),
                    (0.08, 0.5, 0.44)
                },
                {
                    (WallpaintFinishType.Semigloss, WallpaintApplicationType.Spray),
                    (0.08, 0.5, 0.4)
                },
                {
                    (WallpaintFinishType.Gloss, WallpaintApplicationType.Roller),
                    (0.08, 0.5, 0.52)
                },
                {
                    (WallpaintFinishType.Gloss, WallpaintApplicationType.Brush),
                    (0.08, 0.5, 0.57)
                },
                {
                    (WallpaintFinishType.Gloss, WallpaintApplicationType.Spray),
                    (0.08, 0.5, 0.54)
                }
            };

        /// <summary>
        /// Tint color per water preset, with every channel between 0 and 1. Only these seven enum
        /// values have rows.
        /// </summary>
        private static readonly Dictionary<WaterTintEnableType, Vector3> WaterColors =
            new()
            {
                { WaterTintEnableType.Tropical, new Vector3(0.2f, 0.92f, 0.77f) },
                { WaterTintEnableType.Algae, new Vector3(0.412f, 0.49f, 0.27f) },
                { WaterTintEnableType.Murky, new Vector3(0.486f, 0.298f, 0.078f) },
                { WaterTintEnableType.ReflectingPool, new Vector3(0.059f, 0.071f, 0.007f) },
                { WaterTintEnableType.River, new Vector3(0.773f, 0.773f, 0.675f) },
                { WaterTintEnableType.Lake, new Vector3(0.098f, 0.137f, 0.019f) },
                { WaterTintEnableType.Ocean, new Vector3(0.141f, 0.357f, 0.314f) }
            };
    }
