// Materials and textures: a temp model with the materials below is started once; the tests read the record.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using ElraLor.Abstractions.Files;
using ElraLor.Abstractions.Registry;
using ElraLor.LiveSync.Revit.Commands;
using ElraLor.LiveSync.Revit.Export;
using ElraLor.LiveSync.Revit.Export.Materials;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using DColor = System.Drawing.Color;

namespace ElraLor.LiveSync.Revit.Tests;

/// <summary>
/// Test fixture built once per test class. It writes small PNG images into several folders, a
/// Revit.ini naming two extra texture folders, and a text model with one material (a decal type for
/// Decal) and one element per Materials entry. It then runs the start command once and keeps the
/// record lines for the tests to query through Fields and Line.
/// </summary>
public sealed class MaterialModel : IDisposable
{
    // Model-file asset lines (';': new line) in "asset <name> <block>; end"; "Decal": a decal type on the first element.
    public static readonly (string Name, string Block)[] Materials =
    {
        ("Gen", "Generic; color generic_diffuse 0.2 0.4 0.6; bool common_Tint_toggle true; color common_Tint_color 0.5 0.5 0.5; double generic_glossiness 0.3; double generic_reflectivity_at_0deg 0.5; double generic_reflectivity_at_90deg 1; double generic_transparency 0.25; bool generic_is_metal true; string keyword wood:floor"),
        ("GenMap", Diffuse("doc.png; distance texture_RealWorldScaleX 2 ft; distance texture_RealWorldOffsetX 6 in") + "; ref generic_bump_map; asset BumpMap; path bumpmap_Bitmap height.png; end; double generic_bump_amount 0.5"),
        ("Glaz", "Glazing; int glazing_transmittance_color 2; double glazing_reflectance 0.2"),
        ("Cmu", "MasonryCMU; int masonrycmu_type 0; int masonrycmu_application 1; color masonrycmu_color 0.5 0.4 0.3"),
        ("Hard", "Hardwood; int hardwood_finish 0; int hardwood_application 1; int hardwood_imperfections 0"),
        ("Cer", "Ceramic; int ceramic_type 0; int ceramic_application 1; color ceramic_color 0.8 0.7 0.6"),
        ("Conc", "Concrete; int concrete_finish 0; int concrete_sealant 0; color concrete_color 0.5 0.5 0.5; path broom_straight height.png"),
        ("Met", "Metal; int metal_type 3; int metal_finish 2; double metal_patina 0.5"),
        ("MPaint", "MetallicPaint; color metallicpaint_base_color 0.6 0.1 0.1; int metallicpaint_topcoat 2; int metallicpaint_pearl 0; int metallicpaint_finish 1"),
        ("MPaintTop", "MetallicPaint; int metallicpaint_topcoat 3; double metallicpaint_topcoat_glossy 0.9; double metallicpaint_topcoat_falloff 0.3"),
        ("Plas", "PlasticVinyl; int plasticvinyl_type 1; int plasticvinyl_application 2; color plasticvinyl_color 0.1 0.2 0.3"),
        ("SGlass", "SolidGlass; int solidglass_transmittance 5; double solidglass_glossiness 0.9; double solidglass_reflectance 0.2; int solidglass_bump_enable 1"),
        ("Stn", "Stone; int stone_application 2; color stone_color 0.4 0.4 0.3"),
        ("Paint", "WallPaint; int wallpaint_finish 3; int wallpaint_application 2; color wallpaint_color 0.9 0.8 0.7"),
        ("Wat", "Water; int water_type 3; int water_tint_enable 6"),
        ("Mir", "Mirror; color mirror_tintcolor 0.9 0.95 1"),
        ("PLay", "PrismLayered; color layered_diffuse 0.3 0.2 0.1; double layered_roughness 0.6; double layered_f0 0.04"),
        ("PMet", "PrismMetal; color metal_f0 0.9 0.8 0.7; double surface_roughness 0.3"),
        ("POpq", "PrismOpaque; color opaque_albedo 0.55 0.35 0.2; double opaque_f0 0.05; double surface_roughness 0.4; bool opaque_emission true; double opaque_luminance 500; color opaque_luminance_modifier 1 0.5 0.25"),
        ("PTra", "PrismTransparent; color transparent_color 0.8 0.9 1; double surface_roughness 0.5"),
        ("PWd", "PrismWood; color surface_albedo 0.5 0.3 0.1; double surface_roughness 0.7"),
        ("PGlz", "PrismGlazing; color glazing_transmission_color 0.7 0.8 0.9; double glazing_transmission_roughness 0.1; color glazing_f0 0.1 0.1 0.1"),
        ("NoSchema", "\"\"; int metal_type 7; color metal_color 0.1 0.1 0.1"),
        ("LibRef", "asset Gen Generic"),
        ("Decal", "\"\"; double decApp_reflectivity_at_0deg 0.3; double decApp_transparency 0.2; double decApp_glossiness 0.6"),
        ("TexAbsolute", Diffuse("{root}/abs/abs.png")),
        ("TexOtherFolder", Diffuse("other/place/doc.png")),
        ("TexIni", Diffuse("ini.png")),
        ("TexMissing", Diffuse("nowhere.png")),
        ("ProcInvert", Diffuse("doc.png; double unifiedbitmap_RGBAmount 0.5; bool unifiedbitmap_Invert true")),
        ("ProcTint", Diffuse("doc.png") + "; bool common_Tint_toggle true; color common_Tint_color 1 0.5 0"),
        ("ProcFade", "Generic; color generic_diffuse 0 0 1; " + Map("doc.png") + "; double generic_diffuse_image_fade 0.25"),
        ("ProcGray", "Generic; double generic_reflectivity_at_0deg 0.5; " + Map("doc.png")),
        ("ProcNormal", "PrismOpaque; ref surface_normal; asset BumpMap; path bumpmap_Bitmap doc.png; int bumpmap_Type 1; end"),
    };

