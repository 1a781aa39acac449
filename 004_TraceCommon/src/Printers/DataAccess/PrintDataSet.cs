/*
 * Keeps printer records in one typed table, which the constructor builds and the Printers property
 * finds again by its table name. Rows read and write their columns by name with a cast, so reading
 * a column that holds DBNull throws unless its IsXNull check is called first.
 */
using System;
using System.Data;

namespace Trace.Common.Printers.DataAccess
{
    /// <summary>
    /// Typed DataSet for the Printers table; the procedures' rows are merged in by column name.
    /// </summary>
    public class PrintDataSet : DataSet
    {
        public PrintDataSet()
        {
            DataSetName = "PrintDataSet";
            Tables.Add(new PrintersDataTable());
        }

        /// <summary>
        /// Returns null if no table named "Printers" is present, so the TableName set below must
        /// not change.
        /// </summary>
        public PrintersDataTable Printers => (PrintersDataTable)Tables["Printers"];

        public class PrintersDataTable : TypedTableBase<PrintersRow>
        {
            public PrintersDataTable()
            {
                TableName = "Printers";
                Columns.Add("PrinterID", typeof(int));
                Columns.Add("PrinterName", typeof(string));
                Columns.Add("IsRetired", typeof(bool));
                Columns.Add("IsValid", typeof(bool));
                Columns.Add("DateCreated", typeof(DateTime));
                Columns.Add("DateRetired", typeof(DateTime));
                Columns.Add("CreatedBy", typeof(string));
                Columns.Add("RetiredBy", typeof(string));
            }

            public int Count => Rows.Count;

            /// <summary>
            /// The cast works because NewRowFromBuilder makes every row the table creates a
            /// PrintersRow; an index outside 0 to Count - 1 throws IndexOutOfRangeException.
            /// </summary>
            public PrintersRow this[int index] => (PrintersRow)Rows[index];

            /// <summary>
            /// Returns a detached row, which joins the table only after Rows.Add.
            /// </summary>
            public PrintersRow NewPrintersRow() => (PrintersRow)NewRow();

            protected override Type GetRowType() => typeof(PrintersRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new PrintersRow(builder);
        }

        public class PrintersRow : DataRow
        {
            internal PrintersRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// PrinterID has no IsPrinterIDNull check below, so a DBNull PrinterID can only be
            /// detected with IsNull("PrinterID") before this getter is called; the getter itself
            /// throws InvalidCastException.
            /// </summary>
            public int PrinterID { get => (int)this["PrinterID"]; set => this["PrinterID"] = value; }
            public string PrinterName { get => (string)this["PrinterName"]; set => this["PrinterName"] = value; }
            public bool IsRetired { get => (bool)this["IsRetired"]; set => this["IsRetired"] = value; }
            public bool IsValid { get => (bool)this["IsValid"]; set => this["IsValid"] = value; }
            public DateTime DateCreated { get => (DateTime)this["DateCreated"]; set => this["DateCreated"] = value; }
            public DateTime DateRetired { get => (DateTime)this["DateRetired"]; set => this["DateRetired"] = value; }
            public string CreatedBy { get => (string)this["CreatedBy"]; set => this["CreatedBy"] = value; }
            public string RetiredBy { get => (string)this["RetiredBy"]; set => this["RetiredBy"] = value; }

            public bool IsPrinterNameNull() => IsNull("PrinterName");
            public bool IsIsRetiredNull() => IsNull("IsRetired");
            public bool IsIsValidNull() => IsNull("IsValid");
            public bool IsDateCreatedNull() => IsNull("DateCreated");
            /// <summary>
            /// For example, for a printer row merged in with DateRetired empty, this returns true,
            /// and reading DateRetired would then throw.
            /// </summary>
            public bool IsDateRetiredNull() => IsNull("DateRetired");
            public bool IsCreatedByNull() => IsNull("CreatedBy");
            public bool IsRetiredByNull() => IsNull("RetiredBy");
        }
    }
}
