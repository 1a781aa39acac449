/*
 * Builds an in-memory DataSet with one ConfirmationProfiles table of five columns and typed access
 * to its rows. The table overrides row creation so every row it makes is a
 * ConfirmationProfilesRow. That is what lets the indexer and NewConfirmationProfilesRow cast
 * without failing. The row properties then read and write cells by column name.
 */
using System;
using System.Data;

namespace Trace.Common.Transactions.DataAccess
{
    /// <summary>
    /// Typed DataSet for confirmation profiles; the procedures' rows are merged in by column name.
    /// </summary>
    public class ConfirmationDataSet : DataSet
    {
        public ConfirmationDataSet()
        {
            DataSetName = "ConfirmationDataSet";
            Tables.Add(new ConfirmationProfilesDataTable());
        }

        /// <summary>
        /// Looks the table up by the name set in its constructor. If the two names ever differ, the
        /// lookup yields null.
        /// </summary>
        public ConfirmationProfilesDataTable ConfirmationProfiles => (ConfirmationProfilesDataTable)Tables["ConfirmationProfiles"];

        public class ConfirmationProfilesDataTable : TypedTableBase<ConfirmationProfilesRow>
        {
            public ConfirmationProfilesDataTable()
            {
                TableName = "ConfirmationProfiles";
                Columns.Add("ConfirmationProfileID", typeof(int));
                Columns.Add("ConfirmationProfileName", typeof(string));
                Columns.Add("TeamID", typeof(string));
                Columns.Add("DateScheduledFieldID", typeof(int));
                Columns.Add("IsActive", typeof(bool));
            }

            public int Count => Rows.Count;

            public ConfirmationProfilesRow this[int index] => (ConfirmationProfilesRow)Rows[index];

            public ConfirmationProfilesRow NewConfirmationProfilesRow() => (ConfirmationProfilesRow)NewRow();

            protected override Type GetRowType() => typeof(ConfirmationProfilesRow);

            /// <summary>
            /// NewRow and row loads call this. Returning the typed row here keeps the casts in the
            /// indexer and NewConfirmationProfilesRow valid.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new ConfirmationProfilesRow(builder);
        }

        public class ConfirmationProfilesRow : DataRow
        {
            internal ConfirmationProfilesRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// Each getter casts the cell directly, so reading a DBNull cell throws
            /// InvalidCastException. Check the matching Is...Null method first;
            /// ConfirmationProfileID has no such method.
            /// </summary>
            public int ConfirmationProfileID { get => (int)this["ConfirmationProfileID"]; set => this["ConfirmationProfileID"] = value; }
            public string ConfirmationProfileName { get => (string)this["ConfirmationProfileName"]; set => this["ConfirmationProfileName"] = value; }
            public string TeamID { get => (string)this["TeamID"]; set => this["TeamID"] = value; }
            public int DateScheduledFieldID { get => (int)this["DateScheduledFieldID"]; set => this["DateScheduledFieldID"] = value; }
            public bool IsActive { get => (bool)this["IsActive"]; set => this["IsActive"] = value; }

            public bool IsConfirmationProfileNameNull() => IsNull("ConfirmationProfileName");
            public bool IsTeamIDNull() => IsNull("TeamID");
            public bool IsDateScheduledFieldIDNull() => IsNull("DateScheduledFieldID");
            public bool IsIsActiveNull() => IsNull("IsActive");
        }
    }
}
