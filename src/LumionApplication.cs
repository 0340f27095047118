/*
 * Revit add-in entry point that builds the dependency injection container on startup, finishes
 * initialization once Revit hands over the UIApplication, and shuts services down on exit.
 * OnStartup queues an external event whose callback captures the UIApplication and runs
 * OnLateStartup. It then registers the Revit objects and plugin services and builds the provider
 * that CommandBase reads through ServiceProvider. Services that need the UIApplication can only be
 * resolved after that callback has run. Because RELEASE is defined here, ConfigureServices applies
 * the release logging setup.
 */
#define RELEASE

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Autodesk.Revit.UI;
using ElraLor.Abstractions.Files;
using ElraLor.Abstractions.Processes;
using ElraLor.Abstractions.Registry;
using ElraLor.LiveSync.Revit.Commands;
using ElraLor.LiveSync.Revit.Data;
using ElraLor.LiveSync.Revit.Dialogs;
using ElraLor.LiveSync.Revit.Export;
using ElraLor.LiveSync.Revit.Export.Materials;
using ElraLor.LiveSync.Revit.Logging;
using ElraLor.LiveSync.Revit.LiveSync;
using ElraLor.LiveSync.Revit.Threading;
using LiveSyncNET;
using LiveSyncEngine;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Console;
using UIApplication = Autodesk.Revit.UI.UIApplication;

namespace ElraLor.LiveSync.Revit
{
    public class LumionApplication : IExternalApplication
    {
        private ServiceProvider serviceProvider;
        private ILogger logger;

        /// <summary>
        /// Adapter that lets OnStartup run a lambda through Revit's external event mechanism, which
        /// passes the UIApplication to Execute.
        /// </summary>
        private class LateStartEvent : IExternalEventHandler
        {
            private Action<UIApplication> callback = null;

            public LateStartEvent(Action<UIApplication> method)
            {
                callback = method;
            }
            public void Execute(UIApplication app)
            {
                callback(app);
            }

            public string GetName()
            {
                return "Start Lumion Plugin";
            }
        }


        /// <summary>
        /// Null until OnStartup builds the container; OnShutdown disposes the provider behind it.
        /// </summary>
        public IServiceProvider ServiceProvider => serviceProvider;

        /// <summary>
        /// intended for UI testing to provide mock services instead of Revit ones.
        /// </summary>
        internal Action<IServiceCollection> ConfigureServicesOverride { get; set; }

        public Result OnStartup(UIControlledApplication application)
        {
            //use the UIApplication during dependency injection
            //for some reason, the UIApplication is only accessible from an ExternalEvent in Revit 2021 on startup
            try
            {
                // Both locals are captured by the callback as variables, so the callback sees the
                // values assigned after ExternalEvent.Create.
                UIApplication uiApplication = null;
                System.Runtime.InteropServices.GCHandle handle = default;

                var externalEvent = ExternalEvent.Create(new LateStartEvent(app => {
                        // Raise is called only once, so once this callback runs the event no
                        // longer needs to be pinned.
                        handle.Free();  
                        //Get UIApplication
                        uiApplication = app;
                        OnLateStartup();
                    }
                ));
                handle = System.Runtime.InteropServices.GCHandle.Alloc(externalEvent);//need to keep reference or the callbacks will be gone by the time we receive them

                // Raise only queues the request and Revit calls the handler later, so the provider
                // built below already exists when OnLateStartup reads ServiceProvider.
                externalEvent.Raise();

                var serviceCollection = new ServiceCollection();

                serviceCollection.AddSingleton(application);
                serviceCollection.AddSingleton(application.ControlledApplication);
                // This factory defers the lookup. Resolving UIApplication before the late-start
                // callback has run throws InvalidOperationException, and so does resolving
                // anything that depends on it, such as the Revit Application registered on the
                // next line.
                serviceCollection.AddSingleton(provider => uiApplication ?? throw new InvalidOperationException("can't access UIApplication yet"));
                serviceCollection.AddSingleton(provider => provider.GetRequiredService<UIApplication>().Application);

                ConfigureServices(serviceCollection);

                // Runs after the defaults, so an override that registers the same service type
                // replaces the default when a single service is resolved, since the last
                // registration wins.
                ConfigureServicesOverride?.Invoke(serviceCollection);

                serviceProvider = serviceCollection.BuildServiceProvider();
            }
            catch (Exception e)
            {
                // No logger exists yet, so configuration failures can only go to the console.
                Console.WriteLine($"Exception configuring services: {e}");
                return Result.Failed;
            }

            try
            {
                // Fetched in its own try so that a failure here still reaches the console, while
                // failures in the next block can be logged.
                logger = serviceProvider.GetRequiredService<ILogger<LumionApplication>>();
                logger.LogInformation(nameof(OnStartup));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return Result.Failed;
            }

            try
            {
                serviceProvider.GetRequiredService<ExceptionLogger>().StartLoggingExceptions();
                // Uses GetService rather than GetRequiredService because EventLogger is optional;
                // when it is not registered, the call is skipped.
                serviceProvider.GetService<EventLogger>()?.StartLogging();
                serviceProvider.GetRequiredService<LiveSyncLoggingSource>().StartLogging();
                // These results are discarded; the calls only force the singletons to be built
                // now, so constructor failures surface during startup and are logged below.
                serviceProvider.GetRequiredService<IApiDispatcher>();

                serviceProvider.GetRequiredService<IRevitLiveUi>();

                return Result.Succeeded;
            }
            catch (Exception e)
            {
                logger.LogCritical(e, "OnStartup failed");
                return Result.Failed;
            }
        }

