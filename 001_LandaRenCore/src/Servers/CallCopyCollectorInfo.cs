/*
 * Wraps CallCopyCollectorDataAccess so callers can read, insert, update and delete collector
 * records and run connectivity checks with one stored connection string. Every instance method
 * builds a fresh data access object from ConnectionString, so a change to the property affects
 * later calls. The two static builders assemble a SQL Server connection string for a collector's
 * own Recorder database.
 */
using System.Collections.Generic;
using LandaRen.Core.Servers.DataAccess;

namespace LandaRen.Core.Servers
{
	public class CallCopyCollectorInfo
	{
		public string ConnectionString { get; set; }
		
		public CallCopyCollectorInfo(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public CallCopyCollector GetCollector(int collectorID)
		{
			var callCopyCollector = new CallCopyCollectorDataAccess(ConnectionString);
			return callCopyCollector.GetCollector(collectorID);
		}

		public List<CallCopyCollector> GetCollectors()
		{
			var callCopyCollector = (new CallCopyCollectorDataAccess(ConnectionString));
			return callCopyCollector.GetCollectors();
		}

		public void DeleteNode(int collectorID)
		{
			var callCopyCollector = (new CallCopyCollectorDataAccess(ConnectionString));
			callCopyCollector.DeleteCollector(collectorID);
		}

		public void UpdateCollectorInfo(CallCopyCollector collector)
		{
			var callCopyCollector = new CallCopyCollectorDataAccess(ConnectionString);
			callCopyCollector.UpdateCollectorInfo(collector);
		}

		public void InsertCollector(CallCopyCollector collector)
		{
			var callCopyCollector = new CallCopyCollectorDataAccess(ConnectionString);
			callCopyCollector.InsertCollector(collector);
		}

		public bool DoesCallCopyCollectorsExist()
		{
			var callCopyCollector = new CallCopyCollectorDataAccess(ConnectionString);
			return callCopyCollector.DoesCallCopyCollectorsExistOnAldavo();
		}

		public bool DoesConnectionToRecordingsTableWork()
		{
			var callCopyCollector = new CallCopyCollectorDataAccess(ConnectionString);
			return callCopyCollector.DoesConnectionToRecordingsTableWork();
		}

		public static string BuildConnectionString(CallCopyCollector collector)
		{
			var connectionString = "server=" + collector.NonNatdIp;
			// The backslash and instance name are added only when SQLInstance is non-empty, so a
			// default instance is addressed by host alone.
			if (string.IsNullOrEmpty(collector.SQLInstance) == false)
				connectionString = connectionString + @"\" + collector.SQLInstance;
			
			if (string.IsNullOrEmpty(collector.SQLPort.ToString()) == false)
				connectionString += $",{collector.SQLPort}";
			else
				connectionString += ",1433";

			// Field values are concatenated as they stand; the database name is fixed.
			connectionString = connectionString + ";database=Recorder" + ";User Id=" + collector.SQLUserID + ";Password=" + collector.SQLPassword + ";";
			return connectionString;
		}

		public static string BuildConnectionStringLegacy(CallCopyCollector collector)
		{
			// Same layout as BuildConnectionString, but the server host comes from IPAddress
			// instead of NonNatdIp.
			var connectionString = "server=" + collector.IPAddress;
			if (string.IsNullOrEmpty(collector.SQLInstance) == false)
				connectionString = connectionString + @"\" + collector.SQLInstance;
			
			if (string.IsNullOrEmpty(collector.SQLPort.ToString()) == false)
				connectionString += $",{collector.SQLPort}";
			else
				connectionString += ",1433";

			connectionString = connectionString + ";database=Recorder" + ";User Id=" + collector.SQLUserID + ";Password=" + collector.SQLPassword + ";";
			return connectionString;
		}
	}
}
