/*
 * Drives the add-in's WinForms dialogs from tests: a timer finds the modal form while show()
 * blocks, edits its controls by name and clicks OK or Cancel. The settings and exporter tests seed
 * registry values and check that the dialog loads them. A sorted dump of the key taken before and
 * after shows that Cancel writes nothing, and after OK the options are reloaded from the registry.
 * The About test runs its command through host.Step and checks the labels before accepting.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using ElraLor.Abstractions.Registry;
using ElraLor.LiveSync.Revit.Commands;
using ElraLor.LiveSync.Revit.Dialogs;
using ElraLor.LiveSync.Revit.LiveSync;
using Xunit;
using RegistryKey = Microsoft.Win32.RegistryKey;

namespace ElraLor.LiveSync.Revit.Tests
{
    public class DialogTests
    {
        // Runs show() while a timer waits for the modal dialog it opens, hands it to the user's hands, and returns what show() returns.
        private static T WithDialog<T>(Func<T> show, Action<Form> user)
        {
            Exception? failure = null;
            // A WinForms timer ticks through the thread's message loop, which the modal dialog
            // inside show() keeps pumping, so the handler runs while show() is blocked.
            using var timer = new Timer { Interval = 50 };
            timer.Tick += (_, _) =>
            {
                // Takes the last open modal form. Until the dialog appears, the tick just returns
                // and polling continues every 50 ms.
                if (Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal) is not { } form)
                    return;
                // Stopping before user runs keeps a later tick from handling the same form again
                // while it closes.
                timer.Stop();
                // A failing assertion closes the form so show() returns instead of waiting
                // forever, and the failure is rethrown afterwards.
                try { user(form); }
                catch (Exception e) { failure = e; form.Close(); }
            };
            timer.Start();
            var result = show();
            if (failure != null)
                throw new Xunit.Sdk.XunitException("in the dialog: " + failure);
            return result;
        }

        /// <summary>
        /// Searches nested controls too. Single throws if the name is absent or repeated, and the
        /// cast throws for a control of another type.
        /// </summary>
        private static C Find<C>(Form form, string name) where C : Control => (C)form.Controls.Find(name, true).Single();
        private static void Click(Form form, string button) => Find<Button>(form, button).PerformClick();

        /// <summary>
        /// CreateSubKey opens the key and creates it when absent, so seeding works on a clean
        /// registry. Callers dispose the key.
        /// </summary>
        private static RegistryKey Key(AddinHost host) => Microsoft.Win32.Registry.CurrentUser.CreateSubKey(host.Options.RegistryPath);
        private static string Values(AddinHost host)
        {
            using var key = Key(host);
            // Names are sorted so two snapshots are equal exactly when the names and values match.
            // The three values seeded in the first test alone would give "CameraSyncOnStart=0
            // ExportEdgesLive=1 InsertionPointLive=1".
            return string.Join(" ", key.GetValueNames().OrderBy(n => n).Select(n => $"{n}={key.GetValue(n)}"));
        }

        /// <summary>
        /// advanced picks DialogOptionsLiveEx, the only live dialog checked for an ExportEdges box,
        /// and ok picks the button clicked.
        /// </summary>
        [Theory]
        [InlineData(false, true)]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void SettingsShowTheRegistryAndOkSavesAndStopsTheSessionWhileCancelKeepsBoth(bool advanced, bool ok)
        {
            using var host = new AddinHost();
            using (var key = Key(host))
            {
                // The live values carry a Live suffix that the control names lack:
                // InsertionPointLive is shown in the control InsertionPoint.
                key.SetValue("InsertionPointLive", 1);
                key.SetValue("CameraSyncOnStart", 0);
                key.SetValue("ExportEdgesLive", 1);
            }
            // A running session lets the test show that OK stops it while Cancel leaves it
            // playing.
            host.Step(nameof(CommandStart));
            Assert.Equal(LiveSyncState.Play, host.Ui.State.State);
            var before = Values(host);

            // CommandSettings.Execute reads Shift through WPF, so its two branches are taken here as it takes them.
            var (registry, manager) = (host.Get<IRegistryProvider>(), host.Get<LiveSyncManager>());
            WithDialog(() =>
            {
                if (advanced) new DialogOptionsLiveEx(registry, manager, host.Options).InitializeAndShow();
                else new DialogOptionsLive(registry, manager, host.Options).InitializeAndShow();
                return 0;
            }, form =>
            {
                // The seeded values must appear: index 1 from InsertionPointLive=1, and unchecked
                // from CameraSyncOnStart=0.
                Assert.Equal(1, Find<ComboBox>(form, "InsertionPoint").SelectedIndex);
                Assert.False(Find<CheckBox>(form, "CameraSyncOnStart").Checked);
                Find<ComboBox>(form, "InsertionPoint").SelectedIndex = 0;
                Find<CheckBox>(form, "CameraSyncOnStart").Checked = true;
                if (advanced)
                {
                    Assert.True(Find<CheckBox>(form, "ExportEdges").Checked);
                    Find<CheckBox>(form, "ExportEdges").Checked = false;
                }
                // button2 is clicked as the cancel button.
                Click(form, ok ? "buttonOK" : "button2");
            });

            if (!ok)
            {
                Assert.Equal(before, Values(host));
                Assert.Equal(LiveSyncState.Play, host.Ui.State.State);
                return;
            }
            var saved = new OptionsLive();
            saved.LoadFromRegistry(registry, host.Options);
            // The reloaded values show that OK wrote the edits. ExportEdges stays true in the
            // plain dialog, which does not change it, and becomes false in the advanced one, hence
            // !advanced.
            Assert.Equal((0, true, !advanced), (saved.InsertionPoint, saved.CameraSyncOnStart, saved.ExportEdges));
            // Saving ends the session: the state is Stop and the first record line reports the
            // live document deleted.
            Assert.Equal(LiveSyncState.Stop, host.Ui.State.State);
            Assert.Equal("deleted", AddinHost.Field(host.Record()[0], "status"));
        }

        /// <summary>
        /// Seeds exporter values, which have no Live suffix. StrictMode is checked only in
        /// DialogExporterEx.
        /// </summary>
        [Theory]
        [InlineData(false, true)]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void ExporterDialogsShowTheRegistryAndOkReturnsAndSavesTheEditedOptions(bool advanced, bool ok)
        {
            using var host = new AddinHost(null);
            using (var key = Key(host))
            {
                key.SetValue("InsertionPoint", 1);
                key.SetValue("ExportLights", 0);
                key.SetValue("StrictMode", 1);
            }
            var before = Values(host);
            var folder = System.IO.Path.GetTempPath();
            // The dialog suggests folder joined to the given file name, and the user then types
            // another path, which OK must return as FilePath.
            var chosen = System.IO.Path.Combine(folder, "Chosen.dae");

            // InitializeAndShow returns the edited OptionsExporter, or null when cancelled.
            var options = WithDialog(() => advanced
                ? host.Get<DialogExporterEx>().InitializeAndShow("Sample House.dae", folder)
                : host.Get<DialogExporter>().InitializeAndShow("Sample House.dae", folder), form =>
            {
                Assert.Equal(System.IO.Path.Combine(folder, "Sample House.dae"), Find<TextBox>(form, "FilePath").Text);
                Assert.Equal(1, Find<ComboBox>(form, "InsertionPoint").SelectedIndex);
                Assert.False(Find<CheckBox>(form, "ExportLights").Checked);
                Assert.True(Find<CheckBox>(form, "CollectTextures").Checked);
                Find<TextBox>(form, "FilePath").Text = chosen;
                Find<ComboBox>(form, "InsertionPoint").SelectedIndex = 0;
                Find<CheckBox>(form, "ExportLights").Checked = true;
                if (advanced)
                {
                    Assert.True(Find<CheckBox>(form, "StrictMode").Checked);
                    Find<CheckBox>(form, "StrictMode").Checked = false;
                }
                Click(form, ok ? "buttonOK" : "button2");
            });

            if (!ok)
            {
                Assert.Null(options);
                Assert.Equal(before, Values(host));
                return;
            }
            var saved = new OptionsExporter();
            saved.LoadFromRegistry(host.Get<IRegistryProvider>(), host.Options);
            // The returned options carry the typed path. The reload checks that OK also wrote the
            // other edits, and FilePath is not compared after the reload.
            Assert.Equal((chosen, 0, true, !advanced), (options!.FilePath, options.InsertionPoint, options.ExportLights, options.StrictMode));
            Assert.Equal((0, true, !advanced), (saved.InsertionPoint, saved.ExportLights, saved.StrictMode));
        }

        [Fact]
        public void AboutShowsItsDialogAndSucceedsOnceItIsClosed()
        {
            using var host = new AddinHost(null);
            Form? shown = null;

            // host.Step runs CommandAbout, which blocks in the modal About dialog. Pressing its
            // AcceptButton must close it and let the command report Succeeded.
            var result = WithDialog(() => host.Step(nameof(CommandAbout)), form =>
            {
                shown = form;
                Assert.StartsWith("Lumion LiveSync for Autodesk", Find<Label>(form, "labelProduct").Text);
                // The version label is "Version " followed by AssemblyBuildVersion.
                Assert.Equal("Version " + host.Get<LumionVersionInformation>().AssemblyBuildVersion, Find<Label>(form, "labelVersion").Text);
                form.AcceptButton.PerformClick();
            });

            Assert.Equal(Result.Succeeded, result);
            Assert.IsType<DialogAbout>(shown);
        }
    }
}
