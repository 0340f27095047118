/*
 * Keeps a live-sync target in step with one Revit 3D view by exporting the view's scene,
 * materials, sun position and camera and pushing them to `LiveSyncConnector`. `Initialize` runs a
 * full export and marks the session Running. From then on the Revit event handlers collect element
 * changes in `recordedChanges`, and those changes are applied either straight after a committed
 * transaction or at the next idle moment. `ExecuteChanges` reuses `cachedElements` and
 * `cachedMaterials` where it can: it drops only the entries it has to, and it skips the export
 * entirely when no added or modified element is visible in the view. Pausing stops all pushes, but
 * changes are still recorded and are applied once the session resumes.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Numerics;
using ElraLor.LiveSync.Revit.Export;
using ElraLor.LiveSync.Revit.Export.Materials;
using ElraLor.LiveSync.Revit.Model;
using ElraLor.LiveSync.Revit.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Microsoft.Extensions.Logging;
using Camera = ElraLor.LiveSync.Revit.Model.Camera;
using Material = Autodesk.Revit.DB.Material;

namespace ElraLor.LiveSync.Revit.LiveSync;

public class RevitLiveDocument
{
    private readonly ILoggerFactory loggerFactory;
    private readonly ILogger<RevitLiveDocument> logger;

    private readonly RevitVersionInformation revitVersion;
    private readonly LumionVersionInformation lumionVersion;

    /// <summary>
    /// The held view object can become invalid, so the `View` getter uses `currentViewUniqueId` to
    /// look the element up again in the document.
    /// </summary>
    private View3D? currentView;
    private string? currentViewUniqueId;

    /// <summary>
    /// Only `Initialize` moves the state to Running. `PauseResume` toggles only between Running and
    /// Paused, and `Stop` moves it to Stopped.
    /// </summary>
    private State currentState = State.Uninitialized;
    /// <summary>
    /// A null value means nothing is pending. `RecordChanges` merges new changes in, and the value
    /// is cleared whenever it is executed or retrieved.
    /// </summary>
    private AccumulatedChanges? recordedChanges;
    /// <summary>
    /// Holds every element id touched by any change since the last `OnIdling`. `OnIdling` and a
    /// view switch clear it, and `OnDocumentChanged` reads it back when a transaction is redone.
    /// </summary>
    private readonly HashSet<ElementId> changesSinceLastIdle = [];

    /// <summary>
    /// Baseline for `PollMassDisplay`. A difference from this value means visibilities must be
    /// re-exported.
    /// </summary>
    private MassDisplayTemporaryOverrideType lastMassDisplayTemporaryOverride;
    /// <summary>
    /// Holds the flag last reported by the idle poll, so `PushSyncEnabled` is sent only when the
    /// flag switches.
    /// </summary>
    private bool lastCameraSyncEnabled;
    /// <summary>
    /// Compared with `!=` in `SyncCameraPosition`, so an unchanged camera is not sent again.
    /// </summary>
    private Camera? lastSyncedCamera;
    /// <summary>
    /// Set when the view switches while not running, so the first running idle can force a camera
    /// send.
    /// </summary>
    private bool viewSwitchedWhilePaused;

    /// <summary>
    /// These are the scene children from the last export, keyed by scene id. Entries are removed
    /// for modified or removed elements so that only those elements need to be regenerated.
    /// </summary>
    private Dictionary<SceneId, SceneNode> cachedElements = [];
    /// <summary>
    /// After `ResetCache` this always holds the default material. `Export` replaces it with the
    /// materials the export context ends up with.
    /// </summary>
    private Dictionary<SceneMaterialId, MaterialData> cachedMaterials = [];

    public RevitLiveDocument(
        ILoggerFactory loggerFactory,
        ILogger<RevitLiveDocument> logger,
        RevitVersionInformation revitVersion,
        LumionVersionInformation lumionVersion)
    {
        this.loggerFactory = loggerFactory;
        this.logger = logger;

        this.revitVersion = revitVersion;
        this.lumionVersion = lumionVersion;
    }

    public required UIDocument UiDocument { get; init; }
    public Document Document => UiDocument.Document;
    public required string Name { get; init; }

    public required MaterialExporter MaterialExporter { get; init; }
    public required LightExporter LightExporter { get; init; }
    public required CameraExporter CameraExporter { get; init; }
    public required SunPositionExporter SunPositionExporter { get; init; }
    public required ILiveSyncTarget LiveSyncConnector { get; init; }

    public LiveSyncConnectionType ConnectionType { get; init; }
    public DocumentCoordinateSystem CoordinateSystem { get; init; }

    public bool CameraSyncEnabled { get; set; }

    public required View3D View
    {
        get
        {
            // `currentView` is only null if the required initializer was skipped, so the
            // null-forgiving operator relies on `View` always being set at construction.
            if (currentView!.IsValidObject)
                return currentView;

            var restoredView = (View3D)Document.GetElement(currentViewUniqueId!);
            if (restoredView != null)
            {
                currentView = restoredView;
                return restoredView;
            }

            // Returns null when the view element no longer exists. `OnIdling`, `OnDocumentChanged`
            // and `OnViewActivated` test for this case.
            return null!;
        }
        // Sets the object and its unique id together, so the recovery path in the getter always
        // looks up the view currently in use.
        [param: DisallowNull] set
        {
            currentView = value;
            currentViewUniqueId = value.UniqueId;
        }
    }

    public bool IsCloseRequested => LiveSyncConnector.IsCloseRequested();

    public DynamicRevitUiState GetUiState()
    {
        // Running and Paused map to their Axogram variants when `ConnectionType` is Axogram.
        // Uninitialized and Stopped both report Stop.
        LiveSyncState GetState()
        {
            return currentState switch
            {
                State.Running => ConnectionType == LiveSyncConnectionType.Axogram
                    ? LiveSyncState.PlayAxogram
                    : LiveSyncState.Play,
                State.Paused => ConnectionType == LiveSyncConnectionType.Axogram
                    ? LiveSyncState.PauseAxogram
                    : LiveSyncState.Pause,
                _ => LiveSyncState.Stop,
            };
        }
        // Camera sync is offered only when the UI document is valid and its active view is 3D. For
        // a LumionPro connection, that view must also be perspective.
        bool IsCameraSyncAvailable()
        {
            if (!UiDocument.IsValidObject)
                return false;
            if (UiDocument.ActiveView is not View3D view)
                return false;
            if (ConnectionType == LiveSyncConnectionType.LumionPro && !view.IsPerspective)
                return false;
            return true;
        }

        return new DynamicRevitUiState
        {
            State = GetState(),
            CameraSyncEnabled = CameraSyncEnabled,
            CameraSyncAvailable = IsCameraSyncAvailable()
        };
    }

    /// <summary>
    /// Resets the caches first, so that the export starts with only the default material. The mass
    /// display baseline is taken here so that the first idle poll sees no change. The stats time
    /// covers the export, the camera send and the vertex count, and the scene push is not awaited.
    /// </summary>
    public void Initialize(string modelName)
    {
        var perfClock = Stopwatch.StartNew();

        ResetCache();

        var (scene, materials) = Export();
        var sunPosition = SunPositionExporter.ExportSun(View, CoordinateSystem);

        logger.LogInformation($"Export finished, took {perfClock.ElapsedMilliseconds} ms");
        currentState = State.Running;

        SyncCameraPosition();
        LiveSyncConnector.PushSyncEnabled(CameraSyncEnabled);

        lastMassDisplayTemporaryOverride = Document.MassDisplayTemporaryOverride;

        int vertexCount = CountVertices(scene);
        SendStats(perfClock.ElapsedMilliseconds, modelName, vertexCount);

        LiveSyncConnector.PushAsync(scene, materials, sunPosition).FireAndForget();
    }

    /// <summary>
    /// The default material is put back after clearing, so every export context starts with it
    /// available.
    /// </summary>
    private void ResetCache()
    {
        cachedElements.Clear();
        cachedMaterials.Clear();
        cachedMaterials[MaterialExporter.DefaultMaterialId] = MaterialExporter.DefaultMaterial;
    }

    /// <summary>
    /// Gives `ExportContext` the current caches, runs Revit's `CustomExporter` over `View`, then
    /// stores the resulting children and materials as the new caches. The next incremental pass
    /// depends on these stored caches.
    /// </summary>
    private (SceneNode Scene, Dictionary<SceneMaterialId, MaterialData> Materials) Export()
    {
        var document = Document;
        var context = new ExportContext(
            loggerFactory.CreateLogger<ExportContext>(),
            document,
            MaterialExporter,
            LightExporter,
            cachedElements,
            cachedMaterials,
            CoordinateSystem);

        // The export includes geometry, stops on the first error, and leaves out 2D annotation
        // objects and pattern lines.
        var exporter = new CustomExporter(document, context)
        {
            IncludeGeometricObjects = true,
            ShouldStopOnError = true,
            Export2DIncludingAnnotationObjects = false,
            Export2DGeometricObjectsIncludingPatternLines = false,
        };

        exporter.Export(View);

        var scene = context.GetScene();
        cachedElements = scene.Children;
        cachedMaterials = context.CachedMaterials;

        return (scene, cachedMaterials);
    }

    /// <summary>
    /// Reads the camera from the open UI view that shows this view when there is one, and from the
    /// view element otherwise. It then converts the camera with the project transform. Returns true
    /// only if a camera was actually sent: a null conversion result sends nothing, and an unchanged
    /// camera is sent only when `force` is set.
    /// </summary>
    private bool SyncCameraPosition(bool force = false)
    {
        var view = View;
        var projectTransform = ExportContext.GetProjectTransform(Document, CoordinateSystem);

        var uiView = UiDocument.GetOpenUIViews().SingleOrDefault(x => x.ViewId == view.Id);
        var currentCamera = uiView != null
            ? CameraExporter.ReadFromView(view.Document, uiView)
            : CameraExporter.ReadFromView(view);

        var camera = CameraExporter.ToLumionCoordinateSystem(currentCamera, projectTransform);
        if (camera == null)
            return false;

        if (force || camera != lastSyncedCamera)
        {
            LiveSyncConnector.SendCamera(camera, view.Name);
            lastSyncedCamera = camera;
            return true;
        }

        return false;

    }

    /// <summary>
    /// A second call returns early, so the connector is disposed only once.
    /// </summary>
    public void Stop()
    {
        if (currentState == State.Stopped)
            return;

        LiveSyncConnector.Dispose();
        currentState = State.Stopped;
    }

    /// <summary>
    /// Uninitialized and Stopped are left as they are, so a stopped session cannot be resumed here.
    /// </summary>
    public void PauseResume()
    {
        switch (currentState)
        {
            case State.Running:
                currentState = State.Paused;
                break;
            case State.Paused:
                currentState = State.Running;
                break;
        }
    }

    /// <summary>
    /// Reacts only to a switch to a different 3D view. Pending changes are dropped because a full
    /// re-export (Everything) covers them. When running, the export and a forced camera send happen
    /// immediately.
    /// </summary>
    public void OnViewActivated(object sender, ViewActivatedEventArgs e)
    {
        if (e.CurrentActiveView is View3D nextView &&
            nextView.Id != View?.Id)
        {
            recordedChanges = null;
            changesSinceLastIdle.Clear();
            View = nextView;
            if (currentState != State.Running)
            {
                // Paused: the new view and its camera are sent at the first idle after the resume
                RecordChanges(AccumulatedChanges.Everything);
                viewSwitchedWhilePaused = true;
                return;
            }
            ExecuteChanges(AccumulatedChanges.Everything);
            SyncCameraPosition(force: true);
        }
    }

    /// <summary>
    /// The set of touched ids is cleared before the state check, so it always covers one idle
    /// period. When not running, `recordedChanges` stays pending until the session resumes.
    /// </summary>
    public void OnIdling(object sender, IdlingEventArgs e)
    {
        changesSinceLastIdle.Clear();

        if (currentState != State.Running)
            return;

        var view = View;

        // Syncs only while the synced view is the active one. A camera move triggers a sun-only
        // push, with null scene and materials, when the sun depends on the view. Turning sync off
        // is reported even when another view is active.
        void PollCamera()
        {
            if (CameraSyncEnabled)
            {
                if (UiDocument.ActiveView?.Id == view.Id)
                {
                    if (SyncCameraPosition() && SunPositionExporter.HasViewDependentSunPosition(view))
                    {
                        var sunPosition = SunPositionExporter.ExportSun(view, CoordinateSystem);
                        LiveSyncConnector.PushAsync(null, null, sunPosition).FireAndForget();
                    }

                    if (!lastCameraSyncEnabled)
                    {
                        lastCameraSyncEnabled = true;
                        LiveSyncConnector.PushSyncEnabled(true);
                    }
                }
            }
            else if (lastCameraSyncEnabled)
            {
                lastCameraSyncEnabled = false;
                LiveSyncConnector.PushSyncEnabled(false);
            }
        }

        // A changed mass display override is recorded as a visibility change.
        // `ExecuteRecordedChanges` applies it in the same idle call.
        void PollMassDisplay()
        {
            var currentMassDisplay = Document.MassDisplayTemporaryOverride;
            if (currentMassDisplay != lastMassDisplayTemporaryOverride)
            {
                lastMassDisplayTemporaryOverride = currentMassDisplay;
                RecordChanges(AccumulatedChanges.Visibilities);
            }
        }

        void ExecuteRecordedChanges()
        {
            if (recordedChanges != null)
            {
                ExecuteChanges(recordedChanges);
                recordedChanges = null;
            }
        }

        if (view == null)
            return;

        // The forced send comes before `PollCamera`, so the camera of the view switched to while
        // paused is sent even if the camera has not moved since.
        if (viewSwitchedWhilePaused)
        {
            viewSwitchedWhilePaused = false;
            SyncCameraPosition(force: true);
        }
        PollCamera();
        PollMassDisplay();
        ExecuteRecordedChanges();
    }

    /// <summary>
    /// Changes are recorded in every state, so edits made while paused are applied after resuming.
    /// </summary>
    public void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
    {
        var changes = CreateChanges(e);

        // Remember changes until next idle moment, will be applied then
        RecordChanges(changes);

        // On a redo, every id touched since the last idle is merged in as modified. This includes
        // ids that this or an earlier event reported as added or removed. Those elements are then
        // re-exported rather than handled only by their reported category.
        if (e.Operation == UndoOperation.TransactionRedone && changesSinceLastIdle.Count > 0)
        {
            recordedChanges = AccumulatedChanges.Combine(
                recordedChanges,
                new AccumulatedChanges
                {
                    AddedElementIds = [],
                    ModifiedElementIds = changesSinceLastIdle,
                    RemovedElementIds = [],
                });
        }

        // Don't update if no view yet
        var view = View;
        if (view == null)
            return;

        if (currentState == State.Running)
        {
            // Only committed transactions made while the synced view is active are applied at
            // once. Undo, redo and other operations wait for the next idle.
            if (e.Operation == UndoOperation.TransactionCommitted)
            {
                if (UiDocument.ActiveView?.Id == view.Id)
                {
                    ExecuteChanges(RetrieveRecordedChanges());
                }
            }
        }
    }

    /// <summary>
    /// Requests a full re-export at the next idle while running.
    /// </summary>
    public void OnReloadedLatest()
    {
        RecordChanges(AccumulatedChanges.Everything);
    }

    /// <summary>
    /// Deleted ids go into `RemovedElementIds`. Each set is materialized because the event args are
    /// only valid during the event.
    /// </summary>
    private static AccumulatedChanges CreateChanges(DocumentChangedEventArgs args)
    {
        return new AccumulatedChanges
        {
            AddedElementIds = args.GetAddedElementIds().ToHashSet(),
            ModifiedElementIds = args.GetModifiedElementIds().ToHashSet(),
            RemovedElementIds = args.GetDeletedElementIds().ToHashSet(),
        };
    }

    /// <summary>
    /// `MemberNotNull` lets callers such as `OnDocumentChanged` rely on `recordedChanges` being
    /// non-null afterwards.
    /// </summary>
    [MemberNotNull(nameof(recordedChanges))]
    private void RecordChanges(AccumulatedChanges changes)
    {
        if (recordedChanges != null)
            recordedChanges = AccumulatedChanges.Combine(recordedChanges, changes);
        else
            recordedChanges = changes;

        changesSinceLastIdle.UnionWith(changes.AddedElementIds);
        changesSinceLastIdle.UnionWith(changes.ModifiedElementIds);
        changesSinceLastIdle.UnionWith(changes.RemovedElementIds);
    }

    /// <summary>
    /// Hands over and clears the pending changes. When nothing is pending it returns an empty set.
    /// For an empty set, `ExecuteChanges` finds no candidates and pushes the scene rebuilt from the
    /// cache.
    /// </summary>
    private AccumulatedChanges RetrieveRecordedChanges()
    {
        if (recordedChanges != null)
        {
            var changes = recordedChanges;
            recordedChanges = null;
            return changes;
        }

        return new()
        {
            AddedElementIds = [],
            ModifiedElementIds = [],
            RemovedElementIds = [],
        };
    }

    /// <summary>
    /// A modification to the view element itself is widened to Everything, which resets the caches
    /// and forces a full export. The sun position is exported and pushed again with every scene.
    /// </summary>
    private void ExecuteChanges(AccumulatedChanges changes)
    {
        var clock = Stopwatch.StartNew();

        if (changes.ModifiedElementIds.Contains(View.Id))
            changes = AccumulatedChanges.Everything;

        SceneNode scene;
        Dictionary<SceneMaterialId, MaterialData> materials;

        if (changes.EverythingMightHaveChanged)
        {
            ResetCache();
        }
        else
        {
            // The design option and decal passes run before the cache pruning. Any elements they
            // add as modified therefore also lose their cached entries and are regenerated.
            changes = ApplyDesignOptionChanges(changes);
            changes = ApplyDecalChanges(changes);

            // Remove cached instances that will be regenerated
            foreach (var modifiedElementId in changes.ModifiedElementIds)
            {
                cachedElements.Remove(new ElementSceneId { Id = modifiedElementId.Value() });
            }
        }

        (scene, materials) = ExportInternal();
        var sunPosition = SunPositionExporter.ExportSun(View, CoordinateSystem);
        LiveSyncConnector.PushAsync(scene, materials, sunPosition).FireAndForget();

        (SceneNode Scene, Dictionary<SceneMaterialId, MaterialData> Materials) ExportInternal()
        {
            // The cache shortcut is only considered when neither the everything flag nor the
            // visibility flag is set. Any other case falls through to a full `Export` over the
            // pruned caches.
            if (!changes.EverythingMightHaveChanged && !changes.VisibilitiesMightHaveChanged)
            {
                foreach (var id in changes.ModifiedElementIds)
                {
                    var element = Document.GetElement(id);

                    // Update modified materials
                    if (element is Material material)
                    {
                        var materialId = new SceneMaterialId { Id = material.Id.Value(), LinkId = ElementId.InvalidElementId.Value() };
                        // A material is reloaded only if it was already cached, so materials that
                        // no exported element has used yet are not loaded here. A missing
                        // appearance element passes a null rendering asset to
                        // `LoadAppearanceMaterial`.
                        if (cachedMaterials.Remove(materialId))
                        {
                            var appearance = (AppearanceAssetElement)Document.GetElement(material.AppearanceAssetId);
                            if (logger.IsEnabled(LogLevel.Trace))
                            {
                                logger.LogTrace(
                                    "Reload Material {name}: {appearance}",
                                    material.Name,
                                    appearance?.GetRenderingAsset().Dump());
                            }
                            cachedMaterials[materialId] = MaterialExporter.LoadAppearanceMaterial(
                                appearance?.GetRenderingAsset(),
                                material,
                                Document);
                        }
                    }

                    // Update modified decal materials
                    if (element is ElementType elementType && IsDecal(elementType))
                    {
                        var materialId = new SceneMaterialId { Id = elementType.Id.Value(), LinkId = ElementId.InvalidElementId.Value() };
                        cachedMaterials.Remove(materialId);
                    }
                }

                var candidates = changes.AddedElementIds
                    .Concat(changes.ModifiedElementIds)
                    .ToArray();

                // Removed ids are not candidates because those elements no longer exist. For
                // example, a delete-only change gives no candidates, so the removed ids are
                // dropped from the cache and the root is rebuilt without them.
                var anyChangesInCurrentView = GetElementsInView(View.Id, candidates).Count > 0;
                if (!anyChangesInCurrentView)
                {
                    logger.LogInformation(
                        $"Skipping export, all data available, took {clock.ElapsedMilliseconds} ms");

                    // We can assume visbilities haven't changed since there have been no modifications in this view
                    foreach (var id in changes.ModifiedElementIds
                        .Concat(changes.RemovedElementIds))
                    {
                        cachedElements.Remove(new ElementSceneId { Id = id.Value() });
                    }
                    // With row-vector multiplication this matrix keeps X and swaps Y with Z. In
                    // the root transform it is applied after the project transform and the scale.
                    var flipAxis = new Matrix4x4(
                        1f, 0f, 0f, 0f,
                        0f, 0f, 1f, 0f,
                        0f, 1f, 0f, 0f,
                        0f, 0f, 0f, 1f);
                    var projectTransform = ExportContext.GetProjectTransform(Document, CoordinateSystem);
                    // Rebuilds the root node by hand from the remaining cached children instead of
                    // running the exporter.
                    var scene = new SceneNode
                    {
                        Id = new SpecialSceneId { Name = "Root" },
                        Transform = projectTransform * Matrix4x4.CreateScale(RevitCoordinateSystem.ScaleFactor) * flipAxis
                    };
                    foreach (var entry in cachedElements)
                        scene.Children.Add(entry.Key, entry.Value);
                    return (scene, cachedMaterials);
                }
            }

            var exported = Export();
            logger.LogInformation(
                $"Incremental export finished, took {clock.ElapsedMilliseconds} ms");

            return exported;
        }
    }

    /// <summary>
    /// Empty candidates return at once. An open UI view filters just the candidates by visibility.
    /// Other views collect every non-type element in the view and intersect with the candidates, so
    /// in that path modified element types never count as visible.
    /// </summary>
    private ICollection<ElementId> GetElementsInView(ElementId viewId, ElementId[] candidates)
    {
        if (candidates.Length == 0)
        {
            return [];
        }

        bool isUiView = UiDocument.GetOpenUIViews().Any(x => x.ViewId == viewId);
        if (isUiView)
        {
            // UI views can deal with filtering by given IDs nicely
            return new FilteredElementCollector(Document, candidates)
                .WherePasses(new VisibleInViewFilter(Document, viewId))
                .ToElementIds();
        }

        // VisibleInViewFilter + Intersect doesn't seem to work on all Revit versions, so this hack is a workaround
        return new FilteredElementCollector(Document, viewId)
                .WhereElementIsNotElementType()
                .ToElementIds()
                .Intersect(candidates)
                .ToList();
    }

    /// <summary>
    /// A modified `DesignOption` adds the visibility flag. That flag makes `ExecuteChanges` skip
    /// the cache shortcut and run a full `Export`.
    /// </summary>
    private AccumulatedChanges ApplyDesignOptionChanges(AccumulatedChanges changes)
    {
        if (changes.ModifiedElementIds.Count > 0)
        {
            var anyNewDesignOption = new FilteredElementCollector(Document, changes.ModifiedElementIds)
                .OfClass(typeof(DesignOption))
                .Any();

            if (anyNewDesignOption)
            {
                // We need to clear primary design option cache. Just refresh the entire visibility
                return AccumulatedChanges.Combine(changes, AccumulatedChanges.Visibilities);
            }
        }

        return changes;
    }

    /// <summary>
    /// Collects decal element ids to strip from cached nodes: the removed ids, any modified decals,
    /// and decals that depend on a modified type whose material was cached. The decals also serve
    /// as bounding regions, and every element intersecting them is marked modified so it is
    /// re-exported with its decals.
    /// </summary>
    private AccumulatedChanges ApplyDecalChanges(AccumulatedChanges changes)
    {
        var removedElementIds = new HashSet<long>(
            changes.RemovedElementIds.Select(id => id.Value()));
        var affectedParents = new HashSet<Element>();

        foreach (var id in changes.ModifiedElementIds)
        {
            var element = Document.GetElement(id);
            if (element != null)
            {
                if (IsDecal(element))
                {
                    removedElementIds.Add(id.Value());
                    affectedParents.Add(element);
                }

                // Clear any decal parents of modified parameters
                if (element is ElementType elementType)
                {
                    // Removing the type's material here also means the later decal-type removal in
                    // `ExportInternal` finds nothing. Dependents are only walked when a cached
                    // material was actually dropped.
                    if (cachedMaterials.Remove(new SceneMaterialId() { Id = elementType.Id.Value(), LinkId = ElementId.InvalidElementId.Value() }))
                    {
                        foreach (var dependentId in elementType.GetDependentElements(null))
                        {
                            var dependentElement = Document.GetElement(dependentId)!;
                            if (IsDecal(dependentElement))
                            {
                                removedElementIds.Add(dependentId.Value());
                                affectedParents.Add(dependentElement);
                            }
                        }
                    }
                }
            }
        }

        foreach (var id in changes.AddedElementIds)
        {
            var element = Document.GetElement(id);
            if (element != null && IsDecal(element))
            {
                affectedParents.Add(element);
            }
        }

        if (removedElementIds.Count > 0)
        {
            // `ToList` takes a snapshot, so assigning back into `cachedElements` does not change
            // the dictionary while it is being enumerated.
            foreach (var kvp in cachedElements.ToList())
            {
                cachedElements[kvp.Key] = kvp.Value.WithDecalsRemoved(removedElementIds);
            }
        }

        if (affectedParents.Count > 0)
        {
            var filters = new List<ElementFilter>();
            foreach (var parent in affectedParents)
            {
                // A null view argument asks for the model bounding box of the decal element.
                var boundingBox = parent.get_BoundingBox(null);
                var outline = new Outline(boundingBox.Min, boundingBox.Max);

                // Due to 2 ft limit on bounding box fudge factor, we need a separate filter for each parent
                filters.Add(new BoundingBoxIntersectsFilter(outline));
            }

            // Any element whose bounding box meets any decal's box passes the OR filter. For
            // example, two decals in separate rooms yield two filters, and elements near either
            // decal are marked modified.
            var allAffectedElements = new FilteredElementCollector(Document)
                .WherePasses(new LogicalOrFilter(filters))
                .ToElementIds();

            changes = AccumulatedChanges.Combine(changes, new AccumulatedChanges { AddedElementIds = [], ModifiedElementIds = [.. allAffectedElements], RemovedElementIds = [] });
        }

        return changes;
    }

    /// <summary>
    /// Counts as a decal only when the decal parameter exists and holds a value.
    /// </summary>
    private bool IsDecal(Element element)
    {
        var decalParameter = element.get_Parameter(BuiltInParameter.ELEM_FROM_DECAL);
        return decalParameter != null && decalParameter.HasValue;
    }

    /// <summary>
    /// For types, the decal parameter only needs to be present; its value is not checked.
    /// </summary>
    private bool IsDecal(ElementType elementType)
    {
        foreach (var parameter in elementType.Parameters.OfType<Parameter>())
        {
            if (parameter.Id.Value() == (long)BuiltInParameter.ELEM_FROM_DECAL)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only the hash of the file name is sent, not the name itself. Times are in milliseconds, and
    /// camera sync is sent as 1 or 0.
    /// </summary>
    private void SendStats(long initTime, string fileName, int vertexCount)
    {
        Dictionary<string, dynamic> stats = new()
        {
            { "tool_name", "Revit" },
            { "tool_version", revitVersion.RevitNumber },
            { "format", "LSE" },
            { "plugin_version", lumionVersion.AssemblyBuildVersion },
            { "file_name_crc", fileName.HashString() },
            { "vertex_count", vertexCount },
            { "time", initTime },
            { "camera_sync", CameraSyncEnabled ? 1 : 0 }
        };

        LiveSyncConnector.SendStats(stats);
    }

    private enum State
    {
        Uninitialized,
        Running,
        Paused,
        Stopped
    }

    /// <summary>
    /// Sums mesh point counts recursively over child nodes and content. Non-mesh instances add
    /// nothing. For example, a root whose one child holds two meshes of 4 and 6 points gives 10.
    /// </summary>
    private static int CountVertices(SceneNode node)
    {
        int count = 0;

        foreach (var child in node.Children.Values)
            count += CountVertices(child);

        foreach (var instance in node.Content)
        {
            if (instance is MeshInstance meshInstance)
                count += meshInstance.Geometry.Points.Length;
        }

        return count;
    }
}
