using System;
using System.IO;
using System.Text;
using LandaRen.Core.Communication;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// Runs against the local FTP server that .ci/run starts: python3-pyftpdlib on
    /// 127.0.0.1:2121, user export, password export, serving /tmp/enterprise-ftp.
    /// </summary>
    public class FtpTests
    {
        [Fact]
        public void FileGoesUpIsListedComesBackAndIsDeleted()
        {
            // The calls MediaManager makes for a transaction folder on a remote media server.
            var ftp = new Ftp("localhost:2121", "export", "export");
            var folder = "media-" + Guid.NewGuid().ToString("N");
            var file = folder + "/12345.pdf";

            Assert.True(ftp.DirExists(folder));
            ftp.Upload(new MemoryStream(Encoding.ASCII.GetBytes("%PDF-1.4 chart")), file);

            Assert.Equal(new[] { "12345.pdf" }, ftp.GetFileList(folder));
            var copy = new MemoryStream();
            ftp.Download(file, copy);
            Assert.Equal("%PDF-1.4 chart", Encoding.ASCII.GetString(copy.ToArray()));

            Assert.True(ftp.Delete(file));
            Assert.Empty(ftp.GetFileList(folder));
            Assert.True(ftp.CreateDirectory(folder + "/scans"));
            Assert.True(Directory.Exists(Path.Combine("/tmp/enterprise-ftp", folder, "scans")));
            Directory.Delete(Path.Combine("/tmp/enterprise-ftp", folder), true);
        }
    }
}
