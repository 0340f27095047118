using System;

namespace ElraLor.LiveSync.Revit.Model;

/// <summary>
/// Represents the Revit Solar Study settings when using the Single Day study.
/// </summary>
public record DateTimeSunPosition : SunPosition
{
    /// <summary>
    /// Name of the location of the model.
    /// </summary>
    public string? LocationName { get; init; }

    /// <summary>
    /// Latitude of the model.
    /// </summary>
    public required double Latitude { get; init; }

    /// <summary>
    /// Longitude of the model.
    /// </summary>
    public required double Longitude { get; init; }

    /// <summary>
    /// Angle of the north in the scene.
    /// </summary>
    public double NorthAngle { get; init; }

    /// <summary>
    /// Solar study time.
    /// </summary>
    public required DateTimeOffset Time { get; init; }
}
