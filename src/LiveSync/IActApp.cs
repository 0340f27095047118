/*
 * Wrapper over LiveSyncNET app registration: register this app, broadcast notifications, message
 * an app by window handle and query Lumion apps.
 */
using System;
using System.Collections.Generic;
using ElraLor.LiveSync.Revit;

namespace ElraLor.LiveSync.Revit.LiveSync
{
    public interface IActApp
    {
        bool RegisterApp(LiveSyncNET.ActAppType type, LiveSyncNET.ActAppVariant variant, LiveSyncNET.ActAppRole role, Version version);

        int BroadcastAppNotify(LiveSyncNET.Notification notification, ulong notificationData);

        long SendAppMessage(ulong appHwnd, string message);

        /// <summary>
        /// The predicate filters active apps; one that always returns true returns all.
        /// </summary>
        List<IActAppInfo> GetActiveApps(Func<IActAppInfo, bool> predicate);

        IActAppInfo GetNewestActiveLumion();

        IActAppInfo GetNewestInstalledLumion();
    }
}
