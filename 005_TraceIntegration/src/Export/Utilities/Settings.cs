/*
 * Reads an export process configuration XML file into a ProcessSettings. Every value is taken from
 * a direct child of the root element, found by local name with the first match winning; the root's
 * own name is not checked. Missing elements give empty strings, and missing flag attributes give
 * the fallbacks passed to Change.ToBool.
 */
#nullable disable
using System;
using System.Xml;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Export.Utilities
{
    public class Settings
    {
        public ProcessSettings GetSettings(string xmlPath)
        {
            // Load the xml and setup an xmldocument
            var curLoadDocument = new XmlDocument();
            // XmlDocument.Load throws when the file cannot be read or is not well-formed XML, so
            // no partial settings are returned.
            curLoadDocument.Load(xmlPath);

            // Setup a ProcessSettings Object
            var procSettings = new ProcessSettings();

            // Read the settings we need to send to the main controller
            if (curLoadDocument.DocumentElement != null)
            {
                procSettings.FileNamingPattern = GetXmlValue(curLoadDocument, "FileNamingPattern");
                procSettings.AttachmentNamingPattern = GetXmlValue(curLoadDocument, "AttachmentNamingPattern");
                procSettings.OutputPath = GetXmlValue(curLoadDocument, "FileOutputPath");
                
                procSettings.SelectedStylesheetName = GetXmlValue(curLoadDocument, "StylesheetTransformationFile");
                procSettings.StylesheetPath = GetXmlValue(curLoadDocument, "StylesheetFolderLocation");
                // Fax and pix certificates default to off, while HL7Data exclusive defaults to on,
                // so an absent HL7Data element still makes HL7 data exclusive.
                procSettings.IsIncludingFaxCert = Change.ToBool(GetXmlAttributeValue(curLoadDocument, "Transactions", "includeFaxCert"), false);
                procSettings.IsIncludingPixCert = Change.ToBool(GetXmlAttributeValue(curLoadDocument, "Transactions", "includePixCert"), false);
                procSettings.IsHL7DataExclusive = Change.ToBool(GetXmlAttributeValue(curLoadDocument, "HL7Data", "exclusive"), true);

                // Each child of the first Teams element adds one team id from its InnerText.
                // Without a Teams element the list stays empty.
                var curTeamNode = GetTeamNode(curLoadDocument);

                if (curTeamNode != null)
                {
                    foreach (XmlNode curNodeInner in curTeamNode.ChildNodes)
                    {
                        procSettings.AddTeam(curNodeInner.InnerText);
                    }
                }
            }

            return procSettings;
        }

        private XmlNode GetTeamNode(XmlDocument document)
        {
            if (document.DocumentElement != null)
            {
                foreach (XmlNode node in document.DocumentElement.ChildNodes)
                {
                    if (node.LocalName == "Teams")
                    {
                        return node;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks only at the first matching child. A missing node, attribute collection or
        /// attribute all give an empty string.
        /// </summary>
        private string GetXmlAttributeValue(XmlDocument document, string nodeName, string attribute)
        {
            if (document.DocumentElement != null)
            {
                foreach (XmlNode node in document.DocumentElement.ChildNodes)
                {
                    if (node.LocalName == nodeName)
                    {
                        return node.Attributes?[attribute]?.Value ?? String.Empty;
                    }
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Returns InnerText, so nested markup is flattened to its combined text.
        /// </summary>
        private string GetXmlValue(XmlDocument document, string nodeName)
        {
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
