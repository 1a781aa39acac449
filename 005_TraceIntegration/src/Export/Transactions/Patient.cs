/*
 * Loads transfer details for one patient within a tracking number and turns them into the XML used
 * for export. GetData picks one of two data-access calls based on the global IsOutputXmlFileOnly
 * setting, and attaches custom field values only on the XML-only path. ConvertToXml builds a
 * PatientData/Transaction element holding transaction, patient and output-document values, writing
 * each date in seven formats. It then appends one element per custom field and returns the result
 * as an XmlDocument. GetCustomFieldValue turns a custom field's saved value into text according to
 * its field type.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Trace.Common.CustomFields;
using Trace.Integration.Export.Transactions.DataAccess;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Export.Transactions
{
    public class Patient
    {
        /// <summary>
        /// ConvertToXml applies all seven patterns to the transaction, admit and birth dates. HH
        /// patterns use a 24-hour clock, while the tt pattern uses a 12-hour clock with AM/PM.
        /// </summary>
        private const string DATE_FORMAT1 = "MMddyyyy HHmmss";  // 01012012 235959

        private const string DATE_FORMAT2 = "yyyyMMdd HHmmss";  // 20120101 235959

        private const string DATE_FORMAT3 = "MM/dd/yyyy HH:mm:ss";  // 01/01/2012 23:59:59

        private const string DATE_FORMAT4 = "MM/dd/yyyy hh:mm:ss tt"; // 01/01/2012 11:59:59 PM

        private const string DATE_FORMAT5 = "MM/dd/yyyy";   // 01/01/2012

        private const string DATE_FORMAT6 = "yyyyMMdd";   // 20120101

        private const string DATE_FORMAT7 = "MMddyyyy"; // 01012012

        /// <summary>
        /// {0} becomes the tracking number, and the result is appended to TrackerHostName with no
        /// separator added: host H and tracking number 12345 give
        /// H/trackerdotnet/Utilities/View.aspx?trackingnumber=12345.
        /// </summary>
        private const string URLPATH = "/trackerdotnet/Utilities/View.aspx?trackingnumber={0}";

        public Patient(Server currentServer)
        {
            CurrentServer = currentServer;
        }

        private Server CurrentServer { get; }

        /// <summary>
        /// On the standard path this returns null when no record matches. docTypeId and
        /// docTypeFieldType only filter the standard query; the XML-only path ignores them and
        /// returns the full record with custom fields.
        /// </summary>
        public TransferPatientInfoItem GetData(int trackingNumber, int patientNumber, int? docTypeId, FieldTypeEnum? docTypeFieldType)
        {
            Log.LogDetail(LandaRen.Core.ApplicationEnum.BWS_EXPORT, "Patient.GetData",
                $"Getting patient data for {trackingNumber} and patient {patientNumber}",
                trackingNumber, System.Diagnostics.TraceEventType.Information);
            var patientDataAccess = new PatientDataAccess(CurrentServer.AldavoDb);
            if (GlobalVar.Settings.IsOutputXmlFileOnly)
            {
                // get all the patient information at the document level
                TransferPatientInfoItem patientInfoItem = patientDataAccess.GetFullPatientInfo(trackingNumber, patientNumber);

                // add the custom fields if required
                CustomFields customFields = new CustomFields(GlobalVar.Settings.CurrentServer, patientInfoItem.RhaId);
                // Custom fields are loaded through GlobalVar.Settings.CurrentServer and the
                // record's RhaId, not through the server passed to the constructor.
                patientInfoItem.CustomFields = customFields.LoadCustomFieldDataInBatch(trackingNumber, patientNumber);

                return patientInfoItem;
            }

            // Get patient data details
            var patientInfo = patientDataAccess.GetPatientInfo(trackingNumber, patientNumber, docTypeId, docTypeFieldType);
            Log.LogDetail(LandaRen.Core.ApplicationEnum.BWS_EXPORT, "Patient.GetData",
                $"Retrieved [{patientInfo.Count}] patient records", trackingNumber, System.Diagnostics.TraceEventType.Information);

            // Only the first record is used; the logged count includes any others that were
            // ignored.
            return patientInfo.FirstOrDefault();
        }

        /// <summary>
        /// patientInfo must be non-null, because its members are read unconditionally. The three
        /// output-document strings are copied into their elements as given.
        /// </summary>
        public XmlDocument ConvertToXml(TransferPatientInfoItem patientInfo, string outputDocName, string outputDocumentPath, string outputDocumentPageCount)
        {
            var trackerViewLink = GlobalVar.Settings.TrackerHostName + string.Format(URLPATH, patientInfo.TrackingNumber);

            // TrackingNumber appears both as the Transaction attribute and as TransactionID.
            // Appending string.Empty turns a null value into empty text, and a missing nullable
            // date gives an empty element instead of omitting it, so every element is always
            // present.
            var xDoc = new XDocument(
                new XElement("PatientData",
                            new XElement("Transaction",
                                new XAttribute("TrackingNumber", patientInfo.TrackingNumber.ToString()),
                                new XElement("TransferQueueID", patientInfo.TransferQueueID.ToString()),
                                new XElement("TransactionID", patientInfo.TrackingNumber.ToString()),
                                new XElement("TransactionDate", patientInfo.TransactionDate.ToString(DATE_FORMAT1)),
                                new XElement("TransactionDate2", patientInfo.TransactionDate.ToString(DATE_FORMAT2)),
                                new XElement("TransactionDate3", patientInfo.TransactionDate.ToString(DATE_FORMAT3)),
                                new XElement("TransactionDate4", patientInfo.TransactionDate.ToString(DATE_FORMAT4)),
                                new XElement("TransactionDate5", patientInfo.TransactionDate.ToString(DATE_FORMAT5)),
                                new XElement("TransactionDate6", patientInfo.TransactionDate.ToString(DATE_FORMAT6)),
                                new XElement("TransactionDate7", patientInfo.TransactionDate.ToString(DATE_FORMAT7)),
                                new XElement("TransactionTeamID", patientInfo.TransactionTeamID ),
                                new XElement("PatientNumber", patientInfo.PatientNumber?.ToString()),
                                new XElement("PatientID", patientInfo.PatientID + string.Empty),
                                new XElement("PatientAccountNumber", patientInfo.PatientAccountNumber + string.Empty),
                                new XElement("AdmitDate", patientInfo.AdmitDate.HasValue ? patientInfo.AdmitDate.Value.ToString(DATE_FORMAT1): string.Empty),
                                new XElement("AdmitDate2", patientInfo.AdmitDate.HasValue ? patientInfo.AdmitDate.Value.ToString(DATE_FORMAT2) : string.Empty),
                                new XElement("AdmitDate3", patientInfo.AdmitDate.HasValue ? patientInfo.AdmitDate.Value.ToString(DATE_FORMAT3) : string.Empty),
                                new XElement("AdmitDate4", patientInfo.AdmitDate.HasValue ? patientInfo.AdmitDate.Value.ToString(DATE_FORMAT4) : string.Empty),
                                new XElement("AdmitDate5", patientInfo.AdmitDate.HasValue ? patientInfo.AdmitDate.Value.ToString(DATE_FORMAT5) : string.Empty),
                                new XElement("AdmitDate6", patientInfo.AdmitDate.HasValue ? patientInfo.AdmitDate.Value.ToString(DATE_FORMAT6) : string.Empty),
                                new XElement("AdmitDate7", patientInfo.AdmitDate.HasValue ? patientInfo.AdmitDate.Value.ToString(DATE_FORMAT7) : string.Empty),
                                new XElement("InsuranceCompanyName", patientInfo.InsuranceCompanyName + string.Empty),
                                new XElement("PolicyNumber", patientInfo.PolicyNumber + string.Empty),
                                new XElement("PatientName", patientInfo.PatientName + string.Empty),
                                new XElement("PatientFirstName", patientInfo.PatientFirstName + string.Empty),
                                new XElement("PatientLastName", patientInfo.PatientLastName + string.Empty),
                                new XElement("MedicalRecordNumber", patientInfo.MedicalRecordNumber + string.Empty),
                                new XElement("PatientDob", patientInfo.PatientDob.HasValue ? patientInfo.PatientDob.Value.ToString(DATE_FORMAT1) : string.Empty),
                                new XElement("PatientDob2", patientInfo.PatientDob.HasValue ? patientInfo.PatientDob.Value.ToString(DATE_FORMAT2) : string.Empty),
                                new XElement("PatientDob3", patientInfo.PatientDob.HasValue ? patientInfo.PatientDob.Value.ToString(DATE_FORMAT3) : string.Empty),
                                new XElement("PatientDob4", patientInfo.PatientDob.HasValue ? patientInfo.PatientDob.Value.ToString(DATE_FORMAT4) : string.Empty),
                                new XElement("PatientDob5", patientInfo.PatientDob.HasValue ? patientInfo.PatientDob.Value.ToString(DATE_FORMAT5) : string.Empty),
                                new XElement("PatientDob6", patientInfo.PatientDob.HasValue ? patientInfo.PatientDob.Value.ToString(DATE_FORMAT6) : string.Empty),
                                new XElement("PatientDob7", patientInfo.PatientDob.HasValue ? patientInfo.PatientDob.Value.ToString(DATE_FORMAT7) : string.Empty),
                                new XElement("HospitalSiteID", patientInfo.HospitalSiteID + string.Empty),
                                new XElement("OutputDocumentName", outputDocName),
                                new XElement("OutputDocumentPath", outputDocumentPath),
                                new XElement("OutputDocumentPageCount", outputDocumentPageCount),
                                new XElement("DocumentType", patientInfo.DocType + string.Empty),
                                new XElement("TrackerViewLink", trackerViewLink)
                                )));

            // Custom field elements follow TrackerViewLink in list order. Two labels that clean to
            // the same name produce repeated sibling elements.
            if (patientInfo.CustomFields != null)
            {
                // Labels lose ?, <, > and double quotes, & becomes +, and EncodeLocalName escapes
                // any remaining invalid name characters, so "Bed & Room?" becomes
                // Bed_x0020__x002B__x0020_Room.
                foreach (var customField in patientInfo.CustomFields)
                {
                    // Remove illegal characters from field name
                    string fieldName = XmlConvert.EncodeLocalName(customField.Label.Replace("?", string.Empty).Replace("<", string.Empty).Replace(">", string.Empty).Replace("&", "+").Replace("\"", string.Empty));

                    string value = GetCustomFieldValue(customField);

                    // The tree built above holds exactly one Transaction element, so
                    // FirstOrDefault always finds it here.
                    xDoc.Descendants("Transaction").FirstOrDefault()?.Add(new XElement(fieldName, value));
                }
            }

            // The LINQ tree is read into an XmlDocument through an XmlReader, so callers receive
            // the System.Xml type.
            var xml = new XmlDocument();
            using (var xmlReader = xDoc.CreateReader())
            {
                xml.Load(xmlReader);
            }

            return xml;
        }

        /// <summary>
        /// Boolean, date and NUMBER values go through ToString, the three text-like types return
        /// SavedTextValue directly, and any other type gives an empty string.
        /// </summary>
        private string GetCustomFieldValue(CustomFieldEntry fieldEntry)
        {
            switch (fieldEntry.FieldType)
            {
                case FieldTypeEnum.Boolean:
                    return fieldEntry.SavedBoolValue.ToString();
                case FieldTypeEnum.DateTime:
                case FieldTypeEnum.Date:
                    // Date and DateTime share one branch, so a Date field is formatted exactly
                    // like a DateTime.
                    return fieldEntry.SavedDateValue.ToString();
                case FieldTypeEnum.NUMBER:
                    return fieldEntry.SavedNumberValue.ToString();
                case FieldTypeEnum.LargeList:
                case FieldTypeEnum.Dropdown:
                case FieldTypeEnum.Text:
                    return fieldEntry.SavedTextValue;
                default:
                    return string.Empty;
            }
        }
    }
}
