/*
 * Runs the injected constants generator's Update and returns Succeeded once it finishes; an
 * exception thrown by Update propagates instead of becoming a failed result.
 */
using ElraLor.LiveSync.Revit.Export.Materials;
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit.Commands;

public class CommandGenerateAssetPropertyNameConstants : IExternalCommandHandler
{
    private readonly AssetPropertyNameConstantsGenerator _assetPropertyNameConstantsGenerator;

    public CommandGenerateAssetPropertyNameConstants(
        AssetPropertyNameConstantsGenerator generator)
    {
        this._assetPropertyNameConstantsGenerator = generator;
    }

    public Result Execute()
    {
        _assetPropertyNameConstantsGenerator.Update();

        return Result.Succeeded;
    }
}
