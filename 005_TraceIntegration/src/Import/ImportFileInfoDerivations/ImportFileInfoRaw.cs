/*
 * Profile for imports without a metadata file. UsesMetadataFile returns false, and DoParse only
 * passes the incoming path to SetImageFilePath, so no assignment, patient, destination or
 * notification is set.
 */
using System;
using Trace.Common.Transactions.Transcriptions;



namespace Trace.Integration.Import.ImportFileInfoDerivations
{
	public class ImportFileInfoRaw : Trace.Integration.Import.BaseClasses.ImportFileInfo
	{
		#region Methods

		internal override void SetProfileID()
		{
			ProfileID = new Guid("21028BD4-69D4-48FE-8665-AF235D72780C");
			ProfileName = "Raw Document Profile (no metadata)";
			ProfileDescription = "The profile used when no metadata file is to be provided by the customer.";
		}

		internal override void DoParse(string metadataFilePath)
		{
            SetImageFilePath(metadataFilePath);
		}

        public override bool UsesMetadataFile
        {
            get
            {
                return false;
            }
        }

        #endregion
    }
}
