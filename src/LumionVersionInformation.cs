/*
 * Reads the file version of the executing assembly and derives a three-part short version, a
 * four-part build version and the revision as the build name.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace ElraLor.LiveSync.Revit
{
    public class LumionVersionInformation
    {
        public LumionVersionInformation()
        {
            var fileLocation = Assembly.GetExecutingAssembly().Location;
            AssemblyVersion = FileVersionInfo.GetVersionInfo(fileLocation).FileVersion;
            if (Version.TryParse(AssemblyVersion, out var v))
            {
                AssemblyShortVersion = $"{v.Major}.{v.Minor}.{v.Build}";
                AssemblyBuildVersion = $"{v.Major}.{v.Minor}.{v.Build}.{v.Revision}";
                // This has been made a string and not an int to be 
                // consistent with `AssemblyBuildVersion`
                AssemblyBuildName = $"{v.Revision}";
            }
            else
            {
                AssemblyShortVersion = AssemblyVersion;
                AssemblyBuildVersion = AssemblyVersion;
            }
        }
        public string AssemblyVersion { get; }
        public string AssemblyShortVersion { get; }
        public string AssemblyBuildVersion { get; }
        /// <summary>A standard Lumion build revision code.</summary>
        public string AssemblyBuildName { get; }
    }
}
