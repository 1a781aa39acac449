/*
 * Loads service messages through three stored procedures, each called on its own connection.
 * Retrieve and RetrieveDefault catch every exception and return null, so a null result can mean no
 * row, more than one row (SingleOrDefault throws) or a database failure. RetrieveActiveMessages
 * has no catch, so its errors reach the caller.
 */
namespace Trace.Clients.Tracker.Admin.DataAccess
{
    using Dapper;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using Trace.Clients.Tracker.Admin.Models;
    using LandaRen.Core.Utilities;

    public class ServiceMessagesDataAccess
    {
        public ServiceMessagesDataAccess(string connectionString)
        {
            // Stores the sanitized string once, and every query reuses it.
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        private string ConnectionString
        {
            get;
            set;
        }

        public ServiceMessageItem Retrieve(Guid serviceMessageId)
        {
            try
            {
                using (var conn = new SqlConnection(ConnectionString))
                {
                    return conn.Query<ServiceMessageItem>("ServiceMessages_Retrieve",
                        new { ServiceMessageId = serviceMessageId },
                        commandType: CommandType.StoredProcedure).SingleOrDefault();
                }
            }
            catch
            {
                return null;
            }
        }

        public ServiceMessageItem RetrieveDefault()
        {
            try
            {
                using (var conn = new SqlConnection(ConnectionString))
                {
                    return conn.Query<ServiceMessageItem>("ServiceMessages_RetrieveDefault",
                        commandType: CommandType.StoredProcedure).SingleOrDefault();
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns an empty list when the procedure yields no rows; ToList reads all rows before
        /// the connection is disposed.
        /// </summary>
        public List<ServiceMessageItem> RetrieveActiveMessages()
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<ServiceMessageItem>("ServiceMessages_RetrieveActive",
                    commandType: CommandType.StoredProcedure).ToList();
            }
        }
    }
}
