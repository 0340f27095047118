/*
 * Turns the callbacks of a Revit custom export into a SceneNode tree, keeping its state on three
 * stacks: nodes says where new children and content go, elements holds the element whose instances
 * and lights are being numbered, and documents holds the host or linked document with its link id.
 * Each Begin callback that adds a node pushes it and the matching End pops it, so the callbacks
 * must arrive properly nested. OnMaterial sets the current material, which each later OnPolymesh
 * attaches until the next OnMaterial, and it fills CachedMaterials, a copy of the dictionary
 * passed in. GetScene hands out the root once the export has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Autodesk.Revit.DB;
using ElraLor.LiveSync.Revit.Export.Materials;
using ElraLor.LiveSync.Revit.Model;
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.Revit.Export;

/*
 * Receives a 3D view from Revit's CustomExporter and builds the scene tree: the root holds the project transform, in
 * metres with Y and Z swapped; below it one node per element (a cached node is reused as the same object and the
 * element skipped), instance and link nodes with their transforms, decals as children of their host element, meshes
 * under the current material and lights. Revit reports no decals of its own: a decal arrives as an element (its
 * ELEM_FROM_DECAL parameter set) inside its host element, drawn with its decal type as material.
 */
public class ExportContext : IExportContext
{
    /// <summary>
    /// Matrix for row vectors that keeps X and swaps the Y and Z components of a point; as the last
    /// factor of the root transform it acts after the project transform and the scale.
    /// </summary>
    private static readonly Matrix4x4 FlipAxis = new(
        1f, 0f, 0f, 0f,
        0f, 0f, 1f, 0f,
        0f, 1f, 0f, 0f,
        0f, 0f, 0f, 1f);

    /// <summary>
    /// Elements in these categories are tagged RelevantCategory.Interior in OnElementBegin; any
    /// other category, or an element without a category, gets Default.
    /// </summary>
    private static readonly HashSet<BuiltInCategory> InteriorCategories =
    [
        BuiltInCategory.OST_Furniture, BuiltInCategory.OST_FurnitureSystems, BuiltInCategory.OST_Casework,
        BuiltInCategory.OST_PlumbingFixtures, BuiltInCategory.OST_LightingFixtures, BuiltInCategory.OST_LightingDevices,
        BuiltInCategory.OST_ElectricalFixtures, BuiltInCategory.OST_ElectricalEquipment,
        BuiltInCategory.OST_MechanicalEquipment, BuiltInCategory.OST_SpecialityEquipment,
    ];

    /// <summary>
    /// One entry per element that proceeded, so that the instances and lights inside it get running
    /// indices from 0; Element is null when the id does not resolve in the current document.
    /// </summary>
    private sealed class OpenElement(Element? element, long id)
    {
        public Element? Element => element;
        public long Id => id;
        public int Instances;
        public int Lights;
    }

    private readonly ILogger<ExportContext> logger;
    private readonly MaterialExporter materialExporter;
    private readonly LightExporter lightExporter;
    /// <summary>
    /// Nodes from an earlier export, keyed by scene id; a top-level element found here is attached
    /// as it is and its geometry is skipped.
    /// </summary>
    private readonly Dictionary<SceneId, SceneNode> cachedElements;
    private readonly SceneNode root;
    /// <summary>
    /// The root stays at the bottom of this stack, so a count of 1 means the element now beginning
    /// is top-level.
    /// </summary>
    private readonly Stack<SceneNode> nodes = new();
    private readonly Stack<OpenElement> elements = new();
    /// <summary>
    /// LinkId is the id of the element that was open when a link began, or the invalid id's value
    /// for the host; it keeps ids from different documents apart in material keys and light ids.
    /// </summary>
    private readonly Stack<(Document Document, long LinkId)> documents = new();
    /// <summary>
    /// Set by OnMaterial and read by each OnPolymesh; it starts as the default so meshes that come
    /// before any material still get one.
    /// </summary>
    private SceneMaterialId currentMaterial = MaterialExporter.DefaultMaterialId;
    private int reusedElements;

    public ExportContext(ILogger<ExportContext> logger, Document document, MaterialExporter materialExporter, LightExporter lightExporter,
        Dictionary<SceneId, SceneNode> cachedElements, Dictionary<SceneMaterialId, MaterialData> cachedMaterials,
        DocumentCoordinateSystem coordinateSystem)
    {
        this.logger = logger;
        this.materialExporter = materialExporter;
        this.lightExporter = lightExporter;
        this.cachedElements = cachedElements;
        // Copied, so materials added during this export do not change the caller's dictionary.
        CachedMaterials = new(cachedMaterials);
        documents.Push((document, ElementId.InvalidElementId.Value()));
        // With row vectors the factors apply left to right: feet into the chosen frame first, then
        // scaling by RevitCoordinateSystem.ScaleFactor, then the Y and Z swap.
        root = new SceneNode
        {
            Id = new SpecialSceneId { Name = "Root" },
            Transform = GetProjectTransform(document, coordinateSystem) * Matrix4x4.CreateScale(RevitCoordinateSystem.ScaleFactor) * FlipAxis,
        };
        nodes.Push(root);
    }

