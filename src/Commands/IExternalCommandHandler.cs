/*
 * Contract for the plugin's commands: a single parameterless Execute that returns a Revit Result.
 */
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit.Commands
{
    public interface IExternalCommandHandler
    {
        Result Execute();
    }
}
