// Stands in for the SDK's LiveSync documents (DocumentCreator, DocumentWriter and its element writers,
// DocumentOpener/DocumentReader, Monitor). Documents live in this process; every push leaves a
// readable record of the document (see LiveSyncNET.Export.Records and the README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LiveSyncNET.Export;

namespace LiveSyncNET
{
    public enum DocumentType { kUnknown, kLumion, kLumion4, DAE_EXPORT_VIRTUAL }

    public static class DocumentCreator
    {
        internal static readonly Dictionary<ulong, DocumentWriter> Live = new();
        private static ulong lastId;

        // Throws IOException (ERROR_FILE_EXISTS) when a live document already has this name.
        public static DocumentWriter CreateDocument(string name, DocumentType type, ActAppType app)
        {
            lock (Live)
            {
                if (Live.Values.Any(d => d.Name == name))
                    throw new IOException($"LiveSync document \"{name}\" is already open (ERROR_FILE_EXISTS)");
                var document = new DocumentWriter(++lastId, name, type, app);
                Records.Start(document);
                Live.Add(document.DocumentId, document);
                Logger.Log(LoggerLevel.INFO, $"LiveSync document {document.DocumentId} \"{name}\" created ({type}, {app})");
                return document;
            }
        }

        public static bool DeleteDocument(ulong documentId)
        {
            DocumentWriter? document;
            lock (Live)
                if (Live.TryGetValue(documentId, out document)) Live.Remove(documentId);
            if (document == null) return false;
            lock (document.Gate)
            {
                document.Deleted = true;
                Records.MarkDeleted(document);
            }
            Logger.Log(LoggerLevel.INFO, $"LiveSync document {documentId} \"{document.Name}\" deleted");
            return true;
        }
    }

    public sealed class DocumentWriter : IDisposable
    {
        internal readonly object Gate = new();
        internal readonly List<ElementWriter> Elements = new();
        private ulong lastElementId;
        internal DocumentType Type { get; }
        internal ActAppType App { get; }
        internal string Folder { get; }
        internal CameraAsset? Camera { get; private set; }
        internal uint? SyncEnabled { get; private set; }
        internal bool InitCompleted { get; private set; }
        internal int Pushes { get; private set; }
        internal bool Deleted { get; set; }
        internal bool Disposed { get; private set; }

        public ulong DocumentId { get; }
        public string Name { get; }

        internal DocumentWriter(ulong id, string name, DocumentType type, ActAppType app)
        {
            DocumentId = id;
            Name = name;
            Type = type;
            App = app;
            Folder = Records.FolderFor(name);
        }

        private T Add<T>(Func<ulong, T> create) where T : ElementWriter
        {
            lock (Gate)
            {
                var element = create(++lastElementId);
                Elements.Add(element);
                return element;
            }
        }

        public MaterialWriter CreateMaterialElement() => Add(id => new MaterialWriter(this, id));
        public TextureWriter CreateTextureElement() => Add(id => new TextureWriter(this, id));
        public MeshWriter CreateMeshElement() => Add(id => new MeshWriter(this, id));
        public LightWriter CreateLightElement() => Add(id => new LightWriter(this, id));
        public EnvironmentWriter CreateEnvironmentElement() => Add(id => new EnvironmentWriter(this, id));

        public StatsWriter? GetStatsElement()
        {
            lock (Gate)
                return Elements.OfType<StatsWriter>().FirstOrDefault() ?? Add(id => new StatsWriter(this, id));
        }

        public void DeleteElement(ElementWriter element) => DeleteElement(element.ElementId);

        public void DeleteElement(ulong elementId)
        {
            lock (Gate)
            {
                var element = Elements.FirstOrDefault(e => e.ElementId == elementId);
                if (element == null) return;
                Elements.Remove(element);
            }
        }

        public void Push() => Commit(() => Pushes++);
        public void InitComplete() => Commit(() => InitCompleted = true);
        public void PushCamera(CameraAsset camera) => Commit(() => Camera = camera);
        public void PushSyncEnabled(uint enabled) => Commit(() => SyncEnabled = enabled);

        // A close request from the renderer: a file named "close" in the record folder.
        public bool IsCloseRequested() => File.Exists(Path.Combine(Folder, "close"));

