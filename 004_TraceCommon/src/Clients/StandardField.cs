/*
 * Reads a user's standard field definitions from the client database and turns each row into a
 * StandardField, mapping database nulls to defaults.
 */
using System;
using System.Collections.Generic;
using Trace.Common.Clients.DataAccess;
using LandaRen.Core;
using LandaRen.Core.Utilities;
namespace Trace.Common.Clients
{
    public class StandardField 
    {
        public StandardFieldIDTypes FieldID { get; set; }
        public string FieldDescription { get; set; }
        public bool IsRequired { get; set; }

        //************************* STATIC METHODS ***********************

        public static List<StandardField> GetStandardFields(string userId, string connectionString)
        {
            var standardFields = new List<StandardField>();
            // An exception is logged, and the fields converted before it are still returned, so
            // the result may be partial or empty.
            try
            {
                foreach (var row in ClientDataAccess.GetStandardFields(userId, connectionString))
                {
                    var sf = LoadFieldFromRow(row);
                    if (sf != null)
                        standardFields.Add(sf);
                }
            }
            catch(Exception ex)
            {
                Log.LogException(ApplicationEnum.Tracker, "StandardField.GetStandardFields", "User ID: " + userId, ex);
            }
            return standardFields;
        }

        //****************************** PRIVATE **************************

        static StandardField LoadFieldFromRow(ClientDataSet.StandardFieldsRow row)
        {
            // A null row returns null, which the caller skips. Null columns become InvalidFieldID,
            // an empty description and IsRequired false, so a row with every column null still
            // yields a field.
            if (row == null)
                return null;

            // The stored integer is cast straight to StandardFieldIDTypes, so a number with no
            // matching member still becomes that enum value.
            return new StandardField
            {
                FieldID = row.IsStandardFieldIDNull() ? StandardFieldIDTypes.InvalidFieldID : (StandardFieldIDTypes)row.StandardFieldID,
                FieldDescription = row.IsDescriptionNull() ? string.Empty : row.Description,
                IsRequired = !row.IsIsRequiredNull() && row.IsRequired
            };
        }
    }
}
