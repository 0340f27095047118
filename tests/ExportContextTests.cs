/*
 * Runs the scene export directly rather than through the add-in's commands. Open writes the sample
 * model plus a decal and any extra lines, opens it and builds the texture finder and material
 * exporter once. It returns a function that, on each call, exports the active 3D view through
 * CustomExporter into a new ExportContext. Passing a SceneId cache into that function lets a test
 * export twice and compare node identity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using Autodesk.Revit.DB;
using ElraLor.Abstractions.Files;
using ElraLor.Abstractions.Registry;
using ElraLor.LiveSync.Revit.Export;
using ElraLor.LiveSync.Revit.Export.Materials;
using ElraLor.LiveSync.Revit.Model;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ElraLor.LiveSync.Revit.Tests
{
    public class ExportContextTests
    {
        /// <summary>
        /// Adds decal type 400 with an asset block closed by end, and element 401 hosted by element
        /// 300, so that element's node gets a DecalSceneId child.
        /// </summary>
        private static readonly string[] Decal =
        [
            "type 400 \"Sign\" decal",
            "asset \"Sign\" \"\"",
            "end",
            "element 401 OST_GenericModel name \"Sign on wall\" decal 400 host 300 box 5 -0.1 5 7 0 6",
        ];

        private static Func<Dictionary<SceneId, SceneNode>, SceneNode> Open(AddinHost host, Scratch temp, DocumentCoordinateSystem system, params string[] extra)
        {
            var model = temp.File("model.txt");
            File.WriteAllLines(model, File.ReadAllLines(Path.Combine(AddinHost.ModelFolder, "sample.txt")).Concat(Decal).Concat(extra));
            var document = host.Revit.OpenDocument(model);
            var finder = new TextureFileFinder(document, new NullLogger<TextureFileFinder>(), host.Get<IRegistryProvider>(), host.Get<IFileProvider>(), host.Get<AdditionalRenderAppearancePaths>());
            var materials = new MaterialExporter(new NullLogger<MaterialExporter>(), finder);
            // The finder and material exporter are shared across calls, while each call gets a new
            // context, an empty material dictionary and the given cache.
            return cache =>
            {
                var context = new ExportContext(new NullLogger<ExportContext>(), document, materials, new LightExporter(), cache, new Dictionary<SceneMaterialId, MaterialData>(), system);
                // The cast throws if the document's active view is not a View3D.
                new CustomExporter(document, context) { IncludeGeometricObjects = true }.Export((View3D)document.ActiveView);
                return context.GetScene();
            };
        }

        // The sample's project is turned 12° from true north; one foot is 0.3048 m, and the renderer's Y is Revit's Z.
        [Theory]
        [InlineData(DocumentCoordinateSystem.Origin, 0.3048f, 0f)]
        [InlineData(DocumentCoordinateSystem.OriginWithNorthAngle, 0.29814f, 0.06337f)]
        public void TheRootIsTheFastPathRootInTheChosenCoordinates(DocumentCoordinateSystem system, float cos, float sin)
        {
            using var temp = new Scratch();
            using var host = new AddinHost(null);

            var scene = Open(host, temp, system)(new Dictionary<SceneId, SceneNode>());

            // Row-major: Revit X maps to (cos, 0, sin), Revit Y to (−sin, 0, cos) and Revit Z to Y
            // scaled by 0.3048. For 12°, 0.3048 × 0.9781 ≈ 0.29814 and 0.3048 × 0.2079 ≈ 0.06337.
            var expected = new Matrix4x4(cos, 0, sin, 0, -sin, 0, cos, 0, 0, 0.3048f, 0, 0, 0, 0, 0, 1);
            Assert.Equal(new SpecialSceneId { Name = "Root" }, scene.Id);
            // Where the origin and the three unit points land fixes the whole affine transform, so
            // comparing them within 1e-4 avoids comparing individual float entries.
            foreach (var point in new[] { Vector3.Zero, Vector3.UnitX, Vector3.UnitY, Vector3.UnitZ })
                Assert.True(Vector3.Distance(Vector3.Transform(point, expected), Vector3.Transform(point, scene.Transform)) < 1e-4, scene.Transform.ToString());
        }

        // Revit keeps an IES profile's UTF-8 bytes two to a character: an odd count ends in a null byte.
        [Fact]
        public void AnIesProfileIsReadWithoutItsPaddingByte()
        {
            using var temp = new Scratch();
            using var host = new AddinHost(null);
            // Encoding.Unicode reads the 8 UTF-8 bytes as 4 UTF-16 characters, reproducing the
            // pair packing. The trailing \0 is the padding byte that the export must drop, leaving
            // "IESNA91".
            var cache = Encoding.Unicode.GetString(Encoding.UTF8.GetBytes("IESNA91\0"));

            // The extra lines add element 307 and its asset block, whose cache string the exporter
            // reads as an IesProfile.
            var scene = Open(host, temp, DocumentCoordinateSystem.Origin, "element 307 OST_LightingFixtures name \"Spot\" box 0 0 0 1 1 1",
                "asset \"Spot\" \"\"", "int distribution 3", "string lightProfileCacheData " + cache, "end")(new());

            var node = scene.Children[new ElementSceneId { Id = 307 }];
            // The light may sit on the element's node or on a child, so both are searched and
            // exactly one LightInstance is expected.
            var light = node.Children.Values.Append(node).SelectMany(n => n.Content).OfType<LightInstance>().Single();
            Assert.Equal("IESNA91", ((LightDistribution.IesProfile)light.Light.Distribution).IesData);
        }

        [Fact]
        public void CachedElementsAreReusedAsTheSameNodesAndDecalRemovalRebuildsOnlyTheirBranches()
        {
            using var temp = new Scratch();
            using var host = new AddinHost(null);
            var export = Open(host, temp, DocumentCoordinateSystem.Origin);
            var scene = export(new Dictionary<SceneId, SceneNode>());
            var wall = scene.Children[new ElementSceneId { Id = 300 }];
            var floor = scene.Children[new ElementSceneId { Id = 301 }];
            Assert.Contains(new DecalSceneId { Id = 401 }, wall.Children.Keys);
            // Element 305 is expected in the Interior category.
            Assert.Equal(RelevantCategory.Interior, scene.Children[new ElementSceneId { Id = 305 }].Category);

            // The cache holds every first-export child except 301, so the second export must reuse
            // 300's node object and rebuild 301.
            var cache = new Dictionary<SceneId, SceneNode>(scene.Children);
            cache.Remove(new ElementSceneId { Id = 301 });
            var again = export(cache);
            Assert.Same(wall, again.Children[new ElementSceneId { Id = 300 }]);
            Assert.NotSame(floor, again.Children[new ElementSceneId { Id = 301 }]);

            // WithDecalsRemoved copies only branches holding a listed decal. The wall gets a new
            // node with the same content and no decal child, the floor stays the same object, and
            // an id matching no decal returns the scene itself.
            var without = scene.WithDecalsRemoved([401]);
            var newWall = without.Children[new ElementSceneId { Id = 300 }];
            Assert.NotSame(wall, newWall);
            Assert.DoesNotContain(new DecalSceneId { Id = 401 }, newWall.Children.Keys);
            Assert.Equal(wall.Content, newWall.Content);
            Assert.Same(floor, without.Children[new ElementSceneId { Id = 301 }]);
            Assert.Same(scene, scene.WithDecalsRemoved([999]));
        }
    }
}
