namespace Trace.Common.Transactions.Faxes.Models
{
    /// <summary>
    /// Account credentials and routing for one fax interface instance, linked to a team.
    /// </summary>
    public class FaxInterfaceAccountData
    {
        public int AccountID { get; set; }

        public string FaxInterfaceUserID { get; set; }

        /// <summary>
        /// Holds the account's password in plain form as read from storage.
        /// </summary>
        public string FaxInterfacePassword { get; set; }

        public string TeamID { get; set; }

        public string DNIS { get; set; }

        public bool IsActive { get; set; }

        public bool IsDefaultSendingAccount { get; set; }

        /// <summary>
        /// flags whether the account has been detected as invalid.
        /// </summary>
        public bool IsInvalid { get; set; }

        /// <summary>
        /// the id of the instance with which this account is associated.
        /// </summary>
        public int FaxInterfaceID { get; set; }
    }
}
