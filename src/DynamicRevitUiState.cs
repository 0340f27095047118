/*
 * Holds one init-only snapshot of sync state and camera-sync flags; Default is stopped with both
 * camera flags false.
 */
using ElraLor.LiveSync.Revit.LiveSync;

namespace ElraLor.LiveSync.Revit
{
    public class DynamicRevitUiState
    {
        public LiveSyncState State { get; init; }
        public bool CameraSyncEnabled { get; init; }
        public bool CameraSyncAvailable { get; init; }

        public static DynamicRevitUiState Default { get; } = new()
        {
            State = LiveSyncState.Stop,
        };
    }
}
