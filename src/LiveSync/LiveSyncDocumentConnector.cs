using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ElraLor.Abstractions.Files;
using ElraLor.LiveSync.Revit.Export.Materials;
using ElraLor.LiveSync.Revit.Model;
using ElraLor.LiveSync.Revit.Threading;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using RevitMaterialAppearance = ElraLor.LiveSync.Revit.Export.Materials.MaterialAppearance;
using LiveSyncNET;

namespace ElraLor.LiveSync.Revit.LiveSync;

/// <summary>
/// A one-directional connector path Revit->LiveSync.
/// Any time one of the <see cref="Send(SceneNode, Dictionary{SceneMaterialId, MaterialData}, SunPosition)"/> is called the changes get sent via live sync.
/// </summary>
public class LiveSyncDocumentConnector : ILiveSyncTarget, IDisposable
{
    /// <summary>
    /// A helper class to represent a queued sync action.
    /// </summary>
    private class PendingChange
    {
        public required SceneNode RootNode { get; init; }
        public required Dictionary<SceneMaterialId, MaterialData> Materials { get; init; }
        public SunPosition SunPosition { get; init; }
        public required TaskCompletionSource<object?> Completion { get; init; }

        /// <summary>
        /// Combines two changes into one.
        /// Since each change has the full state available,
        /// combining is as simple as taking the latest or any futher non-null value of all salient fields.
        /// </summary>
        /// <param name="first">An earlier change which contains all necessary data.</param>
        /// <param name="second">A later change which contains some updates or nothing.</param>
        /// <returns>A single change reflecting all necessary data.</returns>
        public static PendingChange Combine(PendingChange first, PendingChange second)
        {
            return new PendingChange
            {
                RootNode = second.RootNode ?? first.RootNode,
                Materials = second.Materials ?? first.Materials,
                SunPosition = second.SunPosition ?? first.SunPosition,
                Completion = second.Completion,
            };
        }
    }

    /// <summary>
    /// How the materials are going to be exported.
    /// See <see cref="EnableMaterialGrouping"/>.
    /// </summary>
    private readonly struct MaterialGrouping
    {
        public required bool UseFullName { get; init; }
        public required SceneMaterialId ReferenceMaterial { get; init; }
    }

    /// <summary>
    /// Used to manage the lifetime of a single textured material realized by this connector.
    /// This includes both the ordinary mesh for the material, and possibly another one to display the edges.
    /// </summary>
    private class MaterialUsage
    {
        /// <summary>
        /// Mesh used to display triangle faces of the original material.
        /// </summary>
        public required PaintedMesh FaceMesh { get; set; }
        /// <summary>
        /// Mesh used to display triangle edges of the original material.
        /// </summary>
        public required PaintedMesh? EdgeMesh { get; set; }
        public required List<(MeshGeometry mesh, Matrix4x4 transform)> Geometry { get; init; }
    }

    /// <summary>
    /// A representation of the mesh that is being rendered on a material.
    /// It includes the material itself, as well as the texture dependencies, which in turn have their own lifetime management.
    /// </summary>
    private class PaintedMesh
    {
        /// <summary>
        /// A representation of the original color/texture parameters for the material.
        /// </summary>
        public required MaterialData Material { get; init; }
        /// <summary>
        /// The actual live sync asset for the material.
        /// </summary>
        public required LiveSyncNET.MaterialAsset MaterialAsset { get; init; }
        /// <summary>
        /// The live sync asset representing the material as shared with other clients.
        /// </summary>
        public required LiveSyncNET.MaterialWriter MaterialWriter { get; init; }
        /// <summary>
        /// An collection of textures being used by the material.
        /// By keeping them here we retain the references to them, and when this object is discarded, these references are also released.
        /// </summary>
        public MeshWriter? MeshWriter { get; set; }
        public required TextureImageDeclaration[] TextureTokens { get; init; }
    }

    public required DocumentWriter Document { get; init; }

    private readonly ILogger<LiveSyncDocumentConnector> logger;
    private readonly IFileProvider fileProvider;
    private IActApp actApp;

