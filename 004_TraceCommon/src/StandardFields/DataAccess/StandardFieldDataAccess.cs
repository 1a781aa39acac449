/*
 * Reads and writes standard field customizations through stored procedures with Dapper, opening a
 * new SqlConnection for each call from the connection string sanitized in the constructor.
 * Retrieval by scope and the admin listing return fully read lists. Insert and Delete both map the
 * type string to one scope parameter (HospitalID, DepartmentID or Team) that carries typeId.
 * Insert writes all its rows in one transaction.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Trace.Common.StandardFields.Models;
using LandaRen.Core.Utilities;

namespace Trace.Common.StandardFields.DataAccess
{
    public class StandardFieldDataAccess
    {
        public StandardFieldDataAccess(string conString)
        {
            ConnectionString = conString.SanitizeConnectionString();
        }

        /// <summary>
        /// The public setter stores a value without the sanitizing the constructor applies.
        /// </summary>
        public string ConnectionString { get; set; }

        public List<StandardFieldItem> GetStandardFieldDetails(string hospitalId, string departmentId, string teamId)
        {
            using (SqlConnection cn = new SqlConnection(ConnectionString))
                return cn.Query<StandardFieldItem>("StandardFieldMetaData_Retrieve", new
                {
                    HospitalID = hospitalId,
                    DepartmentID = departmentId,
                    Team = teamId
                }, commandType: CommandType.StoredProcedure).ToList();
        }

        public List<StandardFieldMetaDataItem> GetAllFields()
        {
            using (SqlConnection cn = new SqlConnection(ConnectionString))
                return cn.Query<StandardFieldMetaDataItem>("StandardFieldMetaData_Admin_Retrieve",
                    commandType: CommandType.StoredProcedure).ToList();
        }

        /// <summary>
        /// Either every item is inserted or none is. Any exception rolls back the whole batch and
        /// is rethrown as InvalidOperationException, with the original as the inner exception. An
        /// empty collection commits with nothing written.
        /// </summary>
        public void Insert(string type, string typeId, System.Collections.ObjectModel.Collection<StandardFieldItem> items)
        {
            using (SqlConnection cn = new SqlConnection(ConnectionString))
            {
                // The connection must be open before BeginTransaction can be called.
                cn.Open();
                using (SqlTransaction tran = cn.BeginTransaction())
                {
                    try
                    {
                        foreach (StandardFieldItem item in items)
                        {
                            DynamicParameters pars = new DynamicParameters();
                            // FieldID is the StandardFieldType enum, sent as its int value. The
                            // item's StandardFieldID property is not read, and Description
                            // receives FieldLabel rather than item.Description.
                            pars.Add("StandardFieldID", (int)item.FieldID, DbType.Int32, ParameterDirection.Input);
                            pars.Add("IsRequired", item.IsRequired, DbType.Boolean, ParameterDirection.Input);
                            pars.Add("Description", item.FieldLabel, DbType.AnsiString, ParameterDirection.Input);
                            // The type match is exact and case-sensitive: "Team" adds the Team
                            // parameter, while "team" or any other value adds none, and the
                            // procedure runs with only the three parameters above.
                            if (type == "Hospital")
                                pars.Add("HospitalID", typeId, DbType.AnsiString, ParameterDirection.Input);
                            if (type == "Department")
                                pars.Add("DepartmentID", typeId, DbType.AnsiString, ParameterDirection.Input);
                            if (type == "Team")
                                pars.Add("Team", typeId, DbType.AnsiString, ParameterDirection.Input);
                            // Passing tran is required, because SqlClient rejects a command on a
                            // connection with a pending local transaction unless the command is
                            // enlisted in it.
                            cn.Execute("StandardFieldMetaData_Insert", pars, tran, commandType: CommandType.StoredProcedure);
                        }

                        tran.Commit();
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        throw new InvalidOperationException("Error in creating new standard field customization", ex);
                    }
                }
            }
        }

        public void Update(int standardFieldMetaDataId, bool isRequired)
        {
            using (SqlConnection cn = new SqlConnection(ConnectionString))
                cn.Execute("StandardFieldMetaData_Update", new
                {
                    StandardFieldMetaDataID = standardFieldMetaDataId,
                    IsRequired = isRequired
                }, commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Uses the same type mapping as Insert; an unmatched type sends the procedure no
        /// parameters at all.
        /// </summary>
        public void Delete(string type, string typeId)
        {
            DynamicParameters pars = new DynamicParameters();
            if (type == "Hospital")
                pars.Add("HospitalID", typeId, DbType.AnsiString, ParameterDirection.Input);
            if (type == "Department")
                pars.Add("DepartmentID", typeId, DbType.AnsiString, ParameterDirection.Input);
            if (type == "Team")
                pars.Add("Team", typeId, DbType.AnsiString, ParameterDirection.Input);

            using (SqlConnection cn = new SqlConnection(ConnectionString))
                cn.Execute("StandardFieldMetaData_Delete", pars, commandType: CommandType.StoredProcedure);
        }
    }
}
