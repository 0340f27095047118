/*
 * An about box that reuses DialogAbout and passes "Lumion View" as the product name.
 */
namespace ElraLor.LiveSync.Revit.Dialogs;

public class DialogAboutLumionView : DialogAbout
{
    public DialogAboutLumionView(LumionVersionInformation version, EndPoints endPoints)
        : base(version, endPoints, "Lumion View")
    {
    }
}
