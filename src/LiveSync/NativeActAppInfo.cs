/*
 * Exposes a native app-info value through IActAppInfo, reading version, window handle, executable
 * and type from it on each access.
 */
using System;

namespace ElraLor.LiveSync.Revit.LiveSync
{
	public class NativeActAppInfo : IActAppInfo
	{
		private LiveSyncNET.ActAppInfo appInfo;

		public NativeActAppInfo(LiveSyncNET.ActAppInfo info)
		{
			appInfo = info;
		}

		public Version Version => appInfo.Version;
		public ulong Hwnd => appInfo.Hwnd;
		public string Executable => appInfo.Executable;
		public LiveSyncNET.ActAppType Type => appInfo.Type;
	}
}
