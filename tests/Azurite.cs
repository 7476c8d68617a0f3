/*
 * Runs one blob-storage emulator for the whole test run and returns a connection string for it.
 * The Lazy field calls Start on the first read of ConnectionString, so every later read reuses the
 * same process. Start finds the repository root from an assembly metadata attribute, picks a free
 * loopback port and starts the emulator with a new temporary data folder. It arranges for the
 * emulator to be killed when the test process exits, then waits until the port accepts
 * connections.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace IxlaVo.Tests
{
    /// <summary>
    /// The blob storage the app's code talks to through WindowsAzure.Storage: Azurite (stubs/Azurite, installed by
    /// install.sh) on 127.0.0.1, started once for the test run in a temporary folder.
    /// </summary>
    public static class Azurite
    {
        /// <summary>
        /// Lazy's default mode runs Start at most once, even when tests read the connection string
        /// at the same time.
        /// </summary>
        static readonly Lazy<string> connection = new Lazy<string>(Start);

        /// The connection string of the emulator's development account.
        public static string ConnectionString => connection.Value;

        static string Start()
        {
            // First throws if the assembly has no RepoRoot metadata entry.
            var repo = typeof(Azurite).Assembly.GetCustomAttributes(typeof(AssemblyMetadataAttribute), false)
                .Cast<AssemblyMetadataAttribute>().First(a => a.Key == "RepoRoot").Value;
            var root = Path.Combine(repo, "stubs", "Azurite");
            var bin = Path.Combine(root, "node_modules/.bin/azurite-blob");
            if (!File.Exists(bin))
                throw new InvalidOperationException("Azurite is not installed: run install.sh");
            // Port 0 lets the operating system choose a free port. The listener is stopped right
            // away so the emulator can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var data = Path.Combine(Path.GetTempPath(), "ixlavo-azurite-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            var process = Process.Start(new ProcessStartInfo(bin,
                $"--blobHost 127.0.0.1 --blobPort {port} --location {data} --skipApiVersionCheck --loose --silent")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Kill(true) also stops the emulator's child processes. InvalidOperationException is
            // caught for the case where it has already exited.
            AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { process.Kill(true); } catch (InvalidOperationException) { } };
            // The port is polled up to 100 times, 100 ms apart, which is about 10 s. The loop ends
            // without an error even if the port never answers.
            for (var i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) break; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            // The blob endpoint uses the chosen port and carries the account name in its path.
            return "DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;" +
                "AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;" +
                $"BlobEndpoint=http://127.0.0.1:{port}/devstoreaccount1;";
        }
    }
}
