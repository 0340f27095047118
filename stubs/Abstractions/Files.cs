// Stands in for the maker's ElraLor.Abstractions.Files: file and folder access over real file I/O.
using System.IO;

namespace ElraLor.Abstractions.Files
{
    public interface IFileProvider
    {
        IFileInfo GetFileInfo(string path);
        IDirectoryContents GetDirectoryContents(string path);
    }

    public interface IFileInfo
    {
        bool Exists { get; }
        Stream CreateReadStream();
        Stream CreateWriteStream(FileMode mode);
        string ReadAllText();
        string[] ReadAllLines();
        byte[] ReadAllBytes();
        void WriteAllText(string text);
        void Delete();
    }

    public interface IDirectoryContents
    {
        bool Exists { get; }
        void Create();
    }

    public class NativeFileProvider : IFileProvider
    {
        public IFileInfo GetFileInfo(string path) => new NativeFileInfo(path);
        public IDirectoryContents GetDirectoryContents(string path) => new NativeDirectoryContents(path);

        private sealed class NativeFileInfo(string path) : IFileInfo
        {
            public bool Exists => File.Exists(path);
            public Stream CreateReadStream() => File.OpenRead(path);
            public Stream CreateWriteStream(FileMode mode) => new FileStream(path, mode, FileAccess.Write, FileShare.Read);
            public string ReadAllText() => File.ReadAllText(path);
            public string[] ReadAllLines() => File.ReadAllLines(path);
            public byte[] ReadAllBytes() => File.ReadAllBytes(path);
            public void WriteAllText(string text) => File.WriteAllText(path, text);
            public void Delete() => File.Delete(path);
        }

        private sealed class NativeDirectoryContents(string path) : IDirectoryContents
        {
            public bool Exists => Directory.Exists(path);
            public void Create() => Directory.CreateDirectory(path);
        }
    }

    public static class TempPath
    {
        // The temp folder as a full path (Path.GetTempPath may hold a short or relative form).
        public static string GetRealTempPath() => Path.GetFullPath(Path.GetTempPath());
    }
}
