/*
 * Extension methods over Revit rendering assets: a recursive Dump that turns an asset's property
 * tree into indented text, and typed accessors that find properties by name and convert them to
 * .NET values. Dump walks properties by index, recursing into nested property groups, nested
 * assets and each property's connected properties, and lengthens the indent prefix at each level.
 * Each As accessor checks the stored AssetPropertyType first and throws InvalidCastException
 * naming the property and its type on a mismatch, so callers must know or test the type
 * beforehand.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using System;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text;

namespace ElraLor.LiveSync.Revit.Export;

public static class AssetExtensions
{
    /// <summary>
    /// Output starts with a "name / library" line followed by one line per property. The culture is
    /// switched to invariant so numbers print with a dot, such as 0.5 rather than 0,5, and the
    /// finally block restores it even when a property cast throws.
    /// </summary>
    public static string Dump(this Asset asset)
    {
        var originalCulture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        
        try
        { 
            var result = new StringBuilder();
            result.AppendLine(asset.Name + " / " + asset.LibraryName);
            asset.Dump(result, "  ");
            return result.ToString();
        }
        finally
        {
            CultureInfo.CurrentCulture = originalCulture;
        }
    }

#pragma warning disable S4136
#pragma warning disable S3776
    /// <summary>
    /// Nested assets also land here, because Asset derives from AssetProperties and this overload
    /// is the closer match.
    /// </summary>
    private static void Dump(this AssetProperties properties, StringBuilder result, string indent)
    {
        for (int i = 0; i < properties.Size; i++)
        {
            properties[i].Dump(result, indent);
        }
    }

    /// <summary>
    /// Writes the indent and "name: " and then the value on the same line; Properties and Asset
    /// entries write a marker line and recurse with a longer prefix, and any type missing from the
    /// switch throws ArgumentOutOfRangeException.
    /// </summary>
    private static void Dump(this AssetProperty property, StringBuilder result, string indent)
    {
        result.Append(indent + property.Name + ": ");

        switch (property.Type)
        {
            case AssetPropertyType.Unknown:
                result.AppendLine("unknown");
                break;
            // A property group: its members follow on their own lines with "P " appended to the
            // current indent, so the first nesting level reads "  P ".
            case AssetPropertyType.Properties:
                result.AppendLine("properties ...");
                ((AssetProperties)property).Dump(result, indent + "P ");
                break;
            case AssetPropertyType.Boolean:
                result.AppendLine($"{((AssetPropertyBoolean)property).Value}");
                break;
            case AssetPropertyType.Enumeration:
                result.AppendLine($"{((AssetPropertyEnum)property).Value} (enum)");
                break;
            case AssetPropertyType.Integer:
                result.AppendLine($"{((AssetPropertyInteger)property).Value}");
                break;
            case AssetPropertyType.Float:
                // The suffixes f, L and UL mark float, 64-bit and unsigned 64-bit values, setting
                // them apart from doubles and ints in the text.
                result.AppendLine($"{((AssetPropertyFloat)property).Value}f");
                break;
            case AssetPropertyType.Double1:
                result.AppendLine($"{((AssetPropertyDouble)property).Value}");
                break;
            case AssetPropertyType.Double2:
                // Two-element double arrays are read through the untyped Value collection,
                // filtered to doubles, and joined with ", ".
                result.AppendLine(string.Join(", ", ((AssetPropertyDoubleArray2d)property).Value
                    .OfType<double>()
                    .Select(x => $"{x}"))
                    ?? "");
                break;
            case AssetPropertyType.Double3:
                result.AppendLine(string.Join(", ", ((AssetPropertyDoubleArray3d)property).GetValueAsDoubles()
                    .Select(x => $"{x}"))
                    ?? "");
                break;
            case AssetPropertyType.Double4:
                result.AppendLine(string.Join(", ", ((AssetPropertyDoubleArray4d)property).GetValueAsDoubles()
                    .Select(x => $"{x}"))
                    ?? "");
                break;
            case AssetPropertyType.Double44:
                // Matrix contents are not printed, only this marker.
                result.AppendLine("4x4 matrix");
                break;
            case AssetPropertyType.String:
                result.AppendLine("\"" + ((AssetPropertyString)property).Value + "\"");
                break;
            case AssetPropertyType.Time:
                result.AppendLine($"{((AssetPropertyTime)property).Value}");
                break;
            case AssetPropertyType.Distance:
                // The unit's type id follows the value; the null-conditional prints nothing after
                // the space when there is no unit id.
                result.AppendLine($"{((AssetPropertyDistance)property).Value} {((AssetPropertyDistance)property).GetUnitTypeId()?.TypeId}");
                break;
            // Nested assets are printed with two extra spaces of indent rather than a letter
            // prefix.
            case AssetPropertyType.Asset:
                result.AppendLine("asset ...");
                ((Asset)property).Dump(result, indent + "  ");
                break;
            case AssetPropertyType.Reference:
                result.AppendLine("reference");
                break;
            case AssetPropertyType.Longlong:
                result.AppendLine($"{((AssetPropertyInt64)property).Value}L");
                break;
            case AssetPropertyType.ULonglong:
                result.AppendLine($"{((AssetPropertyUInt64)property).Value}UL");
                break;
            case AssetPropertyType.List:
                result.AppendLine($"list");
                break;
            case AssetPropertyType.FloatArray:
                result.AppendLine(string.Join(", ", ((AssetPropertyFloatArray)property).GetValue()
                    .Select(x => $"{x}f"))
                    ?? "");
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Connected properties are listed after the property's own output, with "C " appended to
        // the indent; they are dumped by the same method and so may list connections of their own.
        indent += "C ";

        foreach (var p in property.GetAllConnectedProperties())
        {
            p.Dump(result, indent);
        }
    } 

    /// <summary>
    /// Returns null when FindByName finds no property of that name.
    /// </summary>
    public static AssetProperty? Get(this AssetProperties asset, string propertyName)
    {
        return asset.FindByName(propertyName);
    }

    /// <summary>
    /// The alias is looked up only when the primary name finds nothing, so a property present under
    /// both names returns the primary one.
    /// </summary>
    public static AssetProperty? Get(this AssetProperties asset, string propertyName, string alias)
    {
        return asset.FindByName(propertyName) ?? asset.FindByName(alias);
    }

    public static bool AsBoolean(this AssetProperty property)
    {
        if (property.Type == AssetPropertyType.Boolean)
        {
            return ((AssetPropertyBoolean)property).Value;
        }
        else
        {
            throw new InvalidCastException(
                $"property {property.Name} of type {property.Type} can't be cast to {typeof(bool)}");
        }
    }

    /// <summary>
    /// Enumeration properties are accepted as well, since their value converts to int.
    /// </summary>
    public static int AsInteger(this AssetProperty property)
    {
        switch (property.Type)
        {
            case AssetPropertyType.Enumeration:
                return ((AssetPropertyEnum)property).Value;
            case AssetPropertyType.Integer:
                return ((AssetPropertyInteger)property).Value;
            default:
                throw new InvalidCastException(
                    $"property {property.Name} of type {property.Type} can't be cast to {typeof(int)}");
        }
    }

    public static ElementId AsElementId(this AssetProperty property)
    {
        if (property.Type == AssetPropertyType.Longlong)
        {
            return new ElementId(((AssetPropertyInt64)property).Value);
        }
        else
        {
            throw new InvalidCastException(
                $"property {property.Name} of type {property.Type} can't be cast to {typeof(ElementId)}");
        }
    }
    /// <summary>
    /// Goes through AsInteger and a boxed cast; unboxing an int into TEnum works only for enums
    /// whose underlying type is int and otherwise throws InvalidCastException, while an int with no
    /// matching member still yields that numeric value.
    /// </summary>
    public static TEnum AsEnum<TEnum>(this AssetProperty property)
        where TEnum : Enum
    {
        return (TEnum)(object)property.AsInteger();
    }

    /// <summary>
    /// Float values are widened to double; integer types are not accepted.
    /// </summary>
    public static double AsDouble(this AssetProperty property)
    {
        switch (property.Type)
        {
            case AssetPropertyType.Float:
                return ((AssetPropertyFloat)property).Value;
            case AssetPropertyType.Double1:
                return ((AssetPropertyDouble)property).Value;
            default:
                throw new InvalidCastException(
                    $"property {property.Name} of type {property.Type} can't be cast to {typeof(double)}");
        }
    }

    /// <summary>
    /// Converts the stored value from the property's own unit into Revit internal units, which are
    /// feet for length, so 304.8 in millimetres becomes 1.0.
    /// </summary>
    public static double AsDistance(this AssetProperty property)
    {
        if (property.Type == AssetPropertyType.Distance)
        {
            return UnitUtils.ConvertToInternalUnits(
                ((AssetPropertyDistance)property).Value,
                ((AssetPropertyDistance)property).GetUnitTypeId());
        }
        else
        {
            throw new InvalidCastException(
                $"property {property.Name} of type {property.Type} can't be cast to {typeof(double)} distance");
        }
    }

    /// <summary>
    /// Accepts only a Double2 holding exactly two doubles; the list pattern fails for any other
    /// count, and the components are narrowed to float.
    /// </summary>
    public static Vector2 AsVector2(this AssetProperty property)
    {
        if (property.Type == AssetPropertyType.Double2
            && ((AssetPropertyDoubleArray2d)property).Value.OfType<double>().ToList() is [var x, var y])
        {
            return new((float)x, (float)y);
        }
        else
        {
            throw new InvalidCastException(
                $"property {property.Name} of type {property.Type} can't be cast to {typeof(Vector2)}");
        }
    }

    /// <summary>
    /// Takes exactly three components from either a Double3 or a FloatArray; a wrong count breaks
    /// out of the switch to the shared throw.
    /// </summary>
    public static Vector3 AsVector3(this AssetProperty property)
    {
        switch (property.Type)
        {
            case AssetPropertyType.Double3:
                if (((AssetPropertyDoubleArray3d)property).GetValueAsDoubles() is [var x, var y, var z])
                {
                    return new((float)x, (float)y, (float)z);
                }
                break;
            case AssetPropertyType.FloatArray:
                if (((AssetPropertyFloatArray)property).GetValue() is [var xf, var yf, var zf])
                {
                    return new(xf, yf, zf);
                }
                break;
        }
        throw new InvalidCastException(
            $"property {property.Name} of type {property.Type} can't be cast to {typeof(Vector3)}");
    }

    /// <summary>
    /// Same as AsVector3 for Double3, but also accepts a four-element Double4 and drops its fourth
    /// component, so (0.2, 0.4, 0.6, 1) yields (0.2, 0.4, 0.6); FloatArray is not accepted here.
    /// </summary>
    public static Vector3 AsColor(this AssetProperty property)
    {
        switch (property.Type)
        {
            case AssetPropertyType.Double3:
                if (((AssetPropertyDoubleArray3d)property).GetValueAsDoubles() is [var x, var y, var z])
                {
                    return new((float)x, (float)y, (float)z);
                }
                break;
            case AssetPropertyType.Double4:
                if (((AssetPropertyDoubleArray4d)property).GetValueAsDoubles() is [var r, var g, var b, _])
                {
                    return new((float)r, (float)g, (float)b);
                }
                break;
        }
        throw new InvalidCastException(
            $"property {property.Name} of type {property.Type} can't be cast to {typeof(Vector3)}");
    }

    public static string AsString(this AssetProperty property)
    {
        if (property.Type == AssetPropertyType.String)
        {
            return ((AssetPropertyString)property).Value;
        }
        else
        {
            throw new InvalidCastException(
                $"property {property.Name} of type {property.Type} can't be cast to {typeof(string)}");
        }
    }
}
