using System.Numerics;

namespace ElraLor.LiveSync.Revit.Model;

/// <summary>
/// A camera of a Revit 3D view: eye position, forward and up directions, in the coordinates it was read in.
/// </summary>
public abstract record Camera
{
    public required Vector3 Position { get; init; }
    public required Vector3 Direction { get; init; }
    public required Vector3 Up { get; init; }
}
