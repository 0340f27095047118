/*
 * A host that does Revit's part for the add-in and no more: it starts LumionApplication with the
 * console UI, opens the model file as the active document and runs the steps given on the command
 * line, then shuts the add-in down. See the README for the steps.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ElraLor.LiveSync.Revit.Commands;
using Microsoft.Extensions.DependencyInjection;

namespace ElraLor.LiveSync.Revit.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Without a model file, prints usage and exits with code 2.
            if (args.Length == 0)
            {
                Console.WriteLine("usage: ElraLor.LiveSync.Revit.Example.exe <model file> [step ...]");
                return 2;
            }

            var host = new RevitHost();
            // Registers ConsoleRevitLiveUi as the singleton IRevitLiveUi in the add-in's service
            // collection.
            var application = new LumionApplication
            {
                ConfigureServicesOverride = services => services.AddSingleton<IRevitLiveUi, ConsoleRevitLiveUi>()
            };
            host.AddApplication(application);

            // Pending external events run once after startup and before the model file is opened.
            Console.WriteLine($"OnStartup: {application.OnStartup(host.UIControlledApplication)}");
            host.RunExternalEvents();
            host.OpenDocument(args[0]);

            // Steps start at args[1]; after each one, external events run and Idling is raised, so
            // work queued by that step is processed before the next step.
            for (int i = 1; i < args.Length; i++)
            {
                Console.WriteLine($"> {args[i]}");
                RunStep(host, application, args[i]);
                host.RunExternalEvents();
                host.RaiseIdling();
            }

            // Returns 0 whatever the individual steps returned.
            Console.WriteLine($"OnShutdown: {application.OnShutdown(host.UIControlledApplication)}");
            return 0;
        }

        public static void RunStep(RevitHost host, LumionApplication application, string step)
        {
            // Splits at the first colon only when it is past index 0: "wait:2.5" gives ("wait",
            // "2.5"), "a:b:c" gives ("a", "b:c"), and ":x" or "idle" give the whole step with an
            // empty argument.
            var (verb, argument) = step.IndexOf(':') is var colon and > 0 ? (step.Substring(0, colon), step.Substring(colon + 1)) : (step, "");
            switch (verb)
            {
                case "idle":
                    break;
                case "edit":
                    host.Edit(argument);
                    break;
                case "reload":
                    host.ReloadLatest(argument);
                    break;
                case "view":
                    host.ActivateView(argument);
                    break;
                case "save-as":
                    host.SaveAs(argument);
                    break;
                case "close":
                    host.CloseDocument();
                    break;
                case "wait":
                    // The argument is parsed with the invariant culture on every pass, so a bare
                    // "wait" throws FormatException; "wait:1" pumps events and Idling about 20
                    // times, 50 ms apart.
                    for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < double.Parse(argument, System.Globalization.CultureInfo.InvariantCulture);)
                    {
                        host.RunExternalEvents();
                        host.RaiseIdling();
                        Thread.Sleep(50);
                    }
                    break;
                // An unknown verb passes the whole step, not just the verb, as the handler name; a
                // line is printed only when a command actually ran.
                default:
                    if (PressButton(host, step) is { } result)
                        Console.WriteLine($"{step}: {result}");
                    break;
            }
        }

        /// <summary>
        /// Creates the command class the ribbon names for the handler and runs it as Revit does.
        /// </summary>
        public static Result? PressButton(RevitHost host, string handlerName)
        {
            // Looks up "<namespace>.<handlerName>" in the assembly and namespace of
            // IExternalCommandHandler; the type must also implement that interface.
            var handler = typeof(IExternalCommandHandler).Assembly.GetType($"{typeof(IExternalCommandHandler).Namespace}.{handlerName}");
            if (handler is null || !typeof(IExternalCommandHandler).IsAssignableFrom(handler))
            {
                Console.WriteLine($"error: no command handler named {handlerName}");
                return null;
            }

            // Wraps the handler in CommandBase<handler>, which needs a parameterless constructor;
            // the returned message is discarded and the element set is empty.
            var command = (IExternalCommand)Activator.CreateInstance(typeof(CommandBase<>).MakeGenericType(handler));
            string message = "";
            return command.Execute(host.CreateCommandData(), ref message, new ElementSet());
        }
    }
}
