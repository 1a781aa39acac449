/*
 * Each call builds a new TrackerGridDataAccess from the current server's WeldeRioDb string, so
 * nothing is cached between calls and each operation opens and closes its own connection. Results
 * and exceptions from the data layer pass through unchanged.
 */
using Trace.Clients.Tracker.Grids.DataAccess;
using Trace.Clients.Tracker.Grids.Models;
using LandaRen.Core.Servers;
using System.Collections.Generic;

namespace Trace.Clients.Tracker.Grids
{
    /// <summary>
    /// Thin facade over TrackerGridDataAccess for per-user and per-team grid column layouts, all
    /// stored in the server's WeldeRioDb database.
    /// </summary>
    public class TrackerGrids
    {
        public TrackerGrids(Server curServer)
        {
            CurrentServer = curServer;
        }

        private Server CurrentServer { get; }

        public void DeleteTeamItems(string teamId, short gridId)
        {
            var dataAccess = new TrackerGridDataAccess(CurrentServer.WeldeRioDb);

            dataAccess.DeleteTeamItems(teamId, gridId);
        }

        public void DeleteUserItems(string userId, short gridId)
        {
            var dataAccess = new TrackerGridDataAccess(CurrentServer.WeldeRioDb);

            dataAccess.DeleteUserItems(userId, gridId);
        }

        public short HasCustomization(string userId, string teamId, short gridId)
        {
            var dataAccess = new TrackerGridDataAccess(CurrentServer.WeldeRioDb);

            // The short from the procedure is returned as is, and its meaning is set by the stored
            // procedure.
            return dataAccess.HasCustomization(userId, teamId, gridId);
        }

        public List<TrackerGridItem> LoadCustomization(string userId, string teamId, short gridId)
        {
            var dataAccess = new TrackerGridDataAccess(CurrentServer.WeldeRioDb);

            // An empty list comes back when no rows are stored.
            return dataAccess.LoadCustomization(userId, teamId, gridId);
        }

        public void SaveTeamCustomization(string teamId, short gridId, List<TrackerGridItem> columns)
        {
            var dataAccess = new TrackerGridDataAccess(CurrentServer.WeldeRioDb);

            // This path deletes nothing itself, and removing a team's existing layout is done
            // through DeleteTeamItems.
            dataAccess.SaveTeamCustomization(teamId, gridId, columns);
        }

        public void SaveUserCustomization(string userId, short gridId, List<TrackerGridItem> columns)
        {
            var dataAccess = new TrackerGridDataAccess(CurrentServer.WeldeRioDb);

            // Same as the team save, for one user's layout, and clearing it goes through
            // DeleteUserItems.
            dataAccess.SaveUserCustomization(userId, gridId, columns);
        }
    }
}
