/*
 * A settings object set once at creation: a ribbon tab name that must be given, and two on/off
 * flags.
 */
namespace ElraLor.LiveSync.Revit
{
    public class UiConfiguration
    {
        public required string RibbonTabName { get; init; }
        public bool CreateLiveSyncUi { get; init; }
        public bool CreateAxogramUi { get; init; }
    }
}
