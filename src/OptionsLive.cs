/*
 * Live-session option set that shares the base flags but stores them under value names with a Live
 * suffix. This lets it use the same registry path as the exporter set without overwriting its
 * values. Defaults turn camera sync on. Loading and saving cover InsertionPoint, the four export
 * flags and CameraSyncOnStart, leaving SkipInteriorDetails at its default.
 * ApplyCustomRunProperties adjusts values for one connection type before a run.
 */
using ElraLor.Abstractions.Registry;
using System;
using System.Globalization;

namespace ElraLor.LiveSync.Revit
{
    public class OptionsLive : OptionsBase
    {
        public OptionsLive()
        {
            LoadDefaults();
        }

        protected sealed override void LoadDefaults()
        {
            base.LoadDefaults();
            CameraSyncOnStart = true;
        }

        public override void LoadFromRegistry(IRegistryProvider registryProvider, OptionsConfiguration configuration)
        {
            try
            {
                using (var key = registryProvider.CurrentUser.CreateSubKey(configuration.RegistryPath))
                {
                    if (key != null)
                    {
                        InsertionPoint = Convert.ToInt32(key.GetValue("InsertionPointLive", 0), CultureInfo.InvariantCulture);
                        ExportNodes = Convert.ToBoolean(key.GetValue("ExportNodesLive", 1), CultureInfo.InvariantCulture);
                        ExportLights = Convert.ToBoolean(key.GetValue("ExportLightsLive", 1), CultureInfo.InvariantCulture);
                        ExportFaces = Convert.ToBoolean(key.GetValue("ExportFacesLive", 1), CultureInfo.InvariantCulture);
                        ExportEdges = Convert.ToBoolean(key.GetValue("ExportEdgesLive", 0), CultureInfo.InvariantCulture);
                        // CameraSyncOnStart has no Live suffix; the exporter set never writes it,
                        // so the name does not collide.
                        CameraSyncOnStart = Convert.ToBoolean(key.GetValue("CameraSyncOnStart", 1), CultureInfo.InvariantCulture);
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
                // Unlike loading, this opens rather than creates the subkey; when the key comes
                // back null, nothing is written.
                using (var key = registryProvider.CurrentUser.OpenSubKey(configuration.RegistryPath, true))
                {
                    if (key != null)
                    {
                        key.SetValue("InsertionPointLive", InsertionPoint);
                        key.SetValue("ExportNodesLive", ExportNodes);
                        key.SetValue("ExportLightsLive", ExportLights);
                        key.SetValue("ExportFacesLive", ExportFaces);
                        key.SetValue("ExportEdgesLive", ExportEdges);
                        key.SetValue("CameraSyncOnStart", CameraSyncOnStart);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public override void ApplyCustomRunProperties(LiveSync.LiveSyncConnectionType connectionType)
        {
            // Only Axogram forces edges on. The change stays in memory and is stored only if
            // SaveToRegistry runs afterwards.
            if (connectionType == LiveSync.LiveSyncConnectionType.Axogram)
            {
                ExportEdges = true;
            }
        }
    }
}
