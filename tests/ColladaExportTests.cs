/*
 * Each test writes an edited copy of the sample model into a Scratch folder, opens it through
 * AddinHost and runs ExportAsCollada through the Export helper. The first theory parses the
 * written .dae with LINQ to XML and checks several things: the per-material geometry, effects,
 * copied textures, the thumbnail, the lights and the asset extra. The second theory checks that a
 * plan view, a cancelled options dialog or an absent folder leave no files behind. Registry values
 * and service overrides are put in place before Export is called, so the run sees them.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ElraLor.LiveSync.Revit.Export;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ElraLor.LiveSync.Revit.Tests
{
    public class ColladaExportTests
    {
        /// <summary>
        /// Every element name queried below is qualified with this namespace, because an
        /// unqualified name such as "geometry" matches no element of a document in it.
        /// </summary>
        private static readonly XNamespace C = "http://www.collada.org/2005/11/COLLADASchema";

        // The UI of a user who cancels the options dialog.
        public class CancellingUi : RecordingUi, IRevitLiveUi
        {
            /// <summary>
            /// Passes both dependencies to RecordingUi, so only the options dialog behaves
            /// differently.
            /// </summary>
            public CancellingUi(Abstractions.Registry.IRegistryProvider registry, OptionsConfiguration configuration) : base(registry, configuration) { }
            /// <summary>
            /// Implemented explicitly, so calls made through IRevitLiveUi get null instead of
            /// options, and the export must then report Cancelled.
            /// </summary>
            OptionsExporter IRevitLiveUi.ShowOptionsExporter(bool advanced, string fileName, string lastDir) => null!;
        }

        // A copy of the sample model whose project file stays beside the textures; the lines starting with `replace` give way to `with`.
        private static string Model(Scratch temp, string replace, string with)
        {
            var model = temp.File("model.txt");
            // Lines starting with "path " are rewritten to point at the project file under
            // ModelFolder, lines starting with replace are dropped and with is appended last. For
            // example, replace "sun " with "sun lighting azimuth 135 altitude 35" swaps the
            // sample's sun line. An empty with still appends a blank line.
            File.WriteAllLines(model, File.ReadAllLines(Path.Combine(AddinHost.ModelFolder, "sample.txt"))
                .Select(l => l.StartsWith("path ") ? $"path \"{Path.Combine(AddinHost.ModelFolder, "project", "Sample House.rvt")}\"" : l)
                .Where(l => !l.StartsWith(replace)).Append(with));
            return model;
        }

        private static Result Export(AddinHost host, string folder)
        {
            // Setting LastExportFolder before the call makes the suggested file land in folder,
            // which the first test checks through the logged dialog line.
            var export = host.Get<ColladaExport>();
            export.LastExportFolder = folder;
            return export.ExportAsCollada(host.Revit.CreateCommandData().Application.ActiveUIDocument.Document, false);
        }

        /// <summary>
        /// Parses a space-separated COLLADA list with the invariant culture, so decimals use a
        /// point on any locale. A double or trailing space would produce an empty item and make
        /// float.Parse throw.
        /// </summary>
        private static float[] Floats(XElement e) => e.Value.Split(' ').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();

        /// <summary>
        /// insertionPoint goes to the registry as InsertionPoint and must reappear in the asset
        /// extra. brickMinX and brickMinZ are the smallest brick X and Z, compared to three
        /// decimals.
        /// </summary>
        [Theory]
        [InlineData(0, "sun still 2024-06-21T14:00 dst", -0.6096f, 0.6096f)]       // base point (2 3 0 ft) is the origin
        [InlineData(1, "sun lighting azimuth 135 altitude 35", 1.6506f, -8.1621f)]  // survey point (-10 -20 0 ft), turned 12° to true north
        public void ExportWritesTheActive3DViewWithMaterialsLightsAndSunInTheChosenCoordinates(int insertionPoint, string sun, float brickMinX, float brickMinZ)
        {
            using var temp = new Scratch();
            var folder = Directory.CreateDirectory(temp.File("export")).FullName;
            using var host = new AddinHost(null);
            // The key is closed before the model is opened, so the value is stored before Export
            // reads it.
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(host.Options.RegistryPath))
                key.SetValue("InsertionPoint", insertionPoint);
            host.Revit.OpenDocument(Model(temp, "sun ", sun));

            Assert.Equal(Result.Succeeded, Export(host, folder));

            var file = Path.Combine(folder, "Sample House.dae");
            // The logged dialog call shows that the file was written at the path suggested from
            // the project name and LastExportFolder.
            Assert.Contains("ShowOptionsExporter -> " + file, host.Ui.Lines);
            var dae = XDocument.Load(file).Root!;

            var geometries = dae.Descendants(C + "geometry").ToList();
            // One geometry per material, in this exact order.
            Assert.Equal(new[] { "Brick", "Plaster", "Tiles", "Concrete", "Steel", "Oak", "Default material" }, geometries.Select(g => (string)g.Attribute("name")));
            // 24 vertices and 12 triangles per material are the counts of a box whose six faces
            // each have four own vertices and two triangles.
            Assert.All(geometries, g => Assert.Equal("24", (string)g.Descendants(C + "accessor").First().Attribute("count")));
            Assert.All(geometries, g => Assert.Equal("12", (string)g.Element(C + "mesh")!.Element(C + "triangles")!.Attribute("count")));
            // The first float_array is read as x y z triples: indices with remainder 0 are X and
            // those with remainder 2 are Z.
            var brick = Floats(geometries[0].Descendants(C + "float_array").First());
            Assert.Equal(brickMinX, brick.Where((_, i) => i % 3 == 0).Min(), 3);
            Assert.Equal(brickMinZ, brick.Where((_, i) => i % 3 == 2).Min(), 3);

            // Returns the diffuse element's single child as XML text, which is a colour for plain
            // materials and a texture reference for textured ones, so one Contains check covers
            // both.
            string Diffuse(string material) => dae.Descendants(C + "effect").Single(e => (string)e.Attribute("name") == material).Descendants(C + "diffuse").Single().Elements().Single().ToString();
            // Colours are written as RGBA with alpha 1.
            Assert.Contains(">0.9 0.9 0.85 1<", Diffuse("Plaster"));
            Assert.Contains(">0.55 0.35 0.2 1<", Diffuse("Oak"));
            Assert.Contains("texture=\"sampler-", Diffuse("Brick"));
            // init_from holds a URI-escaped path relative to the .dae, so it is unescaped before
            // being joined to folder.
            string ImageFile(string name) => Path.Combine(folder, Uri.UnescapeDataString(dae.Descendants(C + "image").Single(i => (string)i.Attribute("name") == name).Element(C + "init_from")!.Value));
            // Only the pixel size of the exported brick texture is compared with the project's
            // brick.png.
            using (var texture = new Bitmap(ImageFile("brick")))
            using (var source = new Bitmap(Path.Combine(AddinHost.ModelFolder, "project", "brick.png")))
                Assert.Equal(source.Size, texture.Size);
            using (var thumbnail = new Bitmap(ImageFile("Sample House_thumbnail")))
                Assert.Equal(128, thumbnail.Width);

            var lights = dae.Descendants(C + "library_lights").Single().Elements(C + "light").ToList();
            Assert.NotNull(lights.Single(l => (string)l.Attribute("name") == "Lamp").Descendants(C + "point").SingleOrDefault());
            // The export settings travel in the asset's extra technique: the insertion point as
            // its number, the view name and a sun element.
            var extra = dae.Element(C + "asset")!.Element(C + "extra")!.Element(C + "technique")!;
            Assert.Equal(insertionPoint.ToString(), extra.Element(C + "insertion_point")!.Value);
            Assert.Equal("Street", extra.Element(C + "view_name")!.Value);
            var sunExtra = extra.Element(C + "sun")!;
            // With the still-sun line only the location and the time are checked, and Substring(0,
            // 16) compares up to the minute, ignoring anything after it.
            if (insertionPoint == 0)
            {
                Assert.Equal("Amsterdam", (string)sunExtra.Attribute("location"));
                Assert.Equal("2024-06-21T14:00", ((string)sunExtra.Attribute("time")).Substring(0, 16));
                return;
            }
            // In the lighting case the sun is a directional light named Sun. With altitude 35,
            // index 6 of its node's flattened matrix must be sin 35° ≈ 0.574.
            Assert.Equal("Sun", (string)lights.Single(l => l.Descendants(C + "directional").Any()).Attribute("name"));
            var toSun = Floats(dae.Descendants(C + "node").Single(n => (string)n.Attribute("name") == "Sun").Element(C + "matrix")!);
            Assert.Equal(Math.Sin(35 * Math.PI / 180), toSun[6], 3);   // the matrix's Z axis points at the sun
        }

        /// <summary>
        /// Each case stops the export at a different point: the active view is a plan, the options
        /// UI returns null, or the folder is never created.
        /// </summary>
        [Theory]
        [InlineData("plan view", Result.Cancelled)]
        [InlineData("options cancelled", Result.Cancelled)]
        [InlineData("unwritable folder", Result.Failed)]
        public void ExportWithoutA3DViewOptionsOrWritableFolderWritesNothing(string how, Result expected)
        {
            using var temp = new Scratch();
            var folder = temp.File("export");
            // Only the cancel case registers CancellingUi in place of the default IRevitLiveUi.
            using var host = new AddinHost(null, how == "options cancelled" ? s => s.AddSingleton<IRevitLiveUi, CancellingUi>() : null);
            // WriteAllLines writes the embedded \n as a line break, so the plan case adds a Plan
            // view and makes it active. The other cases drop the active line and add a blank one.
            host.Revit.OpenDocument(Model(temp, "active ", how == "plan view" ? "view 209 \"Plan\" plan\nactive \"Plan\"" : ""));
            if (how != "unwritable folder")
                Directory.CreateDirectory(folder);

            Assert.Equal(expected, Export(host, folder));

            // ShowSelectViewExport is expected for the plan view and for no other case.
            Assert.Equal(how == "plan view", host.Ui.Lines.Contains("ShowSelectViewExport"));
            // Passes when the folder is absent or empty, which covers the unwritable case where it
            // was never created.
            Assert.False(Directory.Exists(folder) && Directory.EnumerateFileSystemEntries(folder).Any());
        }
    }
}
