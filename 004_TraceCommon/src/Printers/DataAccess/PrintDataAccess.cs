/*
 * Static wrappers around the printer stored procedures, each opening its own SqlConnection on the
 * sanitized connection string. Printer lists are read into an untyped DataTable and merged into
 * the typed PrintDataSet.PrintersDataTable that TracePrinter turns into objects, while user
 * preferences are read and written as plain ints. Errors propagate to the caller, except in
 * InsertAutoPrint, which logs and swallows them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using Dapper;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Common.Printers.DataAccess
{
    public static class PrintDataAccess
    {
        public static PrintDataSet.PrintersDataTable GetActivePrinters(string connectionString)
        {
            // The reader is declared after the connection, so the reader is disposed first and the
            // connection is closed after it.
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            using (var retrieve = conn.ExecuteReader("aldavo.dbo.Printers_RetrieveNonRetired", null,null,null, CommandType.StoredProcedure))
            {
                var dt = new DataTable();
                dt.Load(retrieve);
                // Merge copies the loaded rows into the typed table by matching columns by name,
                // so the returned table stays usable after both using blocks dispose the reader
                // and the connection.
                var ds = new PrintDataSet.PrintersDataTable();
                ds.Merge(dt);
                return ds;
            }
        }

        public static PrintDataSet.PrintersDataTable GetActivePrinters(string connectionString, string team)
        {
            // Same flow as the overload above, with the team passed to the procedure as the
            // AssociatedTeam parameter.
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            using (var retrieve = conn.ExecuteReader("aldavo.dbo.Printers_TeamRetrieveNonRetired", new { AssociatedTeam = team}, null, null, CommandType.StoredProcedure))
            {
                var dt = new DataTable();
                dt.Load(retrieve);
                var ds = new PrintDataSet.PrintersDataTable();
                ds.Merge(dt);
                return ds;
            }
        }

        public static int GetUserPrinterPreference(string userId, string connectionString)
        {
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // SingleOrDefault yields 0 when the procedure returns no row, and it throws if the
                // procedure returns more than one row.
                return conn.Query<int>("aldavo.dbo.PrinterUserPreference_Retrieve", new { UserId = userId}, null,true, null, CommandType.StoredProcedure).SingleOrDefault();
            }
        }

        public static void SaveUserPrinterPreference(string userId, int printerId, string connectionString)
        {
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                conn.Execute("PrinterUserPreference_Save", new {UserId = userId, PrinterId = printerId }, null, null, CommandType.StoredProcedure);
            }
        }

        public static void InsertAutoPrint(int trackingNumber, string teamId, string userId, bool ignoreOnDemand, string connectionString)
        {
            try
            {
                using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
                {
                    // The int tracking number is sent as text, so 1234 becomes "1234".
                    conn.Execute("Printer_AutoPrint",
                        new
                        {
                            TrackingNbr = trackingNumber.ToString(),
                            AssociatedTeam = teamId,
                            UserId = userId,
                            IgnoreOnDemand = ignoreOnDemand
                        }, null, null, CommandType.StoredProcedure);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so callers cannot tell whether the auto-print request
                // was stored.
                Log.LogException(ApplicationEnum.CommonLibrary, "PrintDataAccess.InsertAutoPrint", "SQL Error", ex, TraceEventType.Error);
            }
        }
    }
}
