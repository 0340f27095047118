/*
 * Keeps Revit's main window handle, read once from the UI application at startup.
 */
using System;
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit
{
    public class RevitMainWindow
    {
        public IntPtr MainWindowHandle { get; private init; }

        public static RevitMainWindow Create(UIControlledApplication application) => new() { MainWindowHandle = application.MainWindowHandle };
    }
}
