/*
 * Builds import file info for a profile with no metadata file, reading one patient's demographics
 * from the image file name itself.
 */
using System;
using Trace.Integration.Import.BaseClasses;

namespace Trace.Integration.Import.ImportFileInfoDerivations
{
    public class ImportFileInfo210 : ImportFileInfo
    {
        internal override void SetProfileID()
        {
            this.ProfileID = new Guid("09993679-3FF7-42D9-8147-33ECDB3EA0DF");
            this.ProfileName = "Fabrikam Custom Import";
        }

        internal override void DoParse(string metadataFilePath)
        {
            SetImageFilePath(metadataFilePath);

            // Fields are taken by position: index 1 is the last name, 2 the first name and 3 the
            // date of birth, and index 0 is not used. For example, "X_Doe_Jane_1980-01-02_A"
            // yields Doe, Jane, 1980-01-02.
            var imageSplit = ImageFileName.Split('_');

            // With four parts or fewer, no patient is added and the list stays empty.
            // DateTime.Parse throws if the fourth segment is not a date.
            if (imageSplit.Length > 3)
            {
                ImportPatient importPatient = new ImportPatient()
                {
                    AccountNumber = string.Empty,
                    FirstName = imageSplit[2],
                    LastName = imageSplit[1],
                    MedicalRecordNumber = string.Empty,
                    PrimaryPatientID = string.Empty,
                    DOB = DateTime.Parse(imageSplit[3]),
                };

                this.PatientList.Add(importPatient);
            }
        }

        /// <summary>
        /// Reports that no metadata file comes with the image.
        /// </summary>
        public override bool UsesMetadataFile { get { return false; } }
    }
}
