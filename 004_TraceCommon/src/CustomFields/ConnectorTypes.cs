/*
 * Custom-field connector kinds. HL7Physician is 0, the enum's default value.
 */
namespace Trace.Common.CustomFields
{
    public enum ConnectorTypes
    {
        HL7Physician = 0
    }
}
