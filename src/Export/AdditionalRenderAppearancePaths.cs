/*
 * Reads the Revit.ini file beside the current user's add-in data folder and returns the extra
 * render appearance folders listed under its Directories section, or an empty array when the file
 * or the entry is absent.
 */
using ElraLor.Abstractions.Files;
using System;
using System.IO;

namespace ElraLor.LiveSync.Revit.Export;

public class AdditionalRenderAppearancePaths
{
    private readonly Autodesk.Revit.ApplicationServices.ControlledApplication _application;
    private readonly IFileProvider _fileProvider;

    public AdditionalRenderAppearancePaths(
        Autodesk.Revit.ApplicationServices.ControlledApplication application,
        IFileProvider fileProvider)
    {
        _application = application;
        _fileProvider = fileProvider;
    }

    public string[] GetAdditionalPaths()
    {
        // Takes the parent of the add-ins data folder; a null parent becomes an empty string,
        // which makes Path.Combine yield the bare relative name Revit.ini.
        var iniDir = Path.GetDirectoryName(_application.CurrentUsersAddinsDataFolderPath) ?? "";

        var iniFile = Path.Combine(iniDir, "Revit.ini");
        var iniFileRef = _fileProvider.GetFileInfo(iniFile);
        if (!iniFileRef.Exists)
        {
            return Array.Empty<string>();
        }

        using var iniFileStream = iniFileRef.CreateReadStream();
        var iniData = new IniFileParser().ReadIniFile(iniFileStream);

        const string sectionName = "Directories";
        const string propertyName = "AdditionalRenderAppearancePaths";
        if (iniData.TryGetValue(sectionName, out var section)
            && section.TryGetValue(propertyName, out var values))
        {
            // Entries are separated by '|', so "a|b" gives two paths; empty segments are kept, so
            // "a||b" gives three with an empty middle one.
            return values.Split('|');
        }

        return Array.Empty<string>();
    }
}
