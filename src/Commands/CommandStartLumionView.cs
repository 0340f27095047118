/*
 * Command handler that passes the active Revit document to the live sync manager with the Lumion
 * View connection type.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Extensions.Logging;
using ElraLor.LiveSync.Revit.LiveSync;

namespace ElraLor.LiveSync.Revit.Commands
{
    public class CommandStartLumionView : IExternalCommandHandler
    {
        private readonly UIApplication app;
        private readonly LiveSyncManager liveSyncManager;

        /// <summary>
        /// The injected UIApplication is only resolvable after late startup; before that, building
        /// this handler throws, and CommandBase logs the failure.
        /// </summary>
        public CommandStartLumionView(UIApplication app, LiveSyncManager liveSyncManager)
        {
            this.app = app;
            this.liveSyncManager = liveSyncManager;
        }

        public Result Execute()
        {
            var document = app.ActiveUIDocument; 
            // With no document open there is nothing to sync, so the command ends as Cancelled
            // rather than Failed.
            if (document == null)
            {
                return Result.Cancelled;
            }

            liveSyncManager.StartPauseResume(document, LiveSyncConnectionType.LumionView);
            return Result.Succeeded;
        }
    }
}
