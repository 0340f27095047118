/*
 * Locates and starts the Axogram executable with a router port and producer id, and later signals
 * its top-level windows that a document was created. Open first releases any held process, then
 * tries the path in the current user's registry, then searches upward from this assembly's folder,
 * and finally succeeds without a process if a registry development flag is set.
 * NotifyDocumentCreated reads the same process field, so it has nothing to signal until Open has
 * stored a process.
 */
using ElraLor.Abstractions.Files;
using ElraLor.Abstractions.Processes;
using ElraLor.Abstractions.Registry;
using ElraLor.LiveSync.Revit.Entities;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LiveSyncNET;

namespace ElraLor.LiveSync.Revit.LiveSync
{
	public class AxogramManager : IDisposable
	{
		private ILogger<AxogramManager> logger;
		private IFileProvider fileProvider;
		private IProcessProvider processProvider;
		private IRegistryProvider registryProvider;
		private IActApp actApp;
		private IDriverUtility driverUtility;

		private IProcess? axogramProcess;

		public AxogramManager(ILogger<AxogramManager> logger, IFileProvider fileProvider,
			IProcessProvider processProvider, IRegistryProvider registryProvider, IActApp actApp,
			IDriverUtility driverUtility)
		{
			this.logger = logger;
			this.fileProvider = fileProvider;
			this.processProvider = processProvider;
			this.registryProvider = registryProvider;
			this.actApp = actApp;
			this.driverUtility = driverUtility;
		}

		public void Dispose()
		{
			if (axogramProcess != null)
			{
				axogramProcess.Dispose();
				axogramProcess = null;
			}
		}

		public bool Open(int port, Guid producerId)
		{
			// Because the held process is released first, a failed launch leaves the field null
			// rather than still pointing at the old instance.
			Dispose();

			return CreateAxogramProcess(port, producerId);
		}

		public void NotifyDocumentCreated()
		{
			if (axogramProcess is null)
			{
				logger.LogInformation("Skipping DocumentCreated event");
				return;
			}
			if (axogramProcess.HasExited) {
				logger.LogError("Axogram exited before DocumentCreated event was transmitted!");
				return;
			}

			List<ulong> windows = WinUtils.FindTopWindows(axogramProcess.Id, false);
			if (windows is null || windows.Count == 0) 
			{
				logger.LogWarning("Couldn't find any windows that belong to current Axogram process. It's possible that Axogram failed to initialize or didn't initialize yet.");
				return;
			}

			// Every window found gets the message; a nonzero return only logs a warning, and the
			// loop goes on to the remaining windows.
			foreach (var wnd in windows) {
				if (actApp.SendAppMessage(wnd, "document_created") != 0) {
					logger.LogWarning("DocumentCreated message couldn't be delivered");
				}	
			}
			

		}

		private bool CreateAxogramProcess(int port, Guid producerId)
		{
			using (var key = registryProvider.CurrentUser.OpenSubKey(@"Software\Act-3D\Axogram"))
			{
				// A missing value, a value that is not a string, a file that does not exist or a
				// failed launch all fall through to the directory search.
				string? axogramPath = key?.GetValue("path") as string;
				if (axogramPath != null && fileProvider.GetFileInfo(axogramPath).Exists)
				{
					if (LaunchAxogram(axogramPath, port, producerId))
					{
						logger.LogInformation("Axogram was launched using path stored in registry");
						return true;
					}
				}
			}

			string? assemblyLocation = Assembly.GetExecutingAssembly().Location;

			// Iterare upwards until we find Axogram
			if (!string.IsNullOrEmpty(assemblyLocation))
			{
				string? directory;
				string? livePath;
				// From C:\a\b\plugin.dll this tests C:\a\b\Axogram\Axogram.exe, then
				// C:\a\Axogram\Axogram.exe, then C:\Axogram\Axogram.exe, and stops when
				// GetDirectoryName returns null at the root.
				for (directory = Path.GetDirectoryName(assemblyLocation);
					directory != null;
					directory = Path.GetDirectoryName(directory))
				{
					if (TestAxogramPath(directory, out livePath))
					{
						if (LaunchAxogram(livePath, port, producerId))
							return true;
					}
				}
			}

			// In "Development mode" we allow to continue without launching Axogram
			if (IsDevModeEnabled())
			{
				// Success here leaves axogramProcess null, so later document notifications are
				// only logged as skipped.
				logger.LogInformation("Development mode is ON - continue without launching Axogram");
				return true;
			}

			return false;
		}

		private bool IsDevModeEnabled()
		{
			using (var key = registryProvider.CurrentUser.OpenSubKey(@"Software\Act-3D\Axogram\Revit"))
			{
				// Convert.ToBoolean gives false for null, so a missing key or value means
				// development mode is off.
				return Convert.ToBoolean(key?.GetValue("dev_mode"));
			}
		}

		// Test if the executable exists in the directory
		private bool TestAxogramPath(string directory, out string livePath)
		{
			livePath = Path.Combine(directory, "Axogram", "Axogram.exe");
			var fileInfo = fileProvider.GetFileInfo(livePath);
			if (!fileInfo.Exists)
				return false;

			return true;
		}

		// Launch the process
		private bool LaunchAxogram(string path, int port, Guid producerId)
		{
			logger.LogInformation("Launching new Axogram instance.");
			this.axogramProcess = processProvider.Start(path, $"-router_port={port} -producer_id={producerId}");
			return axogramProcess != null;
		}

		public bool ValidateDrivers()
		{
			return driverUtility.ValidateGraphicsDrivers();
		}
	}
}
