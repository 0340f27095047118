namespace ElraLor.LiveSync.Revit.Model;

/// <summary>
/// Represents the Revit Solar Study settings when using the Custom study.
/// </summary>
public record ExplicitSunPosition : SunPosition
{
    /// <summary>
    /// Azimuth of the sun.
    /// </summary>
    public required double Azimuth { get; init; }

    /// <summary>
    /// Altitude of the sun.
    /// </summary>
    public required double Altitude { get; init; }
}
