/*
 * Static helpers that keep common work out of the forms, each reading or writing shared state on
 * Globalvar: the main form, the single alert form, the current user's settings, the application
 * settings and the working directory. ShowAlert marshals onto the UI thread, replaces any alert
 * already showing and slides the new one in from the right, and UpdateAlert and CloseAlert then
 * act on that same form. GetProductionBaseUri builds its lookup connection through
 * GetApiConnection, ConvertAndStageImage stages files as PDFs and removes sources through
 * SafeDeleteFile, and the fax helpers check page ranges and semicolon-separated fax numbers,
 * optionally warning the user.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Linq;
using Newtonsoft.Json.Serialization;
using Trace.Common.Clients;
using LandaRen.Core.Imaging;
using LandaRen.Core.Utilities;

namespace LandaRen.Client.PixCert
{
    //
    // The Utilities class holds static methods to provide certain common tasks. These
    // methods are intended to be called from various parts of the application with
    // the hope put minimal logic in the UI pieces of the application.
    //
    public static class Utilities
    {
        #region "Alerts Methods"

        /// <summary>
        /// Shows one alert at a time near the bottom-right of the primary screen; the alert kind
        /// and timeout go unchanged to frmAlert.ShowAlert, which decides how they are used.
        /// </summary>
        public static void ShowAlert(string alertMessage, AlertTypes alertType, int timeout)
        {
            //
            // if the calling thread is the main thread, this will just result in a seamless call.
            // if it's a non-main thread, the call will be marshalled to be synchronous with the main
            // thread.
            //
            if (Globalvar.MainForm.InvokeRequired)
            {
                // Invoke blocks until the main thread has run this same method again, where
                // InvokeRequired is false and the else branch does the work.
                Globalvar.MainForm.Invoke(
                    new ShowAlertDelegate(ShowAlert),
                    new object[] { alertMessage, alertType, timeout });
            }
            else
            {
                if (Globalvar.AlertForm != null)
                {
                    // Only one alert form is kept: the previous one is closed before the shared
                    // reference is replaced.
                    Globalvar.AlertForm.Close();
                }

                Globalvar.AlertForm = new frmAlert();
                // Content is set before positioning so the Width and Height read below are those
                // of the filled-in form.
                Globalvar.AlertForm.ShowAlert(alertMessage, alertType, timeout);

                // Starting Left at the working-area width puts the form just past the right edge,
                // ready to slide in.
                Globalvar.AlertForm.Left = Screen.PrimaryScreen.WorkingArea.Width;
                // Leaves 30 pixels between the form's bottom and the working area's bottom; with a
                // 1040-pixel working area and a 100-pixel form, Top is 910.
                Globalvar.AlertForm.Top = Screen.PrimaryScreen.WorkingArea.Height - (Globalvar.AlertForm.Height + 30);

                Globalvar.AlertForm.Show();

                //
                // Slide the form onto the screen
                //
                for (int i = 0; i <= Globalvar.AlertForm.Width + 20; i += 5)
                {
                    // The loop runs (Width + 20) / 5, rounded down, plus one times at 5 pixels
                    // each; a 300-pixel form takes 65 steps, or 325 pixels, so its right edge
                    // stops 25 pixels inside the working area.
                    Globalvar.AlertForm.Left = Globalvar.AlertForm.Left - 5;
                    // The loop holds the UI thread, so each step is painted by an explicit Refresh
                    // rather than through the message loop.
                    Globalvar.AlertForm.Refresh();
                }

                Globalvar.AlertForm.Refresh();
            }
        }

        /// <summary>
        /// Unlike ShowAlert this does not marshal, so it is meant to be called on the UI thread;
        /// with no alert form it does nothing.
        /// </summary>
        public static void UpdateAlert(string alertMessage)
        {
            if (Globalvar.AlertForm != null)
            {
                Globalvar.AlertForm.lblAlert.Text = alertMessage;
            }
        }

        public static void CloseAlert()
        {
            if (Globalvar.AlertForm != null)
            {
                // Closes the form but leaves Globalvar.AlertForm referring to it.
                Globalvar.AlertForm.Close();
            }
        }

        #endregion

        #region "General Dialog Methods"
        public static void ShowHelp()
        {
            try
            {
                // Starting a process from a URL opens it in the default browser; a failure is
                // logged and reported in a message box instead of thrown.
                System.Diagnostics.Process.Start("http://help.vendor.example/MyTrace");
            }
            catch (Exception ex)
            {
                LandaRen.Core.Utilities.Log.LogException(
                    LandaRen.Core.ApplicationEnum.TraceClientStl,
                    "Utilities.ShowHelp",
                    "",
                    ex,
                    System.Diagnostics.TraceEventType.Error);

                MessageBox.Show(
                    "An error was encountered attempting to display online help. If this problem persists, contact customer support.",
                    "PixCert");
            }
        }

        public static void ShowTellUs()
        {
            try
            {
                // The link carries the current user's details encrypted in a single query value.
                var url = BuildTellUsUrl();
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex)
            {
                LandaRen.Core.Utilities.Log.LogException(
                    LandaRen.Core.ApplicationEnum.TraceClientStl,
                    "Utilities.ShowTellUs",
                    "",
                    ex,
                    System.Diagnostics.TraceEventType.Error);

                MessageBox.Show(
                    "An error was encountered attempting to display the online Tell Us page. If this problem persists, contact customer support.",
                    "PixCert");
            }
        }

        /// <summary>
        /// Builds query-style text from the current user's settings, encrypts it and URL-encodes
        /// the result into the data parameter. With no email and no phone, the plain text is for
        /// example ServerId=7&amp;UserID=u1&amp;IsEmailFound=false&amp;Phone=.
        /// </summary>
        private static string BuildTellUsUrl()
        {
            var stb = new System.Text.StringBuilder(200);
            stb.Append("ServerId=");
            stb.Append(Globalvar.CurrentUser.UserSettings.ServerID.ToString());
            stb.Append("&UserID=");
            stb.Append(Globalvar.CurrentUser.UserSettings.UserID);
            stb.Append("&IsEmailFound=");

            // Email is appended only when one is set, and IsEmailFound records which case applied.
            if (string.IsNullOrWhiteSpace(Globalvar.CurrentUser.UserSettings.EmailAddress))
            {
                stb.Append("false");
            }
            else
            {
                stb.Append("true");
                stb.Append("&Email=");
                stb.Append(Globalvar.CurrentUser.UserSettings.EmailAddress);
            }

            // The Phone key is always written, with an empty value when no number is set.
            stb.Append("&Phone=");

            if (!string.IsNullOrWhiteSpace(Globalvar.CurrentUser.UserSettings.PhoneNumber))
            {
                stb.Append(Globalvar.CurrentUser.UserSettings.PhoneNumber);
            }

            // The values are not escaped before encryption; the whole text is encrypted as one
            // string.
            var encryptedData = LandaRen.Core.Utilities.AesEncryption.Encrypt256(stb.ToString());
            // Encoding after encryption escapes whatever characters the ciphertext holds, so it
            // stays a single query value.
            var encodeedData = System.Web.HttpUtility.UrlEncode(encryptedData);
            var url = "https://secure.vendor.example/tellus/default.aspx?data=" + encodeedData;

            return url;
        }

        public static void ShowSettings()
        {
            var frm = new frmSettings();
            // Initialize runs before the modal ShowDialog, which blocks until the settings form
            // closes.
            frm.Initialize();
            frm.ShowDialog();
        }        
        #endregion

        #region "Network Methods"
        /// <summary>
        /// Returns an ApiBridge built from the application settings, or null if construction
        /// throws, so callers must check for null.
        /// </summary>
        public static ApiBridge GetApiConnection(string baseuri = "")
        {
            try
            {
                // An empty or whitespace baseuri falls back to the production URI held in
                // settings.
                var uri = string.IsNullOrWhiteSpace(baseuri) ? Globalvar.ApplicationSettings.ProductionBaseUri : baseuri;

                var api = new ApiBridge(uri, Globalvar.ApplicationSettings.ClientApiVersion,
                    Globalvar.ApplicationSettings.ProxySettings,
                    Globalvar.ApplicationSettings.ClientSecurityID);

                return api;
            }
            catch (Exception ex)
            {
                LandaRen.Core.Utilities.Log.LogException(
                    LandaRen.Core.ApplicationEnum.TraceClientStl,
                    "Utilities.GetApiConnection",
                    "",
                    ex,
                    System.Diagnostics.TraceEventType.Error);

                return null;
            }
        }
        #endregion

        #region "Image Methods"
        /// <summary>
        /// Copies or converts the file into the working directory under the same base name and
        /// returns the staged path. Converted files always end in .pdf; for example, scan.tif
        /// becomes scan.pdf there and the original is deleted. Returns an empty string when
        /// conversion fails or throws.
        /// </summary>
        public static string ConvertAndStageImage(string filePath)
        {
            // Upper-casing makes the extension match case-insensitive, so .pdf and .PDF take the
            // same branch.
            var ext = System.IO.Path.GetExtension(filePath).ToUpper();

            //
            // Stage the file in the working directory. Converted sources are deleted.
            //
            var fileName = System.IO.Path.Combine(Globalvar.WorkingDirectory, System.IO.Path.GetFileName(filePath));

            //
            // File is already a PDF, so just copy to the working folder and return.
            //
            if (ext == ".PDF")
            {
                // File.Copy without overwrite throws if the staged name already exists, and this
                // branch sits outside the try, so that exception reaches the caller; the PDF
                // source is kept.
                System.IO.File.Copy(filePath, fileName);
                return fileName;
            }

            //
            // Respond with the PDF extension, as we'll be making it a PDF.
            //
            fileName = System.IO.Path.ChangeExtension(fileName, ".pdf");

            //
            // The file is not a PDF, so convert it.
            //
            try
            {
                var result = false;

                // Only the exact extensions .TIF, .TXT and .HTML are matched; others, such as
                // .TIFF or .HTM, go to the bitmap default.
                switch (ext)
                {
                    case ".TIF":
                        result = TiffDocument.ToPDF(filePath, fileName, true);
                        break;
                    case ".TXT":
                        result = TextDocument.ToPDF(filePath, fileName, true, false, false);
                        break;
                    case ".HTML":
                        result = LandaRen.Core.Imaging.HtmlDocument.ToPDF(filePath, fileName, true, false, false);
                        break;
                    default: // Any other image type, treat as Bitmap
                        result = BitmapDocument.ToPDF(filePath, fileName, true);
                        break;
                }

                // The source is deleted whether or not conversion reported success, so the
                // original is gone even when an empty string is returned.
                SafeDeleteFile(filePath);
                return result ? fileName : string.Empty;
            }
            catch (Exception ex)
            {
                // The source is deleted on an exception as well, before the error is logged.
                SafeDeleteFile(filePath);

                LandaRen.Core.Utilities.Log.LogException(
                    LandaRen.Core.ApplicationEnum.TraceClientStl,
                    "Utilities.ConvertAndStageImage",
                    "",
                    ex,
                    System.Diagnostics.TraceEventType.Error);

                return string.Empty;
            }
        }

        /// <summary>
        /// Deletes a file but logs and swallows any error, so cleanup does not interrupt the
        /// caller.
        /// </summary>
        internal static void SafeDeleteFile(string filePath)
        {
            try
            {
                System.IO.File.Delete(filePath);
            }
            catch (Exception ex)
            {
                LandaRen.Core.Utilities.Log.LogException(
                    LandaRen.Core.ApplicationEnum.TraceClientStl,
                    "Utilities.SafeDeleteFile",
                    $"File: {filePath}",
                    ex,
                    System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Maps an image's RawFormat to the matching static ImageFormat instance by Equals, so
        /// callers get one of the standard instances; a format not listed here gives null.
        /// </summary>
        public static System.Drawing.Imaging.ImageFormat GetImageFormat(System.Drawing.Image img)
        {
            if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Bmp))
            {
                return System.Drawing.Imaging.ImageFormat.Bmp;
            }
            else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.MemoryBmp))
            {
                return System.Drawing.Imaging.ImageFormat.MemoryBmp;
            }
            else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg))
            {
                return System.Drawing.Imaging.ImageFormat.Jpeg;
            }
            else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Png))
            {
                return System.Drawing.Imaging.ImageFormat.Png;
            }
            else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Wmf))
            {
                return System.Drawing.Imaging.ImageFormat.Wmf;
            }
            else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Exif))
            {
                return System.Drawing.Imaging.ImageFormat.Exif;
            }
            else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Gif))
            {
                return System.Drawing.Imaging.ImageFormat.Gif;
            }
            else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Emf))
            {
                return System.Drawing.Imaging.ImageFormat.Emf;
            }
            else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Tiff))
            {
                return System.Drawing.Imaging.ImageFormat.Tiff;
            }
            else if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Icon))
            {
                return System.Drawing.Imaging.ImageFormat.Icon;
            }

            return null;
        }
        #endregion

        #region "Password Form"

        /// <summary>
        /// Shows the login form modally and copies its values once it closes; Cancelled lets the
        /// caller tell a dismissed dialog from a submitted one.
        /// </summary>
        public static LoginData GetLoginCredentials()
        {
            var frm = new frmLogin();
            frm.ShowDialog();

            var data = new LoginData
            {
                UserID = frm.UserID,
                Password = frm.Password,
                Cancelled = frm.Cancelled
            };

            return data;
        }
        #endregion

        #region "Web Service Methods"
        /// <summary>
        /// Returns the production base URI, asking the default endpoint only when settings hold
        /// none; a looked-up value is returned but not written back to settings here.
        /// </summary>
        public static string GetProductionBaseUri(string userId)
        {
            //
            // Only query for the link if we have not done so previously.
            //
            if (!string.IsNullOrWhiteSpace(Globalvar.ApplicationSettings.ProductionBaseUri))
            {
                return Globalvar.ApplicationSettings.ProductionBaseUri;
            }

            //
            // Ask the default endpoint for the production URI.
            //
            var api = GetApiConnection(Globalvar.ApplicationSettings.DefaultBaseUri);
            // The answer is upper-cased, so the returned URI is upper case except for any
            // replacement text below.
            var uri = api.GetBaseProductionUri(userId).ToUpper();

            //
            // Hack until the server hands back a CS URI properly...
            //
            if (uri.EndsWith("SKATESERVICES.ASMX"))
            {
                uri = uri.Replace("SKATESERVICES/SKATESERVICES.ASMX", "ClientServices");
            }

            return uri;
        }
        #endregion

        #region "Keyboard Methods"
        /// <summary>
        /// Returns the first byte of the character in Encoding.Default, so an ASCII character gives
        /// its usual code ('A' gives 65) and a character that encodes to several bytes gives only
        /// its first byte.
        /// </summary>
        public static int GetKeyCode(char keyPressed)
        {
            var intKeyCode = System.Text.Encoding.Default.GetBytes(keyPressed.ToString())[0];
            return intKeyCode;
        }
        #endregion

        #region "Fax Page Range"
        /// <summary>
        /// Strips out all non-numeric (other than comma or hyphen) characters from the
        /// passed in string.
        /// </summary>
        public static string ResolvePageRangeValues(string pageRange)
        {
            //
            // Silly cases that should never happen, but you never know...
            //
            if (string.IsNullOrWhiteSpace(pageRange)) return string.Empty;

            // Keeps characters IsNumeric accepts plus commas and hyphens, dropping spaces and
            // anything else; for example, 2, 4 - 6x becomes 2,4-6.
            var result = new System.Text.StringBuilder();

            for (var i = 0; i < pageRange.Length; i++)
            {
                var thisChar = pageRange.Substring(i, 1);

                if (thisChar.IsNumeric())
                {
                    result.Append(thisChar);
                }
                else
                {
                    if (thisChar == "," || thisChar == "-")
                    {
                        result.Append(thisChar);
                    }
                }
            }

            return result.ToString();
        }
        /// <summary>
        /// Examines the string for invalid characters. Shows a dialog and returns false if
        /// invalid characters were found.
        /// </summary>
        public static bool ConfirmPageRangeValues(string pageRange)
        {
            //
            // Silly cases that should never happen, but you never know...
            //
            if (string.IsNullOrWhiteSpace(pageRange)) return true;

            // Spaces are accepted here although ResolvePageRangeValues removes them, so 2 - 5
            // passes and later resolves to 2-5.
            var confirmResult = true;

            for (var i = 0; i < pageRange.Length; i++)
            {
                var thisChar = pageRange.Substring(i, 1);

                if (!thisChar.IsNumeric() && thisChar != "," && thisChar != "-" && thisChar != " ")
                {
                    confirmResult = false;
                    // The first invalid character settles the result, so later characters are not
                    // examined.
                    break;
                }
            }

            if (!confirmResult)
            {
                var temp = "Fax page range contains invalid characters. Page ranges may be entered as page numbers separated " +
                                "by commas such as 2,3,4, or page numbers separated by hyphen to indicate a range such " +
                                "as 2 - 5. The two can also be combined, such as 2,4,6-8.";

                MessageBox.Show(
                    temp,
                    "PixCert",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }

            return confirmResult;
        }

        /// <summary>
        /// Splits on semicolons and checks each entry for format and then against the user's
        /// blacklist, stopping at the first failing entry. showDialog decides only whether a
        /// warning is shown, not the result, and blank input counts as valid.
        /// </summary>
        public static bool ValidateManualFaxNumberEntry(string delimitedList, bool showDialog)
        {
            if (string.IsNullOrWhiteSpace(delimitedList)) return true;

            var items = delimitedList.Split(';');

            foreach (var number in items)
            {
                if (ValidateFaxNumber(number) == false)
                {
                    if (showDialog)
                    {
                        var temp = @"The number entered (" + number +
                                      @") in the ""Additional Fax Number"" field is not valid. The number must be " +
                                      @"a 4-5 digit extension, or a full 10-digit entry.";

                        MessageBox.Show(temp, "PixCert", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    return false;
                }

                // The blacklist match compares the digits-only forms, so formatting differences
                // such as hyphens or spaces do not matter.
                if (Globalvar.CurrentUser.UserSettings.FaxSettings.BlacklistNumbers.Any(x => x.ToNumeric().Equals(number.ToNumeric())))
                {
                    if (showDialog)
                    {
                        var temp = @"The number entered (" + number + @") in the ""Additional Fax Number"" " +
                                      @"field has been listed as a prohibited number, or is not available. " +
                                      @"Enter a different number and try again.";

                        MessageBox.Show(temp, "PixCert", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Accepts a ToNumeric form of 4, 5 or 10 characters, or more than 10 when it starts with
        /// 011. For example, 0114412345678 (13 digits) passes, while an 11-digit number starting
        /// with 1 fails, as does any length from 6 to 9.
        /// </summary>
        public static bool ValidateFaxNumber(string faxNumber)
        {
            //
            // Account for the possibility that the hyphen was left between numbers
            //
            var numberOnly = faxNumber.ToNumeric();
            var len = numberOnly.Length;


            switch (len)
            {
                //
                // Let 4-5 length numbers through, as they may be extensions
                //
                case 4:
                case 5:
                case 10:
                    return true;
            }

            //
            // Must be a DID value...
            //
            return (numberOnly.Length > 10 && numberOnly.StartsWith("011"));
        }

        #endregion

        /// <summary>
        /// Matches ShowAlert's signature so ShowAlert can hand itself to Control.Invoke.
        /// </summary>
        public delegate void ShowAlertDelegate(string alertMessage, AlertTypes alertType, int timeout);
    }
}