    private readonly object lockObject = new object();
    private readonly BlockingCollection<PendingChange> pending = new();

    /// <summary>
    /// Records material usages, for reuse and lifetime management.
    /// </summary>
    private readonly Dictionary<SceneMaterialId, MaterialUsage> usedMaterials = new();
    /// <summary>
    /// Records texture usages, for reuse and lifetime management.
    /// </summary>
    private readonly Dictionary<TextureImageDeclaration, TextureEntry> usedTextures = new();

    /// <summary>
    /// A tracked object for each scene content representing a light.
    /// It keeps track of the configuration of the light, as well as the live sync writer instance representing it.
    /// </summary>
    private readonly Dictionary<ContentDescriptor, (LightData data, Matrix4x4 transform, LightWriter writer)> usedLights = new();

    private EnvironmentWriter? environment;
    private SunPosition? lastSunPosition;

    public bool ExportEdges { get; set; }
    public bool SkipInteriorDetails { get; set; }
    public bool EnableMaterialGrouping { get; set; }

    public LiveSyncDocumentConnector(ILogger<LiveSyncDocumentConnector> logger, IFileProvider fileProvider, IActApp actApp)
    {
        this.logger = logger;
        this.fileProvider = fileProvider;
        this.actApp = actApp;
    }

    // Enqueues a full sync request and return a task that will be
    // marked as complete when the current one is done.
    // Only the latest pending request gets completed and others
    // are discarded if the last request has not been imported yet.
    public Task PushAsync(SceneNode rootNode, Dictionary<SceneMaterialId, MaterialData> materials, SunPosition? sunPosition)
    {
        var completion = new TaskCompletionSource<object?>();
        var change = new PendingChange()
        {
            RootNode = rootNode,
            Materials = materials,
            SunPosition = sunPosition,
            Completion = completion,
        };
        pending.Add(change);

        Task.Run(SendPushedChanges).FireAndForget((exception) =>
        {
            logger.LogError(exception, "Upload failed");
        });
        return completion.Task;
    }

