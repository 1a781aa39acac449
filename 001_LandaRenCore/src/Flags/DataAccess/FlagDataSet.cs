/*
 * Holds flag rows in one typed table, filled by merging rows by column name. Each row carries
 * user, team, department and hospital names beside their IDs. The constructor adds the table, and
 * the ApplicationFlags accessor finds it again by the name set in the table's constructor. The
 * table's row-creation override makes every row an ApplicationFlagsRow, so the indexer's cast
 * holds. Each row property reads its column by name and casts the value to that column's type.
 */
using System;
using System.Data;

namespace LandaRen.Core.Flags.DataAccess
{
    /// <summary>
    /// Typed DataSet for FlagMaster rows joined to their user, team, department and hospital names;
    /// rows are merged in by column name, so the column names and types follow the queries.
    /// </summary>
    public class FlagDataSet : DataSet
    {
        public FlagDataSet()
        {
            DataSetName = "FlagDataSet";
            Tables.Add(new ApplicationFlagsDataTable());
        }

        public ApplicationFlagsDataTable ApplicationFlags => (ApplicationFlagsDataTable)Tables["ApplicationFlags"];

        public class ApplicationFlagsDataTable : TypedTableBase<ApplicationFlagsRow>
        {
            public ApplicationFlagsDataTable()
            {
                TableName = "ApplicationFlags";
                // All IDs and the three Value columns are typed as strings; only CreateDate and
                // LastUpdate are typed differently.
                Columns.Add("FlagName", typeof(string));
                Columns.Add("UserID", typeof(string));
                Columns.Add("HospitalID", typeof(string));
                Columns.Add("DepartmentID", typeof(string));
                Columns.Add("TeamID", typeof(string));
                Columns.Add("Value_1", typeof(string));
                Columns.Add("Value_2", typeof(string));
                Columns.Add("Value_3", typeof(string));
                Columns.Add("CreateDate", typeof(DateTime));
                Columns.Add("LastUpdate", typeof(DateTime));
                Columns.Add("UserName", typeof(string));
                Columns.Add("TeamName", typeof(string));
                Columns.Add("DepartmentName", typeof(string));
                Columns.Add("HospitalName", typeof(string));
            }

            /// <summary>
            /// Same as Rows.Count, so rows marked deleted but not yet removed by AcceptChanges are
            /// still counted.
            /// </summary>
            public int Count => Rows.Count;

            /// <summary>
            /// An index outside 0 to Count - 1 throws from Rows.
            /// </summary>
            public ApplicationFlagsRow this[int index] => (ApplicationFlagsRow)Rows[index];

            /// <summary>
            /// The new row has the table's columns but is not in the table until it is passed to
            /// Rows.Add.
            /// </summary>
            public ApplicationFlagsRow NewApplicationFlagsRow() => (ApplicationFlagsRow)NewRow();

            /// <summary>
            /// Must name the same class that NewRowFromBuilder creates, since DataTable uses it
            /// when building row arrays.
            /// </summary>
            protected override Type GetRowType() => typeof(ApplicationFlagsRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new ApplicationFlagsRow(builder);
        }

        public class ApplicationFlagsRow : DataRow
        {
            internal ApplicationFlagsRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// Each getter casts the stored value directly, so a column holding DBNull throws
            /// InvalidCastException on read.
            /// </summary>
            public string FlagName { get => (string)this["FlagName"]; set => this["FlagName"] = value; }
            public string UserID { get => (string)this["UserID"]; set => this["UserID"] = value; }
            public string HospitalID { get => (string)this["HospitalID"]; set => this["HospitalID"] = value; }
            public string DepartmentID { get => (string)this["DepartmentID"]; set => this["DepartmentID"] = value; }
            public string TeamID { get => (string)this["TeamID"]; set => this["TeamID"] = value; }
            public string Value_1 { get => (string)this["Value_1"]; set => this["Value_1"] = value; }
            public string Value_2 { get => (string)this["Value_2"]; set => this["Value_2"] = value; }
            public string Value_3 { get => (string)this["Value_3"]; set => this["Value_3"] = value; }
            /// <summary>
            /// The date columns have no typed null check; call IsNull("CreateDate") or
            /// IsNull("LastUpdate") before reading them if they may be empty.
            /// </summary>
            public DateTime CreateDate { get => (DateTime)this["CreateDate"]; set => this["CreateDate"] = value; }
            public DateTime LastUpdate { get => (DateTime)this["LastUpdate"]; set => this["LastUpdate"] = value; }
            public string UserName { get => (string)this["UserName"]; set => this["UserName"] = value; }
            public string TeamName { get => (string)this["TeamName"]; set => this["TeamName"] = value; }
            public string DepartmentName { get => (string)this["DepartmentName"]; set => this["DepartmentName"] = value; }
            public string HospitalName { get => (string)this["HospitalName"]; set => this["HospitalName"] = value; }

            /// <summary>
            /// Value_1 is the only column with its own null check.
            /// </summary>
            public bool IsValue_1Null() => IsNull("Value_1");
        }
    }
}
