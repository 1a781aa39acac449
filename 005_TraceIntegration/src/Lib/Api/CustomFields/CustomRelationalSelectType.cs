/*
 * Kinds of relational custom select; Physician is zero and the default.
 */
namespace Trace.Integration.Lib.Api.CustomFields
{
    public enum CustomRelationalSelectType
    {
        Physician = 0
    }
}
