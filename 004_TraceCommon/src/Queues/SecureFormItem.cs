/*
 * Holds one secure form row as returned by SecureFormDataAccess.GetByCloudId.
 */
namespace Trace.Common.Queues
{
    public class SecureFormItem
    {
        public int SecureFormID { get; set; }
        public string RequestingUserID { get; set; }
        public int CloudSecureFormID { get; set; }
    }
}
