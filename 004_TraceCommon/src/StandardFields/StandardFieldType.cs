/*
 * Standard patient field identifiers from 1 to 8. 0 is not a member, so an unset value matches
 * none.
 */
namespace Trace.Common.StandardFields
{
    public enum StandardFieldType
    {
        PatientLastName = 1,
        PatientFirstName = 2,
        AccountNumber = 3,
        MedicalRecordNumber = 4,
        DateOfBirth = 5,
        Payer = 6,
        PatientInsuranceID = 7,
        AdmitDate = 8
    }
}
