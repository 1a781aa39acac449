/*
 * Defines a DataSet with five typed tables and matching typed rows: the user, their team,
 * department and hospital ids, fax speed dials, custom fields and standard fields. The constructor
 * creates every table with its columns, and each typed accessor finds its table again by
 * TableName, so the names must match in both places. Each table overrides GetRowType and
 * NewRowFromBuilder, so rows it creates are of its typed row class. Typed row properties cast the
 * stored value directly, so callers must check the IsXxxNull methods before reading a column that
 * may hold DBNull.
 */
using System;
using System.Data;

namespace Trace.Common.Clients.DataAccess
{
    /// <summary>
    /// Typed DataSet for what the client programs load: the user, their team, department and hospital,
    /// fax speed dials, custom fields and standard fields. Rows are merged in by column name.
    /// </summary>
    public class ClientDataSet : DataSet
    {
        public ClientDataSet()
        {
            // DataSetName becomes the root element name when the set is written as XML.
            DataSetName = "ClientDataSet";
            // Tables are added in a fixed order, but the accessors below find them by name, not by
            // position.
            Tables.Add(new UserDataTable());
            Tables.Add(new HDTDataDataTable());
            Tables.Add(new FaxRecipientsDataTable());
            Tables.Add(new CustomFieldsDataTable());
            Tables.Add(new StandardFieldsDataTable());
        }

        /// <summary>
        /// Returns null if the table has been removed, and the cast fails if another DataTable type
        /// is put in under the same name.
        /// </summary>
        public UserDataTable User => (UserDataTable)Tables["User"];

        public HDTDataDataTable HDTData => (HDTDataDataTable)Tables["HDTData"];

        public FaxRecipientsDataTable FaxRecipients => (FaxRecipientsDataTable)Tables["FaxRecipients"];

        public CustomFieldsDataTable CustomFields => (CustomFieldsDataTable)Tables["CustomFields"];

        public StandardFieldsDataTable StandardFields => (StandardFieldsDataTable)Tables["StandardFields"];

        public class UserDataTable : TypedTableBase<UserRow>
        {
            public UserDataTable()
            {
                TableName = "User";
                Columns.Add("FirstName", typeof(string));
                Columns.Add("LastName", typeof(string));
                Columns.Add("HomeTeam", typeof(string));
                Columns.Add("Active", typeof(string));
            }

            /// <summary>
            /// Count only mirrors Rows.Count; the same pattern repeats in every table below.
            /// </summary>
            public int Count => Rows.Count;

            /// <summary>
            /// An index at or beyond Count throws from Rows.
            /// </summary>
            public UserRow this[int index] => (UserRow)Rows[index];

            /// <summary>
            /// The new row is detached: it must be added to Rows before it is counted or merged.
            /// </summary>
            public UserRow NewUserRow() => (UserRow)NewRow();

            /// <summary>
            /// GetRowType and NewRowFromBuilder together make the table create UserRow instances,
            /// which the casts in the indexer and in NewUserRow rely on.
            /// </summary>
            protected override Type GetRowType() => typeof(UserRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new UserRow(builder);
        }

        public class UserRow : DataRow
        {
            /// <summary>
            /// Internal, so outside this assembly rows come only from the table's builder.
            /// </summary>
            internal UserRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// Reading a column that holds DBNull throws InvalidCastException, so call
            /// IsFirstNameNull first; the same holds for every typed property below.
            /// </summary>
            public string FirstName { get => (string)this["FirstName"]; set => this["FirstName"] = value; }
            public string LastName { get => (string)this["LastName"]; set => this["LastName"] = value; }
            public string HomeTeam { get => (string)this["HomeTeam"]; set => this["HomeTeam"] = value; }
            public string Active { get => (string)this["Active"]; set => this["Active"] = value; }

            public bool IsFirstNameNull() => IsNull("FirstName");
            public bool IsLastNameNull() => IsNull("LastName");
            public bool IsHomeTeamNull() => IsNull("HomeTeam");
            public bool IsActiveNull() => IsNull("Active");
        }

        /// <summary>
        /// No PrimaryKey is set, so several HDTData rows, even identical ones, can be present.
        /// </summary>
        public class HDTDataDataTable : TypedTableBase<HDTDataRow>
        {
            public HDTDataDataTable()
            {
                TableName = "HDTData";
                Columns.Add("Team", typeof(string));
                Columns.Add("DepartmentID", typeof(string));
                Columns.Add("HospitalID", typeof(string));
            }

            public int Count => Rows.Count;

            public HDTDataRow this[int index] => (HDTDataRow)Rows[index];

            public HDTDataRow NewHDTDataRow() => (HDTDataRow)NewRow();

            protected override Type GetRowType() => typeof(HDTDataRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new HDTDataRow(builder);
        }

        public class HDTDataRow : DataRow
        {
            internal HDTDataRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string Team { get => (string)this["Team"]; set => this["Team"] = value; }
            public string DepartmentID { get => (string)this["DepartmentID"]; set => this["DepartmentID"] = value; }
            public string HospitalID { get => (string)this["HospitalID"]; set => this["HospitalID"] = value; }

            public bool IsTeamNull() => IsNull("Team");
            public bool IsDepartmentIDNull() => IsNull("DepartmentID");
            public bool IsHospitalIDNull() => IsNull("HospitalID");
        }

