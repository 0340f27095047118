/*
 * Pairs an image with its transform, and record equality makes declarations with equal parts
 * equal.
 */
using System.Collections.Immutable;

namespace ElraLor.LiveSync.Revit.Export.Materials;

public record TextureDeclaration
{
    public required TextureImageDeclaration Image { get; init; }

    public required TextureTransformation Transformation { get; init; }
}
