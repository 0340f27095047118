// Stands in for the few Autodesk.Revit.DB types the appearance assets need: DoubleArray (the value of a
// 2d double property), ForgeTypeId (a distance's unit) and UnitUtils (conversion to Revit's internal feet).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class DoubleArray : IEnumerable
    {
        private readonly double[] _values;
        internal DoubleArray(double[] values) => _values = values;
        public IEnumerator GetEnumerator() => _values.GetEnumerator();
    }

    public class ForgeTypeId
    {
        public ForgeTypeId(string typeId) => TypeId = typeId;
        public string TypeId { get; }
    }

    public static class UnitUtils
    {
        // Length units by the name inside their type id ("autodesk.unit.unit:meters-1.0.1" -> meters), in feet.
        private static readonly Dictionary<string, double> FeetPerUnit = new()
        {
            ["feet"] = 1, ["inches"] = 1 / 12.0, ["meters"] = 1 / 0.3048, ["centimeters"] = 1 / 30.48,
            ["millimeters"] = 1 / 304.8, ["decimeters"] = 1 / 3.048,
        };

        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId)
        {
            var id = unitTypeId?.TypeId ?? "";
            var unit = id.Substring(id.IndexOf(':') + 1).Split('-')[0];
            return FeetPerUnit.TryGetValue(unit, out var factor)
                ? value * factor
                : throw new ArgumentException($"not a length unit: {id}", nameof(unitTypeId));
        }
    }
}
