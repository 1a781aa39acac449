/*
 * Wraps an IAutoIndexEventRepository given at construction and hands each new auto-index event to
 * it without checks or changes.
 */
#nullable disable
using System;
using System.Threading.Tasks;
using Trace.Common.Clients;
using Trace.Integration.Lib.Api.AutoIndexEvents.Data;

namespace Trace.Integration.Lib.Api.AutoIndexEvents
{
    public class AutoIndexEventService : IAutoIndexEventService
    {
        #region Settings

        /// <summary>
        /// Set only by the constructor, so a null repository makes Create throw when called.
        /// </summary>
        private IAutoIndexEventRepository Repository { get; set; }

        #endregion

        #region Setup

        public AutoIndexEventService(IAutoIndexEventRepository autoIndexEventRepository)
        {
            Repository = autoIndexEventRepository;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Passes the event through to the repository unchanged. Storage errors reach the caller.
        /// </summary>
        public async Task Create(AutoIndexEvent newEventData)
        {
            // Awaited, so the returned task completes only after the repository's save finishes.
            await Repository.Create(newEventData);
        }

        #endregion
    }
}
