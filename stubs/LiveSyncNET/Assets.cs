// Stands in for the SDK's assets (MeshAsset with native index/vertex buffers, MaterialAsset,
// LightAsset, CameraAsset, EnvironmentAsset): plain data the element writers hand to a document.
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.InteropServices;

namespace LiveSyncNET
{
    [Flags]
    public enum VertexSemantic { eVertexPosition = 1, eVertexNormal = 2, eVertexUV = 4 }

    public enum PolygonSize { eEdge = 2, eTriangle = 3 }

    public enum CameraType { eCameraPerspective, eCameraOrthogonal }

    // Native memory a caller fills with WriteArray.
    internal sealed class NativeBuffer : SafeBuffer
    {
        public NativeBuffer(ulong bytes) : base(true)
        {
            SetHandle(Marshal.AllocHGlobal((IntPtr)(long)Math.Max(bytes, 1)));
            Initialize(bytes);
        }

        public T[] ReadAll<T>(ulong count) where T : struct
        {
            var result = new T[count];
            ReadArray(0, result, 0, result.Length);
            return result;
        }

        protected override bool ReleaseHandle()
        {
            Marshal.FreeHGlobal(handle);
            return true;
        }
    }

    public sealed class MeshAsset
    {
        private readonly Dictionary<VertexSemantic, NativeBuffer> vertices = new();
        private readonly NativeBuffer indices;

        internal ulong IndexCount { get; }
        internal ulong VertexCount { get; }
        internal PolygonSize Polygon { get; }
        internal MaterialAsset? Material { get; private set; }

        private MeshAsset(ulong indexCount, ulong vertexCount, VertexSemantic semantics, PolygonSize polygon)
        {
            IndexCount = indexCount;
            VertexCount = vertexCount;
            Polygon = polygon;
            indices = new NativeBuffer(indexCount * sizeof(int));
            foreach (VertexSemantic s in Enum.GetValues(typeof(VertexSemantic)))
                if (semantics.HasFlag(s))
                    vertices[s] = new NativeBuffer(vertexCount * (ulong)(s == VertexSemantic.eVertexUV ? 8 : 12));
        }

        public static MeshAsset Create(ulong indexCount, ulong vertexCount,
            VertexSemantic semantics = VertexSemantic.eVertexPosition | VertexSemantic.eVertexNormal | VertexSemantic.eVertexUV,
            PolygonSize polygonSize = PolygonSize.eTriangle)
            => new MeshAsset(indexCount, vertexCount, semantics, polygonSize);

        public SafeBuffer GetIndicesPtr() => indices;

        public SafeBuffer GetVerticesPtr(VertexSemantic semantic) =>
            vertices.TryGetValue(semantic, out var buffer) ? buffer : throw new ArgumentException($"mesh has no {semantic} data", nameof(semantic));

        public void SetMaterial(MaterialAsset material) => Material = material;

        internal bool Has(VertexSemantic semantic) => vertices.ContainsKey(semantic);
        internal int[] Indices => indices.ReadAll<int>(IndexCount);
        internal Vector3[] Positions => vertices[VertexSemantic.eVertexPosition].ReadAll<Vector3>(VertexCount);
        internal Vector3[] Normals => vertices[VertexSemantic.eVertexNormal].ReadAll<Vector3>(VertexCount);
        internal Vector2[] UVs => vertices[VertexSemantic.eVertexUV].ReadAll<Vector2>(VertexCount);
        internal ulong PolygonCount => IndexCount / (ulong)Polygon;
    }

    public sealed class MaterialAsset
    {
        public const string Description = "description", Keyword = "keyword", Type = "type",
            AlbedoColor = "albedo_color", AlbedoMap = "albedo_map", Alpha = "alpha", AlphaMap = "alpha_map",
            Bump = "bump", NormalMap = "normal_map", Emissivity = "emissivity", EmissiveColor = "emissive_color",
            EmissiveMap = "emissive_map", Roughness = "roughness", RoughnessMap = "roughness_map",
            Reflectiveness = "reflectiveness", ReflectivityMap = "reflectivity_map", Metalness = "metalness",
            MetalnessMap = "metalness_map", Displacement = "displacement", DisplacementMap = "displacement_map";

        public const string TypeUnknown = "unknown", TypeGlass = "glass", TypeWater = "water", TypeConcrete = "concrete",
            TypeMetal = "metal", TypeWood = "wood", TypeBrick = "brick", TypeCeramic = "ceramic", TypeFabric = "fabric",
            TypePlastic = "plastic", TypeMasonry = "masonry", TypeStone = "stone", TypeGrass = "grass";

        public string Name { get; set; } = "";
        // Values are string, float or Vector3 (a colour).
        internal SortedDictionary<string, object> Properties { get; private set; } = new();
        internal SortedDictionary<string, TextureAsset> Textures { get; private set; } = new();

        public static MaterialAsset Create() => new MaterialAsset();

        public void SetProperty(string name, string value) => Properties[name] = value;
        public void SetProperty(string name, float value) => Properties[name] = value;
        public void SetPropertyColor(string name, float r, float g, float b) => Properties[name] = new Vector3(r, g, b);
        public void RemoveProperty(string name) => Properties.Remove(name);
        public void SetTexture(string name, TextureAsset texture) => Textures[name] = texture;
        public void ClearTexture(string name) => Textures.Remove(name);

        internal MaterialAsset Clone() => new MaterialAsset
        {
            Name = Name,
            Properties = new SortedDictionary<string, object>(Properties),
            Textures = new SortedDictionary<string, TextureAsset>(Textures),
        };
    }

    public sealed class LightAsset
    {
        public const string DistributionSpot = "spot", DistributionSphere = "sphere";
        public const string EmitterPoint = "point", EmitterLine = "line", EmitterRect = "rect";

        public string Name { get; set; } = "";
        public string PersistentId { get; set; } = "";
        public Vector3 Color { get; set; } = Vector3.One;
        public float Brightness { get; set; }
        public float Falloff { get; set; }
        public string Distribution { get; set; } = DistributionSphere;
        public float InnerAngleDeg { get; set; }
        public float OuterAngleDeg { get; set; }
        public string? IesData { get; set; }
        public string Emitter { get; set; } = EmitterPoint;
        public Vector3 EmitterDimensions { get; set; }
        public Matrix4x4 GlobalMatrix { get; set; } = Matrix4x4.Identity;

        public static LightAsset Create() => new LightAsset();
    }

    public sealed class CameraAsset
    {
        public string Name { get; set; } = "";
        public CameraType Type { get; set; }
        public Vector3 Position { get; set; }
        public Vector3 Direction { get; set; }
        public Vector3 Up { get; set; }
        public Vector3 LookAt { get; private set; }
        public float FovDeg { get; set; }
        public float NearZ { get; set; }
        public float FarZ { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }

        public static CameraAsset Create() => new CameraAsset();

        // The point one unit ahead of the eye along the view direction.
        public void ComputeLookAt() => LookAt = Position + (Direction == Vector3.Zero ? Vector3.Zero : Vector3.Normalize(Direction));
    }

    public struct EnvironmentTimeInfo
    {
        public DateTime time;
        public bool dst;
        public int timezone;
    }

    public sealed class EnvironmentAsset
    {
        public float SunStrength { get; set; }
        public float ShadowStrength { get; set; }
        public Vector3? SunDirection { get; set; }
        public string? Location { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public double? NorthAngle { get; set; }
        public DateTime? Date { get; set; }
        public EnvironmentTimeInfo? Time { get; set; }

        public static EnvironmentAsset Create() => new EnvironmentAsset();
    }
}
