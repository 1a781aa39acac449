/*
 * Builds three typed tables for hospitals, departments and teams, which share the string columns
 * HospitalID and DepartmentID, so a caller can match a team to its department and hospital by
 * those values. No DataRelation or key is declared, so the set does not check that a department's
 * HospitalID exists among the hospitals. Each table is found again by name through its property,
 * and each row reads its columns with a cast that throws on DBNull.
 */
using System;
using System.Data;

namespace Trace.Common.Setup.DataAccess
{
    /// <summary>
    /// Typed DataSet for the hospital infrastructure: hospitals, their departments and the active teams.
    /// Rows are merged in by column name, so the column names and types follow the queries.
    /// </summary>
    public class HospitalDataSet : DataSet
    {
        public HospitalDataSet()
        {
            DataSetName = "HospitalDataSet";
            // Adding two tables with the same name to one DataSet throws DuplicateNameException,
            // so the three names must stay distinct.
            Tables.Add(new HospitalsDataTable());
            Tables.Add(new DepartmentsDataTable());
            Tables.Add(new TeamsDataTable());
        }

        /// <summary>
        /// Returns null when no table is named "Hospitals".
        /// </summary>
        public HospitalsDataTable Hospitals => (HospitalsDataTable)Tables["Hospitals"];

        public DepartmentsDataTable Departments => (DepartmentsDataTable)Tables["Departments"];

        public TeamsDataTable Teams => (TeamsDataTable)Tables["Teams"];

        public class HospitalsDataTable : TypedTableBase<HospitalsRow>
        {
            public HospitalsDataTable()
            {
                TableName = "Hospitals";
                Columns.Add("HospitalID", typeof(string));
                Columns.Add("HospitalName", typeof(string));
            }

            public int Count => Rows.Count;

            /// <summary>
            /// The cast works because NewRowFromBuilder makes the table build HospitalsRow objects;
            /// valid indexes run from 0 to Count - 1.
            /// </summary>
            public HospitalsRow this[int index] => (HospitalsRow)Rows[index];

            /// <summary>
            /// The returned row is detached until it is passed to Rows.Add.
            /// </summary>
            public HospitalsRow NewHospitalsRow() => (HospitalsRow)NewRow();

            protected override Type GetRowType() => typeof(HospitalsRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new HospitalsRow(builder);
        }

        public class HospitalsRow : DataRow
        {
            internal HospitalsRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// There are no IsXNull methods, so a DBNull column can only be detected through IsNull
            /// with the column name; these getters throw InvalidCastException on it.
            /// </summary>
            public string HospitalID { get => (string)this["HospitalID"]; set => this["HospitalID"] = value; }
            public string HospitalName { get => (string)this["HospitalName"]; set => this["HospitalName"] = value; }
        }

        public class DepartmentsDataTable : TypedTableBase<DepartmentsRow>
        {
            public DepartmentsDataTable()
            {
                TableName = "Departments";
                // This is a different type from DepartmentDataSet.DepartmentsDataTable, with
                // HospitalID first and no HospitalName column, so a row of one cannot be read
                // through the other's row class.
                Columns.Add("HospitalID", typeof(string));
                Columns.Add("DepartmentID", typeof(string));
                Columns.Add("DepartmentName", typeof(string));
            }

            public int Count => Rows.Count;

            public DepartmentsRow this[int index] => (DepartmentsRow)Rows[index];

            public DepartmentsRow NewDepartmentsRow() => (DepartmentsRow)NewRow();

            protected override Type GetRowType() => typeof(DepartmentsRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new DepartmentsRow(builder);
        }

        public class DepartmentsRow : DataRow
        {
            internal DepartmentsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string HospitalID { get => (string)this["HospitalID"]; set => this["HospitalID"] = value; }
            public string DepartmentID { get => (string)this["DepartmentID"]; set => this["DepartmentID"] = value; }
            public string DepartmentName { get => (string)this["DepartmentName"]; set => this["DepartmentName"] = value; }
        }

        public class TeamsDataTable : TypedTableBase<TeamsRow>
        {
            public TeamsDataTable()
            {
                TableName = "Teams";
                // The team's id column is named Team, not TeamID, so a merge fills it only from a
                // result column named Team.
                Columns.Add("Team", typeof(string));
                Columns.Add("HospitalID", typeof(string));
                Columns.Add("DepartmentID", typeof(string));
                Columns.Add("Description", typeof(string));
            }

            public int Count => Rows.Count;

            public TeamsRow this[int index] => (TeamsRow)Rows[index];

            public TeamsRow NewTeamsRow() => (TeamsRow)NewRow();

            protected override Type GetRowType() => typeof(TeamsRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new TeamsRow(builder);
        }

        public class TeamsRow : DataRow
        {
            internal TeamsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string Team { get => (string)this["Team"]; set => this["Team"] = value; }
            public string HospitalID { get => (string)this["HospitalID"]; set => this["HospitalID"] = value; }
            /// <summary>
            /// Like the other getters here, DepartmentID and HospitalID throw InvalidCastException
            /// when the row holds DBNull in them.
            /// </summary>
            public string DepartmentID { get => (string)this["DepartmentID"]; set => this["DepartmentID"] = value; }
            public string Description { get => (string)this["Description"]; set => this["Description"] = value; }
        }
    }
}
