// Stands in for the SDK's COLLADA export (LiveSyncNET.Collada): writes a COLLADA 1.4.1 file from what a
// DocumentReader reads (geometry per material, effects, images, nodes, lights, sun, extras, thumbnail).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Xml;
using LiveSyncNET.Export;

namespace LiveSyncNET.Collada
{
    public sealed class ColladaSettings
    {
        public string FilePath { get; set; } = "";
        public bool CollectTextures { get; set; }   // copy the texture images beside the file (else refer to their source files)
        public bool EmbedTextures { get; set; }     // put the images inside the file
        public bool ExportNodes { get; set; }       // one node per mesh (else one node for the model)
        public bool ExportLights { get; set; }      // lights and the sun
        public bool StrictMode { get; set; }        // only schema-valid 1.4.1 content (extras at the root, no FCOLLADA bump)
        public bool CreateFakeAlbedo { get; set; }  // a material with neither albedo colour nor map gets a grey diffuse
        public string PluginName { get; set; } = "";
        public byte[]? Thumbnail { get; set; }
        internal readonly Dictionary<string, string> Extras = new();

        public void SetExtras(string key, object value) =>
            Extras[key] = value is bool b ? (b ? "true" : "false") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? "";
    }

    public static class ColladaExporter
    {
        public static bool SaveAsCollada(ColladaSettings settings, DocumentReader? reader)
        {
            var document = reader?.Document;
            if (document == null || string.IsNullOrWhiteSpace(settings.FilePath))
            {
                Logger.Log(LoggerLevel.ERROR, "COLLADA export: no document or no file path");
                return false;
            }
            try
            {
                lock (document.Gate) new Writer(settings, document).Write();
                Logger.Log(LoggerLevel.INFO, $"COLLADA export written to {settings.FilePath}");
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException
                || e is NotSupportedException || e is System.Security.SecurityException || e is System.Runtime.InteropServices.ExternalException)
            {
                Logger.Log(LoggerLevel.ERROR, $"COLLADA export to {settings.FilePath} failed: {e.Message}");
                return false;
            }
        }

        private sealed class Writer
        {
            private readonly ColladaSettings settings;
            private readonly DocumentWriter doc;
            private readonly HashSet<string> files = new(StringComparer.OrdinalIgnoreCase);
            private readonly string dir, baseName;
            private XmlWriter x = null!;

            public Writer(ColladaSettings settings, DocumentWriter doc)
            {
                this.settings = settings;
                this.doc = doc;
                var path = Path.GetFullPath(settings.FilePath);
                dir = Path.GetDirectoryName(path)!;
                baseName = Path.GetFileNameWithoutExtension(path);
            }

