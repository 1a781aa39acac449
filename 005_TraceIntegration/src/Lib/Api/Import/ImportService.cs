/*
 * Empty service class whose constructor takes no arguments and does nothing.
 */
namespace Trace.Integration.Lib.Api.Import
{
    public class ImportService
    {
        public ImportService() 
        {
        }
    }
}
