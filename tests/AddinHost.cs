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
using Microsoft.Win32;
using Xunit;

namespace ElraLor.LiveSync.Revit.Tests
{
    /// <summary>
    /// Every line the base UI prints lands in Lines instead, so tests can assert on the order of
    /// messages; the driver dialog is answered from DriverAnswer without waiting on anyone.
    /// </summary>
    public class RecordingUi : ConsoleRevitLiveUi
    {
        public RecordingUi(ElraLor.Abstractions.Registry.IRegistryProvider registry, OptionsConfiguration configuration) : base(registry, configuration) { }

        public List<string> Lines { get; } = new();
        /// <summary>
        /// Defaults to Yes, so a start goes ahead despite a driver issue unless a test sets No.
        /// </summary>
        public GpuValidationUserChoice DriverAnswer { get; set; } = GpuValidationUserChoice.Yes;

        protected override void Print(string message) => Lines.Add(message);
        public override GpuValidationUserChoice ShowDriverIssueDialog(IGpuValidationResult validation)
        {
            // Logs the question and its answer as "ShowDriverIssueDialog: <title> -> <answer>",
            // the exact text tests look for with Contains.
            Print($"{nameof(ShowDriverIssueDialog)}: {validation.GetErrorTitle()} -> {DriverAnswer}");
            return DriverAnswer;
        }
    }

    // What a test makes and undoes on Dispose: a temp folder of its own, and the user's registry values (shared with
    // real ones) it sets, put back as they were; keys it made go again.
    public class Scratch : IDisposable
    {
        /// <summary>
        /// One entry per Set call, in call order: the value before the write (null when absent)
        /// and, when the key did not exist, the topmost key the write had to create.
        /// </summary>
        private readonly List<(string Key, string Name, object? Value, string? Made)> saved = new();
        /// <summary>
        /// The random GUID name gives every instance a folder of its own; it is created as soon as
        /// the object is constructed.
        /// </summary>
        public string Folder { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "addin-tests-" + Guid.NewGuid().ToString("N"))).FullName;

        public string File(string name) => Path.Combine(Folder, name);

        // A program that writes its arguments to <name>.args when it runs.
        public string Script(string name)
        {
            // echo ends the args file with a newline, which Ran waits for before it treats the
            // file as complete.
            System.IO.File.WriteAllText(File(name), $"#!/bin/sh\necho \"$@\" > '{File(name + ".args")}'\n");
            // The script must be executable before it is handed out, so chmod is waited for.
            Process.Start("chmod", "+x " + File(name)).WaitForExit();
            return File(name);
        }

        // The arguments the script was run with, or null when it has not run within the wait.
        public string? Ran(string name, int waitMs = 5000)
        {
            // Polls every 50 ms; a file without its trailing newline may still be mid-write and is
            // not taken, and Trim strips that newline from the result.
            for (var clock = Stopwatch.StartNew(); clock.ElapsedMilliseconds < waitMs; Thread.Sleep(50))
                if (System.IO.File.Exists(File(name + ".args")) && System.IO.File.ReadAllText(File(name + ".args")) is var args && args.EndsWith("\n"))
                    return args.Trim();
            return null;
        }

        /// <summary>
        /// For key A\B\C where only A exists, made starts as A\B\C, shrinks to A\B because A\B is
        /// missing, then stops because A exists; Dispose deletes A\B whole.
        /// </summary>
        public void Set(string key, string name, object? value)
        {
            using var k = Registry.CurrentUser.OpenSubKey(key);
            var made = k == null ? key : null;
            while (made != null && made.LastIndexOf('\\') is var cut && !Exists(made.Substring(0, cut)))
                made = made.Substring(0, cut);
            // With an existing key the old value is kept, or null when the name was absent, so
            // that writing it back restores or removes the value.
            saved.Add((key, name, k?.GetValue(name), made));
            Write(key, name, value);
        }

        private static bool Exists(string key)
        {
            using var k = Registry.CurrentUser.OpenSubKey(key);
            return k != null;
        }

        private static void Write(string key, string name, object? value)
        {
            using var k = Registry.CurrentUser.CreateSubKey(key);
            // A null value removes the name; passing false keeps DeleteValue from throwing when
            // the name is not there.
            if (value == null) k.DeleteValue(name, false); else k.SetValue(name, value);
        }

