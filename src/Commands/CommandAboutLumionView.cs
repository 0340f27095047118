/*
 * Shows the About dialog for Lumion View when run through CommandBase. The dialog arrives from the
 * service container, and the command always reports success.
 */
using ElraLor.LiveSync.Revit.Dialogs;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.Revit.Commands
{
    public class CommandAboutLumionView : IExternalCommandHandler
    {
        private readonly DialogAboutLumionView dialog;


        public CommandAboutLumionView(DialogAboutLumionView dialog)
        {
            this.dialog = dialog;
        }

        public Result Execute()
        {
            dialog.InitializeAndShow();
            return Result.Succeeded;
        }
    }
}
