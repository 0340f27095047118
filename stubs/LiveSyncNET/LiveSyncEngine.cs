// Stands in for the LiveSync engine's producer endpoint (LiveSyncEngine.LiveSyncProducer, ILiveSyncLogger):
// a loopback TCP server through which a viewer reads and writes the keyed data an IProducer serves.
// Line protocol (UTF-8, one line per message) in the README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ElraLor.LiveSync.Revit.Entities;

namespace LiveSyncEngine
{
    public interface ILiveSyncLogger
    {
        enum LevelEnum { TRACE, DEBUG_STANDARD, INFO, WARNING, ERROR, FATAL, NONE }

        void Log(LevelEnum level, string message);
    }

    public sealed class LiveSyncProducer : ILiveSyncProducer
    {
        private readonly IProducer producer;
        private readonly ILiveSyncLogger logger;
        private readonly TcpListener listener;
        private readonly List<Client> clients = new();
        private bool disposed;

        public int Port { get; }
        public Guid ProducerId { get; } = Guid.NewGuid();

        private LiveSyncProducer(IProducer producer, ILiveSyncLogger logger)
        {
            this.producer = producer;
            this.logger = logger;
            var port = LiveSyncNET.Settings.Get("PRODUCER_PORT");
            listener = new TcpListener(IPAddress.Loopback, port == null ? 0 : int.Parse(port));
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            producer.DataChanged += OnDataChanged;
            logger.Log(ILiveSyncLogger.LevelEnum.INFO, $"Producer {ProducerId} listening on 127.0.0.1:{Port}");
            _ = AcceptAsync();
        }

        public static ILiveSyncProducer Create(IProducer producer, ILiveSyncLogger logger) => new LiveSyncProducer(producer, logger);

        private async Task AcceptAsync()
        {
            while (!disposed)
            {
                TcpClient tcp;
                try { tcp = await listener.AcceptTcpClientAsync(); }
                catch (Exception e)
                {
                    if (!disposed) logger.Log(ILiveSyncLogger.LevelEnum.ERROR, $"Producer {ProducerId} stopped accepting: {e.Message}");
                    return;
                }
                var client = new Client(tcp);
                _ = ServeAsync(client);
            }
        }

        private async Task ServeAsync(Client client)
        {
            try
            {
                client.Send($"HELLO {ProducerId}");
                lock (clients)
                {
                    if (disposed) return;
                    clients.Add(client);
                }
                var reader = new StreamReader(client.Tcp.GetStream(), new UTF8Encoding(false));
                string? line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    if (line.Trim().Length == 0) continue;
                    string reply;
                    try { reply = await HandleAsync(line.Trim().Split(' ')); }
                    catch (Exception e)
                    {
                        logger.Log(ILiveSyncLogger.LevelEnum.WARNING, $"Producer request \"{line}\" failed: {e.Message}");
                        reply = "ERROR " + e.Message.Replace('\r', ' ').Replace('\n', ' ');
                    }
                    client.Send(reply);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException) { }
            finally
            {
                lock (clients) clients.Remove(client);
                client.Tcp.Close();
            }
        }

        private async Task<string> HandleAsync(string[] words)
        {
            switch (words[0].ToUpperInvariant())
            {
                case "READ_ALL":
                    var all = await producer.ReadAllAsync();
                    return $"ALL {all.Count}" + string.Concat(all.Select(p => $" {p.Key} {Encode(p.Value)}"));
                case "READ" when words.Length == 2:
                    var key = Guid.Parse(words[1]);
                    return $"VALUE {key} {Encode(await producer.ReadAsync(key))}";
                case "WRITE" when words.Length >= 5 && (words.Length - 2) % 3 == 0:
                    var changes = Enumerable.Range(0, (words.Length - 2) / 3).Select(i => new UserDataChange
                    {
                        Key = Guid.Parse(words[2 + i * 3]), PreviousValue = Decode(words[3 + i * 3]), NewValue = Decode(words[4 + i * 3]),
                    }).ToArray();
                    Guid? trackingId = words[1] == "-" ? null : Guid.Parse(words[1]);
                    await producer.WriteAsync(changes, trackingId);
                    return $"OK {words[1]}";
                default:
                    return "ERROR unknown request: " + words[0];
            }
        }

        private void OnDataChanged(object? sender, UserDataChange[] changes)
        {
            var line = $"CHANGED {changes.Length}" + string.Concat(changes.Select(c => $" {c.Key} {Encode(c.PreviousValue)} {Encode(c.NewValue)}"));
            Client[] targets;
            lock (clients) targets = clients.ToArray();
            foreach (var client in targets)
            {
                try { client.Send(line); }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException) { }
            }
        }

        // null is "-", an empty value "=", anything else base64.
        private static string Encode(byte[]? value) => value == null ? "-" : value.Length == 0 ? "=" : Convert.ToBase64String(value);
        private static byte[]? Decode(string word) => word == "-" ? null : word == "=" ? new byte[0] : Convert.FromBase64String(word);

        public void Dispose()
        {
            lock (clients)
            {
                if (disposed) return;
                disposed = true;
                foreach (var client in clients) client.Tcp.Close();
                clients.Clear();
            }
            producer.DataChanged -= OnDataChanged;
            listener.Stop();
            logger.Log(ILiveSyncLogger.LevelEnum.INFO, $"Producer {ProducerId} on port {Port} closed");
        }

        private sealed class Client
        {
            public readonly TcpClient Tcp;
            private readonly StreamWriter writer;

            public Client(TcpClient tcp)
            {
                Tcp = tcp;
                writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
            }

            public void Send(string line)
            {
                lock (writer) writer.WriteLine(line);
            }
        }
    }
}
