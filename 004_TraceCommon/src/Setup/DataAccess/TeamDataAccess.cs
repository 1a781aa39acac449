/*
 * Reads and changes team rows and the user and site data linked to them, using Dapper over
 * SqlConnection. Every method opens its own connection from ConnectionString, runs one query or
 * stored procedure, and disposes the connection before returning, so no database state is held
 * between calls. Read methods load the reader into a plain DataTable, and the typed ones then
 * merge it into a TeamsDataSet table. Most team reads drop rows whose Description starts with '~'.
 * Update alone wraps its statements in a transaction, so a team rename and the matching FlagMaster
 * rows change together or not at all.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Dapper;
using LandaRen.Core.Utilities;

namespace Trace.Common.Setup.DataAccess
{
    /// <summary>
    /// Holds only the connection string, so one instance can serve any number of sequential calls.
    /// </summary>
    public class TeamDataAccess
    {
        public TeamDataAccess(string connectionString)
        {
            // A null connectionString is passed straight to the extension, so what happens on null
            // depends on SanitizeConnectionString.
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        /// <summary>
        /// Read on every call rather than cached in an open connection, so setting it redirects all
        /// later calls.
        /// </summary>
        public string ConnectionString { get; set; }

        #region Get Methods
        /// <summary>
        /// Appends one table of active teams to ds, creating ds if the caller passed null. Both
        /// lists must be non-null because Count is read unguarded. An empty list adds no filter
        /// rather than matching nothing.
        /// </summary>
        public void GetTeamList(List<string> hospitalList, List<string> departmentList, ref DataSet ds)
        {
            var query = new StringBuilder();
            query.Append("SELECT Team, Description FROM TeamMaster ");
            query.Append("WHERE Active = 'Y' ");

            // Each non-empty list adds one AND clause. For example, hospitals ["A","B"] with no
            // departments gives "WHERE Active = 'Y' AND HospitalID in @HospitalIDs", and Dapper
            // expands the list parameter into one value per item.
            var filters = new List<string>();
            if (hospitalList.Count > 0)
            {
                filters.Add("HospitalID in @HospitalIDs");
            }

            if (departmentList.Count > 0)
            {
                filters.Add("DepartmentID in @DepartmentIDs");
            }

            for (int filterIndex = 0; filterIndex < filters.Count; filterIndex++)
            {
                query.AppendFormat("AND {0} ", filters[filterIndex]);
            }

            // The leading spaces keep this clause separated even when no filter was appended.
            query.Append("  AND SUBSTRING([Description], 1, 1) <> '~' ORDER BY Description");

            using (var cn = new SqlConnection(this.ConnectionString))
            {
                using (var reader = cn.ExecuteReader(query.ToString(), new { HospitalIDs = hospitalList, DepartmentIDs = departmentList }))
                {
                    var dt = new DataTable();
                    dt.Load(reader);

                    // Only created here, after the query succeeds, so a failed query leaves a null
                    // ds null.
                    if (ds == null)
                    {
                        ds = new DataSet();
                    }

                    ds.Tables.Add(dt);
                }
            }
        }

        /// <summary>
        /// Never returns null: appending string.Empty turns a missing row's null into "". Any
        /// exception from the stored procedure, including SingleOrDefault finding more than one
        /// row, falls back to a direct query on TeamMaster.
        /// </summary>
        public string GetTeamDescription(string team)
        {
            using (var cn = new SqlConnection(this.ConnectionString))
            {
                try
                {
                    return cn.Query<string>("TeamMaster_GetTeamName", new { TeamID = team }, commandType: CommandType.StoredProcedure).SingleOrDefault() + string.Empty;
                }
                catch
                {
                    // This fallback is not guarded, so a second failure, or several rows for the
                    // team, propagates to the caller.
                    return cn.Query<string>("SELECT Description FROM TeamMaster WHERE Team = @TeamID", new { TeamID = team }).SingleOrDefault() + string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns all teams, active or not, except those whose Description begins with '~'.
        /// </summary>
        public TeamsDataSet.TeamsDataTable GetAllTeams()
        {
            string query = @"
SELECT [Team]
	,[Description]
	,[Active]
	,[DemClnFlag]
	,[HospitalID]
	,[DepartmentID]
	,[CreateDate]
	,[LastUpdate]
FROM [AldaVo].[dbo].[TeamMaster]
WHERE SUBSTRING([Description], 1, 1) <> '~'
ORDER BY Description";


            using (var cn = new SqlConnection(this.ConnectionString))
            {
                using (var reader = cn.ExecuteReader(query, null))
                {
                    var dt = new DataTable();
                    dt.Load(reader);

                    // Merge copies the untyped rows into the typed table, matching columns by
                    // name.
                    var dataTable = new TeamsDataSet.TeamsDataTable();
                    dataTable.Merge(dt);
                    return dataTable;
                }
            }
        }

        /// <summary>
        /// Matches id anywhere in the Team code, so "ER" finds "ER" and "XER1" alike. A null id
        /// gives the pattern "%%", which matches every non-null Team. Any % or _ inside id is
        /// treated as a wildcard.
        /// </summary>
        public TeamsDataSet.TeamsDataTable GetTeamsWithTeamIDLike(string id)
        {
            string query = @"
SELECT [Team]
	,[Description]
	,[Active]
	,[DemClnFlag]
	,[HospitalID]
	,[DepartmentID]
	,[CreateDate]
	,[LastUpdate]
FROM [AldaVo].[dbo].[TeamMaster]
WHERE SUBSTRING([Description], 1, 1) <> '~'
	AND [Team] LIKE @Team
ORDER BY [Description]";


            using (var cn = new SqlConnection(ConnectionString))
            {
                using (var reader = cn.ExecuteReader(query, new { Team = "%" + id + "%" }))
                {
                    var dt = new DataTable();
                    dt.Load(reader);

                    var dataTable = new TeamsDataSet.TeamsDataTable();
                    dataTable.Merge(dt);
                    return dataTable;
                }
            }
        }

        /// <summary>
        /// Returns null when the team is missing or its hospital has no site. If the hospital maps
        /// to several sites, only the first row the server returns is used, and no ORDER BY fixes
        /// which one that is.
        /// </summary>
        public string GetSiteIdForTeam(string team)
        {
            string query = @"
SELECT
	hsl.SiteID
FROM
	HospitalSite_Lookup hsl
INNER JOIN
	TeamMaster tm ON hsl.HospitalID = tm.HospitalID
WHERE
	tm.Team = @team";

            using (var cn = new SqlConnection(ConnectionString))
            {
                return cn.Query<string>(query, new { Team = team }).FirstOrDefault();
            }
        }

        /// <summary>
        /// Lists teams reachable through any security group the user belongs to. DISTINCT collapses
        /// a team granted by several groups into one row. Active and '~' teams are not filtered out
        /// here.
        /// </summary>
        public TeamsDataSet.TeamsDataTable GetTeamsBySecurityGroups(string userId)
        {
            string query = @"
SELECT
	DISTINCT TS.Team, TM.Description
FROM
	TeamSecGroup TS
		INNER JOIN SecGroupMembers SM
			ON SM.SecGroupID = TS.SecGroupID
		INNER JOIN TeamMaster TM
			ON TM.Team = TS.Team
WHERE SM.RHA_ID = @UserID ORDER BY TM.Description";
            using (var cn = new SqlConnection(ConnectionString))
            {
                using (var reader = cn.ExecuteReader(query, new { UserID = userId }))
                {
                    var dt = new DataTable();
                    dt.Load(reader);

                    var dataTable = new TeamsDataSet.TeamsDataTable();
                    dataTable.Merge(dt);
                    return dataTable;
                }
            }
        }

        /// <summary>
        /// Like GetTeamsBySecurityGroups, but keeps only teams that appear as HomeTeam on at least
        /// one RHA row. Because of the LEFT JOIN, a team with no such row gets a NULL r.HomeTeam,
        /// and COUNT of NULL is 0, so HAVING drops it. GROUP BY collapses the repeats from several
        /// users or groups.
        /// </summary>
        public TeamsDataSet.TeamsDataTable GetTeamsBySecurityGroupsForQuality(string userId)
        {
            string query = @"
SELECT T.Team, T.Description
FROM TeamSecGroup TS
	INNER JOIN SecGroupMembers S
		ON S.SecGroupID = TS.SecGroupID
	INNER JOIN TeamMaster T
		ON TS.Team = T.Team
	LEFT JOIN RHA r ON t.Team = r.HomeTeam
WHERE S.RHA_ID = @UserID
GROUP BY T.Team, T.Description, r.HomeTeam
HAVING COUNT(r.HomeTeam) > 0
ORDER BY T.Description";
            using (var cn = new SqlConnection(ConnectionString))
            {
                using (var reader = cn.ExecuteReader(query, new { UserID = userId }))
                {
                    var dt = new DataTable();
                    dt.Load(reader);

                    var dataTable = new TeamsDataSet.TeamsDataTable();
                    dataTable.Merge(dt);
                    return dataTable;
                }
            }
        }

        /// <summary>
        /// The LEFT JOINs keep teams whose department or hospital has no master row, returning null
        /// names for them.
        /// </summary>
        public TeamsDataSet.TeamDetailsDataTable GetTeams()
        {
            string query = @"
SELECT T.[Team]
	,T.[Description]
	,T.[Active]
	,T.[DemClnFlag]
	,T.[HospitalID]
	,T.[DepartmentID]
	,T.[CreateDate]
	,T.[LastUpdate]
	,D.DepartmentName
	,H.HospitalName
FROM [AldaVo].[dbo].[TeamMaster] T
LEFT JOIN DepartmentMaster D ON T.DepartmentID = D.DepartmentID
LEFT JOIN HospitalMaster H ON T.HospitalID = H.HospitalID
WHERE SUBSTRING(T.[Description], 1, 1) <> '~'
ORDER BY T.[Description]";

            using (var cn = new SqlConnection(ConnectionString))
            {
                using (var reader = cn.ExecuteReader(query, null))
                {
                    var dt = new DataTable();
                    dt.Load(reader);

                    var dataTable = new TeamsDataSet.TeamDetailsDataTable();
                    dataTable.Merge(dt);
                    return dataTable;
                }
            }
        }

        /// <summary>
        /// Trims both Team and Description before use, so a description such as "  ~old" is
        /// excluded here even though the untrimmed check in the other reads would keep it.
        /// </summary>
        public TeamsDataSet.TeamDetailsDataTable GetTeams(string hospitalId)
        {
            string query = @"
SELECT 
	RTRIM(LTRIM(T.[Team])) as [Team]
	,T.[Description]
	,T.[Active]
	,T.[DemClnFlag]
	,T.[HospitalID]
	,T.[DepartmentID]
	,T.[CreateDate]
	,T.[LastUpdate]
	,D.DepartmentName
	,H.HospitalName
FROM [AldaVo].[dbo].[TeamMaster] T
	LEFT JOIN DepartmentMaster D
		ON T.DepartmentID = D.DepartmentID
	LEFT JOIN HospitalMaster H
		ON T.HospitalID = H.HospitalID
 WHERE SUBSTRING(RTRIM(LTRIM(T.[Description])), 1, 1) <> '~' AND T.HospitalID=@HospitalID
ORDER BY T.[Description]";

            using (var cn = new SqlConnection(ConnectionString))
            {
                using (var reader = cn.ExecuteReader(query, new { HospitalID = hospitalId }))
                {
                    var dt = new DataTable();
                    dt.Load(reader);

                    var dataTable = new TeamsDataSet.TeamDetailsDataTable();
                    dataTable.Merge(dt);
                    return dataTable;
                }
            }
        }

        /// <summary>
        /// Returns null when the procedure yields no row and throws if it yields more than one.
        /// Unlike GetTeamDescription, there is no fallback query.
        /// </summary>
        public string GetHomeTeamDescriptionForUser(string userId)
        {
            using (var cn = new SqlConnection(this.ConnectionString))
            {
                return cn.Query<string>("User_GetHomeTeamDescription", new { UserID = userId }, commandType: CommandType.StoredProcedure).SingleOrDefault();
            }
        }

        public string GetHomeTeamIDForUser(string userId)
        {
            using (var cn = new SqlConnection(this.ConnectionString))
            {
                return cn.Query<string>("Rha_GetUserHomeTeam", new { UserID = userId }, commandType: CommandType.StoredProcedure).SingleOrDefault();
            }
        }
        #endregion

        #region CUD
        /// <summary>
        /// Returns false without writing when teamId already exists in TeamMaster. Otherwise it
        /// inserts the team with both dates set from the server clock and returns true. The count
        /// and the insert run as one batch, but not inside an explicit transaction.
        /// </summary>
        public bool AddTeam(string teamId, string teamDescription, string teamActive, string teamDemClnFlag, string departmentId, string hospitalId)
        {
            string query = @"
DECLARE @MyCount smallint

SET @IsSuccess = 0
SET @MyCount = (SELECT COUNT(*) FROM TeamMaster where Team = @TeamID)

IF @MyCount = 0
BEGIN
	SET @IsSuccess = 1
	INSERT INTO [AldaVo].[dbo].[TeamMaster]
			   ([Team]
			   ,[Description]
			   ,[Active]
			   ,[DemClnFlag]
			   ,[HospitalID]
			   ,[DepartmentID]
			   ,[CreateDate]
			   ,[LastUpdate])
		 VALUES
			   (@TeamID
			   ,@Description
			   ,@Active
			   ,@DemClnFlag
			   ,@HospitalID
			   ,@DepartmentID
			   ,getdate()
			   ,getdate())
END";

            var dynamicParams = new DynamicParameters();
            dynamicParams.Add("TeamID", teamId, DbType.AnsiString, ParameterDirection.Input);
            dynamicParams.Add("Description", teamDescription, DbType.AnsiString, ParameterDirection.Input);
            dynamicParams.Add("Active", teamActive, DbType.AnsiString, ParameterDirection.Input);
            dynamicParams.Add("DemClnFlag", teamDemClnFlag, DbType.AnsiString, ParameterDirection.Input);
            dynamicParams.Add("HospitalID", hospitalId, DbType.AnsiString, ParameterDirection.Input);
            dynamicParams.Add("DepartmentID", departmentId, DbType.AnsiString, ParameterDirection.Input);
            // The batch sets IsSuccess before any branch, so the output is always 0 or 1 and
            // Get<bool> can read it after Execute.
            dynamicParams.Add("IsSuccess", null, DbType.Boolean, ParameterDirection.Output);

            using (var cn = new SqlConnection(ConnectionString))
            {
                cn.Execute(query, dynamicParams);
                return dynamicParams.Get<bool>("IsSuccess");
            }
        }

        /// <summary>
        /// Deletes by exact Team code. A missing code deletes nothing and raises no error.
        /// </summary>
        public void Delete(string teamId)
        {
            using (var cn = new SqlConnection(ConnectionString))
            {
                cn.Execute("DELETE FROM TeamMaster WHERE Team=@TeamID", new { TeamID = teamId });
            }
        }

        public bool Update(string teamId, string addedTeam, string teamDescription, string teamActive, string teamDemClnFlag, string departmentId, string hospitalId)
        {
            using (var cn = new SqlConnection(ConnectionString))
            {
                // BeginTransaction needs an already open connection; Dapper's automatic open is
                // not enough here.
                cn.Open();

                using (var transaction = cn.BeginTransaction())
                {
                    try
                    {
                        // When the code is unchanged, the duplicate check is skipped by forcing
                        // the count to 0. Otherwise, for example renaming T1 to T2 while T2
                        // exists, the count is 1 and nothing is updated.
                        string query = @"DECLARE @MyCount smallint

                                    SET @IsSuccess = 0

                                    IF @TeamID <> @NewTeamID
                                    BEGIN
	                                    SET @MyCount = (SELECT COUNT(*) FROM TeamMaster where Team = @NewTeamID)
                                    END

                                    IF @TeamID = @NewTeamID
                                    BEGIN
	                                    SET @MyCount = 0
                                    END

                                    IF @MyCount = 0
                                    BEGIN
                                    UPDATE [AldaVo].[dbo].[TeamMaster]
                                       SET [Team] = @NewTeamID
                                          ,[Description] = @Description
                                          ,[Active] = @Active
                                          ,[DemClnFlag] = @DemClnFlag
                                          ,[HospitalID] = @HospitalID
                                          ,[DepartmentID] = @DepartmentID
                                          ,[LastUpdate] = getdate()
                                     WHERE Team = @TeamID

	                                    SET @IsSuccess = 1
                                    END";

                        var dynamicParams = new DynamicParameters();
                        dynamicParams.Add("TeamID", teamId, DbType.AnsiString, ParameterDirection.Input);
                        dynamicParams.Add("NewTeamID", addedTeam, DbType.AnsiString, ParameterDirection.Input);
                        dynamicParams.Add("Description", teamDescription, DbType.AnsiString, ParameterDirection.Input);
                        dynamicParams.Add("Active", teamActive, DbType.AnsiString, ParameterDirection.Input);
                        dynamicParams.Add("DemClnFlag", teamDemClnFlag, DbType.AnsiString, ParameterDirection.Input);
                        dynamicParams.Add("HospitalID", hospitalId, DbType.AnsiString, ParameterDirection.Input);
                        dynamicParams.Add("DepartmentID", departmentId, DbType.AnsiString, ParameterDirection.Input);
                        dynamicParams.Add("IsSuccess", null, DbType.Boolean, ParameterDirection.Output);
                        cn.Execute(query, dynamicParams, transaction);
                        
                        // Committing here ends a transaction that changed nothing, because the
                        // UPDATE only runs when IsSuccess becomes 1.
                        if (!dynamicParams.Get<bool>("IsSuccess"))
                        {
                            transaction.Commit();
                            return false;
                        }

                        // Runs in the same transaction as the TeamMaster update, so the rename and
                        // its FlagMaster references commit or roll back together.
                        query = @"UPDATE FlagMaster
	                            SET Team = @NewTeamID,
	                            LastUpdate = getdate()
                            WHERE Team = @TeamID";
                        cn.Execute(query, new { TeamID = teamId, NewTeamID = addedTeam }, transaction);
                        transaction.Commit();
                        return true;
                    }
                    catch (System.Exception)
                    {
                        // Rolling back undoes the TeamMaster update if the FlagMaster step failed.
                        // The caller sees the same false as a duplicate-code result.
                        transaction.Rollback();
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Tries the stored procedure first. On any exception it reuses the same connection for a
        /// direct query returning only the RHA_ID of users whose HomeTeam is teamId.
        /// </summary>
        public DataTable GetUsersForTeam(string teamId)
        {
            using (var cn = new SqlConnection(ConnectionString))
            {
                try
                {
                    using (var reader = cn.ExecuteReader("Rha_GetUsersMatchingTeam", new { TeamID = teamId }, commandType: CommandType.StoredProcedure))
                    {
                        var dt = new DataTable();
                        dt.Load(reader);

                        return dt;
                    }
                }
                catch
                {
                    using (var reader = cn.ExecuteReader("SELECT RHA_ID FROM RHA WHERE HomeTeam=@TeamID", new { TeamID = teamId }, commandType: CommandType.Text))
                    {
                        var dt = new DataTable();
                        dt.Load(reader);

                        return dt;
                    }
                }
            }
        }

        /// <summary>
        /// The INNER JOIN drops users whose HomeTeam has no TeamMaster row. The LEFT JOIN keeps
        /// users without an ACAcctPin row, with null ACAcctNo and ACPinno. FullName is LastName +
        /// ', ' + FirstName; for example, LastName X and FirstName Y give "X, Y".
        /// </summary>
        public DataTable GetUsersMatchingHospital(string hospitalId)
        {
            string query = @"
SELECT R.[RHA_ID]
	,R.[PIN]
	,R.[Active]
	,R.[FirstName]
	,R.[LastName]
	,R.[Phone]
	,R.[LastUsedDate]
	,R.[HomeTeam]
	,R.[CreateDate]
	,R.[LastUpdate]
	,T.[Description] AS HomeTeamDescription
	,P.ACAcctNo
	,P.ACPinno
	,R.[LastName] + ', ' + R.[FirstName] AS FullName
FROM [AldaVo].[dbo].[RHA] R
INNER JOIN TeamMaster T ON R.HomeTeam = T.Team
LEFT JOIN ACAcctPin P ON R.RHA_ID = P.RHA_ID
WHERE T.HospitalID = @HospitalID
ORDER BY R.[LastName]
	,R.[FirstName]";
            using (var cn = new SqlConnection(ConnectionString))
            {
                using (var reader = cn.ExecuteReader(query, new { HospitalID = hospitalId }))
                {
                    var dt = new DataTable();
                    dt.Load(reader);

                    return dt;
                }
            }
        }

        /// <summary>
        /// Unlike GetTeams(hospitalId), this applies no '~' filter, no trimming and no joins, and
        /// it returns an untyped DataTable.
        /// </summary>
        public DataTable GetTeamsMatchingHospital(string hospitalId)
        {
            string query = @" SELECT [Team]
      ,[Description]
      ,[Active]
      ,[DemClnFlag]
      ,[HospitalID]
      ,[DepartmentID]
      ,[CreateDate]
      ,[LastUpdate]
  FROM [Aldavo].[dbo].[TeamMaster] WHERE HospitalID = @HospitalID
	ORDER BY [Description]";

            using (var cn = new SqlConnection(ConnectionString))
            {
                using (var reader = cn.ExecuteReader(query, new { HospitalID = hospitalId }))
                {
                    var dt = new DataTable();
                    dt.Load(reader);

                    return dt;
                }
            }
        }

        #endregion
    }
}
