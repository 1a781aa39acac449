using System;
using System.Data;
using Trace.Common.Clients;
using Trace.Common.Patients.DataAccess;
using Xunit;

namespace Enterprise.Tests.Common
{
    public class ClientTests
    {
        [Fact]
        public void ClientEncryptionRoundTrips()
        {
            var cipher = ClientEncryption.EncryptString("{\"UserID\":\"jdoe\",\"PassPhrase\":\"s3cret\"}");

            Assert.DoesNotContain("jdoe", cipher);
            Assert.Equal("{\"UserID\":\"jdoe\",\"PassPhrase\":\"s3cret\"}", ClientEncryption.DecryptString(cipher));
        }

        [Fact]
        public void TypedPatientTableMergesRowsWithTheProcedureColumnTypes()
        {
            // The columns and types a SqlDataReader gives for Patients_GetDataByVisitID.
            var loaded = new DataTable();
            loaded.Columns.Add("VisitID", typeof(int));
            loaded.Columns.Add("HL7_VisitID", typeof(int));
            loaded.Columns.Add("AdmitDate", typeof(DateTime));
            loaded.Columns.Add("PatientDob", typeof(DateTime));
            loaded.Columns.Add("PatientName", typeof(string));
            loaded.Columns.Add("MedicalRecordNumber", typeof(string));
            loaded.Rows.Add(17, DBNull.Value, new DateTime(2024, 3, 1), new DateTime(1960, 5, 4), "Doe, Jane", "MRN-9");

            var patients = new PatientDataSet.PatientsDataTable();
            patients.Merge(loaded);

            Assert.Equal(1, patients.Count);
            Assert.Equal(17, patients[0].VisitID);
            Assert.True(patients[0].IsHL7_VisitIDNull());
            Assert.Equal(new DateTime(1960, 5, 4), patients[0].PatientDob);
            Assert.Equal("MRN-9", patients[0].MedicalRecordNumber);
            Assert.True(patients[0].IsSiteIDNull());
        }
    }
}
