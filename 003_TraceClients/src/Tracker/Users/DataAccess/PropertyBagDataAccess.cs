/*
 * Stores and reads per-user property values, keyed by an integer property name and a user ID,
 * through stored procedures; each value is either text or binary. The text and binary forms of
 * create and update call the same procedure and differ only in whether TextValue or BinaryValue is
 * sent. Create and update are separate calls, so the caller chooses which applies. A final method
 * uses inline SQL to write the row shared by no user, team or hospital.
 */
using System.Linq;
using Dapper;
using System.Data.SqlClient;
using System.Data;
using LandaRen.Core.Utilities;
using System.Threading.Tasks;

namespace Trace.Clients.Tracker.Users.DataAccess
{
    internal class PropertyBagDataAccess
    {

        public PropertyBagDataAccess(string connectionString)
        {
            ConnectionString = connectionString.SanitizeConnectionString();
        }
        public string ConnectionString { get; set; }

        public string GetTextValueForUser(int propertyName, string userId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // SingleOrDefault gives null when the user has no such property and throws if the
                // procedure returns more than one row.
                return conn.Query<string>("TrackerPropertyBag_RetrieveTextByUser",
                    new {PropertyName = propertyName, UserId = userId},
                    commandType: CommandType.StoredProcedure).SingleOrDefault();
            }
        }

        public byte[] GetBinaryValueForUser(int propertyName, string userId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<byte[]>("TrackerPropertyBag_RetrieveBinaryByUser",
                    new {PropertyName = propertyName, UserId = userId},
                    commandType: CommandType.StoredProcedure).SingleOrDefault();
            }
        }

        public void CreateTextValueForUser(int propertyName, string propertyValue, string userId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // Only the properties named here become parameters, so the procedure gets
                // TextValue and no BinaryValue; the binary create is the mirror case.
                conn.Execute("TrackerPropertyBag_Insert",
                    new {PropertyName = propertyName, UserId = userId, TextValue = propertyValue},
                    commandType: CommandType.StoredProcedure);
            }
        }

        public void CreateBinaryValueForUser(int propertyName, byte[] propertyValue, string userId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("TrackerPropertyBag_Insert",
                    new {PropertyName = propertyName, UserId = userId, BinaryValue = propertyValue},
                    commandType: CommandType.StoredProcedure);
            }
        }
        
        public void UpdateTextValueForUser(int propertyName, string propertyValue, string userId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // Sends TextValue alone, as the text create does; the binary update and its async
                // form send BinaryValue to the same procedure.
                conn.Execute("TrackerPropertyBag_UpdateByUser",
                    new {PropertyName = propertyName, UserId = userId, TextValue = propertyValue},
                    commandType: CommandType.StoredProcedure);
            }
        }
        
        public void UpdateBinaryValueForUser(int propertyName, byte[] propertyValue, string userId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("TrackerPropertyBag_UpdateByUser",
                    new {PropertyName = propertyName, UserId = userId, BinaryValue = propertyValue},
                    commandType: CommandType.StoredProcedure);
            }
        }

        public async Task UpdateBinaryValueForUserAsync(int propertyName, byte[] propertyValue, string userId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // Awaited inside the using so the connection is not disposed while the update
                // runs.
                await conn.ExecuteAsync("TrackerPropertyBag_UpdateByUser",
                    new {PropertyName = propertyName, UserId = userId, BinaryValue = propertyValue},
                    commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Takes the user ID first, unlike the other methods, which take the property name first.
        /// </summary>
        public void DeleteProperty(string userId, int propertyName)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("TrackerPropertyBag_DeleteUserProperty",
                    new {UserId = userId, PropertyName = propertyName},
                    commandType: CommandType.StoredProcedure);
            }
        }

        public string GetConcatenatedListOfProperties(int propertyName, string userId, string teamId,string hospitalId)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // The team and hospital IDs are sent along with the user; the result is one
                // string, or null when no row comes back.
                return conn.Query<string>("TrackerPropertyBag_RetrieveAnnotationTextStamps", new { PropertyName = propertyName, UserId = userId,TeamId = teamId,HospitalId = hospitalId },
                   commandType: CommandType.StoredProcedure).SingleOrDefault();

            }
        }

        public void UpdateTextValueServer(int propertyName, string text)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                // The table is named with its database, so this runs against Welderio whatever
                // database the connection string names.
                string sql =
                    "UPDATE Welderio.dbo.TrackerPropertyBag SET TextValue=@TextValue WHERE Name=@Name AND UserID IS NULL AND TeamID IS NULL AND HospitalID IS NULL";
                // The row updated is the one with no user, team or hospital; if none matches,
                // nothing changes and no error is raised.
                conn.Execute(sql, new { Name= propertyName, TextValue = text });
            }
        }
    }
}
