/*
 * Command that passes the active Revit document to the sync manager's StartPauseResume with the
 * LumionPro connection type.
 */
using Autodesk.Revit.UI;
using ElraLor.LiveSync.Revit.LiveSync;

namespace ElraLor.LiveSync.Revit.Commands
{
    public class CommandStart : IExternalCommandHandler
    {
        private UIApplication app;
        private LiveSyncManager liveSyncManager;

        public CommandStart(UIApplication app, LiveSyncManager liveSyncManager)
        {
            this.app = app;
            this.liveSyncManager = liveSyncManager;
        }

        public Result Execute()
        {
            UIDocument activeUIDocument = this.app.ActiveUIDocument;
            // With no open document there is nothing to hand over, so the command fails without
            // calling the manager.
            if (activeUIDocument == null)
            {
                return Result.Failed;
            }
            else
            {
                // The same call CommandStartAxogram makes, differing only in connection type.
                this.liveSyncManager.StartPauseResume(activeUIDocument, LiveSyncConnectionType.LumionPro);
                return Result.Succeeded;
            }
        }
    }
}
