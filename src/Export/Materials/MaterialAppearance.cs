using System.Numerics;

namespace ElraLor.LiveSync.Revit.Export.Materials;

/// <summary>
/// Material asset
/// </summary>
public record MaterialAppearance
{
    /// <summary>
    /// SurfaceType
    /// </summary>
    public string? SurfaceType { get; set; }

    // ==========
    // Albedo
    // ==========

    /// <summary>
    /// Color
    /// </summary>
    public Vector3? AlbedoColor { get; set; }

    /// <summary>
    /// Texture
    /// </summary>
    public TextureDeclaration? AlbedoMap { get; set; }

    // ==========
    // Alpha
    // ==========

    /// <summary>
    /// Alpha
    /// </summary>
    public double? Alpha { get; set; }

    /// <summary>
    /// Texture
    /// </summary>
    public TextureDeclaration? AlphaMap { get; set; }

    // ==========
    // Bump
    // ==========
    /// <summary>
    /// Bump
    /// </summary>
    public double? Bump { get; set; }

    /// <summary>
    /// Texture
    /// </summary>
    public TextureDeclaration? NormalMap { get; set; }

    // ==========
    // Emissive
    // ==========
    /// <summary>
    /// Emissive
    /// </summary>
    public double? Emissiveness { get; set; }

    /// <summary>
    /// Color
    /// </summary>
    public Vector3? EmissiveColor { get; set; }

    /// <summary>
    /// Texture
    /// </summary>
    public TextureDeclaration? EmissiveMap { get; set; }

    // ==========
    // Roughness
    // ==========
    /// <summary>
    /// Roughness
    /// </summary>
    public double? Roughness { get; set; }

    /// <summary>
    /// Texture
    /// </summary>
    public TextureDeclaration? RoughnessMap { get; set; }
    
    // ==========
    // Reflectiveness
    // ==========
    /// <summary>
    /// Reflectiveness
    /// </summary>
    public double? Reflectiveness { get; set; }

    /// <summary>
    /// Texture
    /// </summary>
    public TextureDeclaration? ReflectivityMap { get; set; }


    // ==========
    // Metalness
    // ==========

    /// <summary>
    /// Metalness
    /// </summary>
    public double? Metalness { get; set; }

    /// <summary>
    /// Texture
    /// </summary>
    public TextureDeclaration? MetalnessMap { get; set; }

    // ==========
    // Displacement
    // ==========

    /// <summary>
    /// Displacement
    /// </summary>
    public double? Displacement { get; set; }

    /// <summary>
    /// Texture
    /// </summary>
    public TextureDeclaration? DisplacementMap { get; set; }
}
