/*
 * Keeps flag rows in two tables. One is defined here and holds flag values per user, hospital,
 * department and team; the other takes its columns and rows from the base class it extends. The
 * constructor adds both, and the UserHDTFlags and ApplicationFlags properties find them again by
 * table name.
 */
using System;
using System.Data;

namespace Trace.Common.Setup.DataAccess
{
    /// <summary>
    /// Typed DataSet for FlagMaster rows: the flags that apply to a user at each level, and the flags
    /// with their user, team, department and hospital names. Rows are merged in by column name.
    /// </summary>
    public class FlagDataSet : DataSet
    {
        public FlagDataSet()
        {
            DataSetName = "FlagDataSet";
            Tables.Add(new UserHDTFlagsDataTable());
            // This table's columns and name are set by its base class constructor.
            Tables.Add(new ApplicationFlagsDataTable());
        }

        public UserHDTFlagsDataTable UserHDTFlags => (UserHDTFlagsDataTable)Tables["UserHDTFlags"];

        /// <summary>
        /// The lookup uses the name "ApplicationFlags", so this property returns null unless the
        /// base class gives the table that TableName.
        /// </summary>
        public ApplicationFlagsDataTable ApplicationFlags => (ApplicationFlagsDataTable)Tables["ApplicationFlags"];

        public class UserHDTFlagsDataTable : TypedTableBase<UserHDTFlagsRow>
        {
            public UserHDTFlagsDataTable()
            {
                TableName = "UserHDTFlags";
                Columns.Add("FlagName", typeof(string));
                Columns.Add("UserID", typeof(string));
                Columns.Add("HospitalID", typeof(string));
                Columns.Add("DepartmentID", typeof(string));
                Columns.Add("TeamID", typeof(string));
                // Value_1 to Value_3 are plain strings, so the caller that reads a flag's value
                // must convert it to any other type it needs.
                Columns.Add("Value_1", typeof(string));
                Columns.Add("Value_2", typeof(string));
                Columns.Add("Value_3", typeof(string));
                Columns.Add("CreateDate", typeof(DateTime));
                Columns.Add("LastUpdate", typeof(DateTime));
            }

            public int Count => Rows.Count;

            /// <summary>
            /// Throws IndexOutOfRangeException outside 0 to Count - 1; the cast works because
            /// NewRowFromBuilder builds UserHDTFlagsRow objects.
            /// </summary>
            public UserHDTFlagsRow this[int index] => (UserHDTFlagsRow)Rows[index];

            /// <summary>
            /// The row stays detached until it is passed to Rows.Add.
            /// </summary>
            public UserHDTFlagsRow NewUserHDTFlagsRow() => (UserHDTFlagsRow)NewRow();

            protected override Type GetRowType() => typeof(UserHDTFlagsRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new UserHDTFlagsRow(builder);
        }

        public class UserHDTFlagsRow : DataRow
        {
            internal UserHDTFlagsRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// Rows have no IsXNull methods, so reading a column that holds DBNull throws
            /// InvalidCastException; for a row whose HospitalID is DBNull, test
            /// IsNull("HospitalID") before reading HospitalID.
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
            /// CreateDate and LastUpdate are DateTime, not DateTime?, so an empty date throws
            /// instead of returning a default.
            /// </summary>
            public DateTime CreateDate { get => (DateTime)this["CreateDate"]; set => this["CreateDate"] = value; }
            public DateTime LastUpdate { get => (DateTime)this["LastUpdate"]; set => this["LastUpdate"] = value; }
        }

        /// <summary>
        /// The same table as LandaRen.Core's FlagDataSet, under this DataSet's name.
        /// </summary>
        public class ApplicationFlagsDataTable : LandaRen.Core.Flags.DataAccess.FlagDataSet.ApplicationFlagsDataTable
        {
        }
    }
}
