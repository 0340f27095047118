/*
 * Abstract base record for sun position values; it declares no members.
 */
namespace ElraLor.LiveSync.Revit.Model;

using ElraLor.LiveSync.Revit.Logging;
using Autodesk.Revit.DB;

public abstract record SunPosition
{
}
