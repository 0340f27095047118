/*
 * Declares a two-valued category choice: Default or Interior.
 */
namespace ElraLor.LiveSync.Revit.Model
{
    public enum RelevantCategory
    {
        /// <summary>
        /// Listed first, so this is the value an unset field holds.
        /// </summary>
        Default,
        Interior
    }
}
