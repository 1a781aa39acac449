/*
 * Loads the coversheet data elements for a team and user through FaxDataAccess. When neighbouring
 * rows share a name, it keeps only the first of them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Trace.Common.Transactions.Faxes.DataAccess;
using LandaRen.Core.Utilities;

namespace Trace.Common.Transactions.Faxes
{
    public class CoversheetDataElement
    {
        public string Team { get; set; }
        public string DEName { get; set; }  //DataElementName
        public string DEValue { get; set; } //DataElementValue
        public string DEFontName { get; set; }
        public int DEFontSize { get; set; }
        public bool DEFontBold { get; set; }
        public string DEJustification { get; set; }

        public static List<CoversheetDataElement> GetCoversheetDataElements(string team, string userid, string connectionString)
        {
            var dataelements = new List<CoversheetDataElement>();
            var allelements = FaxDataAccess.GetCoversheetDataElements(team, userid, connectionString);

            // The filter compares each element only with the one just before it, so how well it
            // removes duplicates depends on the order of the rows returned.
            string priorelement = string.Empty;
            foreach (var element in allelements)
            {
                // Names are compared ignoring case. Names Logo, LOGO, Title, Logo give Logo,
                // Title, Logo, because the last Logo is not next to the first.
                if (string.Compare(element.DEName, priorelement, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    dataelements.Add(element);
                }
                priorelement = element.DEName;
            }
            return dataelements;
        }
    }
}
