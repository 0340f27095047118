// Stands in for Revit's element classes (Autodesk.Revit.DB.Element and the subclasses the add-in reads): each element
// keeps what the model file gave it (category, faces, material, transform, parameters) and its extensible storage.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.DB
{
    // One face of an element's geometry: triangles over shared points, all in the element's own coordinates.
    internal class ModelFace
    {
        public List<XYZ> Points = new();
        public List<int> Indices = new();
        public bool Planar;
        public ElementId? MaterialId;
    }

    public class Element
    {
        private string _name = "";
        private Dictionary<Guid, Entity> _entities = new();
        internal List<ModelFace> Faces = new();
        internal List<Parameter> OwnParameters = new();
        internal string? Source;   // model file text the element came from (null: made at run time)
        internal bool Valid = true;
        internal BuiltInCategory CategoryId = BuiltInCategory.INVALID;
        internal ElementId TypeId = ElementId.InvalidElementId;
        internal ElementId HostId = ElementId.InvalidElementId;

        internal Element(Document document, ElementId id) { Document = document; Id = id; }

        public ElementId Id { get; }
        public Document Document { get; internal set; }
        public bool IsValidObject => Valid && Document.IsValidObject;
        public string UniqueId => $"{Document.EpisodeId}-{Id.Raw:x8}";
        public Category? Category => CategoryId == BuiltInCategory.INVALID ? null : Document.GetCategory(CategoryId);

        public virtual string Name
        {
            get => _name;
            set { Document.Modifying(this); _name = value; }
        }

        internal void SetName(string name) => _name = name;
        internal virtual Transform GeometryTransform => Transform.Identity;
        internal bool HasGeometry => Faces.Any(f => f.Indices.Count > 0);

        public ElementId GetTypeId() => TypeId;
        public ParameterSet Parameters
        {
            get { var set = new ParameterSet(); OwnParameters.ForEach(set.Append); return set; }
        }

        public Parameter? get_Parameter(BuiltInParameter parameter) => OwnParameters.FirstOrDefault(p => p.Id.Raw == (long)parameter);

        /// <summary>
        /// The view argument is ignored in this stub, which always boxes the transformed points of
        /// all the element's faces; Revit gives the box of the element as shown in the given view.
        /// </summary>
        public BoundingBoxXYZ? get_BoundingBox(View? view)
        {
            var points = Faces.SelectMany(f => f.Points).Select(GeometryTransform.OfPoint).ToList();
            if (points.Count == 0)
                return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z)),
            };
        }

        // Elements that depend on this one: decals on a host, instances and decals of a type.
        public IList<ElementId> GetDependentElements(ElementFilter? filter) =>
            Document.Elements.Where(e => e.HostId == Id || e.TypeId == Id)
                .Where(e => filter == null || filter.Passes(e)).Select(e => e.Id).ToList();

        public Entity GetEntity(Schema schema) => _entities.TryGetValue(schema.GUID, out var e) ? e.Copy() : new Entity();
        internal bool HasEntity(Guid schemaGuid) => _entities.ContainsKey(schemaGuid);

        public void SetEntity(Entity entity)
        {
            if (!entity.IsValid())
                throw new ArgumentException("The entity is not valid.", nameof(entity));
            Document.Modifying(this);
            Store(entity.Copy());
        }

        internal void Store(Entity entity) => _entities[entity.Schema!.GUID] = entity;

        internal Element RestoreFrom(Element copy)
        {
            (_name, _entities) = (copy._name, copy._entities);
            return this;
        }

        internal Element Clone()
        {
            var copy = (Element)MemberwiseClone();
            copy._entities = _entities.ToDictionary(x => x.Key, x => x.Value.Copy());
            return copy;
        }
    }

    public class ElementType : Element
    {
        internal Asset? Appearance;   // decal types carry their own appearance
        internal ElementType(Document document, ElementId id) : base(document, id) { }
    }

    public class FamilyInstance : Element
    {
        internal Transform Placement = Transform.Identity;
        internal Asset? LightAsset;
        internal FamilyInstance(Document document, ElementId id) : base(document, id) { }
        internal override Transform GeometryTransform => Placement;
        public Transform GetTransform() => new(Placement);
    }

    public class Material : Element
    {
        internal Material(Document document, ElementId id) : base(document, id) { }
        public Color Color { get; internal set; } = Color.InvalidColorValue;
        public ElementId AppearanceAssetId { get; internal set; } = ElementId.InvalidElementId;
    }

    public class AppearanceAssetElement : Element
    {
        internal Asset Asset;
        internal AppearanceAssetElement(Document document, ElementId id, Asset asset) : base(document, id) => Asset = asset;
        public Asset GetRenderingAsset() => Asset;
    }

    public class DataStorage : Element
    {
        internal DataStorage(Document document, ElementId id) : base(document, id) { }
        public static DataStorage Create(Document document) => (DataStorage)document.Add(new DataStorage(document, document.NextId()));
    }

    public class DesignOption : Element
    {
        internal DesignOption(Document document, ElementId id) : base(document, id) { }
    }

    public class View : Element
    {
        internal View(Document document, ElementId id) : base(document, id) { }
        internal HashSet<ElementId> Hidden = new();
        public bool IsTemplate { get; internal set; }
        /// <summary>
        /// In this stub every view returns the first sun and shadow settings element of the
        /// document, unlike Revit, where the settings belong to the view.
        /// </summary>
        public SunAndShadowSettings? SunAndShadowSettings => Document.Elements.OfType<SunAndShadowSettings>().FirstOrDefault();
    }

    internal class ViewPlan : View
    {
        internal ViewPlan(Document document, ElementId id) : base(document, id) { }
    }

    public class View3D : View
    {
        internal View3D(Document document, ElementId id) : base(document, id) { }
        internal ViewOrientation3D Orientation;
        internal double FieldOfView = 50 * Math.PI / 180;   // vertical, perspective views
        internal double Width = 60, Height = 40;             // orthographic views, feet
        internal const double Aspect = 1.5, TargetDistance = 20;
        public bool IsPerspective { get; internal set; }
        public ViewOrientation3D GetOrientation() => Orientation;

        // The visible rectangle: at the target distance for perspective views, around the eye for orthographic ones.
        internal (double Width, double Height) Extent => IsPerspective
            ? (2 * TargetDistance * Math.Tan(FieldOfView / 2) * Aspect, 2 * TargetDistance * Math.Tan(FieldOfView / 2))
            : (Width, Height);
    }

    public class ViewOrientation3D
    {
        internal ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection)
        {
            EyePosition = eyePosition; UpDirection = upDirection.Normalize(); ForwardDirection = forwardDirection.Normalize();
        }

        public XYZ EyePosition { get; }
        public XYZ UpDirection { get; }
        public XYZ ForwardDirection { get; }
    }

    public enum SunAndShadowType { StillImage, OneDayStudy, MultiDayStudy, Lighting }

    public class SunAndShadowSettings : Element
    {
        internal SunAndShadowSettings(Document document, ElementId id) : base(document, id) { }
        public SunAndShadowType SunAndShadowType { get; internal set; } = SunAndShadowType.StillImage;
        public bool RelativeToView { get; internal set; }
        public double Azimuth { get; internal set; }
        public double Altitude { get; internal set; }
        public DateTime ActiveFrameTime { get; internal set; }
        public double Latitude => Document.ActiveProjectLocation.Latitude;
        public double Longitude => Document.ActiveProjectLocation.Longitude;
        public double TimeZone => Document.ActiveProjectLocation.TimeZone;
        public bool UsesDST { get; internal set; }
        public ElementId ProjectLocationId => Document.ActiveProjectLocation.Id;
        public string ProjectLocationName => Document.ActiveProjectLocation.Name;
    }

    // The shared coordinates of the project: the offset of the internal origin and the angle to true north.
    public class ProjectLocation : Element
    {
        internal ProjectLocation(Document document, ElementId id) : base(document, id) { }
        internal XYZ Offset = XYZ.Zero;
        internal double NorthAngle, Latitude, Longitude, TimeZone;
        public Transform GetTransform() => Transform.CreateRotationZ(NorthAngle, Offset);
    }

    public class BasePoint : Element
    {
        internal BasePoint(Document document, ElementId id, bool survey) : base(document, id) =>
            CategoryId = survey ? BuiltInCategory.OST_SharedBasePoint : BuiltInCategory.OST_ProjectBasePoint;

        public XYZ Position { get; internal set; } = XYZ.Zero;
        public static BasePoint GetProjectBasePoint(Document document) => Find(document, BuiltInCategory.OST_ProjectBasePoint);
        public static BasePoint GetSurveyPoint(Document document) => Find(document, BuiltInCategory.OST_SharedBasePoint);
        private static BasePoint Find(Document d, BuiltInCategory c) => d.Elements.OfType<BasePoint>().First(b => b.CategoryId == c);
    }
}
