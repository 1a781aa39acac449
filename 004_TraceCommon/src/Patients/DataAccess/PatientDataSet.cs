/*
 * Keeps a patient visit's data in two typed tables: one with the visit's demographic and insurance
 * columns, and one that pairs HL7 visit ids with visit ids. The constructor builds both tables,
 * and the Patients and PatientIds properties find them again by table name, so each TableName must
 * stay equal to the string its accessor looks up. Each table builds its own row class, and each
 * row reads and writes its columns by name with a cast, so a caller checks the matching IsXNull
 * method before reading a column that may hold DBNull.
 */
using System;
using System.Data;

namespace Trace.Common.Patients.DataAccess
{
    /// <summary>
    /// Typed DataSet for a patient visit and for the visit ids of a transaction's patient; the
    /// procedures' rows are merged in by column name.
    /// </summary>
    public class PatientDataSet : DataSet
    {
        public PatientDataSet()
        {
            DataSetName = "PatientDataSet";
            // A DataSet throws DuplicateNameException when a second table with an existing name is
            // added, so the two TableName values must differ.
            Tables.Add(new PatientsDataTable());
            Tables.Add(new PatientIdsDataTable());
        }

        /// <summary>
        /// Tables returns null for an unknown name, so if the table is renamed this property
        /// returns null instead of throwing.
        /// </summary>
        public PatientsDataTable Patients => (PatientsDataTable)Tables["Patients"];

        public PatientIdsDataTable PatientIds => (PatientIdsDataTable)Tables["PatientIds"];

        public class PatientsDataTable : TypedTableBase<PatientsRow>
        {
            public PatientsDataTable()
            {
                TableName = "Patients";
                // No column sets AllowDBNull to false, so every column of both tables accepts
                // DBNull, and the typed getters can read it.
                Columns.Add("VisitID", typeof(int));
                Columns.Add("HL7_VisitID", typeof(int));
                Columns.Add("AdmitDate", typeof(DateTime));
                Columns.Add("PatientDob", typeof(DateTime));
                Columns.Add("PatientAccountNumber", typeof(string));
                Columns.Add("PatientName", typeof(string));
                Columns.Add("PatientFirstName", typeof(string));
                Columns.Add("PatientLastName", typeof(string));
                Columns.Add("MedicalRecordNumber", typeof(string));
                Columns.Add("InsuranceCompanyName", typeof(string));
                Columns.Add("PolicyNumber", typeof(string));
                Columns.Add("SiteID", typeof(string));
            }

            public int Count => Rows.Count;

            /// <summary>
            /// Throws IndexOutOfRangeException when index is negative or not below Count; the cast
            /// works because NewRowFromBuilder makes the table create PatientsRow objects for every
            /// row it builds.
            /// </summary>
            public PatientsRow this[int index] => (PatientsRow)Rows[index];

            /// <summary>
            /// The new row is detached: it has the table's columns, but it is not counted until it
            /// is passed to Rows.Add.
            /// </summary>
            public PatientsRow NewPatientsRow() => (PatientsRow)NewRow();

            protected override Type GetRowType() => typeof(PatientsRow);

            /// <summary>
            /// Without this override the table would create plain DataRow objects, and the casts in
            /// the indexer and NewPatientsRow would throw InvalidCastException.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new PatientsRow(builder);
        }

        public class PatientsRow : DataRow
        {
            internal PatientsRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// Reading a column that holds DBNull throws InvalidCastException; for example, for a
            /// visit merged in without a VisitID, IsVisitIDNull() returns true and the VisitID
            /// getter throws.
            /// </summary>
            public int VisitID { get => (int)this["VisitID"]; set => this["VisitID"] = value; }
            public int HL7_VisitID { get => (int)this["HL7_VisitID"]; set => this["HL7_VisitID"] = value; }
            public DateTime AdmitDate { get => (DateTime)this["AdmitDate"]; set => this["AdmitDate"] = value; }
            public DateTime PatientDob { get => (DateTime)this["PatientDob"]; set => this["PatientDob"] = value; }
            public string PatientAccountNumber { get => (string)this["PatientAccountNumber"]; set => this["PatientAccountNumber"] = value; }
            public string PatientName { get => (string)this["PatientName"]; set => this["PatientName"] = value; }
            public string PatientFirstName { get => (string)this["PatientFirstName"]; set => this["PatientFirstName"] = value; }
            public string PatientLastName { get => (string)this["PatientLastName"]; set => this["PatientLastName"] = value; }
            public string MedicalRecordNumber { get => (string)this["MedicalRecordNumber"]; set => this["MedicalRecordNumber"] = value; }
            public string InsuranceCompanyName { get => (string)this["InsuranceCompanyName"]; set => this["InsuranceCompanyName"] = value; }
            public string PolicyNumber { get => (string)this["PolicyNumber"]; set => this["PolicyNumber"] = value; }
            public string SiteID { get => (string)this["SiteID"]; set => this["SiteID"] = value; }

            /// <summary>
            /// These checks pair with the getters above; Patients rows have no SetXNull methods, so
            /// a column is cleared by assigning DBNull through the row's indexer.
            /// </summary>
            public bool IsVisitIDNull() => IsNull("VisitID");
            public bool IsHL7_VisitIDNull() => IsNull("HL7_VisitID");
            public bool IsAdmitDateNull() => IsNull("AdmitDate");
            public bool IsPatientDobNull() => IsNull("PatientDob");
            public bool IsPatientAccountNumberNull() => IsNull("PatientAccountNumber");
            public bool IsPatientNameNull() => IsNull("PatientName");
            public bool IsPatientFirstNameNull() => IsNull("PatientFirstName");
            public bool IsPatientLastNameNull() => IsNull("PatientLastName");
            public bool IsMedicalRecordNumberNull() => IsNull("MedicalRecordNumber");
            public bool IsInsuranceCompanyNameNull() => IsNull("InsuranceCompanyName");
            public bool IsPolicyNumberNull() => IsNull("PolicyNumber");
            public bool IsSiteIDNull() => IsNull("SiteID");
        }

        public class PatientIdsDataTable : TypedTableBase<PatientIdsRow>
        {
            public PatientIdsDataTable()
            {
                TableName = "PatientIds";
                // The column order is the reverse of the Patients table; this matters only for
                // access by index, because the row properties use names.
                Columns.Add("HL7_VisitID", typeof(int));
                Columns.Add("VisitID", typeof(int));
            }

            public int Count => Rows.Count;

            public PatientIdsRow this[int index] => (PatientIdsRow)Rows[index];

            public PatientIdsRow NewPatientIdsRow() => (PatientIdsRow)NewRow();

            protected override Type GetRowType() => typeof(PatientIdsRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new PatientIdsRow(builder);
        }

        public class PatientIdsRow : DataRow
        {
            internal PatientIdsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public int HL7_VisitID { get => (int)this["HL7_VisitID"]; set => this["HL7_VisitID"] = value; }
            public int VisitID { get => (int)this["VisitID"]; set => this["VisitID"] = value; }

            public bool IsHL7_VisitIDNull() => IsNull("HL7_VisitID");
            public bool IsVisitIDNull() => IsNull("VisitID");

            /// <summary>
            /// Convert.DBNull is DBNull.Value, so after this call IsHL7_VisitIDNull() returns true
            /// and the HL7_VisitID getter throws.
            /// </summary>
            public void SetHL7_VisitIDNull() => this["HL7_VisitID"] = Convert.DBNull;
            public void SetVisitIDNull() => this["VisitID"] = Convert.DBNull;
        }
    }
}
