/*
 * Exports the active 3D view of a Revit document to a COLLADA file. ExportAsCollada asks the user
 * for options, then walks the view's geometry through a CustomExporter into a scene tree and a
 * material table. It adds sun data and a small PNG thumbnail, and pushes the scene through a
 * LiveSyncDocumentConnector into a new virtual document. It then reopens that document by id and
 * saves it with ColladaExporter. The only state kept between calls is LastExportFolder, which sets
 * the folder offered in the next options dialog.
 */
using ElraLor.Abstractions.Files;
using ElraLor.Abstractions.Registry;
using ElraLor.LiveSync.Revit.Export.Materials;
using ElraLor.LiveSync.Revit.LiveSync;
using ElraLor.LiveSync.Revit.Model;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LiveSyncNET;
using LiveSyncNET.Collada;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace ElraLor.LiveSync.Revit.Export
{
    public class ColladaExport
    {
        private readonly ILoggerFactory loggerFactory;
        private readonly IRevitLiveUi revitLiveUi;
        private readonly IFileProvider fileProvider;
        private readonly IRegistryProvider registryProvider;
        private readonly AdditionalRenderAppearancePaths additionalRenderAppearancePaths;
        private readonly RevitVersionInformation revitVersion;
        private readonly LumionVersionInformation lumionVersion;
        private readonly RevitWindowUtility revitWindowUtility;
        private readonly IActApp actApp;

        /// <summary>
        /// Folder of the last confirmed export. TryGetOptionsForExport reads it as the dialog's
        /// starting folder and overwrites it after each confirmed dialog, so it carries over
        /// between exports on this instance.
        /// </summary>
        public string? LastExportFolder { get; set; }

        public ColladaExport(ILoggerFactory loggerFactory, IRevitLiveUi revitLiveUi, IFileProvider fileProvider, IRegistryProvider registryProvider, AdditionalRenderAppearancePaths additionalRenderAppearancePaths,
            RevitVersionInformation revitVersion, LumionVersionInformation lumionVersion, RevitWindowUtility revitWindowUtility, IActApp actApp)
        {
            this.loggerFactory = loggerFactory;
            this.revitLiveUi = revitLiveUi;
            this.fileProvider = fileProvider;
            this.registryProvider = registryProvider;
            this.additionalRenderAppearancePaths = additionalRenderAppearancePaths;
            this.revitVersion = revitVersion;
            this.lumionVersion = lumionVersion;
            this.revitWindowUtility = revitWindowUtility;
            this.actApp = actApp;
        }

        /// <summary>
        /// Returns Cancelled without exporting when there is no document, when the active view is
        /// not a 3D view, or when the options dialog gives no options. Otherwise it returns
        /// Succeeded or Failed according to the COLLADA save.
        /// </summary>
        public Result ExportAsCollada(Document? document, bool advanced)
        {
            if (document is null) { return Result.Cancelled; }

            // Views that are not View3D fail this cast, and the user is asked to pick a 3D view
            // instead.
            var view = document.ActiveView as View3D;
            if (view is null)
            {
                revitLiveUi.ShowSelectViewExport();
                return Result.Cancelled;
            }

            if (!TryGetOptionsForExport(document, advanced, out var exportingOptions))
                return Result.Cancelled;

            // The whole view is walked first; the scene tree and material table returned here are
            // the geometry input the connector sends below.
            var (sceneRoot, materialsData) = ExportView(view, exportingOptions);

            // The sun uses the same coordinate choice as the scene, so both are placed relative to
            // the same base or survey point.
            var sun = new SunPositionExporter().ExportSun(view, CoordinateSystem(exportingOptions));

            using DocumentWriter documentWriter = DocumentCreator.CreateDocument($"{Guid.NewGuid()}.dae", DocumentType.DAE_EXPORT_VIRTUAL, ActAppType.Export);

            // The writer, connector and reader are using declarations, so they are disposed at
            // method end in reverse order: reader first, writer last, after the save has run.
            using var connector = new LiveSyncDocumentConnector(loggerFactory.CreateLogger<LiveSyncDocumentConnector>(), fileProvider, actApp)
            {
                Document = documentWriter,
                SkipInteriorDetails = exportingOptions.SkipInteriorDetails
            };
            connector.Send(sceneRoot, materialsData, sun);

            var thumbnail = GenerateThumbnail(document, view);

            var settings = new ColladaSettings()
            {
                FilePath = exportingOptions.FilePath,
                CollectTextures = exportingOptions.CollectTextures,
                EmbedTextures = exportingOptions.EmbedTextures,
                ExportNodes = exportingOptions.ExportNodes,
                ExportLights = exportingOptions.ExportLights,
                StrictMode = exportingOptions.StrictMode,
                CreateFakeAlbedo = true,
                PluginName = $"LiveSyncForRevit v{lumionVersion.AssemblyBuildVersion}",
                Thumbnail = thumbnail
            };
            settings.SetExtras("insertion_point", exportingOptions.InsertionPoint);
            settings.SetExtras("skip_interior_details", exportingOptions.SkipInteriorDetails);
            settings.SetExtras("view_name", view.Name);
            settings.SetExtras("revit_version", revitVersion.RevitNumber);

            // The reader opens the virtual document by the writer's id after Send, which is how
            // the scene pushed through the connector reaches ColladaExporter.
            using var documentReader = DocumentOpener.OpenDocument(documentWriter.DocumentId);
            Monitor.WaitForMonitor();
            var saveResult = ColladaExporter.SaveAsCollada(settings, documentReader) ? Result.Succeeded : Result.Failed;
            // The status bar reports the same outcome that is returned.
            revitWindowUtility.SetStatusText($"Collada export finished, result: {(saveResult == Result.Succeeded ? "success" : "failure")}");
            return saveResult;
        }

        /// <summary>
        /// Builds the dialog defaults from the document path: "C:\proj\tower.rvt" offers
        /// "tower.dae" in LastExportFolder if it is set, otherwise in "C:\proj". An unsaved
        /// document is treated as "untitled.rvt", which gives "untitled.dae". Returns false when
        /// the dialog yields no options.
        /// </summary>
        private bool TryGetOptionsForExport(Document document, bool advanced, [MaybeNullWhen(false)] out OptionsExporter exportingOptions)
        {
            var pathName = document.PathName;
            if (string.IsNullOrEmpty(pathName))
                pathName = "untitled.rvt";

            var defaultFileName = Path.GetFileNameWithoutExtension(pathName) + ".dae";

            var dir = LastExportFolder;
            if (string.IsNullOrEmpty(dir))
                dir = Path.GetDirectoryName(pathName);

            exportingOptions = revitLiveUi.ShowOptionsExporter(advanced, defaultFileName, dir);
            if (exportingOptions is null)
                return false;

            // The remembered folder changes only here, so it is updated only by a confirmed dialog
            // and is taken from the chosen output path.
            LastExportFolder = Path.GetDirectoryName(exportingOptions.FilePath);
            return true;
        }

        /// <summary>
        /// Renders the view to a 128-pixel PNG through a temp-file round trip and returns its
        /// bytes. It returns null when the image is not found or any step throws; exceptions are
        /// swallowed, so a missing thumbnail does not stop the export.
        /// </summary>
        private byte[]? GenerateThumbnail(Document document, Element view)
        {
            byte[]? thumbnail = null;
            string filePath = "";

            try
            {
                // GetTempFileName creates an empty file such as tmp1A2B.tmp, and its name serves
                // as the prefix for the image Revit writes.
                filePath = Path.GetTempFileName();

                var imgOptions = new ImageExportOptions()
                {
                    ZoomType = ZoomFitType.FitToPage,
                    PixelSize = 128,
                    ImageResolution = ImageResolution.DPI_72,
                    FitDirection = FitDirectionType.Horizontal,
                    ExportRange = ExportRange.SetOfViews,
                    HLRandWFViewsFileType = ImageFileType.PNG,
                    ShadowViewsFileType = ImageFileType.PNG,

                    FilePath = filePath,
                };
                imgOptions.SetViewsAndSheets(new List<ElementId> { view.Id });

                document.ExportImage(imgOptions);
                fileProvider.GetFileInfo(filePath).Delete(); // the empty temp file; the image has a name of its own

                // Rebuilds the image name from the temp prefix plus Revit's view-based name: for
                // tmp1A2B.tmp this is the temp folder, "tmp1A2B", the view part and ".png".
                filePath = Path.Combine(Path.GetDirectoryName(filePath) ?? string.Empty, Path.GetFileNameWithoutExtension(filePath) + ImageExportOptions.GetFileName(document, view.Id) + ".png");
                var file = fileProvider.GetFileInfo(filePath);

                if (file.Exists)
                {
                    thumbnail = file.ReadAllBytes();
                    file.Delete();
                    filePath = "";
                }
            }
            catch (Exception)
            {
                // Deletes whichever file the path names when the failure happened: the empty temp
                // file if ExportImage threw, or the PNG if reading it threw.
                var file = fileProvider.GetFileInfo(filePath);
                if (file.Exists)
                {
                    file.Delete();
                }
            }

            return thumbnail;
        }

        /// <summary>
        /// Returns the scene root and the material table that ExportContext fills while
        /// CustomExporter walks the view. The node and material dictionaries are handed to the
        /// context, which fills them.
        /// </summary>
        private (SceneNode, Dictionary<SceneMaterialId, MaterialData>) ExportView(View3D view, OptionsExporter exportingOptions)
        {
            var document = view.Document!;

            var textureFileFinder = new TextureFileFinder(document, loggerFactory.CreateLogger<TextureFileFinder>(), registryProvider, fileProvider, additionalRenderAppearancePaths);
            var materialExporter = new MaterialExporter(loggerFactory.CreateLogger<MaterialExporter>(), textureFileFinder);
            var lightExporter = new LightExporter();

            var cachedNodes = new Dictionary<SceneId, SceneNode>();
            // The default material is added before export, so it is in the table even if no
            // element refers to it.
            var cachedMaterials = new Dictionary<SceneMaterialId, MaterialData>()
            {
                [MaterialExporter.DefaultMaterialId] = MaterialExporter.DefaultMaterial
            };

            var context = new ExportContext(loggerFactory.CreateLogger<ExportContext>(), document, materialExporter, lightExporter, cachedNodes, cachedMaterials, CoordinateSystem(exportingOptions));

            // Export stops on the first error and leaves out 2D annotation objects and pattern
            // lines.
            var exporter = new CustomExporter(document, context)
            {
                IncludeGeometricObjects = true,
                ShouldStopOnError = true,
                Export2DIncludingAnnotationObjects = false,
                Export2DGeometricObjectsIncludingPatternLines = false
            };
            exporter.Export(view);

            return (context.GetScene(), context.CachedMaterials);
        }

        /// <summary>
        /// Only BasePoint maps to the base point; every other insertion type falls back to the
        /// survey point.
        /// </summary>
        private DocumentCoordinateSystem CoordinateSystem(OptionsExporter options)
        {
            if (options.InsertionPoint == PointInsertionType.BasePoint)
                return DocumentCoordinateSystem.BasePoint;

            return DocumentCoordinateSystem.SurveyPoint;
        }
    }
}
