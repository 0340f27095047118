/*
 * Live sync connection kinds; the start commands pass LumionPro or Axogram.
 */
namespace ElraLor.LiveSync.Revit.LiveSync
{
    public enum LiveSyncConnectionType
    {
        LumionPro,
        Axogram,
        LumionView
    }
}
