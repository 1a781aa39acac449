/*
 * Lets admin code manage a profile's teams on one server without handling connection strings. Each
 * method builds a TransferTeamDataAccess from the server's AldavoDb string, forwards the call and
 * returns its result unchanged.
 */
using System;
using System.Collections.Generic;
using Trace.Integration.Export.Admin.Profiles.DataAccess;
using LandaRen.Core.Servers;

namespace Trace.Integration.Export.Admin.Profiles
{
    /// <summary>
    /// Facade over TransferTeamDataAccess bound to one server; every call builds a fresh data
    /// access object from CurrentServer.AldavoDb, so changing CurrentServer redirects later calls.
    /// </summary>
    public class Teams
    {
        /// <summary>
        /// currentServer is stored without a null check, so a null server fails only when a method
        /// first reads AldavoDb.
        /// </summary>
        public Teams(Server currentServer)
        {
            CurrentServer = currentServer;
        }

        public Server CurrentServer { get; set; }

        public List<TransferProfileTeamItem> GetTeams(Guid transferProfileId)
        {
            var dataAccess = new TransferTeamDataAccess(CurrentServer.AldavoDb);
            return dataAccess.GetTeams(transferProfileId);
        }

        public List<TransferProfileTeamItem> GetTeamsEx(Guid transferProfileId)
        {
            var dataAccess = new TransferTeamDataAccess(CurrentServer.AldavoDb);
            return dataAccess.GetTeamsEx(transferProfileId);
        }

        public Guid Create(Guid transferProfileID, string teamID)
        {
            var dataAccess = new TransferTeamDataAccess(CurrentServer.AldavoDb);
            // Returns the link id generated inside TransferTeamDataAccess.Create; keep it to
            // delete the link later.
            return dataAccess.Create(transferProfileID, teamID);
        }

        public void Delete(Guid transferProfileTeamId)
        {
            var dataAccess = new TransferTeamDataAccess(CurrentServer.AldavoDb);
            dataAccess.Delete(transferProfileTeamId);
        }

        public bool IsInUseOnAnyProfile(string teamId)
        {
            var dataAccess = new TransferTeamDataAccess(CurrentServer.AldavoDb);
            // Counts links across every profile on the server, not just one profile.
            return dataAccess.IsInUseOnAnyProfile(teamId);
        }
    }
}
