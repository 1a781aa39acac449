using System;
using System.Collections.Generic;
using LandaRen.Core.Servers;
using Trace.Clients.Tracker.Users.DataAccess;

namespace Trace.Clients.Tracker.Users
{
    /// <summary>
    /// The user's home hospital, department and team and security groups (Aldavo) with the
    /// account number (WeldeRio).
    /// </summary>
    [Serializable]
    public class AccountDetails
    {
        public string HomeHospital { get; set; }
        public string HomeDepartment { get; set; }
        public string HomeTeam { get; set; }
        public string AccountNumber { get; set; }
        public List<string> SecurityGroups { get; set; }

        /// <summary>
        /// A user missing from either database gives empty details rather than null.
        /// </summary>
        public static AccountDetails GetAccountDetails(Server currentServer, string userId)
        {
            var aldavo = new AccountDetailsDataAccess(currentServer.AldavoDb).GetAldavoUserAccountDetails(userId);
            var vct = new AccountDetailsDataAccess(currentServer.WeldeRioDb).GetVctUserAccountDetails(userId);
            return new AccountDetails
            {
                HomeHospital = aldavo?.HomeHospital,
                HomeDepartment = aldavo?.HomeDepartment,
                HomeTeam = aldavo?.HomeTeam,
                SecurityGroups = aldavo?.SecurityGroups ?? new List<string>(),
                AccountNumber = vct?.AcctNo
            };
        }
    }
}
