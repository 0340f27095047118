/*
 * Passes the active document, or null when none is open, to the Collada exporter along with a flag
 * that is true while either Shift key is held, and returns the exporter's result.
 */
using System.Windows.Input;
using ElraLor.LiveSync.Revit.Export;
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit.Commands;

public class CommandExport : IExternalCommandHandler
{
    private readonly UIApplication _uiApplication;
    private readonly ColladaExport _colladaExport;

    public CommandExport(UIApplication app, ColladaExport colladaExport)
    {
        _uiApplication = app;
        _colladaExport = colladaExport;
    }

    public Result Execute()
    {
        var doc = _uiApplication.ActiveUIDocument;
        bool isShiftDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        return _colladaExport.ExportAsCollada(doc?.Document, isShiftDown);
    }
}
