using System;
using System.IO;
using Trace.Integration.Export.Transactions;
using Xunit;

namespace Enterprise.Tests.Integration
{
    public class ExportTests : IDisposable
    {
        // The local FTP server that .ci/run starts: python3-pyftpdlib on 127.0.0.1:2121, user
        // export, password export, serving /tmp/enterprise-ftp.
        private const string FtpAddress = "localhost:2121";
        private const string FtpRoot = "/tmp/enterprise-ftp";

        private readonly string work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "export-tests-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(work, true);
        }

        [Fact]
        public void FtpHelperPutsTheExportFileOnTheServerAndDeletesTheSource()
        {
            var folder = "exports-" + Guid.NewGuid().ToString("N");
            var remote = Directory.CreateDirectory(Path.Combine(FtpRoot, folder)).FullName;
            var source = Path.Combine(work, "1234_export.pdf");
            File.WriteAllText(source, "%PDF-1.4 export");

            FtpHelper.SendFilesToServer(new[] { source, Path.Combine(work, "missing.pdf") }, true, FtpAddress, folder, "export", "export");

            Assert.Equal("%PDF-1.4 export", File.ReadAllText(Path.Combine(remote, "1234_export.pdf")));
            Assert.False(File.Exists(source));
            Directory.Delete(remote, true);
        }
    }
}
