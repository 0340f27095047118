using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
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
        private static readonly string[] Decal =
        [
            "type 400 \"Sign\" decal",
            "asset \"Sign\" \"\"",
            "end",
            "element 401 OST_GenericModel name \"Sign on wall\" decal 400 host 300 box 5 -0.1 5 7 0 6",
        ];

        private static (Document Document, Func<Dictionary<SceneId, SceneNode>, SceneNode> Export) Open(AddinHost host, DocumentCoordinateSystem system)
        {
            var model = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            File.WriteAllLines(model, File.ReadAllLines(Path.Combine(AddinHost.ModelFolder, "sample.txt")).Concat(Decal));
            var document = host.Revit.OpenDocument(model);
            var finder = new TextureFileFinder(document, new NullLogger<TextureFileFinder>(), host.Get<IRegistryProvider>(), host.Get<IFileProvider>(), host.Get<AdditionalRenderAppearancePaths>());
            var materials = new MaterialExporter(new NullLogger<MaterialExporter>(), finder);
            return (document, cache =>
            {
                var context = new ExportContext(new NullLogger<ExportContext>(), document, materials, new LightExporter(), cache, new Dictionary<SceneMaterialId, MaterialData>(), system);
                new CustomExporter(document, context) { IncludeGeometricObjects = true }.Export((View3D)document.ActiveView);
                return context.GetScene();
            });
        }

        [Theory]
        [InlineData(DocumentCoordinateSystem.Origin)]
        [InlineData(DocumentCoordinateSystem.SurveyPoint)]
        public void TheRootIsTheFastPathRootInTheChosenCoordinates(DocumentCoordinateSystem system)
        {
            using var host = new AddinHost(null);
            var (document, export) = Open(host, system);

            var scene = export(new Dictionary<SceneId, SceneNode>());

            var flip = new Matrix4x4(1, 0, 0, 0, 0, 0, 1, 0, 0, 1, 0, 0, 0, 0, 0, 1);
            Assert.Equal(new SpecialSceneId { Name = "Root" }, scene.Id);
            Assert.Equal(ExportContext.GetProjectTransform(document, system) * Matrix4x4.CreateScale(0.3048f) * flip, scene.Transform);
            var marker = system == DocumentCoordinateSystem.Origin ? Vector3.Zero : new Vector3(-10, -20, 0); // the survey point
            Assert.True(Vector3.Transform(marker, ExportContext.GetProjectTransform(document, system)).Length() < 1e-4);
        }

        [Fact]
        public void CachedElementsAreReusedAsTheSameNodesAndDecalRemovalRebuildsOnlyTheirBranches()
        {
            using var host = new AddinHost(null);
            var export = Open(host, DocumentCoordinateSystem.Origin).Export;
            var scene = export(new Dictionary<SceneId, SceneNode>());
            var wall = scene.Children[new ElementSceneId { Id = 300 }];
            var floor = scene.Children[new ElementSceneId { Id = 301 }];
            Assert.Contains(new DecalSceneId { Id = 401 }, wall.Children.Keys);
            Assert.Equal(RelevantCategory.Interior, scene.Children[new ElementSceneId { Id = 305 }].Category);

            var cache = new Dictionary<SceneId, SceneNode>(scene.Children);
            cache.Remove(new ElementSceneId { Id = 301 });
            var again = export(cache);
            Assert.Same(wall, again.Children[new ElementSceneId { Id = 300 }]);
            Assert.NotSame(floor, again.Children[new ElementSceneId { Id = 301 }]);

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
