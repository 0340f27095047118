/*
 * Abstract base record for sun position values; it declares no members.
 */
namespace ElraLor.LiveSync.Revit.Model;

using ElraLor.LiveSync.Revit.Logging;
using ElraLor.LiveSync.Revit.Mapping.Extensions;
using Autodesk.Revit.DB;
using Extensions;

public abstract record SunPosition
{
}
