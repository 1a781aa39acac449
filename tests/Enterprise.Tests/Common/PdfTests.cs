/*
 * Checks two PDF helpers: PdfHelper.MergePdfs, which joins media items into one ABCpdf Doc, and
 * PdfFormHelper.SetFormFieldValue, which fills form fields by name. The inputs are built in
 * memory. MakePdf makes plain ABCpdf documents with a chosen media box and page count.
 * MakeCoversheetTemplate makes a PdfSharp document whose AcroForm holds one text widget per name.
 * The merged output is saved and reopened with PdfSharp to read its title.
 */
using System.Data;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Trace.Common.Media;
using Trace.Common.Transactions.Faxes;
using WebSupergoo.ABCpdf12;
using Xunit;

namespace Enterprise.Tests.Common
{
    public class PdfTests
    {
        [Fact]
        public void MergeKeepsEachSourcePageSizeAndSkipsNonPdfItems()
        {
            // The media box string is left, bottom, right, top in points, so this source gives two
            // pages 792 high and the next gives one page 842 high.
            var letter = new MediaItem { Extension = "pdf", Data = MakePdf("0 0 612 792", 2) };
            var a4 = new MediaItem { Extension = "pdf", Data = MakePdf("0 0 595 842", 1) };
            var tiff = new MediaItem { Extension = "tif", Data = new byte[] { 1, 2, 3 } };

            // The null entry and the tif item sit among the PDFs, and the page count shows they
            // add nothing: only the two PDF items count, 2 + 1 = 3.
            using (var merged = PdfHelper.MergePdfs(new[] { letter, null, tiff, a4 }))
            {
                Assert.Equal(3, merged.PageCount);
                // PageNumber selects the page whose MediaBox is read next. Page 3 came from the
                // second PDF and page 1 from the first, so each page keeps its source height
                // instead of one size for all.
                merged.PageNumber = 3;
                Assert.Equal(842, merged.MediaBox.Height);
                merged.PageNumber = 1;
                Assert.Equal(792, merged.MediaBox.Height);
                using (var saved = new MemoryStream())
                {
                    // Saving and reopening with PdfSharp checks that the title set on the merged
                    // Doc reaches the written file's Info dictionary.
                    merged.Save(saved);
                    saved.Position = 0;
                    Assert.Equal("Batch Documents", PdfReader.Open(saved, PdfDocumentOpenMode.Import).Info.Title);
                }
            }
        }

        [Fact]
        public void CoversheetFieldsFillByName()
        {
            var doc = new Doc();
            using (doc)
            {
                // FaxToLocation is listed before FaxTo in the template, and the contains-match
                // checked below depends on that order.
                doc.Read(MakeCoversheetTemplate("FaxToLocation", "FaxTo", "FaxNumber", "PatientName"));

                PdfFormHelper.SetFormFieldValue(ref doc, "FaxNumber", "555-0100");
                PdfFormHelper.SetFormFieldValue(ref doc, "FaxTo", "Cardiology");
                // A name that no field contains is expected to pass without an exception.
                PdfFormHelper.SetFormFieldValue(ref doc, "Missing", "ignored");

                Assert.Equal("555-0100", doc.Form["FaxNumber"].Value);
                // The first field whose name contains "FaxTo" takes the value.
                Assert.Equal("Cardiology", doc.Form["FaxToLocation"].Value);

                // A column fills its field with the row's value.
                var patient = new DataTable();
                patient.Columns.Add("PatientName");
                patient.Rows.Add("Jane Doe");
                // This overload takes a DataColumn instead of a name and a value, so the column's
                // name picks the field.
                PdfFormHelper.SetFormFieldValue(ref doc, patient.Columns["PatientName"]);
                Assert.Equal("Jane Doe", doc.Form["PatientName"].Value);
            }
        }

        /// <summary>
        /// The media box is set before any page is added, so each page added in the loop gets that
        /// box, which the merge test's heights rely on.
        /// </summary>
        private static byte[] MakePdf(string mediaBox, int pages)
        {
            using (var doc = new Doc())
            using (var stream = new MemoryStream())
            {
                doc.MediaBox.String = mediaBox;
                for (var i = 1; i <= pages; i++)
                {
                    // AddPage returns the new page's ID, and assigning it to Page makes the
                    // following AddText draw on that page.
                    doc.Page = doc.AddPage();
                    doc.AddText("Page " + i);
                }
                doc.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A one-page PDF with a text field per name, each its own widget, as a coversheet template.
        /// </summary>
        private static byte[] MakeCoversheetTemplate(params string[] fieldNames)
        {
            var pdf = new PdfDocument();
            var page = pdf.AddPage();
            var fields = new PdfArray(pdf);
            var annots = new PdfArray(pdf);
            var top = 700;
            foreach (var name in fieldNames)
            {
                // Each dictionary is both the form field (/FT, /T, /DA) and its widget annotation
                // (/Type, /Subtype, /Rect, /P), so one reference serves both arrays.
                var field = new PdfDictionary(pdf);
                field.Elements["/Type"] = new PdfName("/Annot");
                field.Elements["/Subtype"] = new PdfName("/Widget");
                field.Elements["/FT"] = new PdfName("/Tx");
                field.Elements["/T"] = new PdfString(name);
                field.Elements["/DA"] = new PdfString("/Helv 10 Tf 0 g");
                field.Elements["/Rect"] = new PdfRectangle(new PdfSharp.Drawing.XRect(72, top, 300, 20));
                field.Elements["/P"] = page.Reference;
                // Registering the dictionary as an indirect object gives it the Reference that
                // both the fields array and the annots array hold.
                pdf.Internals.AddObject(field);
                fields.Elements.Add(field.Reference);
                annots.Elements.Add(field.Reference);
                // Fields stack 40 points apart downward from y 700, so four names sit at 700, 660,
                // 620 and 580.
                top -= 40;
            }
            page.Elements["/Annots"] = annots;
            var form = new PdfDictionary(pdf);
            form.Elements["/Fields"] = fields;
            // Readers find a form's fields through /AcroForm in the catalog, while the page's
            // /Annots only places the widgets on the page.
            pdf.Internals.Catalog.Elements["/AcroForm"] = form;

            using (var stream = new MemoryStream())
            {
                pdf.Save(stream);
                return stream.ToArray();
            }
        }
    }
}
