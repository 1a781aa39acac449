/*
 * Tracks one service's liveness for failover. The constructor reads the
 * IS_SERVICE_FAILOVER_ENABLED setting once; while it is off, IsServiceAlive always returns false
 * and UpdateHeartbeat does nothing. Heartbeats are written through ServicesDataAccess at most once
 * per 30 seconds unless forced.
 */
using System;
using System.Diagnostics;
using LandaRen.Core.Services.DataAccess;
using LandaRen.Core.Utilities;

namespace LandaRen.Core.Services
{
	public class ServiceMonitor
	{
		private readonly string connectionString = null;
		private readonly ApplicationConfigTypes serviceId;
		private readonly string machineName;
		private DateTime timeStamp;

		public ServiceMonitor(ApplicationConfigTypes serviceid, string machinename, string connectionstring)
		{
			connectionString = connectionstring;
			serviceId = serviceid;
			this.machineName = machinename;

			// Because the clock starts at construction, the first unforced heartbeat is sent only
			// after 30 seconds.
			timeStamp = DateTime.Now;
			var appConfig              = new ApplicationConfig(connectionString);
			IsServiceFailoverEnabled = appConfig.GetSettingValue(ApplicationConfigTypes.AllServices, "IS_SERVICE_FAILOVER_ENABLED", "false").ToBool();
		}

		public bool IsServiceFailoverEnabled { get; set; }

		public bool IsServiceAlive()
		{
			if (!IsServiceFailoverEnabled)
				return false;

			return ServicesDataAccess.IsServiceAlive((int)serviceId, serviceId.ToString(), machineName, connectionString);
		}

		public void UpdateHeartbeat(bool overrideTickCheck = false)
		{
			if (!IsServiceFailoverEnabled)
				return;
			try
			{
				if ((DateTime.Now - timeStamp).TotalSeconds > 30 || overrideTickCheck)
				{
					ServicesDataAccess.UpdateHeartbeat((int)serviceId, machineName, connectionString);
					// The stamp moves only after a successful write, so a failed update is retried
					// on the next call.
					timeStamp = DateTime.Now;
				}
			}
			catch (Exception ex)
			{
				Log.LogException(ApplicationEnum.CoreLibrary, "ServiceMonitor.UpdateHeartbeat", "Error updating heartbeat", ex, TraceEventType.Error);
			}
		}
	}
}
