/*
 * Carries the registry subkey path that option classes read and write.
 */
namespace ElraLor.LiveSync.Revit
{
    public class OptionsConfiguration
    {
        public required string RegistryPath { get; init; }
    }
}
