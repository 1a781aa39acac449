using System;
using LandaRen.Core.Alarms.DataAccess;

namespace LandaRen.Core.Alarms
{
    /// <summary>
    /// This class represents the alarm deprecation stored in the [dbo].[AlarmDeprecations] table.
    /// </summary>
    public class AlarmDeprecation
    {
        /// <summary>
        /// Property names match the selected column names so Dapper can map each column by name.
        /// </summary>
        public Guid AlarmGuid { get; set; }
        public DateTime DateDeprecated { get; set; }
        public bool IsProcessed { get; set; }
        /// <summary>
        /// Non-nullable, so a NULL DateProcessed in an unprocessed row cannot map here and will
        /// fail the Dapper mapping.
        /// </summary>
        public DateTime DateProcessed { get; set; }

        #region Public Static Methods
        /// <summary>
        /// Gets the deprecation record for a specific alarm from the AlarmDeprecations table.
        /// </summary>
        /// <param name="alarmGuid">The alarm GUID to check for deprecation.</param>
        /// <param name="connectionString">The database connection string.</param>
        /// <returns>The deprecation record or null if not found.</returns>
        public static AlarmDeprecation GetAlarmDeprecation(Guid alarmGuid, string connectionString)
        {
            // Returns null both when no row exists and when the query fails, because the data
            // layer logs the error and swallows it.
            return AlarmsDataAccess.GetAlarmDeprecation(alarmGuid, connectionString);
        }

        /// <summary>
        /// Marks an alarm deprecation as processed in the AlarmDeprecations table.
        /// </summary>
        /// <param name="alarmGuid">The alarm GUID to mark as processed.</param>
        /// <param name="connectionString">The database connection string.</param>
        public static void MarkAsProcessed(Guid alarmGuid, string connectionString)
        {
            // Errors are logged and swallowed in the data layer, so the caller gets no signal that
            // the update did not happen.
            AlarmsDataAccess.MarkAlarmDeprecationAsProcessed(alarmGuid, connectionString);
        }
        #endregion
    }
}
