/*
 * Command that passes the active Revit document to the sync manager's StartPauseResume with the
 * Axogram connection type.
 */
using Autodesk.Revit.UI;
using ElraLor.LiveSync.Revit.LiveSync;

namespace ElraLor.LiveSync.Revit.Commands
{
    public class CommandStartAxogram : IExternalCommandHandler
    {
        private UIApplication app;
        private LiveSyncManager liveSyncManager;

        public CommandStartAxogram(UIApplication app, LiveSyncManager liveSyncManager)
        {
            this.app = app;
            this.liveSyncManager = liveSyncManager;
        }

        public Result Execute()
        {
            UIDocument activeUIDocument = this.app.ActiveUIDocument;
            // No active document means Failed is returned and the manager is never called.
            if (activeUIDocument == null)
            {
                return Result.Failed;
            }
            else
            {
                // Matches CommandStart except for the connection type, so the two share one
                // manager and one entry point.
                this.liveSyncManager.StartPauseResume(activeUIDocument, LiveSyncConnectionType.Axogram);
                return Result.Succeeded;
            }
        }
    }
}
