/*
 * Holds an HL7 patient id and an account number as settable properties.
 */
namespace Trace.Integration.Lib.Api.Models
{
    public class Visit
    {
        public int Hl7PatientId { get; set; }
        public string AccountNumber { get; set; }
    }
}
