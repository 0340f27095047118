/*
 * Resolves texture paths that may not exist as given by searching lists of candidate folders. The
 * constructor fills the main list from several Autodesk library registry keys and then adds the
 * document's own folder. It keeps a second list of extra folders resolved against the application
 * base directory. FixTexturePath tries the path itself, then the main folders, then the extra
 * folders, then file-name-only searches, and returns the first match. The lists are built once and
 * only read afterwards, and failures while building or searching are logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ElraLor.Abstractions.Files;
using ElraLor.Abstractions.Registry;
using Microsoft.Extensions.Logging;
using Autodesk.Revit.DB;

namespace ElraLor.LiveSync.Revit.Export
{
    public class TextureFileFinder : ITextureFileFinder
    {
        private readonly AdditionalRenderAppearancePaths _additionalRenderAppearancePaths;
        private readonly IFileProvider _fileProvider;
        private readonly ILogger _logger;
        private readonly IRegistryProvider _registryProvider;
        /// <summary>
        /// Extra folders from AdditionalRenderAppearancePaths are searched with the full relative
        /// path first and then by file name.
        /// </summary>
        private readonly ICollection<string> _additionalTextureFolders = new List<string>();

        /// <summary>
        /// The main folders are searched in insertion order, so registry library folders are tried
        /// before the document folder, which is added last; duplicates are skipped on insert.
        /// </summary>
        private readonly ICollection<string> _textureFolders = new List<string>();

        public TextureFileFinder(
            Document document,
            ILogger<TextureFileFinder> logger,
            IRegistryProvider registryProvider,
            IFileProvider fileProvider,
            AdditionalRenderAppearancePaths additionalRenderAppearancePaths)
        {
            _logger = logger;
            _registryProvider = registryProvider;
            _fileProvider = fileProvider;
            _additionalRenderAppearancePaths = additionalRenderAppearancePaths;

            // Both steps log and swallow their own exceptions, so a missing registry key or
            // document path does not make construction fail.
            CollectTexturesFolders();
            AddDocumentPath(document);
        }

        private void AddDocumentPath(Document document)
        {
            try
            {
                // This takes the document's directory; on any exception the folder is logged and
                // left out.
                var directoryName = Path.GetDirectoryName(document.PathName);
                if (!_textureFolders.Contains(directoryName))
                {
                    _textureFolders.Add(directoryName);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"{nameof(TextureFileFinder)}.{nameof(AddDocumentPath)} failed");
            }
        }

        private void CollectTexturesFolders()
        {
            const string
                AssetLibraryKeyPath =
                    @"SOFTWARE\Wow6432Node\Autodesk\ADSKAssetLibrary";
            try
            {
                // Each registry layout has its own try block, so a failure in one does not stop
                // the others from being read.
                using (var baseKey = _registryProvider.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine,
                           Microsoft.Win32.RegistryView.Registry32))
                using (var libraryRoot = baseKey.OpenSubKey(AssetLibraryKeyPath))
                {
                    if (libraryRoot != null)
                    {
                        foreach (var name in libraryRoot.GetSubKeyNames())
                        {
                            using (var libraryKey = libraryRoot.OpenSubKey(name))
                            {
                                if (libraryKey != null)
                                {
                                    // The cast throws if LibraryPaths is not a string, and the
                                    // catch below then abandons the remaining subkeys of this key.
                                    var value = (string)libraryKey.GetValue("LibraryPaths");
                                    if (value != null)
                                    {
                                        // This folder comes from the directory of LibraryPaths
                                        // plus a fixed subfolder, independent of the subkey name.
                                        var folder = Path.GetDirectoryName(value) +
                                                   @"\assetlibrary_base.fbm"; // AssetLibraryBaseDBPath
                                        if (!_textureFolders.Contains(folder))
                                        {
                                            _textureFolders.Add(folder);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e,
                    $"{nameof(TextureFileFinder)}.{nameof(CollectTexturesFolders)}('ADSKAssetLibrary') failed");
            }

            const string
                TextureLibraryKeyPath =
                    @"SOFTWARE\Wow6432Node\Autodesk\ADSKTextureLibrary";
            try
            {
                using (var baseKey = _registryProvider.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine,
                           Microsoft.Win32.RegistryView.Registry32))
                using (var libraryRoot = baseKey.OpenSubKey(TextureLibraryKeyPath))
                {
                    if (libraryRoot != null)
                    {
                        foreach (var name in libraryRoot.GetSubKeyNames())
                        {
                            using var libraryKey = libraryRoot.OpenSubKey(name);
                            var value = (string)libraryKey?.GetValue("LibraryPaths");
                            if (value != null)
                            {
                                // Here the subkey name is inserted: LibraryPaths D:\L\a.adsklib
                                // under subkey 2 gives D:\L\2\Mats.
                                var folder = Path.GetDirectoryName(value) +
                                           @"\" + name + @"\Mats"; // TextureLibraryBaseDBPath
                                if (!_textureFolders.Contains(folder))
                                {
                                    _textureFolders.Add(folder);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e,
                    $"{nameof(TextureFileFinder)}.{nameof(CollectTexturesFolders)}('ADSKTextureLibrary') failed");
            }

            // The same two-level layout is read from two separate keys.
            CollectAdskTextureLibraryNew(@"SOFTWARE\Wow6432Node\Autodesk\ADSKTextureLibraryNew");
            CollectAdskTextureLibraryNew(@"SOFTWARE\Wow6432Node\Autodesk\ADSKPrismTextureLibraryNew");

            try
            {
                var dllFolder = AppDomain.CurrentDomain.BaseDirectory;
                foreach (var relativePath in _additionalRenderAppearancePaths.GetAdditionalPaths())
                {
                    // Relative paths are resolved against the application base directory and kept
                    // only if that directory exists.
                    var path = Path.GetFullPath(Path.Combine(dllFolder, relativePath));
                    var folderExists = _fileProvider.GetDirectoryContents(path).Exists;
                    if (folderExists && !_additionalTextureFolders.Contains(path))
                    {
                        _additionalTextureFolders.Add(path);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"{nameof(TextureFileFinder)}.{nameof(CollectTexturesFolders)}('{nameof(AdditionalRenderAppearancePaths)}') failed");
                // On any failure the extra list is emptied entirely, so no partly built list is
                // searched.
                _additionalTextureFolders.Clear();
            }
        }

        /// <summary>
        /// Walks library subkeys and their entry subkeys, building each folder from the library
        /// name. Entries sharing one LibraryPaths directory collapse into a single folder through
        /// the duplicate check, and the is-string pattern skips non-string values.
        /// </summary>
        private void CollectAdskTextureLibraryNew(string adskKey)
        {
            try
            {
                using (var baseKey = _registryProvider.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine,
                           Microsoft.Win32.RegistryView.Registry32))
                using (var libraryRoot = baseKey.OpenSubKey(adskKey))
                {
                    if (libraryRoot != null)
                    {
                        foreach (var libraryName in libraryRoot.GetSubKeyNames())
                        {
                            using var libraryKey = libraryRoot.OpenSubKey(libraryName);
                            if (libraryKey != null)
                            {
                                foreach (var entryName in libraryKey.GetSubKeyNames())
                                {
                                    using (var entryKey = libraryKey.OpenSubKey(entryName))
                                    {
                                        if (entryKey != null)
                                        {
                                            if (entryKey.GetValue("LibraryPaths") is string value)
                                            {
                                                var folder = Path.GetDirectoryName(value) +
                                                        @"\" + libraryName + @"\Mats"; // TextureLibraryBaseDBPath
                                                if (!_textureFolders.Contains(folder))
                                                {
                                                    _textureFolders.Add(folder);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e,
                    $"{nameof(TextureFileFinder)}.{nameof(CollectAdskTextureLibraryNew)}('{adskKey}') failed");
            }
        }

        public string FixTexturePath(string inputPath)
        {
            // Null or empty input gives an empty string.
            if (inputPath == null || inputPath == "")
            {
                return string.Empty;
            }

            var currentPath = inputPath;
            // Everything from the first '|' onward is dropped, so a.png|1 becomes a.png.
            if (currentPath.IndexOf('|') >= 0)
            {
                currentPath = currentPath.Remove(currentPath.IndexOf('|'));
            }
            var texturePath = currentPath;

            try
            {
                // A path the file provider reports as existing is returned unchanged.
                if (_fileProvider.GetFileInfo(texturePath).Exists)
                {
                    return texturePath;
                }

                // Path.Combine returns an absolute second argument as is, so folder searches add
                // new candidates only for relative names.
                texturePath = FindTextureInTextureFolders(currentPath);
                if (!string.IsNullOrEmpty(texturePath) && _fileProvider.GetFileInfo(texturePath).Exists)
                {
                    return texturePath;
                }

                texturePath = FindTextureInAdditionalTextureFolders(currentPath);
                if (!string.IsNullOrEmpty(texturePath) && _fileProvider.GetFileInfo(texturePath).Exists)
                {
                    return texturePath;
                }
                
                texturePath = currentPath;
                // Relative paths are cut to the bare file name for a second pass over the main
                // folders; absolute paths are not, so a missing absolute path is matched by name
                // only in the extra folders.
                if (!Path.IsPathRooted(texturePath))
                {
                    texturePath = Path.GetFileName(texturePath);
                }

                if (string.IsNullOrEmpty(texturePath) || !_fileProvider.GetFileInfo(texturePath).Exists)
                {
                    texturePath = FindTextureInTextureFolders(texturePath);
                }

                if (string.IsNullOrEmpty(texturePath) || !_fileProvider.GetFileInfo(texturePath).Exists)
                {
                    // If nothing is found, this search returns an empty string, which becomes the
                    // result.
                    texturePath = FindTextureInAdditionalTextureFolders(currentPath);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"{nameof(TextureFileFinder)}.{nameof(FixTexturePath)} failed: inputPath({inputPath}), currentPath({currentPath})");
                // After an exception, the input with its '|' suffix removed is returned, even if
                // it does not exist.
                texturePath = currentPath;
            }

            return texturePath;
        }

        private string FindTextureInTextureFolders(string file)
        {
            foreach (var folder in _textureFolders)
            {
                var path = Path.Combine(folder, file);
                // The first existing match wins, and an empty string means no folder has the file.
                if (_fileProvider.GetFileInfo(path).Exists) return path;
            }

            return "";
        }
        
        private string FindTextureInAdditionalTextureFolders(string file)
        {
            foreach (var folder in _additionalTextureFolders)
            {
                var path = Path.Combine(folder, file);
                if (_fileProvider.GetFileInfo(path).Exists) return path;
            }
            
            // The second pass matches only the file name, so a relative path such as sub\a.png can
            // match a.png directly in an extra folder.
            file = Path.GetFileName(file);
            foreach (var folder in _additionalTextureFolders)
            {
                var path = Path.Combine(folder, file);
                if (_fileProvider.GetFileInfo(path).Exists) return path;
            }
            return "";
        }
    }
}
