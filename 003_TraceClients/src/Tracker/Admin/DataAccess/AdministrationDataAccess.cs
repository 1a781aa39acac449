/*
 * Gives administrative screens read and write access to SQL Server for indexing-field
 * customizations, remote IDs, speed dials, patient insurance values, sessions, image-agent status,
 * DNIS teams and fax blacklists. Each method opens its own SqlConnection from the one stored
 * connection string, runs one stored procedure or inline SQL batch through Dapper, and disposes
 * the connection before returning. No connection or transaction spans two calls, so a sequence of
 * calls is never applied as one unit. Results come back as lists of model objects, a single item,
 * or a DataTable filled from a data reader. Adding a blacklist entry first ensures its type row
 * exists, then inserts or updates the entry.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using Trace.Clients.Tracker.Admin.Models;
using System.Collections.Generic;
using System.Linq;
using LandaRen.Core.Utilities;


namespace Trace.Clients.Tracker.Admin.DataAccess
{
	/// <summary>
	/// Keeps no state but the connection string, so one instance can serve any number of calls in
	/// any order.
	/// </summary>
	public class AdministrationDataAccess
	{
		/// <summary>
		/// The given string is passed through SanitizeConnectionString once here, and every method
		/// uses that stored result.
		/// </summary>
		public AdministrationDataAccess(string conString)
		{
			this.ConnectionString = conString.SanitizeConnectionString();
		}

		/// <summary>
		/// Set only by the constructor, and read by every method to open a new connection.
		/// </summary>
		private string ConnectionString { get; set; }

		/// <summary>
		/// Sends the text as a plain command with no parameters, so any values it needs must
		/// already be written into the string; the columns of the returned table are whatever the
		/// query selects.
		/// </summary>
		public DataTable RunQuery(string query)
		{
			using (var conn = new SqlConnection(ConnectionString))
			using (var dr = conn.ExecuteReader(query, commandType: CommandType.Text))
			{
				// The table has to be filled here, inside both using blocks, because disposing the
				// reader and the connection ends access to the rows.
				var dataTable = new DataTable();
				dataTable.Load(dr);
				return dataTable;
			}
		}

        /// <summary>
		/// Deletes the indexing field customization for a specific team.
		/// </summary>
		/// <param name="teamId">The team ID targeted for deletion of indexing field customizations.</param>
		public void DeleteIndexingFieldCustomization( string teamId )
		{
			using ( var conn = new SqlConnection( this.ConnectionString ) )
			{
				// The procedure gets only the team ID, so what it removes for that team is decided
				// by the procedure.
				conn.Execute( "IndexingFieldCustomizations_DeleteTeam", new { teamId }, commandType: CommandType.StoredProcedure );
			}
		}//DleteIndexingFieldCustomization

		/// <summary>
		/// Returns a list of teams and the total number of indexing fields customized for each.
		/// </summary>
		internal List<IndexingDisplayOptionsTeam> GetList( string userId )
		{
			using ( SqlConnection conn = new SqlConnection( this.ConnectionString ) )
			{
				// The rows are fully read into a list before the using block closes the
				// connection, so the caller can use the list after this method returns.
				return conn.Query<IndexingDisplayOptionsTeam>( "IndexingFieldCustomizations_GetList", new {  userId }, buffered: true, commandType: CommandType.StoredProcedure ).ToList();
			}
		}//GetList

		/// <summary>
		/// Inserts an indexing field customization for a specific team.
		/// </summary>
		/// <param name="teamId">The team ID targeted for indexing field customization.</param>
		/// <param name="fieldId">The field ID being turned on or off.</param>
		/// <param name="isDisplayed">Whether the field specified is displayed or not.</param>
		public void InsertIndexingFieldCustomization( string teamId, int fieldId, bool isDisplayed )
		{
			using ( var conn = new SqlConnection( this.ConnectionString ) )
			{
				conn.Execute( "IndexingFieldCustomizations_Insert", new { teamId, fieldId, isDisplayed }, commandType: CommandType.StoredProcedure );
			}
		}//InsertIndexingFieldCustomization

		/// <summary>
		/// Get's a list of indexing fields and whether they are displayed or not for a specific team.
		/// </summary>
		/// <param name="teamId">Team ID targeted for indexing field customization.</param>
		public List<IndexingDisplayOptions> GetIndexingFieldCustomization( string teamId )
		{
			using ( var conn = new SqlConnection( this.ConnectionString ) )
			{
				// Same pattern as GetList, but filtered by team instead of by user.
				return conn.Query<IndexingDisplayOptions>( "IndexingFieldCustomizations_RetrieveTeams", new { teamId }, buffered: true, commandType: CommandType.StoredProcedure ).ToList();
			}
		}//GetIndexingFieldCustomization


        /// <summary>
        /// Reads the procedure's result into a DataTable, as RunQuery does, and sends no
        /// parameters.
        /// </summary>
        public DataTable GetRemoteIdUnassigned()
		{
			using (var conn = new SqlConnection(ConnectionString))
			using (var dr = conn.ExecuteReader("RemoteID_GetUnassigned", commandType: CommandType.StoredProcedure))
			{
				var dataTable = new DataTable();
				dataTable.Load(dr);
				return dataTable;
			}
		}

        /// <summary>
        /// Returns every row the procedure yields; an empty result gives an empty list, not null.
        /// </summary>
        public List<RemoteIdItem> GetRemoteIDs()
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                var list = conn.Query<RemoteIdItem>("FC_RemoteID_Retrieve", buffered: true, commandType: CommandType.StoredProcedure).ToList();
                return list;
            }
        }

        public RemoteIdItem GetRemoteId(string remoteId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // SingleOrDefault returns null when no row matches and throws
                // InvalidOperationException when the procedure returns more than one row.
                var list = conn.Query<RemoteIdItem>("RemoteID_RetrieveItem", new
                {
                    remoteId = remoteId
                }, buffered: true, commandType: CommandType.StoredProcedure).SingleOrDefault();
                return list;
            }
        }

        public void AddRemoteId(string remoteId, string description)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("FC_RemoteID_Insert", new
                {
                    remoteId = remoteId,
                    description = description
                }, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Sends the old and new remote ID and description as four named parameters; Dapper binds
        /// stored-procedure parameters by name, so the argument order here does not matter, only
        /// the names do.
        /// </summary>
        public void UpdateRemoteId(string oldRemoteId, string remoteId, string oldDescription, string description)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("FC_RemoteID_Update", new
                {
                    remoteId = remoteId,
                    description = description,
                    oldRemoteId = oldRemoteId,
                    oldDescription = oldDescription
                }, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Changes only the description, with the remote ID passed to the procedure alongside it.
        /// </summary>
        public void UpdateRemoteIdDescription(string remoteId, string description)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("RemoteID_UpdateDescription", new
                {
                    remoteId = remoteId,
                    description = description
                }, commandType: CommandType.StoredProcedure);
            }
        }

        public void DeleteRemoteId(string remoteId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("FC_RemoteID_Delete", new
                {
                    remoteId = remoteId
                }, commandType: CommandType.StoredProcedure);
            }
        }

        #region SpeedDial Management
        public List<SpeedDialMasterItem> RetrieveSpeedDialMaster()
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                var list = conn.Query<SpeedDialMasterItem>("SpeedDial_RetrieveMaster", buffered: true,
                    commandType: CommandType.StoredProcedure).ToList();
                return list;
            }
        }




        public List<SpeedDialItem> RetrieveSpeedDialItems(int speedDialMasterId, string hospitalId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // The master ID is sent under the name SpeedDialMasterId and the hospital under
                // hospitalId, and both must match the procedure's parameter names.
                var list = conn.Query<SpeedDialItem>("SpeedDial_GetItems", new
                {
                    SpeedDialMasterId = speedDialMasterId,
                    hospitalId
                }, buffered: true, commandType: CommandType.StoredProcedure).ToList();
                return list;
            }
        }

        public List<SpeedDialItem> RetrieveSpeedDialItemsForNumber(string faxNumber, string hospitalId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                var list = conn.Query<SpeedDialItem>("SpeedDial_GetItemsByNumber", new
                {
                    faxNumber,
                    hospitalId
                }, buffered: true, commandType: CommandType.StoredProcedure).ToList();
                return list;
            }
        }

        public void DeleteSpeedDialItem(int uniqueKey)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // Removes a single item by its key; master rows are removed separately by
                // DeleteSpeedDialMaster.
                conn.Execute("SpeedDial_DeleteItem", new
                {
                    uniqueKey
                }, commandType: CommandType.StoredProcedure);
            }
        }

        public void DeleteSpeedDialMaster(int dialID)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("SpeedDial_DeleteMasterItem", new
                {
                    dialID
                }, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Lets the dial ID itself change: where_dialID carries the current ID and dialID the new
        /// one, so currentDialId 5 and updatedDialId 7 send where_dialID = 5 and dialID = 7.
        /// </summary>
        public void UpdateSpeedMaster(int currentDialId, int updatedDialId, string updatedDescription)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("SpeedDial_UpdateMaster", new
                {
                    dialID = updatedDialId,
                    where_dialID = currentDialId,
                    description = updatedDescription
                }, commandType: CommandType.StoredProcedure);
            }
        }

        public void AddSpeedMaster(int dialId, string description)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("SpeedDial_MasterCreate", new
                {
                    dialID = dialId,
                    description
                }, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// DateAdded is taken from DateTime.Now, which is the local clock of the machine running
        /// this code, not the database server's clock.
        /// </summary>
        public void AddSpeedItem(int dialId, string fax, string description, string hospitalId, string userId, int serverId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("SpeedDial_ItemCreate", new
                {
                    DialId = dialId,
                    faxNumber = fax,
                    Description = description,
                    DateAdded = DateTime.Now,
                    UserID_Added = userId,
                    ServerID = serverId,
                    HospitalId = hospitalId
                }, commandType: CommandType.StoredProcedure);
            }
        }
        /// <summary>
        /// Calls the same procedure as AddSpeedItem but leaves out the HospitalId parameter
        /// entirely rather than sending it as null.
        /// </summary>
        public void AddSpeedItemLegacy(int dialId, string fax, string description, string userId, int serverId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("SpeedDial_ItemCreate", new
                {
                    DialId = dialId,
                    faxNumber = fax,
                    Description = description,
                    DateAdded = DateTime.Now,
                    UserID_Added = userId,
                    ServerID = serverId
                }, commandType: CommandType.StoredProcedure);
            }
        }
        /// <summary>
        /// Finds the item by UniqueKey; the dial and hospital are not sent, so they cannot be
        /// changed through this call.
        /// </summary>
        public void UpdateSpeedItem(int uniqueKey, string fax, string description, string userId, int serverId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("SpeedDial_ItemUpdate", new
                {
                    faxNumber = fax,
                    Description = description,
                    LastUpdated = DateTime.Now,
                    UserID_Updated = userId,
                    ServerID = serverId,
                    UniqueKey = uniqueKey
                }, commandType: CommandType.StoredProcedure);
            }
        }
        #endregion

        #region PatientInsurance
        /// <summary>
        /// Takes no filter, so it returns every row the procedure yields.
        /// </summary>
        public List<PatientInsuranceItem> GetInsuranceList()
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                var list = conn.Query<PatientInsuranceItem>("PatientInsuranceValues_Retrieve",
                    buffered: true, commandType: CommandType.StoredProcedure).ToList();
                return list;
            }
        }

        public void DeleteInsuranceValue(int valueId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("PatientInsuranceValues_Delete", new
                {
                    ValueID = valueId
                }, commandType: CommandType.StoredProcedure);
            }
        }
        /// <summary>
        /// Makes one insert call per provider, each on its own connection and with no shared
        /// transaction. An empty array returns 0. If one call throws, the inserts already made stay
        /// in place and the exception propagates without a count. A null array, or a null name in
        /// it, throws before any call is made for that entry.
        /// </summary>
        public int AddInsuranceProviders(string[] providers, bool addToAll, string hospitals, string departments, string teams)
        {
            int providersAdded = 0;
            foreach (var providerName in providers)
            {
                string name;   //Truncate provider names in case they are too long
                // Any name longer than 50 characters is cut to its first 50, so a 62-character
                // name is stored as its first 50 characters; shorter names pass through unchanged.
                if (providerName.Length > 50)
                    name = providerName.Substring(0, 50);
                else
                    name = providerName;
                var parms = new DynamicParameters();
                // AnsiString sends the value as a non-Unicode varchar parameter.
                parms.Add("InsCompName", name, DbType.AnsiString, ParameterDirection.Input);
                // With addToAll set, the hospitals, departments and teams strings are ignored and
                // all three scopes get the "!ALL" marker.
                if (addToAll)
                {
                    parms.Add("HospitalID", "!ALL", DbType.AnsiString, ParameterDirection.Input);
                    parms.Add("DepartmentID", "!ALL", DbType.AnsiString, ParameterDirection.Input);
                    parms.Add("TeamID", "!ALL", DbType.AnsiString, ParameterDirection.Input);
                }
                else
                {
                    // A null or empty scope is left out rather than sent as null, so hospitals
                    // "H1" with empty departments and null teams sends only InsCompName and
                    // HospitalID.
                    if (!string.IsNullOrEmpty(hospitals))
                        parms.Add("HospitalID", hospitals, DbType.AnsiString, ParameterDirection.Input);
                    if (!string.IsNullOrEmpty(departments))
                        parms.Add("DepartmentID", departments, DbType.AnsiString, ParameterDirection.Input);
                    if (!string.IsNullOrEmpty(teams))
                        parms.Add("TeamID", teams, DbType.AnsiString, ParameterDirection.Input);
                }

                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    conn.Execute("PatientInsuranceValues_Insert", parms, commandType: CommandType.StoredProcedure);
                }
                // The count goes up only after Execute returns, so on normal completion it equals
                // the number of providers.
                providersAdded += 1;
            }
            return providersAdded;
        }

        #endregion
        public void SetupOldUserSession(string userId, Guid sessionId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // Passes the user ID and session GUID to the procedure in a single call; nothing
                // is read back.
                conn.Execute("RHASession_Set", new
                {
                    userId,
                    sessionId
                }, commandType: CommandType.StoredProcedure);
            }
        }

        public bool IsImageAgentComplete(int trackingNumber)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // Without a type argument, Dapper returns each row as a dynamic object whose
                // members are the column names; SingleOrDefault gives null for no row and throws
                // for more than one.
                dynamic result = conn.Query("Interproc_IsImageAgentComplete", new
                {
                    T001_ID = trackingNumber
                }, buffered: true, commandType: CommandType.StoredProcedure).SingleOrDefault();
                if (result == null) return false;
                // Both columns must equal 1, so Closed = 1 with Result = 0 gives false, as does a
                // missing row.
                if (result.Closed == 1 && result.Result == 1) return true;
                return false;
            }
        }
        internal List<DnisItem> GetDnisTeams()
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // The empty anonymous object means the procedure gets no parameters.
                var list = conn.Query<DnisItem>("Fax_GetDnisTeams", new
                {
                }, buffered: true, commandType: CommandType.StoredProcedure).ToList();
                return list;
            }
        }

        public List<BlackListItem> GetBlacklistItemsByType(BlacklistType blacklistType)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // The enum goes to the procedure as its numeric value, not its name.
                var list = conn.Query<BlackListItem>("FC_Blacklist_RetrieveByType", new
                {
                    BlacklistType = (int)blacklistType
                }, buffered: true, commandType: CommandType.StoredProcedure).ToList();
                return list;
            }
        }

        public List<BlackListItem> GetBlacklistItemsByFaxNumber(string faxNumber)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                var list = conn.Query<BlackListItem>("FC_Blacklist_RetrieveByNumber", new
                {
                    FaxNumber = faxNumber
                }, buffered: true, commandType: CommandType.StoredProcedure).ToList();
                return list;
            }
        }

        public void AddBlacklistEntry(string faxNumber, BlacklistType blacklistType, string userId)
        {
            // Runs first, on its own connection, so the type row exists before the entry is
            // written; the two steps are not in one transaction.
            CheckBlacklistTypes(blacklistType);

            // If a row with the same fax number and type exists, it is updated with the submitting
            // user and the database server's current time from getdate(); otherwise a new row is
            // inserted with only the fax number, type and user. The table is named with its
            // database and schema, unlike the unqualified name in CheckBlacklistTypes, which
            // resolves against the connection's default database.
            string query = @"
				IF EXISTS (SELECT [FaxNumber] FROM [AldaVo].[dbo].[FC_Blacklist] WHERE [FaxNumber] = @FaxNumber and
                        [BlacklistTypeID] = @BlacklistTypeID)
				BEGIN
					UPDATE [AldaVo].[dbo].[FC_Blacklist]
					SET [FaxNumber] = @FaxNumber
						,[BlacklistTypeID] = @BlacklistTypeID
						,[UserID_LastUpdated] = @UserID_Submitted
						,[DateLastModified] = getdate()
					WHERE
						[FaxNumber] = @FaxNumber and
						[BlacklistTypeID] = @BlacklistTypeID
				END
				ELSE
				BEGIN
					INSERT INTO [AldaVo].[dbo].[FC_Blacklist]
						   ([FaxNumber]
						   ,[BlacklistTypeID]
						   ,[UserID_LastUpdated]
						  )
					 VALUES
						   (@FaxNumber
						   ,@BlacklistTypeID
						   ,@UserID_Submitted
						   )

				END";

            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute(query, new
                {
                    FaxNumber = faxNumber,
                    BlacklistTypeID = (int)blacklistType,
                    UserID_Submitted = userId
                }, commandType: CommandType.Text);
            }
        }

        /// <summary>
        /// Inserts a type row named by the enum's ToString when no row has the enum's numeric ID; a
        /// value not defined in the enum is stored with its number as the name, and an existing row
        /// is left unchanged even if its name differs.
        /// </summary>
        private void CheckBlacklistTypes(BlacklistType blacklistType)
        {
            int blacklistInt = (int)blacklistType;

            // COUNT(1) decides whether the insert runs, so calling this again for the same type
            // adds nothing.
            string query = @"
                DECLARE @BlackListTypeCount smallint

                SET @BlackListTypeCount = (SELECT COUNT(1) FROM [FC_BlacklistTypes] WHERE [BlacklistTypeID] = @BlacklistTypeID)

                IF @BlackListTypeCount = 0
                BEGIN
	                INSERT INTO [FC_BlacklistTypes]
			                   ([BlacklistTypeID]
			                   ,[BlacklistTypeName]
			                   )
		                 VALUES
			                   (@BlacklistTypeID
			                   ,@BlacklistTypeName
			                  )
                END";

            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute(query, new
                {
                    BlacklistTypeID = blacklistInt,
                    BlacklistTypeName = blacklistType.ToString()
                }, commandType: CommandType.Text);
            }
        }

        /// <summary>
        /// Removes only the row matching both fax number and type, so the same number stays listed
        /// under other types. A missing row just affects zero rows, and the type row in
        /// FC_BlacklistTypes is kept.
        /// </summary>
        public void DeleteBlacklistEntry(string faxNumber, BlacklistType blacklistType)
        {
            string query = @"DELETE FROM [AldaVo].[dbo].[FC_Blacklist]
				            WHERE FaxNumber = @FaxNumber
				            AND BlacklistTypeID = @BlacklistTypeID";

            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // The affected-row count returned by Execute is discarded, so the caller cannot
                // tell whether anything was deleted.
                conn.Execute(query, new
                {
                    FaxNumber = faxNumber,
                    BlacklistTypeID = (int)blacklistType
                }, commandType: CommandType.Text);
            }
        }

    }


}
