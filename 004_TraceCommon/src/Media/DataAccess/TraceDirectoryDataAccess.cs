/*
 * Looks up a server's standard directories through one stored procedure. It returns the track
 * number, archive, log and support file paths as a tuple.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using LandaRen.Core.Utilities;

namespace Trace.Common.Media.DataAccess
{
    class TraceDirectoryDataAccess
    {
		private string ConnectionString { get; set; }

		public TraceDirectoryDataAccess(string connection)
		{
			ConnectionString = connection.SanitizeConnectionString();
		}

		public (string trackNoDir, string archiveDir, string logDir, string supportFileDirectory) GetStandardPaths(int serverId)
		{
			using var connection = new SqlConnection(ConnectionString);
			var result = connection.Query("System_GetStandardPaths", new { ServerId = serverId }, commandType: CommandType.StoredProcedure).FirstOrDefault() as dynamic;

			// If the procedure returns no row, result is null and reading its members throws.
			return ((string)result.TrackNoDir, (string)result.ArchiveDir, (string)result.LogDir, (string)result.SupportFileDir);
		}
	}
}
