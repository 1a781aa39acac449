/*
 * A fax interface account that maps data rows into instances through PopulateAccount. The static
 * methods sanitize the connection string and pass it to FaxInterfaceAccountsDataAccess, and they
 * wrap the rows that come back. The instance SaveAccount checks the required fields before
 * writing. The invalid flag is changed only through InvalidateAccount and ValidateAccount. Saving
 * and mapping log their errors and return false or null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Trace.Common.Transactions.Faxes.DataAccess;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Common.Transactions.Faxes
{
    public class FaxInterfaceAccount
    {
        #region Constructors
        public FaxInterfaceAccount()
        {
            // Stays 0 until it is set or filled from a row. SaveAccount passes it through
            // unchanged.
            AccountID = 0;
        }
        #endregion

        #region Properties

        public int AccountID { get; set; }
        public string FaxInterfaceUserID { get; set; }
        public string FaxInterfacePassword { get; set; }
        public string TeamID { get; set; }
        public string DNIS { get; set; }
        public bool IsDefaultSendAccount { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// SaveAccount does not send this flag, so saving an account never changes it.
        /// </summary>
        public bool IsInvalid { get; set; }
        public FaxInterfaceTypes FaxInterfaceID { get; set; }

        #endregion

        #region Methods - Instance
        public bool SaveAccount(string connectionString)
        {
            try
            {
                // User ID, team and DNIS must be non-empty. The password may be empty. If a check
                // fails, the method returns false before any database call.
                if (string.IsNullOrEmpty(FaxInterfaceUserID) ||
                    string.IsNullOrEmpty(TeamID) ||
                    string.IsNullOrEmpty(DNIS))
                {
                    return false;
                }
                FaxInterfaceAccountsDataAccess.SaveAccount(AccountID,
                                                                     FaxInterfaceUserID,
                                                                     FaxInterfacePassword,
                                                                     TeamID, DNIS,
                                                                     IsActive,
                                                                     IsDefaultSendAccount,
                                                                     FaxInterfaceID,
                                                                connectionString.SanitizeConnectionString());
                // True means only that the data call did not throw.
                return true;
            }
            catch (Exception x)
            {
                // Errors are logged and reported as false, so callers never see the exception.
                Log.LogException(ApplicationEnum.ipWatchFAX, "FaxInterfaceAccount.SaveAccount", "Error saving account", x, TraceEventType.Error);

                return false;
            }
        }
        #endregion

        #region Methods - Static

        public static List<FaxInterfaceAccount> GetAllAccounts(FaxInterfaceTypes faxInterfaceId, string connectionString)
        {
            var activeAccounts = new List<FaxInterfaceAccount>();
            // Rows that map to null are dropped, so the list may be shorter than the data
            // returned.
            var accountRows = FaxInterfaceAccountsDataAccess.GetAllAccounts(faxInterfaceId, connectionString.SanitizeConnectionString());
            foreach (var row in accountRows)
            {
                var account = PopulateAccount(row);
                if (account != null)
                {
                    activeAccounts.Add(account);
                }
            }
            return activeAccounts;
        }

        public static List<FaxInterfaceAccount> GetActiveAccounts(FaxInterfaceTypes faxInterfaceId, string connectionString)
        {
            var activeAccounts = new List<FaxInterfaceAccount>();
            // Works the same as GetAllAccounts, except for which rows the data call returns.
            var accountRows = FaxInterfaceAccountsDataAccess.GetActiveAccounts(faxInterfaceId, connectionString.SanitizeConnectionString());
            foreach (var row in accountRows)
            {
                var account = PopulateAccount(row);
                if (account != null)
                {
                    activeAccounts.Add(account);
                }
            }
            return activeAccounts;
        }

        /// <summary>
        /// Returns null when no row matches or the mapping fails.
        /// </summary>
        public static FaxInterfaceAccount GetAccountByTeam(string teamId, FaxInterfaceTypes faxInterfaceId, string connectionString)
        {
            return PopulateAccount(FaxInterfaceAccountsDataAccess.GetAccountByTeam(teamId,
                                                                                            faxInterfaceId,
                                                                             connectionString.SanitizeConnectionString()));
        }

        public static FaxInterfaceAccount GetDefaultSendingAccount(FaxInterfaceTypes faxInterfaceId, string connectionString)
        {
            return PopulateAccount(FaxInterfaceAccountsDataAccess.GetDefaultSendingAccount(faxInterfaceId,
                                                                                                    connectionString.SanitizeConnectionString()));
        }

        public static void InvalidateAccount(int accountId, string connectionString)
        {
            // Passes true. ValidateAccount below passes false to the same call.
            FaxInterfaceAccountsDataAccess.UpdateAccountInvalidStatus(accountId, true, connectionString.SanitizeConnectionString());
        }

        public static void ValidateAccount(int accountId, string connectionString)
        {
            FaxInterfaceAccountsDataAccess.UpdateAccountInvalidStatus(accountId, false, connectionString.SanitizeConnectionString());
        }
        #endregion

        #region Helpers
        private static FaxInterfaceAccount PopulateAccount(Models.FaxInterfaceAccountData row)
        {
            // A null row gives null, which is how the single-account lookups report "not found".
            if (row == null) return null;

            try
            {
                return new FaxInterfaceAccount
                {
                    AccountID = row.AccountID,
                    DNIS = row.DNIS,
                    IsActive = row.IsActive,
                    IsDefaultSendAccount = row.IsDefaultSendingAccount,
                    IsInvalid = row.IsInvalid,
                    FaxInterfacePassword = row.FaxInterfacePassword,
                    FaxInterfaceUserID = row.FaxInterfaceUserID,
                    TeamID = row.TeamID,
                    FaxInterfaceID = (FaxInterfaceTypes)row.FaxInterfaceID
                };
            }
            catch (Exception x)
            {
                // A failed mapping is logged and gives null. The list loaders then skip that row.
                Log.LogException(ApplicationEnum.ipWatchFAX, "FaxInterfaceAccount.PopulateAccount", "Error populating account", x, TraceEventType.Error);

                return null;
            }
        }

        #endregion
    }
}