    /// <summary>
    /// Due to the nature of LiveSync, any change in the Revit model that had been pushed to the iLumionSync model
    /// (i.e. an instance deletion, new mesh added or removed, etc.) results in this LiveSync realizer setting a new model on the iLumionSync side.
    /// Until the iLumionSync model has timeout to load, iLumionSync does not import these setup calls from the iLumionSync model.
    ///
    /// However, multiple pushes might succeed on this LiveSync side due to its asychronous nature, as it isn't aware
    /// whether said iLumionSync model was procesed. This method ensures that only the most recent setup (being the most up-to-date)
    /// is actually processed by the iLumionSync.
    /// </summary>
    private void SendPushedChanges(){
        ExceptionLogger.SetInsideLumionCode(); // reusing exception handler provided by iLumion SDK
        lock (lockObject)
        {
            if (!pending.TryTake(out PendingChange? change)){
                // if the deletions are detected simultaneously and their fire times are matching,
                // then the first one deletes everything AND sets already a new model, so the second one
                // can be safely skipped as the work has been already done by the first one.
                return;
            }

            while (pending.TryTake(out PendingChange? next))
            {
                logger.LogInformation("Full sync skipped");
                change.Completion.SetCanceled();
                change = PendingChange.Combine(change, next);
            }

            var stopWatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                Send(change.RootNode, change.Materials, change.SunPosition);
                logger.LogInformation("Full sync achieved, took {ElapsedMilliseconds} ms", stopWatch.ElapsedMilliseconds);
                change.Completion.SetResult(null);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Full sync failed");
                change.Completion.SetException(exception);
            }
        }
    }


    public void Send(SceneNode rootNode, Dictionary<SceneMaterialId, MaterialData>? materials, SunPosition? sunPosition)
    {
        bool sentSomething = false;

        if (sunPosition != null && sunPosition != lastSunPosition)
        {
            sentSomething = true;
            SendSun(sunPosition);
            lastSunPosition = sunPosition;
        }

        if (rootNode != null && materials != null)
        {
            sentSomething = true;

            CollectSceneContent(rootNode, out var meshes, out var lights);

            var materialGroups = GetMaterialGroups(materials);
            var changedMaterials = UpdateMaterials(materials, materialGroups);

            var nonEmptyMaterials = new HashSet<SceneMaterialId>();
            foreach (var matMeshes in meshes.GroupBy(x => materialGroups[x.instance.MaterialId].ReferenceMaterial))
            {
                nonEmptyMaterials.Add(matMeshes.Key);
                UpdateMaterialMesh(matMeshes.Key, changedMaterials, matMeshes.ToArray());
            }
            UpdateEmptyMaterials(nonEmptyMaterials); // we also need to update those materials that were made empty

            UpdateLights(lights);
        }

        if (sentSomething)
        {
            Document.Push();
            Document.InitComplete();
        }
    }

    public void SendCamera(Camera camera, string name)
    {
        var cameraAsset = LiveSyncWriter.WriteCamera(camera);
        cameraAsset.Name = name; //set name on Asset instead of CameraWriter so name gets exported to scene file
        Document.PushCamera(cameraAsset);
    }

    public void SendSun(SunPosition sunPosition)
    {
        (environment ??= Document.CreateEnvironmentElement())
            .SetEnvironment(LiveSyncWriter.WriteSun(sunPosition));
    }

    public void PushSyncEnabled(bool isEnabled)
    {
        Document.PushSyncEnabled(isEnabled ? (uint)1 : 0);
    }

    public void SendStats(Dictionary<string, object> stats)
    {
        var statsWriter = Document.GetStatsElement();
        if (statsWriter is not null)
        {
            foreach (var keyValue in stats)
            {
                switch (keyValue.Value)
                {
                    case string s:
                        statsWriter.SetStat(keyValue.Key, s);
                        break;
                    case int n:
                        statsWriter.SetStat(keyValue.Key, (long)n);
                        break;
                    case long n:
                        statsWriter.SetStat(keyValue.Key, n);
                        break;
                    case ulong n:
                        statsWriter.SetStat(keyValue.Key, n);
                        break;
                    case null:
                        break;
                    default:
                        string? value = keyValue.Value.ToString();
                        if (value is not null)
                        {
                            statsWriter.SetStat(keyValue.Key, value);
                        }
                        break;
                }
            }
        }
    }

    public bool IsCloseRequested()
    {
        return Document.IsCloseRequested();
    }

    public void Dispose()
    {
        lock (usedTextures)
        {
            foreach (var texture in usedTextures.Values)
            {
                Document.DeleteElement(texture.Writer);
                texture.Asset.Dispose();
            }
            usedTextures.Clear();
        }

        LiveSyncNET.DocumentCreator.DeleteDocument(Document.DocumentId);
        Document.Dispose();
        actApp.BroadcastAppNotify(Notification.RelevantLiveSyncConnected, 0);
    }

    private void CollectSceneContent(SceneNode node, out List<(MeshInstance instance, Matrix4x4 transform)> meshes, out List<(ContentDescriptor descriptor, LightData light, Matrix4x4 transform, string persistentId)> lights)
    {
        meshes = new List<(MeshInstance instance, Matrix4x4 transform)>();
        lights = new List<(ContentDescriptor descriptor, LightData light, Matrix4x4 transform, string persistentId)>();
        FillSceneContent(node, new ScenePath(node.Id, null), Matrix4x4.Identity, meshes, lights);
    }

    private void FillSceneContent(SceneNode node, ScenePath path, Matrix4x4 transform, List<(MeshInstance instance, Matrix4x4 transform)> meshes, List<(ContentDescriptor descriptor, LightData light, Matrix4x4 transform, string persistentId)> lights)
    {
        if (SkipInteriorDetails && node.Category == RelevantCategory.Interior)
        {
            // NOTE: Exported separately from the main model
            return;
        }

        transform = node.Transform * transform;

        for (int contentIndex = 0; contentIndex < node.Content.Count; contentIndex++)
        {
            SceneContent content = node.Content[contentIndex];
            if (content is MeshInstance meshInstance)
            {
                meshes.Add((meshInstance, transform));
            }

            if (content is LightInstance light)
            {
                var descriptor = new ContentDescriptor
                {
                    Path = path,
                    ContentIndex = contentIndex,
                };
                lights.Add((descriptor, light.Light, light.Transform * transform, light.PersistentId));
            }
        }

        foreach (var item in node.Children)
        {
            FillSceneContent(item.Value, new ScenePath(item.Key, path), transform, meshes, lights);
        }
    }

    /// <summary>
    /// A record type representing the unique location of a scene content item.
    /// </summary>
    /// <param name="Path">The path of the scene node containg the content.</param>
    /// <param name="ContentIndex">The index of the content type in the node content list.</param>
    private readonly record struct ContentDescriptor
    {
        public required ScenePath Path { get; init; }
        public required int ContentIndex { get; init; }
    }

    /// <summary>
    /// A representation of a reference to a LiveSync texture.
    /// It keeps track of how many materials are using the texture.
    /// </summary>
    private class TextureEntry
    {
        public required TextureAsset Asset { get; init; }
        public required TextureWriter Writer { get; init; }
        public int RefCount { get; set; }
    }

    /// <summary>
    /// Given the engine scene materials, it determines a grouping of material identifiers that resolve to the same asset.
    /// It takes into account the configuration whether or not multiple materials can be grouped into one.
    /// These grouping are done in order to reduce visual artifacts on the client and improve performance.
    /// </summary>
    /// <param name="materials">The set of scene materials.</param>
    /// <returns>A mapping of scene material identifiers to their grouping or material assets.</returns>
    private Dictionary<SceneMaterialId, MaterialGrouping> GetMaterialGroups(Dictionary<SceneMaterialId, MaterialData> materials)
    {
        var groups = new Dictionary<SceneMaterialId, MaterialGrouping>();
        if (!EnableMaterialGrouping)
        {
            foreach (KeyValuePair<SceneMaterialId, MaterialData> material in materials)
            {
                groups[material.Key] = new MaterialGrouping()
                {
                    UseFullName = true,
                    ReferenceMaterial = material.Key,
                };
            }
        }
        else
        {
            // It is enough for materials to share the same name to be grouped together
            foreach (var namedMaterials in materials.GroupBy(x => x.Value.Name))
            {
                // If multiple materials share the name, but have different color parameters,
                // we create more groups for them, using full names
                var namedMaterialsList = namedMaterials.ToList();
                if (namedMaterialsList.Count == 1)
                {
                    var id = namedMaterialsList[0].Key;
                    groups[id] = new MaterialGrouping
                    {
                        UseFullName = false,
                        ReferenceMaterial = id,
                    };
                }
                else
                {
                    var sortedNamedMaterials = namedMaterialsList.OrderBy(x => x.Key.LinkId);
                    var reference = sortedNamedMaterials.First();
                    var referenceId = reference.Key;
                    var referenceAppearance = reference.Value.Appearance;
                    if (namedMaterialsList.All(x => x.Value.Appearance == referenceAppearance))
                    {
                        // All values are in one group, we can use a short name
                        var group = new MaterialGrouping
                        {
                            UseFullName = false,
                            ReferenceMaterial = referenceId,
                        };
                        foreach (var namedMaterial in namedMaterialsList)
                        {
                            groups[namedMaterial.Key] = group;
                        }
                    }
                    else
                    {
                        // Different values, need to use different groups with full names
                        foreach (var namedMaterial in namedMaterialsList)
                        {
                            groups[namedMaterial.Key] = new MaterialGrouping
                            {
                                UseFullName = true,
                                ReferenceMaterial = namedMaterial.Key,
                            };
                        }
                    }
                }
            }
        }
        return groups;
    }

    /// <summary>
    /// Updates the realized materials to match the provided scene materials.
    /// New scene materials are uploaded, changed materials are re-realized, and missing scene materials have their mesh cleared.
    /// </summary>
    /// <param name="materials">A collection of scene materials to be realized.</param>
    /// <param name="materialGroups"></param>
    /// <returns>A subset of all scene materials that are part of the realized collection.</returns>
    private HashSet<SceneMaterialId> UpdateMaterials(Dictionary<SceneMaterialId, MaterialData> materials, Dictionary<SceneMaterialId, MaterialGrouping> materialGroups)
    {
        var changedMaterials = new HashSet<SceneMaterialId>();
        foreach (var pair in materials)
        {
            var group = materialGroups[pair.Key];
            if (group.ReferenceMaterial != pair.Key)
            {
                // One material is responsible for processing the group, we shouldn't do anything
                continue;
            }
            var useFullName = group.UseFullName;

            if (usedMaterials.TryGetValue(pair.Key, out MaterialUsage? materialUsage))
            {
                if (!ReferenceEquals(materialUsage.FaceMesh.Material, pair.Value))
                {
                    UpdateMaterial(materialUsage, pair.Value, useFullName);
                    changedMaterials.Add(pair.Key);
                }
            }
            else
            {
                var edgeMaterial = ExportEdges ? CreateEdgeMaterial(pair.Value) : null;
                usedMaterials[pair.Key] = UploadMaterial(pair.Value, edgeMaterial, useFullName);
            }
        }

        return changedMaterials;
    }

    /// <summary>
    ///  Replaces a material used to display the original material of this entry with a new one.
    /// </summary>
    private void UpdateMaterial(MaterialUsage materialUsage, MaterialData material, bool useFullName)
    {
        var paintedMesh = materialUsage.FaceMesh;

        var textureTokens = new List<TextureImageDeclaration>();
        LiveSyncWriter.WriteMaterial(paintedMesh.MaterialAsset, material, useFullName, texture =>
        {
            var textureEntry = RequestTexture(texture);
            textureTokens.Add(texture);
            return textureEntry.Asset;
        }, fileProvider, logger);
        paintedMesh.MaterialWriter.SetMaterial(paintedMesh.MaterialAsset);

        var newMesh = new PaintedMesh
        {
            Material = material,
            MaterialAsset = paintedMesh.MaterialAsset,
            MaterialWriter = paintedMesh.MaterialWriter,
            MeshWriter = paintedMesh.MeshWriter,
            TextureTokens = textureTokens.ToArray(),
        };
        materialUsage.FaceMesh = newMesh;

        foreach (var item in paintedMesh.TextureTokens)
        {
           ReleaseTexture(item);
        }
    }

    /// <summary>
    /// Uploads the provided materials onto the iLumionSync realtime grouping session.
    /// </summary>
    private MaterialUsage UploadMaterial(MaterialData faceMaterial, MaterialData? edgeMaterial, bool useFullName)
    {
        var faceMesh = UploadMaterial(faceMaterial, useFullName);
        var edgeMesh = edgeMaterial != null ? UploadMaterial(edgeMaterial, useFullName) : null;
        return new MaterialUsage()
        {
            FaceMesh = faceMesh,
            EdgeMesh = edgeMesh,
            Geometry = new()
        };
    }

    /// <summary>
    /// Uploads the provided material onto iLumionSync.
    /// </summary>
    private PaintedMesh UploadMaterial(MaterialData material, bool useFullName)
    {
        var materialAsset = LiveSyncNET.MaterialAsset.Create();
        var textureTokens = new List<TextureImageDeclaration>();
        LiveSyncWriter.WriteMaterial(materialAsset, material, useFullName, texture =>
        {
            var textureEntry = RequestTexture(texture);
            textureTokens.Add(texture);
            return textureEntry.Asset;
        }, fileProvider, logger);
        var materialElement = Document.CreateMaterialElement();
        materialElement.SetMaterial(materialAsset);
        return new PaintedMesh
        {
            Material = material,
            MaterialAsset = materialAsset,
            MaterialWriter = materialElement,
            TextureTokens = textureTokens.ToArray(),
        };
    }

    // Uploads a texture if it wasn't been uploaded before.
    // The asset is kept alive by an armed reference counter.
    private TextureEntry RequestTexture(TextureImageDeclaration request)
    {
        lock (usedTextures)
        {
            if (!usedTextures.TryGetValue(request, out TextureEntry? entry))
            {
                var textureAsset = LiveSyncWriter.WriteTexture(request);
                var textureElement = Document.CreateTextureElement();
                textureElement.SetTexture(textureAsset);

                entry = new TextureEntry
                {
                    Asset = textureAsset,
                    Writer = textureElement,
                };
                usedTextures.Add(request, entry);
            }

            entry.RefCount++;
            return entry;
        }
    }

    // Decrements the reference counter of a texture.
    // If the number of references of a texture hit zero
    // the texture gets removed from the iLumionSync
    // and its texture asset is disposed.
    private void ReleaseTexture(TextureImageDeclaration request)
    {
        if (DecreaseTextureRefCount(request, out TextureEntry? entry))
        {
            Document.DeleteElement(entry.Writer);
            entry.Asset.Dispose();
        }
    }

    private bool DecreaseTextureRefCount(TextureImageDeclaration request, [MaybeNullWhen(false)] out TextureEntry entry)
    {
        lock (usedTextures)
        {
            if (usedTextures.TryGetValue(request, out entry) && --entry.RefCount == 0)
            {
                usedTextures.Remove(request);
                return true;
            }
            return false;
        }
    }

    private static TextureDeclaration? GetPrimaryTexture(RevitMaterialAppearance appearance)
    {
        return appearance.AlbedoMap
            ?? appearance.AlphaMap
            ?? appearance.NormalMap
            ?? appearance.RoughnessMap
            ?? appearance.EmissiveMap
            ?? appearance.DisplacementMap
            ?? appearance.MetalnessMap;
    }

    /// <summary>
    /// Given the face material create a corresponding material used to display the wireframe for this material.
    /// </summary>
    /// <param name="faceMaterial">A material to be later on used to display the triangle faces.</param>
    /// <returns>A material to be later on used to display the triangle edges.</returns>
    private static MaterialData CreateEdgeMaterial(MaterialData faceMaterial)
    {
        return new MaterialData()
        {
            Name = $"Edge material for {faceMaterial.Name}",
            FullName = $"Edge material for {faceMaterial.FullName}",
            Appearance = new RevitMaterialAppearance()
            {
                AlbedoColor = Vector3.Zero,
            },
        };
    }

    private void UpdateEmptyMaterials(HashSet<SceneMaterialId> nonEmptyMaterials)
    {
        foreach (KeyValuePair<SceneMaterialId, MaterialUsage> item in usedMaterials)
        {
            if (!nonEmptyMaterials.Contains(item.Key))
            {
                // No mesh uses this material anymore, so its meshes are cleared
                ClearMaterialMeshes(item.Value);
            }
        }
    }

    private void ClearMaterialMeshes(MaterialUsage materialUsage)
    {
        materialUsage.Geometry.Clear(); // nothing of it is uploaded any more
        ClearMesh(materialUsage.FaceMesh);
        var edgeMesh = materialUsage.EdgeMesh;
        if (edgeMesh != null)
        {
            ClearMesh(edgeMesh);
        }
    }

    private void ClearMesh(PaintedMesh mesh)
    {
        var writer = mesh.MeshWriter;
        if (writer == null)
        {
            return;
        }
        Document.DeleteElement(writer);
        writer.ClearAll();
        writer.Dispose();
        mesh.MeshWriter = null;
    }

    /// <summary>
    /// Uploads the provided mesh instances that use the specified material to LiveSync.
    /// </summary>
    /// <param name="materialId">Identifies which material use.</param>
    /// <param name="changedMaterials">Identifies which material uses have changed wih the current operation.</param>
    /// <param name="matMeshes">Meshes using the material.</param>
    private void UpdateMaterialMesh(SceneMaterialId materialId, HashSet<SceneMaterialId> changedMaterials, (MeshInstance instance, Matrix4x4 transform)[] matMeshes)
    {
        MaterialUsage materialUsage = usedMaterials[materialId];

        var uvTransform = GetUvTransform(GetPrimaryTexture(materialUsage.FaceMesh.Material.Appearance)?.Transformation);

        List<(MeshGeometry mesh, Matrix4x4 transform)> previousMeshInstances = materialUsage.Geometry;
        if (!changedMaterials.Contains(materialId) && AreSame(previousMeshInstances, matMeshes))
        {
            // This material didn't change with respect to the previous update, nor any mesh references it
            return;
        }

        previousMeshInstances.Clear();
        previousMeshInstances.AddRange(matMeshes.Select(x => (x.instance.Geometry, x.transform)));

        var mesh = Merge(matMeshes);

        ApplyUvTransform(mesh.UVs, uvTransform ?? Matrix3x2.Identity);
        LiveSyncNET.MeshAsset triangleMeshAsset = LiveSyncWriter.WriteTriangleMesh(mesh);
        UploadMesh(materialUsage.FaceMesh, triangleMeshAsset);

        if (ExportEdges)
        {
            var (edges, edgeIndexCount) = GetEdges(mesh.Indices);
            LiveSyncNET.MeshAsset lineMeshAsset = LiveSyncWriter.WriteEdgeMesh(mesh, edges, edgeIndexCount);

            UploadMesh(materialUsage.EdgeMesh, lineMeshAsset);
        }
    }

    private void UploadMesh(PaintedMesh paintedMesh, LiveSyncNET.MeshAsset mesh)
    {
        if (paintedMesh.MeshWriter == null)
        {
            var meshWriter = Document.CreateMeshElement();
            meshWriter.SetInstances(new List<ulong> { 0 });
            paintedMesh.MeshWriter = meshWriter;
        }
        mesh.SetMaterial(paintedMesh.MaterialAsset);
        paintedMesh.MeshWriter.SetMesh(mesh);
    }

    private static bool AreSame(List<(MeshGeometry mesh, Matrix4x4 transform)> previous, (MeshInstance instance, Matrix4x4 transform)[] current)
    {
        if (current.Length != previous.Count)
        {
            return false;
        }

        var previousSet = previous.ToHashSet();
        return current.All(x => previousSet.Contains((x.instance.Geometry, x.transform)));
    }

    internal static (int v1, int v2) MakeEdge(int i1, int i2)
    {
        return (Math.Min(i1, i2), Math.Max(i1, i2));
    }

    internal static void CountEdge(Dictionary<(int v1, int v2), int> edgeUseCounts, (int v1, int v2) edge)
    {
        edgeUseCounts.TryGetValue(edge, out var count);
        edgeUseCounts[edge] = count + 1;
    }

    internal static (int[] indices, int count) GetEdges(int[] triangles)
    {
        var edgeUseCounts = new Dictionary<(int v1, int v2), int>(triangles.Length);
        for (int index = 2; index < triangles.Length; index += 3)
        {
            int i1 = triangles[index - 2];
            int i2 = triangles[index - 1];
            int i3 = triangles[index];
            CountEdge(edgeUseCounts, MakeEdge(i1, i2));
            CountEdge(edgeUseCounts, MakeEdge(i2, i3));
            CountEdge(edgeUseCounts, MakeEdge(i3, i1));
        }
        // Yes, we could avoid the temporary dictionary if we knew the count in advance
        var edgesArray = new int[edgeUseCounts.Count * 2];
        var indexCount = 0;
        foreach (var edge in edgeUseCounts)
        {
            if (edge.Value != 2)
            {
                edgesArray[indexCount++] = edge.Key.Item1;
                edgesArray[indexCount++] = edge.Key.Item2;
            }
        }
        return (edgesArray, indexCount);
    }

    private static Matrix3x2? GetUvTransform(TextureTransformation? data)
    {
        if (data == null)
        {
            return null;
        }
        return
            Matrix3x2.CreateTranslation((float)-data.OffsetU, (float)-data.OffsetV) *
            Matrix3x2.CreateRotation((float)data.RotationAngle) *
            Matrix3x2.CreateScale((float)data.ScaleU, (float)data.ScaleV);
    }

    private static void ApplyUvTransform(Vector2[] uvs, Matrix3x2 transformation)
    {
        for (var i = 0; i < uvs.Length; ++i)
        {
            Vector2 transformed = Vector2.Transform(uvs[i], transformation);
            transformed.Y = 1.0f - transformed.Y; // We need to flip the UVs vertically (iLumionSync coordinate system)
            uvs[i] = transformed;
        }
    }

    /// <summary>
    /// This method merges a collection of realized meshes into a unified mesh,
    /// for the purpose of wastefully uploading this mesh into LiveSync.
    /// However, material information is lost by this process, hence why there are possibly multiple merges per material.
    /// </summary>
    /// <param name="meshes">Realized Revit meshes that use the same material and are to be uploaded into LiveSync.</param>
    /// <returns>The unified mesh.</returns>
    private static MeshGeometry Merge((MeshInstance instance, Matrix4x4 transform)[] meshes)
    {
        var points = new List<Vector3>();
        var normals = new List<Vector3>();
        var uvs = new List<Vector2>();
        var indices = new List<int>();

        foreach ((MeshInstance instance, Matrix4x4 transform) in meshes)
        {
            bool isPositive = transform.GetDeterminant() > 0;
            var geometry = instance.Geometry;

            int offset = points.Count;

            points.AddRange(geometry.Points.Select(x => Vector3.Transform(x, transform)));
            normals.AddRange(geometry.Normals.Select(x => Vector3.TransformNormal(x, transform)));
            uvs.AddRange(geometry.UVs);
            indices.AddRange((isPositive ? geometry.Indices.AsEnumerable().Reverse() : geometry.Indices).Select(x => x + offset));
            if (geometry.IsDoubleSided)
            {
                // Yes, this duplication of information wastes bandwidth and memory,
                // but we don't have a native representation of shared vertices currently.
                offset = points.Count;

                points.AddRange(geometry.Points.Select(x => Vector3.Transform(x, transform)));
                normals.AddRange(geometry.Normals.Select(x => -Vector3.TransformNormal(x, transform)));
                uvs.AddRange(geometry.UVs);
                indices.AddRange((isPositive ? geometry.Indices : geometry.Indices.AsEnumerable().Reverse()).Select(x => x + offset));
            }
        }

        return new MeshGeometry
        {
            Points = points.ToArray(),
            Normals = normals.ToArray(),
            UVs = uvs.ToArray(),
            Indices = indices.ToArray(),
        };
    }

    /// <summary>
    /// Sends changes to the setup of the material lights.
    /// </summary>
    private void UpdateLights(List<(ContentDescriptor descriptor, LightData light, Matrix4x4 transform, string persistentId)> lights)
    {
        // Descriptors of the lights that still exist in the scene.
        var existingLights = lights.Select(x => x.descriptor).ToHashSet();

        foreach (var item in usedLights.ToList())
        {
            if (!existingLights.Contains(item.Key))
            {
                // No matching light, delete it
                var (_, _, writer) = item.Value;
                Document.DeleteElement(writer.ElementId);
                writer.Dispose();
                usedLights.Remove(item.Key);
            }
        }

        foreach (var (descriptor, light, transform, persistentId) in lights)
        {
            LightWriter writer;
            if (usedLights.TryGetValue(descriptor, out var usedLight))
            {
                if (transform == usedLight.transform && light == usedLight.data)
                {
                    // Unchanged, no need to resend
                    continue;
                }
                writer = usedLight.writer;
            }
            else
            {
                // A new light
                writer = Document.CreateLightElement();
            }

            // Either a new light, or light with changed data, update the child element
            var lightAsset = LiveSyncWriter.WriteLight(light, transform, persistentId);
            writer.SetLight(lightAsset);
            if (!string.IsNullOrEmpty(light.Name))
            {
                writer.SetName(light.Name);
            }

            // Memorize the light
            usedLights[descriptor] = (light, transform, writer);
        }
    }
}
