// Stands in for the enumerations of Revit's visual asset schemas (Autodesk.Revit.DB.Visual): the permitted
// values of the integer asset properties, with the Revit API's own member names and values.
namespace Autodesk.Revit.DB.Visual
{
    public enum BumpmapType { HeightMap = 0, NormalMap = 1 }
    public enum CeramicType { Ceramic = 0, Porcelain = 1 }
    public enum CeramicApplicationType { HighGlossy = 0, Satin = 1, Matte = 2 }
    public enum CeramicBumpType { None = 0, Wavy = 1, Custom = 2 }
    public enum CeramicPatternType { None = 0, Custom = 1 }
    public enum ConcreteFinishType { Straight = 0, Curved = 1, Smooth = 2, Polished = 3, Custom = 4 }
    public enum ConcreteSealantType { None = 0, Epoxy = 1, Acrylic = 2 }
    public enum ConcreteBrightmodeType { None = 0, Automatic = 1, Custom = 2 }
    public enum GlazingTransmittanceColorType { Clear = 0, Green = 1, Gray = 2, Blue = 3, Bluegreen = 4, Bronze = 5, Custom = 6 }
    public enum HardwoodApplicationType { looring = 0, urniture = 1 } // so spelled in the Revit API
    public enum HardwoodFinishType { Gloss = 0, Semigloss = 1, Satin = 2, Unfinished = 3 }
    public enum HardwoodImperfectionsType { None = 0, Automatic = 1, Custom = 2 }
    public enum HardwoodTintEnabledType { NoColor = 0, ColorChoice = 1 }
    public enum MasonryCMUType { Cmu = 0, Masonry = 1 }
    public enum MasonryCMUApplicationType { Glossy = 0, Matte = 1, Unfinished = 2 }
    public enum MasonryCMUPatternType { None = 0, Custom = 1 }
    public enum MetalType { Aluminum = 0, GalvanizedAlu = 1, Chrome = 2, Copper = 3, Brass = 4, Bronze = 5, StainlessSteel = 6, Zinc = 7 }
    public enum MetalFinishType { Polished = 0, SemiPolished = 1, Satin = 2, Brushed = 3 }
    public enum MetalPatternType { None = 0, Knurl = 1, DiamondPlate = 2, CheckerPlate = 3, Custom = 4 }
    public enum MetalPerforationsType { None = 0, CirclesStaggered = 1, CirclesStraight = 2, Squares = 3, Grecian = 4, Cloverleaf = 5, Hexagon = 6, Custom = 7 }
    public enum MetallicpaintFinishType { Smooth = 0, Peeling = 1 }
    public enum MetallicpaintFlecksType { None = 0, Enable = 1 }
    public enum MetallicpaintPearlType { None = 0, Chromatic = 1, Custom = 2 }
    public enum MetallicpaintTopcoatType { Carpaint = 0, Chrome = 1, Matte = 2, Custom = 3 }
    public enum PlasticvinylType { Plasticsolid = 0, Plastictransparent = 1, Vinyl = 2 }
    public enum PlasticvinylApplicationType { Polished = 0, Glossy = 1, Matte = 2 }
    public enum PlasticvinylBumpType { None = 0, Custom = 1 }
    public enum PlasticvinylPatternType { None = 0, Custom = 1 }
    public enum SolidglassTransmittanceType { Clear = 0, Green = 1, Gray = 2, Blue = 3, Bluegreen = 4, Bronze = 5, CustomColor = 6 }
    public enum SolidglassBumpEnableType { None = 0, Rippled = 1, Wavy = 2, Custom = 3 }
    public enum StoneApplicationType { Polished = 0, Glossy = 1, Matte = 2, Unfinished = 3 }
    public enum StoneBumpType { None = 0, Polishedgranite = 1, Stonewall = 2, Glossymarble = 3, Custom = 4 }
    public enum StonePatternType { None = 0, Custom = 1 }
    public enum SurfaceNdfType { Beckmann = 0, Ggx = 1 }
    public enum LayeredNdfType { Beckmann = 0, Ggx = 1 }
    public enum WallpaintFinishType { Flat = 0, Eggshell = 1, Platinum = 2, Pearl = 3, Semigloss = 4, Gloss = 5 }
    public enum WallpaintApplicationType { Roller = 0, Brush = 1, Spray = 2 }
    public enum WaterType { SwimmingPool = 0, ReflectingPool = 1, River = 2, Lake = 3, Ocean = 4 }
    public enum WaterTintEnableType { Tropical = 0, Algae = 1, Murky = 2, ReflectingPool = 3, River = 4, Lake = 5, Ocean = 6, Custom = 7 }
}
