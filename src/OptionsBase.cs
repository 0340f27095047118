/*
 * Shared base for the option sets. It holds the common export flags, lets subclasses seed defaults
 * and read values from the registry, and offers a hook to adjust values per connection type.
 */
using ElraLor.Abstractions.Registry;

namespace ElraLor.LiveSync.Revit
{
    public abstract class OptionsBase
    {
        public int InsertionPoint { get; set; }
        public bool SkipInteriorDetails { get; set; }
        public bool ExportNodes { get; set; }
        public bool ExportLights { get; set; }
        public bool ExportFaces { get; set; }
        public bool ExportEdges { get; set; }
        public bool CameraSyncOnStart { get; set; }

        /// <summary>
        /// Leaves CameraSyncOnStart untouched, so each subclass sets it itself.
        /// </summary>
        protected virtual void LoadDefaults()
        {
            InsertionPoint = 0;
            SkipInteriorDetails = false;
            ExportNodes = true;
            ExportLights = true;
            ExportFaces = true;
            ExportEdges = false;
        }

        public abstract void LoadFromRegistry(IRegistryProvider registryProvider, OptionsConfiguration configuration);

        public virtual void ApplyCustomRunProperties(LiveSync.LiveSyncConnectionType connectionType)
        {
        }
    }
}
