/*
 * Loads a user's name and contact details from the Aldavo database through
 * AccountDetailsDataAccess and writes them back with a stored procedure. GetUserDemographics and
 * Save both use currentServer.AldavoDb, so an object that is read and then saved goes back to the
 * same database.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Dapper;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;
using Trace.Clients.Tracker.Users.DataAccess;

namespace Trace.Clients.Tracker.Users
{
    /// <summary>
    /// The user's name and contact details from the Aldavo account.
    /// </summary>
    [Serializable]
    public class Demographics
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string EmailAddr { get; set; }
        public string AlphaPageEmail { get; set; }
        public string TextMessageEmail { get; set; }

        public static Demographics GetUserDemographics(Server currentServer, string userId)
        {
            var account = new AccountDetailsDataAccess(currentServer.AldavoDb).GetAldavoUserAccountDetails(userId);
            // An unknown user yields an object whose properties are all null, rather than a null
            // result.
            if (account == null)
            {
                return new Demographics();
            }

            return new Demographics
            {
                FirstName = account.FirstName,
                LastName = account.LastName,
                Phone = account.Phone,
                Fax = account.Fax,
                EmailAddr = account.EmailAddr,
                AlphaPageEmail = account.AlphaPageEmail,
                TextMessageEmail = account.TextMessageEmail
            };
        }

        public void Save(Server currentServer, string userId)
        {
            using var conn = new SqlConnection(currentServer.AldavoDb.SanitizeConnectionString());
            // Every property is sent, nulls included, so saving a Demographics built for an
            // unknown user would pass null for all seven fields.
            conn.Execute("User_UpdateDemographicDetails", new { UserID = userId, FirstName, LastName, Phone, Fax, EmailAddr, AlphaPageEmail, TextMessageEmail }, commandType: CommandType.StoredProcedure);
        }
    }
}
