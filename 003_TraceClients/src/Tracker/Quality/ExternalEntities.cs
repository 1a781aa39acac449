/*
 * Wraps a data access object for reference scorecard users and for external users and teams,
 * adding error logging to each call. Every public method sends its call through the one
 * QualityDataAccess instance built in the constructor. On failure, each method logs the exception
 * and then follows one of three patterns. Read methods that return lists return an empty array.
 * The single-user lookup throws a new exception. Add and delete methods rethrow the original
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Trace.Clients.Tracker.Quality.Models;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Quality
{
    public class ExternalEntities
    {
        /// <summary>
        /// Created once per instance and shared by every method, so all calls use the same
        /// connection string.
        /// </summary>
        private DataAccess.QualityDataAccess QualityDataAccess { get; set; }
        /// <summary>
        /// The connection string is passed on unchanged; this class does no checking of its own.
        /// </summary>
        public ExternalEntities(string connectionString)
        {
            QualityDataAccess = new DataAccess.QualityDataAccess(connectionString);
        }
        public ReferenceScorecardUser GetReferenceUserById(string userId, bool isExternalUser)
        {
            try
            {
                return QualityDataAccess.GetReferenceUserById(userId, isExternalUser);
            }
            catch (Exception ex)
            {
                // The log entry records both arguments, so a failed lookup can be traced even
                // though the caller gets a generic exception.
                Log.LogException(ApplicationEnum.Aldavo, "ExternalEntities.GetReferenceUserById", $"Unable get reference scorecard user id: {userId}; externalUser: {isExternalUser}", ex, TraceEventType.Error);
                // The original exception is not attached, so callers see only this message and the
                // details exist only in the log.
                throw new InvalidOperationException("Unable to get reference scorecard by user");
            }
        }

        /// <summary>
        /// The search term is passed through as is, with no trimming or empty check here.
        /// </summary>
        public IEnumerable<ReferenceScorecardUser> SearchForReferenceUsers(string searchTerm)
        {
            try
            {
                return QualityDataAccess.SearchReferenceUsersByPhrase(searchTerm);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Aldavo, "ExternalEntities.SearchForReferenceUsers", $"Unable get reference scorecard users for term: { searchTerm}", ex, TraceEventType.Error);
                // Returning an empty array means a caller cannot tell a failed search from one
                // that matched nobody.
                return new ReferenceScorecardUser[0];
            }
        }

        /// <summary>
        /// An external user is tied to either a Trace team id or a nullable external team id; both
        /// are passed through for the data layer to store.
        /// </summary>
        public void AddExternalUser(string firstName, string lastName, string email, string traceTeamId, int? externalTeamId)
        {
            try
            {
                QualityDataAccess.AddExternalUser(firstName, lastName, email, traceTeamId, externalTeamId);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Aldavo, "ExternalEntities.AddExternalUser", $"Unable to add user {firstName} {lastName}", ex, TraceEventType.Error);
                // A bare throw rethrows the original exception with its stack trace intact, after
                // logging.
                throw;
            }
        }

        public void DeleteExternalUser(string userId)
        {
            try
            {
                // Failures are logged and rethrown, the same as for adding a user.
                QualityDataAccess.DeleteExternalUser(userId);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Aldavo, "ExternalEntities.DeleteExternalUser", $"Unable to delete user {userId}", ex, TraceEventType.Error);
                throw;
            }
        }

        public void AddExternalTeam(string teamName)
        {
            try
            {
                // Failures are logged and rethrown, so a caller still sees why the insert failed.
                QualityDataAccess.AddExternalTeam(teamName);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Aldavo, "ExternalEntities.AddExternalTeam", $"Unable to add team {teamName}", ex, TraceEventType.Error);
                throw;
            }
        }

        public void DeleteExternalTeam(string teamId)
        {
            try
            {
                // Failures are logged and rethrown, the same as for deleting a user.
                QualityDataAccess.DeleteExternalTeam(teamId);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Aldavo, "ExternalEntities.DeleteExternalTeam", $"Unable to delete team {teamId}", ex, TraceEventType.Error);
                throw;
            }
        }

        public IEnumerable<ExternalUser> GetAllExternalUsers()
        {
            try
            {
                return QualityDataAccess.GetAllExternalUsers();
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Aldavo, "ExternalEntities.GetAllExternalUsers", "Unable to get all users for external setup.", ex, TraceEventType.Error);
                // An empty array on failure keeps callers that enumerate the result from breaking,
                // but it hides the error.
                return new ExternalUser[0];
            }
        }

        public IEnumerable<ExternalUser> GetExternalUsersForTeam(string externalTeamId, string traceTeamId, bool teamIsExternal)
        {
            try
            {
                // The flag picks which id is used and the other id is ignored. For example, with
                // teamIsExternal false only traceTeamId reaches the data layer.
                return !teamIsExternal ? QualityDataAccess.GetExternalUsersForTraceTeam(traceTeamId) : QualityDataAccess.GetExternalUsersForExternalTeam(externalTeamId);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Aldavo, "ExternalEntities.GetExternalUsersForTeam", $"Unable to get users for external setup. External Team Id: {externalTeamId} Trace Team Id: {traceTeamId}", ex, TraceEventType.Error);
                // Both ids go into the log, even though only one of them was used.
                return new ExternalUser[0];
            }
        }
        public IEnumerable<ExternalTeam> GetTeamsForExternalSetup()
        {
            try
            {
                // The external setup list is read through the reference-setup query on the data
                // layer.
                return QualityDataAccess.GetTeamsForReferenceSetup();
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Aldavo, "ExternalEntities.GetTeamsForExternalSetup", "Unable to get teams for external setup", ex, TraceEventType.Error);
                return new ExternalTeam[0];
            }
        }
    }
}
