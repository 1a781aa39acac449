/*
 * Patient data edit states, with New as the default 0.
 */
namespace Trace.Common.Patients
{
    public enum PatientDataStateEnum
    {
        New = 0,
        Editing = 1,
        Saved = 2
    }
}
