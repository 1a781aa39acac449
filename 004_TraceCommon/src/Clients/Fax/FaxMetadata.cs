/*
 * Data holder for one fax: sender and recipient text, the coversheet choice and comments, page
 * count and range, a list of fax numbers, and an attachment placed before or after the document.
 */
using System;
using System.Collections.Generic;

namespace Trace.Common.Clients.Fax
{
    public class FaxMetadata
    {
        public string UserID { get; set; }
        public string Subject { get; set; }
        public string To { get; set; }
        public string ToLocation { get; set; }
        public string From { get; set; }
        public string Company { get; set; }
        public DateTime DateCreated { get; set; }
        public string Comments { get; set; }
        public bool IncludeCoversheet { get; set; }
        public int NumberOfPages { get; set; }
        public string PageRange { get; set; }
        public List<string> FaxNumbers { get; set; }
        public FaxAttachment FaxAttachment { get; set; }
    }
}
