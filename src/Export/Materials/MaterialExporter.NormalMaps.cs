/*
 * Builds height-map normal textures for masonry and velveteen finishes from an image path and its
 * native size, and returns null when no image is named.
 */
namespace ElraLor.LiveSync.Revit.Export.Materials;

public partial class MaterialExporter
{
    private static NormalTextureData? MakeMasonryNormalMapData(
        string? filename,
        double nativeSize,
        ref (double patternScale, double patternHeight) pattern)
    {
        if (filename is null or "") return null;

        // Scale is pattern scale times 12 over native size, with V negated to mirror it: scale 2
        // and size 48 give 0.5 and -0.5. Bump strength is half the pattern height.
        return new NormalTextureData
        {
            Path = filename,
            Transformation = new TextureTransformation
            {
                ScaleU = pattern.patternScale * 12 / nativeSize,
                ScaleV = -1 * pattern.patternScale * 12 / nativeSize
            },
            IsHeightMap = true,
            Amount = pattern.patternHeight / 2
        };
    }

    private static NormalTextureData? MakeVelveteenNormalMapData(
        string? filename,
        double nativeSize,
        double bumpAmount)
    {
        if (filename is null or "") return null;

        // Uses the same scaling with the pattern scale fixed at 1, so size 24 gives 0.5 and -0.5.
        return new NormalTextureData
        {
            Path = filename,
            Transformation = new TextureTransformation
            {
                ScaleU = 12 / nativeSize,
                ScaleV = -1 * 12 / nativeSize
            },
            IsHeightMap = true,
            Amount = bumpAmount
        };
    }
}
