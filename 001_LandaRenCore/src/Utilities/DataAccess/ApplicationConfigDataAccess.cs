/*
 * Reads, writes and deletes application settings keyed by application code and setting name
 * through stored procedures, opening a new connection for each call. The connection string is
 * sanitized once in the constructor and reused. GetSettingValue differs from
 * GetSettingValueWithoutUpdate only by writing the caller's value back when the stored one is
 * missing. GetAndSetValue leaves any defaulting to its stored procedure.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;

namespace LandaRen.Core.Utilities.DataAccess
{
	internal class ApplicationConfigDataAccess
	{
		public ApplicationConfigDataAccess(string connectionString)
		{
			ConnectionString = connectionString.SanitizeConnectionString();
		}

		#region private properties
		private string ConnectionString { get; }
		#endregion

		#region public methods
		/// <summary>
		/// If setting value does not exist, insert into database with the passed in existing value
		/// </summary>
		public string GetSettingValue(ApplicationConfigTypes applicationCode, string settingName, string existingValue)
		{
			using var connection = new SqlConnection(this.ConnectionString);
			// FirstOrDefault returns null when the procedure yields no rows, and the check below
			// treats that like an empty value.
			var value = connection.Query<string>("ApplicationConfig_GetSettingValue", new { @ApplicationCode = applicationCode, @SettingName = settingName }, commandType: CommandType.StoredProcedure).FirstOrDefault();
			if (string.IsNullOrEmpty(value))
			{
				value = existingValue;
				// Writes through ApplicationConfig_InsertOrUpdate on a second connection so a
				// later call finds the value; if existingValue is itself null or empty, the write
				// repeats on every call.
				this.UpdateSettingValue(applicationCode, settingName, value);
			}
			return value;
		}

		public string GetAndSetValue(ApplicationConfigTypes applicationCode, string settingName, string defaultValue)
		{
			using var connection = new SqlConnection(this.ConnectionString);
			// The default value is sent to the procedure, and whatever it returns, null when there
			// is no row, is passed back unchanged.
			return connection.Query<string>("ApplicationConfig_GetAndSetValue", new { @ApplicationCode = applicationCode, @SettingName = settingName, @DefaultValue = defaultValue }, commandType: CommandType.StoredProcedure).FirstOrDefault();
		}

		public string GetSettingValueWithoutUpdate(ApplicationConfigTypes applicationCode, string settingName)
		{
			using var connection = new SqlConnection(this.ConnectionString);
			return connection.Query<string>("ApplicationConfig_GetSettingValue", new { @ApplicationCode = applicationCode, @SettingName = settingName }, commandType: CommandType.StoredProcedure).FirstOrDefault();
		}

		public void UpdateSettingValue(ApplicationConfigTypes applicationCode, string settingName, string settingValue)
		{
			using var connection = new SqlConnection(this.ConnectionString);
			// The application code is sent as its integer value here and in DeleteSetting.
			connection.Execute("ApplicationConfig_InsertOrUpdate", new { @ApplicationCode = (int)applicationCode, @SettingName = settingName, @SettingValue = settingValue }, commandType: CommandType.StoredProcedure);
		}

		public void DeleteSetting(ApplicationConfigTypes applicationCode, string settingName)
		{
			using var connection = new SqlConnection(this.ConnectionString);
			connection.Execute("ApplicationConfig_DeleteSetting", new { @ApplicationCode = (int)applicationCode, @SettingName = settingName }, commandType: CommandType.StoredProcedure);
		}
		#endregion

		public List<ApplicationConfigSetting> GetAllSettingsForApplication(ApplicationConfigTypes applicationCode)
		{
			using var connection = new SqlConnection(this.ConnectionString);
			connection.Open();
			return connection.Query<ApplicationConfigSetting>("ApplicationConfig_GetAllSettingsForApplication", new { @ApplicationCode = applicationCode }, commandType: CommandType.StoredProcedure).ToList();
		}
	}
}