        /// <summary>
        /// No key is set here either, so duplicate DialID values are accepted.
        /// </summary>
        public class FaxRecipientsDataTable : TypedTableBase<FaxRecipientsRow>
        {
            public FaxRecipientsDataTable()
            {
                TableName = "FaxRecipients";
                Columns.Add("DialID", typeof(int));
                Columns.Add("Description", typeof(string));
                Columns.Add("PhoneNum", typeof(string));
                Columns.Add("DestName", typeof(string));
            }

            public int Count => Rows.Count;

            public FaxRecipientsRow this[int index] => (FaxRecipientsRow)Rows[index];

            public FaxRecipientsRow NewFaxRecipientsRow() => (FaxRecipientsRow)NewRow();

            protected override Type GetRowType() => typeof(FaxRecipientsRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new FaxRecipientsRow(builder);
        }

        public class FaxRecipientsRow : DataRow
        {
            internal FaxRecipientsRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// DialID has no matching null check, so reading it on a row that holds DBNull throws.
            /// </summary>
            public int DialID { get => (int)this["DialID"]; set => this["DialID"] = value; }
            public string Description { get => (string)this["Description"]; set => this["Description"] = value; }
            public string PhoneNum { get => (string)this["PhoneNum"]; set => this["PhoneNum"] = value; }
            public string DestName { get => (string)this["DestName"]; set => this["DestName"] = value; }

            public bool IsDescriptionNull() => IsNull("Description");
            public bool IsPhoneNumNull() => IsNull("PhoneNum");
            public bool IsDestNameNull() => IsNull("DestName");
        }

        /// <summary>
        /// No table in this set sets PrimaryKey, so Rows.Find cannot be used to look up a field by
        /// FieldID.
        /// </summary>
        public class CustomFieldsDataTable : TypedTableBase<CustomFieldsRow>
        {
            public CustomFieldsDataTable()
            {
                TableName = "CustomFields";
                Columns.Add("FieldID", typeof(int));
                Columns.Add("FieldType", typeof(string));
                Columns.Add("FieldName", typeof(string));
                Columns.Add("DefaultValue", typeof(string));
                Columns.Add("Required", typeof(bool));
                Columns.Add("RecordType", typeof(string));
            }

            public int Count => Rows.Count;

            public CustomFieldsRow this[int index] => (CustomFieldsRow)Rows[index];

            public CustomFieldsRow NewCustomFieldsRow() => (CustomFieldsRow)NewRow();

            protected override Type GetRowType() => typeof(CustomFieldsRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new CustomFieldsRow(builder);
        }

        public class CustomFieldsRow : DataRow
        {
            internal CustomFieldsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public int FieldID { get => (int)this["FieldID"]; set => this["FieldID"] = value; }
            public string FieldType { get => (string)this["FieldType"]; set => this["FieldType"] = value; }
            public string FieldName { get => (string)this["FieldName"]; set => this["FieldName"] = value; }
            public string DefaultValue { get => (string)this["DefaultValue"]; set => this["DefaultValue"] = value; }
            /// <summary>
            /// Required is a bool column, so a row that leaves it empty throws on read unless
            /// IsRequiredNull is checked first.
            /// </summary>
            public bool Required { get => (bool)this["Required"]; set => this["Required"] = value; }
            public string RecordType { get => (string)this["RecordType"]; set => this["RecordType"] = value; }

            public bool IsFieldIDNull() => IsNull("FieldID");
            public bool IsFieldTypeNull() => IsNull("FieldType");
            public bool IsFieldNameNull() => IsNull("FieldName");
            public bool IsDefaultValueNull() => IsNull("DefaultValue");
            public bool IsRequiredNull() => IsNull("Required");
            public bool IsRecordTypeNull() => IsNull("RecordType");
        }

        /// <summary>
        /// Columns are added with no default values, so any column left unset on a new row reads as
        /// DBNull.
        /// </summary>
        public class StandardFieldsDataTable : TypedTableBase<StandardFieldsRow>
        {
            public StandardFieldsDataTable()
            {
                TableName = "StandardFields";
                Columns.Add("StandardFieldID", typeof(int));
                Columns.Add("Description", typeof(string));
                Columns.Add("IsRequired", typeof(bool));
            }

            public int Count => Rows.Count;

            public StandardFieldsRow this[int index] => (StandardFieldsRow)Rows[index];

            public StandardFieldsRow NewStandardFieldsRow() => (StandardFieldsRow)NewRow();

            protected override Type GetRowType() => typeof(StandardFieldsRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new StandardFieldsRow(builder);
        }

        public class StandardFieldsRow : DataRow
        {
            internal StandardFieldsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public int StandardFieldID { get => (int)this["StandardFieldID"]; set => this["StandardFieldID"] = value; }
            public string Description { get => (string)this["Description"]; set => this["Description"] = value; }
            public bool IsRequired { get => (bool)this["IsRequired"]; set => this["IsRequired"] = value; }

            public bool IsStandardFieldIDNull() => IsNull("StandardFieldID");
            public bool IsDescriptionNull() => IsNull("Description");
            /// <summary>
            /// The doubled "IsIs" comes from applying the Is...Null naming pattern to the
            /// IsRequired column.
            /// </summary>
            public bool IsIsRequiredNull() => IsNull("IsRequired");
        }
    }
}
