using System;
using Trace.Common.Email.DataAccess;
using LandaRen.Core.Servers;

namespace Trace.Common.Email
{
    /// <summary>
    /// Trusted-domain check that goes through EmailDataAccess instead of EventActionsDataAccess.
    /// </summary>
    public class TrustedDomains
    {
        public TrustedDomains(Server currentServer)
        {
            CurrentServer = currentServer;
        }

        public Server CurrentServer { get; set; }

        /// <summary>
        /// Tells whether or not the specified email address is in any trust domain.
        /// </summary>
        /// <param name="address">The email address to check.</param>
        /// <returns>Returns wheter or not the email address has a trust domain.</returns>
        public bool IsInTrustedDomain(string address)
        {
            // Throws on a null address, unlike EventActions.IsInTrustedDomain, which returns
            // false.
            string[] addressPieces = address.Split(new string[] { "@" }, StringSplitOptions.None);

            if (addressPieces.Length < 2)
            {
                return false;
            }

            EmailDataAccess dataAccess =  new EmailDataAccess(CurrentServer.AldavoDb);
            // Only the text after the first "@" is checked.
            return dataAccess.IsInTrustedDomain(addressPieces[1]);
        }
    }
}