        public void OnLateStartup()
        {
            try
            {
                // Relies on OnStartup having built the provider and the logger before this event
                // fires.
                logger.LogInformation(nameof(OnLateStartup));

                var application = ServiceProvider.GetRequiredService<UIControlledApplication>();
                var versionInfo = ServiceProvider.GetRequiredService<LumionVersionInformation>();

                // Version.Parse throws on a malformed assembly version string; the catch below
                // logs it as critical, and LiveSyncManager.OnStartup is then not called.
                ServiceProvider.GetRequiredService<IActApp>().RegisterApp(ActAppType.Lumion, ActAppVariant.Revit, ActAppRole.Plugin, Version.Parse(versionInfo.AssemblyVersion));
                ServiceProvider.GetRequiredService<LiveSyncManager>().OnStartup(application);
            }
            catch (Exception e)
            {
                // Failures are only logged; nothing is reported back to Revit from here.
                logger.LogCritical(e, "OnLateStartup failed");
            }
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            try
            {
                logger.LogInformation(nameof(OnShutdown));

                // The UI shuts down before the sync manager, and both run before disposal, because
                // disposing the provider disposes the IDisposable singletons it created, such as
                // LumionViewManager and its process object.
                ServiceProvider.GetRequiredService<IRevitLiveUi>().OnShutdown(application);
                ServiceProvider.GetRequiredService<LiveSyncManager>().OnShutdown(application);

                serviceProvider.Dispose();
                return Result.Succeeded;
            }
            catch (Exception e)
            {
                logger.LogCritical(e, "OnShutdown failed");
                return Result.Failed;
            }
        }


