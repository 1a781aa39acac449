/*
 * Two enums for the patient screens: which view is showing, and what data entry is for.
 */
namespace LandaRen.Client.PixCert
{
    enum PatientViewMode
    {
        PatientList,
        PatientDataEntry
    }

    enum PatientDataEntryMode
    {
        NewPatient,
        EditPatient,
        SearchPatient,
        SearchResultPatient
    }
}