    /// <summary>
    /// Wraps an image path in a nested UnifiedBitmap asset closed by its own "end".
    /// Diffuse("ini.png") yields "Generic; color generic_diffuse 1 1 1; asset UnifiedBitmap; path
    /// unifiedbitmap_Bitmap ini.png; end".
    /// </summary>
    private static string Map(string path) => $"asset UnifiedBitmap; path unifiedbitmap_Bitmap {path}; end";
    private static string Diffuse(string path) => "Generic; color generic_diffuse 1 1 1; " + Map(path);

    /// <summary>
    /// A fresh folder per fixture, so separate runs don't share files; the "N" format gives 32 hex
    /// digits without hyphens.
    /// </summary>
    public string Root { get; } = Path.Combine(Path.GetTempPath(), "material-tests-" + Guid.NewGuid().ToString("N"));
    public AddinHost Host { get; }
    public Document Document { get; }
    public string[] Record { get; }
    public string RecordFolder { get; }

    public MaterialModel()
    {
        // Creates the folder with any missing parents and returns its full path with a trailing
        // slash, so a file name can be appended directly.
        string Dir(string path) => Directory.CreateDirectory(Path.Combine(Root, path)).FullName + "/";
        Dir("ini1");
        // A 2x2 image of one colour, RGB 200 100 50 at alpha 100, saved in three places: the
        // project folder, the absolute-path folder and the second Revit.ini folder. ini1, the
        // first Revit.ini folder, is created but left empty.
        Save(2, x => DColor.FromArgb(100, 200, 100, 50), Dir("model/project") + "doc.png", Dir("abs") + "abs.png", Dir("ini2") + "ini.png");
        // An 8x2 image whose columns 0 to 3 are black and 4 to 7 white, used as the height image
        // by GenMap's bump map and by Concrete's broom_straight path.
        Save(8, x => x < 4 ? DColor.Black : DColor.White, Dir("model/project") + "height.png");
        // Revit.ini beside the add-ins data folder (ApplicationData is $XDG_CONFIG_HOME under Mono).
        File.WriteAllText(Dir("config/Autodesk/Revit/Addins") + "Revit.ini", $"[Directories]\nAdditionalRenderAppearancePaths={Root}/ini1|{Root}/ini2\n");

        var model = new List<string> { "path \"project/Material Test.rvt\"", "view 201 V perspective eye 0 -30 5 forward 0 1 0 up 0 0 1" };
        for (var i = 0; i < Materials.Length; i++)
        {
            var (name, block) = Materials[i];
            var decal = name == "Decal";
            // Entry i gets id 100 + i and element 300 + i. Gen is material 100 on element 300, and
            // Decal, entry 24, is type 124 placed as a decal on element 300, the first element.
            model.Add(decal ? $"type {100 + i} {name} decal" : $"material {100 + i} {name} color 51 102 153");
            // Blocks not starting with "asset " get their own header, then are split on ';' into
            // trimmed lines ending in "end". Gen becomes "asset Gen Generic", one line per
            // property, then "end". LibRef already starts with "asset Gen Generic", so it yields
            // just that line and "end". {root} becomes the fixture folder.
            model.AddRange(((block.StartsWith("asset ") ? "" : $"asset {name} ") + block.Replace("{root}", Root) + "; end").Split(';').Select(l => l.Trim()));
            model.Add($"element {300 + i} OST_GenericModel " + (decal ? $"decal {100 + i} host 300 box 0 -0.01 0 1 0 1" : $"material {100 + i} box {i} 0 0 {i + 1} 1 1"));
        }
        File.WriteAllLines(Dir("model") + "model.txt", model);

        // The host is built and started with XDG_CONFIG_HOME pointing at the fixture's config
        // folder, so the Revit.ini above is the one read. The finally block restores the old value
        // even when startup throws.
        var config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root + "/config");
        try
        {
            Host = new AddinHost(model: null);
            Document = Host.Revit.OpenDocument(Root + "/model/model.txt");
            // Start runs once for the whole class, and every test reads this single Record.
            Host.Step(nameof(CommandStart));
            Record = Host.Record();
            // Single() requires exactly one document.txt below the record root. Its folder is the
            // base against which image names in the record are resolved.
            RecordFolder = Path.GetDirectoryName(Directory.GetFiles(Host.RecordRoot, "document.txt", SearchOption.AllDirectories).Single())!;
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        }
    }

    /// <summary>
    /// Writes the same width-by-2 image to every path, with a colour that depends only on the
    /// column. For width 8, i = 9 lands at column 1, row 1 and takes color(1).
    /// </summary>
    private static void Save(int width, Func<int, DColor> color, params string[] files)
    {
        using var image = new Bitmap(width, 2, PixelFormat.Format32bppArgb);
        for (var i = 0; i < width * 2; i++) image.SetPixel(i % width, i / width, color(i % width));
        foreach (var file in files) image.Save(file, ImageFormat.Png);
    }

    /// <summary>
    /// Parses each key=value word, where a value is a quoted string, a parenthesised group or a run
    /// of non-spaces, and strips the quotes. For example, albedo_color=(0.1 0.2 0.3) keyword="wood,
    /// floor" gives "(0.1 0.2 0.3)" and "wood, floor". A repeated key throws.
    /// </summary>
    public static Dictionary<string, string> Fields(string line) => Regex.Matches(line, @"(\w+)=(""[^""]*""|\([^)]*\)|\S+)")
        .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value.Trim('"'));

    /// <summary>
    /// Returns the one record line of that kind whose key equals value. Single throws when none or
    /// several match, and the indexer throws when a line of that kind lacks the key.
    /// </summary>
    public Dictionary<string, string> Line(string kind, string key, string value) =>
        Record.Where(l => l.StartsWith(kind + " ")).Select(Fields).Single(f => f[key] == value);

    /// <summary>
    /// Disposes the host, then deletes the whole fixture folder recursively.
    /// </summary>
    public void Dispose()
    {
        Host?.Dispose();
        Directory.Delete(Root, true);
    }
}

