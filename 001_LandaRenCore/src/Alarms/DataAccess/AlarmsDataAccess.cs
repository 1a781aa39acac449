namespace LandaRen.Core.Alarms.DataAccess
{
    using Dapper;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Linq;
    using LandaRen.Core.Utilities;

    /// <summary>
    /// This class handles the connection and transactions with the Alarms database.
    /// </summary>
    public static class AlarmsDataAccess
    {
        /// <summary>
        /// This method logs the Last Updated date and time for the given Alarm Type and Server ID passed in.
        /// </summary>
        /// <param name="alarmType">The Alarm Type whose Last Updated date will be updated.</param>
        /// <param name="serverId">The Server Id (as an integer) whose Last Updated date will be updated.</param>
        /// <param name="dateUpdated">The date the record was updated on.</param>
        /// <param name="connectionString">The database connection string to use for the database transactions.</param>
        public static void LogUpdate(AlarmTypes alarmType, int serverId, DateTime dateUpdated, string connectionString)
        {
            // The enum is sent as its integer value to match the AlarmType column; every method
            // here opens its own short-lived connection, so calls never share a transaction.
            using (SqlConnection sqlConn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                sqlConn.Execute(
                    "Alarms_LogUpdate",
                    new
                    {
                        AlarmType = (int)alarmType,
                        ServerId = serverId,
                        DateUpdated = dateUpdated
                    },
                    commandType: CommandType.StoredProcedure
                );
            }
        }

        /// <summary>
        /// This method queries the [dbo].[AlarmDefinitions] table to return a list of alarms with only the given alarm type.
        /// </summary>
        /// <param name="alarmType">The enumerated alarm type, like: { Library = 0, SQL = 1 }.</param>
        /// <param name="connectionString">The database connection string of the database to query.</param>
        /// <returns>Returns an AlarmsDataSet.AlarmDefinitionsDataTable object.</returns>
        public static AlarmsDataSet.AlarmDefinitionsDataTable GetAlarmDefinitionsByType(AlarmTypes alarmType, string connectionString)
        {
            using (SqlConnection sqlConn = new SqlConnection(connectionString.SanitizeConnectionString()))
            using (IDataReader dr = sqlConn.ExecuteReader(
                @"Alarms_GetAlarmDefinitionsByType",
                new
                {
                    AlarmType = (int)alarmType
                },
                commandType: CommandType.StoredProcedure
            ))
            using (DataTable dt = new DataTable())
            {
                // The reader is loaded into an untyped table first, then merged into the typed
                // table, so columns are matched by name and the procedure's column names must
                // match the dataset schema.
                dt.Load(dr);
                AlarmsDataSet.AlarmDefinitionsDataTable returnDataTable = new AlarmsDataSet.AlarmDefinitionsDataTable();
                // Merge copies the rows across, so returning the typed table is still valid after
                // the untyped table and the reader are disposed by the using blocks.
                returnDataTable.Merge(dt);
                return returnDataTable;
            }
        }

        /// <summary>
        /// This method queries the [dbo].[AlarmDefinitions] table to return a list of ACTIVE alarms with only the given alarm type.
        /// </summary>
        /// <param name="alarmType">The enumerated alarm type, like: { Library = 0, SQL = 1 }.</param>
        /// <param name="connectionString">The database connection string of the database to query.</param>
        /// <returns>Returns an AlarmsDataSet.AlarmDefinitionsDataTable object.</returns>
        public static AlarmsDataSet.AlarmDefinitionsDataTable GetActiveAlarmDefinitionsByType(AlarmTypes alarmType, string connectionString)
        {
            using (SqlConnection sqlConn = new SqlConnection(connectionString.SanitizeConnectionString()))
            using (IDataReader dr = sqlConn.ExecuteReader(
                @"Alarms_GetActiveAlarmDefinitionsByType",
                new
                {
                    AlarmType = (int)alarmType
                },
                commandType: CommandType.StoredProcedure
            ))
            using (DataTable dt = new DataTable())
            {
                // Loaded and merged the same way as GetAlarmDefinitionsByType; see the note there
                // about column names.
                dt.Load(dr);
                AlarmsDataSet.AlarmDefinitionsDataTable returnDataTable = new AlarmsDataSet.AlarmDefinitionsDataTable();
                returnDataTable.Merge(dt);
                return returnDataTable;
            }
        }

        /// <summary>
        /// Saves the alarm definition to the database.
        /// </summary>
        /// <param name="alarmDefinition">The alarm definition to save.</param>
        /// <param name="connectionString">The connection string to use for database connections.</param>
        public static void SaveAlarmDefinition(AlarmDefinition alarmDefinition, string connectionString)
        {
            using (SqlConnection sqlConn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // Every definition field is sent, including Library alarms; only the first save
                // writes them, since AlarmDefinition.SaveAlarmDefinition skips Library alarms that
                // already exist.
                sqlConn.Execute(
                    "Alarms_SaveAlarmDefinition",
                    new
                    {
                        AlarmGuid = alarmDefinition.AlarmGuid,
                        AlarmType = (int)alarmDefinition.AlarmType,
                        AlarmID = alarmDefinition.AlarmID,
                        AlarmSource = alarmDefinition.AlarmSource,
                        AlarmMessage = alarmDefinition.AlarmMessage,
                        SQLScript = alarmDefinition.SQLScript,
                        ThresholdValue = alarmDefinition.ThresholdValue,
                        SupportsParameters = alarmDefinition.SupportsParameters,
                        IsActive = alarmDefinition.IsActive
                    },
                    commandType: CommandType.StoredProcedure
                );
            }
        }

        /// <summary>
        /// Saves the alarm definition to the database via an update procedure.
        /// This is specifically for updating alarm definitions when new application builds are deployed.
        /// </summary>
        /// <param name="alarmDefinition">The alarm definition to save.</param>
        /// <param name="connectionString">The connection string to use for database connections.</param>
        public static void SaveAlarmDefinitionViaUpdate(AlarmDefinition alarmDefinition, string connectionString)
        {
            using (SqlConnection sqlConn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // Takes the same parameter set as the insert, so a column added to one procedure
                // has to be added to both.
                sqlConn.Execute(
                    "Alarms_SaveAlarmDefinitionViaUpdate",
                    new
                    {
                        AlarmGuid = alarmDefinition.AlarmGuid,
                        AlarmType = (int)alarmDefinition.AlarmType,
                        AlarmID = alarmDefinition.AlarmID,
                        AlarmSource = alarmDefinition.AlarmSource,
                        AlarmMessage = alarmDefinition.AlarmMessage,
                        SQLScript = alarmDefinition.SQLScript,
                        ThresholdValue = alarmDefinition.ThresholdValue,
                        SupportsParameters = alarmDefinition.SupportsParameters,
                        IsActive = alarmDefinition.IsActive
                    },
                    commandType: CommandType.StoredProcedure
                );
            }
        }

        /// <summary>
        /// Determines if the given alarm GUID exists in the Alarm Definitions table.
        /// </summary>
        /// <param name="alarmGuid">The GUID of the alarm to check.</param>
        /// <param name="connectionString">The database connection string to query.</param>
        /// <returns>Returns false if the alarm ID does not exist in the database.</returns>
        public static bool AlarmExists(Guid alarmGuid, string connectionString)
        {
            using (SqlConnection sqlConn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // Single() requires exactly one result row; any positive count means the alarm
                // exists.
                return sqlConn.Query<int>(
                    "Alarms_AlarmExists",
                    new
                    {
                        AlarmGuid = alarmGuid
                    },
                    commandType: CommandType.StoredProcedure
                ).Single() > 0;
            }
        }

        /// <summary>
        /// Determines if the given alarm id exists in the Alarm Definitions table.
        /// </summary>
        /// <param name="alarmId">The alarm id to check.</param>
        /// <param name="connectionString">The database connection string to query.</param>
        /// <returns>Returns false if the alarm id does not exist in the database.</returns>
        public static bool AlarmIDExists(string alarmId, string connectionString)
        {
            // Parameterized text query; counts are used so that duplicate AlarmIDs still return
            // true instead of failing.
            string sqlString = "SELECT COUNT(1) FROM dbo.AlarmDefinitions WHERE AlarmID = @AlarmID";

            using (SqlConnection sqlConn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                return sqlConn.Query<int>(
                    sqlString,
                    new
                    {
                        AlarmID = alarmId
                    },
                    commandType: CommandType.Text
                ).Single() > 0;
            }
        }

        /// <summary>
        /// Determines if the given alarm source exists in the Alarm Definitions table.
        /// </summary>
        /// <param name="alarmSource">The alarm source to check.</param>
        /// <param name="connectionString">The database connection string to query.</param>
        /// <returns>Returns false if the alarm source does not exist in the database.</returns>
        public static bool AlarmSourceExists(string alarmSource, string connectionString)
        {
            // Comparison follows the database collation, so case sensitivity depends on how the
            // column is defined.
            string sqlString = "SELECT COUNT(1) FROM dbo.AlarmDefinitions WHERE AlarmSource = @AlarmSource";

            using (SqlConnection sqlConn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                return sqlConn.Query<int>(
                    sqlString,
                    new
                    {
                        AlarmSource = alarmSource
                    },
                    commandType: CommandType.Text
                ).Single() > 0;
            }
        }

        /// <summary>
        /// Gets the current alarm threshold value from the given connection string.
        /// </summary>
        /// <param name="alarmGuid">The Alarm Guid number, like: "{ea4b75e7-94c0-4677-bee0-e71f9f5cdaf3}".</param>
        /// <param name="connectionString">The database connection string to use for the database transactions.</param>
        /// <returns>Returns the alarm threshold as an integer.</returns>
        public static int GetAlarmThresholdValue(Guid alarmGuid, string connectionString)
        {
            using (SqlConnection sqlConn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // Throws InvalidOperationException when no row or more than one row comes back; a
                // NULL threshold in the row will also fail the conversion to int.
                return sqlConn.Query<int>(
                    "Alarms_GetAlarmThresholdValue",
                    new
                    {
                        AlarmGuid = alarmGuid
                    },
                    commandType: CommandType.StoredProcedure
                ).Single();
            }
        }

        /// <summary>
        /// Gets the current alarm is active status from the given connection string.
        /// </summary>
        /// <param name="alarmGuid">The Alarm Guid number, like: "{ea4b75e7-94c0-4677-bee0-e71f9f5cdaf3}".</param>
        /// <param name="connectionString">The database connection string to use for the database transactions.</param>
        /// <returns>Returns true if the alarm is IsActive.</returns>
        public static bool GetAlarmIsActiveStatus(Guid alarmGuid, string connectionString)
        {
            using (SqlConnection sqlConn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // A NULL IsActive fails the conversion to bool here, while LoadDefinitionFromRow
                // reads the same NULL as false.
                return sqlConn.Query<bool>(
                    "Alarms_GetAlarmIsActiveStatus",
                    new
                    {
                        AlarmGuid = alarmGuid
                    },
                    commandType: CommandType.StoredProcedure
                ).Single();
            }
        }

        /// <summary>
        /// Updates the alarm threshold in the given connection string.
        /// </summary>
        /// <param name="alarmGuid">The Alarm Guid number, like: "{ea4b75e7-94c0-4677-bee0-e71f9f5cdaf3}".</param>
        /// <param name="thresholdValue">The new threshold value to set in the database, as an integer.</param>
        /// <param name="connectionString">The database connection string to use for the database transactions.</param>
        public static void UpdateAlarmThresholdValue(Guid alarmGuid, int thresholdValue, string connectionString)
        {
            using (SqlConnection sqlConn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                sqlConn.Execute(
                    "Alarms_UpdateAlarmThresholdValue",
                    new
                    {
                        AlarmGuid = alarmGuid,
                        ThresholdValue = thresholdValue
                    },
                    commandType: CommandType.StoredProcedure
                );
            }
        }

        /// <summary>
        /// Updates the IsActive field for the Alarm in the given connection string.
        /// </summary>
        /// <param name="alarmGuid">The Alarm Guid number, like: "{ea4b75e7-94c0-4677-bee0-e71f9f5cdaf3}".</param>
        /// <param name="isActive">The Is Active status to set in the database, as a boolean.</param>
        /// <param name="connectionString">The database connection string to use for the database transactions.</param>
        public static void UpdateAlarmIsActiveStatus(Guid alarmGuid, bool isActive, string connectionString)
        {
            using (SqlConnection sqlConn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                sqlConn.Execute(
                    "Alarms_UpdateAlarmIsActiveStatus",
                    new
                    {
                        AlarmGuid = alarmGuid,
                        IsActive = isActive
                    },
                    commandType: CommandType.StoredProcedure
                );
            }
        }

        /// <summary>
        /// This method grabs the alarm parameters of the selected alarmGuid.
        /// </summary>
        /// <param name="alarmGuid">The Alarm Guid number, like: "{ea4b75e7-94c0-4677-bee0-e71f9f5cdaf3}".</param>
        /// <param name="connectionString">The database connection string of the database to query.</param>
        /// <returns>Returns an AlarmsDataSet.AlarmParametersDataTable object.</returns>
        public static AlarmsDataSet.AlarmParametersDataTable GetAlarmParameters(Guid alarmGuid, string connectionString)
        {
            using (SqlConnection sqlConn = new SqlConnection(connectionString.SanitizeConnectionString()))
            using (IDataReader dr = sqlConn.ExecuteReader(
                @"Alarms_GetAlarmParameters",
                new
                {
                    AlarmGuid = alarmGuid
                },
                commandType: CommandType.StoredProcedure
            ))
            using (DataTable dt = new DataTable())
            {
                // Loaded and merged the same way as the definition queries; the procedure's column
                // names must match the AlarmParametersDataTable schema.
                dt.Load(dr);
                AlarmsDataSet.AlarmParametersDataTable returnDataTable = new AlarmsDataSet.AlarmParametersDataTable();
                returnDataTable.Merge(dt);
                return returnDataTable;
            }
        }

        /// <summary>
        /// This procedures saves the given alarm parameters value to the database.
        /// </summary>
        /// <param name="alarmParameter">The AlarmParameter object to save.</param>
        /// <param name="connectionString">The database connection string to use for the database saving transactions.</param>
        public static void SaveAlarmParameter(AlarmParameter alarmParameter, string connectionString)
        {
            using (SqlConnection sqlConn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // Saves one parameter per call; AlarmParameter.SaveAlarmParameters loops over this
                // with a new connection for each parameter.
                sqlConn.Execute(
                    "Alarms_SaveAlarmParameter",
                    new
                    {
                        ParameterID = alarmParameter.ParameterID,
                        AlarmGuid = alarmParameter.AlarmGuid,
                        ParameterName = alarmParameter.ParameterName,
                        ParameterValue = alarmParameter.ParameterValue
                    },
                    commandType: CommandType.StoredProcedure
                );
            }
        }

        /// <summary>
        /// This procedures updates the given alarm parameter value of the selected id to the database.
        /// </summary>
        /// <param name="parameterId">The Parameter ID number, like: "{2d65e2e3-cf26-4b18-823f-327fed186024}".</param>
        /// <param name="parameterValue">The Parameter value to saved.</param>
        /// <param name="connectionString">The database connection string to use for the database updating transactions.</param>
        public static void UpdateAlarmParameterValue(Guid parameterId, string parameterValue, string connectionString)
        {
            using (SqlConnection sqlConn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // Keyed on ParameterID only, so the owning alarm is left unchanged.
                sqlConn.Execute(
                    "Alarms_UpdateAlarmParameterValue",
                    new
                    {
                        ParameterID = parameterId,
                        ParameterValue = parameterValue
                    },
                    commandType: CommandType.StoredProcedure
                );
            }
        }

        /// <summary>
        /// Executes an SQL alarm script, passed in via the given script parameter.
        /// </summary>
        /// <param name="sqlScript">The SQL SELECT SCRIPT to execute.</param>
        /// <param name="connectionString">The database connection string to use for the database updating transactions.</param>
        /// <returns>An integer value of the record.</returns>
        public static int ExecuteSQLAlarmScript(string sqlScript, string connectionString)
        {
            using (SqlConnection sqlConn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // The text is executed exactly as given; only the first column is read. With no
                // rows the result is 0, so an empty result looks the same as a zero count, and
                // more than one row throws.
                return sqlConn.Query<int>(
                    sqlScript,
                    commandType: CommandType.Text
                ).SingleOrDefault();
            }
        }

        #region Alarm Deprecation Methods

        /// <summary>
        /// Gets the deprecation record for a specific alarm from the AlarmDeprecations table.
        /// </summary>
        /// <param name="alarmGuid">The alarm GUID to check for deprecation.</param>
        /// <param name="connectionString">The database connection string.</param>
        /// <returns>The deprecation record or null if not found.</returns>
        public static AlarmDeprecation GetAlarmDeprecation(Guid alarmGuid, string connectionString)
        {
            try
            {
                // Mapped by column name onto AlarmDeprecation; FirstOrDefault means that when
                // several rows share the Guid, which one is returned depends on the order the
                // server gives.
                string sqlString = "SELECT AlarmGuid, DateDeprecated, IsProcessed, DateProcessed FROM AlarmDeprecations WHERE AlarmGuid = @AlarmGuid";

                using (SqlConnection sqlConn = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    return sqlConn.Query<AlarmDeprecation>(
                        sqlString,
                        new
                        {
                            AlarmGuid = alarmGuid
                        },
                        commandType: CommandType.Text
                    ).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a connection or mapping error, is turned into null
                // after logging, so callers cannot tell it apart from "not deprecated".
                Log.LogException(ApplicationEnum.CoreLibrary, "AlarmsDataAccess.GetAlarmDeprecation", "SQL Error", ex, TraceEventType.Error);
                return null;
            }
        }

        /// <summary>
        /// Marks an alarm deprecation as processed in the AlarmDeprecations table.
        /// </summary>
        /// <param name="alarmGuid">The alarm GUID to mark as processed.</param>
        /// <param name="connectionString">The database connection string.</param>
        public static void MarkAlarmDeprecationAsProcessed(Guid alarmGuid, string connectionString)
        {
            try
            {
                // The processed time comes from the database server's clock, not the caller's;
                // running it again overwrites DateProcessed, and an unknown Guid changes no rows.
                string sqlString = "UPDATE AlarmDeprecations SET IsProcessed = 1, DateProcessed = GETDATE() WHERE AlarmGuid = @AlarmGuid";

                using (SqlConnection sqlConn = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    sqlConn.Execute(
                        sqlString,
                        new
                        {
                            AlarmGuid = alarmGuid
                        },
                        commandType: CommandType.Text
                    );
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so a failed update leaves the row unprocessed without the
                // caller knowing.
                Log.LogException(ApplicationEnum.CoreLibrary, "AlarmsDataAccess.MarkAlarmDeprecationAsProcessed", "SQL Error", ex, TraceEventType.Error);
            }
        }

        #endregion
    }
}
