// Stands in for the appearance-asset object model of Revit's Autodesk.Revit.DB.Visual namespace:
// Asset : AssetProperties : AssetProperty, the typed property classes and their connected assets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
    public enum AssetPropertyType
    {
        Unknown = 0, Properties = 1, Boolean = 2, Enumeration = 3, Integer = 4, Float = 5, Double1 = 6, Double2 = 7,
        Double3 = 8, Double4 = 9, Double44 = 10, String = 11, Time = 12, Distance = 14, Asset = 15, Reference = 16,
        Longlong = 17, ULonglong = 18, List = 19, FloatArray = 20,
    }

    public enum AssetType { Appearance }

    public class AssetProperty
    {
        internal readonly List<AssetProperty> Connected = new();

        internal AssetProperty(string name, AssetPropertyType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public AssetPropertyType Type { get; }

        public IList<AssetProperty> GetAllConnectedProperties() => Connected.ToList();

        // The one connected asset (a texture, a bump map), or null when none is connected.
        public Asset GetSingleConnectedAsset() => Connected.OfType<Asset>().FirstOrDefault();
    }

    public class AssetProperties : AssetProperty
    {
        internal readonly List<AssetProperty> Items = new();

        internal AssetProperties(string name, AssetPropertyType type) : base(name, type) { }

        public int Size => Items.Count;
        public AssetProperty this[int index] => Items[index];
        public AssetProperty FindByName(string name) => Items.FirstOrDefault(p => p.Name == name);
    }

    public class Asset : AssetProperties
    {
        internal Asset(string name, string libraryName) : base(name, AssetPropertyType.Asset) => LibraryName = libraryName;

        public string LibraryName { get; }
    }

    public class AssetPropertyBoolean : AssetProperty
    {
        internal AssetPropertyBoolean(string name, bool value) : base(name, AssetPropertyType.Boolean) => Value = value;
        /// <summary>
        /// Value has no setter here, and neither do the other typed property classes below; Revit
        /// lets these values be changed inside an AppearanceAssetEditScope.
        /// </summary>
        public bool Value { get; }
    }

    public class AssetPropertyEnum : AssetProperty
    {
        internal AssetPropertyEnum(string name, int value) : base(name, AssetPropertyType.Enumeration) => Value = value;
        public int Value { get; }
    }

    public class AssetPropertyInteger : AssetProperty
    {
        internal AssetPropertyInteger(string name, int value) : base(name, AssetPropertyType.Integer) => Value = value;
        public int Value { get; }
    }

    public class AssetPropertyInt64 : AssetProperty
    {
        internal AssetPropertyInt64(string name, long value) : base(name, AssetPropertyType.Longlong) => Value = value;
        public long Value { get; }
    }

    public class AssetPropertyUInt64 : AssetProperty
    {
        internal AssetPropertyUInt64(string name, ulong value) : base(name, AssetPropertyType.ULonglong) => Value = value;
        public ulong Value { get; }
    }

    public class AssetPropertyFloat : AssetProperty
    {
        internal AssetPropertyFloat(string name, float value) : base(name, AssetPropertyType.Float) => Value = value;
        public float Value { get; }
    }

    public class AssetPropertyDouble : AssetProperty
    {
        internal AssetPropertyDouble(string name, double value) : base(name, AssetPropertyType.Double1) => Value = value;
        public double Value { get; }
    }

    public class AssetPropertyString : AssetProperty
    {
        internal AssetPropertyString(string name, string value) : base(name, AssetPropertyType.String) => Value = value;
        public string Value { get; }
    }

    public class AssetPropertyTime : AssetProperty
    {
        internal AssetPropertyTime(string name, DateTime value) : base(name, AssetPropertyType.Time) => Value = value;
        public DateTime Value { get; }
    }

    public class AssetPropertyDoubleArray2d : AssetProperty
    {
        internal AssetPropertyDoubleArray2d(string name, double[] value) : base(name, AssetPropertyType.Double2) => Value = new DoubleArray(value);
        public DoubleArray Value { get; }
    }

    public class AssetPropertyDoubleArray3d : AssetProperty
    {
        private readonly double[] _values;
        internal AssetPropertyDoubleArray3d(string name, double[] values) : base(name, AssetPropertyType.Double3) => _values = values;
        public IList<double> GetValueAsDoubles() => _values.ToList();
    }

    public class AssetPropertyDoubleArray4d : AssetProperty
    {
        private readonly double[] _values;
        internal AssetPropertyDoubleArray4d(string name, double[] values) : base(name, AssetPropertyType.Double4) => _values = values;
        public IList<double> GetValueAsDoubles() => _values.ToList();
    }

    public class AssetPropertyFloatArray : AssetProperty
    {
        private readonly float[] _values;
        internal AssetPropertyFloatArray(string name, float[] values) : base(name, AssetPropertyType.FloatArray) => _values = values;
        public IList<float> GetValue() => _values.ToList();
    }

    public class AssetPropertyDistance : AssetProperty
    {
        private readonly ForgeTypeId _unit;

        internal AssetPropertyDistance(string name, double value, ForgeTypeId unit) : base(name, AssetPropertyType.Distance)
        {
            Value = value;
            _unit = unit;
        }

        public double Value { get; }
        public ForgeTypeId GetUnitTypeId() => _unit;
    }

    // A property that holds no value of its own, only a connected asset (e.g. generic_bump_map).
    public class AssetPropertyReference : AssetProperty
    {
        internal AssetPropertyReference(string name) : base(name, AssetPropertyType.Reference) { }
    }
}