/// <summary>
/// One MaterialModel, and so one start and one record, is shared by all tests in this class.
/// </summary>
public class MaterialTests : IClassFixture<MaterialModel>
{
    private readonly MaterialModel model;
    public MaterialTests(MaterialModel model) => this.model = model;

    /// <summary>
    /// The map field holds "texture:" plus an id; Substring(8) drops those eight characters so the
    /// id can find the texture line.
    /// </summary>
    private Dictionary<string, string> Texture(Dictionary<string, string> material, string map) =>
        model.Line("texture", "id", material[map].Substring(8));

    // Expected: the record's own key=value words; "-" for an absent key, "texture" for any texture.
    [Theory]
    [InlineData("Gen", "albedo_color=(0.1 0.2 0.3) alpha=0.75 keyword=\"wood, floor\" metalness=1 reflectiveness=0.55 roughness=0.7 type=wood")]
    [InlineData("GenMap", "albedo_color=- normal_map=texture bump=0.05 roughness=0.5 type=unknown")]
    [InlineData("Glaz", "albedo_color=(0.451 0.449 0.472) alpha=0.3 reflectiveness=0.2 type=glass")]
    [InlineData("Cmu", "albedo_color=(0.5 0.4 0.3) keyword=\"cmu, mate\" reflectiveness=0.14 roughness=0.5 type=masonry")]
    [InlineData("Hard", "albedo_color=(0.2 0.4 0.6) keyword=\"glossy, application-furniture\" reflectiveness=0.16 roughness=0.3 type=wood")]
    [InlineData("Cer", "albedo_color=(0.8 0.7 0.6) keyword=satin reflectiveness=0.114 roughness=0.5 type=ceramic")]
    [InlineData("Conc", "albedo_color=(0.5 0.5 0.5) bump=0.5 normal_map=texture keyword=broom-straight reflectiveness=0.05 roughness=0.6 type=concrete")]
    [InlineData("Met", "albedo_color=(0.682 0.5255 0.38) keyword=\"cooper, satin\" metalness=1 reflectiveness=0.1 roughness=0.5 type=metal")]
    [InlineData("MPaint", "albedo_color=(0.6 0.1 0.1) keyword=\"flecked, matte, orange-peel\" metalness=0.5 reflectiveness=0.18 roughness=0.69 type=metal")]
    [InlineData("MPaintTop", "reflectiveness=0.7 roughness=0.05")]
    [InlineData("Plas", "albedo_color=(0.1 0.2 0.3) alpha=0.12 keyword=\"transparent, matte\" reflectiveness=0.235 roughness=0.8 type=plastic")]
    [InlineData("SGlass", "albedo_color=(0.583 0.516 0.467) alpha=0.15 keyword=\"bronze, rippled\" reflectiveness=0.2 roughness=0.1 type=glass")]
    [InlineData("Stn", "albedo_color=(0.4 0.4 0.3) keyword=matte reflectiveness=0.28 roughness=0.57 type=stone")]
    [InlineData("Paint", "albedo_color=(0.9 0.8 0.7) keyword=\"pearl, spray\" reflectiveness=0.158 roughness=0.65")]
    [InlineData("Wat", "albedo_color=(0.141 0.357 0.314) alpha=0.5 keyword=pond-lake type=water")]
    [InlineData("Mir", "albedo_color=(0.9 0.95 1) keyword=mirror metalness=1 reflectiveness=1 roughness=0 type=Generic")]
    [InlineData("PLay", "albedo_color=(0.3 0.2 0.1) reflectiveness=0.04 roughness=0.6")]
    [InlineData("PMet", "albedo_color=(0.9 0.8 0.7) metalness=1 reflectiveness=1 roughness=0.3 type=metal")]
    [InlineData("POpq", "albedo_color=(0.55 0.35 0.2) emissive_color=(1 0.5 0.25) emissivity=0.5 reflectiveness=0.05 roughness=0.4")]
    [InlineData("PTra", "albedo_color=(0.8 0.9 1) alpha=0.55 reflectiveness=0.14 roughness=0.5")]
    [InlineData("PWd", "albedo_color=(0.5 0.3 0.1) roughness=0.7 type=wood")]
    [InlineData("PGlz", "albedo_color=(0.7 0.8 0.9) alpha=0.1 reflectiveness=0.09 roughness=0.2 type=glass")]
    [InlineData("NoSchema", "albedo_color=(0.647 0.678 0.694) keyword=zinc metalness=1 reflectiveness=0.1 roughness=0.85 type=metal")]
    [InlineData("LibRef", "albedo_color=(0.1 0.2 0.3) roughness=0.7")]
    [InlineData("Decal", "albedo_color=(1 1 1) alpha=0.8 reflectiveness=0.27 roughness=0.4")]
    public void EachAppearanceSchemaReaderGivesTheRecordItsValues(string name, string expected)
    {
        var material = model.Line("material", "name", name);
        foreach (var p in MaterialModel.Fields(expected))
        {
            material.TryGetValue(p.Key, out var actual);
            // "-" passes only when the key is absent, and "texture" only when the value starts
            // with "texture:". Otherwise the strings must be equal, or hold the same count of
            // numbers each within 1e-3, so "(0.451 0.449 0.472)" accepts "(0.4512 0.4489 0.472)".
            // Words parse to NaN and never compare close, so text must match exactly.
            Assert.True(p.Value == "-" ? actual == null : p.Value == "texture" ? actual?.StartsWith("texture:") == true
                : p.Value == actual || Numbers(p.Value).Length == Numbers(actual ?? "").Length && Numbers(p.Value).Zip(Numbers(actual ?? ""), (a, b) => Math.Abs(a - b) < 1e-3).All(close => close),
                $"{name}: {p.Key}={actual ?? "-"}, expected {p.Value}");
        }
    }

