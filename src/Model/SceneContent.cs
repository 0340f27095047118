/*
 * Common base for the items in a SceneNode's Content list, such as meshes and lights.
 */
namespace ElraLor.LiveSync.Revit.Model;

public abstract class SceneContent
{
}
