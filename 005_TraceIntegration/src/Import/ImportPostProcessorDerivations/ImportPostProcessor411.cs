/*
 * When the document-import index rule enables it, indexes the transaction with an empty patient
 * and writes the first patient's first field value, used as author initials, into a configured
 * custom field. It reads the DOC/IMP event rules, keeps those of the property-initialize type,
 * picks the one whose action is index-on-success, and reads its flags from the first property bag.
 * A missing rule, bag or flag returns quietly. Errors raised inside the try block are logged
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Trace.Common.Transactions;
using Trace.Integration.Import.DataAccess;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Import.ImportPostProcessorDerivations
{
    public class ImportPostProcessor411 : BaseClasses.ImportPostProcessor
    {
        internal override void DoPostProcessing()
        {
            if (this.FileInfo.PatientList.Count == 0)
            {
                return;
            }

            // we can safely assume that only one patient has been disambiguated from this profile
            string authorInitials = this.FileInfo.PatientList[0].FieldList[0].FieldValue;

            if (string.IsNullOrWhiteSpace(authorInitials))
            {
                return;
            }

            // if the field goes to an accession field that is Index Patient On Success...
            List<TransactionEventRule> indexProps = TransactionEventRule.GetRulesWithProperties("DOC", "IMP", this.CurrentServer.AldavoDb);  // DOC_IMP_IndexProps

            if (indexProps == null)
            {
                return;
            }

            List<TransactionEventRule> indexEvents = indexProps.Where(e => e.EventType == TransactionEventTypes.OnEventPropInitialize).ToList();

            if (!indexEvents.Any())
            {
                return;
            }

            try
            {
                TransactionEventRule indexedEvent = indexEvents.FirstOrDefault(e => e.EventAction == TransactionEventActions.ExecPatientActionIndexOnSuccess); // DOC_IMP_IndexPatientOnSuccess

                if (indexedEvent?.EventProperties == null)
                {
                    return;
                }

                var propBag = indexedEvent.EventProperties.First().GetPropertyBag();

                bool indexPatient = false;
                // -1 means no field ID was configured or it did not parse, so the custom field
                // write below is skipped.
                int customFieldId = -1;

                foreach (var bagItem in propBag.Properties)
                {
                    // Property names are matched after lowering, so case does not matter. Unknown
                    // names are ignored, and a later duplicate overwrites an earlier one.
                    switch (bagItem.PropertyType.ToLower())
                    {
                        case "isindexpatient":
                            // An unparseable value falls back to false, which leaves the
                            // transaction unindexed.
                            indexPatient = bagItem.PropertyValue.ToBool(false);
                            break;

                        case "accessioncustomfieldid":
                            customFieldId = bagItem.PropertyValue.ToInt(-1);
                            break;
                    }
                }

                if (!indexPatient)
                {
                    return;
                }

                DocumentTransactionDataAccess da = new DocumentTransactionDataAccess(this.CurrentServer.AldavoDb);
                da.IndexEmptyPatient(this.TrackingNumber);

                // set the first field accordingly
                if (customFieldId != -1)
                {
                    // The sequence is fixed at 1 here, unlike the multi-patient processors, which
                    // count upward.
                    da.SetCustomField(this.TrackingNumber, 1, customFieldId, authorInitials);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Import, "ImportPostProcessor411.DoPostProcessing", "Error post processing, see exception", ex, TraceEventType.Error);
            }
        }
    }
}