    public Dictionary<SceneMaterialId, MaterialData> CachedMaterials { get; }

    public SceneNode GetScene() => root;

    // Maps internal coordinates (feet) into the chosen frame: Origin keeps project north, OriginWithNorthAngle turns to
    // true north, BasePoint moves the project base point to the origin, SurveyPoint the survey point, turned to true north.
    public static Matrix4x4 GetProjectTransform(Document document, DocumentCoordinateSystem coordinateSystem)
    {
        var location = MathHelper.TransformToMatrix4X4(document.ActiveProjectLocation.GetTransform());
        // The north angle is the angle of the project location's X axis in the XY plane: if X maps
        // to (0, 1, 0), Atan2(1, 0) gives π/2 and trueNorth turns a quarter turn about Z.
        var north = Vector3.TransformNormal(Vector3.UnitX, location);
        var trueNorth = Matrix4x4.CreateRotationZ((float)Math.Atan2(north.Y, north.X));
        return coordinateSystem switch
        {
            DocumentCoordinateSystem.OriginWithNorthAngle => trueNorth,
            DocumentCoordinateSystem.BasePoint => Matrix4x4.CreateTranslation(-BasePoint.GetProjectBasePoint(document).Position.ToVector()),
            DocumentCoordinateSystem.SurveyPoint => Matrix4x4.CreateTranslation(-BasePoint.GetSurveyPoint(document).Position.ToVector()) * trueNorth,
            _ => Matrix4x4.Identity,
        };
    }

    public bool Start() => true;

    public void Finish() =>
        logger.LogDebug("Exported {Count} elements, {Reused} reused, {Materials} materials", root.Children.Count, reusedElements, CachedMaterials.Count);

    public bool IsCanceled() => false;

    public RenderNodeAction OnViewBegin(ViewNode node) => RenderNodeAction.Proceed;

    public void OnViewEnd(ElementId elementId) { }

    public RenderNodeAction OnElementBegin(ElementId elementId)
    {
        var element = documents.Peek().Document.GetElement(elementId);
        // Decals are recognised only inside another element; at top level the same element always
        // gets an ElementSceneId.
        var topLevel = nodes.Count == 1;
        SceneId id = !topLevel && element?.get_Parameter(BuiltInParameter.ELEM_FROM_DECAL) is { HasValue: true }
            ? new DecalSceneId { Id = elementId.Value() }
            : new ElementSceneId { Id = elementId.Value() };
        // Only top-level elements are looked up in the cache; the cached node takes their place
        // under root and Skip stops Revit from sending their geometry, so nothing is pushed here.
        if (topLevel && cachedElements.TryGetValue(id, out var cached))
        {
            root.Children[id] = cached;
            reusedElements++;
            return RenderNodeAction.Skip;
        }

        var category = element?.Category is { } c && InteriorCategories.Contains(c.BuiltInCategory) ? RelevantCategory.Interior : RelevantCategory.Default;
        AddNode(new SceneNode { Id = id, Transform = Matrix4x4.Identity, Category = category });
        // Pushed after AddNode, so OnElementEnd can pop both stacks together.
        elements.Push(new OpenElement(element, elementId.Value()));
        return RenderNodeAction.Proceed;
    }

    public void OnElementEnd(ElementId elementId)
    {
        // Only elements that proceeded were opened; a skipped one may still be ended here.
        if (elements.Count > 0 && elements.Peek().Id == elementId.Value())
        {
            elements.Pop();
            nodes.Pop();
        }
    }

    public RenderNodeAction OnInstanceBegin(InstanceNode node) => AddInstance(node.GetTransform());

    public void OnInstanceEnd(InstanceNode node) => nodes.Pop();

    public RenderNodeAction OnLinkBegin(LinkNode node)
    {
        // The link itself becomes an instance node under the open element, and its transform
        // places the linked geometry.
        AddInstance(node.GetTransform());
        // Geometry and materials that follow are read from the linked document until OnLinkEnd
        // pops it.
        documents.Push((node.GetDocument(), elements.Count > 0 ? elements.Peek().Id : ElementId.InvalidElementId.Value()));
        return RenderNodeAction.Proceed;
    }

    public void OnLinkEnd(LinkNode node)
    {
        // Pops in the reverse order of OnLinkBegin's pushes.
        documents.Pop();
        nodes.Pop();
    }

    public RenderNodeAction OnFaceBegin(FaceNode node) => RenderNodeAction.Proceed;

