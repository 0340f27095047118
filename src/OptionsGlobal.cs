/*
 * Registry key path that LumionApplication gives to OptionsConfiguration.
 */
namespace ElraLor.LiveSync.Revit
{
    public class OptionsGlobal
    {
        public const string RegKeyName = @"Software\Act-3D\PluginForRevit";
    }
}
