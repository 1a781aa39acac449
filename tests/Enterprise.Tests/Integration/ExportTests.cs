using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization;
using Trace.Integration.Export;
using Trace.Integration.Export.ExportTools;
using Trace.Integration.Export.Transactions;
using Trace.Integration.Export.Utilities;
using WebSupergoo.ABCpdf12;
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
        public void PdfCopierCopiesThePageRangeWithEachPagesRotation()
        {
            // The copier reads the export settings (zoom, footer), which load from SQL Server: the
            // test gives them unzoomed and without a footer.
            var settings = (AppSettings)FormatterServices.GetUninitializedObject(typeof(AppSettings));
            typeof(AppSettings).GetProperty(nameof(AppSettings.PdfZoomPercent)).SetValue(settings, 100);
            GlobalVar.Settings = settings;
            byte[] source;
            using (var doc = new Doc())
            {
                for (var page = 1; page <= 3; page++)
                {
                    doc.AddPage();
                    doc.PageNumber = page;
                    doc.AddText("Page " + page);
                }
                doc.SetInfo(doc.Page, "/Rotate:Num", "90");
                var stream = new MemoryStream();
                doc.Save(stream);
                source = stream.ToArray();
            }
            var destination = Path.Combine(work, "copy.pdf");

            Assert.Equal(2, new PdfCopier(source, destination, "2-3", null).ProcessPdf());

            using (var copy = new Doc())
            {
                copy.Read(destination);
                Assert.Equal(2, copy.PageCount);
                Assert.NotEqual(90, copy.GetInfoInt(copy.Page, "/Rotate:Num"));
                copy.PageNumber = 2;
                Assert.Equal(90, copy.GetInfoInt(copy.Page, "/Rotate:Num"));
            }
        }

        [Fact]
        public void TiffCopierCopiesAFaxPage()
        {
            // libgdiplus can neither save one frame of a multi-frame TIFF nor append frames, so
            // under Mono the copier runs here on a one-page fax.
            byte[] source;
            using (var doc = new Doc())
            using (var stream = new MemoryStream())
            {
                doc.Rendering.ColorSpace = XRendering.ColorSpaceType.Bitmap;
                doc.Rect.String = "0 0 300 150";
                doc.Rendering.Save("fax.tif", stream);
                source = stream.ToArray();
            }
            var destination = Path.Combine(work, "copy.tif");

            Assert.Equal(1, new TiffCopier(source, destination, null, null).ProcessTiff());

            using (var copy = Image.FromFile(destination))
            {
                Assert.Equal(1, copy.GetFrameCount(FrameDimension.Page));
                Assert.Equal(new Size(300, 150), copy.Size);
            }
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
