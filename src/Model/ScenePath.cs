/*
 * Holds a node id and its parent path as a linked chain, compared by value: two paths are equal
 * when their ids match and their parents are equal, all the way to the root.
 */
namespace ElraLor.LiveSync.Revit.Model;

using System;

public class ScenePath(SceneId id, ScenePath parent)
{
	public SceneId Id => id;

	public ScenePath Parent => parent;

	/// <summary>
	/// Comparing parents with == recurses up the chain, and two null parents count as equal.
	/// </summary>
	protected bool Equals(ScenePath other) => id == other.Id && parent == other.Parent;

	public override bool Equals(object obj)
	{
		if (obj is null) {
			return false;
		}

		if (ReferenceEquals(this, obj)) {
			return true;
		}

		// An instance of a derived type never equals a base instance.
		if (obj.GetType() != this.GetType()) {
			return false;
		}

		return Equals((ScenePath)obj);
	}

	public override int GetHashCode() => HashCode.Combine(parent, id);

	public static bool operator ==(ScenePath left, ScenePath right) => Equals(left, right);

	public static bool operator !=(ScenePath left, ScenePath right) => !Equals(left, right);
}
