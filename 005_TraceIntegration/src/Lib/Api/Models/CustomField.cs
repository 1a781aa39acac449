/*
 * Model with no properties; its constructor takes no arguments and does nothing.
 */
namespace Trace.Integration.Lib.Api.Models
{
    public class CustomField
    {
        public CustomField() 
        {
        }
    }
}
