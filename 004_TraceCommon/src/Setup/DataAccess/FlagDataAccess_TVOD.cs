/*
 * Adds variants of the direct user and team lookups that keep only flags whose names begin with
 * 'TV-'. They use the same ConnectionString and the same load-and-merge steps as the rest of this
 * partial class, with one connection opened per call.
 */
namespace Trace.Common.Setup.DataAccess
{
    using System;
    using System.Data;
    using Dapper;
    using System.Data.SqlClient;

    public partial class FlagDataAccess
    {
        /// <summary>
        /// Returns the flags that have been directly assigned to the input user.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public LandaRen.Core.Flags.DataAccess.FlagDataSet.ApplicationFlagsDataTable GetTvodFlagsAssignedDirectlyToUser(string userId)
        {
            // LIKE 'TV-%' keeps names that start with T, V and a hyphen followed by anything, so
            // 'TV-' and 'TV-Volume' match while 'XTV-Volume' does not; joins and the user filter
            // match GetFlagsAssignedDirectlyToUser.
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
    AND Flag LIKE 'TV-%'
ORDER BY Flag";
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (var reader = connection.ExecuteReader(sql: query,
                   param: new { UserID = userId },
                   commandType: CommandType.Text))
            {
                var table = new DataTable();
                table.Load(reader);
                // The result table is built from the FlagDataSet type in LandaRen.Core rather
                // than the one in Trace.Common, so callers of these two methods receive that
                // assembly's table type.
                var result = new LandaRen.Core.Flags.DataAccess.FlagDataSet.ApplicationFlagsDataTable();
                result.Merge(table);
                return result;
            }
        }

        /// <summary>
        /// Returns the flags that have been directly assigned to the input team
        /// </summary>
        /// <param name="teamId"></param>
        /// <returns></returns>
        public LandaRen.Core.Flags.DataAccess.FlagDataSet.ApplicationFlagsDataTable GetTvodFlagsAssignedDirectlyToTeam(string teamId)
        {
            // Filters on the team column plus the 'TV-' prefix, so rows with any user, department
            // or hospital value are included.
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
    AND Flag LIKE 'TV-%'
ORDER BY Flag";
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (var reader = connection.ExecuteReader(sql: query,
                   param: new { TeamID = teamId },
                   commandType: CommandType.Text))
            {
                var table = new DataTable();
                table.Load(reader);
                var result = new LandaRen.Core.Flags.DataAccess.FlagDataSet.ApplicationFlagsDataTable();
                // Merge aligns columns by name, so the query's aliases must match this table
                // type's column names as well.
                result.Merge(table);
                return result;
            }

        }
    }
}
