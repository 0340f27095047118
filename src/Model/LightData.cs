using System.Diagnostics.CodeAnalysis;
using System.Numerics;

namespace ElraLor.LiveSync.Revit.Model;

/// <summary>
/// Represents a Revit light source data that can illuminate objects to receive color.
/// </summary>
public record LightData
{
    /// <summary>
    /// The name of the light data set.
    /// </summary>
    public string? Name { get; init; }

    /// <summary>
    /// The distribution of light in three-dimensional space.
    /// </summary>
    public required LightDistribution Distribution { get; init; }

    /// <summary>
    /// The geometry representation for the source of the light.
    /// </summary>
    public required LightEmitter Emitter { get; init; }

    /// <summary>
    /// The distance from the source at which the light reaches half of its brightness.
    /// </summary>
    public required double Falloff { get; init; }

    /// <summary>
    /// The color of the light in RGB format (each color value ranges from 0 to 255).
    /// </summary>
    public required Vector3 Color { get; init; }

    /// <summary>
    /// Brightness/Luminous flux measured in lumen.
    /// </summary>
    public required double Brightness { get; init; }
}

/// <summary>
/// Describes the shape of the light emitter.
/// </summary>
public abstract record LightDistribution
{
    /// <summary>
    /// The distribution of light with no specific variation in direction.
    /// </summary>
    public record Hemisphere : LightDistribution;

    /// <summary>
    /// The distribution of light described by an IES photometric profile.
    /// </summary>
    public record IesProfile : LightDistribution
    {
        /// <summary>
        /// The content of the IES profile.
        /// </summary>
        public required string IesData { get; init; }
    }

    /// <summary>
    /// The distribution of light with full spherical distribution.
    /// </summary>
    public record Sphere : LightDistribution;

    /// <summary>
    /// The distribution of light with directional variation located at a point in space.
    /// </summary>
    public record Spot : LightDistribution
    {
        /// <summary>
        /// The angle from directly in front of the light representing where the light intensity is 1/2.
        /// </summary>
        public required double InnerAngle { get; init; }

        /// <summary>
        /// The angle from directly in front of the light representing where the light intensity is zero.
        /// </summary>
        public required double OuterAngle { get; init; }
    }
}
