// Stands in for the maker's ElraLor.Abstractions.Processes: starting programs and URLs through System.Diagnostics.Process.
using System;
using System.Diagnostics;

namespace ElraLor.Abstractions.Processes
{
    public interface IProcess : IDisposable
    {
        int Id { get; }
        bool HasExited { get; }
    }

    public interface IProcessProvider
    {
        IProcess? Start(string fileName, string arguments = "");
        void OpenUrl(string url);
    }

    public class NativeProcessProvider : IProcessProvider
    {
        public IProcess? Start(string fileName, string arguments = "")
        {
            var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false });
            return process == null ? null : new NativeProcess(process);
        }

        public void OpenUrl(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true })?.Dispose();

        private sealed class NativeProcess(Process process) : IProcess
        {
            public int Id => process.Id;
            public bool HasExited => process.HasExited;
            public void Dispose() => process.Dispose();
        }
    }
}
