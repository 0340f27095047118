/*
 * Exercises the add-in's Axogram start and its document data storage. The viewer is a
 * registry-pointed shell script that records its arguments. The tests parse the router port and
 * producer id from those arguments, connect over TCP as a Viewer, and trade newline-ended protocol
 * lines whose values are base64 and where "-" stands for "none". The storage tests call
 * IDataStorageProvider directly on the active document and check compare-and-set writes,
 * DataChanged events and the DataStorage elements left behind.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using ElraLor.LiveSync.Revit.Commands;
using ElraLor.LiveSync.Revit.Data;
using ElraLor.LiveSync.Revit.Entities;
using ElraLor.LiveSync.Revit.LiveSync;
using LiveSyncEngine;
using LiveSyncNET;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ElraLor.LiveSync.Revit.Tests
{
    public class AxogramTests
    {
        // Points the user's Axogram settings at a script that records its arguments and turns dev mode off.
        private sealed class AxogramSettings : Scratch
        {
            /// <summary>
            /// Without a script the path value is deleted, so no viewer can be found; dev_mode is
            /// always removed. Scratch restores both on Dispose.
            /// </summary>
            public AxogramSettings(bool script)
            {
                Set(@"Software\Act-3D\Axogram", "path", script ? Script("axogram") : null);
                Set(@"Software\Act-3D\Axogram\Revit", "dev_mode", null);
            }

            public string? Launched(int waitMs = 5000) => Ran("axogram", waitMs);
        }

        // A viewer's side of the producer protocol; the add-in's API calls run while it waits.
        private sealed class Viewer : IDisposable
        {
            private readonly AddinHost host;
            private readonly TcpClient tcp;
            private readonly StreamReader reader;
            private readonly StreamWriter writer;

            public Viewer(AddinHost host, int port)
            {
                this.host = host;
                tcp = new TcpClient("127.0.0.1", port);
                reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
                // Without a BOM the first bytes on the wire are the request itself; AutoFlush
                // sends each line immediately.
                writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
            }

            public string Read()
            {
                // One pending read is waited on in 20 ms slices, and external events run between
                // slices; after 10 s without a line it throws.
                var line = reader.ReadLineAsync();
                for (var clock = Stopwatch.StartNew(); !line.Wait(20); host.Revit.RunExternalEvents())
                    if (clock.Elapsed.TotalSeconds > 10) throw new TimeoutException("no answer from the producer");
                return line.Result;
            }

            public string[] Ask(string request, int answers = 1)
            {
                writer.WriteLine(request);
                // Answers are sorted so their arrival order does not matter, which is why expected
                // arrays list CHANGED before OK.
                return Enumerable.Range(0, answers).Select(_ => Read()).OrderBy(l => l).ToArray();
            }

            public void Dispose() => tcp.Close();
        }

        private static Document Active(AddinHost host) => host.Revit.UIApplication.ActiveUIDocument.Document;

        private static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// Null stays null and stands for an absent value in a change.
        /// </summary>
        private static byte[] Bytes(string? text) => text == null ? null! : Encoding.UTF8.GetBytes(text);

        private static UserDataChange Change(Guid key, string? previous, string? value) => new() { Key = key, PreviousValue = Bytes(previous), NewValue = Bytes(value) };

        private static string Text(byte[]? value) => value == null ? "-" : Encoding.UTF8.GetString(value);

        /// <summary>
        /// Each change reads as key:previous&gt;new, with "-" for absent; a new value x for key a
        /// gives "a:-&gt;x".
        /// </summary>
        private static string[] Texts(DataChangedEventArgs e) => e.Changes.Select(c => $"{c.Key}:{Text(c.PreviousValue)}>{Text(c.NewValue)}").OrderBy(s => s).ToArray();

        private static List<DataStorage> Stored(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(DataStorage)).WherePasses(new ExtensibleStorageFilter(DataStorageProvider.SchemaGuid)).Cast<DataStorage>().ToList();

        private static (int Port, string Id) Producer(string args)
        {
            // The arguments must be exactly the port flag followed by the producer id; on failure
            // the message shows the arguments.
            var match = Regex.Match(args, @"^-router_port=(\d+) -producer_id=([0-9a-f-]{36})$");
            Assert.True(match.Success, args);
            return (int.Parse(match.Groups[1].Value), match.Groups[2].Value);
        }

        [Fact]
        public void StartAxogramLaunchesTheViewerWithItsProducerAndStopClosesIt()
        {
            using var settings = new AxogramSettings(script: true);
            using var host = new AddinHost();

            host.Step(nameof(CommandStartAxogram));

            var (port, id) = Producer(settings.Launched());
            using (var viewer = new Viewer(host, port))
                Assert.Equal("HELLO " + id, viewer.Read());
            // SkipWhile drops earlier lines, so only the four lines from the first spinner on are
            // compared.
            Assert.Equal(new[] { "Spinner: LiveSync: Initializing...", "Spinner: LiveSync: Exporting...", "State: PlayAxogram, camera sync on", "Spinner closed" },
                host.Ui.Lines.SkipWhile(l => !l.StartsWith("Spinner")).Take(4));
            var record = host.Record();
            Assert.Equal("kAxogram", AddinHost.Field(record[0], "app"));
            Assert.Contains(record, l => l.StartsWith("mesh ") && l.Contains(" polygon=edge "));

            // Pressing start again pauses and a third press plays, while the same viewer stays
            // connected.
            host.Step(nameof(CommandStartAxogram));
            Assert.Equal(LiveSyncState.PauseAxogram, host.Ui.State.State);
            host.Step(nameof(CommandStartAxogram));
            Assert.Equal(LiveSyncState.PlayAxogram, host.Ui.State.State);
            host.Step("view:Top");
            Assert.True(host.Ui.State.CameraSyncAvailable);
            host.Step(nameof(CommandCameraSync));
            // Turning camera sync off shows up in the record as sync_enabled=0.
            Assert.Equal("0", AddinHost.Field(host.Record()[0], "sync_enabled"));

            host.Step(nameof(CommandStop));
            Assert.Equal(LiveSyncState.Stop, host.Ui.State.State);
            Assert.Equal("deleted", AddinHost.Field(host.Record()[0], "status"));
            // After Stop the producer's port no longer accepts connections.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
        }

        [Fact]
        public void AViewerWritesAndReadsDocumentDataThroughTheProducer()
        {
            using var settings = new AxogramSettings(script: true);
            using var host = new AddinHost();
            host.Step(nameof(CommandStartAxogram));
            var (port, _) = Producer(settings.Launched());
            using var viewer = new Viewer(host, port);
            viewer.Read();
            var (key, tracking) = (Guid.NewGuid(), Guid.NewGuid());

            // The request has the form WRITE <tracking> <key> <previous> <new>. A successful write
            // answers with both the CHANGED broadcast and an OK carrying the tracking id, so two
            // lines are read.
            Assert.Equal(new[] { $"CHANGED 1 {key} - {B64("first")}", $"OK {tracking}" }, viewer.Ask($"WRITE {tracking} {key} - {B64("first")}", 2));
            Assert.Equal($"VALUE {key} {B64("first")}", viewer.Ask($"READ {key}").Single());
            var entity = Stored(Active(host)).Single().GetEntity(Schema.Lookup(DataStorageProvider.SchemaGuid));
            Assert.Equal(key, entity.Get<Guid>(Schema.Lookup(DataStorageProvider.SchemaGuid).GetField("Key")));

            // A previous value that does not match is refused; with "-" as the tracking id, a
            // single line is read, and no second element is created.
            Assert.StartsWith("ERROR Wrong previous value", viewer.Ask($"WRITE - {key} {B64("stale")} {B64("second")}").Single());
            Assert.Equal($"ALL 1 {key} {B64("first")}", viewer.Ask("READ_ALL").Single());
            Assert.Single(Stored(Active(host)));
        }

        [Fact]
        public void ReloadLatestSendsTheViewAgainAndReportsTheStoredValueThatChanged()
        {
            var reloaded = Path.Combine(AddinHost.ModelFolder, "reloaded.txt");
            // The storage line of reloaded.txt keeps its first nine fields and gets "before" as
            // its value; the READ below shows that field 6 is the key, and the CHANGED line shows
            // that field 9 is the value after reload.
            var stored = File.ReadAllLines(reloaded).Single(l => l.StartsWith("storage ")).Split(' ');
            using var settings = new AxogramSettings(script: true);
            File.WriteAllLines(settings.File("model.txt"), File.ReadAllLines(Path.Combine(AddinHost.ModelFolder, "sample.txt"))
                .Append(string.Join(" ", stored.Take(9).Append(B64("before")))));
            using var host = new AddinHost(null);
            host.Revit.OpenDocument(settings.File("model.txt"));
            host.Step(nameof(CommandStartAxogram));
            using var viewer = new Viewer(host, Producer(settings.Launched()).Port);
            viewer.Read();
            Assert.Equal($"VALUE {stored[6]} {B64("before")}", viewer.Ask($"READ {stored[6]}").Single());
            // Reads the bounds_min of the first Concrete mesh; the reload must move it, and
            // Record(2) waits for the second push.
            string Column(string[] record) => AddinHost.Field(record.First(l => l.StartsWith("mesh ") && l.Contains("\"Concrete\"")), "bounds_min");
            var column = Column(host.Record());

            host.Step("reload:" + reloaded);

            // Reloading reports the stored value that changed to the connected viewer, with no
            // tracking id.
            Assert.Equal($"CHANGED 1 {stored[6]} {B64("before")} {stored[9]}", viewer.Read());
            Assert.NotEqual(column, Column(host.Record(2)));
        }

        [Theory]
        [InlineData(true, GpuValidationUserChoice.No)]
        [InlineData(false, GpuValidationUserChoice.Yes)]
        public void StartEndsWithNothingLaunchedWhenDriversAreRefusedOrNoViewerIsFound(bool script, GpuValidationUserChoice answer)
        {
            using var settings = new AxogramSettings(script);
            ILiveSyncProducer? producer = null;
            // Wraps the real factory so the test gets hold of any producer that is created; it is
            // registered after the defaults and so replaces them.
            using var host = new AddinHost(configure: services => services.AddSingleton<ILiveSyncConnectionFactory>(provider =>
                new CapturingFactory(new LiveSyncConnectionFactory(provider.GetRequiredService<ILiveSyncLogger>()), p => producer = p)),
                settings: ("GPU_ISSUE", "old driver"));
            host.Ui.DriverAnswer = answer;

            host.Step(nameof(CommandStartAxogram));

            Assert.Contains($"ShowDriverIssueDialog: Graphics driver issue -> {answer}", host.Ui.Lines);
            // A failed start is reported only when no script is configured; refusing the drivers
            // ends the start without that message.
            Assert.Equal(!script, host.Ui.Lines.Contains("ShowAxogramStartFailed"));
            Assert.Equal(LiveSyncState.Stop, host.Ui.State.State);
            Assert.False(Directory.Exists(host.RecordRoot) && Directory.GetFiles(host.RecordRoot, "document.txt", SearchOption.AllDirectories).Any());
            if (script)
            {
                // Refusing the drivers creates no producer, and the script does not run within
                // half a second.
                Assert.Null(producer);
                Assert.Null(settings.Launched(500));
            }
            else
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", producer!.Port));
        }

        private sealed class CapturingFactory(ILiveSyncConnectionFactory inner, Action<ILiveSyncProducer> created) : ILiveSyncConnectionFactory
        {
            public ILiveSyncProducer CreateConnection(IProducer producer)
            {
                // Passes each connection through unchanged and reports it first.
                var result = inner.CreateConnection(producer);
                created(result);
                return result;
            }
        }

        [Fact]
        public void WritesAreCompareAndSetInOneTransactionAndReportKeyChanges()
        {
            using var host = new AddinHost();
            var provider = host.Get<IDataStorageProvider>();
            var doc = Active(host);
            var events = new List<DataChangedEventArgs>();
            provider.DataChanged += (_, e) => events.Add(e);
            var (a, b, tracking) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());

            // Both keys are new, so previous is null; one event carries both changes and the
            // tracking id.
            provider.WriteData(doc, new[] { Change(a, null, "x"), Change(b, null, "y") }, tracking);
            Assert.Equal(tracking, events.Single().TrackingId);
            Assert.Equal(new[] { $"{a}:->x", $"{b}:->y" }.OrderBy(s => s), Texts(events[0]));
            Assert.Equal(2, Stored(doc).Count);

            // The changes refused are a wrong previous value, a null previous for an existing key,
            // and a previous value for a key that is not stored. Each one also rejects the valid
            // change to a, which stays x, and raises no event.
            foreach (var refused in new[] { Change(b, "x", "z"), Change(b, null, "z"), Change(Guid.NewGuid(), "x", "z") })
                Assert.Throws<Exception>(() => provider.WriteData(doc, new[] { Change(a, "x", "z"), refused }, tracking));
            Assert.Single(events);
            Assert.Equal(new[] { "x", "y" }, new[] { a, b }.Select(k => Text(provider.ReadData(doc, k))));

            // A null new value removes b's element, leaving one stored element; a null tracking id
            // is passed through to the event.
            provider.WriteData(doc, new[] { Change(a, "x", "z"), Change(b, "y", null) }, null);
            Assert.Null(events[1].TrackingId);
            Assert.Equal(new[] { $"{a}:x>z", $"{b}:y>-" }.OrderBy(s => s), Texts(events[1]));
            Assert.Equal(new[] { (a, "z") }, provider.ReadAllData(doc).Select(p => (p.Key, Text(p.Value))));
            Assert.Single(Stored(doc));
        }

        [Fact]
        public void DuplicateKeysResolveToTheLowestElementAndChangesFromElsewhereAreReported()
        {
            using var host = new AddinHost();
            var provider = host.Get<IDataStorageProvider>();
            var doc = Active(host);
            var events = new List<DataChangedEventArgs>();
            provider.DataChanged += (_, e) => events.Add(e);
            var schema = Schema.Lookup(DataStorageProvider.SchemaGuid);
            var key = Guid.NewGuid();
            // Changes made in a transaction of their own come from outside the provider, the way
            // another add-in's would.
            void Edit(Action change)
            {
                using var tx = new Transaction(doc, "Another add-in");
                tx.Start();
                change();
                tx.Commit();
            }
            ElementId Store(string value)
            {
                // Value is stored as a one-item list of base64 text.
                var entity = new Entity(schema);
                entity.Set(schema.GetField("Key"), key);
                entity.Set<IList<string>>(schema.GetField("Value"), new List<string> { B64(value) });
                var storage = DataStorage.Create(doc);
                storage.SetEntity(entity);
                return storage.Id;
            }

            ElementId low = null!, high = null!;
            // Creating two elements for one key raises no event, and a read returns the lower
            // element's value, "low".
            Edit(() => (low, high) = (Store("low"), Store("high")));
            Assert.Empty(events);
            Assert.Equal("low", Text(provider.ReadData(doc, key)));

            Edit(() => doc.Delete(low));
            // Deleting the lower element makes "high" the key's value, and this is reported as a
            // change with no tracking id.
            Assert.Equal(new[] { $"{key}:low>high" }, Texts(events.Single()));
            Assert.Null(events[0].TrackingId);

            Edit(() => low = Store("again"));
            // The test expects the newly stored "again" not to become the value: a write based on
            // it is refused, one based on "high" succeeds, and only the high element is left
            // afterwards.
            Assert.Throws<Exception>(() => provider.WriteData(doc, new[] { Change(key, "again", "new") }, null));
            provider.WriteData(doc, new[] { Change(key, "high", "new") }, null);
            Assert.Equal(new[] { high }, Stored(doc).Select(s => s.Id));
            Assert.Equal(new[] { $"{key}:high>new" }, Texts(events.Last()));
        }
    }
}
