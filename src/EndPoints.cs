/*
 * Builds sets of four web addresses that differ in path between two factory methods and share one
 * query string built from the two version objects. Each factory calls GenerateGaTracker once and
 * appends that same suffix to every address, so all addresses in a set carry identical tracking
 * parameters.
 */
using System;

namespace ElraLor.LiveSync.Revit
{
    public class EndPoints
    {
        public required string UrlLumionWww { get; init; }
        public required string UrlPluginSupport { get; init; }
        public required string UrlPluginDownload { get; init; }
        public required string UrlAxogramDownload { get; init; }

        public static EndPoints CreateAxogramEndpoints(RevitVersionInformation revitVersion, LumionVersionInformation lumionVersion)
        {
            var ga = GenerateGaTracker(revitVersion, lumionVersion);
            return new EndPoints {
                UrlLumionWww = "https://www.vendor.example/axogram" + ga,
                UrlPluginSupport = "https://www.vendor.example/axogram/support" + ga,
                UrlPluginDownload = "https://www.vendor.example/axogram/revit" + ga,
                UrlAxogramDownload = "https://www.vendor.example/axogram/revit" + ga
            };
        }

        /// <summary>
        /// UrlAxogramDownload gets the same address here as in CreateAxogramEndpoints.
        /// </summary>
        public static EndPoints CreateLiveSyncEndpoints(RevitVersionInformation revitVersion, LumionVersionInformation lumionVersion)
        {
            var ga = GenerateGaTracker(revitVersion, lumionVersion);
            return new EndPoints {
                UrlLumionWww = "https://www.vendor.example" + ga,
                UrlPluginSupport = "https://www.vendor.example/support.html" + ga,
                UrlPluginDownload = "https://www.vendor.example/revit-exporters.html" + ga,
                UrlAxogramDownload = "https://www.vendor.example/axogram/revit" + ga
            };
        }

        /// <summary>
        /// Each value passes through Uri.EscapeDataString, so spaces and reserved characters are
        /// percent-encoded, e.g. the fixed campaign value becomes Revit%20LiveSync. The result
        /// starts with '?', so the base addresses must carry no query string of their own.
        /// </summary>
        private static string GenerateGaTracker(RevitVersionInformation revitVersion, LumionVersionInformation lumionVersion)
        {
            return "?utm_source=" + Uri.EscapeDataString(revitVersion.RevitVersion) +
                "&utm_medium=" + Uri.EscapeDataString(lumionVersion.AssemblyShortVersion) +
                "&utm_campaign=" + Uri.EscapeDataString("Revit LiveSync");
        }
    }
}
