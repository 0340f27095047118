using Autodesk.Revit.ApplicationServices;

namespace ElraLor.LiveSync.Revit
{
    public class RevitVersionInformation
    {
        /// <summary>The full product name, e.g. "Autodesk Revit 2024".</summary>
        public required string RevitVersion { get; init; }

        /// <summary>The release number, e.g. "2024".</summary>
        public required string RevitNumber { get; init; }

        public static RevitVersionInformation Create(ControlledApplication application) => new()
        {
            RevitVersion = application.VersionName,
            RevitNumber = application.VersionNumber,
        };
    }
}
