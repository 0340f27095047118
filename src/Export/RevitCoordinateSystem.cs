/*
 * Holds one shared float constant, ScaleFactor, for use across this namespace.
 */
namespace ElraLor.LiveSync.Revit.Export
{
    public class RevitCoordinateSystem
    {
        public const float ScaleFactor = 0.3048f;
    }
}
