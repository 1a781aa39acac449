/*
 * Holds alarm definitions and their parameters in memory as two typed tables, filled by merging
 * rows by column name. The constructor creates both tables once. Each accessor finds its table
 * again by the name set in that table's constructor and casts it, so the two strings must match.
 * Each table overrides row creation so that every row it builds is its own row class, whether
 * through NewRow, the typed New...Row helper or a merge. The typed indexers and row properties
 * then read columns by name and cast the value to the column's type.
 */
using System;
using System.Data;

namespace LandaRen.Core.Alarms.DataAccess
{
    /// <summary>
    /// Typed DataSet for the AlarmDefinitions and AlarmParameters tables; the procedures' rows are
    /// merged in by column name, so the column names and types follow the tables.
    /// </summary>
    public class AlarmsDataSet : DataSet
    {
        public AlarmsDataSet()
        {
            DataSetName = "AlarmsDataSet";
            Tables.Add(new AlarmDefinitionsDataTable());
            Tables.Add(new AlarmParametersDataTable());
        }

        /// <summary>
        /// Looks the table up by name on each call, relying on TableName set in
        /// AlarmDefinitionsDataTable's constructor.
        /// </summary>
        public AlarmDefinitionsDataTable AlarmDefinitions => (AlarmDefinitionsDataTable)Tables["AlarmDefinitions"];

        public AlarmParametersDataTable AlarmParameters => (AlarmParametersDataTable)Tables["AlarmParameters"];

        public class AlarmDefinitionsDataTable : TypedTableBase<AlarmDefinitionsRow>
        {
            public AlarmDefinitionsDataTable()
            {
                TableName = "AlarmDefinitions";
                // AlarmGuid is what ties AlarmParameters rows to a definition, but no relation or
                // key is declared, so nothing here enforces that link.
                Columns.Add("AlarmGuid", typeof(Guid));
                Columns.Add("AlarmType", typeof(int));
                Columns.Add("AlarmID", typeof(string));
                Columns.Add("AlarmSource", typeof(string));
                Columns.Add("AlarmMessage", typeof(string));
                Columns.Add("SQLScript", typeof(string));
                Columns.Add("ThresholdValue", typeof(int));
                Columns.Add("SupportsParameters", typeof(bool));
                Columns.Add("IsActive", typeof(bool));
            }

            /// <summary>
            /// Same as Rows.Count, so rows marked deleted but not yet removed by AcceptChanges are
            /// still counted.
            /// </summary>
            public int Count => Rows.Count;

            /// <summary>
            /// The cast holds because NewRowFromBuilder makes every row of this table an
            /// AlarmDefinitionsRow; an index outside 0 to Count - 1 throws from Rows.
            /// </summary>
            public AlarmDefinitionsRow this[int index] => (AlarmDefinitionsRow)Rows[index];

            /// <summary>
            /// The new row has the table's columns but is not in the table until it is passed to
            /// Rows.Add.
            /// </summary>
            public AlarmDefinitionsRow NewAlarmDefinitionsRow() => (AlarmDefinitionsRow)NewRow();

            /// <summary>
            /// DataTable uses this type when it builds row arrays, so it must name the same class
            /// that NewRowFromBuilder creates.
            /// </summary>
            protected override Type GetRowType() => typeof(AlarmDefinitionsRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new AlarmDefinitionsRow(builder);
        }

        public class AlarmDefinitionsRow : DataRow
        {
            internal AlarmDefinitionsRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// Each getter casts the stored value straight to the property type, so reading a
            /// column that holds DBNull throws InvalidCastException; check the matching Is...Null
            /// method first where one exists.
            /// </summary>
            public Guid AlarmGuid { get => (Guid)this["AlarmGuid"]; set => this["AlarmGuid"] = value; }
            public int AlarmType { get => (int)this["AlarmType"]; set => this["AlarmType"] = value; }
            public string AlarmID { get => (string)this["AlarmID"]; set => this["AlarmID"] = value; }
            public string AlarmSource { get => (string)this["AlarmSource"]; set => this["AlarmSource"] = value; }
            public string AlarmMessage { get => (string)this["AlarmMessage"]; set => this["AlarmMessage"] = value; }
            public string SQLScript { get => (string)this["SQLScript"]; set => this["SQLScript"] = value; }
            public int ThresholdValue { get => (int)this["ThresholdValue"]; set => this["ThresholdValue"] = value; }
            public bool SupportsParameters { get => (bool)this["SupportsParameters"]; set => this["SupportsParameters"] = value; }
            public bool IsActive { get => (bool)this["IsActive"]; set => this["IsActive"] = value; }

            /// <summary>
            /// Typed null checks exist for these five columns only; test any other column with
            /// IsNull and its name.
            /// </summary>
            public bool IsAlarmMessageNull() => IsNull("AlarmMessage");
            public bool IsSQLScriptNull() => IsNull("SQLScript");
            public bool IsThresholdValueNull() => IsNull("ThresholdValue");
            public bool IsSupportsParametersNull() => IsNull("SupportsParameters");
            public bool IsIsActiveNull() => IsNull("IsActive");
        }

        public class AlarmParametersDataTable : TypedTableBase<AlarmParametersRow>
        {
            public AlarmParametersDataTable()
            {
                TableName = "AlarmParameters";
                Columns.Add("ParameterID", typeof(Guid));
                Columns.Add("AlarmGuid", typeof(Guid));
                Columns.Add("ParameterName", typeof(string));
                Columns.Add("ParameterValue", typeof(string));
            }

            public int Count => Rows.Count;

            public AlarmParametersRow this[int index] => (AlarmParametersRow)Rows[index];

            /// <summary>
            /// As with definitions, the new row is only in the table once it is passed to Rows.Add.
            /// </summary>
            public AlarmParametersRow NewAlarmParametersRow() => (AlarmParametersRow)NewRow();

            protected override Type GetRowType() => typeof(AlarmParametersRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new AlarmParametersRow(builder);
        }

        public class AlarmParametersRow : DataRow
        {
            internal AlarmParametersRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// No typed null checks exist for parameter columns, so call IsNull with the column
            /// name before reading one that may be empty.
            /// </summary>
            public Guid ParameterID { get => (Guid)this["ParameterID"]; set => this["ParameterID"] = value; }
            public Guid AlarmGuid { get => (Guid)this["AlarmGuid"]; set => this["AlarmGuid"] = value; }
            public string ParameterName { get => (string)this["ParameterName"]; set => this["ParameterName"] = value; }
            public string ParameterValue { get => (string)this["ParameterValue"]; set => this["ParameterValue"] = value; }
        }
    }
}
