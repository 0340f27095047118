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
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                DialogOptionsLiveEx ex = new DialogOptionsLiveEx(this.registryProvider, this.liveSyncManager, this.configuration);
                ex.InitializeAndShow();
            }
            else
            {
                DialogOptionsLive diloptions = new DialogOptionsLive(this.registryProvider, this.liveSyncManager, this.configuration);
                diloptions.InitializeAndShow();
            }

            return Result.Succeeded;
        }
    }
}
