namespace LandaRen.Core.Alarms
{
    using System;
    using System.Collections.Generic;
    using LandaRen.Core.Alarms.DataAccess;

    /// <summary>
    /// This class represents the alarm parameter stored in the [dbo].[AlarmParameters] table.
    /// </summary>
    public class AlarmParameter
    {
        #region Public Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmParameter"/> class.
        /// </summary>
        public AlarmParameter()
        {
            // Empty constructor.
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmParameter"/> class.
        /// </summary>
        /// <param name="parameterID">The parameter ID.</param>
        /// <param name="alarmGuid">The alarm GUID.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="parameterValue">The parameter value.</param>
        public AlarmParameter(Guid parameterID, Guid alarmGuid, string parameterName, string parameterValue)
        {
            // No validation happens here; a null name or value is passed on unchanged to
            // Alarms_SaveAlarmParameter.
            this.ParameterID = parameterID;
            this.AlarmGuid = alarmGuid;
            this.ParameterName = parameterName;
            this.ParameterValue = parameterValue;
        }
        #endregion

        #region Public Properties
        public Guid ParameterID { get; set; }
        public Guid AlarmGuid { get; set; }
        public string ParameterName { get; set; }
        public string ParameterValue { get; set; }
        #endregion

        #region Public Static Methods
        /// <summary>
        /// This function returns a list of alarm parameters from the [dbo].[AlarmParameters] table.
        /// </summary>
        /// <param name="alarmGuid">The Alarm Guid number, like: "{ea4b75e7-94c0-4677-bee0-e71f9f5cdaf3}".</param>
        /// <param name="connectionString">The database connection string to use for the database query transactions.</param>
        /// <returns>Returns a list of alarm parameter objects.</returns>
        public static List<AlarmParameter> GetAlarmParameters(Guid alarmGuid, string connectionString)
        {
            // An alarm with no parameters yields an empty list, never null.
            List<AlarmParameter> alarmParameters = new List<AlarmParameter>();

            using (AlarmsDataSet.AlarmParametersDataTable dt = AlarmsDataAccess.GetAlarmParameters(alarmGuid, connectionString))
            {
                foreach (AlarmsDataSet.AlarmParametersRow row in dt)
                {
                    var alarmParam = LoadParameterFromRow(row);

                    if (alarmParam != null)
                    {
                        alarmParameters.Add(alarmParam);
                    }
                }
            }

            return alarmParameters;
        }

        /// <summary>
        /// This method saves the given alarm parameters passed in as a list using an insert procedure.
        /// </summary>
        /// <param name="alarmParameters">The alarm parameters list object to be saved to the [dbo].[AlarmParameters] table.</param>
        /// <param name="connectionString">The database connection string to use for the database transactions.</param>
        public static void SaveAlarmParameters(List<AlarmParameter> alarmParameters, string connectionString)
        {
            // Each parameter is saved on its own connection with no transaction, so a failure
            // part-way through leaves the earlier parameters saved; a null list throws before any
            // save.
            foreach (AlarmParameter ap in alarmParameters)
            {
                AlarmsDataAccess.SaveAlarmParameter(ap, connectionString);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Converts a "AlarmsDataSet.AlarmParametersRow" object to an "AlarmParameter" object.
        /// </summary>
        /// <param name="row">The "AlarmsDataSet.AlarmParametersRow" object to convert.</param>
        /// <returns>Returns an "AlarmParameter" object converted from an "AlarmsDataSet.AlarmParametersRow" object.</returns>
        private static AlarmParameter LoadParameterFromRow(AlarmsDataSet.AlarmParametersRow row)
        {
            if (row == null)
            {
                return null;
            }

            // Unlike AlarmDefinition, there are no null checks here; if ParameterName or
            // ParameterValue is NULL in the row, the typed row's property getter will throw.
            AlarmParameter alarmParam = new AlarmParameter
            {
                ParameterID = row.ParameterID,
                AlarmGuid = row.AlarmGuid,
                ParameterName = row.ParameterName,
                ParameterValue = row.ParameterValue
            };

            return alarmParam;
        }
        #endregion
    }
}
