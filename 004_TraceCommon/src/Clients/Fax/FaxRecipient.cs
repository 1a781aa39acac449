/*
 * Fax recipients read from the user's FaxRecipients dataset rows. Each row is copied into a plain
 * object, and null text columns become empty strings.
 */
using LandaRen.Core;
using LandaRen.Core.Utilities;
using System.Collections.Generic;
using System;
using Trace.Common.Clients.DataAccess;

namespace Trace.Common.Clients.Fax
{
    public class FaxRecipient
    {
        public int DialID { get; set; }
        public string GroupName { get; set; }
        public string RecipientName { get; set; }
        public string PhoneNumber { get; set; }

        public static List<FaxRecipient> GetFaxRecipients(
          string userId,
          string connectionString)
        {
            // Created before the try, so if a later row throws, the rows already converted are
            // still returned after the error is logged.
            var faxRecipientList = new List<FaxRecipient>();
            try
            {
                foreach (ClientDataSet.FaxRecipientsRow row in ClientDataAccess.GetFaxRecipients(userId, connectionString))
                {
                    var faxRecipient = LoadRecipientFromRow(row);
                    // Null rows are skipped, so the result can be shorter than the row set.
                    if (faxRecipient != null)
                        faxRecipientList.Add(faxRecipient);
                }
            }
            catch (Exception ex)
            {
                Log.LogException((ApplicationEnum)45, "FaxRecipient.GetFaxRecipients", "User ID: " + userId, ex);
            }
            return faxRecipientList;
        }

        private static FaxRecipient LoadRecipientFromRow(ClientDataSet.FaxRecipientsRow row)
        {
            if (row == null)
            {
                return null;
            }

            // DialID is read without a null check. Description becomes GroupName, and a null
            // Description, PhoneNum or DestName becomes an empty string rather than null.
            return new FaxRecipient
            {
                DialID = row.DialID,
                GroupName = row.IsDescriptionNull() ? string.Empty : row.Description,
                PhoneNumber = row.IsPhoneNumNull() ? string.Empty : row.PhoneNum,
                RecipientName = row.IsDestNameNull() ? string.Empty : row.DestName
            };
        }
    }
}
