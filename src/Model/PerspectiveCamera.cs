namespace ElraLor.LiveSync.Revit.Model;

/// <summary>
/// Represents a Revit perspective 3D view; clipping distances and field of view are known only once read from the view or exporter.
/// </summary>
public record PerspectiveCamera : Camera
{
    public double? NearClippingDistance { get; init; }
    public double? FarClippingDistance { get; init; }
    public double? VerticalFieldOfViewDeg { get; init; }
}
