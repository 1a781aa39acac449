using System;

namespace Trace.Common.Transactions.Models {

    /// <summary>
    /// Not marked Serializable, unlike most of the detail models beside it.
    /// </summary>
    public class CoreTransactionInfo {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is archived.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is archived; otherwise, <c>false</c>.
        /// </value>
        public bool IsArchived { get; set; }
        /// <summary>
        /// Gets or sets the type of the tran.
        /// </summary>
        /// <value>
        /// The type of the tran.
        /// </value>
        public string TranType { get; set; }
        /// <summary>
        /// Gets or sets the type of the sub tran.
        /// </summary>
        /// <value>
        /// The type of the sub tran.
        /// </value>
        public string SubTranType { get; set; }
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public string Status { get; set; }
        /// <summary>
        /// Gets or sets the bundled with.
        /// </summary>
        /// <value>
        /// The bundled with.
        /// </value>
        public int BundledWith { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is archive held.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is archive held; otherwise, <c>false</c>.
        /// </value>
        public bool IsArchiveHeld { get; set; }
        /// <summary>
        /// Gets or sets the pixcert page count.
        /// </summary>
        /// <value>
        /// The pixcert page count.
        /// </value>
        public int? PixcertPageCount { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is snoozed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is snoozed; otherwise, <c>false</c>.
        /// </value>
        public bool IsSnoozed { get; set; }
        /// <summary>
        /// Gets or sets the date snooze
        /// </summary>
        public DateTime? DateSnooze { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is a transcription request
        /// </summary>
        public bool IsTranscriptRequested { get; set; }
        /// <summary>
        /// Gets or sets the number of pages for a fax (if applicable)
        /// </summary>
        public int? FaxInPageCount { get; set; }
        /// <summary>
        /// Gets or sets the document indexing status.
        /// </summary>
        /// <value>
        /// The document indexing status.
        /// </value>
        public int? DocumentIndexingStatus { get; set; }
    }
}
