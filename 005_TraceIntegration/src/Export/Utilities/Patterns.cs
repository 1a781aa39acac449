/*
 * Builds output file names by replacing brace-delimited tokens in a naming pattern with a counter,
 * the tracking number, the current date and time, a new GUID and values read from the export XML.
 */
#nullable disable
using System;
using System.Xml;

namespace Trace.Integration.Export.Utilities
{
    public static class Patterns
    {
        private const string ACCOUT_NUMBER = "{ACCOUNTNUMBER}";
        private const string DATE_HHMMSS = "{DATE_HHMMSS}";
        private const string DATE_MMDDYY = "{DATE_MMDDYY}";
        private const string DATE_MMDDYYYY = "{DATE_MMDDYYYY}";
        private const string GUID = "{GUID}";
        private const string MRN = "{MRN}";
        private const string PATIENT_ID = "{PATIENTID}";
        private const string TRACKING_NUMBER = "{TRACKINGNUMBER}";
        private const string SITE_ID = "{SITEID}";
        private const string COUNTER = "{COUNTER}";

        public static string ResolvePattern(string pattern, XmlDocument xmlData, string trackingNumber, int counterPosition)
        {
            // Read once, so all three date tokens in one pattern describe the same instant.
            var dateTime = DateTime.Now;

            // Replacement is ordinal and case-sensitive. For example, the pattern
            // "{TRACKINGNUMBER}_{COUNTER}.pdf" with tracking number "123" and counter 2 gives
            // "123_2.pdf". One GUID is generated per call, so repeated {GUID} tokens share it.
            return pattern.Replace(COUNTER, counterPosition.ToString())
                .Replace(TRACKING_NUMBER, trackingNumber)
                .Replace(PATIENT_ID, GetXmlValue(xmlData, "PatientID"))
                .Replace(DATE_MMDDYY, dateTime.ToString("MMddyy"))
                .Replace(DATE_MMDDYYYY, dateTime.ToString("MMddyyyy"))
                .Replace(DATE_HHMMSS, dateTime.ToString("HHmmss"))
                .Replace(GUID, Guid.NewGuid().ToString())
                .Replace(MRN, GetXmlValue(xmlData, "MedicalRecordNumber"))
                .Replace(ACCOUT_NUMBER, GetXmlValue(xmlData, "PatientAccountNumber"))
                .Replace(SITE_ID, GetXmlValue(xmlData, "HospitalSiteID"));
        }

        /// <summary>
        /// Retrieves the xml value for the given node name
        /// </summary>
        /// <param name="document"></param>
        /// <param name="nodeName"></param>
        private static string GetXmlValue(XmlDocument document, string nodeName)
        {
            // Only direct children of the root are searched, and the first with a matching local
            // name wins. A missing element or root gives an empty string, so its token is replaced
            // by nothing. A null document throws.
            if (document.DocumentElement != null)
            {
                foreach (XmlNode node in document.DocumentElement.ChildNodes)
                {
                    if (node.LocalName == nodeName)
                    {
                        return node.InnerText;
                    }
                }
            }
            return String.Empty;
        }
    }
}
