/*
 * Holds one user document record and exposes static pass-throughs to UserDocumentDataAccess. The
 * results and the failure behaviour are exactly those of that class: exceptions are logged and
 * replaced by an empty list, null or 0.
 */
using System;
using System.Collections.Generic;

namespace Trace.Common.Documents
{
    public class UserDocument
    {
        public int DocumentID { get; set; }
        public string DocumentDescription { get; set; }
        public string FileName { get; set; }
        public string AddedBy { get; set; }
        /// <summary>
        /// Filled only when rows are read; SaveUserDocumentRecord does not send it.
        /// </summary>
        public DateTime DateAdded { get; set; }

        public static List<UserDocument> GetAllUserDocuments(string connectionString)
        {
            return Trace.Common.Documents.DataAccess.UserDocumentDataAccess.GetAllUserDocuments(connectionString);
        }

        public static List<UserDocument> GetAssignedDocuments(string teamId, DocumentAssignmentUseTypes assignmentType, string connectionString)
        {
            return Trace.Common.Documents.DataAccess.UserDocumentDataAccess.GetAssignedDocuments(teamId, assignmentType, connectionString);
        }

        /// <summary>
        /// Returns null both when no document has this id and when the read fails.
        /// </summary>
        public static UserDocument GetUserDocument(int documentId, string connectionString)
        {
            return Trace.Common.Documents.DataAccess.UserDocumentDataAccess.GetUserDocument(documentId, connectionString);
        }

        /// <summary>
        /// Returns the procedure's scalar result, or 0 when the save failed and was logged.
        /// </summary>
        public static int SaveUserDocumentRecord(UserDocument documentToSave, string connectionString)
        {
            return Trace.Common.Documents.DataAccess.UserDocumentDataAccess.SaveUserDocumentRecord(documentToSave, connectionString);
        }

        public static void DeleteUserDocument(int documentId, string connectionString)
        {
            // Does not report failure; an error is only logged.
            Trace.Common.Documents.DataAccess.UserDocumentDataAccess.DeleteUserDocument(documentId, connectionString);
        }
    }
}
