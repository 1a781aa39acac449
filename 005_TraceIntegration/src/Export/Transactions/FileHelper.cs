/*
 * Provides static helpers for the export step: counting pages in TIFF and PDF files, packing a
 * temporary output file and an optional tag file into a zip, and drawing a one-page fax
 * confirmation PDF. The zip is built entirely in a MemoryStream and is written to the zip path
 * only after the archive has been closed. CreateConfirmationPage fetches fax certification details
 * for a tracking number and passes them to BuildFaxConfirmationPage, which lays out label and
 * value rows with ABCpdf. The methods share no state, and any PDF Doc they return belongs to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using Trace.Common.Transactions;
using Trace.Common.Transactions.Models;
using Trace.Integration.Export.Transactions.DataAccess;
using Trace.Integration.Export.Models;
using WebSupergoo.ABCpdf12;
using LandaRen.Core.Servers;

namespace Trace.Integration.Export.Transactions
{
    public static class FileHelper
    {
        /// <summary>
        /// Opens the image with System.Drawing and counts its page frames, so a single-page image
        /// gives 1. The using block releases the file handle before the method returns.
        /// </summary>
        public static int GetTiffPageCount(string fileName)
        {
            using (Image tiffFile = Image.FromFile(fileName))
            {
                return tiffFile.GetFrameCount(System.Drawing.Imaging.FrameDimension.Page);
            }
        }

        /// <summary>
        /// Loads the PDF into an ABCpdf Doc only to read PageCount. Disposing the Doc releases the
        /// file.
        /// </summary>
        public static int GetPdfPageCount(string fileName)
        {
            using (Doc doc = new Doc())
            {
                doc.Read(fileName);
                return doc.PageCount;
            }
        }

        /// <summary>
        /// Writes paths.ZipOutputFilePath with the temporary output file and, when includeTagFile
        /// is true, the temporary tag file, each stored under its bare file name with no folder.
        /// The temporary files are read but not deleted, and an existing zip at the target path is
        /// overwritten.
        /// </summary>
        public static void ZipToDestination(ExporterPaths paths, bool includeTagFile)
        {
            var outputFileName = Path.GetFileName(paths.TemporaryOutputFilePath);
            var tagFileName = Path.GetFileName(paths.TemporaryTagFilePath);

            using (var memoryStream = new MemoryStream())
            {
                // zip everything in memory before saving it to a file
                using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true, null))
                {
                    // add the output file
                    var entry = archive.CreateEntry(outputFileName);
                    // The whole source file is read into memory before it is copied into the
                    // entry, so memory use grows with the file size, on top of the compressed copy
                    // held in memoryStream.
                    using (var originalFileStream = new MemoryStream(File.ReadAllBytes(paths.TemporaryOutputFilePath)))
                    using (var zipEntryStream = entry.Open())
                    {
                        originalFileStream.CopyTo(zipEntryStream);
                    }

                    // add the tag file
                    if (includeTagFile) // tiffs don't have tags so no need for an empty file
                    {
                        // Same copy as above for the tag file. When includeTagFile is false the
                        // tag path is never read, so that file need not exist.
                        var entry2 = archive.CreateEntry(tagFileName);
                        using (var originalFileStream = new MemoryStream(File.ReadAllBytes(paths.TemporaryTagFilePath)))
                        using (var zipEntryStream = entry2.Open())
                        {
                            originalFileStream.CopyTo(zipEntryStream);
                        }
                    }
                }

                // save the archive 
                memoryStream.Seek(0, SeekOrigin.Begin);
                // The archive is already disposed here, which writes its central directory.
                // Passing leaveOpen true to the ZipArchive constructor keeps memoryStream usable
                // after that.
                if (memoryStream.Length > 0)
                {
                    using (var file = new FileStream(paths.ZipOutputFilePath, FileMode.Create, FileAccess.Write))
                    {
                        // WriteTo copies the stream's entire buffer regardless of its current
                        // position.
                        memoryStream.WriteTo(file);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up fax certification details for the tracking number and renders them with
        /// BuildFaxConfirmationPage. int.Parse throws a FormatException before any lookup when
        /// trackingNumber is not a whole number, for example "A12".
        /// </summary>
        public static Doc CreateConfirmationPage(Server currentServer, string trackingNumber,
            TransferPatientInfoItem transactionPatient)
        {
            var faxCertDetails = new Transaction(currentServer).GetFaxCertDetails(int.Parse(trackingNumber));
            return BuildFaxConfirmationPage(trackingNumber, faxCertDetails, transactionPatient);
        }

        /// <summary>
        /// Draws one page of label and value rows and returns the Doc undisposed. Labels are
        /// right-aligned (HPos 1) in a column from x 50 to 260, and values are left-aligned (HPos
        /// 0) from x 280 to 500, leaving a 20-point gap. Each row rectangle runs from y 50 up to a
        /// top edge that drops by 50 per row. VPos 0.5 centres the text vertically, so the text
        /// moves down 25 points per row: a top of 1150 centres at 600, and a top of 1100 centres at
        /// 575.
        /// </summary>
        public static Doc BuildFaxConfirmationPage(string trackingNumber, FaxCertDetails faxCertDetails, TransferPatientInfoItem transactionPatient)
        {
            Doc doc = new Doc();
            doc.AddPage();
            // The title box spans x 50 to 370 and is the only underlined text. Doc keeps
            // rectangle, font and text style between AddText calls, so the next row must turn
            // Underline off again.
            doc.Rect.String = "50 50 370 1200";
            doc.TextStyle.HPos = 1;
            doc.TextStyle.VPos = 0.5;
            doc.FontSize = 14;
            doc.TextStyle.Underline = true;
            doc.AddText("TRACE Fax Confirmation Sheet");

            doc.Rect.String = "50 50 260 1150";
            doc.TextStyle.HPos = 1;
            doc.TextStyle.VPos = 0.5;
            doc.FontSize = 14;
            doc.TextStyle.Underline = false;
            doc.AddText("Tracking Number: ");

            doc.Rect.String = "280 50 500 1150";
            doc.TextStyle.HPos = 0;
            doc.TextStyle.VPos = 0.5;
            doc.FontSize = 14;
            doc.TextStyle.Underline = false;
            doc.AddText(trackingNumber);

            doc.Rect.String = "50 50 260 1100";
            doc.TextStyle.HPos = 1;
            doc.TextStyle.VPos = 0.5;
            doc.FontSize = 14;
            doc.TextStyle.Underline = false;
            doc.AddText("Date/Time Sent: ");

            doc.Rect.String = "280 50 500 1100";
            doc.TextStyle.HPos = 0;
            doc.TextStyle.VPos = 0.5;
            doc.FontSize = 14;
            doc.TextStyle.Underline = false;
            // DateSent is formatted with the current culture's default date and time pattern.
            doc.AddText(faxCertDetails.DateSent.ToString());

            doc.Rect.String = "50 50 260 1050";
            doc.TextStyle.HPos = 1;
            doc.TextStyle.VPos = 0.5;
            doc.FontSize = 14;
            doc.TextStyle.Underline = false;
            doc.AddText("Faxed To: ");

            doc.Rect.String = "280 50 500 1050";
            doc.TextStyle.HPos = 0;
            doc.TextStyle.VPos = 0.5;
            doc.FontSize = 14;
            doc.TextStyle.Underline = false;
            doc.AddText(faxCertDetails.DestinationFaxNumber);

            doc.Rect.String = "50 50 260 1000";
            doc.TextStyle.HPos = 1;
            doc.TextStyle.VPos = 0.5;
            doc.FontSize = 14;
            doc.TextStyle.Underline = false;
            doc.AddText("Status: ");

            doc.Rect.String = "280 50 500 1000";
            doc.TextStyle.HPos = 0;
            doc.TextStyle.VPos = 0.5;
            doc.FontSize = 14;
            doc.TextStyle.Underline = false;
            doc.AddText(faxCertDetails.TranslatedStatus);

            // Without a patient the page ends after the Status row. With one, five more rows
            // follow: medical record number, account, name, admit date and payer.
            if (transactionPatient != null)
            {
                doc.Rect.String = "50 50 260 950";
                doc.TextStyle.HPos = 1;
                doc.TextStyle.VPos = 0.5;
                doc.FontSize = 14;
                doc.TextStyle.Underline = false;
                doc.AddText("Medical Record Number: ");

                doc.Rect.String = "280 50 500 950";
                doc.TextStyle.HPos = 0;
                doc.TextStyle.VPos = 0.5;
                doc.FontSize = 14;
                doc.TextStyle.Underline = false;
                doc.AddText(transactionPatient.MedicalRecordNumber);

                doc.Rect.String = "50 50 260 900";
                doc.TextStyle.HPos = 1;
                doc.TextStyle.VPos = 0.5;
                doc.FontSize = 14;
                doc.TextStyle.Underline = false;
                doc.AddText("Account #: ");

                doc.Rect.String = "280 50 500 900";
                doc.TextStyle.HPos = 0;
                doc.TextStyle.VPos = 0.5;
                doc.FontSize = 14;
                doc.TextStyle.Underline = false;
                doc.AddText(transactionPatient.PatientAccountNumber);

                doc.Rect.Pin = XRect.Corner.TopLeft;
                doc.Rect.String = "50 50 260 850";
                doc.TextStyle.HPos = 1;
                doc.TextStyle.VPos = 0.5;
                doc.FontSize = 14;
                doc.TextStyle.Underline = false;
                doc.AddText("Patient Name: ");

                doc.Rect.String = "280 50 500 850";
                doc.TextStyle.HPos = 0;
                doc.TextStyle.VPos = 0.5;
                doc.FontSize = 14;
                doc.TextStyle.Underline = false;
                doc.AddText(transactionPatient.PatientName);

                doc.Rect.String = "50 50 260 800";
                doc.TextStyle.HPos = 1;
                doc.TextStyle.VPos = 0.5;
                doc.FontSize = 14;
                doc.TextStyle.Underline = false;
                doc.AddText("Admitted: ");

                // A missing admit date prints an empty value beside its label. Otherwise the date
                // uses the current culture's short date pattern with no time.
                var admitDateText = string.Empty;
                if (transactionPatient.AdmitDate != null)
                {
                    admitDateText = transactionPatient.AdmitDate.Value.ToShortDateString();
                }

                doc.Rect.String = "280 50 500 800";
                doc.TextStyle.HPos = 0;
                doc.TextStyle.VPos = 0.5;
                doc.FontSize = 14;
                doc.TextStyle.Underline = false;
                doc.AddText(admitDateText);

                doc.Rect.String = "50 50 260 750";
                doc.TextStyle.HPos = 1;
                doc.TextStyle.VPos = 0.5;
                doc.FontSize = 14;
                doc.TextStyle.Underline = false;
                doc.AddText("Payer: ");

                doc.Rect.String = "280 50 500 750";
                doc.TextStyle.HPos = 0;
                doc.TextStyle.VPos = 0.5;
                doc.FontSize = 14;
                doc.TextStyle.Underline = false;
                doc.AddText(transactionPatient.InsuranceCompanyName);
            }

            return doc;
        }
    }
}