    /// <summary>
    /// Drops the outer parentheses and splits on spaces; anything that is not an invariant-culture
    /// number becomes NaN.
    /// </summary>
    private static double[] Numbers(string text) => text.Trim('(', ')').Split(' ')
        .Select(w => double.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : double.NaN).ToArray();

    // Found: the image's path in the test folder; null: none found, so the albedo falls back to white.
    [Theory]
    [InlineData("TexAbsolute", "abs/abs.png")]
    [InlineData("GenMap", "model/project/doc.png")]
    [InlineData("TexOtherFolder", "model/project/doc.png")]
    [InlineData("TexIni", "ini2/ini.png")]
    [InlineData("TexMissing", null)]
    public void TextureImagesAreFoundThroughTheTextureFolders(string name, string? found)
    {
        var material = model.Line("material", "name", name);
        // A found image appears as an albedo_map texture whose source is the full path under Root,
        // and the line then has no albedo_color. When nothing is found there is no albedo_map, and
        // albedo_color is white.
        Assert.Equal(found == null ? null : Path.Combine(model.Root, found), material.ContainsKey("albedo_map") ? Texture(material, "albedo_map")["source"] : null);
        Assert.Equal(found == null ? "(1 1 1)" : null, material.TryGetValue("albedo_color", out var color) ? color : null);
    }

