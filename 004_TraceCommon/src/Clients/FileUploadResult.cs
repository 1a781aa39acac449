/*
 * Reports one file upload: its file name, document id and any exception raised.
 */
using System;

namespace Trace.Common.Clients
{
    public class FileUploadResult
    {
        public Exception UploadException { get; set; }
        public string FileName { get; set; }
        public Guid DocumentId { get; set; }
    }
}
