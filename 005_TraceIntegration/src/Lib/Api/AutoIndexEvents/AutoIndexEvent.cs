#nullable disable
using System;
using System.Collections.Generic;
using Trace.Common.Clients;

namespace Trace.Integration.Lib.Api.AutoIndexEvents
{
    public class AutoIndexEvent
    {
        /// <summary>
        /// Parsed by DateTimeOffset.Parse when saved. It is overwritten from DateStampUtc when
        /// server time zone conversion is enabled.
        /// </summary>
        public string DateStamp { get; set; }

        public string Mrn { get; set; }

        public string UserName { get; set; }

        public string UserId { get; set; }

        public string AccountNumber { get; set; }

        /// <summary>
        /// Must not be null: saving iterates it, and a null list ends the save with an error after
        /// the event row is written.
        /// </summary>
        public List<AutoIndexCustomField> CustomFields { get; set; }

        public DateTime? DateStampUtc { get; set; }

        public TimeSpan? LocalTimeOffset { get; set; }
    }
}