        public void Dispose()
        {
            // Reverse order: when one value was set twice, the earliest saved original is written
            // last and wins.
            foreach (var s in Enumerable.Reverse(saved))
                if (s.Made == null) Write(s.Key, s.Name, s.Value); else Registry.CurrentUser.DeleteSubKeyTree(s.Made, false);
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// Hosts one add-in instance per test, with its own record folder, registry path and log
    /// prefix, and removes all of them in Dispose.
    /// </summary>
    public sealed class AddinHost : IDisposable
    {
        public static readonly string ModelFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "model");

        private readonly string logPrefix = Guid.NewGuid().ToString("N");
        public RevitHost Revit { get; } = new();
        public LumionApplication Application { get; }
        public string RecordRoot { get; } = Path.Combine(Path.GetTempPath(), "addin-tests-" + Guid.NewGuid().ToString("N"));
        public OptionsConfiguration Options { get; } = new() { RegistryPath = @"Software\ElraLorTests-" + Guid.NewGuid().ToString("N") };
        /// <summary>
        /// The cast holds because the override registers RecordingUi as IRevitLiveUi, unless a
        /// test's configure replaces it.
        /// </summary>
        public RecordingUi Ui => (RecordingUi)Application.ServiceProvider.GetRequiredService<IRevitLiveUi>();

        /// <summary>
        /// A null model opens no document; each setting becomes a LIVESYNC_ variable, and a null
        /// value removes it.
        /// </summary>
        public AddinHost(string? model = "sample.txt", Action<IServiceCollection>? configure = null, params (string Name, string? Value)[] settings)
        {
            Environment.SetEnvironmentVariable("LIVESYNC_RECORD_DIR", RecordRoot);
            // Environment variables are process-wide, so every listed one is cleared first; a
            // previous host's settings cannot carry over, and each host starts from
            // RUNNING_VERSION 26.
            foreach (var name in new[] { "RUNNING_VERSION", "RUNNING_HWND", "RUNNING_EXE", "INSTALLED_VERSION", "INSTALLED_EXE", "GPU_ISSUE", "GPU_NAME", "PRODUCER_PORT" })
                Environment.SetEnvironmentVariable("LIVESYNC_" + name, null);
            Environment.SetEnvironmentVariable("LIVESYNC_RUNNING_VERSION", "26");
            foreach (var (name, value) in settings)
                Environment.SetEnvironmentVariable("LIVESYNC_" + name, value);

            Application = new LumionApplication
            {
                ConfigureServicesOverride = services =>
                {
                    // configure runs after these registrations, and GetRequiredService returns the
                    // last registration of a type, so a test's services replace the defaults.
                    services.AddSingleton<IRevitLiveUi, RecordingUi>();
                    services.AddSingleton(Options);
                    // The per-host prefix lets Dispose delete this host's log files and no others.
                    services.AddSingleton(new Logging.LogFileConfiguration { Path = "tests", FilePrefix = logPrefix });
                    configure?.Invoke(services);
                }
            };
            Revit.AddApplication(Application);
            // Work queued during startup only runs once external events are run.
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
            // Anything with a colon (edit:, view:, reload:) goes to RunStep together with "idle"
            // and "close", and returns null; any other text is pressed as a button and returns its
            // Result.
            if (step.Contains(':') || step == "idle" || step == "close")
                Program.RunStep(Revit, Application, step);
            else
                result = Program.PressButton(Revit, step);
            // External events and then idling run after every step, so work the step queued has
            // happened before the caller asserts.
            Revit.RunExternalEvents();
            Revit.RaiseIdling();
            return result;
        }

        /// <summary>The record of the (only) LiveSync document once it holds at least the given number of pushes.</summary>
        public string[] Record(int pushes = 1)
        {
            // Polls for up to 20 s; SingleOrDefault throws if more than one document.txt exists,
            // and external events run between polls so pushes can go on. Record(2) waits until the
            // first line says pushes=2 or more.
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

        /// <summary>
        /// Matches key= at the start of the line or after a space, taking either a quoted run or a
        /// run of non-spaces. In `mesh name="Concrete" bounds_min=1,2`, the key "name" gives
        /// Concrete; a missing key gives "".
        /// </summary>
        public static string Field(string line, string key) =>
            System.Text.RegularExpressions.Regex.Match(line, $@"(?:^| ){key}=(""[^""]*""|\S+)").Groups[1].Value.Trim('"');

        private static string[] ReadShared(string file)
        {
            try
            {
                // Sharing ReadWrite and Delete lets the read go ahead while the writer holds the
                // file open; an IOException yields no lines, which Record treats as not ready yet.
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
            // Shutdown must succeed before this host's registry tree, record folder and log files
            // are removed.
            Assert.Equal(Result.Succeeded, Application.OnShutdown(Revit.UIControlledApplication));
            Registry.CurrentUser.DeleteSubKeyTree(Options.RegistryPath, false);
            if (Directory.Exists(RecordRoot))
                Directory.Delete(RecordRoot, true);
            var logs = Path.Combine(Path.GetTempPath(), "Act-3D", "tests");
            foreach (var log in Directory.GetFiles(logs, logPrefix + "_*"))
                File.Delete(log);
            // The tests folder is checked before its parent, so both go when they end up empty.
            foreach (var folder in new[] { logs, Path.GetDirectoryName(logs) })
                if (!Directory.EnumerateFileSystemEntries(folder).Any())
                    Directory.Delete(folder);
        }
    }
}
