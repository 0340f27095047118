/*
 * Revit entry point for every plugin command: it finds the loaded LumionApplication, resolves the
 * handler type T from that application's service container and runs it. Any exception thrown while
 * resolving or running the handler is logged under T's category and becomes a Failed result.
 */
using System;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using UIApplication = Autodesk.Revit.UI.UIApplication;

namespace ElraLor.LiveSync.Revit.Commands
{
    [Transaction(TransactionMode.ReadOnly)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UsingCommandData)]
    public class CommandBase<T> : IExternalCommand where T : IExternalCommandHandler
    {
        public virtual Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Single throws unless exactly one LumionApplication is loaded, and this line sits
            // outside the try, so that exception reaches Revit instead of the log.
            var app = commandData.Application.LoadedApplications.OfType<LumionApplication>().Single();
            try
            {
                var handler = app.ServiceProvider.GetRequiredService<T>();
                return handler.Execute();
            }
            catch (Exception e)
            {
                var logger = app.ServiceProvider.GetRequiredService<ILogger<T>>();
                logger.LogError(e, "Command execution failed");

                return Result.Failed;
            }
        }
    }
}
