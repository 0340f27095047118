/*
 * Finds and launches the Lumion View executable, and later tells its windows that a document was
 * created. Open releases any previously held process object and then tries three things in turn: a
 * path stored under the current user's registry key, then a LumionView folder beside the executing
 * assembly or in any of its parent folders, and finally a registry dev-mode flag that counts as
 * success without launching anything. The launched process is held in a single field that
 * NotifyDocumentCreated reads, so notifications only reach the process started by the latest Open.
 */
using System;
using System.IO;
using ElraLor.Abstractions.Files;
using ElraLor.Abstractions.Processes;
using ElraLor.Abstractions.Registry;
using Microsoft.Extensions.Logging;
using System.Reflection;
using LiveSyncNET;

namespace ElraLor.LiveSync.Revit.LiveSync
{
    public class LumionViewManager : IDisposable
    {
        private ILogger<LumionViewManager> logger;
        private IFileProvider fileProvider;
        private IProcessProvider processProvider;
        private IRegistryProvider registryProvider;
        private IActApp actApp;

        /// <summary>
        /// Set by LaunchLumionView, even to null when Start returns null; null means there is no
        /// process to notify.
        /// </summary>
        private IProcess lumionViewProcess = null;

        public LumionViewManager(ILogger<LumionViewManager> logger, IFileProvider fileProvider, IProcessProvider processProvider, IRegistryProvider registryProvider, IActApp actApp)
        {
            this.logger = logger;
            this.fileProvider = fileProvider;
            this.processProvider = processProvider;
            this.registryProvider = registryProvider;
            this.actApp = actApp;
        }

        public void Dispose()
        {
            if (lumionViewProcess != null)
            {
                lumionViewProcess.Dispose();
                lumionViewProcess = null;
            }
        }

        public bool Open()
        {
            // Releases the object from any earlier launch first; if the search then finds nothing,
            // the field stays null and NotifyDocumentCreated skips its work.
            Dispose();
            return CreateLumionViewProcess();
        }

        public void NotifyDocumentCreated()
        {
            if (lumionViewProcess != null)
            {
                // A process that has already exited cannot receive the message, so that case is
                // logged as an error instead.
                if (!lumionViewProcess.HasExited)
                {
                    // Every top-level window of the process gets the message. An empty result
                    // usually means View has not created its window yet; this is only logged and
                    // is not retried.
                    var windowHandles = WinUtils.FindTopWindows(lumionViewProcess.Id, false);
                    if (windowHandles != null && windowHandles.Count > 0)
                    {
                        foreach (var hWnd in windowHandles)
                        {
                            // A nonzero return is treated as a failed delivery and logged once per
                            // window, without stopping the loop.
                            if (actApp.SendAppMessage(hWnd, "document_created") != 0)
                            {
                                logger.LogWarning("DocumentCreated message couldn't be delivered");
                            }
                        }
                    }
                    else
                    {
                        logger.LogWarning("Couldn't find any windows that belong to current View process. It's possible that View failed to initialize or didn't initialize yet.");
                    }
                }
                else
                {
                    logger.LogError("Lumion View exited before DocumentCreated event was transmitted!");
                }
            }
            else
            {
                logger.LogInformation("Skipping DocumentCreated event");
            }
        }

        private bool CreateLumionViewProcess()
        {
            //Look for file in the location pointed by registry. Launch found executable
            using (var regKey = registryProvider.CurrentUser.OpenSubKey(@"Software\Act-3D\LumionView"))
            {
                var pathString = regKey?.GetValue("path") as string;
                // The short-circuit order matters: a missing key or value, a missing file, or a
                // null process each fall through to the directory search below.
                if ((pathString != null) && fileProvider.GetFileInfo(pathString).Exists && LaunchLumionView(pathString))
                {
                    logger.LogInformation("Lumion View was launched using path stored in registry");
                    return true;
                }


            }

            //Entry assembly might not be set
            string liveSyncAssemblyPath = Assembly.GetExecutingAssembly().Location;
            if (!string.IsNullOrEmpty(liveSyncAssemblyPath))
            //Look in the directory containing Lumion plugin assembly and up the tree
            {
                // Walks from the assembly's folder toward the root. For an assembly in C:\A\B it
                // checks C:\A\B\LumionView\LumionView.exe, then C:\A\LumionView\LumionView.exe,
                // then C:\LumionView\LumionView.exe, and stops when GetDirectoryName returns null
                // at the root.
                var directory = Path.GetDirectoryName(liveSyncAssemblyPath);
                do
                {
                    // A file that exists but whose launch yields no process does not end the
                    // search; higher folders are still tried.
                    if (TestLumionViewPath(directory, out string livePath) && LaunchLumionView(livePath))
                    {
                        return true;
                    }
                    directory = Path.GetDirectoryName(directory);

                } while (directory != null);
            }

            //look into settings
            if (IsDevModeEnabled())
            {
                // Returning true here reports success with no process held, so later
                // DocumentCreated notifications are skipped.
                logger.LogInformation("Development mode is ON - continue without launching Lumion View");
                return true;
            }

            return false;
        }

        private bool IsDevModeEnabled()
        {
            using (var regKey = registryProvider.CurrentUser.OpenSubKey(@"Software\Act-3D\LumionView\Revit"))
            {
                // Convert.ToBoolean gives false for a missing key or value, true for a nonzero
                // number or the text True, and throws FormatException for any other text.
                return Convert.ToBoolean(regKey?.GetValue("dev_mode"));
            }
        }

        private bool TestLumionViewPath(string directory, out string livePath)
        {
            //look for standard structure LiveSync/LumionView/
            livePath = Path.Combine(directory, "LumionView", "LumionView.exe");
            // Only existence is checked here; the caller decides whether launching the file
            // succeeded.
            return fileProvider.GetFileInfo(livePath).Exists;
        }

        private bool LaunchLumionView(string path)
        {
            logger.LogInformation("Launching new Lumion View instance.");
            lumionViewProcess = processProvider.Start(path);
            // Success means Start returned a process object; the field is overwritten either way.
            return lumionViewProcess != null;
        }
    }
}
