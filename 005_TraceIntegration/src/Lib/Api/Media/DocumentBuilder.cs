/*
 * Collects attachments in memory and merges them into one PDF in a working directory. AddItem
 * queues each file under its upper-cased extension. Build writes each queued file to disk and
 * converts it with the imaging converter chosen by that extension, adding a summary page for types
 * it cannot convert. It then merges all the PDFs into one file named after the build id and
 * deletes the intermediate files. Names of the files that could not be converted stay in
 * UnconvertableAttachments for the caller to read after Build.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using LandaRen.Core.Imaging;

namespace Trace.Integration.Lib.Api.Media
{
    public class DocumentBuilder
    {
        private readonly List<DocumentBuilderItem> _itemsToCombine;
        private readonly string _temporaryWorkingDirectory;

        /// <summary>
        /// Refilled by each Build call: cleared at its start, then given one entry per queued file
        /// whose type is not handled.
        /// </summary>
        public List<string> UnconvertableAttachments { get; set; }

        public DocumentBuilder(string temporaryWorkingDirectory)
        {
            _itemsToCombine = new List<DocumentBuilderItem>();
            _temporaryWorkingDirectory = temporaryWorkingDirectory;
            UnconvertableAttachments = new List<string>();
        }

        /// <summary>
        /// A file name without an extension is dropped silently and never appears in
        /// UnconvertableAttachments. The type is the extension minus its dot, upper-cased, so
        /// "scan.Jpg" becomes "JPG" while "photo.jpeg" becomes "JPEG", which Build treats as
        /// unconvertable.
        /// </summary>
        public void AddItem(string fileName, byte[] fileData)
        {
            string fileExtension = Path.GetExtension(fileName);

            if (!string.IsNullOrEmpty(fileExtension))
            {
                _itemsToCombine.Add(new DocumentBuilderItem
                {
                    FileName = fileName,
                    MemoryStream = new MemoryStream(fileData),
                    FileType = fileExtension.Remove(0, 1).ToUpper()
                });
            }
        }

        /// <summary>
        /// Queued items are not removed, so calling Build again processes all of them once more.
        /// Returns the working directory joined with buildGuid plus ".pdf".
        /// </summary>
        public string Build(string buildGuid)
        {
            UnconvertableAttachments.Clear();
            EnsurePathExists(_temporaryWorkingDirectory);

            var unconvertableItems = new List<DocumentBuilderItem>();
            var convertedFiles = new List<string>();
            int itemCount = 0;
            string tempPdfFilePath = string.Empty;
            string fileToConvertPath = string.Empty;

            foreach (DocumentBuilderItem currentItem in _itemsToCombine)
            {
                // Item n gets a source path ending "-n.TYPE" and an output path ending "-n.PDF".
                // For build id "b1" and a PNG at index 0 these are "b1-0.PNG" and "b1-0.PDF", so
                // items in one build never overwrite each other.
                tempPdfFilePath = Path.Combine(_temporaryWorkingDirectory, string.Format("{0}-{1}.{2}", buildGuid, itemCount, currentItem.FileType));
                fileToConvertPath = Path.Combine(_temporaryWorkingDirectory, string.Format("{0}-{1}.PDF", buildGuid, itemCount));

                var fileBytes = currentItem.MemoryStream.ToArray();

                switch (currentItem.FileType)
                {
                    case "PDF":
                        File.WriteAllBytes(fileToConvertPath, fileBytes);
                        convertedFiles.Add(fileToConvertPath);
                        break;

                    case "PNG":
                    case "JPG":
                    case "BMP":
                        File.WriteAllBytes(tempPdfFilePath, fileBytes);
                        BitmapDocument.ToPDF(tempPdfFilePath, fileToConvertPath, true);
                        convertedFiles.Add(fileToConvertPath);
                        File.Delete(tempPdfFilePath);
                        break;

                    case "TIF":
                        File.WriteAllBytes(tempPdfFilePath, fileBytes);
                        TiffDocument.ToPDF(tempPdfFilePath, fileToConvertPath, true);
                        convertedFiles.Add(fileToConvertPath);
                        File.Delete(tempPdfFilePath);
                        break;

                    case "HTML":
                    case "HTM":
                        File.WriteAllBytes(tempPdfFilePath, fileBytes);
                        HtmlDocument.ToPDF(tempPdfFilePath, fileToConvertPath, true, true, true);
                        convertedFiles.Add(fileToConvertPath);
                        File.Delete(tempPdfFilePath);
                        break;

                    case "TXT":
                        File.WriteAllBytes(tempPdfFilePath, fileBytes);
                        TextDocument.ToPDF(tempPdfFilePath, fileToConvertPath, true, true, true);
                        convertedFiles.Add(fileToConvertPath);
                        File.Delete(tempPdfFilePath);
                        break;

                    //Send them a note informing them of attachments that failed
                    default:
                        // The counter still advances for skipped items, so output indexes can have
                        // gaps.
                        UnconvertableAttachments.Add(currentItem.FileName);
                        unconvertableItems.Add(currentItem);
                        break;
                }

                itemCount++;
            }

            // The summary page uses index itemCount, one past the last item index, so it cannot
            // collide with an item file and is merged last.
            if (unconvertableItems.Count > 0)
            {
                string unconvertableHtml = BuildUnconvertableHTML(unconvertableItems);
                tempPdfFilePath = Path.Combine(_temporaryWorkingDirectory, string.Format("{0}-{1}.HTML", buildGuid, itemCount));
                fileToConvertPath = Path.Combine(_temporaryWorkingDirectory, string.Format("{0}-{1}.PDF", buildGuid, itemCount));

                File.WriteAllText(tempPdfFilePath, unconvertableHtml);
                HtmlDocument.ToPDF(tempPdfFilePath, fileToConvertPath, true, true, true);
                convertedFiles.Add(fileToConvertPath);
                File.Delete(tempPdfFilePath);
            }

            string outFileName = Path.Combine(_temporaryWorkingDirectory, buildGuid + ".pdf");
            // Merge order follows the order items were added, with the summary page at the end.
            // Afterwards every intermediate PDF is deleted and only the merged file remains.
            PdfDocument.Append(convertedFiles.ToArray(), outFileName, true);

            foreach (var file in convertedFiles)
            {
                File.Delete(file);
            }

            return outFileName;
        }

        private void EnsurePathExists(string path)
        {
            Directory.CreateDirectory(path);
        }

        private string BuildUnconvertableHTML(List<DocumentBuilderItem> unconvertableItems)
        {
            StringBuilder items = new StringBuilder();

            items.Append("<html><head></head><body><h3>Unconvertable Attachment(s)</h3><p>The following attachments were included in this email, but these files could not be converted to a Trace compatible format.</p><ul>");

            foreach (var currentItem in unconvertableItems)
            {
                // File names are HTML-encoded so characters such as < or & show as text instead of
                // breaking the page.
                items.Append("<li>" + WebUtility.HtmlEncode(currentItem.FileName) + "</li>");
            }

            items.Append("</ul></body></html>");

            return items.ToString();
        }

        /// <summary>
        /// Lists the lower-case, dotted forms of the extensions Build converts. ".tiff" and ".jpeg"
        /// are absent because Build only matches "TIF" and "JPG".
        /// </summary>
        public static string[] GetSupportedFileExtentions()
        {
            return new string[] { ".pdf", ".png", ".jpg", ".bmp", ".tif", ".html", ".htm", ".txt" };
        }
    }

    class DocumentBuilderItem
    {
        public string FileName { get; set; }
        public string FileType { get; set; }
        public MemoryStream MemoryStream { get; set; }
    }
}
