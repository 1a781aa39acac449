/*
 * Stored-procedure wrappers, built on Dapper, that record document indexing form history and
 * statistics and that read, insert, update and delete the mappings between classifier names and
 * trace names. Each method opens its own SqlConnection from the string it is given, runs one
 * procedure, and disposes the connection when the block ends. Every exception is caught and logged
 * under the same application code with the method's name. Writes therefore fail silently for the
 * caller, and the mapping read returns an empty list instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Common.AutomatedDocumentIndexing
{
    public static class AutomatedDocumentIndexingDataAccess
    {
        /// <summary>
        /// apConnectionString is used only here, while the other methods take connectionString, so
        /// callers must pass the database that holds DocumentIndexingFormHistory_Insert.
        /// </summary>
        public static void RecordFormHistory(int trackingNumber, int patientNumber, string formId, string apConnectionString)
        {
            try
            {
                using var connection = new SqlConnection(apConnectionString);

                // Dapper opens the closed connection itself and turns each anonymous-object
                // property into a procedure parameter of the same name, such as @trackingNumber.
                // Renaming a variable here therefore renames the parameter the procedure receives.
                connection.Execute(
                    "DocumentIndexingFormHistory_Insert",
                    new
                    {
                        trackingNumber, patientNumber, formId
                    },
                    commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                Log.LogException(
                    (ApplicationEnum)44,
                    "AutomatedDocumentIndexingDataAccess.RecordFormHistory", "SQL Error", ex);
            }
        }
        
        /// <summary>
        /// Records page and patient counts for one tracking number. Nothing here checks that
        /// pageCountIndexed stays at or below pageCountTotal.
        /// </summary>
        public static void Insert(int trackingNumber, int pageCountTotal, int pageCountIndexed, int patientCountIndexed, string connectionString)
        {
            try
            {
                using var connection = new SqlConnection(connectionString);

                connection.Execute(
                    "DocumentIndexingStatistics_Insert",
                    new
                    {
                        trackingNumber, pageCountTotal, pageCountIndexed, patientCountIndexed
                    },
                    commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                Log.LogException(
                    (ApplicationEnum)44,
                    "AutomatedDocumentIndexingDataAccess.Insert", "SQL Error", ex);
            }
        }

        public static List<DocumentTypeMapping> GetDocumentTypeValueMappings(string connectionString)
        {
            try
            {
                using var connection = new SqlConnection(connectionString);

                // Columns are matched to DocumentTypeMapping properties by name. buffered: true
                // reads every row before returning, so the list is complete before the connection
                // is disposed.
                return connection.Query<DocumentTypeMapping>(
                    "DocumentIndexing_GetDocumentTypeValueMappings",
                    new { },
                    buffered: true,
                    commandType: CommandType.StoredProcedure).ToList();
            }
            catch (Exception ex)
            {
                Log.LogException(
                    (ApplicationEnum)44,
                    "AutomatedDocumentIndexingDataAccess.GetDocumentTypeValueMappings", "SQL Error", ex);
                // An empty list means either that there are no mappings or that the query failed,
                // and callers cannot tell which.
                return new List<DocumentTypeMapping>();
            }
        }

        /// <summary>
        /// id is the DocumentIndexingDocumentTypeMappingID of a row read by
        /// GetDocumentTypeValueMappings. A failure is logged and not rethrown.
        /// </summary>
        public static void RemoveDocumentTypeValueMapping(int id, string connectionString)
        {
            try
            {
                using var connection = new SqlConnection(connectionString);

                connection.Execute(
                    "DocumentIndexing_DeleteDocumentTypeValueMapping",
                    new
                    {
                        id
                    },
                    commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                Log.LogException(
                    (ApplicationEnum)44,
                    "AutomatedDocumentIndexingDataAccess.RemoveDocumentTypeValueMapping", "SQL Error", ex);
            }
        }

        /// <summary>
        /// Both names are always sent with the id, even when the caller changes only one of them.
        /// </summary>
        public static void UpdateDocumentTypeValueMapping(int id, string classifierName, string traceName, string connectionString)
        {
            try
            {
                using var connection = new SqlConnection(connectionString);

                connection.Execute(
                    "DocumentIndexing_UpdateDocumentTypeValueMapping",
                    new
                    {
                        id, classifierName, traceName
                    },
                    commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                Log.LogException(
                    (ApplicationEnum)44,
                    "AutomatedDocumentIndexingDataAccess.UpdateDocumentTypeValueMapping", "SQL Error", ex);
            }
        }

        /// <summary>
        /// No id is passed, so the new row's key is not known to the caller. Call
        /// GetDocumentTypeValueMappings to read it back.
        /// </summary>
        public static void InsertDocumentTypeValueMapping(string classifierName, string traceName, string connectionString)
        {
            try
            {
                using var connection = new SqlConnection(connectionString);

                connection.Execute(
                    "DocumentIndexing_InsertDocumentTypeValueMapping",
                    new
                    {
                        classifierName, traceName
                    },
                    commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                Log.LogException(
                    (ApplicationEnum)44,
                    "AutomatedDocumentIndexingDataAccess.InsertDocumentTypeValueMapping", "SQL Error", ex);
            }
        }
    }
}
