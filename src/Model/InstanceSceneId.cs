namespace ElraLor.LiveSync.Revit.Model;

/// <summary>
/// Represents a Revit internal ID of an Element with an Instance index.
/// </summary>
public record InstanceSceneId : SceneId
{
    /// <summary>
    /// The internal Revit id of the element type.
    /// </summary>
    public long Id { get; init; }

    /// <summary>
    /// Index of the instance in the element.
    /// </summary>
    public int Index { get; init; }
}
