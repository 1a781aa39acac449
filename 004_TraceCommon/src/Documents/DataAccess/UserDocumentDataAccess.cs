/*
 * Static wrappers over the stored procedures for user documents and their team assignments. Each
 * method opens its own SqlConnection and maps results with Dapper by column name. Every method
 * catches any exception, logs it under QConvergeGeneral with its own source text, and returns a
 * fallback. Queries return an empty list, the single-document read returns null, save and assign
 * return 0, and deletes return nothing. Callers can tell a failure from an empty result only
 * through the log.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Common.Documents.DataAccess
{
    public static class UserDocumentDataAccess
    {
        /// <summary>
        /// Returns every row of UserDocuments_GetAllUserDocuments as a UserDocument.
        /// </summary>
        public static List<UserDocument> GetAllUserDocuments(string connectionString)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    // ToList runs before the using block disposes the connection, so the caller
                    // receives a complete list.
                    return conn.Query<UserDocument>("UserDocuments_GetAllUserDocuments", commandType: CommandType.StoredProcedure).ToList();
                }
            }

            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.QConvergeGeneral, "UserDocumentDataAccess.GetAllUserDocuments", "SQL Error", ex);
                return new List<UserDocument>();
            }
        }

        /// <summary>
        /// The enum is passed as it stands, and Dapper sends its underlying integer value for
        /// AssignmentType.
        /// </summary>
        public static List<UserDocument> GetAssignedDocuments(string teamId, DocumentAssignmentUseTypes assignmentType, string connectionString)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    return conn.Query<UserDocument>(
                        "UserDocuments_GetAssignedDocuments", 
                        new {TeamID = teamId, AssignmentType = assignmentType},
                        commandType: CommandType.StoredProcedure).ToList();
                }
            }

            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.QConvergeGeneral, "UserDocumentDataAccess.GetAssignedDocuments", "SQL Error", ex);
                return new List<UserDocument>();
            }
        }

        /// <summary>
        /// Narrows the assignments of one document to a single use type.
        /// GetAllAssignmentsForDocument returns every use type.
        /// </summary>
        public static List<UserDocumentAssignment> GetAssignmentsForDocumentByUseType(int documentId, DocumentAssignmentUseTypes assignmentType, string connectionString)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    return conn.Query<UserDocumentAssignment>(
                        "UserDocumentAssignments_GetAssignmentsForDocumentByUseType",
                        new { DocumentID = documentId, AssignmentType = assignmentType },
                        commandType: CommandType.StoredProcedure).ToList();
                }
            }

            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.QConvergeGeneral, "UserDocumentDataAccess.GetAssignmentsForDocumentByUseType", "SQL Error", ex);
                return new List<UserDocumentAssignment>();
            }
        }

        /// <summary>
        /// Returns all assignments of the document whatever their use type; the result is empty
        /// both when there are none and after an error.
        /// </summary>
        public static List<UserDocumentAssignment> GetAllAssignmentsForDocument(int documentId, string connectionString)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    return conn.Query<UserDocumentAssignment>(
                        "UserDocumentAssignments_GetAllAssignmentsForDocument",
                        new { DocumentID = documentId },
                        commandType: CommandType.StoredProcedure).ToList();
                }
            }

            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.QConvergeGeneral, "UserDocumentDataAccess.GetAllAssignmentsForDocument", "SQL Error", ex);
                return new List<UserDocumentAssignment>();
            }
        }
        
        /// <summary>
        /// FirstOrDefault gives the first row, or null when the procedure returns none. Because an
        /// error also yields null, a null result does not distinguish "not found" from "failed".
        /// </summary>
        public static UserDocument GetUserDocument(int documentId, string connectionString)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    return conn.Query<UserDocument>(
                        "UserDocuments_GetUserDocument",
                        new { DocumentID = documentId }, 
                        commandType: CommandType.StoredProcedure).FirstOrDefault();
                }
            }

            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.QConvergeGeneral, "UserDocumentDataAccess.GetUserDocument", "SQL Error", ex);
                return null;
            }
        }

        /// <summary>
        /// ExecuteScalar&lt;int&gt; returns the first column of the first row the procedure yields.
        /// DocumentID is sent with the other fields, while DateAdded is not sent. A result of 0 is
        /// also what an error produces.
        /// </summary>
        public static int SaveUserDocumentRecord(UserDocument documentToSave, string connectionString)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    // Only these four properties reach the procedure; any other property set on
                    // the document is ignored here.
                    return conn.ExecuteScalar<int>(
                        "UserDocuments_SaveDocument",
                        new
                        {
                            DocumentID = documentToSave.DocumentID,
                            DocumentDescription = documentToSave.DocumentDescription,
                            FileName = documentToSave.FileName,
                            AddedBy = documentToSave.AddedBy
                        },
                        commandType: CommandType.StoredProcedure);
                }
            }

            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.QConvergeGeneral, "UserDocumentDataAccess.SaveUserDocumentRecord", "SQL Error", ex);
                return 0;
            }
        }
        
        /// <summary>
        /// Exceptions are logged and swallowed, so a caller cannot tell whether the delete
        /// happened.
        /// </summary>
        public static void DeleteUserDocument(int documentId, string connectionString)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Execute(
                        "UserDocuments_DeleteDocument",
                        new { DocumentID = documentId },
                        commandType: CommandType.StoredProcedure);
                }
            }

            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.QConvergeGeneral, "UserDocumentDataAccess.DeleteUserDocument", "SQL Error", ex);
            }
        }

        /// <summary>
        /// Unlike the queries, the use type is cast to int explicitly before sending. Returns the
        /// procedure's scalar, or 0 after an error.
        /// </summary>
        public static int AssignDocumentToTeam(UserDocumentAssignment documentAssignment, string connectionString)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    // DocumentAssignmentID of the passed object is not sent; only the document,
                    // team and use type reach the procedure.
                    return conn.ExecuteScalar<int>(
                        "UserDocumentAssignments_AssignToTeam",
                        new
                        {
                            DocumentID = documentAssignment.DocumentID,
                            TeamID = documentAssignment.TeamID,
                            AssignmentType = (int)documentAssignment.DocumentAssignmentUseType
                        },
                        commandType: CommandType.StoredProcedure);
                }
            }

            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.QConvergeGeneral, "UserDocumentDataAccess.AssginDocumentToTeam", "SQL Error", ex);
                return 0;
            }
        }

        /// <summary>
        /// The procedure parameter is named DocumentAssnID, not DocumentAssignmentID as on the
        /// model.
        /// </summary>
        public static void DeleteDocumentAssignment(int assignmentId, string connectionString)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Execute(
                        "UserDocumentAssignments_DeleteAssignment",
                        new { DocumentAssnID = assignmentId },
                        commandType: CommandType.StoredProcedure);
                }
            }

            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.QConvergeGeneral, "UserDocumentDataAccess.DeleteDocumentAssignment", "SQL Error", ex);
            }
        }
    }
}
