/*
 * Exposes flag reads and writes keyed by user, team, department, hospital and flag name, and each
 * call passes its arguments straight to FlagDataAccess. The only shared state is CurrentServer,
 * which is read at call time, so reassigning it sends later calls to another database.
 * User-specific lookups return UserHDTFlagsDataTable, scoped queries return
 * ApplicationFlagsDataTable, and the Tvod queries return the core library's table type.
 */
using Trace.Common.Setup.DataAccess;
using LandaRen.Core.Servers;

namespace Trace.Common.Setup
{
    /// <summary>
    /// Thin wrapper that creates a new FlagDataAccess against CurrentServer.AldavoDb on every
    /// call. CurrentServer must be set before any method is used.
    /// </summary>
    public class Flags
    {
        /// <summary>
        /// Public setter; a null value makes every method throw a NullReferenceException when it
        /// reads AldavoDb.
        /// </summary>
        public Server CurrentServer { get; set; }

        public Flags(Server curServer)
        {
            CurrentServer = curServer;
        }

        public void InsertUserSpecificFlag(string userID, string flagName, string flagValue1, string flagValue2,
            string flagValue3)
        {
            var da = new FlagDataAccess(CurrentServer.AldavoDb);
            da.InsertUserSpecificFlag(userID, flagName, flagValue1, flagValue2, flagValue3);
        }

        public void UpdateUserSpecificFlag(string userID, string flagName, string flagValue1, string flagValue2,
            string flagValue3)
        {
            var da = new FlagDataAccess(CurrentServer.AldavoDb);
            da.UpdateUserSpecificFlag(userID, flagName, flagValue1, flagValue2, flagValue3);
        }

        public FlagDataSet.UserHDTFlagsDataTable GetAllUserHDTFlags(string userID)
        {
            var da = new FlagDataAccess(CurrentServer.AldavoDb);
            return da.GetAllHDTFlagsForUser(userID);
        }

        /// <summary>
        /// Returns the rows RetrieveUserFlag yields for this user and flag name as a table, not as
        /// a single value.
        /// </summary>
        public FlagDataSet.UserHDTFlagsDataTable GetUserFlag(string userID, string flagName)
        {
            var da = new FlagDataAccess(CurrentServer.AldavoDb);
            return da.RetrieveUserFlag(userID, flagName);
        }

        /// <summary>
        /// Despite its name, this calls the eight-argument InsertUserSpecificFlag overload, which
        /// takes team, department and hospital ids alongside the user.
        /// </summary>
        public void InsertFlag(string userID, string teamID, string departmentID,
            string hospitalID, string flagName, string flagValue1, string flagValue2,
            string flagValue3)
        {
            var da = new FlagDataAccess(CurrentServer.AldavoDb);
            da.InsertUserSpecificFlag(userID, teamID, departmentID, hospitalID, flagName, flagValue1, flagValue2, flagValue3);
        }

        /// <summary>
        /// Unlike the user-specific lookups, these queries return ApplicationFlagsDataTable and are
        /// keyed by one scope id or by flag name.
        /// </summary>
        public FlagDataSet.ApplicationFlagsDataTable GetFlagsAssignedDirectlyToUser(string userID)
        {
            var da = new FlagDataAccess(CurrentServer.AldavoDb);
            return da.GetFlagsAssignedDirectlyToUser(userID);
        }

        public FlagDataSet.ApplicationFlagsDataTable GetFlagsAssignedDirectlyToTeam(string teamID)
        {
            var da = new FlagDataAccess(CurrentServer.AldavoDb);
            return da.GetFlagsAssignedDirectlyToTeam(teamID);
        }

        public FlagDataSet.ApplicationFlagsDataTable GetFlagsByFlagName(string flagName)
        {
            var da = new FlagDataAccess(CurrentServer.AldavoDb);
            return da.GetFlagsByFlagName(flagName);
        }

        public FlagDataSet.ApplicationFlagsDataTable GetAllFlags()
        {
            var da = new FlagDataAccess(CurrentServer.AldavoDb);
            return da.GetAllFlags();
        }

        /// <summary>
        /// The flag name and all four scope ids are passed as given; no defaults are added here, so
        /// every id the data access uses comes from the caller.
        /// </summary>
        public void Delete(
            string flag, string userID, string teamID, string departmentID,
            string hospitalID)
        {
            var da = new FlagDataAccess(CurrentServer.AldavoDb);
            da.Delete(flag, userID, teamID, departmentID, hospitalID);
        }

        /// <summary>
        /// Takes the same key arguments as Delete, in the same order, plus the three replacement
        /// values.
        /// </summary>
        public void Update(string flag, string userID, string teamID, string departmentID,
            string hospitalID, string value1, string value2, string value3)
        {
            var da = new FlagDataAccess(CurrentServer.AldavoDb);
            da.Update(flag, userID, teamID, departmentID, hospitalID, value1, value2, value3);
        }

        /// <summary>
        /// Argument order is source then target: flags are copied from fromUserID to toUserID.
        /// </summary>
        public void CopyUserFlags(string fromUserID, string toUserID)
        {
            var da = new FlagDataAccess(CurrentServer.AldavoDb);
            da.CopyUserFlags(fromUserID, toUserID);
        }

        /// <summary>
        /// These return the flag table type from LandaRen.Core, not this namespace's FlagDataSet,
        /// so callers must use that type.
        /// </summary>
        public LandaRen.Core.Flags.DataAccess.FlagDataSet.ApplicationFlagsDataTable GetTvodFlagsAssignedDirectlyToUser(string userID)
        {
            var da = new FlagDataAccess(CurrentServer.AldavoDb);
            return da.GetTvodFlagsAssignedDirectlyToUser(userID);
        }

        public LandaRen.Core.Flags.DataAccess.FlagDataSet.ApplicationFlagsDataTable GetTvodFlagsAssignedDirectlyToTeam(string teamID)
        {
            var da = new FlagDataAccess(CurrentServer.AldavoDb);
            return da.GetTvodFlagsAssignedDirectlyToTeam(teamID);
        }
    }
}
