/*
 * Builds an immutable-style scene tree where each node carries a transform, a category, child
 * nodes keyed by SceneId, and content items. Decal removal rebuilds only the branches that hold a
 * targeted decal and returns every untouched subtree as the same instance. A lazily cached set of
 * decal ids below each node lets whole branches be skipped without walking them.
 */
namespace ElraLor.LiveSync.Revit.Model;

using ElraLor.LiveSync.Revit.Logging;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using System.Numerics;

public class SceneNode
{
	public required SceneId Id { get; init; }

	public required Matrix4x4 Transform { get; init; }

	public RelevantCategory Category { get; init; }
	public Dictionary<SceneId, SceneNode> Children { get; } = [];
	public List<SceneContent> Content { get; } = [];

	private System.Collections.Immutable.ImmutableHashSet<long>? decalIds;
	/// <summary>
	/// The set is computed on the first call and never reset, so children added to Children
	/// afterwards are not reflected in it.
	/// </summary>
	private System.Collections.Immutable.ImmutableHashSet<long> GetDecalIds()
	{
		if (this.decalIds is not null) {
			return this.decalIds;
		}

		var decalIds = System.Collections.Immutable.ImmutableHashSet<long>.Empty;
		foreach (var (id, node) in this.Children) {
			if (id is DecalSceneId decalId) {
				decalIds = decalIds.Add(decalId.Id);
			}
			else {
				var childDecalIds = node.GetDecalIds();
				if (!childDecalIds.IsEmpty) {
					decalIds = childDecalIds.Union(decalIds);
				}
			}
		}

		this.decalIds = decalIds;
		return decalIds;
	}

	public SceneNode WithDecalsRemoved(HashSet<long> decalIdsToRemove)
	{
		// Without overlap the same instance is returned, so callers can detect no change by
		// reference.
		if (!GetDecalIds().Overlaps(decalIdsToRemove)) {
			return this;
		}

		var node = new SceneNode {
			Id = Id,
			Transform = Transform,
			Category = Category,
		};

		node.Content.AddRange(Content);

		foreach (var (id, childNode) in Children) {
			// A child is dropped only when it is a decal whose id is in the set, and its whole
			// subtree goes with it.
			if (id is not DecalSceneId decalSceneId || !decalIdsToRemove.Contains(decalSceneId.Id)) {
				node.Children[id] = childNode.WithDecalsRemoved(decalIdsToRemove);
			}
		}

		return node;
	}
}
