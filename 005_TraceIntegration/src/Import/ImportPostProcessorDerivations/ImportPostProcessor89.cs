/*
 * Indexes each parsed patient against an HL7 visit found by account number alone, then writes that
 * patient's custom fields under the new assignment. Patients with no matching visit are skipped
 * and use no sequence number. Errors for a single field or a single patient are logged, and the
 * loop continues.
 */
using System;
using Trace.Integration.Import.DataAccess;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Import.ImportPostProcessorDerivations
{
    public class ImportPostProcessor89 : BaseClasses.ImportPostProcessor
    {
        internal override void DoPostProcessing()
        {
            if (this.FileInfo.PatientList.Count == 0)
            {
                return;
            }

            // Counts successful index writes. For example, for patients A (no visit), B and C, B
            // gets 1 and C gets 2.
            int assignmentSequence = 0;

            ApplicationEnum iType = ApplicationEnum.Import;

            iType.LogDetail("ImportPostProcessor89.DoPostProcessing", 
                $"Processing HL7 patient indexing for {this.TrackingNumber}; {this.FileInfo.PatientList.Count} patients listed.", this.TrackingNumber, System.Diagnostics.TraceEventType.Information);

            DocumentTransactionDataAccess da = new DocumentTransactionDataAccess(this.CurrentServer.AldavoDb);

            foreach (var item in this.FileInfo.PatientList)
            {
                iType.LogDetail("ImportPostProcessor89.DoPostProcessing",
                $"Processing patient; tracking number: {this.TrackingNumber}; id={item.PrimaryPatientID}; site id={this.FileInfo.SiteID}; account={item.AccountNumber}.", 
                this.TrackingNumber, System.Diagnostics.TraceEventType.Information);

                int hl7visitId = da.GetPatientHL7VisitIDByAccountNumberOnly(item.AccountNumber);

                // Only a positive visit ID is indexed; zero or less skips the patient.
                if (hl7visitId > 0)
                {
                    try
                    {
                        da.IndexHL7Patient(this.TrackingNumber, hl7visitId, assignmentSequence + 1, this.FileInfo.AssignmentUserID);
                        // This is incremented only after IndexHL7Patient returns, so a failed
                        // index leaves the number for the next patient. The field writes below use
                        // the new value.
                        assignmentSequence += 1;

                        // set the fields
                        foreach (var field in item.FieldList)
                        {
                            try
                            {
                                // A failing field is logged, and the remaining fields still run.
                                da.SetCustomField(this.TrackingNumber, assignmentSequence, field.FieldID, field.FieldValue);
                            }
                            catch (Exception ex)
                            {
                                Log.LogException(ApplicationEnum.Import, "ImportPostProcessor89.DoPostProcessing", "Error post processing in loop, see exception", ex, System.Diagnostics.TraceEventType.Error);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.LogException(ApplicationEnum.Import, "ImportPostProcessor89.DoPostProcessing", "Error post processing, see exception", ex, System.Diagnostics.TraceEventType.Error);
                    }
                }
            }
        }
    }
}
