/*
 * Copies selected pages of a source PDF into a new ABCpdf document saved at the destination path.
 * It can put a fax confirmation cover sheet first, scale each page by a configured zoom
 * percentage, and stamp a patient footer. ProcessPdf resolves the page range, places the cover
 * page, runs ProcessPage for each source page, replaces document info after a cover page, saves,
 * and returns the saved document's page count. CopyPdfAddFaxConfirmation sets the cover-page state
 * before calling it. Zoom and footer choices are read from GlobalVar.Settings in the constructor.
 */
namespace Trace.Integration.Export.ExportTools
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    
    using Trace.Integration.Export.Transactions;
    using Trace.Integration.Export.Transactions.DataAccess;
    using LandaRen.Core;
    using LandaRen.Core.Imaging;
    using LandaRen.Core.Servers;
    using LandaRen.Core.Utilities;

    using WebSupergoo.ABCpdf12;
    using File = System.IO.File;

    public class PdfCopier
    {
        /// <summary>
        /// Constant. 8.5 * 72 for the pixels for the width at 72 dpi
        /// </summary>
        private const int PdfWidth = 612;

        /// <summary>
        /// Constant. Page height in points used for the page layout.
        /// </summary>
        private const int PdfHeight = 782;

        private byte[] SourceFileBytes { get; }

        private string DestinationFileName { get; }

        /// <summary>
        /// Settable so CopyPdfAddFaxConfirmation can narrow the range to page 1.
        /// </summary>
        private string PageRange { get; set; }

        private TransferPatientInfoItem TransactionPatient { get; }

        private bool NeedsZoom { get; }

        private bool NeedsFooter { get; }

        private bool NeedsCoverPage { get; set; }

        private string Footer { get; set; }

        /// <summary>
        /// Filled by ProcessPdf; AddFooter uses its length as the total page count.
        /// </summary>
        private int[] PagesToCopy { get; set; }

        private readonly int _zoomPercent = GlobalVar.Settings.PdfZoomPercent;

        /// <summary>
        /// The zoomed size rounds down; at 80 percent, height is (int)625.6 = 625 and width is
        /// (int)489.6 = 489.
        /// </summary>
        private int ZoomedHeight => (int)((_zoomPercent / 100.0) * PdfHeight);

        private int ZoomedWidth => (int)((_zoomPercent / 100.0) * PdfWidth);
        
        public PdfCopier(byte[] sourceFileBytes, string destFileName, string pageRange, TransferPatientInfoItem transactionPatient)
        {
            SourceFileBytes = sourceFileBytes;
            DestinationFileName = destFileName;
            PageRange = pageRange;
            TransactionPatient = transactionPatient;
            NeedsZoom = GlobalVar.Settings.PdfZoomPercent != 100;
            // A footer needs both a format and a patient, since DefineFooter reads patient fields;
            // without patient data no footer is drawn.
            NeedsFooter = !string.IsNullOrWhiteSpace(GlobalVar.Settings.CustomFooterFormat) && TransactionPatient != null;
        }

        /// <summary>
        /// First-page-only mode overrides any patient page range with "1". The returned count
        /// includes the cover sheet.
        /// </summary>
        public int CopyPdfAddFaxConfirmation(string trackingNumber, Server currentServer, bool isIncludeOutboundFaxConfirmationAndFirstPageOnly)
        {
            if (isIncludeOutboundFaxConfirmationAndFirstPageOnly)
            {
                PageRange = "1";
            }

            NeedsCoverPage = true;

            var coverSheet = FileHelper.CreateConfirmationPage(currentServer, trackingNumber, TransactionPatient);

            return ProcessPdf(coverSheet);
        }

        /// <summary>
        /// PageRange and NeedsCoverPage must be set before calling, and coverPageDoc must be
        /// non-null when NeedsCoverPage is true.
        /// </summary>
        public int ProcessPdf(Doc coverPageDoc = null)
        {
            // Any existing file at the destination is deleted before copying.
            if (File.Exists(DestinationFileName))
            {
                File.Delete(DestinationFileName);
            }

            if (NeedsFooter)
            {
                Footer = DefineFooter(TransactionPatient);
            }

            var sourceFileDoc = new Doc();
            var destinationFileDoc = new Doc();
            int pageCount;

            try
            {
                sourceFileDoc.Read(SourceFileBytes);

                // An empty range means all pages; for example, a 5-page source gives "1-5".
                string pageRange = !string.IsNullOrEmpty(PageRange) ? PageRange : string.Format("1-{0}", sourceFileDoc.PageCount);

                PagesToCopy = NumUtil.ParsePageRange(pageRange);

                int newPageNumber = 1;

                // The cover sheet takes destination page 1, so copied pages start at 2.
                if (NeedsCoverPage)
                {
                    CoverSheetPreProcess(destinationFileDoc, coverPageDoc);
                    newPageNumber++;
                }

                foreach (int pageNumber in PagesToCopy)
                {
                    ProcessPage(newPageNumber, pageNumber, sourceFileDoc, destinationFileDoc);
                    newPageNumber++;
                }

                if (NeedsCoverPage)
                {
                    CoverSheetPostProcess(destinationFileDoc);
                }

                SaveFinalToDestination(destinationFileDoc);
                pageCount = destinationFileDoc.PageCount;
            }
            finally
            {
                sourceFileDoc.Dispose();
                destinationFileDoc.Dispose();
            }

            // PageCount is read before Dispose, while the Doc is still open.
            return pageCount;
        }

        /// <summary>
        /// Each source page becomes a new destination page, either as a direct page copy or, when
        /// zoomed, as a rendered bitmap. The text layer and optional footer are added next, and
        /// then the page is flattened.
        /// </summary>
        private void ProcessPage(int newPageNumber, int oldPageNumber, Doc sourceFileDoc, Doc destinationFileDoc)
        {
            sourceFileDoc.PageNumber = oldPageNumber;
            var originalRect = sourceFileDoc.MediaBox.String;
            destinationFileDoc.AddPage();
            destinationFileDoc.PageNumber = newPageNumber;

            if (!NeedsZoom)
            {
                destinationFileDoc.AddImageDoc(sourceFileDoc, oldPageNumber);
            }
            else
            {
                ZoomPageAndAddToDest(originalRect, sourceFileDoc, destinationFileDoc);
            }

            AddTextLayer(destinationFileDoc);

            if (NeedsFooter)
            {
                AddFooter(newPageNumber, destinationFileDoc);
            }

            // Rect is set back to the source page's media box instead of being left at the footer
            // or text rectangle.
            destinationFileDoc.Rect.String = originalRect;

            // Only unzoomed pages copy the source's /Rotate value.
            if (!NeedsZoom)
            {
                destinationFileDoc.SetInfo(destinationFileDoc.Page, "/Rotate:Num", sourceFileDoc.GetInfo(sourceFileDoc.Page, "/Rotate:Num"));
            }

            destinationFileDoc.Flatten();
        }

        /// <summary>
        /// {ADMITDATE} becomes empty when there is no admit date; otherwise it is formatted as
        /// MM/dd/yyyy.
        /// </summary>
        private static string DefineFooter(TransferPatientInfoItem transactionPatient)
        {
            return GlobalVar.Settings.CustomFooterFormat
                                       .Replace("{NAME}", transactionPatient.PatientName)
                                       .Replace("{VISIT}", transactionPatient.PatientAccountNumber)
                                       .Replace("{MRN}", transactionPatient.MedicalRecordNumber)
                                       .Replace("{ADMITDATE}", transactionPatient.AdmitDate == null ? string.Empty : transactionPatient.AdmitDate.Value.ToString("MM/dd/yyyy"));
        }

        /// <summary>
        /// Places the page image top-aligned and horizontally centred. At 80 percent, the margin is
        /// (612 - 489) / 2 = 61, so Left = 62, Right = 551, Bottom = 782 - 625 = 157 and Top = 782.
        /// </summary>
        private void ZoomPageAndAddToDest(string originalRect, Doc sourceFileDoc, Doc destinationFileDoc)
        {
            destinationFileDoc.MediaBox.String = originalRect;
            var marginHeight = (PdfWidth - ZoomedWidth) / 2;
            destinationFileDoc.Rect.Left = PdfWidth - ZoomedWidth - marginHeight;
            destinationFileDoc.Rect.Bottom = PdfHeight - ZoomedHeight;
            destinationFileDoc.Rect.Top = PdfHeight;
            destinationFileDoc.Rect.Right = PdfWidth - marginHeight;

            // The source page is rendered at 100 dpi with anti-aliasing and error-diffusion
            // halftoning, limited to its crop box.
            sourceFileDoc.Rendering.DotsPerInch = 100;
            sourceFileDoc.Rendering.AntiAliasText = true;
            sourceFileDoc.Rendering.AntiAliasImages = true;
            sourceFileDoc.Rendering.DefaultHalftone = "ErrorDiffusion";

            sourceFileDoc.Rect.String = sourceFileDoc.CropBox.String;
            using (var ms = new MemoryStream())
            {
                sourceFileDoc.Rendering.Save("render.png", ms);
                var imageObject = (Bitmap)Image.FromStream(ms);
                destinationFileDoc.AddImageBitmap(imageObject, false);
            }
        }

        /// <summary>
        /// Page 1 of the cover sheet becomes the first destination page.
        /// </summary>
        private void CoverSheetPreProcess(Doc destinationFileDoc, Doc coverPageDoc)
        {
            destinationFileDoc.AddPage();
            destinationFileDoc.PageNumber = 1;
            destinationFileDoc.AddImageDoc(coverPageDoc, 1);
            destinationFileDoc.Rect.String = destinationFileDoc.MediaBox.String;
        }

        /// <summary>
        /// Points the document's /Info at a new, empty dictionary and fills fixed title, author,
        /// subject and creator values plus today's date as D:yyyyMMdd.
        /// </summary>
        private void CoverSheetPostProcess(Doc destinationFileDoc)
        {
            // workaround for bug in ABCpdf12, this is needed to replace the derpy metadata of the cover sheet
            int infoObject = destinationFileDoc.AddObject("<< >>");
            destinationFileDoc.SetInfo(-1, "/Info:Ref", infoObject.ToString());
            destinationFileDoc.SetInfo(infoObject, "/Title:Text", "");
            destinationFileDoc.SetInfo(infoObject, "/Author:Text", "Contoso Health");
            destinationFileDoc.SetInfo(infoObject, "/Subject:Text", "");
            destinationFileDoc.SetInfo(infoObject, "/Creator:Text", "Contoso Health");
            destinationFileDoc.SetInfo(infoObject, "/CreationDate:Text", $"D:{DateTime.Today:yyyyMMdd}");
        }

        private void AddFooter(int pageNumber, Doc destinationFileDoc)
        {   
            // With a cover sheet the destination page number runs one ahead, so it is reduced; for
            // example, destination page 2 becomes "1 of 3" when three pages are copied.
            if (NeedsCoverPage)
            {
                pageNumber--;
            }

            // Page number count starts at 1.
            string footer = Footer.Replace("{PAGE}", pageNumber + " of " + PagesToCopy.Length);

            // A white box along the bottom strip (x 20 to 592, y 20 to 32) hides page content
            // under the centred 10-point black footer text.
            destinationFileDoc.Rect.String = "20 20 592 32";

            destinationFileDoc.TextStyle.HPos = 0.5;
            destinationFileDoc.TextStyle.VPos = 1;
            
            destinationFileDoc.FontSize = 10;
            destinationFileDoc.Color.String = "255 255 255";
            destinationFileDoc.FillRect();

            destinationFileDoc.Color.String = "0 0 0";
            destinationFileDoc.AddHtml(footer);
        }

        private void AddTextLayer(Doc destinationFileDoc)
        {
            // Adds a single 10-point "." right-aligned and vertically centred in the rectangle 100
            // 50 500 150 on every copied page.
            destinationFileDoc.Rect.String = "100 50 500 150";
            destinationFileDoc.TextStyle.HPos = 1;
            destinationFileDoc.TextStyle.VPos = 0.5;
            destinationFileDoc.FontSize = 10;
            destinationFileDoc.AddText(".");
        }

        /// <summary>
        /// ProcessPdf calls this on the built document before it reads the page count.
        /// </summary>
        public void SaveFinalToDestination(Doc destinationFileDoc)
        {
            destinationFileDoc.Save(DestinationFileName);
        }
    }
}
