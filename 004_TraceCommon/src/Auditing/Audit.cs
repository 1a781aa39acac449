/*
 * Writes audit events through AuditDataAccess, but every overload does nothing when the
 * IS_ADMIN_TOOL app setting converts to true. The instance overloads take their connection string
 * from the AldavoDb of the Server given to the constructor. The static overloads take a connection
 * string from the caller, so they need no Server. Each call builds a new AuditDataAccess, so no
 * connection or data-access object is kept between calls.
 */
using System.Configuration;
using System.Threading.Tasks;
using System.Xml;

using LandaRen.Core;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;
using Trace.Common.Auditing.DataAccess;

namespace Trace.Common.Auditing
{
    public class Audit
    {
        /// <summary>
        /// Used only by the instance overloads; it is read on each call, not copied at
        /// construction.
        /// </summary>
        private readonly Server currentServer;

        /// <summary>
        /// The instance overloads write to the database named by this server's AldavoDb.
        /// </summary>
        public Audit(Server curSever)
        {
            this.currentServer = curSever;
        }

        public void InsertAuditEvent(AuditChangeType changeType, bool isChangingData, string userId, int? trackingNumber, ApplicationEnum? application, int? visitId, int? hl7VisitId, XmlNode xml)
        {
            // The setting is read again on every call, so a change to the configuration affects
            // later events; false is the default handed to ToBool.
            if (!ConfigurationManager.AppSettings["IS_ADMIN_TOOL"].ToBool(false))
            {
                AuditDataAccess auditDataAccess = new AuditDataAccess(this.currentServer.AldavoDb);
                auditDataAccess.InsertAuditEvent(changeType, isChangingData, userId, trackingNumber, application, visitId, hl7VisitId, xml);
            }
        }

        /// <summary>
        /// Static form for callers that hold only a connection string; it is awaited the same way
        /// as the instance async form.
        /// </summary>
        public static async Task InsertAuditEventAsync(string connectionString, AuditChangeType changeType, bool isChangingData, string userId, int? trackingNumber, ApplicationEnum? application, int? visitId, int? hl7VisitId, XmlNode xml)
        {
            if (!ConfigurationManager.AppSettings["IS_ADMIN_TOOL"].ToBool(false))
            {
                AuditDataAccess auditDataAccess = new AuditDataAccess(connectionString);
                await auditDataAccess.InsertAuditEventAsync(changeType, isChangingData, userId, trackingNumber, application, visitId, hl7VisitId, xml);
            }
        }

        /// <summary>
        /// Same check and write as the instance overload, but the database comes from the argument
        /// instead of a Server.
        /// </summary>
        public static void InsertAuditEvent(string connectionString, AuditChangeType changeType, bool isChangingData, string userId, int? trackingNumber, ApplicationEnum? application, int? visitId, int? hl7VisitId, XmlNode xml)
        {
            if (!ConfigurationManager.AppSettings["IS_ADMIN_TOOL"].ToBool(false))
            {
                AuditDataAccess auditDataAccess = new AuditDataAccess(connectionString);
                auditDataAccess.InsertAuditEvent(changeType, isChangingData, userId, trackingNumber, application, visitId, hl7VisitId, xml);
            }
        }

        public async Task InsertAuditEventAsync(AuditChangeType changeType, bool isChangingData, string userId, int? trackingNumber, ApplicationEnum? application, int? visitId, int? hl7VisitId, XmlNode xml)
        {
            if (!ConfigurationManager.AppSettings["IS_ADMIN_TOOL"].ToBool(false))
            {
                AuditDataAccess auditDataAccess = new AuditDataAccess(this.currentServer.AldavoDb);
                await auditDataAccess.InsertAuditEventAsync(changeType, isChangingData, userId, trackingNumber, application, visitId, hl7VisitId, xml);
            }
        }

    }
}
