// Stands in for Revit's basic Autodesk.Revit.DB value types: ElementId, XYZ, UV, Transform, Color, bounding boxes,
// the built-in category/parameter enums and the small API collections the add-in passes around.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        private readonly long _value;
        public ElementId(int id) => _value = id;
        public ElementId(long id) => _value = id;
        public static ElementId InvalidElementId { get; } = new(-1);
        public int IntegerValue => (int)_value;
        internal long Raw => _value;
        public override bool Equals(object? obj) => obj is ElementId other && other._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => _value.ToString();
        public static bool operator ==(ElementId? a, ElementId? b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId? a, ElementId? b) => !(a == b);
    }

    public class XYZ
    {
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        internal static XYZ Zero { get; } = new(0, 0, 0);
        internal static XYZ BasisX { get; } = new(1, 0, 0);
        internal static XYZ BasisY { get; } = new(0, 1, 0);
        internal static XYZ BasisZ { get; } = new(0, 0, 1);
        internal double GetLength() => Math.Sqrt(DotProduct(this));
        internal XYZ Normalize() => GetLength() is var l and > 0 ? this / l : this;
        internal double DotProduct(XYZ v) => X * v.X + Y * v.Y + Z * v.Z;
        internal XYZ CrossProduct(XYZ v) => new(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        internal bool IsAlmostEqualTo(XYZ v) => (this - v).GetLength() < 1e-9;
        public static XYZ operator +(XYZ a, XYZ b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator *(XYZ a, double f) => new(a.X * f, a.Y * f, a.Z * f);
        public static XYZ operator *(double f, XYZ a) => a * f;
        public static XYZ operator /(XYZ a, double f) => new(a.X / f, a.Y / f, a.Z / f);
        public override string ToString() => FormattableString.Invariant($"({X:0.######}, {Y:0.######}, {Z:0.######})");
    }

    public class UV
    {
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
    }

    public class Transform
    {
        internal Transform(Transform source)
        {
            Origin = source.Origin; BasisX = source.BasisX; BasisY = source.BasisY; BasisZ = source.BasisZ;
        }

        private Transform() { }
        internal static Transform Identity => new() { Origin = XYZ.Zero, BasisX = XYZ.BasisX, BasisY = XYZ.BasisY, BasisZ = XYZ.BasisZ };

        // A turn about the Z axis, then a move to the origin given.
        internal static Transform CreateRotationZ(double angle, XYZ origin)
        {
            var (c, s) = (Math.Cos(angle), Math.Sin(angle));
            return new Transform { Origin = origin, BasisX = new XYZ(c, s, 0), BasisY = new XYZ(-s, c, 0), BasisZ = XYZ.BasisZ };
        }

        public XYZ Origin { get; internal set; }
        public XYZ BasisX { get; private set; }
        public XYZ BasisY { get; private set; }
        public XYZ BasisZ { get; private set; }
        internal XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        internal XYZ OfPoint(XYZ p) => Origin + OfVector(p);
    }

    public class Color
    {
        private readonly bool _valid;
        internal Color() { }
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; _valid = true; }
        internal static Color InvalidColorValue => new();
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        public bool IsValid => _valid;
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; internal set; } = XYZ.Zero;
        public XYZ Max { get; internal set; } = XYZ.Zero;
    }

    public class Outline
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint) { MinimumPoint = minimumPoint; MaximumPoint = maximumPoint; }
        internal XYZ MinimumPoint { get; }
        internal XYZ MaximumPoint { get; }
        internal bool Intersects(Outline o) =>
            MinimumPoint.X <= o.MaximumPoint.X && o.MinimumPoint.X <= MaximumPoint.X && MinimumPoint.Y <= o.MaximumPoint.Y &&
            o.MinimumPoint.Y <= MaximumPoint.Y && MinimumPoint.Z <= o.MaximumPoint.Z && o.MinimumPoint.Z <= MaximumPoint.Z;
    }

    public enum BuiltInCategory : long
    {
        INVALID = -1,
        OST_Walls = -2000011, OST_Windows = -2000014, OST_Doors = -2000023, OST_Floors = -2000032, OST_Roofs = -2000035,
        OST_Ceilings = -2000038, OST_Lines = -2000051, OST_Furniture = -2000080, OST_FurnitureSystems = -2000081,
        OST_Columns = -2000100, OST_Stairs = -2000120, OST_Railings = -2000126, OST_GenericModel = -2000151,
        OST_Rooms = -2000160, OST_Views = -2000279, OST_Materials = -2000700, OST_Casework = -2001000,
        OST_ElectricalEquipment = -2001040, OST_ElectricalFixtures = -2001060, OST_LightingFixtures = -2001120,
        OST_MechanicalEquipment = -2001140, OST_PlumbingFixtures = -2001160, OST_ProjectBasePoint = -2001271,
        OST_SharedBasePoint = -2001272, OST_StructuralFraming = -2001320, OST_StructuralColumns = -2001330,
        OST_Topography = -2001340, OST_SpecialityEquipment = -2001350, OST_Planting = -2001360, OST_Entourage = -2001370,
        OST_Mass = -2003400, OST_LightingDevices = -2008087,
    }

    public enum BuiltInParameter : long
    {
        INVALID = -1,
        ELEM_FROM_DECAL = -1152370,
    }

    public class Category
    {
        internal Category(BuiltInCategory category, Color lineColor)
        {
            BuiltInCategory = category;
            LineColor = lineColor;
            // OST_LightingFixtures -> "Lighting Fixtures"
            Name = Regex.Replace(category.ToString().Replace("OST_", ""), "(?<=[a-z])(?=[A-Z])", " ");
        }

        public ElementId Id => new((long)BuiltInCategory);
        public BuiltInCategory BuiltInCategory { get; }
        public string Name { get; }
        public Color LineColor { get; internal set; }
    }

    public class Parameter
    {
        internal Parameter(BuiltInParameter parameter, ElementId? value) { Id = new ElementId((long)parameter); Value = value; }
        internal ElementId? Value { get; }
        public ElementId Id { get; }
        public bool HasValue => Value != null;
    }

    // A plain list of API objects, enumerable as Revit's own sets and arrays are.
    public class APIObjectList<T> : IEnumerable
    {
        private readonly List<T> _items = new();
        internal void Append(T item) => _items.Add(item);
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class ElementSet : APIObjectList<Element> { }
    public class CategorySet : APIObjectList<Category> { }
    public class ParameterSet : APIObjectList<Parameter> { }
}
