/*
 * Internal account model that the Welderio readers fill from the first result set of the
 * account-details procedure. Its two DateTime fields are nullable, so NULL columns map to null.
 */
using System;

namespace Trace.Clients.Tracker.Users.Models
{
    class WelderioUserAccountData
    {
        public string AcctNo { get; set; }
        public string DomainLogon { get; set; }
        public int SessionDuration { get; set; }
        public DateTime? SessionExpires { get; set; }
        public string Active { get; set; }
        public bool IsTrackerActive { get; set; }
        public bool MustChangePassword { get; set; }
        public DateTime? LastPasswordChange { get; set; }
    }
}
