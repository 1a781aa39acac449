/*
 * Handles an import that has no separate metadata file: the image file name itself carries fields
 * separated by "^^". The first part becomes a fax destination. The second part is an email address
 * that a database query turns into the assigned user id. The third part, with its extension
 * removed, becomes a facility custom field on a placeholder patient. A blank first part ends
 * parsing with nothing added, while a missing or unmatched email is logged as an error and the
 * import goes on.
 */
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using Dapper;
using LandaRen.Core;
using LandaRen.Core.Utilities;



namespace Trace.Integration.Import.ImportFileInfoDerivations
{
	public class ImportFileInfo495 : Trace.Integration.Import.BaseClasses.ImportFileInfo
	{
		#region Declarations

		/// <summary>
		/// The field id under which the facility value from the file name is stored on the patient.
		/// </summary>
		private const int FACILITY_CUSTOM_FIELD_ID  = 1;

		#endregion

		/// <summary>
		/// Returning false matches DoParse, which passes the incoming path straight to
		/// SetImageFilePath as the image.
		/// </summary>
		public override bool UsesMetadataFile
		{
			get
			{
				return false;
			}
		}

		#region Methods

		internal override void SetProfileID()
		{
			ProfileID                                                                               = new System.Guid("A8A2A763-9926-44C5-992A-8A2A58C992A6");
			ProfileName = "Customer Original Document Profile";
		}

		internal override void DoParse(string metadataFilePath)
		{
            SetImageFilePath(metadataFilePath);
			// Example: "A^^B^^C.pdf" splits into "A", "B" and "C.pdf". StringSplitOptions.None
			// keeps empty parts, so a name that starts with "^^" has an empty first part and ends
			// parsing at the check below.
			var split                                                                               = ImageFileName.Split(new []{"^^"},System.StringSplitOptions.None);

			if ((split.Length == 0) || string.IsNullOrWhiteSpace(split[0]))
			{
				return;
			}

			var destination                                                                         = new ImportDestination
                                                                                                      {
                                                                                                          Destination     = split[0],
                                                                                                          DestinationType = ImportDestinationTypes.Fax
                                                                                                      };
			DestinationList.Add(destination);

			if (split.Length > 1)
            {
                var sendingUserEmailAddress                                                         = split[1];

                using (var conn = new SqlConnection(CurrentServer.AldavoDb))
                {
                    conn.Open();
                    // The query is parameterized and takes one Rha_Id whose EmailAddr matches.
                    // FirstOrDefault returns null when no row matches, and the IsNullOrEmpty check
                    // then routes that case to the error log.
                    var rha_ID                                                                      = conn.Query<string>(@"SELECT TOP 1 Rha_Id FROM aldavo.dbo.RHA 
                                                                                                                WHERE EmailAddr = @emailAddress",
                                                           new { emailAddress = sendingUserEmailAddress }).FirstOrDefault();

                    if (!string.IsNullOrEmpty(rha_ID))
                    {
                        AssignmentUserID                                                            = rha_ID;
                    }
                    else
                    {
                        Log.LogDetail(ApplicationEnum.ImportService, "ImportFileInfo495.DoParse", $"Importing {ImageFileName}; No user found with email address {sendingUserEmailAddress}; The fax forwarding of this import will fail.", null,
                            TraceEventType.Error);
                    }
                }
            }
            else
            {
                Log.LogDetail(ApplicationEnum.ImportService, "ImportFileInfo495.DoParse", $"Importing {ImageFileName}; No email address given. The fax forwarding of this import will fail.", null,
                    TraceEventType.Error);
            }

            if (split.Length > 2)
			{
				// Example: "C.pdf" gives "C", and "C.v2.pdf" gives "C.v2" because only the text
				// after the last dot is cut. A part with no dot is kept whole.
				var extensionIndex = split[2].LastIndexOf('.');
				var items	= extensionIndex >= 0 ? split[2].Substring(0,extensionIndex) : split[2];

				// Every identifier is set to an empty string and DOB to a fixed constant, so the
				// facility field is the only value taken from the file.
				var patient = new ImportPatient
				              {
					              AccountNumber      = string.Empty,
					              FirstName          = string.Empty,
					              LastName           = string.Empty,
					              MedicalRecordNumber= string.Empty,
					              PrimaryPatientID   = string.Empty,
                                  DOB                =new System.DateTime(1900,1,1)
				              };

				var field   = new ImportPatientField
				              {
					              FieldID	    = FACILITY_CUSTOM_FIELD_ID,
					              FieldName     = "Facility ID",
					              FieldValue	= items
				              };
				patient.FieldList.Add(field);
				PatientList.Add(patient);
			}
		}

        #endregion
	}
}
