/*
 * Row shape that Dapper fills by column name from the fax-list procedure.
 */
namespace Trace.Common.Physician.Models
{
    public class FaxNameItem
    {
        public int PhysicianId { get; set; }
        public string FullName { get; set; }
        public string Fax { get; set; }
    }
}