        private void Commit(Action change)
        {
            if (Disposed) throw new ObjectDisposedException(nameof(DocumentWriter));
            lock (Monitor.Gate)
                lock (Gate)
                {
                    change();
                    Records.Write(this);
                }
        }

        public void Dispose() => Disposed = true;
    }

    public abstract class ElementWriter : IDisposable
    {
        internal readonly DocumentWriter Document;
        public ulong ElementId { get; }

        internal ElementWriter(DocumentWriter document, ulong id)
        {
            Document = document;
            ElementId = id;
        }

        protected void Set(Action change)
        {
            lock (Document.Gate) change();
        }

        public void Dispose() { }
    }

    public sealed class MaterialWriter : ElementWriter
    {
        internal MaterialAsset? Source, Material;
        internal MaterialWriter(DocumentWriter document, ulong id) : base(document, id) { }
        public void SetMaterial(MaterialAsset material) => Set(() => { Source = material; Material = material.Clone(); });
    }

    public sealed class TextureWriter : ElementWriter
    {
        internal TextureAsset? Source;
        internal byte[]? Png;
        internal string? SourcePath;
        internal int Width, Height;
        internal bool IsNormalMap;
        internal TextureWriter(DocumentWriter document, ulong id) : base(document, id) { }

        public void SetTexture(TextureAsset texture)
        {
            var png = texture.Image?.EncodePng();
            Set(() =>
            {
                (Source, Png, SourcePath, IsNormalMap) = (texture, png, texture.SourcePath, texture.IsNormalMap);
                (Width, Height) = (texture.Image?.Width ?? 0, texture.Image?.Height ?? 0);
                Records.WriteTexture(Document, this);
            });
        }
    }

    public sealed class MeshWriter : ElementWriter
    {
        internal MeshAsset? Mesh;
        internal List<ulong> Instances = new();
        internal MeshWriter(DocumentWriter document, ulong id) : base(document, id) { }
        public void SetMesh(MeshAsset mesh) => Set(() => Mesh = mesh);
        public void SetInstances(List<ulong> instances) => Set(() => Instances = instances.ToList());
        public void ClearAll() => Set(() => { Mesh = null; Instances = new List<ulong>(); });
    }

    public sealed class LightWriter : ElementWriter
    {
        internal LightAsset? Light;
        internal string? Name;
        internal LightWriter(DocumentWriter document, ulong id) : base(document, id) { }
        public void SetLight(LightAsset light) => Set(() => Light = light);
        public void SetName(string name) => Set(() => Name = name);
    }

    public sealed class EnvironmentWriter : ElementWriter
    {
        internal EnvironmentAsset? Environment;
        internal EnvironmentWriter(DocumentWriter document, ulong id) : base(document, id) { }
        public void SetEnvironment(EnvironmentAsset environment) => Set(() => Environment = environment);
    }

    // Stats go to the renderer at once (written to the record when set).
    public sealed class StatsWriter : ElementWriter
    {
        internal readonly SortedDictionary<string, string> Stats = new();
        internal StatsWriter(DocumentWriter document, ulong id) : base(document, id) { }
        public void SetStat(string key, string value) => Set(() => { Stats[key] = value; Records.Write(Document); });
        public void SetStat(string key, long value) => SetStat(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public void SetStat(string key, ulong value) => SetStat(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    public static class DocumentOpener
    {
        // A reader over a live document, or null when no live document has this id.
        public static DocumentReader? OpenDocument(ulong documentId)
        {
            lock (DocumentCreator.Live)
                return DocumentCreator.Live.TryGetValue(documentId, out var document) ? new DocumentReader(document) : null;
        }
    }

    public sealed class DocumentReader : IDisposable
    {
        internal DocumentWriter? Document { get; private set; }
        internal DocumentReader(DocumentWriter document) => Document = document;
        public void Dispose() => Document = null;
    }

    // The renderer's monitor handles every push under one gate; WaitForMonitor returns once no push is being handled.
    public static class Monitor
    {
        internal static readonly object Gate = new();

        public static void WaitForMonitor()
        {
            lock (Gate) { }
        }
    }
}
