/*
 * Does nothing and always reports success when the command runs.
 */
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit.Commands;

public class CommandEmpty : IExternalCommandHandler
{
    public Result Execute()
    {
        return Result.Succeeded;
    }
}
