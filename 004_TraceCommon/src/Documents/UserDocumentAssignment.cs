/*
 * Links one document to one team for a single use type. The static members forward to
 * UserDocumentDataAccess and inherit its logging and its fallbacks of 0, an empty list or nothing.
 */
using System.Collections.Generic;

namespace Trace.Common.Documents
{
    public class UserDocumentAssignment
    {
        /// <summary>
        /// AssignDocumentToTeam does not send this value; only the document, team and use type are
        /// passed.
        /// </summary>
        public int DocumentAssignmentID { get; set; }
        public int DocumentID { get; set; }
        public string TeamID { get; set; }
        /// <summary>
        /// Written to the database as its integer value by AssignDocumentToTeam.
        /// </summary>
        public DocumentAssignmentUseTypes DocumentAssignmentUseType { get; set; }

        public static int AssignDocumentToTeam(UserDocumentAssignment documentAssignment, string connectionString)
        {
            return Trace.Common.Documents.DataAccess.UserDocumentDataAccess.AssignDocumentToTeam(documentAssignment, connectionString);
        }

        /// <summary>
        /// The id is sent as the procedure's DocumentAssnID parameter; a failure is only logged.
        /// </summary>
        public static void DeleteDocumentAssignment(int assignmentId, string connectionString)
        {
            Trace.Common.Documents.DataAccess.UserDocumentDataAccess.DeleteDocumentAssignment(assignmentId, connectionString);
        }

        /// <summary>
        /// Empty list when nothing matches or when the query fails.
        /// </summary>
        public static List<UserDocumentAssignment> GetAssignmentsForDocumentByUseType(int documentId, DocumentAssignmentUseTypes assignmentType, string connectionString)
        {
            return Trace.Common.Documents.DataAccess.UserDocumentDataAccess.GetAssignmentsForDocumentByUseType(documentId, assignmentType, connectionString);
        }

        public static List<UserDocumentAssignment> GetAllAssignmentsForDocument(int documentId, string connectionString)
        {
            return Trace.Common.Documents.DataAccess.UserDocumentDataAccess.GetAllAssignmentsForDocument(documentId, connectionString);
        }
    }
}
