/*
 * Exports one transfer-queue item's stored document or audio file to disk, optionally with a tag
 * file, then zips and/or sends it by FTP and updates the queue entry. ProcessExport first gathers
 * the patient data, page range, file names, paths and media item into a PreProcessResults object,
 * and stops with false if no media item exists. Export then writes the document through PdfCopier
 * or TiffCopier and writes the tag file using the page count that step returns. It then finalizes
 * the output (zip, temp cleanup, FTP) and sets the final queue status last. Behaviour is driven by
 * the ExportSettings given at construction together with GlobalVar.Settings.
 */
namespace Trace.Integration.Export.ExportTools
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Xsl;

    using Trace.Common.Media;
    using Trace.Common.Transactions;
    using Trace.Integration.Export.Models;
    using Trace.Integration.Export.Transactions;
    using Trace.Integration.Export.Transactions.DataAccess;

    using Change = LandaRen.Core.Utilities.Change;
    using Log = LandaRen.Core.Utilities.Log;

    public class FileExporter
    {
        private ExportSettings BasicSettings { get; }

        private bool ExportIsPdf { get; }

        private bool ExportIsZip { get; }

        // Non-indexed mode loads no patient (see PreProcessAndVerifyExport), so no tag file is written.
        private bool WritesTagFile => BasicSettings.IncludeTagFile && BasicSettings.IsIndexedMode;

        public FileExporter(ExportSettings settings)
        {
            BasicSettings = settings;

            // Pdf and ZipPdf both produce PDF output, and ZipPdf and ZipTiff both go through the
            // temporary folder and a zip. Any other file type leaves both flags false, which
            // selects the TIFF path written straight to the output folder.
            ExportIsPdf = (settings.ExportFileType == Admin.Profiles.ExportFileTypeEnum.Pdf)
                        || (settings.ExportFileType == Admin.Profiles.ExportFileTypeEnum.ZipPdf);

            ExportIsZip = (settings.ExportFileType == Admin.Profiles.ExportFileTypeEnum.ZipPdf)
                          || (settings.ExportFileType == Admin.Profiles.ExportFileTypeEnum.ZipTiff);
        }

        /// <summary>
        /// Returns false only when no media item exists for the tracking number; in that case
        /// nothing is written and the queue entry is not updated. Exceptions from the export steps
        /// are not caught here and reach the caller.
        /// </summary>
        public bool ProcessExport(ExportData data)
        {
            var gathered = PreProcessAndVerifyExport(data);

            if (gathered.Success == false)
            {
                return false;
            }

            Export(data, gathered);

            return true;
        }

        private PreProcessResults PreProcessAndVerifyExport(ExportData data)
        {
            var gathered = new PreProcessResults();

            // Patient data and page range are loaded only in indexed mode. Otherwise
            // TransactionPatient and PageRange stay unset, which turns the PDF footer off and
            // makes PdfCopier copy every page.
            if (BasicSettings.IsIndexedMode)
            {
                var trace = new TraceData(BasicSettings.CurrentServer);

                // Audio exports have no pages, so the page range lookup is skipped. A missing
                // patient number is passed as -1 to this lookup.
                if (!(data.IsAudioExport))
                {
                    gathered.PageRange = trace.GetPatientPages(Change.ToInt(data.TrackingNumber), Change.ToInt(data.PatientNumber, -1));
                    
                    Log.LogDetail(appProduct: LandaRen.Core.ApplicationEnum.XferExport,
                                  location: "FileExporter.PreProcessAndVerifyExport",
                                  text: "Item pageRange set to [" + gathered.PageRange + "]; TrackNo " + data.TrackingNumber,
                                  productTransactionNumber: Change.ToNullableInt(data.TrackingNumber),
                                  eventType: TraceEventType.Information);
                }

                gathered.TransactionPatient = GetPatientData(data);
            }

            // File names use the patient's account number and MRN, so this must run after
            // GetPatientData.
            var fileNames = GetFileNames(data, gathered);

            var exportFileNameRoot = fileNames.Item1;
            var tagFileName = fileNames.Item2;

            Log.LogDetail(appProduct: LandaRen.Core.ApplicationEnum.XferExport,
                location: "FileExporter.PreProcessAndVerifyExport",
                text: "Item TagFileName resolved to '[" +  tagFileName + "]', Item exportFileNameRoot resolved to [" + exportFileNameRoot + "]; TrackNo " + data.TrackingNumber,
                productTransactionNumber: Change.ToNullableInt(data.TrackingNumber),
                eventType: TraceEventType.Information);

            var mediaItem = GetExportMediaItem(data);

            // A missing media item aborts the export, and the partly filled results are replaced
            // by one that carries only Success = false.
            if (mediaItem == null)
            {
                Log.LogDetail(appProduct: LandaRen.Core.ApplicationEnum.XferExport,
                              location: "FileExporter.PreProcessAndVerifyExport",
                              text: $"Could not find file for tracking number {data.TrackingNumber}. Audio File?: [{data.IsAudioExport}]",
                              productTransactionNumber: Change.ToNullableInt(data.TrackingNumber),
                              eventType: TraceEventType.Error);

                return new PreProcessResults() { Success = false };
            }

            // Paths depend on the media item's extension, so they can only be built once the item
            // is known.
            var paths = GetFilePaths(exportFileNameRoot, tagFileName, mediaItem);

            gathered.Paths = paths;
            gathered.Success = true;
            gathered.TransactionMediaItem = mediaItem;

            return gathered;
        }

        private void Export(ExportData data, PreProcessResults gatheredData)
        {
            Log.LogDetail(appProduct: LandaRen.Core.ApplicationEnum.XferExport,
                location: "FileExporter.Export",
                text: "Processing On Created Transaction; TrackNo " + data.TrackingNumber,
                productTransactionNumber: Change.ToNullableInt(data.TrackingNumber),
                eventType: TraceEventType.Information);

            // The path the exporter will save to while doing work
            
            var documentOutputPath = ExportIsZip ? gatheredData.Paths.TemporaryOutputFilePath : gatheredData.Paths.StandardOutputFilePath;
            var tagFileOutputPath = ExportIsZip ? gatheredData.Paths.TemporaryTagFilePath : gatheredData.Paths.StandardTagFilePath;
            

            // The document is written first because its page count goes into the tag file. For zip
            // exports both files land in the temporary folder and are zipped later.
            var pageCount = PrepareDocForExport(documentOutputPath, data.TrackingNumber, gatheredData, data.IsAudioExport);

            if (WritesTagFile)
            {
                CreateTagFile(tagFileOutputPath, documentOutputPath, pageCount, gatheredData);
            }

            // Finalizing runs after the tag file exists, because ZipToDestination is passed
            // WritesTagFile. The queue update runs last so that it follows a finished export.
            FinalizeExport(gatheredData.Paths);

            SetQueueStatusToFinalState(data.TransferQueueId, pageCount);
        }

        /// <summary>
        /// Handles the completion of the export process. 
        /// This involves moving files around or sending things over ftp as configured in the setting.
        /// </summary>
        /// <param name="paths">The paths information object containing all of the applicable outbound file paths</param>
        private void FinalizeExport(ExporterPaths paths)
        {
            // Non-zip exports already sit at the standard output path. Zip exports switch to the
            // zip path, and that is the file FTP sends.
            string finalFilePath = paths.StandardOutputFilePath;

            if (ExportIsZip)
            {
                FileHelper.ZipToDestination(paths, WritesTagFile);
                Log.LogDetail(appProduct: LandaRen.Core.ApplicationEnum.XferExport,
                              location: "FileExporter.FinalizeExport",
                              text: "Item Second step of ZipPdf conversion the PDF zipped to [" + paths.ZipOutputFilePath + "]",
                              productTransactionNumber: null,
                              eventType: TraceEventType.Information);
                finalFilePath = paths.ZipOutputFilePath;
                // Temporary copies are deleted only after the zip has been made from them.
                CleanupTempFiles(paths);
            }

            if (BasicSettings.TransferMethod == Admin.Profiles.TransferMethodEnum.Ftp)
            {
                // Only the single final file is uploaded; in non-zip mode a tag file in the output
                // folder is not part of this upload.
                HandleFtpExport(finalFilePath);
            }
        }

        private TransferPatientInfoItem GetPatientData(ExportData data)
        {
            var patient = new Patient(BasicSettings.CurrentServer);
            return patient.GetData(Change.ToInt(data.TrackingNumber), Change.ToInt(data.PatientNumber), BasicSettings.DocTypeId, BasicSettings.FieldType);
        }

        /// <summary>
        /// Returns the document name root (no extension) and the tag file name. Example in indexed
        /// mode: tag pattern "$ACCT$.xml", image pattern "$TRACKNO$", account 123, tracking 555 and
        /// patient 2 give tag "123.xml" with extension ".xml", root "555_2" and tag name
        /// "123_2.xml".
        /// </summary>
        private (string, string) GetFileNames(ExportData data, PreProcessResults gatheredData)
        {
            if (GlobalVar.Settings.IsOutputXmlFileOnly)
            {
                // XML-only output names both files after one new GUID, so the document and the tag
                // file share a base name.
                var name = Guid.NewGuid().ToString();
                return (name, name + ".xml");
            }

            if (!BasicSettings.IsIndexedMode)
            {
                // Without a patient, the account and MRN tokens resolve to empty text and no tag
                // file name is produced.
                return (ResolvePattern(BasicSettings.ImageNamingPattern, data.TrackingNumber, string.Empty, string.Empty), string.Empty);
            }

            string accountNumber = gatheredData.TransactionPatient.PatientAccountNumber;
            string mrn = gatheredData.TransactionPatient.MedicalRecordNumber;
            string tagFileName = ResolvePattern(BasicSettings.TagFileNamingPattern, data.TrackingNumber, accountNumber, mrn);
            // Appending string.Empty turns a null extension into an empty string, so the Length
            // check below cannot throw.
            string extension = Path.GetExtension(tagFileName) + string.Empty;

            // Each ResolvePattern call reads the clock and makes its own GUID, so $GUID$ or
            // $TICKS$ can differ between the tag name and the document name.
            string photoName = ResolvePattern(BasicSettings.ImageNamingPattern, data.TrackingNumber, accountNumber, mrn);
            string exportFileNameRoot = photoName + "_" + data.PatientNumber;
            string imageTag =
                (extension.Length > 0 ? tagFileName.Replace(extension, string.Empty) : tagFileName)
                    + "_" + data.PatientNumber
                    + extension;

            return (exportFileNameRoot, imageTag);
        }

        private ExporterPaths GetFilePaths(string exportFileNameRoot, string tagFileName, MediaItem mediaItem)
        {
            // The document extension comes from the media item. For example, root 555_2 with
            // extension pdf gives 555_2.pdf in both folders and 555_2.zip in the output folder.
            var extension = "." + mediaItem.Extension;

            return new ExporterPaths()
                    {
                        TemporaryOutputFilePath = Path.Combine(BasicSettings.TemporaryFolder, exportFileNameRoot + extension),
                        StandardOutputFilePath = Path.Combine(BasicSettings.OutputFolder, exportFileNameRoot + extension),
                        TemporaryTagFilePath = Path.Combine(BasicSettings.TemporaryFolder, tagFileName),
                        StandardTagFilePath = Path.Combine(BasicSettings.OutputFolder, tagFileName),
                        ZipOutputFilePath = Path.Combine(BasicSettings.OutputFolder, exportFileNameRoot + ".zip")
                    };
        }

        /// <summary>
        /// Audio exports take the transaction file whatever its extension, and PDF exports need a
        /// stored pdf. TIFF exports prefer a stored tif; failing that, a stored pdf is converted to
        /// faxable TIFF bytes, written as a tif transaction file, and that item is exported. Null
        /// means no usable file was found.
        /// </summary>
        private MediaItem GetExportMediaItem(ExportData data)
        {
            Log.LogDetail(appProduct: LandaRen.Core.ApplicationEnum.XferExport,
                location: "FileExporter.GetExportMediaItem",
                text: $"Getting media item for  tracking number {data.TrackingNumber}. Audio File?: [{data.IsAudioExport}]",
                productTransactionNumber: Change.ToNullableInt(data.TrackingNumber),
                eventType: TraceEventType.Information);

            var mediaManager = new MediaManager(BasicSettings.CurrentServer);
            int trackingNumber = Change.ToInt(data.TrackingNumber);

            if (data.IsAudioExport)
            {
                Log.LogDetail(appProduct: LandaRen.Core.ApplicationEnum.XferExport,
                    location: "FileExporter.GetExportMediaItem",
                    text: "Getting media item without extension.",
                    productTransactionNumber: Change.ToNullableInt(data.TrackingNumber),
                    eventType: TraceEventType.Information);

                return mediaManager.GetTransactionFile(trackingNumber, null);
            }

            if (ExportIsPdf)
            {
                Log.LogDetail(appProduct: LandaRen.Core.ApplicationEnum.XferExport,
                    location: "FileExporter.GetExportMediaItem",
                    text: "Getting media item with extension 'pdf'.",
                    productTransactionNumber: Change.ToNullableInt(data.TrackingNumber),
                    eventType: TraceEventType.Information);

                return mediaManager.GetTransactionFileWithExtension(trackingNumber, "pdf", null);
            }

            Log.LogDetail(appProduct: LandaRen.Core.ApplicationEnum.XferExport,
                location: "FileExporter.GetExportMediaItem",
                text: "Getting media item with extension 'tif'.",
                productTransactionNumber: Change.ToNullableInt(data.TrackingNumber),
                eventType: TraceEventType.Information);

            var tifDocument = mediaManager.GetTransactionFileWithExtension(trackingNumber, "tif", null);

            if (tifDocument != null)
            {
                return tifDocument;
            }

            Log.LogDetail(appProduct: LandaRen.Core.ApplicationEnum.XferExport,
                location: "FileExporter.GetExportMediaItem",
                text: "No tif was found; retrieving pdf for conversion.",
                productTransactionNumber: Change.ToNullableInt(data.TrackingNumber),
                eventType: TraceEventType.Information);

            var pdfDocument = mediaManager.GetTransactionFileWithExtension(trackingNumber, "pdf", null);

            if (pdfDocument == null)
            {
                return null;
            }

            byte[] pdfTiffBytes = LandaRen.Core.Imaging.PdfDocument.ToFaxableTIFFBytes(pdfDocument.Data, "ErrorDiffusion");

            return mediaManager.WriteTransactionFile(pdfTiffBytes, trackingNumber, "tif");
        }

        private void CreateTagFile(string tagFileOutputPath, string documentOutputPath, int? pageCount, PreProcessResults gatheredData)
        {
            var outputDocName = Path.GetFileName(documentOutputPath);
            // pageCount is null for audio exports and is written as "0".
            var outputPageCount = !pageCount.HasValue ? "0" : pageCount.ToString();

            XmlDocument patientXml = CreatePatientXml(gatheredData.TransactionPatient, outputDocName, documentOutputPath, outputPageCount);

            // XML-only mode saves the patient XML as is; otherwise it is run through the
            // configured XSLT stylesheet.
            if (GlobalVar.Settings.IsOutputXmlFileOnly)
            {
                patientXml.Save(tagFileOutputPath);
                return;
            }

            // Convert the XML to XML (Transform) ... with this we can easily change the output format
            StringBuilder tagFileContents = new StringBuilder();
            using (StringWriter writer = new StringWriter(tagFileContents))
            {
                var xslt = new XslCompiledTransform();
                // The stylesheet is loaded from disk for every tag file written.
                xslt.Load(BasicSettings.StyleSheetFullPath);
                xslt.Transform(patientXml, null, writer);
            }
            
            // Get the string.  Run it through a find replace to deal with the xml declaration
            var xmlString = tagFileContents.ToString();
            // StringWriter makes the XSLT declare utf-16. This relabels the declaration, and the
            // file is written in the declared encoding.
            xmlString = xmlString.Replace("encoding=\"utf-16\"", "encoding=\"Windows-1252\"");

            Log.LogDetail(appProduct: LandaRen.Core.ApplicationEnum.XferExport,
                location: "FileExporter.CreateTagFile",
                text: "File: Attempting to create tag index file created at [" + tagFileOutputPath + "]");
            // The text is encoded as Windows-1252 to match the declaration rewritten above.
            File.WriteAllText(tagFileOutputPath, xmlString, Encoding.GetEncoding("Windows-1252"));
            Log.LogDetail(appProduct: LandaRen.Core.ApplicationEnum.XferExport,
                location: "FileExporter.CreateTagFile",
                text: "File: Tag index file created at [" + tagFileOutputPath + "]");
        }

        /// <summary>
        /// Writes the document to documentOutputPath and returns its page count, or null for audio.
        /// A confirmation sheet is added only for non-audio exports when either fax setting is on
        /// and the transaction is an outbound fax. Because of &amp;&amp;, the transaction type
        /// lookup runs only when one of those settings is on.
        /// </summary>
        private int? PrepareDocForExport(string documentOutputPath, string trackingNumber, PreProcessResults gatheredData, bool isAudioExport)
        {
            bool isOutboundFaxAddConfirmationSheet = (!isAudioExport) && ((BasicSettings.IsFaxConfirmationSheetRequired
                 || BasicSettings.IsIncludeOutboundFaxConfirmationAndFirstPageOnly) && IsOutboundFaxTransactionType(trackingNumber));
            
            if (isAudioExport)
            {
                // With audio export turned off, no file is written here.
                if (!(GlobalVar.Settings.ExportAudioFile))
                {
                    return null;
                }

                // Audio bytes are written unchanged.
                File.WriteAllBytes(documentOutputPath, gatheredData.TransactionMediaItem.Data);
                return null;
            }

            if (ExportIsPdf)
            {
                var pdfCopier = new PdfCopier(gatheredData.TransactionMediaItem.Data, documentOutputPath, gatheredData.PageRange, gatheredData.TransactionPatient);
                return isOutboundFaxAddConfirmationSheet
                            ? pdfCopier.CopyPdfAddFaxConfirmation(trackingNumber, BasicSettings.CurrentServer, BasicSettings.IsIncludeOutboundFaxConfirmationAndFirstPageOnly)
                            : pdfCopier.ProcessPdf();
            }

            var tiffCopier = new TiffCopier(gatheredData.TransactionMediaItem.Data, documentOutputPath, gatheredData.PageRange, gatheredData.TransactionPatient);
            return isOutboundFaxAddConfirmationSheet
                        ? tiffCopier.CopyTiffAddFaxConfirmation(trackingNumber, BasicSettings.CurrentServer, BasicSettings.IsIncludeOutboundFaxConfirmationAndFirstPageOnly)
                        : tiffCopier.ProcessTiff();
        }

        /// <summary>
        /// The document from ConvertToXml must have a PatientData root, or this throws. That
        /// element's inner XML becomes a new document, so it must hold exactly one root element or
        /// LoadXml throws.
        /// </summary>
        private XmlDocument CreatePatientXml(TransferPatientInfoItem transactionPatient, string outputDocName, string outputDocumentPath, string outputDocumentPageCount)
        {
            var patient = new Patient(BasicSettings.CurrentServer);
            var xmlNames = patient.ConvertToXml(transactionPatient, outputDocName, outputDocumentPath, outputDocumentPageCount);

            var patEl = xmlNames.SelectSingleNode("PatientData");

            if (patEl == null)
            {
                throw new InvalidOperationException("PatientData node missing from the xml content of the export");
            }

            Log.LogDetail(appProduct: LandaRen.Core.ApplicationEnum.XferExport,
                location: "FileExporter.GetPatientData",
                text: "Item PatientData Xml returned [" + patEl.InnerXml + "]",
                productTransactionNumber: null,
                eventType: TraceEventType.Information);

            var doc = new XmlDocument();
            doc.LoadXml(patEl.InnerXml);
            return doc;
        }

        private void HandleFtpExport(string finalFilePath)
        {
            FtpHelper.SendFilesToServer(new[] { finalFilePath }, true, BasicSettings.FtpParams.FtpAddress, BasicSettings.FtpParams.FtpDirectory, BasicSettings.FtpParams.FtpUserId, BasicSettings.FtpParams.FtpPassword);
        }

        private void CleanupTempFiles(ExporterPaths paths)
        {
            if (File.Exists(paths.TemporaryOutputFilePath))
            {
                File.Delete(paths.TemporaryOutputFilePath);
            }
            
            if (File.Exists(paths.TemporaryTagFilePath))
            {
                File.Delete(paths.TemporaryTagFilePath);
            }
        }

        /// <summary>
        /// int.Parse throws if the tracking number is not numeric. Only the FaxCert transaction
        /// type counts as an outbound fax.
        /// </summary>
        private bool IsOutboundFaxTransactionType(string trackingNumber)
        {
            bool isOutboundFax = false;
            var objTransaction = new Transaction(BasicSettings.CurrentServer);
            const LandaRen.Core.ApplicationEnum OUTBOUND_FAX = LandaRen.Core.ApplicationEnum.FaxCert;

            if (objTransaction.GetTransactionType(int.Parse(trackingNumber)) == OUTBOUND_FAX)
            {
                isOutboundFax = true;
            }

            return isOutboundFax;
        }

        /// <summary>
        /// Enum.Parse throws on a null, empty or unknown status name, and any such failure falls
        /// back to PendingIguana. The update records the current local time and the page count,
        /// which is null for audio.
        /// </summary>
        private void SetQueueStatusToFinalState(int transferQueueId, int? pageCount)
        {
            Admin.Profiles.TransferQueueStatus afterExportStatus;
            
            try
            {
                afterExportStatus = (Admin.Profiles.TransferQueueStatus)Enum.Parse(typeof(Admin.Profiles.TransferQueueStatus), GlobalVar.Settings.StatusAfterExport);
            }
            catch (Exception)
            {
                afterExportStatus = Admin.Profiles.TransferQueueStatus.PendingIguana;
            }

            BasicSettings.TransferQueue.UpdateTransferQueueEntry(afterExportStatus, transferQueueId, null, DateTime.Now, pageCount);
        }

        /// <summary>
        /// Replaces each $TOKEN$ with its value, and every occurrence of a token gets the same
        /// value. For example, "$MRN$_$TRACKNO$" with MRN "A1" and tracking "555" gives "A1_555".
        /// $MMDDYY$ and $MMDDYYYY$ use the current local date.
        /// </summary>
        private static string ResolvePattern(string pattern, string trackingNumber, string accountNumber, string mrn)
        {
            DateTime dt = DateTime.Now;

            string changedPattern = pattern;
            changedPattern = changedPattern.Replace("$MRN$", mrn);                      //MRN
            changedPattern = changedPattern.Replace("$TRACKNO$", trackingNumber);       //TRACKNO
            changedPattern = changedPattern.Replace("$ACCT$", accountNumber);           //ACCT
            changedPattern = changedPattern.Replace("$GUID$", Guid.NewGuid().ToString());//GUID
            changedPattern = changedPattern.Replace("$TICKS$", dt.Ticks.ToString());    //TICKS
            changedPattern = changedPattern.Replace("$MMDDYY$", dt.ToString("MMddyy")); //MMDDYY
            changedPattern = changedPattern.Replace("$MMDDYYYY$", dt.ToString("MMddyyyy")); //MMDDYYYY

            Log.LogDetail(appProduct: LandaRen.Core.ApplicationEnum.XferExport,
                location: "FileExporter.ResolvePattern",
                text: $"ResolvePattern Called [{pattern}] resolved to [{changedPattern}]; TrackNo {Change.ToNullableInt(trackingNumber)}");

            return changedPattern;
        }
    }
}
