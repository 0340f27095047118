/*
 * Scene ids are records, so ids compare by value; SpecialSceneId identifies a node by name.
 */
using Autodesk.Revit.DB;
using ElraLor.LiveSync.Revit.Logging;
using System.Diagnostics.CodeAnalysis;
using System;

namespace ElraLor.LiveSync.Revit.Model;

public abstract record SceneId;

public record SpecialSceneId : SceneId
{
	public required String Name { get; init; }
}
