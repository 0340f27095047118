/*
 * An about box that reuses DialogAbout and passes "Axogram" as the product name.
 */
namespace ElraLor.LiveSync.Revit.Dialogs;

public class DialogAboutAxogram : DialogAbout
{
    public DialogAboutAxogram(LumionVersionInformation version, EndPoints endPoints)
        : base(version, endPoints, "Axogram")
    {
    }
}
