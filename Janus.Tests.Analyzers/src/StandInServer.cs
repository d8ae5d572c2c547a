/*
 * xUnit collection fixture that serves the stubs folder over HTTP on loopback port 8089 with
 * python3's http.server for the parser tests. The folder is found by walking up to the directory
 * holding Janus.sln. If something already listens on the port, it is used as is and no process
 * starts, so Dispose stops only a server this fixture started.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Janus.Tests.Analyzers
{
    /// <summary>
    /// Serves stubs/ (the NuGet feed and package index stand-ins) on 127.0.0.1:8089, the address
    /// the feed's files name, for the parser tests, and stops it afterwards.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        public const string Url = "http://127.0.0.1:8089";
        public static readonly string Stubs = FindStubs();
        private readonly Process _server;

        public StandInServer()
        {
            if (Listening())
                return;
            var start = new ProcessStartInfo("python3") { RedirectStandardError = true, RedirectStandardOutput = true };
            foreach (var arg in new[] { "-m", "http.server", "8089", "--bind", "127.0.0.1", "--directory", Stubs })
                start.ArgumentList.Add(arg);
            _server = Process.Start(start);
            // Both pipes are read asynchronously so they stay drained; http.server logs each
            // request, and a full pipe could stall it.
            _server.BeginErrorReadLine();
            _server.BeginOutputReadLine();
            // Polls up to 100 times at 100 ms, about ten seconds in all, for the port to accept
            // connections.
            for (var i = 0; i < 100 && !Listening(); i++)
                Thread.Sleep(100);
        }

        private static bool Listening()
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", 8089);
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static string FindStubs()
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Janus.sln")))
                dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "stubs");
        }

        public void Dispose()
        {
            _server?.Kill();
            _server?.Dispose();
        }
    }

    /// <summary>
    /// xUnit builds one StandInServer for every test class in this collection and disposes it after
    /// the last test.
    /// </summary>
    [CollectionDefinition("stand-ins")]
    public class StandInCollection : ICollectionFixture<StandInServer>
    {
    }
}
