/*
 * Parses an INI-style text file into a list of sections, each holding name/value entries, and
 * answers lookups by section and entry name. Read walks the file line by line. A trimmed line
 * wrapped in square brackets opens a new IniSection, which becomes the current one. Every other
 * line goes to that section, where an IniEntry splits it at the first equals sign. GetValue
 * returns an empty string when either the section or the entry is missing. Read appends to
 * IniSections without clearing it, so reading two files collects the sections of both.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace LandaRen.Client.PixCert
{
    public class IniReader
    {
        public IniReader()
        {
            IniSections = new List<IniSection>();
        }

        #region Public Properties
        public string FilePath { get; private set; }
        public List<IniSection> IniSections { get; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns false after logging any exception, such as a missing or locked file. Sections
        /// parsed before the failure stay in IniSections.
        /// </summary>
        public bool Read(string filePath)
        {
            FilePath = filePath;
            try
            {
                IniSection currentSection = null;
                StreamReader sReader = new StreamReader(FilePath);
                string fileLine = sReader.ReadLine();
                while (fileLine != null)
                {
                    if (IsSection(fileLine))
                    {
                        currentSection = new IniSection(fileLine);
                        IniSections.Add(currentSection);
                    }
                    else
                    {
                        // The null-conditional drops lines that come before the first section
                        // header. Inside a section, every line becomes an entry: a blank line
                        // gives an empty name, and a comment line keeps its whole text as the
                        // name.
                        currentSection?.AddEntry(fileLine);
                    }
                    fileLine = sReader.ReadLine();
                }
                sReader.Close();
                return true;
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Client, "IniReader.Read", "filePath: " + filePath, e, TraceEventType.Error);
                return false;
            }
        }
        
        /// <summary>
        /// The first match wins for both names, and the comparison is case-sensitive. With two
        /// [Main] headers, only the first section is searched. A miss returns an empty string
        /// rather than null.
        /// </summary>
        public string GetValue(string sectionName, string entryName)
        {
            var section = IniSections.FirstOrDefault(e => e.SectionName == sectionName);
            var entry = section?.IniEntries?.FirstOrDefault(e => e.EntryName == entryName);
            return entry == null ? string.Empty : entry.EntryValue;
        }

        #endregion

        #region Private Methods
        private static bool IsSection(string fileLine)
        {
            // Both tests use the trimmed line, so "  [Main]  " counts as a header.
            return fileLine.Trim().StartsWith("[") && fileLine.Trim().EndsWith("]");
        }
        #endregion
    }

    public class IniSection
    {
        public IniSection(string sectionName)
        {
            IniEntries = new List<IniEntry>();
            // Trim with a char array strips every leading and trailing bracket, so "[[Main]]"
            // becomes "Main". Spaces inside the brackets are kept: "[ Main ]" becomes " Main ".
            SectionName = sectionName.Trim().Trim(new char[] { '[', ']' });
        }

        public string SectionName { get; set; }
        public List<IniEntry> IniEntries { get; private set; }

        public void AddEntry(string entryLine)
        {
            IniEntries.Add(new IniEntry(entryLine));
        }
    }

    public class IniEntry
    {
        public IniEntry(string entryLine)
        {
            EntryLine = entryLine.Trim();
            EntryName = string.Empty;
            EntryValue = string.Empty;
            SplitLine();
        }

        public string EntryLine { get; set; }
        public string EntryName { get; set; }
        public string EntryValue { get; set; }

        private void SplitLine()
        {
            // The count of 2 splits only at the first '='. "Key=a=b" gives the name "Key" and the
            // value "a=b".
            var tempArray = EntryLine.Split(new char[] {'='}, 2);
            switch (tempArray.Length)
            {
                case 0:
                    break;

                // A line with no '=' keeps its whole trimmed text as the name and an empty value.
                case 1:
                    EntryName = tempArray[0].Trim();
                    break;

                default:
                    EntryName = tempArray[0].Trim();
                    EntryValue = tempArray[1].Trim();
                    break;
            }
        }
    }
}
