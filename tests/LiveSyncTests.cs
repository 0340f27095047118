/*
 * Drives live sync sessions through AddinHost.Step, which runs a named command or an event such as
 * an edit, view switch, close or idle. Each test inspects the recorded session lines from
 * host.Record together with host.Ui's state and messages. The tests cover start, pause and resume,
 * material edits, a material re-uploaded through the connector, view switches and camera sync,
 * shutdown, precondition messages, renderer version checks and the merging of accumulated changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using Autodesk.Revit.DB;
using ElraLor.Abstractions.Files;
using ElraLor.LiveSync.Revit.Commands;
using ElraLor.LiveSync.Revit.Export;
using ElraLor.LiveSync.Revit.Export.Materials;
using ElraLor.LiveSync.Revit.LiveSync;
using ElraLor.LiveSync.Revit.Model;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ElraLor.LiveSync.Revit.Tests
{
    public class LiveSyncTests
    {
        /// <summary>
        /// Matching the kind plus a space keeps "mesh" from matching a longer kind that starts with
        /// it.
        /// </summary>
        private static string[] Lines(string[] record, string kind) => record.Where(l => l.StartsWith(kind + " ")).ToArray();

        /// <summary>
        /// Returns null when no mesh uses the material, and throws if two do.
        /// </summary>
        private static string Mesh(string[] record, string material) =>
            Lines(record, "mesh").SingleOrDefault(l => AddinHost.Field(l, "material_name") == material);

        [Fact]
        public void StartExportsTheActiveViewAndPauseHoldsEditsUntilResume()
        {
            using var host = new AddinHost();

            // The first Start moves the session to Play and pushes the whole view.
            host.Step(nameof(CommandStart));
            var record = host.Record();
            Assert.Equal(LiveSyncState.Play, host.Ui.State.State);
            Assert.Equal("kLumion", AddinHost.Field(record[0], "type"));
            Assert.Equal(new[] { "Brick", "Plaster", "Tiles", "Concrete", "Steel", "Oak", "Default material" },
                Lines(record, "mesh").Select(l => AddinHost.Field(l, "material_name")));
            Assert.All(Lines(record, "mesh"), l => Assert.Equal("24", AddinHost.Field(l, "vertices")));
            Assert.Single(Lines(record, "light"));
            Assert.Contains("camera name=\"Street\" type=perspective", record.Single(l => l.StartsWith("camera")));
            Assert.Single(Lines(record, "environment"));
            // Seven meshes of 24 vertices each give 7 × 24 = 168.
            Assert.Contains("stat key=\"vertex_count\" value=\"168\"", record);
            var brickBefore = Mesh(record, "Brick");

            // Start while playing pauses, and the edit applied from edited.txt must wait for the
            // next Start.
            host.Step(nameof(CommandStart));
            Assert.Equal(LiveSyncState.Pause, host.Ui.State.State);
            host.Step("edit:" + Path.Combine(AddinHost.ModelFolder, "edited.txt"));

            host.Step(nameof(CommandStart));
            Assert.Equal(LiveSyncState.Play, host.Ui.State.State);
            record = host.Record(2);
            Assert.Equal("2", AddinHost.Field(record[0], "pushes")); // nothing was pushed while paused
            // After resuming, the edit shows: Brick's mesh line differs, Plaster has doubled to 48
            // vertices and Tiles has no mesh.
            Assert.NotEqual(brickBefore, Mesh(record, "Brick"));
            Assert.Equal("48", AddinHost.Field(Mesh(record, "Plaster"), "vertices"));
            Assert.Null(Mesh(record, "Tiles"));
        }

        [Fact]
        public void EditingAMaterialWithoutAppearanceSendsItsNewColour()
        {
            using var temp = new Scratch();
            // Writes the sample plus material 106 in the given RGB and a box using it, under its
            // own name so both files exist at once.
            string Model(string name, string color)
            {
                File.WriteAllLines(temp.File(name), File.ReadAllLines(Path.Combine(AddinHost.ModelFolder, "sample.txt"))
                    .Append($"material 106 \"Paint\" color {color}").Append("element 307 OST_GenericModel name \"Box\" material 106 box 30 0 0 31 1 1"));
                return temp.File(name);
            }
            using var host = new AddinHost(null);
            host.Revit.OpenDocument(Model("model.txt", "255 0 0"));
            host.Step(nameof(CommandStart));
            host.Record();

            host.Step("edit:" + Model("edited.txt", "0 0 255"));

            // Changing 255 0 0 to 0 0 255 is expected as albedo_color=(0 0 1), each channel
            // divided by 255.
            Assert.Contains("albedo_color=(0 0 1)", Lines(host.Record(2), "material").Single(l => AddinHost.Field(l, "name") == "Paint"));
        }

        [Fact]
        public void AMaterialMadeEmptyIsUploadedAgainWhenItsMeshesReturn()
        {
            using var host = new AddinHost(null);
            // Uses the connector directly with a hand-built scene: one triangle is sent, removed,
            // and sent again, and the third push must upload its mesh.
            using var document = LiveSyncNET.DocumentCreator.CreateDocument("Connector", LiveSyncNET.DocumentType.kLumion, LiveSyncNET.ActAppType.kLumion);
            var connector = new LiveSyncDocumentConnector(new NullLogger<LiveSyncDocumentConnector>(), host.Get<IFileProvider>(), host.Get<IActApp>()) { Document = document };
            // Only the default material is registered, which the triangle's MeshInstance uses.
            var materials = new Dictionary<SceneMaterialId, MaterialData> { [MaterialExporter.DefaultMaterialId] = MaterialExporter.DefaultMaterial };
            var box = new SceneNode { Id = new ElementSceneId { Id = 1 }, Transform = Matrix4x4.Identity };
            box.Content.Add(new MeshInstance { MaterialId = MaterialExporter.DefaultMaterialId, Geometry = new MeshGeometry
                { Points = [Vector3.Zero, Vector3.UnitX, Vector3.UnitY], Normals = [Vector3.UnitZ, Vector3.UnitZ, Vector3.UnitZ], UVs = new Vector2[3], Indices = [0, 1, 2] } });
            // Builds a fresh Root on each call so every Send gets its own tree.
            SceneNode Root(params SceneNode[] children)
            {
                var root = new SceneNode { Id = new SpecialSceneId { Name = "Root" }, Transform = Matrix4x4.Identity };
                foreach (var child in children)
                    root.Children.Add(child.Id, child);
                return root;
            }

            connector.Send(Root(box), materials, null);
            connector.Send(Root(), materials, null);
            // The second push, with an empty root, has no mesh lines.
            Assert.Empty(Lines(host.Record(2), "mesh"));
            connector.Send(Root(box), materials, null);
            Assert.Single(Lines(host.Record(3), "mesh"));
        }

        [Fact]
        public void ViewSwitchWaitsForTheResumeThenCameraSyncAndStop()
        {
            using var host = new AddinHost();
            host.Step(nameof(CommandStart));
            host.Record();

            // While paused, a switch to Top sends no camera, and the resume sends Top as an
            // orthogonal camera with sync unavailable.
            host.Step(nameof(CommandStart));
            host.Step("view:Top");
            Assert.DoesNotContain(host.Record(), l => l.StartsWith("camera name=\"Top\""));
            host.Step(nameof(CommandStart));
            Assert.Contains(host.Record(2), l => l.StartsWith("camera name=\"Top\" type=orthogonal"));
            Assert.False(host.Ui.State.CameraSyncAvailable);

            // Back on Street, sync is enabled again, and CommandCameraSync turns it off, which the
            // next record reports as sync_enabled 0.
            host.Step("view:Street");
            Assert.True(host.Ui.State.CameraSyncEnabled);
            host.Step(nameof(CommandCameraSync));
            Assert.False(host.Ui.State.CameraSyncEnabled);
            Assert.Equal("0", AddinHost.Field(host.Record()[0], "sync_enabled"));

            host.Step(nameof(CommandStop));
            Assert.Equal(LiveSyncState.Stop, host.Ui.State.State);
            Assert.Equal("deleted", AddinHost.Field(host.Record()[0], "status"));
        }

        [Theory]
        [InlineData("close")]
        [InlineData("request")]
        [InlineData("save-as")]
        public void ClosingSavingAsOrARendererRequestStopsTheSession(string how)
        {
            using var host = new AddinHost();
            host.Step(nameof(CommandStart));
            host.Record();
            // The session's folder is found from its document.txt under RecordRoot, and Single
            // fails if there is none or more than one.
            var folder = Path.GetDirectoryName(Directory.GetFiles(host.RecordRoot, "document.txt", SearchOption.AllDirectories).Single());

            // For request, a file named close in that folder is written before an idle step, which
            // must then stop the session.
            if (how == "request")
                File.WriteAllText(Path.Combine(folder, "close"), "");
            host.Step(how switch { "close" => "close", "save-as" => "save-as:" + Path.Combine(host.RecordRoot, "Other.rvt"), _ => "idle" });

            Assert.Equal(LiveSyncState.Stop, host.Ui.State.State);
            Assert.Equal("deleted", AddinHost.Field(host.Record()[0], "status"));
        }

        /// <summary>
        /// Each case drops the matching lines and the active line, then appends the replacement: an
        /// empty project path yields ShowSaveFirst and a plan view yields ShowSelectView, and the
        /// session stays stopped.
        /// </summary>
        [Theory]
        [InlineData("path ", "path \"\"", "ShowSaveFirst")]
        [InlineData("view ", "view 209 \"Plan\" plan", "ShowSelectView")]
        public void HarmlessMistakesGetTheirMessage(string replacedLines, string replacement, string message)
        {
            using var temp = new Scratch();
            var model = temp.File("model.txt");
            File.WriteAllLines(model, File.ReadAllLines(Path.Combine(AddinHost.ModelFolder, "sample.txt"))
                .Where(l => !l.StartsWith(replacedLines) && !l.StartsWith("active ")).Append(replacement));
            using var host = new AddinHost(null);
            host.Revit.OpenDocument(model);

            host.Step(nameof(CommandStart));

            Assert.Contains(message, host.Ui.Lines);
            Assert.Equal(LiveSyncState.Stop, host.Ui.State.State);
        }

        /// <summary>
        /// Running version 12 gives kLumion4 without asking. Installed version 26 alone is started
        /// after ShowLumionStart. Version 26 with a window handle asks for a restart and writes
        /// nothing, and with no renderer the user is asked about a newer version.
        /// </summary>
        [Theory]
        [InlineData("12", null, null, "kLumion4", null)]
        [InlineData(null, "26", null, "kLumion", "ShowLumionStart -> OK")]
        [InlineData(null, "26", "0x10", null, "ShowLumionRestart")]
        [InlineData(null, null, null, null, "ShowLumionNeedNewerVersion -> No")]
        public void CheckLumionVersionPicksTheDocumentTypeOrAsks(string? running, string? installed, string? hwnd, string? documentType, string? question)
        {
            using var temp = new Scratch();
            // INSTALLED_EXE points at a script whose arguments temp.Ran reads back, and it is set
            // only when a version is installed.
            using var host = new AddinHost(settings: new[] { ("RUNNING_VERSION", running), ("RUNNING_HWND", hwnd), ("INSTALLED_VERSION", installed), ("INSTALLED_EXE", installed == null ? null : temp.Script("renderer")) });

            host.Step(nameof(CommandStart));

            Assert.Equal(question, host.Ui.Lines.FirstOrDefault(l => l.StartsWith("ShowLumion")));
            if (documentType is null)
            {
                // No session document may exist when no type is expected, and an absent RecordRoot
                // also passes.
                Assert.False(Directory.Exists(host.RecordRoot) && Directory.GetFiles(host.RecordRoot, "document.txt", SearchOption.AllDirectories).Any());
                return;
            }
            Assert.Equal(documentType, AddinHost.Field(host.Record()[0], "type"));
            // When the renderer was started rather than asked to restart, its command-line
            // arguments are checked.
            if (installed != null && hwnd == null)
                Assert.Equal("/ref:[LiveSync] /ss:[0]", temp.Ran("renderer"));
        }

        [Fact]
        public void AccumulatedChangesCombineAsTheLatestStateOfEachElement()
        {
            ElementId a = new(1), b = new(2), c = new(3);
            var first = new AccumulatedChanges { AddedElementIds = [a], ModifiedElementIds = [b], RemovedElementIds = [c] };
            var second = new AccumulatedChanges { AddedElementIds = [c], ModifiedElementIds = [a], RemovedElementIds = [a, b], VisibilitiesMightHaveChanged = true };

            // Each element ends in its latest state: a, added then modified and removed, drops
            // out; b, modified then removed, ends removed; c, removed then added, ends modified.
            // The visibility flag from second carries over, and Everything absorbs any other set
            // as the same instance.
            var combined = AccumulatedChanges.Combine(first, second);

            Assert.Empty(combined.AddedElementIds);
            Assert.Equal(new[] { c }, combined.ModifiedElementIds);
            Assert.Equal(new[] { b }, combined.RemovedElementIds);
            Assert.True(combined.VisibilitiesMightHaveChanged);
            Assert.Same(AccumulatedChanges.Everything, AccumulatedChanges.Combine(first, AccumulatedChanges.Everything));
        }
    }
}
