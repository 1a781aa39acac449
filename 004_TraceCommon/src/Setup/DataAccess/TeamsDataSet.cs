/*
 * Keeps team rows in two typed tables: Teams, with the team's own columns, and TeamDetails, with
 * the same eight columns plus the department and hospital names. The constructor adds both, and
 * the Teams and TeamDetails properties find them again by table name. Rows read and write each
 * column by name with a cast, so reading a column that holds DBNull throws InvalidCastException,
 * and no row here has IsXNull methods.
 */
using System;
using System.Data;

namespace Trace.Common.Setup.DataAccess
{
    /// <summary>
    /// Typed DataSet for TeamMaster rows; the queries' rows are merged in by column name, so the column
    /// names and types follow the TeamMaster table.
    /// </summary>
    public class TeamsDataSet : DataSet
    {
        public TeamsDataSet()
        {
            DataSetName = "TeamsDataSet";
            Tables.Add(new TeamsDataTable());
            Tables.Add(new TeamDetailsDataTable());
        }

        /// <summary>
        /// If the "Teams" table is missing or renamed, this property returns null instead of
        /// throwing.
        /// </summary>
        public TeamsDataTable Teams => (TeamsDataTable)Tables["Teams"];

        public TeamDetailsDataTable TeamDetails => (TeamDetailsDataTable)Tables["TeamDetails"];

        public class TeamsDataTable : TypedTableBase<TeamsRow>
        {
            public TeamsDataTable()
            {
                // HospitalDataSet also defines a table named Teams, but it has four columns and a
                // different row class, so a row of one cannot be cast to the other's TeamsRow.
                TableName = "Teams";
                Columns.Add("Team", typeof(string));
                Columns.Add("Description", typeof(string));
                // Active and DemClnFlag are strings rather than bool, so a caller compares their
                // text; nothing here checks their values.
                Columns.Add("Active", typeof(string));
                Columns.Add("DemClnFlag", typeof(string));
                Columns.Add("HospitalID", typeof(string));
                Columns.Add("DepartmentID", typeof(string));
                // The CreateDate and LastUpdate getters return DateTime, so a DBNull date throws
                // instead of giving DateTime.MinValue.
                Columns.Add("CreateDate", typeof(DateTime));
                Columns.Add("LastUpdate", typeof(DateTime));
            }

            public int Count => Rows.Count;

            /// <summary>
            /// The cast relies on NewRowFromBuilder making each created row a TeamsRow; an index
            /// outside 0 to Count - 1 throws IndexOutOfRangeException.
            /// </summary>
            public TeamsRow this[int index] => (TeamsRow)Rows[index];

            /// <summary>
            /// Returns a detached row with the Teams columns; it is stored only after Rows.Add.
            /// </summary>
            public TeamsRow NewTeamsRow() => (TeamsRow)NewRow();

            protected override Type GetRowType() => typeof(TeamsRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new TeamsRow(builder);
        }

        public class TeamsRow : DataRow
        {
            internal TeamsRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// To read a column that may be empty, call IsNull with the column name first, for
            /// example IsNull("DepartmentID") before DepartmentID.
            /// </summary>
            public string Team { get => (string)this["Team"]; set => this["Team"] = value; }
            public string Description { get => (string)this["Description"]; set => this["Description"] = value; }
            public string Active { get => (string)this["Active"]; set => this["Active"] = value; }
            public string DemClnFlag { get => (string)this["DemClnFlag"]; set => this["DemClnFlag"] = value; }
            public string HospitalID { get => (string)this["HospitalID"]; set => this["HospitalID"] = value; }
            public string DepartmentID { get => (string)this["DepartmentID"]; set => this["DepartmentID"] = value; }
            public DateTime CreateDate { get => (DateTime)this["CreateDate"]; set => this["CreateDate"] = value; }
            public DateTime LastUpdate { get => (DateTime)this["LastUpdate"]; set => this["LastUpdate"] = value; }
        }

        public class TeamDetailsDataTable : TypedTableBase<TeamDetailsRow>
        {
            public TeamDetailsDataTable()
            {
                TableName = "TeamDetails";
                Columns.Add("Team", typeof(string));
                Columns.Add("Description", typeof(string));
                Columns.Add("Active", typeof(string));
                Columns.Add("DemClnFlag", typeof(string));
                Columns.Add("HospitalID", typeof(string));
                Columns.Add("DepartmentID", typeof(string));
                Columns.Add("CreateDate", typeof(DateTime));
                Columns.Add("LastUpdate", typeof(DateTime));
                // The two extra columns come last, so columns 0 to 7 line up with the Teams table,
                // and only these two hold the names.
                Columns.Add("DepartmentName", typeof(string));
                Columns.Add("HospitalName", typeof(string));
            }

            public int Count => Rows.Count;

            /// <summary>
            /// Same index bounds and cast rule as the Teams indexer, but with TeamDetailsRow.
            /// </summary>
            public TeamDetailsRow this[int index] => (TeamDetailsRow)Rows[index];

            public TeamDetailsRow NewTeamDetailsRow() => (TeamDetailsRow)NewRow();

            protected override Type GetRowType() => typeof(TeamDetailsRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new TeamDetailsRow(builder);
        }

        public class TeamDetailsRow : DataRow
        {
            internal TeamDetailsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string Team { get => (string)this["Team"]; set => this["Team"] = value; }
            public string Description { get => (string)this["Description"]; set => this["Description"] = value; }
            public string Active { get => (string)this["Active"]; set => this["Active"] = value; }
            public string DemClnFlag { get => (string)this["DemClnFlag"]; set => this["DemClnFlag"] = value; }
            public string HospitalID { get => (string)this["HospitalID"]; set => this["HospitalID"] = value; }
            public string DepartmentID { get => (string)this["DepartmentID"]; set => this["DepartmentID"] = value; }
            public DateTime CreateDate { get => (DateTime)this["CreateDate"]; set => this["CreateDate"] = value; }
            public DateTime LastUpdate { get => (DateTime)this["LastUpdate"]; set => this["LastUpdate"] = value; }
            /// <summary>
            /// The names are plain strings with no relation to a hospital or department table, so
            /// they hold whatever text the merged rows carried.
            /// </summary>
            public string DepartmentName { get => (string)this["DepartmentName"]; set => this["DepartmentName"] = value; }
            public string HospitalName { get => (string)this["HospitalName"]; set => this["HospitalName"] = value; }
        }
    }
}
