/*
 * Command that stops all sync connections through the manager, but only while Revit has an active
 * document.
 */
using Autodesk.Revit.UI;
using ElraLor.LiveSync.Revit.LiveSync;

namespace ElraLor.LiveSync.Revit.Commands
{
    public class CommandStop : IExternalCommandHandler
    {
        private UIApplication app;
        private LiveSyncManager liveSyncManager;

        public CommandStop(UIApplication app, LiveSyncManager liveSyncManager)
        {
            this.app = app;
            this.liveSyncManager = liveSyncManager;
        }

        public Result Execute()
        {
            // The document is not used for the stop; its presence only gates it, so with none open
            // nothing is stopped and Failed is returned.
            if (this.app.ActiveUIDocument == null)
            {
                return Result.Failed;
            }
            else
            {
                this.liveSyncManager.StopAllConnections(true);
                return Result.Succeeded;
            }
        }
    }
}
