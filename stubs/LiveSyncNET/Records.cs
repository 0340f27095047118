// Stands in for what the renderer shows of a LiveSync document: a readable record of it in a folder,
// <LIVESYNC_RECORD_DIR or <temp>/livesync-records>/<document name>/ (layout in the README).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;

namespace LiveSyncNET.Export
{
    public static class Records
    {
        internal static string Root => Settings.Get("RECORD_DIR") ?? Path.Combine(Path.GetTempPath(), "livesync-records");

        internal static string FolderFor(string documentName)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':' }).ToArray();
            return Path.Combine(Root, new string(documentName.Select(c => invalid.Contains(c) ? '_' : c).ToArray()));
        }

        // A new document starts a fresh record: an earlier close request and textures are removed.
        internal static void Start(DocumentWriter document)
        {
            var textures = Path.Combine(document.Folder, "textures");
            if (Directory.Exists(textures)) Directory.Delete(textures, true);
            File.Delete(Path.Combine(document.Folder, "close"));
            Write(document);
        }

        // Writes nothing once the document is deleted (its record is final, and a new document may have its folder).
        internal static void WriteTexture(DocumentWriter document, TextureWriter texture)
        {
            if (document.Deleted) return;
            Directory.CreateDirectory(Path.Combine(document.Folder, "textures"));
            if (texture.Png != null) File.WriteAllBytes(Path.Combine(document.Folder, "textures", $"{texture.ElementId}.png"), texture.Png);
        }

        // The record keeps what was last pushed; only its status changes.
        internal static void MarkDeleted(DocumentWriter document)
        {
            var path = Path.Combine(document.Folder, "document.txt");
            var lines = File.ReadAllLines(path);
            lines[0] = lines[0].Replace(" status=live ", " status=deleted ");
            File.WriteAllLines(path, lines);
        }

        // Called with the document's gate held; like WriteTexture, nothing once the document is deleted.
        internal static void Write(DocumentWriter d)
        {
            if (d.Deleted) return;
            var s = new StringBuilder();
            s.Append($"document name={Q(d.Name)} id={d.DocumentId} type={d.Type} app={d.App} status=live")
             .Append($" pushes={d.Pushes} init_complete={YesNo(d.InitCompleted)} sync_enabled={(d.SyncEnabled?.ToString() ?? "-")} updated={DateTime.Now:s}\n");
            foreach (var m in d.Elements.OfType<MaterialWriter>().Where(m => m.Material != null))
            {
                s.Append($"material id={m.ElementId} name={Q(m.Material!.Name)}");
                foreach (var p in m.Material.Properties) s.Append($" {p.Key}={Value(p.Value)}");
                foreach (var t in m.Material.Textures) s.Append($" {t.Key}=texture:{TextureOf(d, t.Value)?.ElementId.ToString() ?? "missing"}");
                s.Append('\n');
            }
            foreach (var w in d.Elements.OfType<MeshWriter>().Where(w => w.Mesh != null))
            {
                var mesh = w.Mesh!;
                var material = MaterialOf(d, mesh.Material);
                var points = mesh.Has(VertexSemantic.eVertexPosition) ? mesh.Positions : new Vector3[0];
                s.Append($"mesh id={w.ElementId} material={material?.ElementId.ToString() ?? "-"} material_name={Q(material?.Material?.Name ?? "")}")
                 .Append($" polygon={(mesh.Polygon == PolygonSize.eEdge ? "edge" : "triangle")} vertices={mesh.VertexCount}")
                 .Append($" {(mesh.Polygon == PolygonSize.eEdge ? "edges" : "triangles")}={mesh.PolygonCount} instances={string.Join(",", w.Instances)}");
                if (points.Length > 0)
                    s.Append($" bounds_min={V(points.Aggregate(Vector3.Min))} bounds_max={V(points.Aggregate(Vector3.Max))}");
                s.Append('\n');
            }
            foreach (var t in d.Elements.OfType<TextureWriter>().Where(t => t.Source != null))
                s.Append($"texture id={t.ElementId} source={Q(t.SourcePath ?? "")} width={t.Width} height={t.Height} normal_map={YesNo(t.IsNormalMap)} image={(t.Png == null ? "-" : $"textures/{t.ElementId}.png")}\n");
            foreach (var l in d.Elements.OfType<LightWriter>().Where(l => l.Light != null))
            {
                var a = l.Light!;
                var m = a.GlobalMatrix;
                s.Append($"light id={l.ElementId} name={Q(l.Name ?? a.Name)} persistent_id={Q(a.PersistentId)} color={V(a.Color)} brightness={F(a.Brightness)} falloff={F(a.Falloff)}")
                 .Append($" distribution={a.Distribution} inner_angle={F(a.InnerAngleDeg)} outer_angle={F(a.OuterAngleDeg)} ies={YesNo(a.IesData != null)}")
                 .Append($" emitter={a.Emitter} emitter_dimensions={V(a.EmitterDimensions)} position={V(m.Translation)}\n");
            }
            if (d.Camera is { } c)
                s.Append($"camera name={Q(c.Name)} type={(c.Type == CameraType.eCameraPerspective ? "perspective" : "orthogonal")} position={V(c.Position)} direction={V(c.Direction)} up={V(c.Up)}")
                 .Append($" look_at={V(c.LookAt)} fov={F(c.FovDeg)} near={F(c.NearZ)} far={F(c.FarZ)} width={F(c.Width)} height={F(c.Height)}\n");
            foreach (var e in d.Elements.OfType<EnvironmentWriter>().Where(e => e.Environment != null))
            {
                var a = e.Environment!;
                s.Append($"environment id={e.ElementId} sun_strength={F(a.SunStrength)} shadow_strength={F(a.ShadowStrength)} sun_direction={(a.SunDirection is { } dir ? V(dir) : "-")}")
                 .Append($" location={Q(a.Location ?? "")} latitude={D(a.Latitude)} longitude={D(a.Longitude)} north_angle={D(a.NorthAngle)} date={(a.Date?.ToString("s") ?? "-")}")
                 .Append($" time={(a.Time?.time.ToString("s") ?? "-")} timezone={(a.Time?.timezone.ToString() ?? "-")} dst={(a.Time is { } t ? YesNo(t.dst) : "-")}\n");
            }
            foreach (var stat in d.Elements.OfType<StatsWriter>().SelectMany(w => w.Stats))
                s.Append($"stat key={Q(stat.Key)} value={Q(stat.Value)}\n");

            Directory.CreateDirectory(d.Folder);
            var path = Path.Combine(d.Folder, "document.txt");
            File.WriteAllText(path + ".tmp", s.ToString());
            File.Delete(path);
            File.Move(path + ".tmp", path);
        }

        internal static MaterialWriter? MaterialOf(DocumentWriter d, MaterialAsset? asset) =>
            asset == null ? null : d.Elements.OfType<MaterialWriter>().FirstOrDefault(m => ReferenceEquals(m.Source, asset));

        internal static TextureWriter? TextureOf(DocumentWriter d, TextureAsset asset) =>
            d.Elements.OfType<TextureWriter>().FirstOrDefault(t => ReferenceEquals(t.Source, asset));

        internal static string F(float value) => value.ToString("0.######", CultureInfo.InvariantCulture);
        internal static string D(double? value) => value?.ToString("0.######", CultureInfo.InvariantCulture) ?? "-";
        internal static string V(Vector3 v) => $"({F(v.X)} {F(v.Y)} {F(v.Z)})";
        internal static string Value(object value) => value switch { float f => F(f), Vector3 v => V(v), _ => Q(value.ToString()) };
        private static string Q(string text) => "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
        private static string YesNo(bool value) => value ? "yes" : "no";
    }
}
