/*
 * Holds one export process's paths, naming patterns, stylesheet choice, certificate and HL7 flags,
 * and its team ids, as filled in by Settings.GetSettings.
 */
#nullable disable
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Export.Utilities
{
    public class ProcessSettings
    {
        private readonly List<string> teamListValue = new List<string>();

        public string OutputPath { get; set; }

        public string StylesheetPath { get; set; }

        public string FileNamingPattern { get; set; }

        public string AttachmentNamingPattern { get; set; }

        public string SelectedStylesheetName { get; set; }

        public bool IsIncludingFaxCert { get; set; }

        public bool IsIncludingPixCert { get; set; }

        public bool IsHL7DataExclusive { get; set; }

        public Collection<string> TeamList
        {
            // The returned Collection wraps the backing list rather than copying it, so items
            // added or removed through it change the team list.
            get { return new Collection<string>(teamListValue); }
        }

        public void AddTeam(string teamID)
        {
            teamListValue.Add(teamID);
        }
    }
}
