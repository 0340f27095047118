/*
 * Holds a texture's scale, offset and rotation as a record, so transforms with equal values
 * compare equal.
 */
using System.Runtime.CompilerServices;

namespace ElraLor.LiveSync.Revit.Export.Materials;

/// <summary>
///     Texture offset / scale / rotation. Defaults to identity (ScaleU = ScaleV = 1,
///     OffsetU = OffsetV = RotationAngle = 0).
/// </summary>
public record TextureTransformation
{
    /// <summary>
    /// Because records compare by value, any newly built default transform equals this instance.
    /// </summary>
    public static TextureTransformation Identity = new();

    public double ScaleU { get; init; } = 1;

    /// <summary>
    /// Negative values mirror V, as the masonry and velveteen maps use.
    /// </summary>
    public double ScaleV { get; init; } = 1;

    public double OffsetU { get; init; }

    public double OffsetV { get; init; }

    public double RotationAngle { get; init; }
}
