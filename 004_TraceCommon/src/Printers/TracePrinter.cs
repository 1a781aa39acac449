/*
 * Exposes printer records as TracePrinter objects and passes user printer preferences straight
 * through to PrintDataAccess. The list methods fetch a typed printer table and convert each row
 * with LoadDetailsFromRow. They keep only the rows that convert without throwing, so a bad row
 * shortens the list instead of failing the call. Each connection string goes through
 * SanitizeConnectionString here and again inside PrintDataAccess.
 */
using System;
using System.Collections.Generic;
using Trace.Common.Printers.DataAccess;
using LandaRen.Core.Utilities;

namespace Trace.Common.Printers
{
    public class TracePrinter
    {
        public int PrinterID { get; set; }

        public string PrinterName { get; set; }

        public bool IsRetired { get; set; }

        public bool IsValid { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime DateRetired { get; set; }

        public string CreatedBy { get; set; }

        public string RetiredBy { get; set; }

        public static List<TracePrinter> GetActivePrinters(string connectionString)
        {
            var printers = new List<TracePrinter>();

            // The typed table is disposed when the loop ends, and the TracePrinter objects keep
            // their own property values after that.
            using (var retrieve = PrintDataAccess.GetActivePrinters(connectionString.SanitizeConnectionString()))
            {
                if (retrieve == null)
                    return new List<TracePrinter>();

                foreach (PrintDataSet.PrintersRow thisRow in retrieve)
                {
                    var tp = LoadDetailsFromRow(thisRow);
                    if (tp != null)
                        printers.Add(tp);
                }
            }

            return printers;
        }

        public static List<TracePrinter> GetActivePrinters(string connectionString, string team)
        {
            var printers = new List<TracePrinter>();

            // Identical to the overload above, except that the team filter is forwarded to the
            // team-specific procedure.
            using (var retrieve = PrintDataAccess.GetActivePrinters(connectionString.SanitizeConnectionString(), team))
            {
                if (retrieve == null)
                    return new List<TracePrinter>();

                foreach (PrintDataSet.PrintersRow thisRow in retrieve)
                {
                    var tp = LoadDetailsFromRow(thisRow);
                    if (tp != null)
                        printers.Add(tp);
                }
            }

            return printers;
        }

        public static int GetUserPrinterPreference(string userId, string connectionString)
        {
            // Returns 0 when the user has no stored preference, because the data layer uses
            // SingleOrDefault.
            return PrintDataAccess.GetUserPrinterPreference(userId, connectionString.SanitizeConnectionString());
        }

        public static void SaveUserPrinterPreference(string userId, int printerId, string connectionString)
        {
            PrintDataAccess.SaveUserPrinterPreference(userId, printerId, connectionString.SanitizeConnectionString());
        }

        /// <summary>
        /// Maps one typed row and supplies defaults for null columns: a null CreatedBy, PrinterName
        /// or RetiredBy becomes an empty string, and a null DateCreated or DateRetired becomes the
        /// current time. A null IsRetired becomes false, and a null IsValid becomes true. Any
        /// exception while reading the row returns null, and the list methods skip that row.
        /// </summary>
        private static TracePrinter LoadDetailsFromRow(PrintDataSet.PrintersRow row)
        {
            try
            {
                var tp = new TracePrinter
                {
                    PrinterID = row.PrinterID,
                    CreatedBy = row.IsCreatedByNull() ? string.Empty : row.CreatedBy,
                    DateCreated = row.IsDateCreatedNull() ? DateTime.Now : row.DateCreated,
                    DateRetired = row.IsDateRetiredNull() ? DateTime.Now : row.DateRetired,
                    IsRetired = !row.IsIsRetiredNull() && row.IsRetired,
                    IsValid = row.IsIsValidNull() || row.IsValid,
                    PrinterName = row.IsPrinterNameNull() ? string.Empty : row.PrinterName,
                    RetiredBy = row.IsRetiredByNull() ? string.Empty : row.RetiredBy
                };
                return tp;
            }
            catch
            {
                return null;
            }
        }
    }
}
