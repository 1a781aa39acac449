/*
 * Reads and writes DepartmentMaster rows through Dapper, opening a new SqlConnection in each
 * method from the connection string sanitized in the constructor. Reads either add a plain
 * DataTable to a caller's DataSet or merge the rows into a typed departments table. Add and Update
 * run T-SQL batches that check for an existing DepartmentID and report the outcome through an
 * IsSuccess output parameter. Update and Delete also change dependent TeamMaster rows, and Update
 * changes FlagMaster rows, inside one transaction.
 */
using static LandaRen.Core.Utilities.StringExtensions;
using SQL = System.Data.SqlClient;
using System.Text;
using System.Data;
using System.Collections.Generic;
using Dapper;
using System.Linq;

namespace Trace.Common.Setup.DataAccess
{
	public class DepartmentDataAccess
	{
		public DepartmentDataAccess(string connectionString)
		{
			ConnectionString = connectionString.SanitizeConnectionString();
		}

		public string ConnectionString { get; set; }

		/// <summary>
		/// Adds an unnamed table of DepartmentID and DepartmentName to ds. An empty hospitalList
		/// applies no filter and returns every department. A non-empty list is expanded by Dapper
		/// into an IN list, so two IDs become two parameters. A null hospitalList throws on Count.
		/// </summary>
		public void GetDepartmentList(List<string> hospitalList, ref DataSet ds)
		{
			var s = new StringBuilder();
			object parms = null;
			s.Append("SELECT DepartmentID, DepartmentName FROM DepartmentMaster ");
			if (hospitalList.Count > 0)
			{
				s.Append("WHERE HospitalID in @HospitalIDs");
				parms = new { HospitalIDs = hospitalList };
			}

			s.Append(" ORDER BY DepartmentName");
			using (var conn = new SQL.SqlConnection(ConnectionString))
			using (var reader = conn.ExecuteReader(s.ToString(), parms, commandType: CommandType.Text))
			{
				var results = new DataTable();
				results.Load(reader);
				ds.Tables.Add(results);
			}
		}

		/// <summary>
		/// Returns null when no row matches; SingleOrDefault throws if more than one row has the
		/// DepartmentID.
		/// </summary>
		public string GetDescription(string departmentId)
		{
			using (var conn = new SQL.SqlConnection(ConnectionString))
			{
				return conn.Query<string>("SELECT DepartmentName FROM DepartmentMaster WHERE DepartmentID = @DepartmentID",
					new { DepartmentID = departmentId }).SingleOrDefault();
			}
		}

		public DepartmentDataSet.DepartmentsDataTable GetDepartments()
		{
			// The LEFT JOIN keeps departments whose HospitalID matches no hospital row and leaves
			// their hospital columns null. Merge then copies the loaded rows into the typed table
			// by column name.
			var s = @"
			SELECT
				D.DepartmentID, 
				D.DepartmentName,
				H.HospitalID,
				H.HospitalName
			FROM DepartmentMaster D
				LEFT JOIN HospitalMaster H
					ON D.HospitalID = H.HospitalID
			ORDER BY D.DepartmentName";

			using (var conn = new SQL.SqlConnection(ConnectionString))
			using (var reader = conn.ExecuteReader(s, commandType: CommandType.Text))
			{
				var results = new DataTable();
				results.Load(reader);

				var dt = new DepartmentDataSet.DepartmentsDataTable();
				dt.Merge(results);

				return dt;
			}
		}

		public bool AddDepartment(string departmentId, string departmentName, string hospitalId)
		{
			var parms = new DynamicParameters();
			parms.Add("DepartmentID", departmentId, DbType.AnsiString, ParameterDirection.Input);
			parms.Add("HospitalID", hospitalId, DbType.AnsiString, ParameterDirection.Input);
			parms.Add("DepartmentName", departmentName, DbType.AnsiString, ParameterDirection.Input);
			parms.Add("IsSuccess", null, DbType.Boolean, ParameterDirection.Output);

			// When the DepartmentID already exists, IsSuccess stays 0 and nothing is inserted, and
			// reading the output parameter after Execute returns false. The INSERT names the
			// database explicitly rather than using the connection's catalog.
			string sql = @"
DECLARE @MyCount smallint

SET @IsSuccess = 0
SET @MyCount = (SELECT COUNT(*) FROM DepartmentMaster where DepartmentID = @DepartmentID)

IF @MyCount = 0
BEGIN
	SET @IsSuccess = 1
INSERT INTO [AldaVo].[dbo].[DepartmentMaster]
           ([DepartmentID]
           ,[HospitalID]
           ,[DepartmentName])
     VALUES
           (@DepartmentID
           ,@HospitalID
           ,@DepartmentName)
END";

			using (var conn = new SQL.SqlConnection(ConnectionString))
			{
				conn.Execute(sql, parms);
				return parms.Get<bool>("IsSuccess");
			}
		}

