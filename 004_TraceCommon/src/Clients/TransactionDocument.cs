using System.IO;

namespace Trace.Common.Clients
{
    public class TransactionDocument
    {
        public System.Guid DocumentID { get; set; }
        public CaptureTypes CaptureType { get; set; }
        
        public string FileName { get; set; }
        public string MimeType { get; set; }
        public string DocumentSource { get; set; }

        public int DocumentOrdinalPosition { get; set; }

        // Prev renamed from "size" - with new Int64 support, the file size is no longer being stored
        // on the file.  For CS, this value can be a counter for the number of characters in the Note.
        public int Length { get; set; }

        public int AltLength { get; set; }

        public string DocumentLabel { get; set; }

        /// <summary>
        /// The stored name is the id plus the original extension, so "scan.PDF" gives
        /// "&lt;id&gt;.PDF". A FileName with no extension gives the bare id.
        /// </summary>
        public string GetFileNameByID()
        {
            return string.Format("{0}{1}", DocumentID, Path.GetExtension(FileName));
        }
    }
}
