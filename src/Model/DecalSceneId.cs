namespace ElraLor.LiveSync.Revit.Model;

/// <summary>
/// Represents a decal Revit internal ID.
/// </summary>
public record DecalSceneId : SceneId
{
    /// <summary>
    /// The internal Revit id of the decal.
    /// </summary>
    public long Id { get; init; }
}
