/*
 * Test helper: starts the add-in the way the example host does (RevitHost + LumionApplication
 * through ConfigureServicesOverride), with a recording UI, a registry path and a record folder of
 * its own, and reads what the renderer stand-in recorded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.Revit;
using Autodesk.Revit.UI;
using ElraLor.LiveSync.Revit.Example;
using LiveSyncNET;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ElraLor.LiveSync.Revit.Tests
{
    public class RecordingUi : ConsoleRevitLiveUi
    {
        public RecordingUi(ElraLor.Abstractions.Registry.IRegistryProvider registry, OptionsConfiguration configuration) : base(registry, configuration) { }

        public List<string> Lines { get; } = new();
        public bool StartAnswer { get; set; } = true;
        public GpuValidationUserChoice DriverAnswer { get; set; } = GpuValidationUserChoice.Yes;

        protected override void Print(string message) => Lines.Add(message);
        public override bool ShowLumionStart() => base.ShowLumionStart() && StartAnswer;
        public override GpuValidationUserChoice ShowDriverIssueDialog(IGpuValidationResult validation)
        {
            Print($"{nameof(ShowDriverIssueDialog)}: {validation.GetErrorTitle()} -> {DriverAnswer}");
            return DriverAnswer;
        }
    }

    public sealed class AddinHost : IDisposable
    {
        public static readonly string ModelFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "model");

        public RevitHost Revit { get; } = new();
        public LumionApplication Application { get; }
        public string RecordRoot { get; } = Path.Combine(Path.GetTempPath(), "addin-tests", Guid.NewGuid().ToString("N"));
        public OptionsConfiguration Options { get; } = new() { RegistryPath = @"Software\ElraLorTests\" + Guid.NewGuid().ToString("N") };
        public RecordingUi Ui => (RecordingUi)Application.ServiceProvider.GetRequiredService<IRevitLiveUi>();

        public AddinHost(string? model = "sample.txt", Action<IServiceCollection>? configure = null, params (string Name, string? Value)[] settings)
        {
            Environment.SetEnvironmentVariable("LIVESYNC_RECORD_DIR", RecordRoot);
            foreach (var name in new[] { "RUNNING_VERSION", "RUNNING_HWND", "RUNNING_EXE", "INSTALLED_VERSION", "INSTALLED_EXE", "GPU_ISSUE", "GPU_NAME", "PRODUCER_PORT" })
                Environment.SetEnvironmentVariable("LIVESYNC_" + name, null);
            Environment.SetEnvironmentVariable("LIVESYNC_RUNNING_VERSION", "26");
            foreach (var (name, value) in settings)
                Environment.SetEnvironmentVariable("LIVESYNC_" + name, value);

            Application = new LumionApplication
            {
                ConfigureServicesOverride = services =>
                {
                    services.AddSingleton<IRevitLiveUi, RecordingUi>();
                    services.AddSingleton(Options);
                    services.AddSingleton(new Logging.LogFileConfiguration { Path = "tests", FilePrefix = Guid.NewGuid().ToString("N") });
                    configure?.Invoke(services);
                }
            };
            Revit.AddApplication(Application);
            Assert.Equal(Result.Succeeded, Application.OnStartup(Revit.UIControlledApplication));
            Revit.RunExternalEvents();
            if (model != null)
                Revit.OpenDocument(Path.Combine(ModelFolder, model));
        }

        public T Get<T>() where T : notnull => Application.ServiceProvider.GetRequiredService<T>();

        /// <summary>Runs one example step (a handler name, idle, edit:, view:, …), then external events and idling.</summary>
        public Result? Step(string step)
        {
            Result? result = null;
            if (step.Contains(':') || step == "idle" || step == "close")
                Program.RunStep(Revit, Application, step);
            else
                result = Program.PressButton(Revit, step);
            Revit.RunExternalEvents();
            Revit.RaiseIdling();
            return result;
        }

        /// <summary>The record of the (only) LiveSync document once it holds at least the given number of pushes.</summary>
        public string[] Record(int pushes = 1)
        {
            for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < 20; Thread.Sleep(50))
            {
                var file = Directory.Exists(RecordRoot) ? Directory.GetFiles(RecordRoot, "document.txt", SearchOption.AllDirectories).SingleOrDefault() : null;
                var lines = file is null ? Array.Empty<string>() : ReadShared(file);
                if (lines.Length > 0 && int.Parse(Field(lines[0], "pushes")) >= pushes)
                    return lines;
                Revit.RunExternalEvents();
            }
            throw new TimeoutException("no record with " + pushes + " pushes");
        }

        public static string Field(string line, string key) =>
            System.Text.RegularExpressions.Regex.Match(line, $@"(?:^| ){key}=(""[^""]*""|\S+)").Groups[1].Value.Trim('"');

        private static string[] ReadShared(string file)
        {
            try
            {
                using var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
                return reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
            catch (IOException)
            {
                return Array.Empty<string>();
            }
        }

        public void Dispose()
        {
            Assert.Equal(Result.Succeeded, Application.OnShutdown(Revit.UIControlledApplication));
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(Options.RegistryPath, false);
        }
    }
}
