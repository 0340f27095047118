/*
 * Builds one add-in host and checks three things: startup wrote the renderer registration line to
 * apps.log, the service provider resolves every concrete command handler class except the constant
 * generator, and the empty command succeeds.
 */
using System.IO;
using System.Linq;
using ElraLor.LiveSync.Revit.Commands;
using Xunit;

namespace ElraLor.LiveSync.Revit.Tests
{
    public class StartupTests
    {
        [Fact]
        public void StartupRegistersWithTheRendererAndEveryCommandHandlerCanBeBuilt()
        {
            using var host = new AddinHost();

            Assert.Contains("register type=Lumion variant=Revit role=Plugin", File.ReadAllText(Path.Combine(host.RecordRoot, "apps.log")));
            var handlers = typeof(IExternalCommandHandler).Assembly.GetTypes()
                .Where(t => typeof(IExternalCommandHandler).IsAssignableFrom(t) && t.IsClass && t != typeof(CommandGenerateAssetPropertyNameConstants));
            Assert.All(handlers, handler => Assert.NotNull(host.Application.ServiceProvider.GetService(handler)));
            Assert.Equal(Autodesk.Revit.UI.Result.Succeeded, host.Step(nameof(CommandEmpty)));
        }
    }
}
