// Stands in for Revit's custom export (CustomExporter, IExportContext and the render nodes): the exporter walks the
// elements a 3D view shows and hands their faces, materials, instances and lights to the context in Revit's order.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.DB
{
    public enum RenderNodeAction { Proceed, Skip }

    public enum DistributionOfNormals { AtEachPoint, OnePerFace, OnEachFacet }

    public interface IExportContext
    {
        bool Start();
        void Finish();
        bool IsCanceled();
        RenderNodeAction OnViewBegin(ViewNode node);
        void OnViewEnd(ElementId elementId);
        RenderNodeAction OnElementBegin(ElementId elementId);
        void OnElementEnd(ElementId elementId);
        RenderNodeAction OnInstanceBegin(InstanceNode node);
        void OnInstanceEnd(InstanceNode node);
        RenderNodeAction OnLinkBegin(LinkNode node);
        void OnLinkEnd(LinkNode node);
        RenderNodeAction OnFaceBegin(FaceNode node);
        void OnFaceEnd(FaceNode node);
        void OnRPC(RPCNode node);
        void OnLight(LightNode node);
        void OnMaterial(MaterialNode node);
        void OnPolymesh(PolymeshTopology node);
    }

    public class RenderNode : IDisposable
    {
        public void Dispose() { }
    }

    public class CameraInfo
    {
        public double HorizontalExtent { get; internal set; }
        public double VerticalExtent { get; internal set; }
        public double TargetDistance { get; internal set; }
        public double NearDistance { get; internal set; }
        public double FarDistance { get; internal set; }
    }

    public class ViewNode : RenderNode
    {
        private readonly View3D _view;
        internal ViewNode(View3D view) => _view = view;
        public ElementId ViewId => _view.Id;

        public CameraInfo GetCameraInfo()
        {
            var o = _view.GetOrientation();
            var (width, height) = _view.Extent;
            // the far plane lies just behind the corner farthest along the view direction of what the view shows
            var f = o.ForwardDirection;
            var far = new FilteredElementCollector(_view.Document, _view.Id).Select(e => e.get_BoundingBox(_view)).Where(b => b != null)
                .Select(b => new XYZ(f.X > 0 ? b!.Max.X : b!.Min.X, f.Y > 0 ? b.Max.Y : b.Min.Y, f.Z > 0 ? b.Max.Z : b.Min.Z))
                .Select(p => (p - o.EyePosition).DotProduct(f)).DefaultIfEmpty(View3D.TargetDistance).Max();
            // Near distance is a fixed 0.1 and target distance a fixed constant in this stub,
            // while Revit takes both from the view's camera.
            return new CameraInfo
            {
                HorizontalExtent = width, VerticalExtent = height,
                TargetDistance = View3D.TargetDistance, NearDistance = 0.1, FarDistance = Math.Max(far * 1.01, 1),
            };
        }
    }

    public class GroupNode : RenderNode
    {
        internal Transform Transform = Transform.Identity;
        public Transform GetTransform() => new(Transform);
    }

    public class InstanceNode : GroupNode
    {
        internal InstanceNode(FamilyInstance instance) => Transform = instance.GetTransform();
    }

    // Linked documents are not part of the model format: the node exists for contexts that handle links.
    public class LinkNode : GroupNode
    {
        private readonly Document _document;
        internal LinkNode(Document document) => _document = document;
        public Document GetDocument() => _document;
    }

    public class FaceNode : RenderNode { }

    public class MaterialNode : RenderNode
    {
        private readonly Asset? _appearance;

        internal MaterialNode(Document document, ElementId? id)
        {
            MaterialId = id ?? ElementId.InvalidElementId;
            _appearance = document.GetElement(MaterialId) switch
            {
                Material m => (document.GetElement(m.AppearanceAssetId) as AppearanceAssetElement)?.GetRenderingAsset(),
                ElementType decalType => decalType.Appearance,
                _ => null,
            };
        }

        public ElementId MaterialId { get; }
        public Asset? GetAppearance() => _appearance;
    }

    public class ContentNode : RenderNode
    {
        internal Asset? Asset;
        internal Transform Transform = Transform.Identity;
        public Asset? GetAsset() => Asset;
        public Transform GetTransform() => new(Transform);
    }

    // A light sits at the origin of its fixture: its transform is relative to the instance being exported.
    public class LightNode : ContentNode
    {
        internal LightNode(FamilyInstance fixture) => Asset = fixture.LightAsset;
    }

    public class RPCNode : ContentNode { }

    public class PolymeshFacet
    {
        internal PolymeshFacet(int v1, int v2, int v3) { V1 = v1; V2 = v2; V3 = v3; }
        public int V1 { get; }
        public int V2 { get; }
        public int V3 { get; }
    }

    public class PolymeshTopology : IDisposable
    {
        private readonly List<XYZ> _points;
        private readonly List<PolymeshFacet> _facets = new();
        private readonly List<XYZ> _normals;
        private readonly List<UV> _uvs;

        // A planar face has one normal; a triangle mesh one per facet. UVs are the point's coordinates (feet) in the
        // plane its facet mostly faces.
        internal PolymeshTopology(ModelFace face)
        {
            _points = face.Points.ToList();
            for (var i = 0; i + 2 < face.Indices.Count; i += 3)
                _facets.Add(new PolymeshFacet(face.Indices[i], face.Indices[i + 1], face.Indices[i + 2]));
            var facetNormals = _facets.Select(f => (_points[f.V2] - _points[f.V1]).CrossProduct(_points[f.V3] - _points[f.V1]).Normalize()).ToList();
            DistributionOfNormals = face.Planar ? DistributionOfNormals.OnePerFace : DistributionOfNormals.OnEachFacet;
            _normals = face.Planar ? facetNormals.Take(1).ToList() : facetNormals;
            _uvs = _points.Select((p, i) =>
            {
                var n = facetNormals[_facets.FindIndex(f => f.V1 == i || f.V2 == i || f.V3 == i)];
                var (ax, ay, az) = (Math.Abs(n.X), Math.Abs(n.Y), Math.Abs(n.Z));
                return az >= ax && az >= ay ? new UV(p.X, p.Y) : ax >= ay ? new UV(p.Y, p.Z) : new UV(p.X, p.Z);
            }).ToList();
        }

        public DistributionOfNormals DistributionOfNormals { get; }
        public IList<XYZ> GetPoints() => _points.ToList();
        public IList<PolymeshFacet> GetFacets() => _facets.ToList();
        public IList<XYZ> GetNormals() => _normals.ToList();
        public IList<UV> GetUVs() => _uvs.ToList();
        public void Dispose() { }
    }

    public class CustomExporter : IDisposable
    {
        private readonly Document _document;
        private readonly IExportContext _context;

        public CustomExporter(Document document, IExportContext context) { _document = document; _context = context; }

        public bool IncludeGeometricObjects { get; set; }
        public bool ShouldStopOnError { get; set; } = true;   // an element's error always ends the export here
        public bool Export2DIncludingAnnotationObjects { get; set; }
        public bool Export2DGeometricObjectsIncludingPatternLines { get; set; }
        public void Dispose() { }

        // Start, the view, each element it shows (its faces as material + polymesh, instances with their transform,
        // lights inside their fixture, decals inside their host), the view's end, then Finish whatever happened.
        public void Export(View view)
        {
            // Only a 3D view is accepted in this stub, and the two Export2D settings are never
            // read; Revit also exports 2D views to a context made for them.
            if (view is not View3D view3D || view.Document != _document)
                throw new ArgumentException("The view must be a 3D view of the exporter's document.", nameof(view));
            if (!_context.Start())
                return;
            try
            {
                if (_context.OnViewBegin(new ViewNode(view3D)) == RenderNodeAction.Proceed)
                {
                    var visible = new FilteredElementCollector(_document, view.Id).ToList();
                    foreach (var element in visible.Where(e => _document.GetElement(e.HostId) == null))
                    {
                        if (_context.IsCanceled())
                            break;
                        ExportElement(element, visible);
                    }
                }

                _context.OnViewEnd(view.Id);
            }
            finally
            {
                _context.Finish();
            }
        }

        private void ExportElement(Element element, List<Element> visible)
        {
            if (_context.OnElementBegin(element.Id) == RenderNodeAction.Proceed)
            {
                if (element is FamilyInstance instance)
                {
                    var node = new InstanceNode(instance);
                    if (_context.OnInstanceBegin(node) == RenderNodeAction.Proceed)
                    {
                        ExportFaces(element);
                        if (instance.LightAsset != null)
                            _context.OnLight(new LightNode(instance));
                    }

                    _context.OnInstanceEnd(node);
                }
                else
                {
                    ExportFaces(element);
                }

                foreach (var decal in visible.Where(e => e.HostId == element.Id))
                    ExportElement(decal, visible);
            }

            _context.OnElementEnd(element.Id);
        }

        private void ExportFaces(Element element)
        {
            foreach (var face in element.Faces.Where(f => f.Indices.Count > 0))
            {
                var faceNode = IncludeGeometricObjects ? new FaceNode() : null;
                if (faceNode == null || _context.OnFaceBegin(faceNode) == RenderNodeAction.Proceed)
                {
                    _context.OnMaterial(new MaterialNode(_document, face.MaterialId));
                    _context.OnPolymesh(new PolymeshTopology(face));
                }

                if (faceNode != null)
                    _context.OnFaceEnd(faceNode);
            }
        }
    }
}