		public bool Update(string departmentId, string updatedDepartmentId, string updatedDepartmentName, string updatedHospitalId)
		{
			using (var conn = new SQL.SqlConnection(ConnectionString))
			{
				conn.Open();
				using (var trans = conn.BeginTransaction())
				{
					try
					{
						// The duplicate check runs only when the ID changes, because an unchanged
						// ID would find its own row. A zero count lets the UPDATE go ahead.
						string s = @"DECLARE @MyCount smallint

SET @IsSuccess = 0

IF @DepartmentID <> @NewDepartmentID
BEGIN
	SET @MyCount = (SELECT COUNT(*) FROM DepartmentMaster where DepartmentID = @NewDepartmentID)
END

IF @DepartmentID = @NewDepartmentID
BEGIN
	SET @MyCount = 0
END

IF @MyCount = 0
BEGIN
UPDATE [AldaVo].[dbo].[DepartmentMaster]
   SET [DepartmentID] = @NewDepartmentID
      ,[HospitalID] = @NewHospitalID
      ,[DepartmentName] = @NewDepartmentName
 WHERE DepartmentID = @DepartmentID

	SET @IsSuccess = 1
END";

						var parms = new DynamicParameters();
						parms.Add("DepartmentID", departmentId, DbType.AnsiString, ParameterDirection.Input);
						parms.Add("NewDepartmentID", updatedDepartmentId, DbType.AnsiString, ParameterDirection.Input);
						parms.Add("NewDepartmentName", updatedDepartmentName, DbType.AnsiString, ParameterDirection.Input);
						parms.Add("NewHospitalID", updatedHospitalId, DbType.AnsiString, ParameterDirection.Input);
						parms.Add("IsSuccess", null, DbType.Boolean, ParameterDirection.Output);

						conn.Execute(s, parms, trans);

						// A rejected rename has changed nothing, so the commit only ends the
						// transaction before false is returned.
						if (parms.Get<bool>("IsSuccess") == false)
						{
							trans.Commit();
							return false;
						}

						// Team and flag rows move to the new ID in the same transaction, so if a
						// later step fails none of them is left half-renamed.
						s = @"UPDATE TeamMaster
	SET DepartmentID = @NewDepartmentID,
	LastUpdate = getdate()
WHERE DepartmentID = @DepartmentID";

						conn.Execute(s, new { DepartmentID = departmentId, NewDepartmentID = updatedDepartmentId }, trans);

						s = @"UPDATE FlagMaster
	SET DepartmentID = @NewDepartmentID,
	LastUpdate = getdate()
WHERE DepartmentID = @DepartmentID";

						conn.Execute(s, new { DepartmentID = departmentId, NewDepartmentID = updatedDepartmentId }, trans);

						trans.Commit();
						return true;

					}
					catch (System.Exception)
					{
						// Any exception rolls back every step and returns false, the same result
						// as an ID collision, so callers cannot tell the two apart.
						trans.Rollback();
						return false;
					}
				}
			}
		}

		public void Delete(string departmentId)
		{
			using (var conn = new SQL.SqlConnection(ConnectionString))
			{
				conn.Open();
				using (var trans = conn.BeginTransaction())
				{
					try
					{
						// Teams of the deleted department keep their rows but lose their
						// DepartmentID. Unlike Update, this method rethrows errors after the
						// rollback.
						conn.Execute("DELETE FROM DepartmentMaster WHERE DepartmentID = @DepartmentID", new { DepartmentID = departmentId }, trans);
						conn.Execute("UPDATE TeamMaster SET DepartmentID = null, LastUpdate = getdate() WHERE DepartmentID = @DepartmentID", new { DepartmentID = departmentId }, trans);

						trans.Commit();
					}
					catch (System.Exception)
					{
						trans.Rollback();
						throw;
					}
				}
			}
		}
	}
}
