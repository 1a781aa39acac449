/*
 * Document assignment scope. All is 0, the default for an unset field.
 */
namespace Trace.Common.Documents
{
    public enum DocumentAssignmentUseTypes
    {
        All = 0,
        Fax = 1
    }
}
