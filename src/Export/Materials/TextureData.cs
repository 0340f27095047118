/*
 * Base texture: an image path and a required transform, plus inversion and a brightness that
 * defaults to 1.
 */
namespace ElraLor.LiveSync.Revit.Export.Materials;

public record TextureData
{
    public required string Path { get; init; }

    public required TextureTransformation Transformation { get; init; }

    public bool Invert { get; init; }

    public double Brightness { get; init; } = 1;
}
