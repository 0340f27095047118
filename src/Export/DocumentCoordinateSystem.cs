/*
 * Reference frames in which a document's coordinates can be expressed.
 */
namespace ElraLor.LiveSync.Revit.Export
{
    public enum DocumentCoordinateSystem
    {
        Origin,
        OriginWithNorthAngle,
        BasePoint,
        SurveyPoint
    }
}
