using System.Numerics;

namespace ElraLor.LiveSync.Revit.Model;

/// <summary>
/// Represents a Revit orthogonal view, mostly used for plant, ceiling plan, or elevation.
/// </summary>
public record OrthogonalCamera : Camera
{
    /// <summary>
    /// The orthogonal size of the Revit view. Only used for elevation views. Null for plan views.
    /// </summary>
    public Vector2? OrthogonalSize { get; init; }
}
