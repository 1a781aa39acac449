/*
 * Thin facade over StandardFieldDataAccess for standard field items and their metadata. It holds
 * only the Server given to the constructor. Every method opens a fresh data-access object on that
 * server's AldavoDb and forwards its arguments unchanged, so nothing is kept between calls.
 */
using System.Collections.Generic;

using LandaRen.Core.Servers;

using Trace.Common.StandardFields.DataAccess;
using StandardFieldItem = Trace.Common.StandardFields.Models.StandardFieldItem;
using StandardFieldMetaDataItem = Trace.Common.StandardFields.Models.StandardFieldMetaDataItem;

namespace Trace.Clients.Tracker.StandardFields
{
    public class StandardFields
    {
        /// <summary>
        /// The server must not be null. It is first dereferenced only when a method runs, so a null
        /// shows up then as a NullReferenceException.
        /// </summary>
        public StandardFields(Server curServer)
        {
            CurrentServer = curServer;
        }
        private Server CurrentServer { get; set; }

        /// <summary>
        /// Team-level lookup: the private overload receives null for hospital and department, so
        /// only teamId narrows the query.
        /// </summary>
        public List<StandardFieldItem> GetStandardFieldDetails(string teamId)
        {
            return GetStandardFieldDetails(null, null, teamId);
        }

        private List<StandardFieldItem> GetStandardFieldDetails(string hospitalId, string departmentId, string teamId)
        {
            var db = new StandardFieldDataAccess(CurrentServer.AldavoDb);
            var fieldInfo = db.GetStandardFieldDetails(hospitalId, departmentId, teamId);

            return fieldInfo;
        }

        public List<StandardFieldMetaDataItem> GetAllFields()
        {
            var db = new StandardFieldDataAccess(CurrentServer.AldavoDb);

            return db.GetAllFields();
        }

        public void Insert(string type, string typeId, System.Collections.ObjectModel.Collection<StandardFieldItem> items)
        {
            var db = new StandardFieldDataAccess(CurrentServer.AldavoDb);

            db.Insert(type, typeId, items);
        }

        public void Update(int standardFieldMetaDataId, bool isRequired)
        {
            var db = new StandardFieldDataAccess(CurrentServer.AldavoDb);

            db.Update(standardFieldMetaDataId, isRequired);
        }

        public void Delete(string type, string typeId)
        {
            var db = new StandardFieldDataAccess(CurrentServer.AldavoDb);

            db.Delete(type, typeId);
        }
    }
}
