using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Enterprise.Tests.Common
{
    /// <summary>
    /// Runs stubs/TraceClientApi (built with the solution) on a free localhost port for the tests
    /// that talk to the Trace Client API, and has Mono trust its CA. Its data folder, beside the
    /// tests, is emptied first, so that its tracking-number counter and uploads start afresh.
    /// </summary>
    public sealed class TraceClientApiFixture : IDisposable
    {
        public const string UserId = "jdoe";
        public const string PassPhrase = "Capture-2024";
        public const string SecurityId = "YOUR-CLIENT-SECURITY-ID";

        private readonly Process server;

        public TraceClientApiFixture()
        {
            var testDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var configuration = new DirectoryInfo(testDirectory).Parent.Name;
            var program = Path.GetFullPath(Path.Combine(testDirectory, "../../../../../stubs/TraceClientApi/bin", configuration, "net10.0/TraceClientApi.dll"));
            DataDirectory = Path.Combine(testDirectory, "traceclientapi");
            if (Directory.Exists(DataDirectory)) Directory.Delete(DataDirectory, true);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            BaseUri = $"https://localhost:{port}/";

            server = Process.Start(new ProcessStartInfo("dotnet", $"\"{program}\" --urls {BaseUri} --DataDir \"{DataDirectory}\"") { UseShellExecute = false });
            for (var tries = 0; ; tries++)
            {
                try { using (new TcpClient("localhost", port)) break; }
                catch (SocketException) when (tries < 150 && !server.HasExited) { Thread.Sleep(200); }
            }
            Process.Start(new ProcessStartInfo("cert-sync", $"--quiet --user \"{Path.Combine(DataDirectory, "ca.pem")}\"") { UseShellExecute = false }).WaitForExit();
            // Mono fixes its certificate store's path at the first TLS call: make it now, before a
            // test moves XDG_CONFIG_HOME.
            try { WebRequest.Create(BaseUri).GetResponse().Close(); }
            catch (WebException) { }
        }

        public string BaseUri { get; }

        public string DataDirectory { get; }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }
    }
}
