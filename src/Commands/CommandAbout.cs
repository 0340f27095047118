/*
 * Handles the about command by showing the injected dialog, and always reports success whatever
 * the dialog does.
 */
using ElraLor.LiveSync.Revit.Dialogs;
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit.Commands;

public class CommandAbout : IExternalCommandHandler
{
    private readonly DialogAbout _dialog;

    public CommandAbout( DialogAbout dialog )
    {
        _dialog = dialog;
    }
    
    public Result Execute()
    {
        _dialog.InitializeAndShow();
        return Result.Succeeded;
    }
}
