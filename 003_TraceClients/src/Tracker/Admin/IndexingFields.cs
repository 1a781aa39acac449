/*
 * Reads and writes each team's indexing-field display settings, and the team list for a user. Each
 * call goes to a fresh AdministrationDataAccess built from the stored connection string. Unlike
 * the Server-based admin classes, the caller picks the database by passing that connection string
 * directly. Nothing else is kept between calls, so they can be made in any order.
 */
using System.Collections.Generic;
using LandaRen.Core.Servers;
using Trace.Clients.Tracker.Admin.DataAccess;
using Trace.Clients.Tracker.Admin.Models;

namespace Trace.Clients.Tracker.Admin
{
    public class IndexingFields
    {
        /// <summary>
        /// Set once by the constructor and never changed, so every call through one instance goes
        /// to the same database.
        /// </summary>
        private string connectionString { get; set; }

        public IndexingFields(string connection)
        {
            connectionString = connection;
        }

        public List<IndexingDisplayOptions> GetTeamDisplayPreferences(string teamId)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(connectionString);
            return dataAccess.GetIndexingFieldCustomization(teamId);
        }

        public void DeleteIndexingFieldCustomization(string teamId)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(connectionString);
            dataAccess.DeleteIndexingFieldCustomization(teamId);
        }

        public void InsertIndexingFieldCustomization(string teamId, int fieldId, bool isDisplayed)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(connectionString);
            dataAccess.InsertIndexingFieldCustomization(teamId, fieldId, isDisplayed);
        }

        public List<IndexingDisplayOptionsTeam> GetList(string userId)
        {
            AdministrationDataAccess dataAccess = new AdministrationDataAccess(connectionString);
            return dataAccess.GetList(userId);
        }
    }
}
