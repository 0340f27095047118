/*
 * Contract that turns a texture path into a corrected path string.
 */
namespace ElraLor.LiveSync.Revit.Export
{
    public interface ITextureFileFinder
    {
        string FixTexturePath(string inputPath);
    }
}
