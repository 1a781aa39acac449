/*
 * Runs EngageApi.DownloadRecordingFile against a local DownloadServer that serves files from a
 * temp recordings folder. The constructor points GlobalVar.Settings' download folder into the same
 * temp root, picks a free port and starts the server. Dispose stops the server and deletes the
 * root.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using EngageDownloadServer;
using Trace.Integration.Audio;
using Trace.Integration.Audio.Interfaces.Engage;
using Xunit;

namespace Enterprise.Tests.Integration
{
    public class EngageApiTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "engage-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string recordings;
        private readonly string url;
        private readonly DownloadServer server;

        public EngageApiTests()
        {
            recordings = Directory.CreateDirectory(Path.Combine(root, "recordings")).FullName;
            // The API saves downloads under GlobalVar.Settings.TempDownloadDirectory, as the
            // asserts below show, so the settings are replaced before any call.
            GlobalVar.Settings = new AppSettings(true) { TempDownloadDirectory = Directory.CreateDirectory(Path.Combine(root, "downloads")).FullName };

            // Binding to port 0 lets the OS choose a free port, and the listener is stopped so the
            // server can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = $"http://localhost:{port}/DownloadService/";
            server = new DownloadServer(recordings, url);
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(root, true);
        }

        [Fact]
        public void DownloadSavesTheRecordingAndAnUnknownUidGivesNoFile()
        {
            // The fixed seed 3 makes the 70000 random bytes the same on every run, and they are
            // compared byte for byte after download.
            var bytes = new byte[70000];
            new Random(3).NextBytes(bytes);
            File.WriteAllBytes(Path.Combine(recordings, "call-17.mp3"), bytes);
            var api = new EngageApi();

            // The saved file lands in TempDownloadDirectory with the .mp3 extension and exactly
            // the served bytes.
            var saved = api.DownloadRecordingFile(new EngageAudioRecord { uid = "call-17", PORT = "4", EndTime = DateTime.UtcNow }, url);

            Assert.Equal(GlobalVar.Settings.TempDownloadDirectory, Path.GetDirectoryName(saved));
            Assert.Equal(".mp3", Path.GetExtension(saved));
            Assert.Equal(bytes, File.ReadAllBytes(saved));

            // An unknown uid returns an empty string and writes nothing, so the folder still holds
            // only the first download.
            Assert.Equal(string.Empty, api.DownloadRecordingFile(new EngageAudioRecord { uid = "call-18", PORT = "4" }, url));
            Assert.Single(Directory.GetFiles(GlobalVar.Settings.TempDownloadDirectory));
        }
    }
}
