/*
 * Runs the start-viewer command once with the viewer's registry path set either to a scratch
 * script or to a nonexistent executable. With the viewer present, sync reaches Play, the record
 * holds seven mesh lines and the script ran. Without it, the state stays Stop and no document
 * record is written.
 */
using System.IO;
using System.Linq;
using ElraLor.LiveSync.Revit.Commands;
using ElraLor.LiveSync.Revit.LiveSync;
using Xunit;

namespace ElraLor.LiveSync.Revit.Tests
{
    public class LumionViewTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StartLaunchesTheViewerAndSyncsOrIsAbandonedWithoutIt(bool installed)
        {
            using var temp = new Scratch();
            temp.Set(@"Software\Act-3D\LumionView", "path", installed ? temp.Script("viewer") : "/nonexistent/LumionView.exe");
            using var host = new AddinHost();

            host.Step(nameof(CommandStartLumionView));

            if (!installed)
            {
                Assert.Equal(LiveSyncState.Stop, host.Ui.State.State);
                // A missing record folder also counts as nothing written, so this passes whether
                // or not the folder was ever created.
                Assert.False(Directory.Exists(host.RecordRoot) && Directory.GetFiles(host.RecordRoot, "document.txt", SearchOption.AllDirectories).Any());
                return;
            }
            Assert.Equal(LiveSyncState.Play, host.Ui.State.State);
            Assert.Equal(7, host.Record().Count(l => l.StartsWith("mesh ")));
            Assert.NotNull(temp.Ran("viewer"));
        }
    }
}
