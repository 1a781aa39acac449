/*
 * Builds a fax coversheet PDF from a form template and saves it to a temporary path.
 * CreateCoversheet reads the template and fills the standard fields from the forward message. It
 * then applies the team and user data elements, which can draw a logo, set field justification and
 * write values. Finally it stamps and flattens the form and saves it. It returns true only if the
 * file exists afterwards. Any exception is logged and reported as false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Trace.Common;
using Trace.Common.Queues.Messages;
using LandaRen.Core;
using LandaRen.Core.Utilities;
using WebSupergoo.ABCpdf12;
using Trace.Common.Transactions.Faxes;

namespace Trace.Common.Transactions.Faxes
{
    public static class CoversheetGenerator
    {
        /// <summary>
        /// These names go to PdfFormHelper, which picks the first form field whose name contains
        /// the text, ignoring case.
        /// </summary>
        private const string COVERSHEET_FIELD_FAXDATE = "FaxDate";
        private const string COVERSHEET_FIELD_FAXTO = "FaxTo";
        private const string COVERSHEET_FIELD_FAXTOLOCATION = "FaxToLocation";
        private const string COVERSHEET_FIELD_FAXNUMBER = "FaxNumber";
        private const string COVERSHEET_FIELD_FAXSUBJECT = "Subject";
        private const string COVERSHEET_FIELD_FAXFROM = "FaxFrom";
        private const string COVERSHEET_FIELD_FROMCOMPANY = "FromCompany";
        private const string COVERSHEET_FIELD_NUMPAGES = "NumPages";
        private const string COVERSHEET_FIELD_NOTES = "MessageText";

        public static bool CreateCoversheet(FaxForwardMessage forwardMessage,
                                                        int numPages,
                                                        string faxNumber,
                                                        string tempCoversheetPath,
                                                        string templatePath,
                                                        string logoFolder,
                                                        string connectionString)
        {
            try
            {
                // Returns before the temporary file is touched, so a file already at that path is
                // left in place.
                if (!forwardMessage.Coversheet.IsCoversheetSelected) return false;

                //This will overwrite if it exists
                if (File.Exists(tempCoversheetPath))
                {
                    // The old file is removed first, so the File.Exists check at the end reflects
                    // this run's save and not a leftover file.
                    File.Delete(tempCoversheetPath);
                }

                var coversheetDataElements = CoversheetDataElement.GetCoversheetDataElements(forwardMessage.SendingTeam, forwardMessage.SendingUser, connectionString);

                var coversheetdoc = new Doc();
                coversheetdoc.Read(templatePath);

                // User fields are written before the data elements. An element that targets the
                // same field therefore overwrites the user value.
                SetCoversheetUserData(ref coversheetdoc, forwardMessage, faxNumber, numPages);

                SetCoversheetHeaderFooterData(ref coversheetdoc, coversheetDataElements, logoFolder);

                // Stamping and flattening write the field values into the page content, so the
                // saved coversheet has no editable fields left.
                coversheetdoc.Form.Stamp();
                coversheetdoc.Flatten();

                coversheetdoc.Save(tempCoversheetPath);
                coversheetdoc.Clear();
                coversheetdoc.Dispose();

            }
            catch (Exception x)
            {
                Log.LogException(ApplicationEnum.ipWatchFAX, "CoversheetGenerator.CreateCoversheet", "Error creating coversheet", x, TraceEventType.Error);
                return false;
            }

            // Success means only that the output file is present after the save.
            return File.Exists(tempCoversheetPath);
        }

        private static void SetCoversheetUserData(ref Doc doc, FaxForwardMessage forwardMessage, string faxNumber, int numPages)
        {
            // Uses the local clock, formatted as two-digit month, two-digit day and four-digit
            // year.
            var rightnow = System.DateTime.Now;
            PdfFormHelper.SetFormFieldValue(ref doc, COVERSHEET_FIELD_FAXDATE, rightnow.ToString("MM/dd/yyyy"));
            // The FaxTo field gets FaxDestination, not the To property.
            PdfFormHelper.SetFormFieldValue(ref doc, COVERSHEET_FIELD_FAXTO, forwardMessage.Coversheet.FaxDestination);
            PdfFormHelper.SetFormFieldValue(ref doc, COVERSHEET_FIELD_FAXTOLOCATION, forwardMessage.Coversheet.ToLocation);
            PdfFormHelper.SetFormFieldValue(ref doc, COVERSHEET_FIELD_FAXNUMBER, faxNumber);
            PdfFormHelper.SetFormFieldValue(ref doc, COVERSHEET_FIELD_FAXSUBJECT, forwardMessage.Coversheet.Subject);
            PdfFormHelper.SetFormFieldValue(ref doc, COVERSHEET_FIELD_FAXFROM, forwardMessage.Coversheet.FaxSender);
            PdfFormHelper.SetFormFieldValue(ref doc, COVERSHEET_FIELD_FROMCOMPANY, forwardMessage.Coversheet.Company);
            PdfFormHelper.SetFormFieldValue(ref doc, COVERSHEET_FIELD_NUMPAGES, numPages.ToString());
            PdfFormHelper.SetFormFieldValue(ref doc, COVERSHEET_FIELD_NOTES, forwardMessage.Coversheet.Notes);

        }

        private static void SetCoversheetHeaderFooterData(ref Doc doc, List<CoversheetDataElement> dataelements, string logoFolder)
        {
            // A null or empty list leaves the document as the template and user data made it.
            if (dataelements == null) return;
            if (!dataelements.Any()) return;

            foreach (var element in dataelements)
            {
                // A LOGO element draws the image and is then still passed to the field steps
                // below, like any other element.
                if (element.DEName.ToUpper() == "LOGO")
                {
                    // DEValue is a file name joined to logoFolder. Path.Combine drops logoFolder
                    // if DEValue is a rooted path.
                    var fullpath = System.IO.Path.Combine(logoFolder, element.DEValue);
                    SetCoversheetLogo(ref doc, fullpath, element.DEJustification);
                }

                SetCoversheetFieldProperties(ref doc, element);
                PdfFormHelper.SetFormFieldValue(ref doc, element.DEName, element.DEValue);
            }
        }

        private static void SetCoversheetFieldProperties(ref Doc doc, CoversheetDataElement dataelement)
        {
            try
            {
                var cfield = PdfFormHelper.GetFormField(doc, dataelement.DEName);

                if (cfield == null) return;
                // The PDF /Q entry sets field alignment: 0 is left, 1 is center and 2 is right. A
                // null DEJustification throws, and the empty catch leaves the field unchanged.
                switch (dataelement.DEJustification.ToUpper())
                {
                    case "CENTER":
                        doc.SetInfo(cfield.ID, "/Q:Num", "1");
                        break;

                    case "RIGHT":
                        doc.SetInfo(cfield.ID, "/Q:Num", "2");
                        break;

                    default:
                        doc.SetInfo(cfield.ID, "/Q:Num", "0");
                        break;
                }
            }
            catch { }
        }

        private static void SetCoversheetLogo(ref Doc doc, string logopath, string justification)
        {
            // A missing logo file is skipped with no error or log.
            if (!File.Exists(logopath)) return;

            XImage logo = null;
            try
            {
                logo = new WebSupergoo.ABCpdf12.XImage();
                logo.SetFile(logopath);
                doc.TopDown = true;

                doc.Rect.Bottom = logo.Height + 20;
                // The horizontal offset comes from GetLogoJustificationPosition, and the rect is
                // then sized to the image.
                doc.Rect.Left = GetLogoJustificationPosition(doc.MediaBox.Width, logo.Width, justification);

                doc.Rect.Width = logo.Width;
                doc.Rect.Height = logo.Height;

                doc.AddImageObject(logo, true);
                logo.Clear();
            }
            catch { }
            finally
            {
                // The finally block releases the image whether or not drawing succeeded.
                if (logo != null)
                {
                    logo.Clear();
                    logo.Dispose();
                }
            }
        }

        /// <summary>
        /// For a 612-wide page and a 200-wide image, CENTER gives 206, RIGHT gives 382, and
        /// anything else gives 30. A null justification throws here, and the caller's catch then
        /// draws no logo.
        /// </summary>
        private static double GetLogoJustificationPosition(double docwidth, double imagewidth, string justification)
        {
            switch (justification.ToUpper())
            {
                case "CENTER":
                    return (docwidth / 2) - (imagewidth / 2);

                case "RIGHT":
                    return docwidth - (imagewidth + 30);

                default:
                    return 30;
            }
        }
    }
}
