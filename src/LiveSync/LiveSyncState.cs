/*
 * Sync states, with separate play and pause values for Axogram.
 */
namespace ElraLor.LiveSync.Revit.LiveSync
{
    public enum LiveSyncState
    {
        Stop,
        Play,
        Pause,
        PlayAxogram,
        PauseAxogram
    }
}
