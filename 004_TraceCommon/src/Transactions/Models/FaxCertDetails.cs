using System;
using LandaRen.Core;

namespace Trace.Common.Transactions.Models {
    /// <summary>
    /// The EnteredBy and Department fields describe the user who created the fax record.
    /// </summary>
    [Serializable]
    public class FaxCertDetails {
        
        /// <summary>
        /// Gets or sets the fax internal status.
        /// </summary>
        public string FaxInternalStatus { get; set; }
        /// <summary>
        /// Gets or sets the transaction date.
        /// </summary>
        /// <value>
        /// The transaction date.
        /// </value>
        public DateTime? TransactionDate { get; set; }
        /// <summary>
        /// Gets or sets the remote identifier.
        /// </summary>
        /// <value>
        /// The remote identifier.
        /// </value>
        public string RemoteId { get; set; }
        /// <summary>
        /// Gets or sets the outbound originating number.
        /// </summary>
        /// <value>
        /// The outbound originating number.
        /// </value>
        public string OutboundOriginatingNumber { get; set; }
        /// <summary>
        /// Gets or sets the remote description.
        /// </summary>
        /// <value>
        /// The remote description.
        /// </value>
        public string RemoteDescription { get; set; }
        /// <summary>
        /// Gets or sets the pages received.
        /// </summary>
        /// <value>
        /// The pages received.
        /// </value>
        public int PagesReceived { get; set; }
        /// <summary>
        /// Gets or sets the pages sent.
        /// </summary>
        /// <value>
        /// The pages sent.
        /// </value>
        public int PagesSent { get; set; }
        /// <summary>
        /// Gets or sets the name of the destination.
        /// </summary>
        /// <value>
        /// The name of the destination.
        /// </value>
        public string DestinationName { get; set; }
        /// <summary>
        /// Gets or sets the destination fax number.
        /// </summary>
        /// <value>
        /// The destination fax number.
        /// </value>
        public string DestinationFaxNumber { get; set; }
        /// <summary>
        /// Gets or sets the date sent.
        /// </summary>
        /// <value>
        /// The date sent.
        /// </value>
        public DateTime? DateSent { get; set; }
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public string Status { get; set; }
        /// <summary>
        /// Gets or sets the translated status.
        /// </summary>
        /// <value>
        /// The translated status.
        /// </value>
        public string TranslatedStatus { get; set; }
        /// <summary>
        /// Gets or sets the type of the application.
        /// </summary>
        /// <value>
        /// The type of the application.
        /// </value>
        public ApplicationEnum ApplicationType { get; set; }
        /// <summary>
        /// Gets or sets the entered by user id
        /// </summary>
        public string EnteredByUserId { get; set; }
        /// <summary>
        /// Gets or sets the last name of the entered by.
        /// </summary>
        /// <value>
        /// The last name of the entered by.
        /// </value>
        public string EnteredByLastName { get; set; }
        /// <summary>
        /// Gets or sets the first name of the entered by.
        /// </summary>
        /// <value>
        /// The first name of the entered by.
        /// </value>
        public string EnteredByFirstName { get; set; }
        /// <summary>
        /// Gets or sets the name of the department.
        /// </summary>
        /// <value>
        /// The name of the department.
        /// </value>
        public string DepartmentName { get; set; }
        /// <summary>
        /// Gets or sets the name of the custom server.
        /// </summary>
        /// <value>
        /// The name of the custom server.
        /// </value>
        public string TeamName { get; set; }
        /// <summary>
        /// Gets or sets the fax status extended
        /// </summary>
        public string ExtendedStatus { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is an empty certification.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is empty; otherwise, <c>false</c>.
        /// </value>
        public bool IsEmpty { get; set; }
    }
}
