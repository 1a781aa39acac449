/*
 * Builds a protected PDF "documentation letter" for one tracking number with ABCpdf and records an
 * audit entry once it succeeds. GenerateDocumentationLetter starts an empty Doc and first draws an
 * HTML intro page. That page holds a transaction-details table picked by transaction type,
 * followed by a patient-details table. For image-type transactions the stored PDF of the
 * transaction is then added, either as one rendered JPEG framed on the intro page or as every
 * source page appended after it. SetDocumentProperties runs last because its page footers need the
 * final page count, and it also adds the info dictionary and the permission settings.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;

using WebSupergoo.ABCpdf12;
using WebSupergoo.ABCpdf12.Atoms;

using Trace.Clients.Tracker.Auditing;
using Trace.Clients.Tracker.Fax;
using Trace.Common.Media;
using Trace.Common.Patients.Models;
using Trace.Common.Transactions.Models;
using LandaRen.Core;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Records
{
    /// <summary>
    /// Holds no state apart from the server it is built with, so one instance can generate any
    /// number of letters; every helper builds its own data-access object from that server on each
    /// call.
    /// </summary>
    public class DocumentationLetter
    {
        #region Data Members

        /// <summary>
        /// Owner password applied by SetDocumentProperties together with the permission flags, so
        /// that only printing stays allowed without it.
        /// </summary>
        private const string DOCUMENTATION_LETTER_PASSWORD = "OWNER_PASSWORD_PLACEHOLDER";

        #endregion


        #region Constructor

        /// <summary>
        /// The server is stored unchecked and passed to every manager, transaction, patient, fax
        /// and audit object this class creates.
        /// </summary>
        public DocumentationLetter(Server server)
        {
            CurrentServer = server;
        }

        #endregion


        #region Properties

        private Server CurrentServer { get; }

        /// <summary>
        /// Read from the global server settings on every access, so BuildContentPage follows the
        /// current setting on each letter without rebuilding this object.
        /// </summary>
        private bool IsSinglePageDocLetterFormatEnabled
        {
            get
            {
                return GlobalVar.ServerSettings.IsEnableSinglePageDocFormat;
            }
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Convert.ToString turns null into an empty string, so null, empty and whitespace-only
        /// values all print as "---"; for example "  123 " prints as "123".
        /// </summary>
        private static string FormatPhone(object incomingPhone)
        {
            string phone = Convert.ToString(incomingPhone).Trim();
            return string.IsNullOrEmpty(phone) ? "---" : phone;
        }

        /// <summary>
        /// Generates a document info dictionary (document properties) to a newly generated documentation letter
        /// </summary>
        /// <param name="docLetter">The newly generated documentation letter, as represented by an ABC/PDF doc.</param>
        /// <param name="trackingNumber">The tracking number. Needed for title setting here.</param>
        private void SetDocumentProperties(Doc docLetter, int trackingNumber)
        {
            // Footers are stamped page by page because PageNumber chooses the page that AddText
            // and Flatten act on. It must run after every page has been added, since the text uses
            // the final PageCount. For example, a three-page letter for tracking number 42 gets
            // "Tracking # 42 Page 2 of 3" on its second page, right-aligned in gray 10-point text
            // in a fixed box near the bottom.
            for (int i = 1; i <= docLetter.PageCount; i++)
            {
                docLetter.PageNumber = i;
                docLetter.Rect.String = "50 50 500 36";
                docLetter.TextStyle.HPos = 1.0;     //0 - left, .5 -center, 1.0 - right
                docLetter.TextStyle.VPos = 0.5;     //0 - bottom. .5 -center, 1.0 - top
                docLetter.FontSize = 10;
                docLetter.Color.String = "127 127 127"; // gray
                docLetter.AddText($"Tracking # {trackingNumber} Page {i} of {docLetter.PageCount}");

                // Flatten merges what was drawn on the current page into a single content layer
                // before the loop moves on to the next page.
                docLetter.Flatten();
            }

            // Creates an empty dictionary object and links it as the trailer's /Info entry (ID -1
            // addresses the trailer). The SetInfo calls below fill that new dictionary by its ID.
            int idDict = docLetter.AddObject("<< >>");
            docLetter.SetInfo(-1, "/Info:Ref", idDict.ToString());

            docLetter.SetInfo(idDict, "/Title:Text", $"Documentation Letter: {trackingNumber}");
            docLetter.SetInfo(idDict, "/Author:Text", "Fentelix Medical");
            docLetter.SetInfo(idDict, "/Subject:Text", "Trace Documentation Letter");
            docLetter.SetInfo(idDict, "/Creator:Text", "Fentelix Medical");
            docLetter.SetInfo(idDict, "/Producer:Text", "Tracker.NET");
            // PDF date string made only of the local date and no time, in the form "D:" followed
            // by the four-digit year, two-digit month and two-digit day.
            docLetter.SetInfo(idDict, "/CreationDate:Text", $"D:{DateTime.Today.ToString("yyyyMMdd")}");

            // Permission flags: changing, copying, editing and extracting are all turned off and
            // only printing is kept. These flags, the encryption type and the owner password below
            // must all be set before the caller saves the Doc.
            docLetter.Encryption.CanChange = false;
            docLetter.Encryption.CanCopy = false;
            docLetter.Encryption.CanEdit = false;
            docLetter.Encryption.CanExtract = false;
            docLetter.Encryption.CanPrint = true;
            docLetter.Encryption.Type = 2;
            docLetter.Encryption.OwnerPassword = DOCUMENTATION_LETTER_PASSWORD;
        }

        /// <summary>
        /// Retrieves the content pages of this documentation letter in the form of a PDF
        /// </summary>
        /// <param name="docLetter"></param>
        /// <param name="trackingNumber"></param>
        /// <param name="transactionType"></param>
        private void BuildContentPage(Doc docLetter, int trackingNumber, ApplicationEnum transactionType)
        {
            // Only image document content is currently supported
            if (!transactionType.IsImage())
            {
                // Non-image transaction types get no content pages, so the letter stays at the
                // intro page only.
                return;
            }

            // Looks up the stored file with a "pdf" extension for this tracking number. The cast
            // of its Data to byte[] below throws if Data holds anything else, and that throw is
            // caught in GenerateDocumentationLetter.
            MediaItem pdf = new MediaManager(CurrentServer).GetTransactionFileWithExtension(trackingNumber, "pdf");
            if (pdf == null)
            {
                // With no stored file the letter keeps only its intro page and no error is raised.
                return;     // no content found for this tracking number
            }

            // The source Doc lives only for this block, so both branches finish drawing from it
            // before it is disposed.
            using (var docContent = new Doc())
            {
                //Layout
                docContent.Read((byte[])pdf.Data);

                // In single-page mode no pages are appended. One source page is rendered to a JPEG
                // and drawn inside a frame on the page that is current in docLetter, which is the
                // intro page when called from GenerateDocumentationLetter.
                if (IsSinglePageDocLetterFormatEnabled)
                {
                    var trackFax = new TrackerFax(CurrentServer);
                    bool isCoversheetIncluded = trackFax.IsCoversheetIncluded(trackingNumber);

                    // When a coversheet is included it sits on page 1 of the stored PDF, so page 2
                    // is rendered to show the first page of real content; otherwise page 1 is
                    // rendered.
                    docContent.PageNumber = isCoversheetIncluded ? 2 : 1;
                    // 75 dots per inch keeps the embedded JPEG small. Setting Rect to the crop box
                    // renders the whole visible page rather than a part of it.
                    docContent.Rendering.DotsPerInch = 75;
                    docContent.Rect.String = docContent.CropBox.String;
                    docContent.Rendering.AntiAliasText = true;
                    docContent.Rendering.AntiAliasImages = true;
                    docContent.Rendering.DefaultHalftone = "ErrorDiffusion";
                    docContent.Rendering.DrawAnnotations = true;                   
                    using (var newImage = new MemoryStream())
                    {
                        // The ".jpg" in the name picks the JPEG output format, and the image is
                        // written into the memory stream rather than to disk.
                        docContent.Rendering.Save("renderedPage.jpg", newImage);
                        docLetter.TopDown = true;                           // setting to draw image from origin of the top left corner
                        // With TopDown on, these boxes are measured from the top-left corner. Both
                        // boxes are 367 units wide and 475 high (463−96 and 732−257 or 725−250);
                        // the fax box sits 7 units lower than the other.
                        docLetter.Rect.String = (transactionType.IsFax()) ? "96,257,463,732" : "96,250,463,725";
                        docLetter.AddImage((Bitmap)Image.FromStream(newImage));
                        // Draws an outline around the current Rect, which is the box the image was
                        // just placed in.
                        docLetter.FrameRect();                              // outline the contents of this page
                        // Restores bottom-up coordinates so that later drawing, such as the footer
                        // boxes in SetDocumentProperties, is placed as it would be by default.
                        docLetter.TopDown = false;
                    }
                }
                else
                {
                    // The source page count is read once. Each pass adds a page, makes it current
                    // and draws source page i onto it, so a three-page source after a one-page
                    // intro gives a four-page letter.
                    for (int i = 1, pageCount = docContent.PageCount; i <= pageCount; i++)
                    {
                        docLetter.AddPage();
                        docLetter.PageNumber = docLetter.PageCount;
                        docLetter.AddImageDoc(docContent, i);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the patient information section to this documentation letter
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <param name="patientNumber"></param>
        /// <returns></returns>
        private string AddPatientInformation(int trackingNumber, int patientNumber)
        {
            // Only the first returned row is shown. An empty result gives an empty string, so
            // BuildIntroPage adds no patient section at all.
            var trackPatient = new Common.Patients.Patient(CurrentServer);
            var patientInfo = trackPatient.GetPatientCoreData(trackingNumber, patientNumber);
            if (patientInfo.Count == 0)
            {
                return string.Empty;
            }

            // Null or empty text fields and missing dates print as empty cells, and dates print as
            // month/day/year with no time.
            return
                $@"
		<table cellpadding=""2"" cellspacing=""0"" style=""width:7.5in;margin-top:10px;font-family:Arial;font-size:10pt;"">
			<tr>
				<td colspan=""4""
					style=""background-color:#3E3E4C; color: #FFFFFF; font-family: Verdana; font-size: 11pt;""
					align=""center"">- Patient Details -</td>
			</tr>
			<tr>
				<td align=""right"" style=""width:1.5in;font-weight:bold;"">Last Name: </td>
				<td align=""left"" style=""width:2.25in;"">{(string.IsNullOrEmpty(patientInfo[0].PatientLastName) ? string.Empty : patientInfo[0].PatientLastName)}</td>
				<td align=""right"" style=""width:1.5in;font-weight:bold;"">First Name: </td>
				<td align=""left"" style=""width:2.25in;"">{(string.IsNullOrEmpty(patientInfo[0].PatientFirstName) ? string.Empty : patientInfo[0].PatientFirstName)}</td>
			</tr>
			<tr>
				<td align=""right"" style=""width:1.5in;font-weight:bold;"">Account #: </td>
				<td align=""left"" style=""width:2.25in;"">{(string.IsNullOrEmpty(patientInfo[0].PatientAccountNumber) ? string.Empty : patientInfo[0].PatientAccountNumber)}</td>
				<td align=""right"" style=""width:1.5in;font-weight:bold;"">MRN: </td>
				<td align=""left"" style=""width:2.25in;"">{(string.IsNullOrEmpty(patientInfo[0].MedicalRecordNumber) ? string.Empty : patientInfo[0].MedicalRecordNumber)}</td>
			</tr>
			<tr>
				<td align=""right"" style=""width:1.5in;font-weight:bold;"">Date of Birth: </td>
				<td align=""left"" style=""width:2.25in;"">{(!patientInfo[0].PatientDob.HasValue ? string.Empty : patientInfo[0].PatientDob.Value.ToString("MM/dd/yyyy"))}</td>
				<td align=""right"" style=""width:1.5in;font-weight:bold;"">Insurance ID: </td>
				<td align=""left"" style=""width:2.25in;"">{(string.IsNullOrEmpty(patientInfo[0].PolicyNumber) ? string.Empty : patientInfo[0].PolicyNumber)}</td>
			</tr>
			<tr>
				<td align=""right"" style=""width:1.5in;font-weight:bold;"">Payer: </td>
				<td align=""left"" style=""width:2.25in;"">{(string.IsNullOrEmpty(patientInfo[0].InsuranceCompanyName) ? string.Empty : patientInfo[0].InsuranceCompanyName)}</td>
				<td align=""right"" style=""width:1.5in;font-weight:bold;"">Admitted: </td>
				<td align=""left"" style=""width:2.25in;"">{(!patientInfo[0].AdmitDate.HasValue ? string.Empty : patientInfo[0].AdmitDate.Value.ToString("MM/dd/yyyy"))}</td>
			</tr>
		</table>";
        }

        /// <summary>
        /// Adds the details of the PIX transaction to this documentation letter
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        private string AddPixCertDetails(int trackingNumber, string userID)
        {
            var tran = new Common.Transactions.Transaction(CurrentServer);
            PixCertDetails pixDetails = tran.GetPixCertDetails(userID, trackingNumber);
            // If reading the names throws, "Entered By" is left empty and the rest of the table is
            // still built. Null names without an exception print as just ", ".
            string enteredBy;
            try
            {
                // Written as "Last, First".
                enteredBy = pixDetails.EnteredByLastName + ", " + pixDetails.EnteredByFirstName;
            }
            catch (Exception)
            {
                enteredBy = string.Empty;
            }

            string results = $@"
					<table cellpadding=""2"" cellspacing=""0"" style=""width:7.5in;font-family:Arial;font-size:10pt;"">
						<tr>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Entered By: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{enteredBy}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Input Date: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{(pixDetails.CaptureDate.HasValue ? pixDetails.CaptureDate.Value.ToString("MM/dd/yyyy HH:mm:ss") : string.Empty)}</td>
						</tr>
						<tr>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Pages: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{pixDetails.PageCount}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Captured From: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{pixDetails.CaptureOrigin}</td>
						</tr>
					</table>";
            return results;
        }

        /// <summary>
        /// Adds the details of the Trace Voice On-Demand transaction to this documentation letter
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        private string AddTraceVoiceOnDemandDetails(int trackingNumber, string userID)
        {
            var tran = new Common.Transactions.Transaction(CurrentServer);
            VoiceOnDemandDetails vodDetails = tran.GetVoiceOnDemandDetails(userID, trackingNumber);
            // "Not available" replaces a null or empty call-information value; the other fields
            // are printed as they come.
            string callInformation = (!string.IsNullOrEmpty(vodDetails.CallInformation) ? vodDetails.CallInformation : "Not available");

            // The date prints with a 24-hour time, and "Entered By" follows the same "Last, First"
            // form as the other sections.
            string results = $@"<table cellpadding=""2"" cellspacing=""0"" style=""width:7.5in;font-family:Arial;font-size:10pt;"">
						<tr>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Team: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{vodDetails.TeamName}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Created: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{vodDetails.TransactionDate.ToString("MM/dd/yyyy HH:mm:ss")}</td>
						</tr>
						<tr>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Entered By: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{(vodDetails.EnteredByLastName + ", " + vodDetails.EnteredByFirstName)}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Call Duration: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{vodDetails.CallDuration}</td>
						</tr>
						<tr>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Call Information: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{callInformation}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Recording Length: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{vodDetails.RecordingLength}</td>
						</tr>";

            // add call type only for Voice On Demand transactions
            if (!string.IsNullOrEmpty(vodDetails.CallType))
            {
                // The call-type row appears only when CallType has text, and its right-hand cells
                // are filled with non-breaking spaces so the table keeps four columns.
                results += $@"<tr>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Call Type: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{vodDetails.CallType}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">&nbsp;</td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">&nbsp;</td>
						</tr>";
            }

            return results;
        }

        /// <summary>
        /// Adds a page describing this documentation letter
        /// </summary>
        private void BuildIntroPage(Doc docLetter, int trackingNumber, int patientNumber, ApplicationEnum transactionType, string userID)
        {
            // Builds one HTML page: a heading and a dark title bar with the tracking number, then
            // the type-specific details, then the patient section, and finally renders it onto the
            // current page of docLetter.
            StringBuilder doc = new StringBuilder();
            doc.AppendFormat($@"<html><body><div style=""font-family:Arial;font-size:30px;padding-bottom:10px;height:40px;width:100%;"">Trace Transaction Details</div>
			<table cellpadding=""2"" cellspacing=""0"" style=""width:7.5in;"">
				<tr>
					<td
						style=""background-color:#3E3E4C; color: #FFFFFF; font-family: Verdana; font-size: 11pt;""
						align=""center"">- Transaction {trackingNumber} Details -
                    </td>
				</tr>
			</table>");

            // Exactly one details builder runs per type. Types that match no case get only the
            // title bar and the patient section.
            switch (transactionType)
            {
                case ApplicationEnum.PixCert:
                    doc.Append(AddPixCertDetails(trackingNumber, userID));
                    break;
                case ApplicationEnum.VoiceOnDemand:
                case ApplicationEnum.VoiceBroadcastOnDemand:
                    doc.Append(AddTraceVoiceOnDemandDetails(trackingNumber, userID));
                    break;
                // Inbound fax uses AddFaxInDetails, while outbound and incomplete outbound faxes
                // below share AddFaxOutDetails; both read the same FaxCertDetails lookup.
                case ApplicationEnum.FaxCertInbound:
                    doc.Append(AddFaxInDetails(trackingNumber, userID));
                    break;
                case ApplicationEnum.FaxCert:
                case ApplicationEnum.FaxOutIncomplete:
                    doc.Append(AddFaxOutDetails(trackingNumber, userID));
                    break;
                case ApplicationEnum.TraceVoiceAnywhere:
                    doc.Append(AddTraceVoiceAnywhereDetails(trackingNumber, userID));
                    break;
                case ApplicationEnum.TraceVoiceAutoRecord:
                case ApplicationEnum.TraceVoice:
                case ApplicationEnum.HomeCareVoice:
                    doc.Append(AddTraceVoiceAutoRecordDetails(trackingNumber));
                    break;
                case ApplicationEnum.VoiCentral:
                    doc.Append(AddVoiceCentralDetails(trackingNumber));
                    break;
                case ApplicationEnum.Document:
                    doc.Append(AddDocumentDetails(trackingNumber, userID));
                    break;
            }

            // The patient section is always added last and may be an empty string when no patient
            // data is found.
            doc.Append(AddPatientInformation(trackingNumber, patientNumber));

            doc.Append(@"</body></html>");
            docLetter.HtmlOptions.Engine = EngineType.Default;
            // The HTML is drawn into the current Rect of the current page, which
            // GenerateDocumentationLetter has inset by 20 units on each side.
            docLetter.AddImageHtml(doc.ToString());
        }

        /// <summary>
        /// Takes the tracking number before the user ID, the reverse of the PIX and voice lookups.
        /// The "Team" cell shows Description and the date prints with a 24-hour time.
        /// </summary>
        private string AddDocumentDetails(int trackingNumber, string userID)
        {
            var tran = new Common.Transactions.Transaction(CurrentServer);
            DocumentDetails details = tran.GetDocumentDetails(trackingNumber, userID);

            string results = $@"
					<table cellpadding=""2"" cellspacing=""0"" style=""width:7.5in;font-family:Arial;font-size:10pt;"">
						<tr>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Entered By: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{details.FullName}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Input Date: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{details.TranDate.ToString("MM/dd/yyyy HH:mm:ss")}</td>
						</tr>
						<tr>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Type: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{details.TypeDescription}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Team: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{details.Description}</td>
						</tr>
					</table>";
            return results;
        }

        /// <summary>
        /// Takes no user ID. "Call Duration" shows RecordingLength and "Call Information" shows
        /// Ani, with a null Team printed as empty.
        /// </summary>
        private string AddTraceVoiceAutoRecordDetails(int trackingNumber)
        {
            var tran = new Common.Transactions.Transaction(CurrentServer);
            VoiceAutoRecordDetails vodDetails = tran.GetVoiceAutoRecordDetails(trackingNumber);

            // Null names concatenate as empty text, so a record with neither name prints as ", ".
            string enteredBy = vodDetails.LastName + ", " + vodDetails.FirstName;

            string results = $@"<table cellpadding=""2"" cellspacing=""0"" style=""width:7.5in;font-family:Arial;font-size:10pt;"">
						<tr>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Team: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{((vodDetails.Team ?? string.Empty) + string.Empty)}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Created: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{vodDetails.CallStart.ToString("MM/dd/yyyy HH:mm:ss")}</td>
						</tr>
						<tr>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Entered By: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{(enteredBy + string.Empty)}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Call Duration: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{vodDetails.RecordingLength}</td>
						</tr>
						<tr>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Call Information: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{vodDetails.Ani}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">&nbsp;</td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">&nbsp;</td>
						</tr>";

            return results;
        }

        /// <summary>
        /// Returns an empty string when the lookup reports IsEmpty, so the intro page then has no
        /// details table. "Phone Number" shows McoID.
        /// </summary>
        private string AddTraceVoiceAnywhereDetails(int trackingNumber, string userID)
        {
            var tran = new Common.Transactions.Transaction(CurrentServer);
            VoiceAnywhereDetails vodDetails = tran.GetVoiceAnywhereDetails(userID, trackingNumber);

            if (vodDetails.IsEmpty)
            {
                return string.Empty;
            }

            // TransactionDate is printed with its default ToString, so its format follows the
            // current culture rather than the fixed pattern used elsewhere.
            string results = $@"<table cellpadding=""2"" cellspacing=""0"" style=""width:7.5in;font-family:Arial;font-size:10pt;"">
						<tr>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Phone Number: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{vodDetails.McoID}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Created: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{vodDetails.TransactionDate}</td>
						</tr>
						<tr>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Team: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{vodDetails.TeamName}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Entered By: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{(vodDetails.LastName + ", " + vodDetails.FirstName + string.Empty)}</td>
						</tr>
						<tr>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Total Duration: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{vodDetails.TotalDuration}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">&nbsp;</td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">&nbsp;</td>
						</tr>
					</table>";
            return results;
        }

        /// <summary>
        /// "Received From" shows RemoteDescription when it has text and falls back to RemoteId
        /// otherwise. A missing TransactionDate prints as an empty cell.
        /// </summary>
        private string AddFaxInDetails(int trackingNumber, string userID)
        {
            var tran = new Common.Transactions.Transaction(CurrentServer);
            FaxCertDetails faxDetails = tran.GetFaxCertDetails(trackingNumber, userID);
            string results = $@"<table cellpadding=""2"" cellspacing=""0"" style=""width:7.5in;font-family:Arial;font-size:10pt;"">
						<tr>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Received From: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{(!string.IsNullOrEmpty(faxDetails.RemoteDescription) ? faxDetails.RemoteDescription + string.Empty : faxDetails.RemoteId + string.Empty)}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Team: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{faxDetails.TeamName + string.Empty}</td>
						</tr>
						<tr>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Input Date</td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{(!faxDetails.TransactionDate.HasValue ? string.Empty : faxDetails.TransactionDate.Value.ToString("MM/dd/yyyy HH:mm:ss"))}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Status: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{(faxDetails.TranslatedStatus + string.Empty)}</td>
						</tr>
					</table>";
            return results;
        }

        /// <summary>
        /// When the lookup reports IsEmpty, a plain-text message is returned in place of a table
        /// and shown under the title bar.
        /// </summary>
        private string AddVoiceCentralDetails(int trackingNumber)
        {
            var tran = new Common.Transactions.Transaction(CurrentServer);
            SelfCertDetails details = tran.GetSelfCertDetails(trackingNumber);

            if (details.IsEmpty)
            {
                // Only completion and status are shown, with IsComplete printed as "Yes" or "No".
                return "Unable to retrieve details of transaction.";
            }

            string results = $@"<table cellpadding=""2"" cellspacing=""0"" style=""width:7.5in;font-family:Arial;font-size:10pt;"">
						<tr>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Completed: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{(details.IsComplete ? "Yes" : "No")}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Status: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{details.Status}</td>
						</tr>
					</table>";
            return results;
        }

        /// <summary>
        /// Builds the outbound fax table, including a page count that falls back to received pages
        /// and a sent date that falls back to the input date.
        /// </summary>
        private string AddFaxOutDetails(int trackingNumber, string userID)
        {
            var tran = new Common.Transactions.Transaction(CurrentServer);
            FaxCertDetails faxDetails = tran.GetFaxCertDetails(trackingNumber, userID);

            string destinationFaxNumber = (!string.IsNullOrEmpty(faxDetails.DestinationFaxNumber) ? faxDetails.DestinationFaxNumber : string.Empty);

            // Page count rules: 0 sent and 0 received gives −1, printed as "Electronic Delivery".
            // 0 sent and 5 received prints 5. 3 sent prints 3 whatever was received. 0 sent with a
            // negative received count matches neither branch and prints 0.
            int pagesSentCount = faxDetails.PagesSent;
            if (pagesSentCount == 0 && faxDetails.PagesReceived == 0)
            {
                pagesSentCount = -1;
            }
            else if (pagesSentCount == 0 && faxDetails.PagesReceived > 0)
            {
                pagesSentCount = faxDetails.PagesReceived;
            }
            string faxTotalPages = (pagesSentCount == -1) ? "Electronic Delivery" : pagesSentCount.ToString();

            // "Date Sent" uses DateSent and falls back to TransactionDate. When neither is present
            // it interpolates null, which prints as an empty cell. "Sent From" goes through
            // FormatPhone, so a blank number shows "---".
            string results = $@"
					<table cellpadding=""2"" cellspacing=""0"" style=""width:7.5in;font-family:Arial;font-size:10pt;"">
						<tr>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Entered By: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{faxDetails.EnteredByLastName + ", " + faxDetails.EnteredByFirstName + string.Empty}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Team: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{(faxDetails.TeamName + string.Empty)}</td>
						</tr>
						<tr>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Input Date: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{(faxDetails.TransactionDate.HasValue ?faxDetails.TransactionDate.Value.ToString("MM/dd/yyyy HH:mm:ss") : string.Empty)}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Destination: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{destinationFaxNumber}</td>
						</tr>
						<tr>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Date Sent: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{(faxDetails.DateSent.HasValue ? faxDetails.DateSent.Value.ToString("MM/dd/yyyy HH:mm:ss") : (faxDetails.TransactionDate.HasValue ? faxDetails.TransactionDate.Value.ToString("MM/dd/yyyy HH:mm:ss") : null))}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Department: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{(faxDetails.DepartmentName + string.Empty)}</td>
						</tr>
						<tr>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Pages Sent:</td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{faxTotalPages}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Status: </td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{(faxDetails.TranslatedStatus + string.Empty)}</td>
						</tr>
                        <tr>
                            <td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top"">Sent From:</td>
							<td align=""left"" style=""width:2.25in;"" valign=""top"">{FormatPhone(faxDetails.OutboundOriginatingNumber)}</td>
							<td align=""right"" style=""width:1.5in;font-weight:bold;"" valign=""top""></td>
							<td align=""left"" style=""width:2.25in;"" valign=""top""></td>
                        </tr>
					</table>";
            return results;
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Generates a documentation letter for this tracking number
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <param name="patientNumber"></param>
        /// <param name="transactionType"></param>
        /// <param name="userId">Used for the transaction detail lookups and for auditing.</param>
        /// <returns>The newly generated documentation letter, as represented by an ABCpdf Doc</returns>
        public Doc GenerateDocumentationLetter(int trackingNumber, int patientNumber, ApplicationEnum transactionType, string userId)
        {
            // Annotations are drawn when content pages are rendered, and the rect is inset by 20
            // on each side so the intro HTML has a margin.
            var docLetter = new Doc();
            docLetter.Rendering.DrawAnnotations = true;
            docLetter.Rect.Inset(20, 20); // insets the rect horizontally and vertically.
            // Adds the first page and makes it current, because BuildIntroPage draws onto whatever
            // page is current.
            docLetter.Page = docLetter.AddPage(); // Just starts the first page.
            try
            {
                docLetter.HtmlOptions.Engine = EngineType.Default; // default
                // Order matters: the intro goes on page 1, content may be drawn onto that page or
                // appended after it, and footers plus protection come last once the page count is
                // final.
                BuildIntroPage(docLetter, trackingNumber, patientNumber, transactionType, userId);
                BuildContentPage(docLetter, trackingNumber, transactionType);
                SetDocumentProperties(docLetter, trackingNumber);

                //Add auditing for the doc letter creation.
                int? facility; 
                int? department;
                // Facility and department may come back null and are passed on to the audit as
                // they are. The audit is reached only if every build step above succeeded.
                new Trace.Common.Patients.Patient(CurrentServer).TryGetPatientVisit(trackingNumber, patientNumber, out facility, out department);
                var trackerAudit = new TrackerAudit(CurrentServer);
                trackerAudit.DocumentationLetter(userId, trackingNumber, patientNumber, facility, department);
            }
            catch (Exception ex)
            {
                // The error text is drawn into whatever page and Rect are current at the moment of
                // the failure. Footers and protection are then applied again so the failed letter
                // is still stamped and locked.
                docLetter.AddText("An error occurred generating the documentation letter. Please contact support.");
                SetDocumentProperties(docLetter, trackingNumber);
                Log.LogException(ApplicationEnum.Server, 
                    $"{nameof(DocumentationLetter)}:{nameof(GenerateDocumentationLetter)}",
                    $"Unable to generate documentation letter. Likely need to LoadUserProfile=true on TrackerAppPool",
                    ex, System.Diagnostics.TraceEventType.Error);
            }
            // Exceptions from the build are logged and not rethrown, so a caller always gets a Doc
            // back and can tell a failure only by its content.
            return docLetter;
        }

        #endregion
    }
}
