/*
 * Reads and edits hospital setup data in SQL Server through Dapper: the HospitalMaster,
 * DepartmentMaster and TeamMaster tables, plus FlagMaster when an ID is renamed. Each method opens
 * its own connection from the stored connection string, so calls share no state and can run in any
 * order. Read methods load result rows into plain DataTables, then either add them to a caller's
 * DataSet or merge them into typed HospitalDataSet tables. Update and Delete run their statements
 * in one transaction, so related tables change together or not at all.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using LandaRen.Core.Utilities;

namespace Trace.Common.Setup.DataAccess
{
	public class HospitalDataAccess
	{
		public HospitalDataAccess(string connectionString)
		{
			// The constructor dereferences the argument to call the extension, so a null
			// connection string fails here rather than at the first query.
			ConnectionString = connectionString.SanitizeConnectionString();
		}

		public string ConnectionString { get; set; }

		/// <summary>
		/// The loaded table is named "HospitalList" and added to the caller's DataSet; if that
		/// DataSet already holds a table of that name, DataTableCollection.Add throws, so each
		/// DataSet can take this list once.
		/// </summary>
		public void GetHospitalList(ref DataSet ds)
		{
			var sql = "SELECT HospitalID, HospitalName FROM HospitalMaster ORDER BY HospitalName";
			using (var con = new SqlConnection(ConnectionString))
			using (var reader = con.ExecuteReader(sql, commandType: CommandType.Text))
			{
				var dt = new System.Data.DataTable();
				dt.Load(reader);
				dt.TableName = "HospitalList";
				ds.Tables.Add(dt);
			}
		}

		/// <summary>Returns all the hospitals</summary>
		public HospitalDataSet.HospitalsDataTable GetHospitals()
		{
			var sql = "SELECT HospitalID, HospitalName FROM HospitalMaster ORDER BY HospitalName";
			var dataTable = new HospitalDataSet.HospitalsDataTable();
			using (var con = new SqlConnection(ConnectionString))
			using (var reader = con.ExecuteReader(sql, commandType: CommandType.Text))
			{
				var dt = new System.Data.DataTable();
				dt.Load(reader);
				// Merge matches columns by name, so the HospitalID and HospitalName columns of the
				// result fill the same-named columns of the typed table.
				dataTable.Merge(dt);
			}
			return dataTable;
		}

		/// <summary>Returns the hospitals the user is authorized for</summary>
		public HospitalDataSet.HospitalsDataTable GetHospitalsForUser(string userId)
		{
			var sql = @"SELECT HospitalID
	,HospitalName
FROM HospitalMaster
WHERE HospitalID IN (
		SELECT HospitalID
		FROM TeamMaster
		WHERE Team = (
				SELECT HomeTeam
				FROM RHA
				WHERE RHA_ID = @userId
				)
		)";

			var dataTable = new HospitalDataSet.HospitalsDataTable();
			using (var con = new SqlConnection(ConnectionString))
			using (var reader = con.ExecuteReader(sql, new { userId }, commandType: CommandType.Text))
			{
				var dt = new System.Data.DataTable();
				dt.Load(reader);
				dataTable.Merge(dt);
			}
			return dataTable;
		}

		/// <summary>Returns the customer hospitals</summary>
		public HospitalDataSet.HospitalsDataTable GetCustomerHospitals()
		{
			// Three fixed IDs are left out of the customer list; GetHospitalInfrastructure uses
			// the same filter, so the two lists stay in step if either is changed.
			var sql = "SELECT HospitalID, HospitalName FROM HospitalMaster WHERE HospitalID NOT IN ('1234567', 'SC', 'MCO') ORDER BY HospitalName";
			var dataTable = new HospitalDataSet.HospitalsDataTable();
			using (var con = new SqlConnection(ConnectionString))
			using (var reader = con.ExecuteReader(sql, commandType: CommandType.Text))
			{
				var dt = new System.Data.DataTable();
				dt.Load(reader);
				dataTable.Merge(dt);
			}
			return dataTable;
		}
    /// <summary>Returns the description of a department</summary>
    public string GetDepartmentDescription(string hospitalId, string departmentId)
    {
        var sql = "SELECT DepartmentName FROM DepartmentMaster WHERE HospitalID = @HospitalID AND DepartmentID = @DepartmentID";
        using (var con = new SqlConnection(ConnectionString))
        {
            // SingleOrDefault gives null when no department matches, and throws if the query
            // returns more than one row.
            return con.Query<string>(sql, new { HospitalID = hospitalId, DepartmentId = departmentId }, commandType: CommandType.Text).SingleOrDefault();
        }
    }

    /// <summary>Returns the description of a hospital</summary>
    public string GetHospitalDescription(string hospitalId)
    {
        var sql = "SELECT HospitalName FROM HospitalMaster WHERE HospitalID = @HospitalID";
        using (var con = new SqlConnection(ConnectionString))
        {
            // SingleOrDefault gives null for an unknown hospital ID.
            return con.Query<string>(sql, new { HospitalID = hospitalId }, commandType: CommandType.Text).SingleOrDefault();
        }
    }

    /// <summary>Returns the description of a team</summary>
    public string GetTeamDescription(string team)
    {
        var sql = "SELECT Description FROM TeamMaster WHERE Team = @TeamID";
        using (var con = new SqlConnection(ConnectionString))
        {
            return con.Query<string>(sql, new { TeamID = team }, commandType: CommandType.Text).SingleOrDefault();
        }
    }

	  /// <summary>Returns the entire hospital infrastructure</summary>
	  public HospitalDataSet GetHospitalInfrastructure()
	  {
		  var hs = new HospitalDataSet();
		  var sql = "SELECT HospitalID, HospitalName FROM HospitalMaster WHERE HospitalID NOT IN ('1234567', 'SC', 'MCO') ORDER BY HospitalName";

		  using (var con = new SqlConnection(ConnectionString))
		  {
			  using (var reader = con.ExecuteReader(sql, commandType: CommandType.Text))
			  {
				  var dt = new System.Data.DataTable();
				  dt.Load(reader);
				  hs.Hospitals.Merge(dt);
			  }

			  // Departments are fetched with one query per hospital, all over the same connection,
			  // so hospitals with no departments add no rows.
			  foreach (HospitalDataSet.HospitalsRow hospital in hs.Hospitals)
			  {
				  sql = "SELECT HospitalID, DepartmentID, DepartmentName FROM DepartmentMaster WHERE HospitalID=@HospitalID";
				  using (var reader = con.ExecuteReader(sql, new {HospitalID = hospital.HospitalID}, commandType: CommandType.Text))
				  {
					  var dt = new System.Data.DataTable();
					  dt.Load(reader);
					  hs.Departments.Merge(dt);
				  }
			  }

			  // Keeps only active teams whose trimmed description does not begin with '~'; for
			  // example "  ~Old" trims to "~Old" and is dropped. A NULL description makes the
			  // comparison unknown, so that team is dropped too. Teams are not limited to the
			  // hospitals loaded above.
			  sql = "SELECT Team, HospitalID, DepartmentID, Description FROM TeamMaster WHERE Active='Y' AND SUBSTRING(RTRIM(LTRIM([Description])), 1, 1) <> '~'";
			  using (var reader = con.ExecuteReader(sql, commandType: CommandType.Text))
			  {
				  var dt = new System.Data.DataTable();
				  dt.Load(reader);
				  hs.Teams.Merge(dt);
			  }
		  }

		  return hs;
	  }
		/// <summary>
		/// Update the hospital information based on the id.
		/// </summary>
		/// <param name="hospitalId">Current hospital id</param>
		/// <param name="updateHospitalId">New hospital id</param>
		/// <param name="updateHospitalName">New hospital name</param>
		/// <returns>Return true if hoptial successfully updated</returns>
		public bool Update(string hospitalId, string updateHospitalId, string updateHospitalName)
		{
			using (var connection = new SqlConnection(ConnectionString))
			{
				connection.Open();
				using (var transaction = connection.BeginTransaction())
				{
					try
					{
						var parameters = new DynamicParameters();

						// The batch sets @IsSuccess to 1 only when the hospital is allowed to
						// change. If the new ID differs from the old one and already exists,
						// nothing is changed and @IsSuccess stays 0. If both IDs match, only the
						// name changes. An old ID that matches no row still reports success.
						var sql = @"DECLARE @DoNotProcess bit;

SET @DoNotProcess = 0;
SET @IsSuccess = 0

IF @HospitalID <> @NewHospitalID
BEGIN
    IF EXISTS (SELECT 1 FROM Aldavo.dbo.HospitalMaster WHERE HospitalID = @NewHospitalID) -- New hospital ID already exists
        SET @DoNotProcess = 1;
END

IF @HospitalID = @NewHospitalID
BEGIN
	SET @DoNotProcess = 0;  --  Doing a simple update
END

IF @DoNotProcess = 0        -- Need to process the update and change name and hospital ID
BEGIN
    UPDATE [Aldavo].[dbo].[HospitalMaster]
       SET [HospitalID] = @NewHospitalID
          ,[HospitalName] = @NewHospitalName
     WHERE HospitalID = @HospitalID;

	    SET @IsSuccess = 1;
END";

						parameters.Add("HospitalID", hospitalId, DbType.AnsiString, ParameterDirection.Input);
						parameters.Add("NewHospitalID", updateHospitalId, DbType.AnsiString, ParameterDirection.Input);
						parameters.Add("NewHospitalName", updateHospitalName, DbType.AnsiString, ParameterDirection.Input);
						// Declared as an output parameter so the batch's @IsSuccess can be read
						// back after Execute.
						parameters.Add("IsSuccess", dbType: DbType.Boolean, direction: ParameterDirection.Output);
						connection.Execute(sql, parameters, transaction, commandType: CommandType.Text);
						// A refused change commits a transaction that made no changes and returns
						// false, the same result the catch gives for an error, so callers cannot
						// tell the two apart.
						if (!parameters.Get<Boolean>("IsSuccess"))
						{
							transaction.Commit();
							return false;
						}

						// The child tables are re-pointed from the old ID to the new one in the
						// same transaction. For Update("A","A","New name") these statements match
						// rows with "A" and set them to "A", so the name change still refreshes
						// LastUpdate on teams and flags.
						sql = @"UPDATE TeamMaster
	SET HospitalID = @NewHospitalID,
	LastUpdate = getdate()
WHERE HospitalID = @HospitalID";
						connection.Execute(sql, new { HospitalID = hospitalId, NewHospitalID = updateHospitalId }, transaction, commandType: CommandType.Text);

						sql = @"UPDATE DepartmentMaster
	SET HospitalID = @NewHospitalID
WHERE HospitalID = @HospitalID";
						connection.Execute(sql, new { HospitalID = hospitalId, NewHospitalID = updateHospitalId }, transaction, commandType: CommandType.Text);

						sql = @"UPDATE FlagMaster
	SET HospitalID = @NewHospitalID,
	LastUpdate = getdate()
WHERE HospitalID = @HospitalID";
						connection.Execute(sql, new {HospitalID = hospitalId, NewHospitalID = updateHospitalId}, transaction, commandType: CommandType.Text);

						transaction.Commit();
						return true;
					}
					catch (Exception)
					{
						// Rolling back undoes the hospital row and any child updates that already
						// ran before the exception.
						transaction.Rollback();
						return false;
					}
				}
			}
		}

		/// <summary>
		/// Delete the hospital, set any associated teams to be hospitalless
		/// </summary>
		/// <param name="hospitalId">The unique id of the hospital</param>
		public void Delete(string hospitalId)
		{
			using (var connection = new SqlConnection(ConnectionString))
			{
				connection.Open();
				using (var transaction = connection.BeginTransaction())
				{
					try
					{
						var sql = "DELETE FROM HospitalMaster WHERE HospitalID = @HospitalID";
						connection.Execute(sql, new { HospitalID = hospitalId }, transaction, commandType: CommandType.Text);

						// Teams of the deleted hospital are kept but get a null HospitalID. This
						// runs in the same transaction as the delete, so a failure here also
						// restores the hospital row.
						sql = "UPDATE TeamMaster SET HospitalID = null, LastUpdate = getdate() WHERE HospitalID = @HospitalID";
						connection.Execute(sql, new { HospitalID = hospitalId }, transaction, commandType: CommandType.Text);
						transaction.Commit();
					}
					catch (Exception)
					{
						// Failures are rethrown after rollback, so the caller knows the delete
						// did not happen.
						transaction.Rollback();
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Returns false when the ID already exists, because the batch then skips the INSERT. The
		/// count check and the insert run in one batch but without an explicit transaction.
		/// </summary>
		public Boolean AddHospital(string hospitalId, string hospitalName)
		{
			var sql = @"
DECLARE @MyCount smallint

SET @MyCount = (SELECT COUNT(*) FROM HospitalMaster where HospitalID = @HospitalID)

IF @MyCount = 0
BEGIN
	INSERT INTO [Aldavo].[dbo].[HospitalMaster]
           ([HospitalID]
           ,[HospitalName])
     VALUES
           (@HospitalID
           ,@HospitalName)
END";
			using (var connection = new SqlConnection(ConnectionString))
			{
				// The result reflects whether a row was inserted.
				return connection.Execute(sql, new { HospitalID = hospitalId, HospitalName = hospitalName }, commandType: CommandType.Text) > 0;
			}
		}
	}
}
