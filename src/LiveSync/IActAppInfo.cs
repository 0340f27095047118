/*
 * Read-only description of a registered app: version, window handle, executable and app type.
 */
using System;

namespace ElraLor.LiveSync.Revit.LiveSync
{
    public interface IActAppInfo
    {
        Version Version { get; }

        ulong Hwnd { get; }

        string Executable { get; }

        LiveSyncNET.ActAppType Type { get; }
    }
}