    // The image is (200 100 50) at alpha 100; the renderer gets it processed and opaque. GenMap: a height map, which
    // the renderer turns into a normal map itself.
    [Theory]
    [InlineData("ProcInvert", "albedo_map", "155 205 230 255", "no")]
    [InlineData("ProcTint", "albedo_map", "200 50 0 255", "no")]
    [InlineData("ProcFade", "albedo_map", "50 25 204 255", "no")]
    [InlineData("ProcGray", "reflectivity_map", "118 118 118 255", "no")]
    [InlineData("ProcNormal", "normal_map", "200 155 50 255", "no")]
    [InlineData("GenMap", "normal_map", null, "yes")]
    public void ImageProcessorsShapeTheTextures(string name, string map, string? rgba, string normalMap)
    {
        // When rgba is null, only the texture line's normal_map flag is checked.
        var texture = Texture(model.Line("material", "name", name), map);
        Assert.Equal(normalMap, texture["normal_map"]);
        if (rgba == null)
            return;
        // The record names the image relative to the record folder. Pixel (0,0) alone is compared,
        // since each processed source image is a single colour.
        using var image = new Bitmap(Path.Combine(model.RecordFolder, texture["image"]));
        var pixel = image.GetPixel(0, 0);
        Assert.Equal(rgba, $"{pixel.R} {pixel.G} {pixel.B} {pixel.A}");
    }

    [Fact]
    public void ImageTextureCarriesItsRealWorldScaleAndOffset()
    {
        // Made as LiveSyncManager makes them; the record shows no transform (the mesh UVs get it).
        var (document, host) = (model.Document, model.Host);
        // Id 101 is entry 1 of Materials, GenMap, whose bitmap sets only an X real-world scale of
        // 2 ft and an X offset of 6 in.
        var material = (Material)document.GetElement(new ElementId(101));
        var finder = new TextureFileFinder(document, new NullLogger<TextureFileFinder>(), host.Get<IRegistryProvider>(), host.Get<IFileProvider>(), host.Get<AdditionalRenderAppearancePaths>());
        var data = new MaterialExporter(new NullLogger<MaterialExporter>(), finder).LoadAppearanceMaterial(((AppearanceAssetElement)document.GetElement(material.AppearanceAssetId)).GetRenderingAsset(), material, document);

        // Only the U axis carries the scale and offset from those X settings; ScaleV stays 1 and
        // OffsetV keeps its default.
        Assert.Equal(new TextureTransformation { ScaleU = 0.5, ScaleV = 1, OffsetU = 0.5 }, data.Appearance.AlbedoMap!.Transformation);
    }
}
