/*
 * Integration tests for the export side: copying a page range of a PDF, building the
 * per-transaction XML tag document, copying a fax TIFF and sending files over FTP. Each test
 * builds its input in memory or in a private temporary folder, runs one export class on it and
 * then reads the written output back with the same PDF or imaging library that made it. The PDF
 * and XML tests first install export settings through GiveSettings, because the export classes
 * read them from the static GlobalVar holder. The FTP test needs the local server described below
 * to be running, and it reads the result straight from that server's folder on disk.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization;
using Trace.Common.CustomFields;
using Trace.Integration.Export;
using Trace.Integration.Export.ExportTools;
using Trace.Integration.Export.Transactions;
using Trace.Integration.Export.Transactions.DataAccess;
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

        /// <summary>
        /// A folder unique to each test instance, made in the field initializer so it exists before
        /// any test body runs; xUnit builds a new instance per test, and Dispose deletes the folder
        /// with everything the test wrote.
        /// </summary>
        private readonly string work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "export-tests-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(work, true);
        }

        /// <summary>
        /// The export settings load from SQL Server: the test gives the one its code reads.
        /// </summary>
        private static void GiveSettings(string name, object value)
        {
            // GetUninitializedObject runs no constructor, so each call replaces the whole settings
            // object with one whose other properties are all zero or null; only the last property
            // a test gives is set.
            GlobalVar.Settings = (AppSettings)FormatterServices.GetUninitializedObject(typeof(AppSettings));
            // The property is found by name at run time, so callers pass nameof to keep the name
            // in step with AppSettings.
            typeof(AppSettings).GetProperty(name).SetValue(GlobalVar.Settings, value);
        }

        [Fact]
        public void PdfCopierCopiesThePageRangeWithEachPagesRotation()
        {
            // The copier reads the export settings (zoom, footer): the test gives them unzoomed and
            // without a footer.
            GiveSettings(nameof(AppSettings.PdfZoomPercent), 100);
            byte[] source;
            using (var doc = new Doc())
            {
                // Three pages, each made current before its text is added so that the text lands
                // on it.
                for (var page = 1; page <= 3; page++)
                {
                    doc.AddPage();
                    doc.PageNumber = page;
                    doc.AddText("Page " + page);
                }
                // doc.Page is still the page made current last, page 3, so only that page gets a
                // 90-degree rotation.
                doc.SetInfo(doc.Page, "/Rotate:Num", "90");
                var stream = new MemoryStream();
                doc.Save(stream);
                source = stream.ToArray();
            }
            var destination = Path.Combine(work, "copy.pdf");

            // Range "2-3" of a three-page source: the copier is expected to return 2, the number
            // of pages it wrote.
            Assert.Equal(2, new PdfCopier(source, destination, "2-3", null).ProcessPdf());

            using (var copy = new Doc())
            {
                copy.Read(destination);
                Assert.Equal(2, copy.PageCount);
                // Copy page 1 is source page 2, which had no rotation; copy page 2 is source page
                // 3 and must keep its 90.
                Assert.NotEqual(90, copy.GetInfoInt(copy.Page, "/Rotate:Num"));
                copy.PageNumber = 2;
                Assert.Equal(90, copy.GetInfoInt(copy.Page, "/Rotate:Num"));
            }
        }

        [Fact]
        public void TagFileXmlHoldsThePatientTheDocumentAndTheCustomFields()
        {
            GiveSettings(nameof(AppSettings.TrackerHostName), "https://tracker.example");
            var patient = new TransferPatientInfoItem
            {
                TrackingNumber = 1234, PatientNumber = 2, TransactionDate = new DateTime(2024, 3, 5, 23, 59, 58),
                PatientAccountNumber = "A1", PatientDob = new DateTime(1980, 1, 2),
                CustomFields = new[]
                {
                    new CustomFieldEntry { Label = "Room?", FieldType = FieldTypeEnum.Text, SavedTextValue = "12" },
                    new CustomFieldEntry { Label = "<Signed>", FieldType = FieldTypeEnum.Boolean, SavedBoolValue = true },
                    new CustomFieldEntry { Label = "Room Number", FieldType = FieldTypeEnum.Text, SavedTextValue = "4B" }
                }
            };

            // The file name, output path and page count text are passed as given; the test reads
            // back the Transaction element under PatientData.
            var transaction = new Patient(null).ConvertToXml(patient, "1234_2.pdf", "/out/1234_2.pdf", "3").SelectSingleNode("PatientData/Transaction");

            Assert.Equal("1234", transaction.Attributes["TrackingNumber"].Value);
            // The same timestamp is written twice: once in a compact month-day-year form with a
            // 24-hour time, once with slashes and a 12-hour clock with AM/PM.
            Assert.Equal(("03052024 235958", "03/05/2024 11:59:58 PM"), (transaction["TransactionDate"].InnerText, transaction["TransactionDate4"].InnerText));
            // AdmitDate was never set and comes out as an empty element rather than a missing one.
            Assert.Equal(("2", "A1", "01/02/1980", ""), (transaction["PatientNumber"].InnerText, transaction["PatientAccountNumber"].InnerText, transaction["PatientDob5"].InnerText, transaction["AdmitDate"].InnerText));
            Assert.Equal(("1234_2.pdf", "3"), (transaction["OutputDocumentName"].InnerText, transaction["OutputDocumentPageCount"].InnerText));
            // The view link joins the configured tracker host, a fixed path and the tracking
            // number as a query value.
            Assert.Equal("https://tracker.example/trackerdotnet/Utilities/View.aspx?trackingnumber=1234", transaction["TrackerViewLink"].InnerText);
            // Characters that cannot stand in an XML name, such as the question mark and the angle
            // brackets, are dropped from the labels, and a Boolean field is written as "True".
            Assert.Equal(("12", "True"), (transaction["Room"].InnerText, transaction["Signed"].InnerText));
            // A label that is no XML name is encoded into one.
            Assert.Equal("4B", transaction["Room_x0020_Number"].InnerText);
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
                // A bitmap colour space (one bit per pixel, as faxes use) over a 300 by 150
                // rectangle, so the saved TIFF has one frame of exactly that size.
                doc.Rendering.ColorSpace = XRendering.ColorSpaceType.Bitmap;
                doc.Rect.String = "0 0 300 150";
                doc.Rendering.Save("fax.tif", stream);
                source = stream.ToArray();
            }
            var destination = Path.Combine(work, "copy.tif");

            // No page range and no fourth argument: the whole one-page image is copied and the
            // returned count is 1.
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
            // A new folder name per run, so files left by earlier runs on the shared FTP root
            // cannot satisfy the check.
            var folder = "exports-" + Guid.NewGuid().ToString("N");
            // The folder is made directly in the server's directory on disk, so the upload finds
            // it and the test can read the result without an FTP client.
            var remote = Directory.CreateDirectory(Path.Combine(FtpRoot, folder)).FullName;
            var source = Path.Combine(work, "1234_export.pdf");
            File.WriteAllText(source, "%PDF-1.4 export");

            // The second path does not exist; the call must still return normally after uploading
            // the first, and the true argument asks for sent sources to be deleted.
            FtpHelper.SendFilesToServer(new[] { source, Path.Combine(work, "missing.pdf") }, true, FtpAddress, folder, "export", "export");

            Assert.Equal("%PDF-1.4 export", File.ReadAllText(Path.Combine(remote, "1234_export.pdf")));
            Assert.False(File.Exists(source));
            // The remote folder lies outside the test's work folder, so Dispose would not remove
            // it.
            Directory.Delete(remote, true);
        }
    }
}
