/*
 * Reads an INI-style group file and copies its document name, page count, print status and the
 * paths of its image and text files into read-only properties. Read returns false if the file
 * can't be read or any value lookup fails, and it logs the lookup failures.
 */
using System;
using System.Diagnostics;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace LandaRen.Client.PixCert
{
    public class BlackIceGroupFile
    {
        private const string INISECTION_MAIN = "PixCert";
        private const string INISECTION_FILE = "Page 1";
        private const string INIENTRY_DOCUMENTNAME = "Document name";
        private const string INIENTRY_NUMPAGES = "Total number of pages";
        private const string INIENTRY_PRINTSTATUS = "Print status";
        private const string INIENTRY_IMAGEFILEPATH = "FileName";
        private const string INIENTRY_TEXTFILEPATH = "TextFileName";

        public string GroupFilePath { get; private set; }
        public string DocumentName { get; private set; }
        public int NumberOfPages { get; private set; }
        public string PrintStatus { get; private set; }
        public string ImageFilePath { get; private set; }
        public string TextFilePath { get; private set; }

        public bool Read(string groupFilePath)
        {
            // Set before reading so the path is kept even when Read fails.
            this.GroupFilePath = groupFilePath;
            IniReader iniReader = new IniReader();
            if (!iniReader.Read(groupFilePath)) return false;
            try
            {
                this.DocumentName = iniReader.GetValue(INISECTION_MAIN, INIENTRY_DOCUMENTNAME);
                this.NumberOfPages = Change.ToInt(iniReader.GetValue(INISECTION_MAIN, INIENTRY_NUMPAGES), 0);
                // Normalizes the status: any text containing SUCCESS in any case, e.g. "Print
                // successful", becomes SUCCESS, and everything else becomes FAILED.
                this.PrintStatus = iniReader.GetValue(INISECTION_MAIN, INIENTRY_PRINTSTATUS).ToUpper().Contains("SUCCESS") ? "SUCCESS" : "FAILED";
                // The paths come from the "Page 1" section, not the main one.
                this.ImageFilePath = iniReader.GetValue(INISECTION_FILE, INIENTRY_IMAGEFILEPATH);
                this.TextFilePath = iniReader.GetValue(INISECTION_FILE, INIENTRY_TEXTFILEPATH);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Unknown, "BlackIceGroupFile.Read", "Group File: " + groupFilePath, ex, TraceEventType.Error);
                // Properties assigned before the failing lookup keep their new values.
                return false;
            }
            return true;
        }
    }
}
