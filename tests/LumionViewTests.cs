using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using ElraLor.LiveSync.Revit.Commands;
using ElraLor.LiveSync.Revit.LiveSync;
using Xunit;

namespace ElraLor.LiveSync.Revit.Tests
{
    public class LumionViewTests
    {
        private const string ViewerKey = @"Software\Act-3D\LumionView";

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StartLaunchesTheViewerAndSyncsOrIsAbandonedWithoutIt(bool installed)
        {
            var launched = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ran");
            var viewer = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sh");
            File.WriteAllText(viewer, $"#!/bin/sh\ntouch '{launched}'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + viewer).WaitForExit();
            var previous = Registry.CurrentUser.OpenSubKey(ViewerKey)?.GetValue("path");
            using (var key = Registry.CurrentUser.CreateSubKey(ViewerKey))
                key.SetValue("path", installed ? viewer : "/nonexistent/LumionView.exe");
            try
            {
                using var host = new AddinHost();

                host.Step(nameof(CommandStartLumionView));

                if (!installed)
                {
                    Assert.Equal(LiveSyncState.Stop, host.Ui.State.State);
                    Assert.False(Directory.Exists(host.RecordRoot) && Directory.GetFiles(host.RecordRoot, "document.txt", SearchOption.AllDirectories).Any());
                    return;
                }
                Assert.Equal(LiveSyncState.Play, host.Ui.State.State);
                Assert.Equal(7, host.Record().Count(l => l.StartsWith("mesh ")));
                for (int i = 0; i < 100 && !File.Exists(launched); i++) Thread.Sleep(50);
                Assert.True(File.Exists(launched));

                host.Step(nameof(CommandStartLumionView));
                Assert.Equal(LiveSyncState.Pause, host.Ui.State.State);
                host.Step(nameof(CommandStop));
                Assert.Equal(LiveSyncState.Stop, host.Ui.State.State);
            }
            finally
            {
                using var key = Registry.CurrentUser.CreateSubKey(ViewerKey);
                if (previous is null) key.DeleteValue("path"); else key.SetValue("path", previous);
            }
        }
    }
}