        private void ConfigureServices(IServiceCollection collection)
        {
            // Compiled in because RELEASE is defined at the top of this file; without that symbol,
            // this call would be removed.
            ConfigureLoggingRelease(collection);
            collection.AddSingleton<ExceptionLogger>();
            collection.AddTransient<LiveSyncLoggingSource>();

            // The native wrappers for files, processes, registry and app messaging are transient,
            // so each consumer gets its own instance.
            collection.AddTransient<IFileProvider, NativeFileProvider>();
            collection.AddTransient<IProcessProvider, NativeProcessProvider>();
            collection.AddTransient<IRegistryProvider, NativeRegistryProvider>();
            collection.AddTransient<IActApp, NativeActApp>();

            // OptionsConfiguration takes its registry path from OptionsGlobal.
            collection.AddSingleton(new OptionsConfiguration { RegistryPath = OptionsGlobal.RegKeyName });
            collection.AddSingleton(new UiConfiguration { RibbonTabName = "Lumion", CreateLiveSyncUi = true, CreateAxogramUi = true });
            collection.AddSingleton(new LogFileConfiguration { Path = "LiveSync", FilePrefix = "Revit" });
            collection.AddSingleton<IRevitLiveUi, RibbonRevitLiveUi>();
            // Forwards IDriverIssueDisplayHandler to the same RibbonRevitLiveUi singleton instead
            // of creating a second instance.
            collection.AddSingleton(services => (IDriverIssueDisplayHandler)services.GetRequiredService<IRevitLiveUi>());
            collection.AddSingleton<IDriverUtility, DriverUtility>();
            collection.AddSingleton<ILiveSyncLogger, NativeLiveSyncLogger>();
            collection.AddSingleton<ILiveSyncConnectionFactory, LiveSyncConnectionFactory>();
            collection.AddSingleton<IDataStorageProvider, DataStorageProvider>();


            collection.AddSingleton<IApiDispatcher, ApiDispatcher>();
            collection.AddSingleton<LiveSyncManager>();
            // A singleton, so the launched Lumion View process stays held across commands until
            // the provider is disposed.
            collection.AddSingleton<LumionViewManager>();
            collection.AddSingleton<AxogramManager>();

            collection.AddSingleton<ColladaExport>();
            collection.AddTransient<AdditionalRenderAppearancePaths>();

            collection.AddTransient<RevitWindowUtility>();
            collection.AddSingleton<LumionVersionInformation>();
            // These factories run on first request: the Revit version and main window are built
            // from the objects registered in OnStartup, and the endpoints from both version
            // records.
            collection.AddSingleton(services => RevitVersionInformation.Create(services.GetRequiredService<Autodesk.Revit.ApplicationServices.ControlledApplication>()));
            collection.AddSingleton(services => RevitMainWindow.Create(services.GetRequiredService<UIControlledApplication>()));
            collection.AddSingleton(services => EndPoints.CreateLiveSyncEndpoints(services.GetRequiredService<RevitVersionInformation>(), services.GetRequiredService<LumionVersionInformation>()));

            // Commands and dialogs are transient, so CommandBase gets a fresh handler, with fresh
            // dependencies such as its dialog, every time a command runs.
            collection.AddTransient<CommandAbout>();
            collection.AddTransient<CommandAboutAxogram>();
            collection.AddTransient<CommandAboutLumionView>();
            collection.AddTransient<CommandLumionViewAdaption>();
            collection.AddTransient<CommandCameraSync>();
            collection.AddTransient<CommandEmpty>();
            collection.AddTransient<CommandExport>();
            collection.AddTransient<CommandSettings>();
            collection.AddTransient<CommandStart>();
            collection.AddTransient<CommandStartAxogram>();
            collection.AddTransient<CommandStartLumionView>();
            collection.AddTransient<CommandStop>();

            collection.AddTransient<DialogAbout>();
            collection.AddTransient<DialogAboutAxogram>();
            collection.AddTransient<DialogAboutLumionView>();
            collection.AddTransient<DialogExporter>();
            collection.AddTransient<DialogExporterEx>();
            collection.AddTransient<DialogOptionsLive>();
            collection.AddTransient<DialogOptionsLiveEx>();
        }

        /// <summary>
        /// Calls to this method are compiled only when DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        private void ConfigureServicesDebug(IServiceCollection collection)
        {
            collection.AddTransient<CommandGenerateAssetPropertyNameConstants>();
            collection.AddTransient<AssetPropertyNameConstantsGenerator>();
        }

        [Conditional("DEBUG")]
        private void ConfigureLoggingDebug(IServiceCollection collection)
        {
            // Opens a console window and enables colours before the console logger is added, so
            // its output has somewhere to appear.
            ConsoleWindow.OpenConsole();
            ConsoleWindow.EnableColors();

            collection.AddLogging(builder => builder
                .AddSimpleConsole(options =>
                {
                    options.IncludeScopes = true;
                    // Timestamps print like 14:03:07.1234, followed by a space before the message.
                    options.TimestampFormat = "HH:mm:ss.ffff ";
                })
                .SetMinimumLevel(LogLevel.Debug)
                .AddFilter(typeof(EventLogger).FullName, LogLevel.Trace)
                .AddFilter<FileLoggerProvider>("LSE", LogLevel.Trace));

            // The file logger is added as a second provider alongside the console one.
            collection.AddSingleton<ILoggerProvider, FileLoggerProvider>();
            // EventLogger is registered only here, which is why OnStartup treats it as optional.
            collection.AddTransient<EventLogger>();
        }

        [Conditional("RELEASE")]
        private void ConfigureLoggingRelease(IServiceCollection collection)
        {
            // Release output keeps Information and above and is written through the file logger
            // provider registered on the next line.
            collection.AddLogging(builder => builder.SetMinimumLevel(LogLevel.Information));

            collection.AddSingleton<ILoggerProvider, FileLoggerProvider>();
        }
    }
}
