/*
 * Saves an auto-index event and its custom field values through ServerDataAccess, into the
 * database named by the configuration's server. It can first rewrite the event's timestamp into
 * server-local time. It then writes the event row and uses the returned id to write one row per
 * custom field.
 */
#nullable disable
using System;
using System.Globalization;
using System.Threading.Tasks;
using Trace.Common.Clients;
using Trace.Common.Clients.DataAccess;
using Trace.Integration.Lib.Api.Configuration;

namespace Trace.Integration.Lib.Api.AutoIndexEvents.Data
{
    public class AutoIndexEventRepository: IAutoIndexEventRepository
    {
        #region Settings

        private IConfigurationProvider Configuration { get; set; }
        #endregion

        #region Setup

        public AutoIndexEventRepository(IConfigurationProvider configurationProvider)
        {
            this.Configuration = configurationProvider;
        }

        #endregion

        #region Data Methods

        public async Task Create(AutoIndexEvent indexEvent)
        {
            var aldavoDbString = this.Configuration.Server.AldavoDb;

            DateTimeOffset? convertedDateTimeOffset = null;
            // When enabled and a UTC stamp is present, the offset in effect now, not the one at
            // the stamp's time, is added. For example, 12:00 UTC with a -05:00 server offset
            // becomes 07:00, and this also overwrites the event's DateStamp text.
            if (Configuration.ConvertAutoIndexTimestampToServerTimezone)
            {
                if (indexEvent.DateStampUtc != null)
                {
                    var newDateTimeOffset = indexEvent.DateStampUtc.Value;
                    TimeSpan offset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                    newDateTimeOffset = newDateTimeOffset.Add(offset);
                    indexEvent.DateStamp = newDateTimeOffset.ToString(CultureInfo.InvariantCulture);
                    convertedDateTimeOffset = newDateTimeOffset;
                }
            }
            
            try
            {
                // Only the wall clock DateTime is stored, and the offset is dropped. Parsing uses
                // the current culture when the stamp was not converted above.
                var dateTimeOffset = convertedDateTimeOffset ?? DateTimeOffset.Parse(indexEvent.DateStamp);
                var autoIndexEventId = ServerDataAccess.CreateRecord(indexEvent.UserName, indexEvent.Mrn,
                    indexEvent.AccountNumber, indexEvent.UserId, dateTimeOffset.DateTime, aldavoDbString);
                // Each field object passed in gets the new event id set on it, and a copy is
                // written. Rows written before a failing insert are not removed here.
                foreach (var autoIndexCustomField in indexEvent.CustomFields)
                {
                    autoIndexCustomField.AutoIndexEventId = autoIndexEventId;
                    ServerDataAccess.CreateAutoIndexCustomField(new Common.Clients.AutoIndexCustomField
                    {
                        AutoIndexCustomFieldId = autoIndexCustomField.AutoIndexCustomFieldId,
                        AutoIndexEventId = autoIndexCustomField.AutoIndexEventId,
                        CustomFieldId = autoIndexCustomField.CustomFieldId,
                        CustomFieldValue = autoIndexCustomField.CustomFieldValue,
                    }, aldavoDbString);
                }
            }
            catch (Exception)
            {
                // Rethrows the original exception unchanged, keeping its stack trace.
                throw;
            }
        }

        #endregion
    }
}
