/*
 * Light content placed in a node, with its own transform and light definition.
 */
namespace ElraLor.LiveSync.Revit.Model;

using System.Numerics;


public class LightInstance : SceneContent
{
	public required Matrix4x4 Transform { get; init; }
	public required LightData Light { get; init; }
	public required string PersistentId { get; init; } = null!;
}
