/*
 * Keeps department rows, each with its hospital's id and name, in one typed table; the constructor
 * creates it and the Departments property finds it again by table name.
 */
using System;
using System.Data;

namespace Trace.Common.Setup.DataAccess
{
    /// <summary>
    /// Typed DataSet for departments with their hospital names; rows are merged in by column name.
    /// </summary>
    public class DepartmentDataSet : DataSet
    {
        public DepartmentDataSet()
        {
            DataSetName = "DepartmentDataSet";
            Tables.Add(new DepartmentsDataTable());
        }

        /// <summary>
        /// Returns null if the table's name no longer matches "Departments".
        /// </summary>
        public DepartmentsDataTable Departments => (DepartmentsDataTable)Tables["Departments"];

        public class DepartmentsDataTable : TypedTableBase<DepartmentsRow>
        {
            public DepartmentsDataTable()
            {
                TableName = "Departments";
                Columns.Add("DepartmentID", typeof(string));
                Columns.Add("DepartmentName", typeof(string));
                Columns.Add("HospitalID", typeof(string));
                Columns.Add("HospitalName", typeof(string));
            }

            public int Count => Rows.Count;

            /// <summary>
            /// Valid for indexes 0 to Count - 1; any other index throws IndexOutOfRangeException.
            /// The cast relies on NewRowFromBuilder.
            /// </summary>
            public DepartmentsRow this[int index] => (DepartmentsRow)Rows[index];

            /// <summary>
            /// The row is detached until it is passed to Rows.Add.
            /// </summary>
            public DepartmentsRow NewDepartmentsRow() => (DepartmentsRow)NewRow();

            protected override Type GetRowType() => typeof(DepartmentsRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new DepartmentsRow(builder);
        }

        public class DepartmentsRow : DataRow
        {
            internal DepartmentsRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// These rows have no IsXNull methods, so reading any column that holds DBNull throws
            /// InvalidCastException; a caller can first test IsNull with the column name.
            /// </summary>
            public string DepartmentID { get => (string)this["DepartmentID"]; set => this["DepartmentID"] = value; }
            public string DepartmentName { get => (string)this["DepartmentName"]; set => this["DepartmentName"] = value; }
            public string HospitalID { get => (string)this["HospitalID"]; set => this["HospitalID"] = value; }
            public string HospitalName { get => (string)this["HospitalName"]; set => this["HospitalName"] = value; }
        }
    }
}
