/*
 * Sets the image path from the given file path and routes every import for this profile to one
 * fixed assignment team, with no patient data.
 */
using System;
using Trace.Integration.Import.BaseClasses;

namespace Trace.Integration.Import.ImportFileInfoDerivations
{
    public class ImportFileInfo31 : ImportFileInfo
    {
        internal override void DoParse(string metadataFilePath)
        {
            SetImageFilePath(metadataFilePath);
            AssignmentTeamID = "1595795";
        }

        internal override void SetProfileID()
        {
            this.ProfileID = new Guid("A1C08F8D-3D3D-4865-835B-22D285B093ED");
            this.ProfileName = "Contoso Imaging";
            this.ProfileDescription = "Contoso Imaging raw import for team ID 1595795";
        }

        /// <summary>
        /// No metadata file is expected; the image file alone is imported.
        /// </summary>
        public override bool UsesMetadataFile { get { return false; } }
    }
}
