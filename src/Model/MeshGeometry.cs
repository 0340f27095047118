/*
 * Vertex positions, normals and texture coordinates, an index array into them, and a flag for
 * drawing both faces.
 */
namespace ElraLor.LiveSync.Revit.Model;

using System.Numerics;

public class MeshGeometry
{
	public required Vector3[] Points { get; init; }
	public required Vector3[] Normals { get; init; }
	public required Vector2[] UVs { get; init; }
	public required int[] Indices { get; init; }
	public bool IsDoubleSided { get; init; }
}
