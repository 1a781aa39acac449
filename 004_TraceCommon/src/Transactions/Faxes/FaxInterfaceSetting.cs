/*
 * Fax interface settings held as name and value pairs with a Guid ID. The static methods sanitize
 * the connection string and call FaxDataAccess. LoadFromRow turns each returned row into an
 * instance.
 */
using System;
using System.Collections.Generic;
using Trace.Common.Transactions.Faxes.DataAccess;
using Trace.Common.Transactions.Faxes.Models;
using LandaRen.Core.Utilities;

namespace Trace.Common.Transactions.Faxes
{
    public class FaxInterfaceSetting
    {
        public Guid SettingID { get; set; }
        public FaxInterfaceTypes InterfaceID { get; set; }
        public string SettingName { get; set; }
        public string SettingValue { get; set; }

        public static List<FaxInterfaceSetting> GetAllSettingsForFaxInterface(FaxInterfaceTypes faxInterfaceType, string connectionString)
        {
            var activeSettings = new List<FaxInterfaceSetting>();
            // The enum is passed as its integer value.
            var settingRows = FaxDataAccess.GetAllSettingForFaxInterface((int)faxInterfaceType, connectionString.SanitizeConnectionString());
            foreach (var row in settingRows)
            {
                var setting = LoadFromRow(row);
                // Rows that map to null are left out of the result.
                if (setting != null)
                {
                    activeSettings.Add(setting);
                }
            }
            return activeSettings;
        }

        public static void SaveSetting(FaxInterfaceSetting interfaceSetting, string connectionString)
        {
            FaxDataAccess.SaveFaxInterfaceSetting(interfaceSetting, connectionString.SanitizeConnectionString());
        }

        public static bool SettingExists(Guid settingId, string connectionString)
        {
            return FaxDataAccess.FaxInterfaceSettingExists(settingId, connectionString.SanitizeConnectionString());
        }

        #region Helpers

        private static FaxInterfaceSetting LoadFromRow(FaxInterfaceSettingData row)
        {
            if (row == null) return null;

            // Unlike the account mapping, this has no try/catch, so a mapping exception reaches
            // the caller.
            return new FaxInterfaceSetting()
                   {
                       SettingID = row.SettingID,
                       InterfaceID = (FaxInterfaceTypes)row.InterfaceID,
                       SettingName = row.SettingName,
                       SettingValue = row.SettingValue
                   };
        }
        #endregion
    }
}
