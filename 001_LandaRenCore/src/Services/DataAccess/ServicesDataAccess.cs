/*
 * Calls the service heartbeat stored procedures through Dapper, opening a new connection for each
 * call after passing the connection string through SanitizeConnectionString.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using LandaRen.Core.Utilities;

namespace LandaRen.Core.Services.DataAccess
{
	public static class ServicesDataAccess
	{
		public static bool IsServiceAlive(int serviceId, string serviceName, string machineName, string connectionString)
		{
			var scrubbedConnectionString = connectionString.SanitizeConnectionString();
			using var connection = new SqlConnection(scrubbedConnectionString);
			// SingleOrDefault yields false when the procedure returns no row and throws if it
			// returns more than one.
			var isAlive = connection.Query<bool>("Services_IsServiceAlive", new { @ServiceId  = serviceId, @ServiceName = serviceName, @MachineName = machineName}, commandType: CommandType.StoredProcedure).SingleOrDefault();
			return isAlive;
		}
		public static void UpdateHeartbeat(int serviceId, string machineName, string connectionString)
		{
			using var connection = new SqlConnection(connectionString.SanitizeConnectionString());
			// No result is read; only the procedure's side effect matters.
			connection.Execute("Services_UpdateHeartbeat", new {@ServiceId = serviceId, @MachineName = machineName}, commandType: CommandType.StoredProcedure);
		}
	}
}
