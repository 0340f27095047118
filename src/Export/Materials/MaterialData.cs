using System.Collections.Generic;

namespace ElraLor.LiveSync.Revit.Export.Materials;

/// <summary>
/// Material data info
/// </summary>
public class MaterialData
{
    /// <summary>
    /// Material name
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Material full name in Fusion360 or Name in other software
    /// </summary>
    public string? FullName { get; set; }

    /// <summary>
    /// Material description
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Keywords associated with material
    /// </summary>
    public List<string> Keywords { get; set; } = [];

    /// <summary>
    /// Material appearance
    /// </summary>
    public required MaterialAppearance Appearance { get; init; }
    
    /// <summary>
    /// Add keyword
    /// </summary>
    public void AddKeyword(string keyword) => Keywords.Add(keyword);
}
