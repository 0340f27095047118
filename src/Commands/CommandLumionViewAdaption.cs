/*
 * Command handler that opens the Lumion view dialog it was given at construction and always
 * reports success.
 */
using Autodesk.Revit.UI;
using ElraLor.LiveSync.Revit.Dialogs;

namespace ElraLor.LiveSync.Revit.Commands
{
    public class CommandLumionViewAdaption : IExternalCommandHandler
    {
        private DialogAboutLumionView dialog;

        public CommandLumionViewAdaption(DialogAboutLumionView dialog)
        {
            this.dialog = dialog;
        }

        public Result Execute()
        {
            // Success is returned whatever the dialog does, unless this call throws.
            this.dialog.InitializeAndShow();
            return Result.Succeeded;
        }
    }
}
