/*
 * Wraps the stored procedures that list, fetch, create, update and delete a user's team contacts,
 * and each call opens its own connection from the sanitized connection string. Create and Update
 * send the same nine parameters. The caller supplies the contact's Guid in both cases, so no ID is
 * generated here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using Trace.Clients.Tracker.Users.Models;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Users.DataAccess
{
    public class ContactsDataAccess
    {
        public ContactsDataAccess(string connectionString)
        {
            ConnectionString = connectionString.SanitizeConnectionString();
        }
        /// <summary>
        /// This property is settable, and a value assigned later skips the constructor's
        /// sanitizing.
        /// </summary>
        public string ConnectionString { get; set; }

        public List<UserTeamContactData> Retrieve(string userId, string teamId)
        {
            using var conn = new SqlConnection(ConnectionString);
            string sql = "UserTeamContacts_Retrieve";
            return conn.Query<UserTeamContactData>(sql, new { UserID = userId, TeamID = teamId }, commandType: CommandType.StoredProcedure).ToList();
        }

        /// <summary>
        /// Looks up by contact ID yet returns a list, so an ID with no match yields an empty list
        /// rather than null.
        /// </summary>
        public List<UserTeamContactData> Retrieve(Guid userTeamContactId)
        {
            using var conn = new SqlConnection(ConnectionString);
            string sql = "UserTeamContacts_Retrieve1";
            return conn.Query<UserTeamContactData>(sql, new { UserTeamContactID = userTeamContactId }, commandType: CommandType.StoredProcedure).ToList();
        }

        /// <summary>
        /// The affected-row count that Execute returns is discarded.
        /// </summary>
        public void Delete(Guid userTeamContactId)
        {
            using var conn = new SqlConnection(ConnectionString);
            string sql = "UserTeamContacts_Delete";
            conn.Execute(sql, new { UserTeamContactID = userTeamContactId }, commandType: CommandType.StoredProcedure);
        }

        public void Create(Guid userTeamContactId, string userId, string teamId, string firstName, string lastName, string company, string emailAddress, string faxNumber, int contactType)
        {
            using var conn = new SqlConnection(ConnectionString);
            string sql = "UserTeamContacts_Create";
            // The C# argument names differ from the procedure parameter names: emailAddress is
            // sent as Email and faxNumber as Fax.
            conn.Execute(sql, new { UserTeamContactID = userTeamContactId, UserID = userId, TeamID = teamId, FirstName = firstName, LastName = lastName, Company = company, Email = emailAddress, Fax = faxNumber, ContactType = contactType }, commandType: CommandType.StoredProcedure);
        }

        public void Update(Guid userTeamContactId, string userId, string teamId, string firstName, string lastName, string company, string emailAddress, string faxNumber, int contactType)
        {
            using var conn = new SqlConnection(ConnectionString);
            string sql = "UserTeamContacts_Update";
            // Sends the same parameter object as Create, keyed by UserTeamContactID, and the Email
            // and Fax renaming applies here too.
            conn.Execute(sql, new { UserTeamContactID = userTeamContactId, UserID = userId, TeamID = teamId, FirstName = firstName, LastName = lastName, Company = company, Email = emailAddress, Fax = faxNumber, ContactType = contactType }, commandType: CommandType.StoredProcedure);
        }
    }
}
