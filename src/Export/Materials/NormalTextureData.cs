/*
 * Adds bump strength, a height-map flag and an optional relative height to the shared path and
 * transform.
 */
using System.Numerics;

namespace ElraLor.LiveSync.Revit.Export.Materials;

/// <summary>
///     Normal / bump texture: a height-derived normal map when <see cref="IsHeightMap" /> is set,
///     an RGB normal-map texture otherwise.
/// </summary>
public record NormalTextureData : TextureData
{
    public required double Amount { get; init; }

    /// <summary>
    /// Defaults to false, which means an RGB normal map.
    /// </summary>
    public bool IsHeightMap { get; init; }

    public Vector2? RelativeHeight { get; init; }
}
