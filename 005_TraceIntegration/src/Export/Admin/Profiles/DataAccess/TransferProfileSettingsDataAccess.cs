/*
 * Stores export settings for transfer profiles through SQL Server stored procedures called with
 * Dapper, using one connection per call. Reads return TransferProfileSettingItem rows with enum
 * choices as ints. Writes take a TransferProfileParams and flatten it into an anonymous object
 * whose member names become the procedure parameter names. Create and Update send the same
 * parameter set, so a new setting has to be added to both.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Export.Admin.Profiles.DataAccess
{
    public class TransferProfileSettingsDataAccess
    {
        public TransferProfileSettingsDataAccess(string connectionString)
        {
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        /// <summary>
        /// The setter is public, and each call reads ConnectionString at call time, so a value
        /// assigned later is used as given without SanitizeConnectionString.
        /// </summary>
        public string ConnectionString { get; set; }

        public List<TransferProfileSettingItem> GetProfileSettings(Guid transferProfileID)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                // Dapper sends the anonymous member name transferProfileId as the parameter name,
                // regardless of how the method parameter is spelled.
                return connection.Query<TransferProfileSettingItem>(@"TransferProfileSettings_Retrieve2",
                    new
                    {
                        transferProfileId = transferProfileID
                    },
                    commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Looks up by the settings row's own id through TransferProfileSettings_Retrieve, not by
        /// profile id, yet still returns a list. Zero rows give an empty list.
        /// </summary>
        public List<TransferProfileSettingItem> GetSettings(Guid transferProfileSettingsID)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                return connection.Query<TransferProfileSettingItem>(@"TransferProfileSettings_Retrieve",
                    new
                    {
                        transferProfileSettingId = transferProfileSettingsID
                    },
                    commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// No id is generated here, unlike profile and team creation. The caller must set
        /// TransferProfileSettingId, or Guid.Empty goes to the procedure.
        /// </summary>
        public void Create(TransferProfileParams param)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                // Enum members are cast to int to match the int columns that
                // TransferProfileSettingItem reads back, so an enum value of 2 is stored as 2.
                // DocTypeFieldType is cast only when it has a value; otherwise null is sent.
                connection.Execute(@"TransferProfileSettings_Create",
                    new
                    {
                        param.TransferProfileSettingId,
                        param.TransferProfileId,
                        ExportFileType = (int)param.ExportFileType,
                        ProcessingMode = (int)param.ProcessingMode,
                        IncludeTransactionTypes = (int)param.IncludeTransactionTypes,
                        IncludePatientTypes = (int)param.IncludePatientTypes,
                        param.ConversionCss,
                        param.OutputDirectory,
                        param.TagFileNamePattern,
                        param.ImageFileNamePattern,
                        param.DocTypeFieldId,
                        DocTypeFieldType = param.DocTypeFieldType.HasValue ? (int?)param.DocTypeFieldType.Value : null,
                        TransferMethod = (int)param.TransferMethod,
                        param.FtpAddress,
                        param.FtpDirectory,
                        param.FtpUserId,
                        param.FtpPassword,
                        param.IncludeOutboundFaxConfirmation,
                        param.IncludeOutboundFaxConfirmationAndFirstPageOnly,
                        param.IncludeTagFile,
                    },
                    commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Passes every field, so values left unset on the params, such as null strings or a null
        /// DocTypeFieldId, are sent as nulls rather than skipped.
        /// </summary>
        public void Update(TransferProfileParams param)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Execute(@"TransferProfileSettings_Update",
                    new
                    {
                        param.TransferProfileSettingId,
                        param.TransferProfileId,
                        ExportFileType = (int)param.ExportFileType,
                        ProcessingMode = (int)param.ProcessingMode,
                        IncludeTransactionTypes = (int)param.IncludeTransactionTypes,
                        IncludePatientTypes = (int)param.IncludePatientTypes,
                        param.ConversionCss,
                        param.OutputDirectory,
                        param.TagFileNamePattern,
                        param.ImageFileNamePattern,
                        param.DocTypeFieldId,
                        DocTypeFieldType = param.DocTypeFieldType.HasValue ? (int?)param.DocTypeFieldType.Value : null,
                        TransferMethod = (int)param.TransferMethod,
                        param.FtpAddress,
                        param.FtpDirectory,
                        param.FtpUserId,
                        param.FtpPassword,
                        param.IncludeOutboundFaxConfirmation,
                        param.IncludeOutboundFaxConfirmationAndFirstPageOnly,
                        param.IncludeTagFile,
                    },
                    commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Takes the settings row id, the same key that GetSettings reads by.
        /// </summary>
        public void Delete(Guid transferProfileSettingId)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Execute(@"TransferProfileSettings_Delete",
                    new
                    {
                        transferProfileSettingId
                    },
                    commandType: CommandType.StoredProcedure);
            }
        }
    }
}
