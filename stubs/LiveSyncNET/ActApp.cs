// Stands in for the SDK's app registry (ActApp, ActAppInfo, ActAppType, ...) and WinUtils. Other apps
// are read from settings on this machine (environment LIVESYNC_<NAME>, else the registry value <NAME>
// under HKCU\Software\LiveSyncNET); what this process registers or sends is appended to <records>/apps.log.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using LiveSyncNET.Export;
using Microsoft.Win32;

namespace LiveSyncNET
{
    public enum ActAppType { kUnknown, kLumion, kAxogram, kLumionView, Export, Lumion }
    public enum ActAppVariant { Unknown, Revit }
    public enum ActAppRole { Unknown, Host, Plugin }
    public enum Notification { RelevantLiveSyncConnected }

    public struct ActAppInfo
    {
        public delegate bool PredicateDelegate(ref ActAppInfo info);

        public Version Version;
        public ulong Hwnd;
        public string Executable;
        public ActAppType Type;
    }

    internal static class Settings
    {
        public static string? Get(string name)
        {
            var value = Environment.GetEnvironmentVariable("LIVESYNC_" + name);
            if (string.IsNullOrEmpty(value))
            {
                try
                {
                    using var key = Registry.CurrentUser.OpenSubKey(@"Software\LiveSyncNET");
                    value = key?.GetValue(name)?.ToString();
                }
                catch (Exception) { value = null; }
            }
            return string.IsNullOrWhiteSpace(value) ? null : value!.Trim();
        }

        public static Version GetVersion(string name)
        {
            var text = Get(name);
            if (text != null && text.IndexOf('.') < 0) text += ".0";
            return Version.TryParse(text, out var version) ? version : new Version(0, 0);
        }

        public static ulong GetNumber(string name)
        {
            var text = Get(name) ?? "0";
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? ulong.Parse(text.Substring(2), NumberStyles.HexNumber)
                : ulong.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    public static class ActApp
    {
        private static readonly object RecordGate = new();

        // True when the registration was recorded.
        public static bool RegisterApp(ActAppType type, ActAppVariant variant, ActAppRole role, Version version) =>
            Record($"register type={type} variant={variant} role={role} version={version} pid={Process.GetCurrentProcess().Id}");

        public static int BroadcastAppNotify(Notification notification, ulong notificationData)
        {
            var apps = GetActiveApps(null);
            Record($"notify {notification} data={notificationData} apps={apps.Count}");
            return apps.Count;
        }

        // 0 when delivered, ERROR_INVALID_WINDOW_HANDLE when no running app owns the window.
        public static long SendAppMessage(ulong appHwnd, string message)
        {
            bool known = appHwnd != 0 && GetActiveApps(null).Any(a => a.Hwnd == appHwnd);
            Record($"message hwnd={appHwnd} \"{message}\" delivered={(known ? "yes" : "no")}");
            return known ? 0 : 1400;
        }

        // The running renderer: RUNNING_VERSION, RUNNING_HWND, RUNNING_EXE.
        public static List<ActAppInfo> GetActiveApps(ActAppInfo.PredicateDelegate? predicate)
        {
            var apps = new List<ActAppInfo>();
            if (Settings.Get("RUNNING_VERSION") != null || Settings.Get("RUNNING_HWND") != null)
                apps.Add(new ActAppInfo { Type = ActAppType.kLumion, Version = Settings.GetVersion("RUNNING_VERSION"),
                    Hwnd = Settings.GetNumber("RUNNING_HWND"), Executable = Settings.Get("RUNNING_EXE") ?? "" });
            return apps.Where(a => predicate == null || predicate(ref a)).ToList();
        }

        public static ActAppInfo GetNewestActiveLumion()
        {
            return GetActiveApps((ref ActAppInfo a) => a.Type == ActAppType.kLumion)
                .OrderByDescending(a => a.Version)
                .DefaultIfEmpty(new ActAppInfo { Type = ActAppType.kLumion, Version = new Version(0, 0), Executable = "" })
                .First();
        }

        // The installed renderer: INSTALLED_VERSION, INSTALLED_EXE.
        public static ActAppInfo GetNewestInstalledLumion()
        {
            return new ActAppInfo { Type = ActAppType.kLumion, Version = Settings.GetVersion("INSTALLED_VERSION"),
                Executable = Settings.Get("INSTALLED_EXE") ?? "" };
        }

        private static bool Record(string line)
        {
            Logger.Log(LoggerLevel.INFO, "ActApp: " + line);
            try
            {
                Directory.CreateDirectory(Records.Root);
                lock (RecordGate)
                    File.AppendAllText(Path.Combine(Records.Root, "apps.log"), $"{DateTime.Now:s} {line}\n");
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    public static class WinUtils
    {
        // Top-level windows of a process; a process without a Win32 main window (every process here) has none.
        public static List<ulong> FindTopWindows(int processId, bool visibleOnly)
        {
            var windows = new List<ulong>();
            try
            {
                using var process = Process.GetProcessById(processId);
                var handle = process.MainWindowHandle;
                if (handle != IntPtr.Zero) windows.Add((ulong)(long)handle);
            }
            catch (Exception) { }
            return windows;
        }
    }
}
