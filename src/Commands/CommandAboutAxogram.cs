/*
 * Shows the injected DialogAboutAxogram through InitializeAndShow when run, then always returns
 * Succeeded, whatever the user does in it.
 */
using ElraLor.LiveSync.Revit.Dialogs;
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit.Commands;

public class CommandAboutAxogram : IExternalCommandHandler
{
    private readonly DialogAboutAxogram _dialog;

    public CommandAboutAxogram(DialogAboutAxogram dialog)
    {
        _dialog = dialog;
    }

    public Result Execute()
    {
        _dialog.InitializeAndShow();
        return Result.Succeeded;
    }
}
