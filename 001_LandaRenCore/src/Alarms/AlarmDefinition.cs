namespace LandaRen.Core.Alarms
{
    using System;
    using System.Collections.Generic;
    using LandaRen.Core.Alarms.DataAccess;

    /// <summary>
    /// This class represents the alarm definition stored in the [dbo].[AlarmDefinitions] table.
    /// </summary>
    public class AlarmDefinition
    {
        #region Public Properties
        /// <summary>
        /// Identifies the row in [dbo].[AlarmDefinitions]; AlarmExists, the threshold and
        /// active-flag methods and AlarmParameter.AlarmGuid all key on this value rather than on
        /// AlarmID.
        /// </summary>
        public Guid AlarmGuid { get; set; }

        /// <summary>
        /// Stored as its integer value, so reordering or renumbering AlarmTypes members changes
        /// what existing rows mean when LoadDefinitionFromRow casts them back.
        /// </summary>
        public AlarmTypes AlarmType { get; set; }

        public string AlarmID { get; set; }

        public string AlarmSource { get; set; }

        public string AlarmMessage { get; set; }

        /// <summary>
        /// Holds the query ExecuteSQLAlarmScript runs as raw text; it is expected to return a
        /// single integer count.
        /// </summary>
        public string SQLScript { get; set; }

        /// <summary>
        /// Loaded as 0 when the column is NULL, so a zero here cannot tell "no threshold" apart
        /// from a threshold of zero.
        /// </summary>
        public int ThresholdValue { get; set; }

        public bool SupportsParameters { get; set; }

        /// <summary>
        /// A NULL column is loaded as false, so an alarm with no stored flag counts as inactive.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// LoadDefinitionFromRow never sets this, so definitions read from the database carry null
        /// here until parameters are loaded separately through AlarmParameter.GetAlarmParameters.
        /// </summary>
        public List<AlarmParameter> AlarmParameters { get; set; }
        #endregion

        #region Public Static Methods
        /// <summary>
        /// This method logs the Last Updated date and time for the given Alarm Type and Server ID passed in.
        /// </summary>
        /// <param name="alarmType">The Alarm Type whose Last Updated date will be updated.</param>
        /// <param name="serverID">The Server Id (as an integer) whose Last Updated date will be updated.</param>
        /// <param name="dateUpdated">The date the record was updated on.</param>
        /// <param name="connectionString">The database connection string to use for the database transactions.</param>
        public static void LogUpdate(AlarmTypes alarmType, int serverID, DateTime dateUpdated, string connectionString)
        {
            // Passes through unchanged; the per-server record is written by the Alarms_LogUpdate
            // procedure, keyed on alarm type and server id.
            AlarmsDataAccess.LogUpdate(alarmType, serverID, dateUpdated, connectionString);
        }

        /// <summary>
        /// This method saves the given alarm definition using an insert procedure unless it is a library alarm that already exists.
        /// </summary>
        /// <param name="alarmDefinition">The alarm definition object (with or without parameters) to be saved to the [dbo].[AlarmDefinitions] table.</param>
        /// <param name="connectionString">The database connection string to use for the database transactions.</param>
        public static void SaveAlarmDefinition(AlarmDefinition alarmDefinition, string connectionString)
        {
            // Only Library and SQL alarms are ever saved; any other AlarmType value returns
            // without touching the database and without raising an error.
            switch (alarmDefinition.AlarmType)
            {
                // A Library alarm is inserted only the first time, so calling this on every start
                // leaves an existing row, including thresholds or active flags changed since, as
                // it is.
                case AlarmTypes.Library:
                    // The check and the insert use separate connections with no transaction around
                    // them, so two callers saving the same Guid at once can both see "not found".
                    if (!AlarmExists(alarmDefinition.AlarmGuid, connectionString))
                    {
                        AlarmsDataAccess.SaveAlarmDefinition(alarmDefinition, connectionString);
                    }

                    break;

                // SQL alarms go to the insert procedure on every call; whether a repeat call
                // duplicates or replaces the row depends on Alarms_SaveAlarmDefinition.
                case AlarmTypes.SQL:
                    AlarmsDataAccess.SaveAlarmDefinition(alarmDefinition, connectionString);
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// This method saves the given alarm definition using an updated procedure.
        /// This is specifically for updating alarm definitions when new application builds are deployed.
        /// </summary>
        /// <param name="alarmDefinition">The alarm definition object to be updated in the [dbo].[AlarmDefinitions] table.</param>
        /// <param name="connectionString">The database connection string to use for the database transactions.</param>
        public static void SaveAlarmDefinitionViaUpdate(AlarmDefinition alarmDefinition, string connectionString)
        {
            // Only SQL alarms are refreshed through the update procedure; Library alarms and every
            // other type are ignored silently.
            if (alarmDefinition.AlarmType == AlarmTypes.SQL)
            {
                AlarmsDataAccess.SaveAlarmDefinitionViaUpdate(alarmDefinition, connectionString);
            }
        }

        /// <summary>
        /// This function determines if a given alarm definition exists in the [dbo].[AlarmDefinitions] table.
        /// </summary>
        /// <param name="alarmGuid">The Alarm Guid number, like: "{ea4b75e7-94c0-4677-bee0-e71f9f5cdaf3}".</param>
        /// <param name="connectionstring">The database connection string to use for the database transactions.</param>
        /// <returns>Returns true when the Alarm exists in the [dbo].[AlarmDefinitions] table.</returns>
        public static bool AlarmExists(Guid alarmGuid, string connectionstring)
        {
            // Comes back true when the procedure's count is above zero; it throws unless the
            // procedure returns exactly one row.
            return AlarmsDataAccess.AlarmExists(alarmGuid, connectionstring);
        }

        /// <summary>
        /// This function returns the current alarm threshold value from the [dbo].[AlarmDefinitions] table.
        /// </summary>
        /// <param name="alarmGuid">The Alarm Guid number, like: "{ea4b75e7-94c0-4677-bee0-e71f9f5cdaf3}".</param>
        /// <param name="connectionstring">The database connection string to use for the database transactions.</param>
        /// <returns>Returns the alarm threshold as an integer.</returns>
        public static int GetAlarmThresholdValue(Guid alarmGuid, string connectionstring)
        {
            // The underlying query uses Single(), so an unknown Guid with no row raises an
            // exception instead of returning 0.
            return AlarmsDataAccess.GetAlarmThresholdValue(alarmGuid, connectionstring);
        }

        /// <summary>
        /// This function returns the current alarm is active status from the [dbo].[AlarmDefinitions] table.
        /// </summary>
        /// <param name="alarmGuid">The Alarm Guid number, like: "{ea4b75e7-94c0-4677-bee0-e71f9f5cdaf3}".</param>
        /// <param name="connectionstring">The database connection string to use for the database transactions.</param>
        /// <returns>Returns true when the alarm is set to Active.</returns>
        public static bool GetAlarmIsActiveStatus(Guid alarmGuid, string connectionstring)
        {
            // The underlying query uses Single(), so an unknown Guid raises an exception rather
            // than returning false.
            return AlarmsDataAccess.GetAlarmIsActiveStatus(alarmGuid, connectionstring);
        }

        /// <summary>
        /// Updates the alarm threshold in the given connection string.
        /// </summary>
        /// <param name="alarmGuid">The Alarm Guid number, like: "{ea4b75e7-94c0-4677-bee0-e71f9f5cdaf3}".</param>
        /// <param name="thresholdValue">The threshold value passed in as an integer.</param>
        /// <param name="connectionstring">The database connection string to use for the database updating transactions.</param>
        public static void UpdateAlarmThresholdValue(Guid alarmGuid, int thresholdValue, string connectionstring)
        {
            AlarmsDataAccess.UpdateAlarmThresholdValue(alarmGuid, thresholdValue, connectionstring);
        }

        /// <summary>
        /// Updates the IsActive field for the Alarm in the given connection string.
        /// </summary>
        /// <param name="alarmGuid">The Alarm Guid number, like: "{ea4b75e7-94c0-4677-bee0-e71f9f5cdaf3}".</param>
        /// <param name="isActive">The Is Active status passed in as a boolean.</param>
        /// <param name="connectionstring">The database connection string to use for the database updating transactions.</param>
        public static void UpdateAlarmIsActiveStatus(Guid alarmGuid, bool isActive, string connectionstring)
        {
            AlarmsDataAccess.UpdateAlarmIsActiveStatus(alarmGuid, isActive, connectionstring);
        }

        /// <summary>
        /// This function returns a list of alarms from the [dbo].[AlarmDefinitions] table by the alarm type.
        /// </summary>
        /// <param name="alarmType">The Alarm Type (as a member of the AlarmTypes enumerator) used to get a list of alarms.</param>
        /// <param name="connectionstring">The database connection string to use for the database query transactions.</param>
        /// <returns>Returns a list of Alarm Definitions as objects.</returns>
        public static List<AlarmDefinition> GetAlarmDefinitionsByType(AlarmTypes alarmType, string connectionstring)
        {
            // An empty list is returned when the type has no rows; the result is never null.
            List<AlarmDefinition> alarmDefinitions = new List<AlarmDefinition>();

            // The typed table is disposed once rows are copied into AlarmDefinition objects, so no
            // row object may be kept past this block.
            using (AlarmsDataSet.AlarmDefinitionsDataTable dt = AlarmsDataAccess.GetAlarmDefinitionsByType(alarmType, connectionstring))
            {
                foreach (AlarmsDataSet.AlarmDefinitionsRow row in dt)
                {
                    var alarmDefinition = LoadDefinitionFromRow(row);

                    if (alarmDefinition != null)
                    {
                        alarmDefinitions.Add(alarmDefinition);
                    }
                }
            }

            return alarmDefinitions;
        }

        /// <summary>
        /// This function returns a list of ACTIVE alarms from the [dbo].[AlarmDefinitions] table by the alarm type.
        /// </summary>
        /// <param name="alarmType">The Alarm Type (as a member of the AlarmTypes enumerator) used to get a list of alarms.</param>
        /// <param name="connectionstring">The database connection string to use for the database query transactions.</param>
        /// <returns>Returns a list of Alarm Definitions as objects.</returns>
        public static List<AlarmDefinition> GetActiveAlarmDefinitionsByType(AlarmTypes alarmType, string connectionstring)
        {
            // Same as GetAlarmDefinitionsByType, but the active filter is applied inside the
            // Alarms_GetActiveAlarmDefinitionsByType procedure, not here.
            List<AlarmDefinition> alarmDefinitions = new List<AlarmDefinition>();

            using (AlarmsDataSet.AlarmDefinitionsDataTable dt = AlarmsDataAccess.GetActiveAlarmDefinitionsByType(alarmType, connectionstring))
            {
                foreach (AlarmsDataSet.AlarmDefinitionsRow row in dt)
                {
                    var alarmDefinition = LoadDefinitionFromRow(row);

                    if (alarmDefinition != null)
                    {
                        alarmDefinitions.Add(alarmDefinition);
                    }
                }
            }

            return alarmDefinitions;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Loads an alarm definition object from the given "AlarmsDataSet.AlarmDefinitionsRow" object.
        /// </summary>
        /// <param name="row">The "AlarmsDataSet.AlarmDefinitionsRow" record to build the "AlarmDefinition" object from.</param>
        /// <returns>Returns an "AlarmDefinition" object with the data from the "AlarmsDataSet.AlarmDefinitionsRow" object passed in.</returns>
        private static AlarmDefinition LoadDefinitionFromRow(AlarmsDataSet.AlarmDefinitionsRow row)
        {
            if (row == null)
            {
                return null;
            }

            // Nullable columns are given defaults (empty string, 0, false) so callers never have
            // to check for DBNull; AlarmGuid, AlarmType, AlarmID and AlarmSource are read directly
            // and are expected to be non-null.
            AlarmDefinition alarmDefinition = new AlarmDefinition
            {
                AlarmGuid = row.AlarmGuid,
                AlarmType = (AlarmTypes)row.AlarmType,
                AlarmID = row.AlarmID,
                AlarmSource = row.AlarmSource,
                AlarmMessage = (row.IsAlarmMessageNull()) ? String.Empty : row.AlarmMessage,
                SQLScript = (row.IsSQLScriptNull()) ? String.Empty : row.SQLScript,
                ThresholdValue = (row.IsThresholdValueNull()) ? (int)0 : row.ThresholdValue,
                SupportsParameters = (!row.IsSupportsParametersNull()) && row.SupportsParameters,
                IsActive = (!row.IsIsActiveNull()) && row.IsActive
            };

            return alarmDefinition;
        }
        #endregion
    }
}
