/*
 * Toggles the sync manager's CameraSync flag each time it runs, so one command both starts and
 * stops it. With no active UI document it returns Cancelled and leaves the flag unchanged.
 */
using Autodesk.Revit.UI;
using ElraLor.LiveSync.Revit.LiveSync;

namespace ElraLor.LiveSync.Revit.Commands;

public class CommandCameraSync : IExternalCommandHandler
{
    private readonly UIApplication _uiApplication;
    private readonly LiveSyncManager _liveSyncManager;

    public CommandCameraSync(UIApplication app, LiveSyncManager liveSyncManager)
    {
        _uiApplication = app;
        _liveSyncManager = liveSyncManager;
    }

    public Result Execute()
    {
        if (_uiApplication.ActiveUIDocument == null)
        {
            return Result.Cancelled;
        }

        _liveSyncManager.CameraSync = !_liveSyncManager.CameraSync;

        return Result.Succeeded;
    }
}