    public void OnFaceEnd(FaceNode node) { }

    public void OnRPC(RPCNode node) { }

    public void OnLight(LightNode node)
    {
        var open = elements.Count > 0 ? elements.Peek() : null;
        // The light takes the open element's name, or "Light" when no element is open or the open
        // one did not resolve.
        var light = lightExporter.ExportLight(node.GetAsset(), open?.Element?.Name ?? "Light");
        if (light is null)
            return;

        // Each element numbers its lights from 0; outside an element the index is always 0.
        var index = open is null ? 0 : open.Lights++;
        // PersistentId joins the link id, the element's UniqueId (or its numeric id when it did
        // not resolve) and the light index, so the second light of an element ends in /1.
        nodes.Peek().Content.Add(new LightInstance
        {
            Transform = MathHelper.TransformToMatrix4X4(node.GetTransform()),
            Light = light,
            PersistentId = $"{documents.Peek().LinkId}/{open?.Element?.UniqueId ?? open?.Id.ToString()}/{index}",
        });
    }

    public void OnMaterial(MaterialNode node)
    {
        var (document, linkId) = documents.Peek();
        // The key includes the link id, so one material id seen in two documents gives two
        // entries.
        currentMaterial = new SceneMaterialId { LinkId = linkId, Id = node.MaterialId.Value() };
        // Already cached: only currentMaterial changes.
        if (CachedMaterials.ContainsKey(currentMaterial))
            return;

        // Material elements load from their appearance, an ElementType is taken as a decal type,
        // and any other element yields null.
        var material = document.GetElement(node.MaterialId) switch
        {
            Material m => materialExporter.LoadAppearanceMaterial(node.GetAppearance(), m, document),
            ElementType decalType => materialExporter.LoadDecalMaterial(node.GetAppearance(), decalType, document),
            _ => null,
        };
        // A failed load falls back to the default material stored under the default id, so the
        // original id stays uncached and is loaded again at its next OnMaterial.
        if (material is null)
            (currentMaterial, material) = (MaterialExporter.DefaultMaterialId, MaterialExporter.DefaultMaterial);
        CachedMaterials[currentMaterial] = material;
    }

    public void OnPolymesh(PolymeshTopology node)
    {
        var points = node.GetPoints().Select(p => p.ToVector()).ToArray();
        // Three indices per facet in facet order, so facet f owns indices 3f to 3f+2.
        var indices = node.GetFacets().SelectMany(f => new[] { f.V1, f.V2, f.V3 }).ToArray();
        var uvs = node.GetUVs().Select(uv => uv.ToVector()).ToArray();
        var given = node.GetNormals().Select(n => n.ToVector()).ToArray();
        var distribution = node.DistributionOfNormals;

        // One normal per point: facet normals are summed over the facets that share a point.
        var normals = new Vector3[points.Length];
        for (var i = 0; i < indices.Length; i++)
        {
            // The normal index depends on the distribution: AtEachPoint indexes by point,
            // OnePerFace uses the single normal given[0], and otherwise the index is the facet,
            // e.g. index 7 belongs to facet 7 / 3 = 2.
            normals[indices[i]] += distribution switch
            {
                DistributionOfNormals.AtEachPoint => given[indices[i]],
                DistributionOfNormals.OnePerFace => given[0],
                _ => given[i / 3],
            };
        }
        for (var i = 0; i < normals.Length; i++)
            normals[i] = normals[i] == Vector3.Zero ? Vector3.UnitZ : Vector3.Normalize(normals[i]);

        // UVs are kept only when there is one per point; otherwise every point gets UV (0, 0).
        nodes.Peek().Content.Add(new MeshInstance
        {
            Geometry = new MeshGeometry
            {
                Points = points,
                Normals = normals,
                UVs = uvs.Length == points.Length ? uvs : new Vector2[points.Length],
                Indices = indices,
            },
            MaterialId = currentMaterial,
        });
    }

    private RenderNodeAction AddInstance(Transform transform)
    {
        var open = elements.Count > 0 ? elements.Peek() : null;
        // Instance ids pair the open element's id with its running count, so the second instance
        // in element 42 is (42, 1); outside an element they take the invalid id and index 0.
        AddNode(new SceneNode
        {
            Id = new InstanceSceneId { Id = open?.Id ?? ElementId.InvalidElementId.Value(), Index = open is null ? 0 : open.Instances++ },
            Transform = MathHelper.TransformToMatrix4X4(transform),
        });
        return RenderNodeAction.Proceed;
    }

    private void AddNode(SceneNode node)
    {
        // Children are keyed by id, so a node whose id equals an existing child's replaces that
        // child.
        nodes.Peek().Children[node.Id] = node;
        nodes.Push(node);
    }
}
