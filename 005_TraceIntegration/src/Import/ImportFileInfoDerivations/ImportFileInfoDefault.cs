/*
 * Sets only the profile identity, name and description. Neither DoParse nor UsesMetadataFile is
 * overridden, so parsing and metadata handling come unchanged from the base class.
 */
using System;
using Trace.Common.Transactions.Transcriptions;



namespace Trace.Integration.Import.ImportFileInfoDerivations
{
	public class ImportFileInfoDefault : Trace.Integration.Import.BaseClasses.ImportFileInfo
	{
		#region Methods

		internal override void SetProfileID()
		{
			ProfileID = new Guid("E6E17FCA-1BF6-4A68-936D-5A0DBABF1C0B");
			ProfileName = "Default Document Profile";
			ProfileDescription = "The default profile used for any customer providing metadata files that meet the Trace specification.";
		}

        #endregion
    }
}
