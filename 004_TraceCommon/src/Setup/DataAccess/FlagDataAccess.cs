/*
 * Reads and writes rows of the FlagMaster table, each keyed by flag name plus user, team,
 * department and hospital columns and carrying three string values. Every method opens its own
 * SqlConnection from ConnectionString, runs one stored procedure or inline SQL command through
 * Dapper, and disposes the connection before returning, so calls share no state beyond that
 * string. The table-returning reads load the reader into a plain DataTable and merge it into a
 * typed FlagDataSet table, which is why the SQL aliases columns to FlagName and TeamID. The
 * hierarchical reads accept rows whose key columns hold either the user's own IDs or '!ALL'.
 */
namespace Trace.Common.Setup.DataAccess
{
    using System;
    using System.Data;
    using System.Linq;
    using Dapper;
    using System.Data.SqlClient;
    using Trace.Common.Setup;
    using LandaRen.Core.Utilities;

    public partial class FlagDataAccess
    {
        /// <summary>
        /// The connection string is sanitized once here; assigning ConnectionString later stores
        /// the new value as given.
        /// </summary>
        public FlagDataAccess(string connectionString)
        {
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        public string ConnectionString { get; set; }

        /// <summary>
        /// Dapper maps each anonymous-object property to a stored procedure parameter of the same
        /// name, so renaming a property changes the parameter sent; team, department and hospital
        /// are not passed, so their values are left to the procedure.
        /// </summary>
        public void InsertUserSpecificFlag(string userId, string flagName, string flagValue1, string flagValue2, string flagValue3)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Execute("FlagMaster_User_Insert", new
                {
                    UserID = userId,
                    FlagName = flagName,
                    FlagValue_1 = flagValue1,
                    FlagValue_2 = flagValue2,
                    FlagValue_3 = flagValue3
                }
                , commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Sends the same parameter set as the insert; nothing is returned, so a call that changes
        /// no rows looks the same as one that does.
        /// </summary>
        public void UpdateUserSpecificFlag(string userId, string flagName, string flagValue1, string flagValue2, string flagValue3)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Execute("FlagMaster_User_Update", new
                {
                    UserID = userId,
                    FlagName = flagName,
                    FlagValue_1 = flagValue1,
                    FlagValue_2 = flagValue2,
                    FlagValue_3 = flagValue3
                }
                , commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Retrieves all flags that are appllicable for the input user based on any flags assigned to the user, to a team user is assigned to,
        /// to a department the user is assigned to te the hospital they are assigned to.
        /// 
        /// *** NOTE: This version will return hierarchical flag settings ***
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public FlagDataSet.UserHDTFlagsDataTable GetAllHDTFlagsForUser(string userId)
        {
            // A row matches when each of its four key columns is the user's value or '!ALL', and
            // hospital and department are checked against all of the user's RHATeam teams
            // independently of each other. For a user on T1 (hospital H1, department D1) and T2
            // (H2, D2), a row with H1, D2 and Team '!ALL' still matches. A user with no RHATeam
            // rows matches only rows whose hospital, department and team are all '!ALL'. Several
            // rows can come back for one flag and none is dropped here.
            string query = @"
SELECT 
	Flag as FlagName,
	UserID,
	HospitalID,
	DepartmentID,
	Team as TeamID,
	Value_1,
	Value_2,
	Value_3,
	CreateDate,
	LastUpdate
FROM FlagMaster
WHERE 
	(
		(HospitalID in 
			(SELECT HospitalID FROM TeamMaster WHERE Team in (SELECT Team FROM RHATeam WHERE RHA_ID = @UserID)) 
			OR HospitalID = '!ALL')
		AND (DepartmentID in 
			(SELECT DepartmentID FROM TeamMaster WHERE Team in (SELECT Team FROM RHATeam WHERE RHA_ID = @UserID)) 
			OR DepartmentID = '!ALL')
		AND (Team in 
			(SELECT Team FROM RHATeam WHERE RHA_ID = @UserID)
			OR Team = '!ALL')
		AND 
			(UserID = @UserID or UserID = '!ALL')
	)
ORDER BY Flag,UserID DESC,Team DESC,DepartmentID DESC,HospitalID DESC";

            // Within each flag, rows sort descending by user, team, department, then hospital;
            // where the collation places '!ALL' below real IDs, specific rows come before wildcard
            // rows at each level.
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (var reader = connection.ExecuteReader(sql: query,
                   param: new { UserID = userId },
                   commandType: CommandType.Text))
            {
                var table = new DataTable();
                // Load consumes the whole reader, so disposing the reader and connection on return
                // loses no rows.
                table.Load(reader);
                var result = new FlagDataSet.UserHDTFlagsDataTable();
                // Merge matches columns by name, so the SQL aliases must equal the typed table's
                // column names; an unmatched result column is added to the table rather than
                // dropped, under Merge's default MissingSchemaAction.Add.
                result.Merge(table);
                return result;
            }
        }

        /// <summary>
        /// Retrieves the applicable flag for the input flag name and user based on whether or not the flag is assigned directly to the user,
        /// the team that the user belongs to, the department the user is assigned, or the hospital the user is assigned.
        /// 
        /// *** NOTE: This version will return hierarchical flag settings ***
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="flagName"></param>
        /// <returns></returns>
        public FlagDataSet.UserHDTFlagsDataTable RetrieveUserFlag(string userId, string flagName)
        {
            // Uses the same filter and ordering as GetAllHDTFlagsForUser restricted to one exact
            // flag name, so every level's row for that flag comes back; the table is empty when no
            // row matches the user's IDs or '!ALL'.
            string query = @"
SELECT 
	Flag as FlagName,
	UserID,
	HospitalID,
	DepartmentID,
	Team as TeamID,
	Value_1,
	Value_2,
	Value_3,
	CreateDate,
	LastUpdate
FROM FlagMaster
WHERE 
	Flag = @FlagName
	AND(
		(HospitalID in 
			(SELECT HospitalID FROM TeamMaster WHERE Team in (SELECT Team FROM RHATeam WHERE RHA_ID = @UserID)) 
			OR HospitalID = '!ALL')
		AND (DepartmentID in 
			(SELECT DepartmentID FROM TeamMaster WHERE Team in (SELECT Team FROM RHATeam WHERE RHA_ID = @UserID)) 
			OR DepartmentID = '!ALL')
		AND (Team in 
			(SELECT Team FROM RHATeam WHERE RHA_ID = @UserID)
			OR Team = '!ALL')
		AND 
			(UserID = @UserID or UserID = '!ALL')
	)
ORDER BY Flag,UserID DESC,Team DESC,DepartmentID DESC,HospitalID DESC";

            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (var reader = connection.ExecuteReader(sql: query,
                   param: new { FlagName = flagName, UserID = userId },
                   commandType: CommandType.Text))
            {
                var table = new DataTable();
                table.Load(reader);
                var result = new FlagDataSet.UserHDTFlagsDataTable();
                result.Merge(table);
                return result;
            }
        }

        /// <summary>
        /// Returns the flags that have been directly assigned to the input user.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public FlagDataSet.ApplicationFlagsDataTable GetFlagsAssignedDirectlyToUser(string userId)
        {
            // The LEFT JOINs keep each flag row even when an ID has no lookup row, leaving that
            // name NULL; UserName is also NULL if either name part is NULL under SQL Server's
            // default null concatenation. Only rows whose UserID equals the input are returned, so
            // team-level and '!ALL' user rows are excluded.
            string query = @"
SELECT 
	F.Flag as FlagName,
	F.UserID,
	F.HospitalID,
	F.DepartmentID,
	F.Team as TeamID,
	F.Value_1,
	F.Value_2,
	F.Value_3,
	F.CreateDate,
	F.LastUpdate,
	U.LastName + ', ' + U.FirstName as UserName,
	T.Description as TeamName,
	D.DepartmentName as DepartmentName,
	H.HospitalName as HospitalName
FROM FlagMaster F
	LEFT JOIN RHA U
		ON F.UserID = U.RHA_ID
	LEFT JOIN TeamMaster T
		ON F.Team = T.Team
	LEFT JOIN DepartmentMaster D
		ON F.DepartmentID = D.DepartmentID
	LEFT JOIN HospitalMaster H
		ON F.HospitalID = H.HospitalID
WHERE 
	UserID = @UserID
ORDER BY Flag";
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (var reader = connection.ExecuteReader(sql: query,
                   param: new { UserID = userId },
                   commandType: CommandType.Text))
            {
                var table = new DataTable();
                table.Load(reader);
                var result = new FlagDataSet.ApplicationFlagsDataTable();
                result.Merge(table);
                return result;
            }
        }

        /// <summary>
        /// Returns the flags that have been directly assigned to the input team
        /// </summary>
        /// <param name="teamId"></param>
        /// <returns></returns>
        public FlagDataSet.ApplicationFlagsDataTable GetFlagsAssignedDirectlyToTeam(string teamId)
        {
            // Filters on the team column alone, so rows with any user, department or hospital
            // value come back as long as Team equals the input.
            string query = @"
SELECT 
	F.Flag as FlagName,
	F.UserID,
	F.HospitalID,
	F.DepartmentID,
	F.Team as TeamID,
	F.Value_1,
	F.Value_2,
	F.Value_3,
	F.CreateDate,
	F.LastUpdate,
	U.LastName + ', ' + U.FirstName as UserName,
	T.Description as TeamName,
	D.DepartmentName as DepartmentName,
	H.HospitalName as HospitalName
FROM FlagMaster F
	LEFT JOIN RHA U
		ON F.UserID = U.RHA_ID
	LEFT JOIN TeamMaster T
		ON F.Team = T.Team
	LEFT JOIN DepartmentMaster D
		ON F.DepartmentID = D.DepartmentID
	LEFT JOIN HospitalMaster H
		ON F.HospitalID = H.HospitalID
WHERE 
	F.Team = @TeamID
ORDER BY Flag";
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (var reader = connection.ExecuteReader(sql: query,
                   param: new { TeamID = teamId },
                   commandType: CommandType.Text))
            {
                var table = new DataTable();
                table.Load(reader);
                var result = new FlagDataSet.ApplicationFlagsDataTable();
                result.Merge(table);
                return result;
            }

        }

        public FlagDataSet.ApplicationFlagsDataTable GetFlagsByFlagName(string flagName)
        {
            string query = @"
SELECT 
	F.Flag as FlagName,
	F.UserID,
	F.HospitalID,
	F.DepartmentID,
	F.Team as TeamID,
	F.Value_1,
	F.Value_2,
	F.Value_3,
	F.CreateDate,
	F.LastUpdate,
	U.LastName + ', ' + U.FirstName as UserName,
	T.Description as TeamName,
	D.DepartmentName as DepartmentName,
	H.HospitalName as HospitalName
FROM FlagMaster F
	LEFT JOIN RHA U
		ON F.UserID = U.RHA_ID
	LEFT JOIN TeamMaster T
		ON F.Team = T.Team
	LEFT JOIN DepartmentMaster D
		ON F.DepartmentID = D.DepartmentID
	LEFT JOIN HospitalMaster H
		ON F.HospitalID = H.HospitalID
WHERE 
	Flag like @Flag
ORDER BY Flag";

            // The input is wrapped as '%name%', so 'VOL' matches 'TV-VOL' anywhere in the name; an
            // empty or null input becomes '%%' and matches every non-null flag, and any % or _
            // inside the input also acts as a LIKE wildcard.
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (var reader = connection.ExecuteReader(sql: query,
                   param: new { Flag = string.Format("%{0}%", flagName) },
                   commandType: CommandType.Text))
            {
                var table = new DataTable();
                table.Load(reader);
                var result = new FlagDataSet.ApplicationFlagsDataTable();
                result.Merge(table);
                return result;
            }
        }

        /// <summary>
        /// Returns all flags in the tenant
        /// </summary>
        /// <returns></returns>
        public FlagDataSet.ApplicationFlagsDataTable GetAllFlags()
        {
            // With no WHERE clause every FlagMaster row is returned; sorting is by flag only, so
            // rows sharing a flag have no set order among themselves.
            string query = @"
SELECT 
	F.Flag as FlagName,
	F.UserID,
	F.HospitalID,
	F.DepartmentID,
	F.Team as TeamID,
	F.Value_1,
	F.Value_2,
	F.Value_3,
	F.CreateDate,
	F.LastUpdate,
	U.LastName + ', ' + U.FirstName as UserName,
	T.Description as TeamName,
	D.DepartmentName as DepartmentName,
	H.HospitalName as HospitalName
FROM FlagMaster F
	LEFT JOIN RHA U
		ON F.UserID = U.RHA_ID
	LEFT JOIN TeamMaster T
		ON F.Team = T.Team
	LEFT JOIN DepartmentMaster D
		ON F.DepartmentID = D.DepartmentID
	LEFT JOIN HospitalMaster H
		ON F.HospitalID = H.HospitalID
ORDER BY Flag";

            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (var reader = connection.ExecuteReader(sql: query,
                   param: null,
                   commandType: CommandType.Text))
            {
                var table = new DataTable();
                table.Load(reader);
                var result = new FlagDataSet.ApplicationFlagsDataTable();
                result.Merge(table);
                return result;
            }
        }

        /// <summary>
        /// Inserts with inline SQL against a database-qualified table name instead of a stored
        /// procedure, setting CreateDate and LastUpdate from the server's getdate(). This SQL does
        /// no existence check, so whether a repeated key fails depends on the table's constraints.
        /// </summary>
        internal void InsertUserSpecificFlag(string userId, string teamId, string departmentId, string hospitalId, string flagName, string flagValue1, string flagValue2, string flagValue3)
        {
            string query = @"
INSERT INTO [Aldavo].[dbo].[FlagMaster]
           ([Flag]
           ,[HospitalID]
           ,[DepartmentID]
           ,[Team]
           ,[UserID]
           ,[Value_1]
           ,[Value_2]
           ,[Value_3]
           ,[CreateDate]
           ,[LastUpdate])
     VALUES
           (@Flag
           ,@HospitalID
           ,@DepartmentID
           ,@Team
           ,@UserID
           ,@Value_1
           ,@Value_2
           ,@Value_3
           ,getdate()
           ,getdate())";
            using(SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Execute(query, new
                {
                    UserID = userId,
                    HospitalID = hospitalId,
                    DepartmentID = departmentId,
                    Team = teamId,
                    Flag = flagName,
                    Value_1 = flagValue1,
                    Value_2 = flagValue2,
                    Value_3 = flagValue3
                },
                commandType: CommandType.Text);
            }
        }

        /// <summary>
        /// Deletes only rows whose five columns equal the inputs exactly, so removing a
        /// wildcard-level row needs '!ALL' passed for those columns; a null input compares as
        /// unknown in SQL and matches nothing. Zero deleted rows are not reported.
        /// </summary>
        public void Delete(string flag, string userId, string teamId, string departmentId, string hospitalId)
        {
            string query = @"DELETE
FROM FlagMaster
WHERE Flag = @Flag
	AND UserID = @UserID
	AND Team = @TeamID
	AND DepartmentID = @DepartmentID
	AND HospitalID = @HospitalID";
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Execute(query, new
                {
                    UserID = userId,
                    HospitalID = hospitalId,
                    DepartmentID = departmentId,
                    TeamID = teamId,
                    Flag = flag
                },
                commandType: CommandType.Text);
            }
        }

        /// <summary>
        /// Uses the same five-column exact match as Delete and overwrites all three values
        /// together, so a value meant to stay must be passed back unchanged; CreateDate is left as
        /// it was.
        /// </summary>
        public void Update(string flag, string userId, string teamId, string departmentId, string hospitalId, string value1, string value2, string value3)
        {
            string query = @"UPDATE [AldaVo].[dbo].[FlagMaster]
SET [Value_1] = @Value_1
	,[Value_2] = @Value_2
	,[Value_3] = @Value_3
	,[LastUpdate] = getdate()
WHERE Flag = @Flag
	AND UserID = @UserID
	AND Team = @TeamID
	AND DepartmentID = @DepartmentID
	AND HospitalID = @HospitalID";
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Execute(query, new
                {
                    UserID = userId,
                    HospitalID = hospitalId,
                    DepartmentID = departmentId,
                    TeamID = teamId,
                    Flag = flag,
                    Value_1 = value1,
                    Value_2 = value2,
                    Value_3 = value3
                },
                commandType: CommandType.Text);
            }
        }

        #region Copy User Flags from one user to another using a stored procedure

        /// <summary>
        /// Passes both IDs to FlagMaster_CopyUserFlags with no checks of its own, so what happens
        /// to flags the target user already has is decided by the procedure.
        /// </summary>
        public void CopyUserFlags(string fromUserId, string toUserId)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Execute("FlagMaster_CopyUserFlags", new { FromUserID = fromUserId, ToUserId = toUserId }, commandType: System.Data.CommandType.StoredProcedure);
            }
        }
        #endregion

        #region GetStandardFieldDisplayMode

        public string GetStandardFieldDisplayMode()
        {
            string displayMode;

            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                // SingleOrDefault gives null when the procedure returns no row and throws when it
                // returns more than one, so a duplicated setting surfaces as an exception here.
                displayMode = connection.Query<string>("ApplicationConfig_GetSettingValue", new { ApplicationID = "9999", SetName = "TRACE_DISPLAY_STANDARD_FIELDS" }, commandType: System.Data.CommandType.StoredProcedure).SingleOrDefault();
            }

            // if the setting is not setup, then return true as the default value
            if (string.IsNullOrWhiteSpace(displayMode))
            {
                displayMode = "true";
            }

            // Any other text, such as "false", is returned unchanged, untrimmed and in the stored
            // casing, as a string rather than a bool.
            return displayMode;
        }

        #endregion
    }
}
