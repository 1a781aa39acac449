/*
 * Declares asynchronous creation of an auto-index event from given data.
 */
using System.Threading.Tasks;

namespace Trace.Integration.Lib.Api.AutoIndexEvents
{
    public interface IAutoIndexEventService
    {
        Task Create(AutoIndexEvent newEventData);
    }
}
