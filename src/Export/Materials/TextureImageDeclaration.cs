/*
 * Describes a texture image by path, processing steps, whether to convert it to a normal map and
 * an optional relative height, and compares by value as a record.
 */
using System;
using System.Numerics;

namespace ElraLor.LiveSync.Revit.Export.Materials;

public record TextureImageDeclaration
{
    public required string Path { get; init; }

    /// <summary>
    /// Defaults to an empty list of steps.
    /// </summary>
    public ArrayWithValueEquality<ImageProcessor> ProcessBeforeNormalMap { get; init; } =
        ArrayWithValueEquality.Create(ReadOnlySpan<ImageProcessor>.Empty);

    public bool ConvertToNormalMap { get; init; }

    public Vector2? RelativeHeight { get; init; }
}
