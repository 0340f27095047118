/*
 * Implements IActApp by forwarding each call to the static LiveSyncNET.ActApp API. Each returned
 * native app-info value is wrapped in a new NativeActAppInfo, so callers work only with the
 * interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElraLor.LiveSync.Revit.LiveSync
{
	public class NativeActApp : IActApp
	{
		public bool RegisterApp(LiveSyncNET.ActAppType type, LiveSyncNET.ActAppVariant variant,
			LiveSyncNET.ActAppRole role, Version version)
		{
			return LiveSyncNET.ActApp.RegisterApp(type, variant, role, version);
		}

		public int BroadcastAppNotify(LiveSyncNET.Notification notification, ulong notificationData)
		{
			return LiveSyncNET.ActApp.BroadcastAppNotify(notification, notificationData);
		}

		public long SendAppMessage(ulong appHwnd, string message)
		{
			return LiveSyncNET.ActApp.SendAppMessage(appHwnd, message);
		}

		/// <summary>
		/// A null predicate is passed through as null. Otherwise each native entry is wrapped
		/// before the caller's predicate sees it, and the results are wrapped again, so the
		/// predicate and the result list see different wrapper objects.
		/// </summary>
		public List<IActAppInfo> GetActiveApps(Func<IActAppInfo, bool> predicate)
		{
			return LiveSyncNET.ActApp.GetActiveApps(predicate == null
					? null
					: new LiveSyncNET.ActAppInfo.PredicateDelegate((ref LiveSyncNET.ActAppInfo info) => predicate(Wrap(info))))
				.Select(Wrap).ToList();
		}

		public IActAppInfo GetNewestActiveLumion()
		{
			return Wrap(LiveSyncNET.ActApp.GetNewestActiveLumion());
		}

		public IActAppInfo GetNewestInstalledLumion()
		{
			return Wrap(LiveSyncNET.ActApp.GetNewestInstalledLumion());
		}

		private static IActAppInfo Wrap(LiveSyncNET.ActAppInfo info)
		{
			return new NativeActAppInfo(info);
		}
	}
}
