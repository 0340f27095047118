// Stands in for the asset storage behind Revit's appearance and light assets: reads one asset block of the
// model file (property lines up to "end", see ASSETS.md) into an Asset with typed properties and connected assets.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
    /// <summary>
    /// Builds an Asset from lines pulled through nextLine until a trimmed line reads "end",
    /// skipping blank and # lines; running out of input first throws FormatException. A schema gets
    /// "Schema" appended unless it already ends so, e.g. "Generic" becomes "GenericSchema". An
    /// "asset" line reads a nested block recursively from the same source and attaches it to the
    /// property just before. A repeated property name replaces the earlier one. Parse errors are
    /// rethrown naming the asset and line.
    /// </summary>
    internal static class AssetReader
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static Asset Read(string name, string schema, Func<string?> nextLine, string baseDirectory)
        {
            var asset = new Asset(name, "");
            if (!string.IsNullOrEmpty(schema))
            {
                asset.Items.Add(new AssetPropertyString(SchemaCommon.BaseSchema, schema.EndsWith("Schema") ? schema : schema + "Schema"));
            }

            AssetProperty? last = null;
            for (var line = nextLine(); ; line = nextLine())
            {
                if (line == null)
                {
                    throw new FormatException($"asset '{name}': missing 'end'");
                }

                line = line.Trim();
                if (line == "end")
                {
                    return asset;
                }

                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                var words = line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length < 2)
                {
                    throw new FormatException($"asset '{name}': bad line '{line}'");
                }

                if (words[0] == "asset")
                {
                    // "asset <Schema> [<name>]": an asset connected to the property on the line before.
                    var connected = Read(words.Length > 2 ? words[2] : words[1], words[1], nextLine, baseDirectory);
                    (last ?? throw new FormatException($"asset '{name}': 'asset' before any property")).Connected.Add(connected);
                    continue;
                }

                try
                {
                    last = Parse(words[0], words[1], words.Skip(2).ToArray(), RestOf(line, 2), baseDirectory);
                }
                catch (Exception e) when (e is FormatException or OverflowException or IndexOutOfRangeException)
                {
                    throw new FormatException($"asset '{name}': bad line '{line}': {e.Message}", e);
                }

                asset.Items.RemoveAll(p => p.Name == last.Name);
                asset.Items.Add(last);
            }
        }

        private static AssetProperty Parse(string type, string name, string[] v, string rest, string baseDirectory)
        {
            double D(int i) => double.Parse(v[i], Inv);
            double[] Ds() => v.Select(x => double.Parse(x, Inv)).ToArray();
            switch (type)
            {
                case "bool": return new AssetPropertyBoolean(name, bool.Parse(v[0]));
                case "int": return new AssetPropertyInteger(name, int.Parse(v[0], Inv));
                case "enum": return new AssetPropertyEnum(name, int.Parse(v[0], Inv));
                case "long": return new AssetPropertyInt64(name, long.Parse(v[0], Inv));
                case "ulong": return new AssetPropertyUInt64(name, ulong.Parse(v[0], Inv));
                case "float": return new AssetPropertyFloat(name, float.Parse(v[0], Inv));
                case "double": return new AssetPropertyDouble(name, D(0));
                case "string": return new AssetPropertyString(name, rest);
                case "path": return new AssetPropertyString(name, ResolvePath(rest, baseDirectory));
                case "time": return new AssetPropertyTime(name, DateTime.Parse(rest, Inv, DateTimeStyles.RoundtripKind));
                case "color": return new AssetPropertyDoubleArray4d(name, v.Length == 3 ? new[] { D(0), D(1), D(2), 1.0 } : Ds().Take(4).ToArray());
                case "double2": return new AssetPropertyDoubleArray2d(name, Ds().Take(2).ToArray());
                case "double3": return new AssetPropertyDoubleArray3d(name, Ds().Take(3).ToArray());
                case "floats": return new AssetPropertyFloatArray(name, v.Select(x => float.Parse(x, Inv)).ToArray());
                case "distance": return new AssetPropertyDistance(name, D(0), new ForgeTypeId(UnitTypeId(v.Length > 1 ? v[1] : "ft")));
                case "ref": return new AssetPropertyReference(name);
                default: throw new FormatException($"unknown property type '{type}'");
            }
        }

        private static string UnitTypeId(string unit) => "autodesk.unit.unit:" + unit switch
        {
            "ft" => "feet", "in" => "inches", "m" => "meters", "cm" => "centimeters", "mm" => "millimeters",
            _ => throw new FormatException($"unknown length unit '{unit}'"),
        } + "-1.0.1";

        // A relative image path is made absolute when the file is found beside the model file; otherwise it
        // stays as written (e.g. a bare file name that the add-in's texture search is to find).
        private static string ResolvePath(string path, string baseDirectory)
        {
            if (path.Length == 0 || Path.IsPathRooted(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return path;
            }

            var full = Path.GetFullPath(Path.Combine(baseDirectory, path));
            return File.Exists(full) ? full : path;
        }

        // The text after the first n words of a line, spaces inside it kept.
        private static string RestOf(string line, int n)
        {
            var i = 0;
            for (var w = 0; w < n; w++)
            {
                while (i < line.Length && char.IsWhiteSpace(line[i])) i++;
                while (i < line.Length && !char.IsWhiteSpace(line[i])) i++;
            }

            return line.Substring(i).Trim();
        }
    }
}
