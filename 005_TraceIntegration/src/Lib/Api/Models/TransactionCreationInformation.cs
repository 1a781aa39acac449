using System;

namespace Trace.Integration.Lib.Api.Models
{
    public class TransactionCreationInformation
    {
        /// <summary>
        /// Primary key of the user assigned to the transaction. Can be 7 character code (e.g. AAA-001 aka RHA_ID) or 999-XXXXX
        /// </summary>
        public string AssignedUserId { get; set; }
        /// <summary>
        /// Primary key of the team assigned to the transaction. Can be 3 character code (e.g. AAA aka Location_ID)
        /// </summary>
        public string AssignedTeamId { get; set; }
        /// <summary>
        /// Date the transaction was dictated
        /// </summary>
        public DateTime TransactionDate { get; set; }
        /// <summary>
        /// Tracking number associated with a desciptated file that is related to the current transaction
        /// </summary>
        public int RelatedTrackingNumber { get; set; }
        /// <summary>
        /// E.g. If the transaction is an image, DVC, Email, or some other type of file
        /// </summary>
        public string TransactionType { get; set; }
        /// <summary>
        /// Sub type of the transaction. E.g., image, pdf, zip, csv, email, etc...(lowercase extension w/o the .)
        /// </summary>
        public string TransactionSubType { get; set; }
        /// <summary>
        /// Way in which a transaction was delivered to Trace. e.g. DVC Mobile/Web App, SIP, EMAIL, Mobile Mobile, API, Unknown(DM, FTP, WCF), FAX
        /// </summary>
        public string TraceApplicationCode { get; set; }
        /// <summary>
        /// The way in which the transaction was created. e.g. Complete, Rejected, Error, Pending, Indexed(this is used for an email to let us know to attempt to index the email on our side, enabling when configured.)
        /// </summary>
        public string TransactionStatus { get; set; }
        /// <summary>
        /// Status of the file. Defaults to 'Complete'
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// Length of the voice file if applicable
        /// </summary>
        public int RecordingDuration { get; set; }
        /// <summary>
        /// Document extension. e.g. pdf, tiff, doc, txt, html, note, email, txm, dcf, wma, or flac
        /// </summary>
        public string FileExtension { get; set; }
        /// <summary>
        /// Bytes of file
        /// </summary>
        public byte[] FileData { get; set; }

        /// <summary>
        /// New instances default to a status and transaction status of "Complete" and a transaction
        /// type of "Doc".
        /// </summary>
        public TransactionCreationInformation() 
        {
            Status = "Complete";
            TransactionStatus = "Complete";
            TransactionType = "Doc";
        }
    }
}
