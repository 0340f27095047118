/*
 * Mesh content in a node: geometry paired with the material to draw it with.
 */
namespace ElraLor.LiveSync.Revit.Model;

using System.Numerics;

public class MeshInstance : SceneContent
{
	public required MeshGeometry Geometry { get; init; } = null!;

	public required SceneMaterialId MaterialId { get; init; }
}
