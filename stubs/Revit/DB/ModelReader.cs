// Stands in for Revit's own file loading: reads the plain-text model format described in MODEL.md into the
// elements of a document (the appearance and light asset blocks are read by Visual's AssetReader).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.DB
{
    internal static class ModelReader
    {
        /// <summary>
        /// In every document read here, the sun, the internal location and the base and survey
        /// points get these fixed ids. In Revit, these elements keep the ids stored in the project
        /// file.
        /// </summary>
        internal const long SunId = 1, LocationId = 2, BasePointId = 3, SurveyPointId = 4, AssetIdOffset = 1000000;

        private class Line
        {
            public readonly List<string> T;
            public Line(string text) =>
                T = Regex.Matches(text.Split('#')[0], "\"([^\"]*)\"|(\\S+)").Cast<Match>()
                    .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();

            private int At(string key) => T.IndexOf(key, 1);
            public bool Has(string key) => At(key) > 0;
            public string? Str(string key) => At(key) is var i and > 0 ? T[i + 1] : null;
            public double Num(int index) => double.Parse(T[index], CultureInfo.InvariantCulture);
            public double Num(string key, double fallback) => At(key) is var i and > 0 ? Num(i + 1) : fallback;
            public XYZ Vec(int index) => new(Num(index), Num(index + 1), Num(index + 2));
            public XYZ? Vec(string key) => At(key) is var i and > 0 ? Vec(i + 1) : null;
            public ElementId? Id(string key) => At(key) is var i and > 0 ? new ElementId(long.Parse(T[i + 1])) : null;
            public IEnumerable<ElementId> Ids(string key) => At(key) is var i and > 0
                ? T.Skip(i + 1).TakeWhile(x => long.TryParse(x, out _)).Select(x => new ElementId(long.Parse(x)))
                : Enumerable.Empty<ElementId>();
        }

        // Reads the file's elements for the document; with header, also the document's own settings (title, path, ...).
        public static List<Element> Read(string path, Document doc, bool header)
        {
            var lines = File.ReadAllLines(path);
            var dir = Path.GetDirectoryName(Path.GetFullPath(path))!;
            var location = new ProjectLocation(doc, new ElementId(LocationId)) { Source = "" };
            location.SetName("Internal");
            var sun = new SunAndShadowSettings(doc, new ElementId(SunId)) { Source = "" };
            var elements = new List<Element>
            {
                location, sun, new BasePoint(doc, new ElementId(BasePointId), false) { Source = "" },
                new BasePoint(doc, new ElementId(SurveyPointId), true) { Source = "" },
            };
            Element? current = null;
            string? activeView = null;
            var n = 0;
            string? Next() => n < lines.Length ? lines[n++] : null;
            var block = "";
            string? NextInBlock()
            {
                var l = Next();
                if (l != null)
                    block += "\n" + l;
                return l;
            }

            T Add<T>(T element, string source) where T : Element
            {
                if (elements.Any(e => e.Id == element.Id))
                    throw new FormatException($"{path}:{n}: element id {element.Id} is used twice");
                elements.Add(element);
                element.Source = source;
                return element;
            }

            while (Next() is { } text)
            {
                var line = new Line(text);
                if (line.T.Count == 0)
                    continue;
                var id = line.T.Count > 1 && long.TryParse(line.T[1], out var raw) ? new ElementId(raw) : ElementId.InvalidElementId;
                switch (line.T[0])
                {
                    case "document" when header:
                        doc.Title = line.T[1];
                        break;
                    case "path" when header:
                        doc.PathName = line.T[1] == "" ? "" : Path.GetFullPath(Path.Combine(dir, line.T[1]));
                        break;
                    case "active" when header:
                        activeView = line.T[1];
                        break;
                    case "mass" when header:
                        doc.MassDisplayTemporaryOverride = MassDisplayTemporaryOverrideType.ShowMassFormAndFloors;
                        break;
                    case "document" or "path" or "active" or "mass":
                        break;
                    case "category":
                        doc.GetCategory(ParseCategory(line.T[1])).LineColor = ReadColor(line, "color");
                        break;
                    case "location":
                        location.SetName(line.T[1]);
                        location.Offset = new XYZ(line.Num("ew", 0), line.Num("ns", 0), line.Num("elev", 0));
                        location.NorthAngle = Rad(line.Num("north", 0));
                        (location.Latitude, location.Longitude) = (Rad(line.Num("lat", 0)), Rad(line.Num("lon", 0)));
                        location.TimeZone = line.Num("tz", 0);
                        location.Source = text;
                        break;
                    case "basepoint" or "surveypoint":
                        var point = (BasePoint)elements.First(e => e.Id.Raw == (line.T[0] == "basepoint" ? BasePointId : SurveyPointId));
                        point.Position = line.Vec(1);
                        point.Source = text;
                        break;
                    case "sun":
                        sun.Source = text;
                        sun.UsesDST = line.Has("dst");
                        sun.RelativeToView = line.Has("relative");
                        if (line.T[1] == "lighting")
                        {
                            sun.SunAndShadowType = SunAndShadowType.Lighting;
                            (sun.Azimuth, sun.Altitude) = (Rad(line.Num("azimuth", 0)), Rad(line.Num("altitude", 0)));
                        }
                        else
                        {
                            // given in the project's local time; Revit keeps the frame time in UTC
                            var local = DateTime.Parse(line.T[2], CultureInfo.InvariantCulture);
                            sun.SunAndShadowType = SunAndShadowType.StillImage;
                            sun.ActiveFrameTime = DateTime.SpecifyKind(local.AddHours(-location.TimeZone - (sun.UsesDST ? 1 : 0)), DateTimeKind.Utc);
                        }
                        break;
                    case "material":
                        var material = Add(new Material(doc, id) { Color = ReadColor(line, "color") }, text);
                        material.SetName(line.T[2]);
                        current = material;
                        break;
                    case "type":
                        var type = Add(new ElementType(doc, id), text);
                        type.SetName(line.T[2]);
                        if (line.Has("decal"))
                            type.OwnParameters.Add(new Parameter(BuiltInParameter.ELEM_FROM_DECAL, null));
                        current = type;
                        break;
                    case "view":
                        current = Add(ReadView(doc, id, line), text);
                        break;
                    case "element":
                        current = Add(ReadElement(doc, id, line), text);
                        break;
                    case "storage":
                        current = Add(ReadStorage(doc, id, line), text);
                        break;
                    case "tri" when current is { } owner:
                        if (owner.Faces.LastOrDefault() is not { Planar: false } mesh)
                            owner.Faces.Add(mesh = new ModelFace { MaterialId = owner.Faces.FirstOrDefault()?.MaterialId ?? MaterialOf(owner) });
                        foreach (var corner in new[] { 1, 4, 7 })
                        {
                            var p = line.Vec(corner);
                            var index = mesh.Points.FindIndex(q => q.IsAlmostEqualTo(p));
                            mesh.Indices.Add(index >= 0 ? index : mesh.Points.Count);
                            if (index < 0)
                                mesh.Points.Add(p);
                        }
                        owner.Source += "\n" + text;
                        break;
                    case "asset" when current is { } owner:
                        block = text;
                        var asset = AssetReader.Read(line.T[1], line.T[2], NextInBlock, dir);
                        owner.Source += "\n" + block;
                        switch (owner)
                        {
                            case Material m:
                                var assetElement = Add(new AppearanceAssetElement(doc, new ElementId(AssetIdOffset + m.Id.Raw), asset), block);
                                assetElement.SetName(asset.Name);
                                m.AppearanceAssetId = assetElement.Id;
                                break;
                            case FamilyInstance light:
                                light.LightAsset = asset;
                                break;
                            case ElementType decalType:
                                decalType.Appearance = asset;
                                break;
                            default:
                                throw new FormatException($"{path}:{n}: an asset block belongs after a material, a light or a decal type");
                        }
                        break;
                    default:
                        throw new FormatException($"{path}:{n}: cannot read '{text.Trim()}'");
                }
            }

            if (activeView != null)
                doc.ActiveViewId = elements.OfType<View>().FirstOrDefault(v => v.Name == activeView)?.Id
                    ?? throw new FormatException($"{path}: no view named '{activeView}'");
            return elements;
        }

        private static double Rad(double degrees) => degrees * Math.PI / 180;

        private static BuiltInCategory ParseCategory(string name) => (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), name);

        private static Color ReadColor(Line line, string key) => line.Vec(key) is { } c
            ? new Color((byte)c.X, (byte)c.Y, (byte)c.Z)
            : Color.InvalidColorValue;

        private static ElementId? MaterialOf(Element element) =>
            element.get_Parameter(BuiltInParameter.ELEM_FROM_DECAL)?.Value;

        private static View ReadView(Document doc, ElementId id, Line line)
        {
            View view = line.T[3] == "plan" ? new ViewPlan(doc, id) : new View3D(doc, id)
            {
                IsPerspective = line.T[3] == "perspective",
                Orientation = new ViewOrientation3D(line.Vec("eye")!, line.Vec("up") ?? XYZ.BasisZ, line.Vec("forward")!),
                FieldOfView = Rad(line.Num("fov", 50)),
                Width = line.Num("size", 60),
                Height = line.Has("size") ? line.Num(line.T.IndexOf("size") + 2) : 40,
            };
            view.SetName(line.T[2]);
            view.IsTemplate = line.Has("template");
            view.Hidden = new HashSet<ElementId>(line.Ids("hide"));
            return view;
        }

        private static Element ReadElement(Document doc, ElementId id, Line line)
        {
            var category = ParseCategory(line.T[2]);
            var instance = line.Has("at") || line.Has("rotate") || line.Has("symbol") || category == BuiltInCategory.OST_LightingFixtures;
            var element = instance ? new FamilyInstance(doc, id) : new Element(doc, id);
            element.CategoryId = category;
            element.SetName(line.Str("name") ?? "");
            element.HostId = line.Id("host") ?? ElementId.InvalidElementId;
            element.TypeId = line.Id("symbol") ?? line.Id("decal") ?? ElementId.InvalidElementId;
            if (line.Id("decal") is { } decalType)
                element.OwnParameters.Add(new Parameter(BuiltInParameter.ELEM_FROM_DECAL, decalType));
            if (element is FamilyInstance fi)
            {
                fi.Placement = Transform.CreateRotationZ(Rad(line.Num("rotate", 0)), line.Vec("at") ?? XYZ.Zero);
            }

            if (line.Has("box"))
                AddBox(element, line.Vec("box")!, line.Vec(line.T.IndexOf("box") + 4), line.Id("material") ?? MaterialOf(element));
            else if (line.Id("material") is { } material)
                element.Faces.Add(new ModelFace { MaterialId = material });   // filled by the tri lines
            return element;
        }

        // A DataStorage element with one entity of the schema: a Guid field and a string array field (the schema is
        // made with these two fields when the session has none under that GUID yet).
        private static DataStorage ReadStorage(Document doc, ElementId id, Line line)
        {
            var schemaGuid = Guid.Parse(line.Str("schema"));
            int key = line.T.IndexOf("guid"), value = line.T.IndexOf("strings");
            var schema = Schema.Lookup(schemaGuid);
            if (schema == null)
            {
                var builder = new SchemaBuilder(schemaGuid);
                builder.AddSimpleField(line.T[key + 1], typeof(Guid));
                builder.AddArrayField(line.T[value + 1], typeof(string));
                schema = builder.Finish();
            }

            Field FieldAt(int at) => schema.GetField(line.T[at + 1]) ?? throw new FormatException($"schema {schemaGuid} has no field {line.T[at + 1]}");
            var entity = new Entity(schema);
            entity.Set(FieldAt(key), Guid.Parse(line.T[key + 2]));
            entity.Set<IList<string>>(FieldAt(value), line.T.Skip(value + 2).ToList());
            var storage = new DataStorage(doc, id);
            storage.Store(entity);
            return storage;
        }

        // Six planar faces, each a quad of two triangles turning counter-clockwise seen from outside.
        private static void AddBox(Element element, XYZ min, XYZ max, ElementId? material)
        {
            double[] lo = { min.X, min.Y, min.Z }, hi = { max.X, max.Y, max.Z };
            foreach (var (axis, sign, u, v) in new[] { (0, 1, 1, 2), (0, -1, 2, 1), (1, 1, 2, 0), (1, -1, 0, 2), (2, 1, 0, 1), (2, -1, 1, 0) })
            {
                var face = new ModelFace { Planar = true, MaterialId = material };
                foreach (var (du, dv) in new[] { (0, 0), (1, 0), (1, 1), (0, 1) })
                {
                    var p = new double[3];
                    p[axis] = sign > 0 ? hi[axis] : lo[axis];
                    p[u] = du == 0 ? lo[u] : hi[u];
                    p[v] = dv == 0 ? lo[v] : hi[v];
                    face.Points.Add(new XYZ(p[0], p[1], p[2]));
                }

                face.Indices.AddRange(new[] { 0, 1, 2, 0, 2, 3 });
                element.Faces.Add(face);
            }
        }
    }
}
