/*
 * Manages transfer profile settings rows. It reads them by profile id or by settings id, and
 * creates, updates or deletes a single row, each time through a new data access object on the
 * server's database. Create is the only method with logic of its own: it fills in a missing
 * settings id before the insert.
 */
using System;
using System.Collections.Generic;
using Trace.Common.Patients;
using Trace.Integration.Export.Admin.Profiles.DataAccess;
using LandaRen.Core.Utilities;
using Trace.Integration.Export.Transactions.DataAccess;
using LandaRen.Core.Servers;

namespace Trace.Integration.Export.Admin.Profiles
{
    public class Settings
    {
        public Settings(Server currentServer)
        {
            CurrentServer = currentServer;
        }

        public Server CurrentServer { get; set; }

        /// <summary>
        /// Returns the settings rows keyed by profile id. The Export client reads only the first
        /// entry of this list, and in two places it assumes that entry exists.
        /// </summary>
        public List<TransferProfileSettingItem> GetProfileSettings(Guid transferProfileId)
        {
            var dataAccess = new TransferProfileSettingsDataAccess(CurrentServer.AldavoDb);
            return dataAccess.GetProfileSettings(transferProfileId);
        }

        /// <summary>
        /// Get Transfer profile settings.
        /// </summary>
        /// <param name="transferProfileSettingsId"></param>
        /// <returns></returns>
        public List<TransferProfileSettingItem> GetSettings(Guid transferProfileSettingsId)
        {
            // Keyed by the settings row id rather than the profile id, yet it still returns a
            // list.
            var dataAccess = new TransferProfileSettingsDataAccess(CurrentServer.AldavoDb);
            return dataAccess.GetSettings(transferProfileSettingsId);
        }

        public void Create(TransferProfileParams param)
        {
            var dataAccess = new TransferProfileSettingsDataAccess(CurrentServer.AldavoDb);
            // An empty id is replaced on the caller's own param object. After the call,
            // param.TransferProfileSettingId holds the id that was inserted, and callers can read
            // it back from there. A non-empty id is passed through unchanged.
            if (param.TransferProfileSettingId == Guid.Empty)
            {
                param.TransferProfileSettingId = Guid.NewGuid();
            }
            dataAccess.Create(param);
        }

        /// <summary>
        /// Update a Transfer Settings base column values.
        /// Note that this code is reponsible for write all columns.
        /// </summary>
        /// <param name="param"></param>
        public void Update(TransferProfileParams param)
        {
            var dataAccess = new TransferProfileSettingsDataAccess(CurrentServer.AldavoDb);
            // No id is generated here, so param must already carry the id of an existing row.
            dataAccess.Update(param);
        }

        /// <summary>
        /// Removes one row by its settings id, not by profile id.
        /// </summary>
        public void Delete(Guid transferProfileSettingId)
        {
            var dataAccess = new TransferProfileSettingsDataAccess(CurrentServer.AldavoDb);
            dataAccess.Delete(transferProfileSettingId);
        }
    }
}
