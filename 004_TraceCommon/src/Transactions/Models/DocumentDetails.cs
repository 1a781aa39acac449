using System;

namespace Trace.Common.Transactions.Models {
    /// <summary>
    /// Document level properties for any type of transaction
    /// </summary>
    public class DocumentDetails {
        /// <summary>
        /// Gets or sets the demographic rhanet identifier.
        /// </summary>
        /// <value>
        /// The demographic rhanet identifier.
        /// </value>
        public String DemRHA_ID { get; set; }
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }
        /// <summary>
        /// Gets or sets the full name.
        /// </summary>
        /// <value>
        /// The full name.
        /// </value>
        public string FullName { get; set; }
        /// <summary>
        /// Gets or sets the type of the sub tran.
        /// </summary>
        /// <value>
        /// The type of the sub tran.
        /// </value>
        public string SubTranType { get; set; }
        /// <summary>
        /// Gets or sets the tracking number.
        /// </summary>
        /// <value>
        /// The tracking number.
        /// </value>
        public int TrackingNumber { get; set; }
        /// <summary>
        /// Gets or sets the tran date.
        /// </summary>
        /// <value>
        /// The tran date.
        /// </value>
        public DateTime TranDate { get; set; }
        /// <summary>
        /// Gets or sets the tran team.
        /// </summary>
        /// <value>
        /// The tran team.
        /// </value>
        public string TranTeam { get; set; }
        /// <summary>
        /// Gets or sets the type description.
        /// </summary>
        /// <value>
        /// The type description.
        /// </value>
        public string TypeDescription { get; set; }
    }
}
