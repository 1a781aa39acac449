/*
 * Reads and writes custom field definitions, their dropdown items, their hospital, department and
 * team links and per-team defaults, the values stored for each tracking number and patient number
 * pair, urgent-value mappings, and reporting mappings. Every method opens its own SqlConnection
 * from the stored connection string and runs Dapper queries, mostly stored procedures. Insert,
 * Update and the collection Save and SaveAsync overloads run all their steps in one transaction
 * and roll back on any failure. Schema probes run at call time and choose procedure variants or
 * skip steps. Value saves read the previous value first and then report the change to the event
 * action engine.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Trace.Common.CustomFields.Models;
using Trace.Common.EventActions;
using LandaRen.Core.Utilities;

namespace Trace.Common.CustomFields.DataAccess
{
    /// <summary>
    /// Holds no state except the connection string, so one instance can serve many calls. No method
    /// keeps a connection open between calls, and each is disposed by its using block. Dapper opens
    /// a closed connection for a single command and closes it again. Methods that run several
    /// commands in a transaction open the connection themselves first.
    /// </summary>
    public class CustomFieldsDataAccess
    {
        // public members *********************************************************************

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomFieldsDataAccess"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public CustomFieldsDataAccess(string connectionString)
        {
            // Every method builds a fresh SqlConnection from this value, so whatever
            // SanitizeConnectionString returns is the string used for every database call. A null
            // argument reaches the extension method as is.
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        /// <summary>
        /// Adds one value to a field's shared dropdown list through the same procedure that Insert
        /// and Update use for DropdownOptions. It runs without a transaction, so the row is
        /// committed as soon as the call returns.
        /// </summary>
        public void AddDropdownListItem(int fieldId, string value)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                // The C# parameter is named value, but the procedure expects selectValue, so the
                // anonymous object renames it. Dapper maps parameters by property name, so
                // renaming a property breaks the call.
                conn.Execute("Custom.SelectValueItems_Insert",
                            new
                            {
                                fieldId,
                                selectValue = value
                            }, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Errors go to the caller, so a failed clear is reported.
        /// </summary>
        public void ClearUrgentFieldMappingsForTeam(string teamId)
        {
            try
            {
                using (IDbConnection conn = new SqlConnection(ConnectionString))
                {
                    // Only the team id is sent, so the procedure alone decides which urgent
                    // mappings for that team are removed. InsertUrgentFieldMappingForTeam can then
                    // add new mappings one at a time.
                    conn.Execute("UrgentMapping_ClearValuesForTeamID",
                                    new
                                    {
                                        teamId
                                    }, commandType: CommandType.StoredProcedure);
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Removes the team-specific ordering or selection of dropdown items for one field and
        /// team. SaveCustomizedDropdownItems calls the same procedure before it writes a new set,
        /// so calling this alone leaves the team with no customized rows.
        /// </summary>
        public void DeleteCustomizedDropdownItems(int fieldId, string teamId)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute("CustomSelectItems_DeleteTeam",
                            new
                            {
                                fieldId,
                                teamId
                            }, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// The field id is a string here, unlike most other methods, and is sent as is to the
        /// FieldID comparison. The row must match both the field and the team, so a rule for the
        /// same field under another team is kept.
        /// </summary>
        public void DeleteUrgentRule(string fieldId, string teamId)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                // Plain SQL with a three-part table name, so the delete reaches that named
                // database whatever the connection's default database is. Values go in as Dapper
                // parameters, not by string building.
                conn.Execute(@"DELETE FROM [aldavo].[dbo].[UrgentMapping] WHERE FieldID = @fieldId AND TeamID = @teamId",
                                new
                                {
                                    fieldId,
                                    teamId
                                }, commandType: CommandType.Text);
            }
        }

        /// <summary>
        /// Returns every stored value of a field's dropdown list with no team filter, unlike
        /// GetDropdownListRows. The procedure's parameter is spelled fieldID, hence the rename in
        /// the anonymous object.
        /// </summary>
        public List<CustomFieldDropDownItem> GetAllDropdownListRows(int fieldId)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                // ToList runs inside the using block, so all rows are read before the connection
                // is disposed.
                return conn.Query<CustomFieldDropDownItem>("Custom.GetAllSelectFieldValues",
                                new
                                {
                                    fieldID = fieldId
                                }, commandType: CommandType.StoredProcedure)
                                .ToList();
            }
        }

        /// <summary>
        /// Reads the stored boolean value of one field for one tracking number and patient number
        /// pair. It returns null when no row exists. SingleOrDefault throws
        /// InvalidOperationException if the procedure returns more than one row.
        /// </summary>
        public bool? GetBoolean(int fieldId, int trackingNumber, int patientNumber)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                var ret = conn.Query<CustomFieldBooleanItem>("Custom.GetBoolValue",
                                    new
                                    {
                                        fieldId,
                                        trackingNumber,
                                        patientNumber
                                    }, commandType: CommandType.StoredProcedure).SingleOrDefault();
                // The null-conditional operator gives null when no row came back, and it also
                // passes through a null BoolValue from an existing row. Callers cannot tell "no
                // row" apart from "row with null value".
                return ret?.BoolValue;
            }
        }

        /// <summary>
        /// Lists the custom fields that the confirmation procedure returns for one team. The result
        /// type is the same one that GetFieldList and GetSingleField use.
        /// </summary>
        public List<CustomFieldsAssignedtem> GetConfirmationFieldListByTeam(string teamId)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<CustomFieldsAssignedtem>("Confirmation_GetCustomFieldsByTeam",
                                    new
                                    {
                                        teamId
                                    }, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// A null fieldId is passed through to the procedure as a null parameter, so what null
        /// means is decided by the procedure.
        /// </summary>
        public List<CustomFieldAssociationItem> GetCustomFieldAssociations(int? fieldId)
        {
            // The procedure name depends on whether Custom.FieldMaster has a DocumentIndexingName
            // column. This costs one extra connection and query for each call. Example: with the
            // column present, the "WithDocumentIndexingName" procedure runs; without it, the plain
            // Associations procedure runs.
            string sql = IsDocumentIndexingAvailable() ?
                        "Custom.FieldMaster_AssociationsWithDocumentIndexingName"
                        : "Custom.FieldMaster_Associations";

            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                // Both procedure variants are called with the same single fieldId parameter and
                // mapped to the same item type.
                return conn.Query<CustomFieldAssociationItem>(sql,
                                new
                                {
                                    fieldId
                                }, commandType: CommandType.StoredProcedure)
                                .ToList();
            }
        }

        /// <summary>
        /// Returns every reporting mapping with the name of its field. Rows come back in ascending
        /// MappingTypeID order, and there is no parameter to filter them.
        /// </summary>
        public List<CustomFieldMapping> GetCustomFieldMappings()
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                // The LEFT JOIN keeps mappings whose field no longer exists in the field master
                // table. FieldName and FieldID are both read from the master table, so such rows
                // come back with null name and null field id. The query uses three-part names to
                // join across two databases on the same server.
                return conn.Query<CustomFieldMapping>(@"
                    SELECT  Reporting.dbo.CustomFieldMapping.MappingTypeID,
                            aldavo.Custom.FieldMaster.FieldName,
                            aldavo.Custom.FieldMaster.FieldID
                    FROM Reporting.dbo.CustomFieldMapping
                    LEFT JOIN aldavo.Custom.FieldMaster
                    ON Reporting.dbo.CustomFieldMapping.FieldID = aldavo.Custom.FieldMaster.FieldID

                    ORDER BY Reporting.dbo.CustomFieldMapping.MappingTypeID asc
                ")
                .ToList();
            }
        }

        /// <summary>
        /// Returns the name of one field, or null when the procedure returns no row. FirstOrDefault
        /// takes the first row if more than one comes back, so extra rows are ignored, not
        /// rejected.
        /// </summary>
        public string GetCustomFieldName(int fieldId)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<string>("Custom.FieldMaster_GetName",
                                new
                                {
                                    fieldId
                                }, commandType: CommandType.StoredProcedure)
                                .FirstOrDefault();
            }
        }

        /// <summary>
        /// Probes for the per-team default values table by selecting from it. Any exception returns
        /// false, whether the table is missing or the connection fails. Insert and Update use the
        /// result when the IS_ADMIN_TOOL setting is true.
        /// </summary>
        public bool SupportsCustomFieldTeamDefaults()
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // Only whether the query throws matters. The row, if any, is discarded, so an
                    // empty but existing table still counts as supported.
                    conn.Query<string>("select top 1 CustomFieldTeamDefaultValueID from aldavo.dbo.CustomFieldTeamDefaultValues", commandType: CommandType.Text);
                    return true;
                }
                catch (Exception)
                {
                    // Catching every Exception includes login and network errors, so in those
                    // cases the caller sees "not supported" and gets no error.
                    return false;
                }                
            }
        }

        /// <summary>
        /// Returns the dropdown rows customized for one team and field. These are the rows that
        /// SaveCustomizedDropdownItems writes and DeleteCustomizedDropdownItems removes.
        /// </summary>
        public List<CustomFieldDropDownItem> GetCustomizedListRows(int fieldId, string teamId)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<CustomFieldDropDownItem>("CustomSelectItems_GetCustomValues",
                                new
                                {
                                    fieldId,
                                    teamId
                                }, commandType: CommandType.StoredProcedure)
                                .ToList();
            }
        }

        /// <summary>
        /// Reads the stored date value for one field, tracking number and patient number. It
        /// returns null when no row exists or the stored date is null. More than one row makes
        /// SingleOrDefault throw.
        /// </summary>
        public DateTime? GetDate(int fieldId, int trackingNumber, int patientNumber)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                var ret = conn.Query<CustomFieldDateItem>("Custom.GetDateValue",
                                    new
                                    {
                                        fieldId,
                                        trackingNumber,
                                        patientNumber
                                    }, commandType: CommandType.StoredProcedure).SingleOrDefault();
                return ret?.DateValue;
            }
        }

        /// <summary>
        /// Reads the stored dropdown selection as text for one field, tracking number and patient
        /// number. It returns null on no row. The same method serves any field whose procedure
        /// returns a SelectValue column.
        /// </summary>
        public string GetDropdown(int fieldId, int trackingNumber, int patientNumber)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                var ret = conn.Query<CustomFieldSelectItem>("Custom.GetSelectValue",
                                    new
                                    {
                                        fieldId,
                                        trackingNumber,
                                        patientNumber
                                    }, commandType: CommandType.StoredProcedure).SingleOrDefault();
                return ret?.SelectValue;
            }
        }

        /// <summary>
        /// Searches a field's dropdown values for a phrase, with a fixed count of 100 passed as a
        /// procedure argument, and sends teamId along for the procedure's own filtering. Dapper's
        /// Query buffers all rows by default, so the sequence is filled before the connection is
        /// disposed. Enumerating it later does not touch the database.
        /// </summary>
        public IEnumerable<CustomFieldDropDownItem> GetDropdownListMatchingSearchPhrase(int fieldId, string searchPhrase, string teamId)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<CustomFieldDropDownItem>("Custom.GetSelectFieldValuesMatchingSearchPhrase",
                                new
                                {
                                    fieldId,
                                    searchPhrase,
                                    count = 100,
                                    teamId
                                }, commandType: CommandType.StoredProcedure).AsEnumerable();
            }
        }

        /// <summary>
        /// Async twin of the search above, with the same fixed count of 100. It awaits QueryAsync
        /// inside the using block, so the connection stays alive until the rows are read.
        /// AsEnumerable only changes the static type of the result.
        /// </summary>
        public async Task<IEnumerable<CustomFieldDropDownItem>> GetDropdownListMatchingSearchPhraseAsync(int fieldId, string searchPhrase, string teamId)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                return (await conn.QueryAsync<CustomFieldDropDownItem>("Custom.GetSelectFieldValuesMatchingSearchPhrase",
                                                            new
                                                            {
                                                                fieldId,
                                                                searchPhrase,
                                                                count = 100,
                                                                teamId
                                                            }, commandType: CommandType.StoredProcedure)).AsEnumerable<CustomFieldDropDownItem>();
            }
        }

        /// <summary>
        /// Returns a field's dropdown values for one team. The first call sends both fieldID and
        /// teamID. Any exception from it leads to a second call with fieldID alone, whatever the
        /// cause of the failure.
        /// </summary>
        public List<CustomFieldDropDownItem> GetDropdownListRows(int fieldId, string teamId)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // The procedure's parameter names are fieldID and teamID, so the anonymous
                    // object renames the C# arguments to match.
                    return conn.Query<CustomFieldDropDownItem>("Custom.GetSelectFieldValues",
                                    new
                                    {
                                        fieldID = fieldId,
                                        teamID = teamId
                                    }, commandType: CommandType.StoredProcedure)
                                    .ToList();
                }
                catch
                {
                    // Fallback call without a team id. Its results have no team filter from this
                    // side. If this call also throws, the exception reaches the caller, and the
                    // first exception is lost.
                    return conn.Query<CustomFieldDropDownItem>("Custom.GetSelectFieldValues",
                                    new
                                    {
                                        fieldID = fieldId
                                    }, commandType: CommandType.StoredProcedure)
                                    .ToList();
                }
            }
        }

        /// <summary>
        /// teamId is optional and defaults to null. It is always sent as a parameter, so the
        /// procedure receives a null teamId when the caller leaves it out.
        /// </summary>
        public List<CustomFieldsAssignedtem> GetFieldList(string userId, string teamId = null)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<CustomFieldsAssignedtem>("Custom.GetFields",
                                    new
                                    {
                                        userId,
                                        teamId
                                    }, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Async counterpart that sends only userId, not teamId. The procedure therefore uses its
        /// own default for the team, which may differ from passing null explicitly as GetFieldList
        /// does.
        /// </summary>
        public async Task<List<CustomFieldsAssignedtem>> GetFieldListAsync(string userId)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                return (await conn.QueryAsync<CustomFieldsAssignedtem>("Custom.GetFields",
                                                        new
                                                        {
                                                            userId
                                                        }, commandType: CommandType.StoredProcedure)).ToList<CustomFieldsAssignedtem>();
            }
        }

        /// <summary>
        /// Reads the stored number for one field, tracking number and patient number. It returns
        /// null when no row exists. More than one row makes SingleOrDefault throw.
        /// </summary>
        public double? GetNumeric(int fieldId, int trackingNumber, int patientNumber)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                var ret = conn.Query<CustomFieldNumberItem>("Custom.GetNumberValue",
                                    new
                                    {
                                        fieldId,
                                        trackingNumber,
                                        patientNumber
                                    }, commandType: CommandType.StoredProcedure).SingleOrDefault();
                return ret?.NumberValue;
            }
        }

        /// <summary>
        /// Returns the one field that the confirmation procedure finds for the id, or null when
        /// none. SingleOrDefault throws if the procedure returns two or more rows.
        /// </summary>
        public CustomFieldsAssignedtem GetSingleField(int fieldId)
        {            
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<CustomFieldsAssignedtem>("Confirmation_GetSingleCustomField",
                                new
                                {
                                    fieldID = fieldId
                                }, commandType: CommandType.StoredProcedure).SingleOrDefault();
            }
        }

        /// <summary>
        /// Reads the stored text value for one field, tracking number and patient number. It
        /// returns null on no row, and also when the row holds a null TextValue.
        /// </summary>
        public string GetText(int fieldId, int trackingNumber, int patientNumber)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                var ret = conn.Query<CustomFieldTextItem>("Custom.GetTextValue",
                                    new
                                    {
                                        fieldId,
                                        trackingNumber,
                                        patientNumber
                                    }, commandType: CommandType.StoredProcedure).SingleOrDefault();
                return ret?.TextValue;
            }
        }

        /// <summary>
        /// Returns all urgent-value mappings. Any exception, including connection failures, gives
        /// an empty list, so callers cannot tell a failure from a database with no mappings.
        /// </summary>
        public List<UrgentMappingItem> GetUrgentFieldMappings()
        {
            try
            {
                using (IDbConnection conn = new SqlConnection(ConnectionString))
                {
                    return conn.Query<UrgentMappingItem>("UrgentMapping_GetAllMappings",
                                    commandType: CommandType.StoredProcedure).ToList();
                }
            }
            catch
            {
                // A new empty list is returned each time, so a caller may add to it without
                // affecting later calls.
                return new List<UrgentMappingItem>();
            }
        }


        /// <summary>
        /// Returns the urgent mappings for one team. As with GetUrgentFieldMappings, any exception
        /// gives an empty list instead of an error.
        /// </summary>
        public List<UrgentMappingTeamItem> GetUrgentFieldMappingsForTeam(string teamId)
        {
            try
            {
                using (IDbConnection conn = new SqlConnection(ConnectionString))
                {
                    return conn.Query<UrgentMappingTeamItem>("UrgentMapping_GetValuesForTeamID",
                                    new
                                    {
                                        teamId
                                    }, commandType: CommandType.StoredProcedure).ToList();
                }
            }
            catch
            {
                return new List<UrgentMappingTeamItem>();
            }
        }

        /// <summary>
        /// Asks the procedure whether any customized dropdown rows exist for the field and team.
        /// Single requires exactly one row back. Zero rows or more than one both throw
        /// InvalidOperationException.
        /// </summary>
        public bool HasAnyCustomizedDropdownItems(int fieldId, string teamId)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                // Dapper converts the procedure's single column to bool. A bit value or an integer
                // 0 or 1 both map cleanly.
                return conn.Query<bool>("CustomSelectItems_IsTeamSet",
                                new
                                {
                                    fieldId,
                                    teamId
                                }, commandType: CommandType.StoredProcedure).Single();
            }
        }

        /// <summary>
        /// Creates a field definition and all its links in one transaction. It inserts the master
        /// row, reads the new FieldID back, then adds dropdown values, hospital, department and
        /// team links, optional per-team defaults and an audit row. Any failure rolls all of them
        /// back and is wrapped in InvalidOperationException.
        /// </summary>
        public void Insert(CustomDataItem item)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                // Opened explicitly because BeginTransaction needs an open connection. Every later
                // Execute passes the transaction so that all rows commit or roll back together.
                conn.Open();
                using (IDbTransaction transaction = conn.BeginTransaction())
                {
                    try
                    {
                        DynamicParameters p = new DynamicParameters();
                        // DynamicParameters is used instead of an anonymous object because FieldID
                        // has to be an output parameter. The field type goes through
                        // ConvertFieldTypeToDb, so the database receives its own code for the
                        // type, not the enum name.
                        p.Add("FieldType", CustomFields.ConvertFieldTypeToDb(item.FieldType), DbType.AnsiString, ParameterDirection.Input);
                        p.Add("FieldName", item.Description, DbType.AnsiString, ParameterDirection.Input);
                        // ConvertDefaultValue runs only when HasDefaultValue is true, so a field
                        // with no default stores null. An unexpected field type throws
                        // ArgumentException here, inside the try, and the transaction is rolled
                        // back.
                        p.Add("DefaultValue", item.HasDefaultValue ? ConvertDefaultValue(item) : null, DbType.AnsiString, ParameterDirection.Input);
                        p.Add("Required", item.IsRequired, DbType.Boolean, ParameterDirection.Input);
                        p.Add("RecordType", item.RecordType, DbType.AnsiString, ParameterDirection.Input);
                        p.Add("SortOrder", item.SortOrder, DbType.Int32, ParameterDirection.Input);

                        // The probe opens its own connection outside the transaction. When the
                        // column exists, DocumentIndexingName is sent as null, so a newly inserted
                        // field never gets an indexing name from this method. Update is where a
                        // name is written.
                        if (IsDocumentIndexingAvailable())
                        {
                            p.Add("DocumentIndexingName", null, DbType.String, ParameterDirection.Input);
                        }

                        // Declared as output so that the insert procedure can return the new field
                        // id. It is read back after Execute with p.Get.
                        p.Add("FieldID", null, DbType.Int32, ParameterDirection.Output);

                        // Probes the schema a second time, again on a separate connection, to
                        // choose the insert procedure. The parameter set added above must match
                        // the procedure chosen here.
                        if (IsDocumentIndexingAvailable())
                        {
                            conn.Execute("Custom.FieldMaster_InsertWithDocumentIndexingName",
                                            p, transaction, commandType: CommandType.StoredProcedure);
                        }
                        else
                        {
                            conn.Execute("Custom.FieldMaster_Insert",
                                            p, transaction, commandType: CommandType.StoredProcedure);
                        }

                        // The new id drives every later insert in this method and appears in the
                        // audit note. If the procedure left the output null, Get<int> throws, and
                        // the catch rolls back.
                        int insertedFieldId = p.Get<int>("FieldID");

                        // Dropdown and LargeList fields both get their options stored here. Each
                        // option is one procedure call inside the transaction. A null
                        // DropdownOptions skips the step, and an empty list adds nothing.
                        if (((item.FieldType == FieldTypeEnum.Dropdown) || (item.FieldType == FieldTypeEnum.LargeList)) && (item.DropdownOptions != null))
                        {
                            foreach (string dropDownItem in item.DropdownOptions)
                            {
                                conn.Execute("Custom.SelectValueItems_Insert",
                                                new
                                                {
                                                    fieldId = insertedFieldId,
                                                    selectValue = dropDownItem
                                                }, transaction, commandType: CommandType.StoredProcedure);
                            }
                        }

                        // Each hospital id becomes one link row for the new field. A null list
                        // skips the step, and duplicates in the list produce one call each.
                        if (item.HospitalIDList != null)
                        {
                            foreach (string hospitalId in item.HospitalIDList)
                            {
                                conn.Execute("Custom.HospitalFields_Insert",
                                    new
                                    {
                                        fieldId = insertedFieldId,
                                        hospitalId = hospitalId
                                    }, transaction, commandType: CommandType.StoredProcedure);
                            }
                        }

                        // Department links follow the same pattern as hospitals: one procedure
                        // call for each id, skipped when the list is null.
                        if (item.DepartmentIDList != null)
                        {
                            foreach (string departmentId in item.DepartmentIDList)
                            {
                                conn.Execute("Custom.DepartmentFields_Insert",
                                    new
                                    {
                                        fieldId = insertedFieldId,
                                        departmentId = departmentId
                                    }, transaction, commandType: CommandType.StoredProcedure);
                            }
                        }

                        // TeamIDList links teams without an access level. The procedure is called
                        // without accessLevel, so it applies its own default for that parameter.
                        if (item.TeamIDList != null)
                        {
                            foreach (string teamId in item.TeamIDList)
                            {
                                conn.Execute("Custom.TeamFields_Insert",
                                    new
                                    {
                                        fieldId = insertedFieldId,
                                        teamId = teamId
                                    }, transaction, commandType: CommandType.StoredProcedure);
                            }
                        }

                        // TeamAccess calls the same procedure with an access level for each key. A
                        // team that is both in TeamIDList and a key here is sent twice, once
                        // without and once with a level.
                        if (item.TeamAccess != null)
                        {
                            foreach (string teamId in item.TeamAccess.Keys)
                            {
                                conn.Execute("Custom.TeamFields_Insert",
                                    new
                                    {
                                        fieldId = insertedFieldId,
                                        teamId = teamId,
                                        accessLevel = item.TeamAccess[teamId]                                        
                                    }, transaction, commandType: CommandType.StoredProcedure);
                            }
                        }

                        // The team defaults are written unless IS_ADMIN_TOOL reads as true and
                        // SupportsCustomFieldTeamDefaults returns false. Example: setting false
                        // means written without probing. Setting true and table present means
                        // written. Setting true and probe fails means skipped. ToBool is given
                        // false as its fallback for the setting.
                        if (!ConfigurationManager.AppSettings["IS_ADMIN_TOOL"].ToBool(false) ||
                            (
                            ConfigurationManager.AppSettings["IS_ADMIN_TOOL"].ToBool(false) && SupportsCustomFieldTeamDefaults())
                            )
                        {
                            // Each key of TeamDefaultValues is a team id, and its value is stored
                            // as that team's default for the new field. A null dictionary skips
                            // the step.
                            if (item.TeamDefaultValues != null)
                            {
                                foreach (string teamId in item.TeamDefaultValues.Keys)
                                {
                                    conn.Execute("CustomFieldTeamDefaultValues_Insert",
                                        new
                                        {
                                            fieldId = insertedFieldId,
                                            teamId = teamId,
                                            defaultValue = item.TeamDefaultValues[teamId]
                                        }, transaction, commandType: CommandType.StoredProcedure);
                                }
                            }
                        }

                        // Audit rows are written only when IS_ADMIN_TOOL does not read as true.
                        // Under the admin setting, the insert leaves no audit entry from this
                        // method.
                        if (!ConfigurationManager.AppSettings["IS_ADMIN_TOOL"].ToBool(false))
                        {
                            // The audit values are passed as short casts so that they reach the
                            // procedure as smallint-sized parameters. The changes text is an XML
                            // fragment built by string concatenation, with the description and the
                            // associations placed inside the Notes element as given.
                            conn.Execute("Auditing_Insert",
                                new
                                {
                                    auditSeg = (short)121,
                                    isEhrTransaction = false,
                                    operatorCode = item.UserID,
                                    osInfoID = (short)1,
                                    changes = "<Changes>" +
                                    "<Change group=\"System Change\" />" +
                                    "<Notes>" + string.Format("Inserted Custom Field. " +
                                    "Field ID: {0}; Description: {1}; Field Type: {2}; Associations: {3}",
                                    insertedFieldId,
                                    item.Description,
                                    item.FieldType,
                                    GetAssociations(item)) + "</Notes>" +
                                    "</Changes>"
                                }, transaction, commandType: CommandType.StoredProcedure);
                        }

                        // Commit comes only after every step, the audit insert included, has
                        // succeeded. Until then nothing written by this method is visible to other
                        // connections under the default isolation level.
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Rollback undoes every row written through the transaction. The
                        // separate-connection probes write nothing, so nothing outside the
                        // transaction needs undoing. The original exception is kept as
                        // InnerException.
                        transaction.Rollback();
                        throw new InvalidOperationException(@"Error in updating custom field", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one reporting mapping row between a mapping type and a field. The IsDimension value
        /// comes from CustomFieldMapping.GetIsDimensionField, so the caller cannot set it.
        /// </summary>
        public void InsertCustomFieldMapping(int mappingTypeId, int fieldId)
        {

            // Computed before the connection is opened. If GetIsDimensionField throws, no insert
            // is attempted.
            int IsDimensionField = CustomFieldMapping.GetIsDimensionField(mappingTypeId);

            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                // Plain SQL into the reporting database with three-part naming. Nothing here
                // checks whether the mapping type already has a row, which
                // UpdateCustomFieldMapping tests before it calls this.
                conn.Execute(@"INSERT INTO Reporting.dbo.CustomFieldMapping (MappingTypeID, FieldID,IsDimension)
Values (@mappingTypeID, @fieldID,@isDimension)
                ",
                        new
                        {
                            mappingTypeID = mappingTypeId,
                            fieldID = fieldId,
                            isDimension = IsDimensionField
                        }, commandType: CommandType.Text);
            }

        }

        /// <summary>
        /// Errors are passed on to the caller. A null
        /// allowedHours is passed through as a null parameter.
        /// </summary>
        public void InsertUrgentFieldMappingForTeam(string teamId, int fieldId, string fieldValue, int? allowedHours)
        {
            try
            {
                using (IDbConnection conn = new SqlConnection(ConnectionString))
                {
                    // All four arguments are sent as parameters. allowedHours keeps its
                    // nullability, as the method's summary states, and the procedure decides how a
                    // null is stored.
                    conn.Execute("UrgentMapping_InsertValueForTeamID",
                                    new
                                    {
                                        teamId,
                                        fieldId,
                                        fieldValue,
                                        allowedHours
                                    }, commandType: CommandType.StoredProcedure);
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Returns true when a dbo.CustomFieldMapping table exists in the connection's current
        /// database. Other methods in this class reach the mapping table by a three-part name in
        /// the reporting database.
        /// </summary>
        public bool IsCustomFieldMappingAvailable()
        {
            // The batch always returns exactly one row, 1 or 0, which is why Single below cannot
            // fail on row count.
            string sql = @"
                IF (EXISTS (SELECT *
                 FROM INFORMATION_SCHEMA.TABLES
                 WHERE TABLE_SCHEMA = 'dbo'
                 AND  TABLE_NAME = 'CustomFieldMapping'))
                    SELECT 1
                ELSE
	                SELECT 0";

            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<bool>(sql, null, commandType: CommandType.Text).Single();
            }
        }

        /// <summary>
        /// Returns true when Custom.FieldMaster has a DocumentIndexingName column.
        /// GetCustomFieldAssociations, Insert and Update call it at run time to choose their
        /// procedure variant. Each call costs one connection and one query.
        /// </summary>
        public bool IsDocumentIndexingAvailable()
        {
            // Object_ID resolves the two-part name in the connection's current database. If the
            // table itself is missing, Object_ID gives null, no row matches, and the result is 0.
            string sql = @"
                IF (EXISTS (SELECT *
                 FROM sys.columns 
          WHERE Name = N'DocumentIndexingName'
          AND Object_ID = Object_ID(N'Custom.FieldMaster')))
                    SELECT 1
                ELSE
	                SELECT 0";

            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<bool>(sql, null, commandType: CommandType.Text).Single();
            }
        }

        /// <summary>
        /// Returns true when no reporting mapping row exists for the mapping type.
        /// UpdateCustomFieldMapping uses it to decide between an insert and an update.
        /// </summary>
        public bool IsMappingEmpty(int mappingTypeId)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                // FirstOrDefault gives null when no row exists, and IsNullOrEmpty turns that into
                // true. Any existing row yields the id's text, which is never empty, so the result
                // is false.
                return string.IsNullOrEmpty(
                    conn.Query<string>(@"select MappingTypeID FROM Reporting.dbo.CustomFieldMapping where MappingTypeID = @MappingTypeID",
                        new
                        {
                            mappingTypeId = mappingTypeId
                        }, commandType: CommandType.Text)
                        .FirstOrDefault()
                    );
            }
        }

        /// <summary>
        /// Deletes the mapping only when both the mapping type and the field match. A wrong fieldId
        /// deletes nothing and raises no error.
        /// </summary>
        public void RemoveCustomFieldMapping(int mappingTypeId, int fieldId)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Execute(@"DELETE FROM Reporting.dbo.CustomFieldMapping where
                    MappingTypeID = @mappingTypeID
                    and FieldID = @fieldID
                ",
                        new
                        {
                            mappingTypeId,
                            fieldId
                        }, commandType: CommandType.Text);
            }
        }

        /// <summary>
        /// Saves one field value without a transaction. For a filled entry it reads the previous
        /// value, writes the new typed value, then reports both to the event engine. For a blank
        /// entry it writes with no value parameter and reports an empty new value.
        /// </summary>
        public void Save(CustomFieldEntry entry, int trackingNumber, int patientNumber, string userId)
        {
            // The engine gets the connection string, not this connection, so its work runs outside
            // any connection opened here.
            EventActionEngine engine = new EventActionEngine(ConnectionString);

            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                // IsFieldBlank picks the branch. A blank entry never reads its Saved...
                // properties, so those may hold anything when the entry is blank.
                if (!entry.IsFieldBlank)
                {
                    switch (entry.FieldType)
                    {
                        case FieldTypeEnum.Text:
                            // The previous value is read before the write, through a separate
                            // helper call with the connection string. The fetch happens in a
                            // different connection, and the result reaches the engine as the old
                            // value. The type code passed must match the one sent to
                            // SetFieldValue.
                            var previousCustomFieldValue = EventActionHelper.GetExistingCustomFieldValueAsString(entry.FieldID, 
                                                                                               trackingNumber, 
                                                                                               patientNumber,
                                                                                               ConnectionString,
                                                                                               "T");
                            // Each branch passes only the value parameter for its own type, such
                            // as newTextValue here. The procedure uses the fieldType code to tell
                            // which column to write.
                            conn.Execute("Custom.SetFieldValue",
                                new
                                {
                                    trackingNumber = trackingNumber,
                                    patientNumber = patientNumber,
                                    fieldId = entry.FieldID,
                                    fieldType = 'T',
                                    newTextValue = entry.SavedTextValue,
                                    userID = userId
                                }, commandType: CommandType.StoredProcedure);
                            // The engine is told after the write succeeds. If SetFieldValue
                            // throws, no change is reported.
                            engine.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedTextValue, previousCustomFieldValue);
                            break;

                        case FieldTypeEnum.Date:
                        case FieldTypeEnum.DateTime:
                            previousCustomFieldValue = 
                                EventActionHelper.GetExistingCustomFieldValueAsString(entry.FieldID, 
                                                                                      trackingNumber, 
                                                                                      patientNumber, 
                                                                                      ConnectionString, 
                                                                                      "D");
                            conn.Execute("Custom.SetFieldValue",
                                new
                                {
                                    trackingNumber = trackingNumber,
                                    patientNumber = patientNumber,
                                    fieldId = entry.FieldID,
                                    fieldType = 'D',
                                    newDateValue = entry.SavedDateValue,
                                    userID = userId
                                }, commandType: CommandType.StoredProcedure);
                            // The database receives the typed date, while the engine receives the
                            // value's ToString text. Date and DateTime share the 'D' code and this
                            // path.
                            engine.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedDateValue.ToString(), previousCustomFieldValue);
                            break;

                        case FieldTypeEnum.Boolean:
                            previousCustomFieldValue = 
                                EventActionHelper.GetExistingCustomFieldValueAsString(entry.FieldID, 
                                                                                      trackingNumber, 
                                                                                      patientNumber, 
                                                                                      ConnectionString, 
                                                                                      "B");
                            conn.Execute("Custom.SetFieldValue",
                                new
                                {
                                    trackingNumber = trackingNumber,
                                    patientNumber = patientNumber,
                                    fieldId = entry.FieldID,
                                    fieldType = 'B',
                                    newBoolValue = entry.SavedBoolValue,
                                    userID = userId
                                }, commandType: CommandType.StoredProcedure);
                            // The boolean reaches the engine as its ToString text, while the
                            // database gets the typed value.
                            engine.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedBoolValue.ToString(), previousCustomFieldValue);

                            break;

                        // Dropdown uses code 'S', while LargeList below uses 'L'. Both send their
                        // selection in newDropDownValue.
                        case FieldTypeEnum.Dropdown:
                            previousCustomFieldValue =
                                EventActionHelper.GetExistingCustomFieldValueAsString(entry.FieldID,
                                                                                      trackingNumber,
                                                                                      patientNumber,
                                                                                      ConnectionString,
                                                                                      "S");
                            conn.Execute("Custom.SetFieldValue",
                                new
                                {
                                    trackingNumber = trackingNumber,
                                    patientNumber = patientNumber,
                                    fieldId = entry.FieldID,
                                    fieldType = 'S',
                                    newDropDownValue = entry.SavedDropDownValue,
                                    userID = userId
                                }, commandType: CommandType.StoredProcedure);
                            engine.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedDropDownValue, previousCustomFieldValue);
                            break;

                        // LargeList has its own type code, but otherwise it matches Dropdown: both
                        // pass SavedDropDownValue to the procedure and to the engine.
                        case FieldTypeEnum.LargeList:
                            previousCustomFieldValue =
                                EventActionHelper.GetExistingCustomFieldValueAsString(entry.FieldID,
                                                                                      trackingNumber,
                                                                                      patientNumber,
                                                                                      ConnectionString,
                                                                                      "L");
                            conn.Execute("Custom.SetFieldValue",
                                new
                                {
                                    trackingNumber = trackingNumber,
                                    patientNumber = patientNumber,
                                    fieldId = entry.FieldID,
                                    fieldType = 'L',
                                    newDropDownValue = entry.SavedDropDownValue,
                                    userID = userId
                                }, commandType: CommandType.StoredProcedure);
                            engine.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedDropDownValue, previousCustomFieldValue);
                            break;

                        case FieldTypeEnum.Number:
                            previousCustomFieldValue =
                                EventActionHelper.GetExistingCustomFieldValueAsString(entry.FieldID,
                                                                                      trackingNumber,
                                                                                      patientNumber,
                                                                                      ConnectionString,
                                                                                      "N");
                            conn.Execute("Custom.SetFieldValue",
                                new
                                {
                                    trackingNumber = trackingNumber,
                                    patientNumber = patientNumber,
                                    fieldId = entry.FieldID,
                                    fieldType = 'N',
                                    newNumberValue = entry.SavedNumberValue,
                                    userID = userId
                                }, commandType: CommandType.StoredProcedure);
                            // The number reaches the engine through ToString, so its text follows
                            // the value's default formatting, while the procedure receives the
                            // typed number.
                            engine.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedNumberValue.ToString(), previousCustomFieldValue);
                            break;

                        // An unknown field type throws before any read or write, so nothing is
                        // stored for it.
                        default:
                            throw new InvalidEnumArgumentException("Custom field not recognized");
                    }
                }
                else
                {
                    // The blank branch only needs the single-letter code, which is mapped the same
                    // way as in the filled branch: Text T, Date and DateTime D, Boolean B,
                    // Dropdown S, LargeList L, Number N.
                    char fieldType;
                    switch (entry.FieldType)
                    {
                        case FieldTypeEnum.Text:
                            fieldType = 'T';
                            break;
                        case FieldTypeEnum.Date:
                        case FieldTypeEnum.DateTime:
                            fieldType = 'D';
                            break;
                        case FieldTypeEnum.Boolean:
                            fieldType = 'B';
                            break;
                        case FieldTypeEnum.Dropdown:
                            fieldType = 'S';
                            break;
                        case FieldTypeEnum.LargeList:
                            fieldType = 'L';
                            break;
                        case FieldTypeEnum.Number:
                            fieldType = 'N';
                            break;
                        default:
                            throw new InvalidEnumArgumentException("Custom field not recognized");
                    }

                    // The previous value is still read for a blank entry, so the engine can see a
                    // change from a value to empty.
                    var previousCustomFieldValue = 
                        EventActionHelper.GetExistingCustomFieldValueAsString(entry.FieldID, 
                                                                               trackingNumber, 
                                                                               patientNumber, 
                                                                               ConnectionString, 
                                                                               fieldType.ToString());

                    // No value parameter is sent, so the procedure receives only the type code and
                    // identifiers. What it stores for a blank entry is decided by the procedure.
                    conn.Execute("Custom.SetFieldValue",
                        new
                        {
                            trackingNumber = trackingNumber,
                            patientNumber = patientNumber,
                            fieldId = entry.FieldID,
                            fieldType = fieldType,
                            userID = userId
                        }, commandType: CommandType.StoredProcedure);

                    // string.Empty stands for the cleared value in the engine call. Filled entries
                    // pass their own text instead.
                    engine.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, string.Empty, previousCustomFieldValue);
                }
            }
        }

        /// <summary>
        /// Saves a batch of entries in one transaction, with the same per-entry logic as the single
        /// Save. The first failing entry rolls back every write in the batch, and the error is
        /// wrapped with the tracking and patient numbers. An empty collection commits a transaction
        /// that did nothing.
        /// </summary>
        public void Save(Collection<CustomFieldEntry> customFieldEntries, int trackingNumber, int patientNumber, string userId)
        {
            EventActionEngine engine = new EventActionEngine(ConnectionString);

            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                // One transaction covers every SetFieldValue call in the loop. The previous-value
                // reads go through the helper with the connection string and therefore run outside
                // it.
                using (IDbTransaction transaction = conn.BeginTransaction())
                {
                    try
                    {
                        // Entries are written in collection order. Two entries for the same field
                        // are both written, and the later one is the value left at commit.
                        foreach (CustomFieldEntry entry in customFieldEntries)
                        {
                            if (!entry.IsFieldBlank)
                            {
                                switch (entry.FieldType)
                                {
                                    case FieldTypeEnum.Text:
                                        // The previous value is read outside the transaction, so
                                        // within one batch it may not reflect an earlier entry for
                                        // the same field already written in this transaction.
                                        var previousCustomFieldValue = 
                                            EventActionHelper.GetExistingCustomFieldValueAsString(entry.FieldID, 
                                                                                                  trackingNumber, 
                                                                                                  patientNumber,
                                                                                                  ConnectionString,
                                                                                                  "T");
                                        conn.Execute("Custom.SetFieldValue",
                                            new
                                            {
                                                trackingNumber = trackingNumber,
                                                patientNumber = patientNumber,
                                                fieldId = entry.FieldID,
                                                fieldType = 'T',
                                                newTextValue = entry.SavedTextValue,
                                                userID = userId
                                            }, transaction, commandType: CommandType.StoredProcedure);
                                        // The engine is called for each entry as it is written,
                                        // before the commit at the end of the loop.
                                        engine.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedTextValue, previousCustomFieldValue);
                                        break;

                                    case FieldTypeEnum.Date:
                                    case FieldTypeEnum.DateTime:
                                        previousCustomFieldValue = 
                                            EventActionHelper.GetExistingCustomFieldValueAsString(entry.FieldID,
                                                                                                  trackingNumber,
                                                                                                  patientNumber,
                                                                                                  ConnectionString,
                                                                                                  "D");
                                        conn.Execute("Custom.SetFieldValue",
                                            new
                                            {
                                                trackingNumber = trackingNumber,
                                                patientNumber = patientNumber,
                                                fieldId = entry.FieldID,
                                                fieldType = 'D',
                                                newDateValue = entry.SavedDateValue,
                                                userID = userId
                                            }, transaction, commandType: CommandType.StoredProcedure);
                                        engine.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedDateValue.ToString(), previousCustomFieldValue);
                                        break;

                                    case FieldTypeEnum.Boolean:
                                        previousCustomFieldValue = 
                                            EventActionHelper.GetExistingCustomFieldValueAsString(entry.FieldID,
                                                                                                  trackingNumber,
                                                                                                  patientNumber,
                                                                                                  ConnectionString,
                                                                                                  "B");
                                        conn.Execute("Custom.SetFieldValue",
                                            new
                                            {
                                                trackingNumber = trackingNumber,
                                                patientNumber = patientNumber,
                                                fieldId = entry.FieldID,
                                                fieldType = 'B',
                                                newBoolValue = entry.SavedBoolValue,
                                                userID = userId
                                            }, transaction, commandType: CommandType.StoredProcedure);

                                        engine.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedBoolValue.ToString(), previousCustomFieldValue);
                                        break;

                                    case FieldTypeEnum.Dropdown:
                                        previousCustomFieldValue = 
                                            EventActionHelper.GetExistingCustomFieldValueAsString(entry.FieldID,
                                                                                                  trackingNumber,
                                                                                                  patientNumber,
                                                                                                  ConnectionString,
                                                                                                  "S");
                                        conn.Execute("Custom.SetFieldValue",
                                            new
                                            {
                                                trackingNumber = trackingNumber,
                                                patientNumber = patientNumber,
                                                fieldId = entry.FieldID,
                                                fieldType = 'S',
                                                newDropDownValue = entry.SavedDropDownValue,
                                                userID = userId
                                            }, transaction, commandType: CommandType.StoredProcedure);
                                        engine.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedDropDownValue, previousCustomFieldValue);
                                        break;                                    
                                        
                                    case FieldTypeEnum.LargeList:
                                        previousCustomFieldValue =
                                            EventActionHelper.GetExistingCustomFieldValueAsString(entry.FieldID,
                                                                                                  trackingNumber,
                                                                                                  patientNumber,
                                                                                                  ConnectionString,
                                                                                                  "L");
                                        conn.Execute("Custom.SetFieldValue",
                                            new
                                            {
                                                trackingNumber = trackingNumber,
                                                patientNumber = patientNumber,
                                                fieldId = entry.FieldID,
                                                fieldType = 'L',
                                                newDropDownValue = entry.SavedDropDownValue,
                                                userID = userId
                                            }, transaction, commandType: CommandType.StoredProcedure);
                                        engine.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedDropDownValue, previousCustomFieldValue);
                                        break;

                                    case FieldTypeEnum.Number:
                                        previousCustomFieldValue = 
                                            EventActionHelper.GetExistingCustomFieldValueAsString(entry.FieldID,
                                                                                                  trackingNumber,
                                                                                                  patientNumber,
                                                                                                  ConnectionString,
                                                                                                  "N");
                                        conn.Execute("Custom.SetFieldValue",
                                            new
                                            {
                                                trackingNumber = trackingNumber,
                                                patientNumber = patientNumber,
                                                fieldId = entry.FieldID,
                                                fieldType = 'N',
                                                newNumberValue = entry.SavedNumberValue,
                                                userID = userId
                                            }, transaction, commandType: CommandType.StoredProcedure);
                                        engine.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedNumberValue.ToString(), previousCustomFieldValue);
                                        break;

                                    default:
                                        throw new InvalidEnumArgumentException("Custom field not recognized");
                                }
                            }
                            else
                            {
                                char fieldType;
                                switch (entry.FieldType)
                                {
                                    case FieldTypeEnum.Text:
                                        fieldType = 'T';
                                        break;
                                    case FieldTypeEnum.Date:
                                    case FieldTypeEnum.DateTime:
                                        fieldType = 'D';
                                        break;
                                    case FieldTypeEnum.Boolean:
                                        fieldType = 'B';
                                        break;
                                    case FieldTypeEnum.Dropdown:
                                        fieldType = 'S';
                                        break;
                                    case FieldTypeEnum.LargeList:
                                        fieldType = 'L';
                                        break;
                                    case FieldTypeEnum.Number:
                                        fieldType = 'N';
                                        break;
                                    default:
                                        throw new InvalidEnumArgumentException("Custom field not recognized");
                                }

                                var previousCustomFieldValue = 
                                    EventActionHelper.GetExistingCustomFieldValueAsString(entry.FieldID,
                                                                                       trackingNumber,
                                                                                       patientNumber,
                                                                                       ConnectionString,
                                                                                       fieldType.ToString());
                                conn.Execute("Custom.SetFieldValue",
                                    new
                                    {
                                        trackingNumber = trackingNumber,
                                        patientNumber = patientNumber,
                                        fieldId = entry.FieldID,
                                        fieldType = fieldType,
                                        userID = userId
                                    }, transaction, commandType: CommandType.StoredProcedure);

                                engine.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, string.Empty, previousCustomFieldValue);
                            }
                        }

                        // Reached only when every entry has been written. Commit makes all the
                        // batch's values visible together.
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Any exception inside the loop lands here, including the
                        // InvalidEnumArgumentException for an unknown type. The writes roll back,
                        // and the wrapping message names the tracking number and patient number.
                        transaction.Rollback();
                        throw new InvalidOperationException(string.Format("Error in saving custom field information for tracking number: {0} patient: {1}", trackingNumber, patientNumber), ex);
                    }
                }
            }
        }

        /// <summary>
        /// Async version of the batch save. The same transaction and rollback rules apply, but the
        /// SetFieldValue calls are awaited. Opening the connection, the previous-value reads and
        /// the engine calls remain synchronous.
        /// </summary>
        public async Task SaveAsync(Collection<CustomFieldEntry> customFieldEntries, int trackingNumber, int patientNumber, string userId)
        {
            EventActionEngine engine = new EventActionEngine(ConnectionString);

            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                // conn.Open is synchronous even in this async method, so the caller's thread
                // blocks while the connection opens.
                conn.Open();
                using (IDbTransaction transaction = conn.BeginTransaction())
                {
                    try
                    {
                        foreach (CustomFieldEntry entry in customFieldEntries)
                        {
                            if (!entry.IsFieldBlank)
                            {
                                switch (entry.FieldType)
                                {
                                    case FieldTypeEnum.Text:
                                        var previousCustomFieldValue = EventActionHelper.GetExistingCustomFieldValueAsString(entry.FieldID, 
                                                                                                                   trackingNumber, 
                                                                                                                   patientNumber,
                                                                                                                   ConnectionString,
                                                                                                                   "T");
                                        // ExecuteAsync is given the transaction like the
                                        // synchronous overload, so every awaited write belongs to
                                        // the same transaction.
                                        await conn.ExecuteAsync("Custom.SetFieldValue",
                                            new
                                            {
                                                trackingNumber = trackingNumber,
                                                patientNumber = patientNumber,
                                                fieldId = entry.FieldID,
                                                fieldType = 'T',
                                                newTextValue = entry.SavedTextValue,
                                                userID = userId
                                            }, transaction, commandType: CommandType.StoredProcedure);
                                        // The engine call runs after the awaited write completes,
                                        // on whatever thread continues the method.
                                        engine.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedTextValue, previousCustomFieldValue);
                                        break;

                                    case FieldTypeEnum.Date:
                                    case FieldTypeEnum.DateTime:
                                        previousCustomFieldValue = 
                                            EventActionHelper.GetExistingCustomFieldValueAsString(entry.FieldID, 
                                                                                                  trackingNumber, 
                                                                                                  patientNumber,
                                                                                                  ConnectionString,
                                                                                                  "D");
                                        await conn.ExecuteAsync("Custom.SetFieldValue",
                                            new
                                            {
                                                trackingNumber = trackingNumber,
                                                patientNumber = patientNumber,
                                                fieldId = entry.FieldID,
                                                fieldType = 'D',
                                                newDateValue = entry.SavedDateValue,
                                                userID = userId
                                            }, transaction, commandType: CommandType.StoredProcedure);
                                        engine.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedDateValue.ToString(), previousCustomFieldValue);
                                        break;

                                    case FieldTypeEnum.Boolean:
                                        previousCustomFieldValue = 
                                            EventActionHelper.GetExistingCustomFieldValueAsString(entry.FieldID,
                                                                                                  trackingNumber,
                                                                                                  patientNumber,
                                                                                                  ConnectionString,
                                                                                                  "B");
                                        await conn.ExecuteAsync("Custom.SetFieldValue",
                                            new
                                            {
                                                trackingNumber = trackingNumber,
                                                patientNumber = patientNumber,
                                                fieldId = entry.FieldID,
                                                fieldType = 'B',
                                                newBoolValue = entry.SavedBoolValue,
                                                userID = userId
                                            }, transaction, commandType: CommandType.StoredProcedure);
                                        engine.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedBoolValue.ToString(), previousCustomFieldValue);

                                        break;

                                    case FieldTypeEnum.Dropdown:
                                        previousCustomFieldValue = 
                                            EventActionHelper.GetExistingCustomFieldValueAsString(entry.FieldID,
                                                                                                  trackingNumber,
                                                                                                  patientNumber,
                                                                                                  ConnectionString,
                                                                                                  "S");
                                        await conn.ExecuteAsync("Custom.SetFieldValue",
                                            new
                                            {
                                                trackingNumber = trackingNumber,
                                                patientNumber = patientNumber,
                                                fieldId = entry.FieldID,
                                                fieldType = 'S',
                                                newDropDownValue = entry.SavedDropDownValue,
                                                userID = userId
                                            }, transaction, commandType: CommandType.StoredProcedure);
                                        engine.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedDropDownValue, previousCustomFieldValue);
                                        break;

                                    case FieldTypeEnum.LargeList:
                                        previousCustomFieldValue =
                                            EventActionHelper.GetExistingCustomFieldValueAsString(entry.FieldID,
                                                                                                  trackingNumber,
                                                                                                  patientNumber,
                                                                                                  ConnectionString,
                                                                                                  "L");
                                        await conn.ExecuteAsync("Custom.SetFieldValue",
                                            new
                                            {
                                                trackingNumber = trackingNumber,
                                                patientNumber = patientNumber,
                                                fieldId = entry.FieldID,
                                                fieldType = 'L',
                                                newDropDownValue = entry.SavedDropDownValue,
                                                userID = userId
                                            }, transaction, commandType: CommandType.StoredProcedure);
                                        engine.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedDropDownValue, previousCustomFieldValue);
                                        break;

                                    case FieldTypeEnum.Number:
                                        previousCustomFieldValue =  EventActionHelper.GetExistingCustomFieldValueAsString(entry.FieldID,
                                                                                                                       trackingNumber,
                                                                                                                       patientNumber,
                                                                                                                       ConnectionString,
                                                                                                                       "N");
                                        await conn.ExecuteAsync("Custom.SetFieldValue",
                                            new
                                            {
                                                trackingNumber = trackingNumber,
                                                patientNumber = patientNumber,
                                                fieldId = entry.FieldID,
                                                fieldType = 'N',
                                                newNumberValue = entry.SavedNumberValue,
                                                userID = userId
                                            }, transaction, commandType: CommandType.StoredProcedure);
                                        engine.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedNumberValue.ToString(), previousCustomFieldValue);
                                        break;

                                    default:
                                        throw new InvalidEnumArgumentException("Custom field not recognized");
                                }
                            }
                            else
                            {
                                char fieldType;
                                switch (entry.FieldType)
                                {
                                    case FieldTypeEnum.Text:
                                        fieldType = 'T';
                                        break;
                                    case FieldTypeEnum.Date:
                                    case FieldTypeEnum.DateTime:
                                        fieldType = 'D';
                                        break;
                                    case FieldTypeEnum.Boolean:
                                        fieldType = 'B';
                                        break;
                                    case FieldTypeEnum.Dropdown:
                                        fieldType = 'S';
                                        break;
                                    case FieldTypeEnum.LargeList:
                                        fieldType = 'L';
                                        break;
                                    case FieldTypeEnum.Number:
                                        fieldType = 'N';
                                        break;
                                    default:
                                        throw new InvalidEnumArgumentException("Custom field not recognized");
                                }

                                var previousCustomFieldValue = EventActionHelper.GetExistingCustomFieldValueAsString(entry.FieldID,
                                                                                                                  trackingNumber,
                                                                                                                  patientNumber,
                                                                                                                  ConnectionString,
                                                                                                                  fieldType.ToString());
                                await conn.ExecuteAsync("Custom.SetFieldValue",
                                    new
                                    {
                                        trackingNumber = trackingNumber,
                                        patientNumber = patientNumber,
                                        fieldId = entry.FieldID,
                                        fieldType = fieldType,
                                        userID = userId
                                    }, transaction, commandType: CommandType.StoredProcedure);

                                engine.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, string.Empty, previousCustomFieldValue);
                            }
                        }

                        // Commit runs after the last awaited write. The using block keeps the
                        // connection open across the awaits until then.
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        throw new InvalidOperationException(string.Format("Error in saving custom field information for tracking number: {0} patient: {1}", trackingNumber, patientNumber), ex);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces a team's customized dropdown rows for one field. It deletes the old set, then
        /// inserts each posted item with its position as fieldOrder. No transaction is used, so a
        /// failure part-way leaves the delete and any earlier inserts in place.
        /// </summary>
        public void SaveCustomizedDropdownItems(int fieldId, string teamId, List<CustomFieldCustomItem> postFields)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                // The delete runs first so that the inserts below form the whole new set. Example:
                // posting two items after five existed leaves exactly two rows.
                conn.Execute("CustomSelectItems_DeleteTeam",
                        new
                        {
                            fieldId,
                            teamId
                        }, commandType: CommandType.StoredProcedure);

                // The counter gives each item its position in postFields. Example: three items get
                // fieldOrder 0, 1 and 2, in list order.
                int i = 0;
                foreach (var item in postFields)
                {
                    // Only SelectValueItemId from each posted item is stored, along with field,
                    // team and order. A null postFields throws in the foreach after the delete has
                    // already run.
                    conn.Execute("CustomSelectItems_InsertField",
                        new
                        {
                            fieldId,
                            teamId,
                            selectValueId = item.SelectValueItemId,
                            fieldOrder = i
                        }, commandType: CommandType.StoredProcedure);

                    // Incremented after each successful insert, so positions stay contiguous from
                    // zero.
                    ++i;
                }
            }
        }

        /// <summary>
        /// Failures go to the caller, so it can tell whether the visibility changed.
        /// </summary>
        public void SetDropDownVisibility(int fieldId, string fieldText, bool isHiding)
        {
            try
            {
                using (IDbConnection conn = new SqlConnection(ConnectionString))
                {
                    // Hides or shows one dropdown value, matched by its text and not by an id.
                    // isHiding true marks it hidden and false marks it visible again.
                    conn.Execute("Custom.SelectFieldValues_SetVisibility",
                                    new
                                    {
                                        fieldID = fieldId,
                                        fieldValue = fieldText,
                                        isHidden = isHiding
                                    }, commandType: CommandType.StoredProcedure);
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Rewrites a field definition and all its links in one transaction. It updates the master
        /// row, adds any new dropdown options, deletes and re-inserts hospital, department and team
        /// links and team defaults, and then audits. Any failure rolls everything back and is
        /// wrapped in InvalidOperationException.
        /// </summary>
        public void Update(CustomDataItem item)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                using (IDbTransaction transaction = conn.BeginTransaction())
                {
                    try
                    {
                        // Chooses the update procedure by the same column probe as Insert, on a
                        // separate connection. Only the WithDocumentIndexingName variant receives
                        // item.DocumentIndexingName, so that value is ignored when the column is
                        // absent.
                        if (IsDocumentIndexingAvailable())
                        {
                            conn.Execute("Custom.FieldMaster_UpdateWithDocumentIndexingName",
                                new
                                {
                                    fieldId = item.FieldID,
                                    fieldType = CustomFields.ConvertFieldTypeToDb(item.FieldType),
                                    fieldName = item.Description,
                                    recordTypes = item.RecordType,
                                    displayOrder = item.SortOrder,
                                    defaultValue = item.HasDefaultValue ? ConvertDefaultValue(item) : null,
                                    isRequired = item.IsRequired,
                                    documentIndexingName = item.DocumentIndexingName
                                }, transaction, commandType: CommandType.StoredProcedure);
                        }
                        else
                        {
                            // Same arguments as the variant above minus the indexing name. The
                            // default value is converted only when HasDefaultValue is true and is
                            // otherwise sent as null.
                            conn.Execute("Custom.FieldMaster_Update",
                                new
                                {
                                    fieldId = item.FieldID,
                                    fieldType = CustomFields.ConvertFieldTypeToDb(item.FieldType),
                                    fieldName = item.Description,
                                    recordTypes = item.RecordType,
                                    displayOrder = item.SortOrder,
                                    defaultValue = item.HasDefaultValue ? ConvertDefaultValue(item) : null,
                                    isRequired = item.IsRequired                                    
                                }, transaction, commandType: CommandType.StoredProcedure);
                        }

                        // Here only Dropdown fields get their options inserted, while Insert also
                        // handles LargeList. The options are added, and existing values are not
                        // deleted first, so the same text sent again reaches the insert procedure
                        // again.
                        if ((item.FieldType == FieldTypeEnum.Dropdown) && (item.DropdownOptions != null))
                        {
                            foreach (string dropDownItem in item.DropdownOptions)
                            {
                                conn.Execute("Custom.SelectValueItems_Insert",
                                                new
                                                {
                                                    fieldId = item.FieldID,
                                                    selectValue = dropDownItem
                                                }, transaction, commandType: CommandType.StoredProcedure);
                            }
                        }

                        // Hospital, department and team links are deleted before the re-insert
                        // below, so the lists on the item fully replace the stored links. A null
                        // list leaves the field with no links of that kind.
                        conn.Execute("Custom.HospitalFields_Delete",
                           new
                           {
                               fieldId = item.FieldID
                           }, transaction, commandType: CommandType.StoredProcedure);

                        conn.Execute("Custom.DepartmentFields_Delete",
                            new
                            {
                                fieldId = item.FieldID
                            }, transaction, commandType: CommandType.StoredProcedure);

                        conn.Execute("Custom.TeamFields_Delete",
                            new
                            {
                                fieldId = item.FieldID
                            }, transaction, commandType: CommandType.StoredProcedure);

                        // Team defaults are cleared under the same rule used when writing them:
                        // always when the admin setting is false, and only when the table probe
                        // succeeds when it is true.
                        if (!ConfigurationManager.AppSettings["IS_ADMIN_TOOL"].ToBool(false) ||
                            (
                            ConfigurationManager.AppSettings["IS_ADMIN_TOOL"].ToBool(false) && SupportsCustomFieldTeamDefaults())
                            )
                        {
                            conn.Execute("CustomFieldTeamDefaultValues_Delete",
                                new
                                {
                                    fieldId = item.FieldID
                                }, transaction, commandType: CommandType.StoredProcedure);
                        }

                        // Re-creates the hospital links from the item, one procedure call for each
                        // id.
                        if (item.HospitalIDList != null)
                        {
                            foreach (string hospitalId in item.HospitalIDList)
                            {
                                conn.Execute("Custom.HospitalFields_Insert",
                                    new
                                    {
                                        fieldId = item.FieldID,
                                        hospitalId = hospitalId
                                    }, transaction, commandType: CommandType.StoredProcedure);
                            }
                        }

                        if (item.DepartmentIDList != null)
                        {
                            foreach (string departmentId in item.DepartmentIDList)
                            {
                                conn.Execute("Custom.DepartmentFields_Insert",
                                    new
                                    {
                                        fieldId = item.FieldID,
                                        departmentId = departmentId
                                    }, transaction, commandType: CommandType.StoredProcedure);
                            }
                        }
                        if (item.TeamIDList != null)
                        {
                            foreach (string teamId in item.TeamIDList)
                            {
                                conn.Execute("Custom.TeamFields_Insert",
                                    new
                                    {
                                        fieldId = item.FieldID,
                                        teamId = teamId
                                    }, transaction, commandType: CommandType.StoredProcedure);
                            }
                        }

                        // As in Insert, TeamAccess keys are written with their access level, after
                        // any TeamIDList entries. A team in both is sent twice.
                        if (item.TeamAccess != null)
                        {
                            foreach (string teamId in item.TeamAccess.Keys)
                            {
                                conn.Execute("Custom.TeamFields_Insert",
                                    new
                                    {
                                        fieldId = item.FieldID,
                                        teamId = teamId,
                                        accessLevel = item.TeamAccess[teamId]
                                    }, transaction, commandType: CommandType.StoredProcedure);
                            }
                        }

                        // New team defaults are written under the same condition as the delete
                        // above, so a table that was not cleared is not written to either.
                        if (!ConfigurationManager.AppSettings["IS_ADMIN_TOOL"].ToBool(false) ||
                            (
                            ConfigurationManager.AppSettings["IS_ADMIN_TOOL"].ToBool(false) && SupportsCustomFieldTeamDefaults())
                            )
                        {
                            if (item.TeamDefaultValues != null)
                            {
                                foreach (string teamId in item.TeamDefaultValues.Keys)
                                {
                                    conn.Execute("CustomFieldTeamDefaultValues_Insert",
                                        new
                                        {
                                            fieldId = item.FieldID,
                                            teamId = teamId,
                                            defaultValue = item.TeamDefaultValues[teamId]
                                        }, transaction, commandType: CommandType.StoredProcedure);
                                }
                            }
                        }


                        // As in Insert, the audit row is written only when IS_ADMIN_TOOL does not
                        // read as true. Its note text begins with "Updating Custom Field" and uses
                        // the item's existing FieldID.
                        if (!ConfigurationManager.AppSettings["IS_ADMIN_TOOL"].ToBool(false))
                        {
                            conn.Execute("Auditing_Insert",
                                new
                                {
                                    auditSeg = (short)121,
                                    isEhrTransaction = false,
                                    operatorCode = item.UserID,
                                    osInfoID = (short)1,
                                    changes = "<Changes>" +
                                    "<Change group=\"System Change\" />" +
                                    "<Notes>" + string.Format("Updating Custom Field. " +
                                    "Field ID: {0}; Description: {1}; Field Type: {2}; Associations: {3}",
                                    item.FieldID,
                                    item.Description,
                                    item.FieldType,
                                    GetAssociations(item)) + "</Notes>" +
                                    "</Changes>"
                                }, transaction, commandType: CommandType.StoredProcedure);
                        }

                        // Commit is reached only if the master update, all deletes and re-inserts
                        // and the optional audit all succeeded.
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        throw new InvalidOperationException(@"Error in updating custom field", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Changes which field a reporting mapping type points to. When the type has no row yet, it
        /// inserts one with the new field instead. Otherwise it updates only the row whose FieldID
        /// equals oldFieldId. A wrong oldFieldId updates nothing and reports no error.
        /// </summary>
        public void UpdateCustomFieldMapping(int mappingTypeId, int fieldId, int oldFieldId)
        {
            // Check if mapping type is empty, if so new insert instead.

            if (IsMappingEmpty(mappingTypeId))
            {
                // The insert path ignores oldFieldId. The emptiness check and this insert use
                // separate connections with no transaction between them.
                InsertCustomFieldMapping(mappingTypeId, fieldId);
                return;
            }

            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                // Only rows that match both the mapping type and the old field id change. If
                // several rows match, all of them receive the new field id.
                conn.Execute(@"
                UPDATE Reporting.dbo.CustomFieldMapping
                set FieldID = @fieldID
                where MappingTypeID = @mappingTypeID
                and FieldID = @oldFieldID
                ",
                        new
                        {
                            mappingTypeID = mappingTypeId,
                            fieldID = fieldId,
                            oldFieldID = oldFieldId
                        }, commandType: CommandType.Text);
            }
        }

        // internal members *******************************************************************

        /// <summary>
        /// Gets a list of all custom fields and their values for the specified tracking number and patient number.
        /// </summary>
        /// <param name="trackingNumber">The tracking number.</param>
        /// <param name="patientNumber">The patient number.</param>
        /// <returns>
        /// A <see cref="List{CustomFieldSummaryItem}"/> containing all custom fields and their values for the requested patient.
        /// </returns>
        internal List<CustomFieldSummaryItem> GetCustomFieldSummaryData(int trackingNumber, int patientNumber)
        {
            // Returns every custom field and value for one tracking number and patient number
            // pair, as the procedure lists them. It is internal, so only code in the same assembly
            // can call it.
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<CustomFieldSummaryItem>("Custom_GetFieldValues",
                                new
                                {
                                    trackingNumber,
                                    patientNumber
                                }, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Async twin of GetCustomFieldSummaryData with the same procedure and parameters. The list
        /// is materialized inside the using block after the awaited query.
        /// </summary>
        internal async Task<List<CustomFieldSummaryItem>> GetCustomFieldSummaryDataAsync(int trackingNumber, int patientNumber)
        {
            using (IDbConnection conn = new SqlConnection(ConnectionString))
            {
                return (await conn.QueryAsync<CustomFieldSummaryItem>("Custom_GetFieldValues",
                                                    new
                                                    {
                                                        trackingNumber = trackingNumber,
                                                        patientNumber = patientNumber
                                                    }, commandType: CommandType.StoredProcedure)).ToList<CustomFieldSummaryItem>();
            }
        }
        // private members ********************************************************************

        private string ConnectionString { get; set; }        

        /// <summary>
        /// Turns the item's typed default into the text stored in the master row's DefaultValue
        /// parameter. Which property is read depends on FieldType. Insert and Update call it only
        /// when HasDefaultValue is true.
        /// </summary>
        private string ConvertDefaultValue(CustomDataItem item)
        {
            switch (item.FieldType)
            {
                case FieldTypeEnum.Text:
                case FieldTypeEnum.Dropdown:
                case FieldTypeEnum.LargeList:
                    return item.DefaultTextValue;

                case FieldTypeEnum.Number:
                    // The integer check picks the shorter text form. Example: a default of 7 is
                    // stored as "7", while 7.25 goes to the branch below.
                    if (item.DefaultNumericValue.IsInteger())
                    {
                        // Casting to int drops the fractional part, which IsInteger has just found
                        // to be zero. The int's ToString then gives plain digits with a leading
                        // minus for negatives.
                        return ((int)item.DefaultNumericValue).ToString();
                    }
                    else
                    {
                        // The invariant culture keeps the decimal separator a dot whatever the
                        // server culture is. Example: 7.25 becomes "7.25", never "7,25".
                        return item.DefaultNumericValue.ToString(CultureInfo.InvariantCulture);
                    }

                case FieldTypeEnum.Date:
                    // ToShortDateString uses the current culture, so the stored text for Date
                    // fields depends on the process culture, unlike the DateTime case below.
                    return item.DefaultDateValue.ToShortDateString();

                case FieldTypeEnum.DateTime:
                    // The invariant culture's general pattern writes month/day/year followed by
                    // 24-hour hours:minutes:seconds, independent of server settings.
                    return item.DefaultDateValue.ToString(CultureInfo.InvariantCulture);

                case FieldTypeEnum.Boolean:
                    // Boolean ToString gives "True" or "False", and that text is what gets stored.
                    return item.DefaultBoolValue.ToString();

                default:
                    // Any FieldType not listed above throws. Inside Insert or Update, this rolls
                    // back the transaction.
                    throw new ArgumentException("Unexpected custom field type");
            }
        }

        /// <summary>
        /// Builds the free-text list of associations used in the audit notes of Insert and Update.
        /// It covers hospitals, departments and TeamAccess keys, but not TeamIDList. Each id is
        /// followed by one space, and groups whose source is null are left out, so all three null
        /// give an empty string.
        /// </summary>
        private string GetAssociations(CustomDataItem item)
        {
            var associations = new StringBuilder();
            // Example: hospitals A and B with no departments and one TeamAccess key X produce
            // "Hospital(s): A B Teams(s): X ", with a trailing space. The label text is written
            // exactly as in the code.
            if (item.HospitalIDList != null)
            {
                associations.Append("Hospital(s): ");
                foreach (string hospitalId in item.HospitalIDList)
                {
                    associations.Append(hospitalId);
                    associations.Append(" ");
                }
            }

            if (item.DepartmentIDList != null)
            {
                associations.Append("Departments(s): ");
                foreach (string departmentId in item.DepartmentIDList)
                {
                    associations.Append(departmentId);
                    associations.Append(" ");
                }
            }

            // Team ids come from the TeamAccess dictionary keys, so teams linked only through
            // TeamIDList never appear in the audit text.
            if (item.TeamAccess != null)
            {
                associations.Append("Teams(s): ");
                foreach (string teamId in item.TeamAccess.Keys)
                {
                    associations.Append(teamId);
                    associations.Append(" ");
                }
            }

            // The result is placed inside the audit XML Notes element without escaping, just as
            // the callers receive it.
            return associations.ToString();
        }
    }
}
