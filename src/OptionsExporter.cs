/*
 * Exporter option set that adds texture and strict-mode flags to the shared ones. The constructor
 * seeds defaults, and LoadFromRegistry overwrites them from the current-user subkey named by the
 * configuration. SaveToRegistry writes them back under the same plain value names. FilePath and
 * CameraSyncOnStart are never persisted, so they keep whatever the constructor or caller set.
 */
using ElraLor.Abstractions.Registry;
using System;
using System.Globalization;

namespace ElraLor.LiveSync.Revit
{
    public class OptionsExporter : OptionsBase
    {
        public string FilePath { get; set; }
        public bool CollectTextures { get; set; }
        public bool EmbedTextures { get; set; }
        public bool StrictMode { get; set; }

        public OptionsExporter()
        {
            // LoadDefaults is sealed here, so this virtual call from the constructor cannot reach
            // any further override.
            LoadDefaults();
            // Set after LoadDefaults because the base defaults do not cover CameraSyncOnStart.
            CameraSyncOnStart = false;
            FilePath = string.Empty;
        }

        protected sealed override void LoadDefaults()
        {
            base.LoadDefaults();
            CollectTextures = true;
            EmbedTextures = false;
            StrictMode = false;
        }

        public override void LoadFromRegistry(IRegistryProvider registryProvider, OptionsConfiguration configuration)
        {
            // Any failure is swallowed. Properties assigned before the failing line keep their new
            // values, and the rest keep their previous ones.
            try
            {
                using (var key = registryProvider.CurrentUser.CreateSubKey(configuration.RegistryPath))
                {
                    if (key != null)
                    {
                        // A missing value falls back to the given number. Convert.ToBoolean treats
                        // any nonzero number as true and also parses "True" or "False" strings.
                        // Example: an absent ExportNodes yields 1, so true.
                        InsertionPoint = Convert.ToInt32(key.GetValue("InsertionPoint", 0), CultureInfo.InvariantCulture);
                        SkipInteriorDetails = Convert.ToBoolean(key.GetValue("SkipInteriorDetails", 0), CultureInfo.InvariantCulture);
                        ExportNodes = Convert.ToBoolean(key.GetValue("ExportNodes", 1), CultureInfo.InvariantCulture);
                        ExportLights = Convert.ToBoolean(key.GetValue("ExportLights", 1), CultureInfo.InvariantCulture);
                        ExportFaces = Convert.ToBoolean(key.GetValue("ExportFaces", 1), CultureInfo.InvariantCulture);
                        ExportEdges = Convert.ToBoolean(key.GetValue("ExportEdges", 0), CultureInfo.InvariantCulture);
                        CollectTextures = Convert.ToBoolean(key.GetValue("CollectTextures", 1), CultureInfo.InvariantCulture);
                        EmbedTextures = Convert.ToBoolean(key.GetValue("EmbedTextures", 0), CultureInfo.InvariantCulture);
                        StrictMode = Convert.ToBoolean(key.GetValue("StrictMode", 0), CultureInfo.InvariantCulture);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public virtual void SaveToRegistry(IRegistryProvider registryProvider, OptionsConfiguration configuration)
        {
            try
            {
                // Writes the same value names LoadFromRegistry reads, so a save followed by a load
                // round-trips these nine properties.
                using (var key = registryProvider.CurrentUser.CreateSubKey(configuration.RegistryPath, true))
                {
                    if (key != null)
                    {
                        key.SetValue("InsertionPoint", InsertionPoint);
                        key.SetValue("SkipInteriorDetails", SkipInteriorDetails);
                        key.SetValue("ExportNodes", ExportNodes);
                        key.SetValue("ExportLights", ExportLights);
                        key.SetValue("ExportFaces", ExportFaces);
                        key.SetValue("ExportEdges", ExportEdges);
                        key.SetValue("CollectTextures", CollectTextures);
                        key.SetValue("EmbedTextures", EmbedTextures);
                        key.SetValue("StrictMode", StrictMode);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
