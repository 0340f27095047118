/*
 * Material key made of a link id and a material id, compared by value; both default to 0.
 */
namespace ElraLor.LiveSync.Revit.Model;

public record SceneMaterialId
{
	public long LinkId { get; init; }
	public long Id { get; init; }
}
