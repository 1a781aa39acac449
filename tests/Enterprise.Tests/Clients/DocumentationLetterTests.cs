using System.IO;
using System.Text;
using LandaRen.Core;
using PdfSharp.Pdf.IO;
using Trace.Clients.Tracker.Records;
using Xunit;

namespace Enterprise.Tests.Clients
{
    public class DocumentationLetterTests
    {
        [Fact]
        public void LetterWithoutItsDetailsStillComesBackNumberedTitledAndPrintOnly()
        {
            // No server: the details lookup fails before any database call, so the letter holds
            // the error line and goes through the same footer, properties and encryption.
            using (var letter = new DocumentationLetter(null).GenerateDocumentationLetter(1234, 1, ApplicationEnum.Document, "jdoe"))
            using (var saved = new MemoryStream())
            {
                Assert.Equal(1, letter.PageCount);
                letter.Save(saved);

                Assert.Contains("/Encrypt", Encoding.ASCII.GetString(saved.ToArray()));
                saved.Position = 0;
                var pdf = PdfReader.Open(saved, PdfDocumentOpenMode.Import);
                Assert.Equal(1, pdf.PageCount);
                Assert.Equal("Documentation Letter: 1234", pdf.Info.Title);
                Assert.Equal("Trace Documentation Letter", pdf.Info.Subject);
            }
        }
    }
}
