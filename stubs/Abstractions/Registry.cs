// Stands in for the maker's ElraLor.Abstractions.Registry: registry keys over Microsoft.Win32.Registry (Mono keeps it per user).
using System;
using Microsoft.Win32;

namespace ElraLor.Abstractions.Registry
{
    public interface IRegistryKey : IDisposable
    {
        object? GetValue(string name, object? defaultValue = null);
        void SetValue(string name, object value);
        string[] GetSubKeyNames();
        IRegistryKey? OpenSubKey(string name, bool writable = false);
        IRegistryKey? CreateSubKey(string name, bool writable = true);
    }

    public interface IRegistryProvider
    {
        IRegistryKey CurrentUser { get; }
        IRegistryKey OpenBaseKey(RegistryHive hive, RegistryView view);
    }

    public class NativeRegistryProvider : IRegistryProvider
    {
        public IRegistryKey CurrentUser => new NativeRegistryKey(Microsoft.Win32.Registry.CurrentUser);
        public IRegistryKey OpenBaseKey(RegistryHive hive, RegistryView view) => new NativeRegistryKey(RegistryKey.OpenBaseKey(hive, view));

        private sealed class NativeRegistryKey(RegistryKey key) : IRegistryKey
        {
            public object? GetValue(string name, object? defaultValue = null) => key.GetValue(name, defaultValue);
            public void SetValue(string name, object value) => key.SetValue(name, value);
            public string[] GetSubKeyNames() => key.GetSubKeyNames();
            public IRegistryKey? OpenSubKey(string name, bool writable = false) => Wrap(key.OpenSubKey(name, writable));
            public IRegistryKey? CreateSubKey(string name, bool writable = true) => Wrap(key.CreateSubKey(name, writable));
            public void Dispose() => key.Dispose();
            private static IRegistryKey? Wrap(RegistryKey? sub) => sub == null ? null : new NativeRegistryKey(sub);
        }
    }
}
