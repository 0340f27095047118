namespace ElraLor.LiveSync.Revit.Export;

// The options' InsertionPoint is the index of the insertion point combo box: Base Point first, Survey Point second.
public static class PointInsertionType
{
    public const int BasePoint = 0, SurveyPoint = 1;
}
