/*
 * Settings command that opens one of two options dialogs, chosen by whether a Shift key is held
 * when it runs. Both dialogs get the same registry provider, sync manager and configuration passed
 * to the constructor, and each run builds a new dialog.
 */
using System.Windows.Input;
using Autodesk.Revit.UI;
using ElraLor.LiveSync.Revit.Dialogs;
using ElraLor.LiveSync.Revit.LiveSync;
using ElraLor.Abstractions.Registry;

namespace ElraLor.LiveSync.Revit.Commands
{
    public class CommandSettings : IExternalCommandHandler
    {
        private LiveSyncManager liveSyncManager;
        private IRegistryProvider registryProvider;
        private OptionsConfiguration configuration;

        public CommandSettings(LiveSyncManager liveSyncManager, IRegistryProvider registryProvider, OptionsConfiguration configuration)
        {
            this.liveSyncManager = liveSyncManager;
            this.registryProvider = registryProvider;
            this.configuration = configuration;
        }

        public Result Execute()
        {
            // Keyboard reads the live key state at the moment Execute runs, so either Shift key
            // must be held as the command fires to get the advanced dialog.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                DialogOptionsLiveEx advancedDialog = new DialogOptionsLiveEx(this.registryProvider, this.liveSyncManager, this.configuration);
                advancedDialog.InitializeAndShow();
            }
            else
            {
                DialogOptionsLive dialog = new DialogOptionsLive(this.registryProvider, this.liveSyncManager, this.configuration);
                dialog.InitializeAndShow();
            }

            return Result.Succeeded;
        }
    }
}