            public void Write()
            {
                var meshes = doc.Elements.OfType<MeshWriter>().Where(m => m.Mesh != null && m.Mesh.VertexCount > 0).ToList();
                var materials = doc.Elements.OfType<MaterialWriter>().Where(m => m.Material != null).ToList();
                var textures = materials.SelectMany(m => m.Material!.Textures.Values).Select(t => Records.TextureOf(doc, t))
                    .Where(t => t?.Png != null).Distinct().ToList();
                var lights = doc.Elements.OfType<LightWriter>().Where(l => l.Light != null && settings.ExportLights).ToList();
                var env = doc.Elements.OfType<EnvironmentWriter>().Select(e => e.Environment).LastOrDefault(e => e != null);
                var sun = settings.ExportLights && env?.SunDirection is { } d && d != Vector3.Zero ? Vector3.Normalize(new Vector3(d.X, d.Z, -d.Y)) : (Vector3?)null;

                var stream = new MemoryStream();
                using (x = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
                {
                    x.WriteStartElement("COLLADA", "http://www.collada.org/2005/11/COLLADASchema");
                    x.WriteAttributeString("version", "1.4.1");
                    Start("asset");
                    Start("contributor"); Elem("author", Environment.UserName); Elem("authoring_tool", settings.PluginName); End();
                    var now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                    Elem("created", now); Elem("modified", now);
                    Start("unit", ("name", "meter"), ("meter", "1")); End();
                    Elem("up_axis", "Y_UP");
                    if (!settings.StrictMode) Extras(env);
                    End();

                    // COLLADA 1.4.1 libraries hold at least one item: empty ones are left out.
                    if (textures.Count > 0 || settings.Thumbnail != null)
                    {
                        Start("library_images");
                        foreach (var t in textures)
                            Image($"image-{t!.ElementId}", (Path.GetFileNameWithoutExtension(t.SourcePath) ?? $"texture{t.ElementId}") + (t.IsNormalMap ? "_normal" : ""), t.Png!, t.SourcePath);
                        if (settings.Thumbnail != null) Image("thumbnail", baseName + "_thumbnail", settings.Thumbnail, null);
                        End();
                    }
                    if (materials.Count > 0)
                    {
                        Start("library_effects");
                        foreach (var m in materials) Effect(m);
                        End();
                        Start("library_materials");
                        foreach (var m in materials) { Start("material", ("id", $"material-{m.ElementId}"), ("name", m.Material!.Name)); Start("instance_effect", ("url", $"#effect-{m.ElementId}")); End(); End(); }
                        End();
                    }
                    if (meshes.Count > 0)
                    {
                        Start("library_geometries");
                        foreach (var m in meshes) Geometry(m);
                        End();
                    }
                    if (lights.Count > 0 || sun != null)
                    {
                        Start("library_lights");
                        foreach (var l in lights) Light(l);
                        if (sun != null) { Start("light", ("id", "sun"), ("name", "Sun")); Start("technique_common"); Start("directional"); Elem("color", "1 1 1"); End(); End(); End(); }
                        End();
                    }

                    Start("library_visual_scenes");
                    Start("visual_scene", ("id", "scene"), ("name", baseName));
                    if (!settings.ExportNodes) Start("node", ("id", "model"), ("name", baseName));
                    foreach (var m in meshes)
                    {
                        var material = Records.MaterialOf(doc, m.Mesh!.Material);
                        if (settings.ExportNodes) Start("node", ("id", $"node-{m.ElementId}"), ("name", material?.Material?.Name ?? $"mesh {m.ElementId}"));
                        InstanceGeometry(m, material);
                        if (settings.ExportNodes) End();
                    }
                    if (!settings.ExportNodes) End();
                    foreach (var l in lights)
                    {
                        Start("node", ("id", $"light-node-{l.ElementId}"), ("name", l.Name ?? l.Light!.Name));
                        Elem("matrix", Matrix(MirrorZ * l.Light!.GlobalMatrix * MirrorZ));
                        Start("instance_light", ("url", $"#light-{l.ElementId}")); End();
                        End();
                    }
                    if (sun is { } z)
                    {
                        var xAxis = Vector3.Cross(Vector3.UnitY, z).Length() < 1e-4f ? Vector3.UnitX : Vector3.Normalize(Vector3.Cross(Vector3.UnitY, z));
                        var yAxis = Vector3.Cross(z, xAxis);
                        Start("node", ("id", "sun-node"), ("name", "Sun"));
                        Elem("matrix", Matrix(new Matrix4x4(xAxis.X, xAxis.Y, xAxis.Z, 0, yAxis.X, yAxis.Y, yAxis.Z, 0, z.X, z.Y, z.Z, 0, 0, 0, 0, 1)));
                        Start("instance_light", ("url", "#sun")); End();
                        End();
                    }
                    End(); End();
                    Start("scene"); Start("instance_visual_scene", ("url", "#scene")); End(); End();
                    if (settings.StrictMode) Extras(env);
                    x.WriteEndElement();
                }
                File.WriteAllBytes(settings.FilePath, stream.ToArray());
            }

            private void Extras(EnvironmentAsset? env)
            {
                Start("extra"); Start("technique", ("profile", "LiveSync"));
                Elem("plugin", settings.PluginName);
                foreach (var e in settings.Extras) Elem(XmlConvert.EncodeLocalName(e.Key), e.Value);
                if (env != null)
                {
                    Start("sun", ("strength", Records.F(env.SunStrength)), ("shadow_strength", Records.F(env.ShadowStrength)));
                    if (env.SunDirection is { } d) x.WriteAttributeString("direction", $"{Records.F(d.X)} {Records.F(d.Y)} {Records.F(d.Z)}");
                    if (env.Location != null) x.WriteAttributeString("location", env.Location);
                    if (env.Latitude != null) x.WriteAttributeString("latitude", Records.D(env.Latitude));
                    if (env.Longitude != null) x.WriteAttributeString("longitude", Records.D(env.Longitude));
                    if (env.NorthAngle != null) x.WriteAttributeString("north_angle", Records.D(env.NorthAngle));
                    if (env.Time is { } t) x.WriteAttributeString("time", $"{t.time:s}{(t.timezone >= 0 ? "+" : "-")}{Math.Abs(t.timezone):00}:00");
                    End();
                }
                if (settings.Thumbnail != null) { Start("thumbnail", ("image", "#thumbnail")); End(); }
                End(); End();
            }

            private void Image(string id, string name, byte[] png, string? source)
            {
                Start("image", ("id", id), ("name", name));
                if (settings.EmbedTextures)
                {
                    x.WriteAttributeString("format", "PNG");
                    Elem("data", BitConverter.ToString(png).Replace("-", ""));
                }
                else if (settings.CollectTextures || source == null)
                {
                    // Named after the .dae, so that no source image is overwritten.
                    var file = name.StartsWith(baseName) ? name + ".png" : $"{baseName}_{name}.png";
                    for (int i = 2; !files.Add(file) || Path.Combine(dir, file) == source; i++) file = $"{baseName}_{name}_{i}.png";
                    File.WriteAllBytes(Path.Combine(dir, file), png);
                    Elem("init_from", Uri.EscapeUriString(file));
                }
                else Elem("init_from", new Uri(source).AbsoluteUri);
                End();
            }

            private void Effect(MaterialWriter m)
            {
                var mat = m.Material!;
                TextureWriter? Tex(string slot) => mat.Textures.TryGetValue(slot, out var a) && Records.TextureOf(doc, a) is { Png: not null } t ? t : null;
                var albedo = Tex(MaterialAsset.AlbedoMap);
                var normal = settings.StrictMode ? null : Tex(MaterialAsset.NormalMap);
                Start("effect", ("id", $"effect-{m.ElementId}"), ("name", mat.Name));
                Start("profile_COMMON");
                foreach (var t in new[] { albedo, normal }.Where(t => t != null).Distinct())
                {
                    Start("newparam", ("sid", $"surface-{t!.ElementId}")); Start("surface", ("type", "2D")); Elem("init_from", $"image-{t.ElementId}"); End(); End();
                    Start("newparam", ("sid", $"sampler-{t.ElementId}")); Start("sampler2D"); Elem("source", $"surface-{t.ElementId}"); End(); End();
                }
                Start("technique", ("sid", "common"));
                Start("lambert");
                if (mat.Properties.TryGetValue(MaterialAsset.EmissiveColor, out var e) && e is Vector3 emissive) Color("emission", emissive, 1);
                if (albedo != null) { Start("diffuse"); TextureRef(albedo); End(); }
                else if (mat.Properties.TryGetValue(MaterialAsset.AlbedoColor, out var c) && c is Vector3 color) Color("diffuse", color, 1);
                else if (settings.CreateFakeAlbedo) Color("diffuse", new Vector3(0.8f), 1);
                if (mat.Properties.TryGetValue(MaterialAsset.Alpha, out var a) && a is float alpha && alpha < 1)
                {
                    Start("transparent", ("opaque", "A_ONE")); Elem("color", $"1 1 1 {Records.F(alpha)}"); End();
                    Start("transparency"); Elem("float", "1"); End();
                }
                End();
                if (normal != null) { Start("extra"); Start("technique", ("profile", "FCOLLADA")); Start("bump"); TextureRef(normal); End(); End(); End(); }
                End(); End();
                Start("extra"); Start("technique", ("profile", "LiveSync"));
                foreach (var p in mat.Properties) { Start("property", ("name", p.Key)); x.WriteString(p.Value is Vector3 v ? $"{Records.F(v.X)} {Records.F(v.Y)} {Records.F(v.Z)}" : p.Value is float f ? Records.F(f) : p.Value.ToString()); End(); }
                foreach (var t in mat.Textures) if (Records.TextureOf(doc, t.Value) is { Png: not null } tw) { Start("texture", ("slot", t.Key), ("image", $"#image-{tw.ElementId}")); End(); }
                End(); End();
                End();
            }

            private void Geometry(MeshWriter w)
            {
                var mesh = w.Mesh!;
                var id = $"geometry-{w.ElementId}";
                var material = Records.MaterialOf(doc, mesh.Material);
                bool lines = mesh.Polygon == PolygonSize.eEdge;
                Start("geometry", ("id", id), ("name", material?.Material?.Name ?? id));
                Start("mesh");
                Source($"{id}-positions", mesh.Positions.SelectMany(v => new[] { v.X, v.Y, -v.Z }), "X", "Y", "Z");
                bool normals = !lines && mesh.Has(VertexSemantic.eVertexNormal), uvs = !lines && mesh.Has(VertexSemantic.eVertexUV);
                if (normals) Source($"{id}-normals", mesh.Normals.SelectMany(v => new[] { v.X, v.Y, -v.Z }), "X", "Y", "Z");
                if (uvs) Source($"{id}-uvs", mesh.UVs.SelectMany(v => new[] { v.X, 1 - v.Y }), "S", "T");
                Start("vertices", ("id", $"{id}-vertices")); Start("input", ("semantic", "POSITION"), ("source", $"#{id}-positions")); End(); End();
                Start(lines ? "lines" : "triangles", ("count", mesh.PolygonCount.ToString()));
                if (material != null) x.WriteAttributeString("material", $"material-{material.ElementId}");
                Start("input", ("semantic", "VERTEX"), ("source", $"#{id}-vertices"), ("offset", "0")); End();
                if (normals) { Start("input", ("semantic", "NORMAL"), ("source", $"#{id}-normals"), ("offset", "0")); End(); }
                if (uvs) { Start("input", ("semantic", "TEXCOORD"), ("source", $"#{id}-uvs"), ("offset", "0"), ("set", "0")); End(); }
                Elem("p", string.Join(" ", mesh.Indices));
                End(); End(); End();
            }

            private void Source(string id, IEnumerable<float> values, params string[] names)
            {
                var list = values.ToList();
                Start("source", ("id", id));
                Start("float_array", ("id", $"{id}-array"), ("count", list.Count.ToString()));
                x.WriteString(string.Join(" ", list.Select(Records.F)));
                End();
                Start("technique_common");
                Start("accessor", ("source", $"#{id}-array"), ("count", (list.Count / names.Length).ToString()), ("stride", names.Length.ToString()));
                foreach (var n in names) { Start("param", ("name", n), ("type", "float")); End(); }
                End(); End(); End();
            }

            private void InstanceGeometry(MeshWriter w, MaterialWriter? material)
            {
                Start("instance_geometry", ("url", $"#geometry-{w.ElementId}"));
                if (material != null)
                {
                    Start("bind_material"); Start("technique_common");
                    Start("instance_material", ("symbol", $"material-{material.ElementId}"), ("target", $"#material-{material.ElementId}"));
                    Start("bind_vertex_input", ("semantic", "UVMap"), ("input_semantic", "TEXCOORD"), ("input_set", "0")); End();
                    End(); End(); End();
                }
                End();
            }

            private void Light(LightWriter l)
            {
                var a = l.Light!;
                var color = Math.Max(a.Color.X, Math.Max(a.Color.Y, a.Color.Z)) > 1 ? a.Color / 255 : a.Color;
                bool spot = a.Distribution == LightAsset.DistributionSpot;
                Start("light", ("id", $"light-{l.ElementId}"), ("name", l.Name ?? a.Name));
                Start("technique_common"); Start(spot ? "spot" : "point");
                Elem("color", $"{Records.F(color.X)} {Records.F(color.Y)} {Records.F(color.Z)}");
                Elem("constant_attenuation", "1"); Elem("linear_attenuation", "0");
                Elem("quadratic_attenuation", Records.F(a.Falloff > 0 ? 1 / (a.Falloff * a.Falloff) : 0));
                if (spot) { Elem("falloff_angle", Records.F(a.OuterAngleDeg)); Elem("falloff_exponent", "0"); }
                End(); End();
                Start("extra"); Start("technique", ("profile", "LiveSync"));
                Elem("brightness", Records.F(a.Brightness)); Elem("emitter", a.Emitter); Elem("persistent_id", a.PersistentId);
                End(); End();
                End();
            }

            private void TextureRef(TextureWriter t) { Start("texture", ("texture", $"sampler-{t.ElementId}"), ("texcoord", "UVMap")); End(); }
            private void Color(string name, Vector3 c, float alpha) { Start(name); Elem("color", $"{Records.F(c.X)} {Records.F(c.Y)} {Records.F(c.Z)} {Records.F(alpha)}"); End(); }

            // The document's space is the renderer's left-handed Y-up space with V running down; COLLADA's is
            // right-handed Y-up with V up: z and V are mirrored (the add-in made its space by swapping Revit's Y and Z,
            // a mirror, so mirroring back keeps the triangles' winding right).
            private static readonly Matrix4x4 MirrorZ = Matrix4x4.CreateScale(1, 1, -1);

            private static string Matrix(Matrix4x4 m) => string.Join(" ", new[]
                { m.M11, m.M21, m.M31, m.M41, m.M12, m.M22, m.M32, m.M42, m.M13, m.M23, m.M33, m.M43, m.M14, m.M24, m.M34, m.M44 }.Select(Records.F));

            private void Start(string name, params (string name, string value)[] attributes)
            {
                x.WriteStartElement(name);
                foreach (var (n, v) in attributes) x.WriteAttributeString(n, v);
            }

            private void End() => x.WriteEndElement();
            private void Elem(string name, string value) => x.WriteElementString(name, value);
        }
    }
}
