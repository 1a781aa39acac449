/*
 * Reads an XML metadata file whose elements are in one fixed namespace and fills the import record
 * from it. The first instructions element under info becomes the assignment user, the first
 * eventCode value becomes a fax destination, and the first resource uri becomes the image path.
 * Every parse also adds one patient carrying a single accession-number field with an empty value.
 * A missing element gives an empty string instead of an error, but XDocument.Load throws when the
 * file is absent or not well-formed XML.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using LandaRen.Core.Utilities;



namespace Trace.Integration.Import.ImportFileInfoDerivations
{
    public class ImportFileInfo411 : Trace.Integration.Import.BaseClasses.ImportFileInfo
    {
		#region Declarations

		/// <summary>
		/// Every element lookup in DoParse is qualified with this namespace, so elements with no
		/// namespace or with any other namespace are not matched.
		/// </summary>
		private const string metadataNamespace                                                      = "http://www.incident.com/cap/1.1";
		/// <summary>
		/// The id and name stamped on the one patient field that DoParse adds.
		/// </summary>
		private const int accessionFieldID                                                          = 18;
		private const string accessionFieldName                                                     = "AccessionNumber";

		#endregion

		#region Methods

		internal override void SetProfileID()
		{
			ProfileID                                                                               = new Guid("ACB14763-D8B0-4239-8C99-60A794C80E60");
			ProfileName                                                                             = "Customer Original Document Profile";
		}

		/// <summary>
		/// Each query walks Root, then info, then deeper, so only info elements that are direct
		/// children of the root count. When several elements match, only the first in document
		/// order is used.
		/// </summary>
		internal override void DoParse(string metadataFilePath)
		{
			var ns                                                                                  = (XNamespace) metadataNamespace;
			var document                                                                            = XDocument.Load(metadataFilePath);
			var userResults                                                                         = from code in document.Root.Elements(ns + "info")
																									  .Elements(ns + "instructions")
																								  select code;

			AssignmentUserID                                                                        = userResults.Any() ? userResults.ElementAt(0).Value : string.Empty;

			// The field value is always empty, whatever the file holds, so the patient added below
			// carries only the field's id and name.
			var accessionPatientField                                                               = new ImportPatientField
			                                                                                          {
				                                                                                          FieldID    = accessionFieldID,
				                                                                                          FieldName  = accessionFieldName,
				                                                                                          FieldValue = string.Empty
			                                                                                          };
			var accessionPatient                                                                    = new ImportPatient();
			accessionPatient.FieldList.Add(accessionPatientField);
			PatientList.Add(accessionPatient);

			var destinationResults                                                                  = from code in document.Root.Elements(ns + "info")
																													   .Elements(ns + "eventCode")
																													   .Elements(ns + "value")
																								      select code;

			// The destination is added even when no eventCode value exists, and in that case its
			// Destination is an empty string.
			var destination                                                                         = new ImportDestination
																									  {
				                                                                                          DestinationType = ImportDestinationTypes.Fax,
				                                                                                          Destination     = destinationResults.Any() ? destinationResults.ElementAt(0).Value : string.Empty
																									  };
			DestinationList.Add(destination);

			var imageResults                                                                        = from resource in document.Root.Elements(ns + "info")
																											  .Elements(ns + "resource")
																											  .Elements(ns + "uri")
																								      select resource;

			// When no uri is found, SetImageFilePath receives an empty string.
			SetImageFilePath(imageResults.Any() ? imageResults.ElementAt(0).Value : string.Empty);
		}

        #endregion
	}
}
