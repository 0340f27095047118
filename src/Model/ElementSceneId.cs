namespace ElraLor.LiveSync.Revit.Model;

/// <summary>
/// Represents an Element type Revit internal ID.
/// </summary>
public record ElementSceneId : SceneId
{
    /// <summary>
    /// The internal Revit id of the element type.
    /// </summary>
    public long Id { get; init; }
}
