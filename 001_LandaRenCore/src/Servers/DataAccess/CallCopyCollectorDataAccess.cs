/*
 * Reads and writes rows of the CallCopyCollectors table with Dapper, and each method opens and
 * disposes its own SqlConnection built from the sanitized connection string. On insert and update
 * the password is encrypted in SQL with EncryptByPassPhrase, and reads decrypt it with the same
 * phrase. Two existence checks look in sys.objects for a user table in the connection's current
 * database. GetCollectors reads a fixed aldavo database and retries with fewer columns on failure,
 * while the other methods use whatever catalog the connection string names.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using LandaRen.Core.Utilities;

namespace LandaRen.Core.Servers.DataAccess
{
    internal class CallCopyCollectorDataAccess
    {
        #region Properties
        private string ConnectionString { get; set; }
        #endregion

        public CallCopyCollectorDataAccess(string connectionString)
        {
            // Sanitized once here, so every later connection in this class uses the same cleaned
            // value.
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        public bool DoesCallCopyCollectorsExistOnAldavo()
        {
            using (var sc = new SqlConnection(ConnectionString))
            {
                sc.Open();
                const string commandText = @"SELECT count(1) FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[CallCopyCollectors]') AND type in (N'U');";
                // The count is 0 or 1 because object_id is unique, and FirstOrDefault gives 0 when
                // no row comes back, so true means the table exists in the current database.
                var result = sc.Query<int>(commandText).FirstOrDefault();
                return result > 0;
            }
        }

        public bool DoesConnectionToRecordingsTableWork()
        {
            using (var sc = new SqlConnection(ConnectionString))
            {
                sc.Open();
                // This is the same sys.objects test for Recordings, so it proves the table exists
                // and the connection opens, not that its rows can be read.
                const string commandText = @"SELECT count(1) FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[Recordings]') AND type in (N'U');";
                var result = sc.Query<int>(commandText).FirstOrDefault();
                return result > 0;
            }
        }

        public void DeleteCollector(int collectorID)
        {
            using (var sc = new SqlConnection(ConnectionString))
            {
                // The table name is unqualified, so the row is removed from the connection's
                // current catalog; an unknown ID deletes nothing and raises no error.
                const string commandText =
                    @"DELETE FROM
							CallCopyCollectors						
						WHERE
							CollectorID = @CollectorID;";
                sc.Open();
                sc.Execute(commandText, new {CollectorID = collectorID});
            }
        }

        /// <summary>
        /// Get all the collectors.
        /// </summary>
        /// <returns></returns>
        public List<CallCopyCollector> GetCollectors()
        {
            //This command gets all of the columns to support porting the collectors to VTdb/Hub (aldavo/welderio)
            try
            {
                using (var sc = new SqlConnection(ConnectionString))
                {
                    sc.Open();
                    // ISNULL turns a NULL from DecryptByPassPhrase, as for a NULL stored value or
                    // a phrase that does not match, into an empty string, so SQLPassword is never
                    // null in the results.
                    const string sqlStoredProcedure=
                        @"SELECT  CollectorID
								,ServerName
								,IPAddress
								,SQLPort
								,SQLInstance
								,SQLUserID
								,ISNULL(CONVERT(VARCHAR(MAX),DecryptByPassPhrase('PASSPHRASE_PLACEHOLDER',[SQLPassword])),'') as SQLPassword
                                ,NonNatdIp
                                ,ApiPort
							FROM [aldavo].[dbo].[CallCopyCollectors]";

                    // Reads a fixed aldavo database whatever catalog the connection string names.
                    return sc.Query<CallCopyCollector>(sqlStoredProcedure).ToList();
                }
            }
            catch
            {
                // Any exception from the first query lands here. The retry is the same query
                // without NonNatdIp and ApiPort, so those stay null and ApiServerPortString yields
                // ":". An exception from the retry propagates.
                using (var sc = new SqlConnection(ConnectionString))
                {
                    sc.Open();
                    const string connectionString = @"SELECT  CollectorID
								,ServerName
								,IPAddress
								,SQLPort
								,SQLInstance
								,SQLUserID
								,ISNULL(CONVERT(VARCHAR(MAX),DecryptByPassPhrase('PASSPHRASE_PLACEHOLDER',[SQLPassword])),'') as SQLPassword
							FROM [aldavo].[dbo].[CallCopyCollectors]";

                    return sc.Query<CallCopyCollector>(connectionString).ToList();
                }
            }
        }
        
        public CallCopyCollector GetCollector(int collectorID)
        {
            using (var sc = new SqlConnection(ConnectionString))
            {
                sc.Open();
                const string sqlStoredProcedure =
                    @"SELECT  CollectorID
								,ServerName
								,IPAddress
								,SQLPort
								,SQLInstance
								,SQLUserID
								,ISNULL(CONVERT(VARCHAR(MAX),DecryptByPassPhrase('PASSPHRASE_PLACEHOLDER',[SQLPassword])),'') as SQLPassword  
                                ,NonNatdIp
                                ,ApiPort
							FROM 
								CallCopyCollectors
							WHERE
								CollectorID = @CollectorID";

                // Unlike GetCollectors, this reads the table in the connection's own catalog and
                // has no fallback; FirstOrDefault returns null when no row has the ID.
                return sc.Query<CallCopyCollector>(sqlStoredProcedure, new { CollectorID = collectorID }).FirstOrDefault();
            }
        }

        /// <summary>
        /// Update a collector server info
        /// </summary>
        /// <param name="collector"></param>
        public void UpdateCollectorInfo(CallCopyCollector collector)
        {
            using (var sc = new SqlConnection(ConnectionString))
            {
                // The password is encrypted inside the batch, so the plain text travels only as a
                // parameter and the stored column holds the varbinary result.
                string connectionString =
                    @"declare @SecretPhrase varchar(40)
						set @SecretPhrase = 'PASSPHRASE_PLACEHOLDER'

						declare @EncryptedValue varbinary(80)
						set @EncryptedValue = EncryptByPassPhrase(@SecretPhrase, @SQLPassword)

						UPDATE 
							CallCopyCollectors
						SET
							ServerName = @ServerName,
							IPAddress = @IPAddress,
							SQLPort = @SQLPort,
							SQLInstance = @SQLInstance,
							SQLUserID = @SQLUserID,
							SQLPassword = @EncryptedValue,
                            NonNatdIp = @NonNatdIp,
                            ApiPort = @ApiPort
						WHERE
							CollectorID = @CollectorID;";
                sc.Open();
                // SQLPassword must be non-null because it is trimmed. IsAnsi sends it as varchar,
                // which matches the VARCHAR conversion on read, so the decrypted text comes back
                // unchanged. If no row has this CollectorID, nothing is updated and no error is
                // raised.
                sc.Execute(connectionString, new {ServerName = collector.ServerName, IPAddress = collector.IPAddress, SQLPort = collector.SQLPort, SQLInstance = collector.SQLInstance, SQLUserID = collector.SQLUserID, SQLPassword = new DbString { Value = collector.SQLPassword.Trim(), IsAnsi = true }, CollectorID = collector.CollectorID, NonNatdIp = collector.NonNatdIp, ApiPort = collector.ApiPort});
            }
        }

        /// <summary>
        /// Insert a collector server info
        /// </summary>
        /// <param name="collector"></param>
        public void InsertCollector(CallCopyCollector collector)
        {
            using (var sc = new SqlConnection(ConnectionString))
            {
                // CollectorID comes from the caller rather than being generated here.
                string connectionString = @"DECLARE @SecretPhrase varchar(40)
							SET @SecretPhrase = 'PASSPHRASE_PLACEHOLDER'

							DECLARE @EncryptedValue varbinary(80)
							SET @EncryptedValue = EncryptByPassPhrase(@SecretPhrase, @SQLPassword)

							INSERT INTO 
								CallCopyCollectors(
									CollectorID,
									ServerName,
									IPAddress,
									SQLPort,
									SQLInstance,
									SQLUserID,
									SQLPassword
                                    ,NonNatdIp
                                    ,ApiPort)
							VALUES(
								@CollectorID,
								@ServerName,
								@IPAddress,
								@SQLPort,
								@SQLInstance,
								@SQLUserID,
								@EncryptedValue,
                                @NonNatdIp,
                                @ApiPort);";
                sc.Open();
                // The password goes through the same trim, varchar and encryption steps as
                // UpdateCollectorInfo, so GetCollector and GetCollectors can decrypt it back.
                sc.Execute(connectionString, new {CollectorId = collector.CollectorID, ServerName = collector.ServerName, IPAddress = collector.IPAddress, SQLPort = collector.SQLPort, SQLInstance = collector.SQLInstance, SQLUserId = collector.SQLUserID, SQLPassword = new DbString { Value = collector.SQLPassword.Trim(), IsAnsi = true },NonNatdIp=collector.NonNatdIp,ApiPort=collector.ApiPort});
            }
        }
    }
}
