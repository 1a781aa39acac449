using System.Data.SqlClient;
using System.Linq;
using Dapper;
using LandaRen.Core.Utilities;

namespace Trace.Common.Credentials
{
    /// <summary>
    /// A user name and password kept in the database for one outside service.
    /// </summary>
    public class Credential
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Reads the stored credential of an outside service (RabbitMQ, the Trace API, ...) by its
    /// CredentialType from the database the connection string names.
    /// </summary>
    public class Credentials
    {
        private readonly string _connectionString;

        public Credentials(string connectionString)
        {
            _connectionString = connectionString.SanitizeConnectionString();
        }

        /// <summary>
        /// Returns null when no credential of that type is stored.
        /// </summary>
        public Credential GetCredential(CredentialType credentialType)
        {
            const string query = "SELECT UserName, Password FROM Credentials WHERE CredentialTypeId = @CredentialTypeId";
            using (var conn = new SqlConnection(_connectionString))
            {
                return conn.Query<Credential>(query, new { CredentialTypeId = (int)credentialType }).FirstOrDefault();
            }
        }
    }
}
