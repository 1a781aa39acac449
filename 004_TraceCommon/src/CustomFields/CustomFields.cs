namespace Trace.Common.CustomFields
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using DataAccess;
    using Models;
    using LandaRen.Core.Servers;
    using LandaRen.Core.Utilities;

    /// <summary>Handles custom fields for both tracking and contact windows, whether visible or invisible</summary>
    public class CustomFields
    {
        /// <summary>
        /// Flag to indicate whether the CustomFields requirements is enable 
        /// </summary>
        public const string ENABLE_CUSTOM_FIELDS_REQUIREMENTS = "ENABLE_CUSTOM_FIELDS_REQUIREMENTS";

        /// <summary>
        /// These strings are separate from the one-letter database codes used by ConvertFieldType.
        /// </summary>
        public const string ID_BOOL = "Bool";
        public const string ID_DATE = "Date";
        public const string ID_DATETIME = "DateTime";
        public const string ID_LIST = "List";
        public const string ID_NUMBER = "Num";
        public const string ID_TEXT = "Text";

        /// <summary>Number of minutes the custom field listing is cached per user and team.</summary>
        private const int CUSTOM_FIELD_CACHE_TIME_MINUTES = 1;

        /// <summary>
        /// Used as the prefix of the per-user and team cache key. Changing it makes entries
        /// already cached under the old key unreachable.
        /// </summary>
        private const string CUSTOM_FIELD_LISTING = "CUSTOM_FIELD_LISTING";

        private readonly Server currentServer;
        private List<CustomFieldEntry> internalFieldList = new List<CustomFieldEntry>();

        /// <summary>Initializes a new instance of the CustomFields class.</summary>
        /// <param name="server">instance of Server class.</param>
        /// <param name="userId">User ID for which we are getting the custom fields.</param>
        /// <param name="loadCustomFieldEntries">Does this object get instatiated with a list of it's custom field entries already filled in.</param>
        public CustomFields(Server server, string userId = null, bool loadCustomFieldEntries = true, string teamId = null)
        {
            this.currentServer = server;
            if (loadCustomFieldEntries)
            {
                // With neither a user id nor a team id, the field list stays empty. The caller
                // must load it later, for example through GetCustomFieldsAsync.
                if (userId != null || teamId != null)
                {
                    this.GetCustomFields(userId, teamId);
                }
            }
        }

        /// <summary>Gets the list of existing custom entry fields</summary>
        public Collection<CustomFieldEntry> FieldList
        {
            get
            {
                // The returned Collection wraps internalFieldList directly and does not copy it.
                // Adding or removing through it changes this instance's list, never the cached
                // listing, which holds copies of the entries.
                return new Collection<CustomFieldEntry>(this.internalFieldList);
            }
        }

        /// <summary>Gets a custom fields filled with an instantiated user entry.</summary>
        public Collection<CustomFieldEntry> UserCustomFields
        {
            get
            {
                // This wraps the same list as FieldList, so both properties expose the same
                // entries.
                return new Collection<CustomFieldEntry>(this.internalFieldList);
            }
        }

        /// <summary>Gets the FieldTypeEnum for the string displaying the field type name.</summary>
        /// <param name="fieldTypeName">a display string for the field type.</param>
        /// <returns>the FieldTypeEnum representing the fieldTypeName string for the field type.</returns>
        /// <exception cref="ArgumentNullException">the field type cannot be blank.</exception>
        public static FieldTypeEnum ConvertFieldName(string fieldTypeName)
        {
            if (string.IsNullOrEmpty(fieldTypeName))
            {
                throw new ArgumentNullException("fieldTypeName", "Field type must be valid to convert to enum");
            }

            // Enum.Parse matches names case-sensitively and throws ArgumentException when the name
            // is unknown. A numeric string is accepted and cast even if no enum member has that
            // value.
            return (FieldTypeEnum)Enum.Parse(typeof(FieldTypeEnum), fieldTypeName);
        }

        /// <summary>Gets the FieldTypeEnum for the string storing the field type code for the fieldLayout table.</summary>
        /// <param name="fieldTypeCode">a character denoting the type of the field, see database.</param>
        /// <returns>the FieldTypeEnum representing the database's fieldLayout field type.</returns>
        /// <exception cref="ArgumentNullException">the field type cannot be blank.</exception>
        public static FieldTypeEnum ConvertFieldType(string fieldTypeCode)
        {
            if (string.IsNullOrEmpty(fieldTypeCode))
            {
                throw new ArgumentNullException("fieldTypeCode", "Field type must be valid to convert to enum");
            }

            // The codes here must stay the exact inverse of ConvertFieldTypeToDb. For example "A"
            // maps to DateTime and DateTime maps back to "A". Codes are case-sensitive, so "t"
            // throws.
            switch (fieldTypeCode)
            {
                case "T":
                    return FieldTypeEnum.Text;
                case "A":
                    return FieldTypeEnum.DateTime;
                case "D":
                    return FieldTypeEnum.Date;
                case "B":
                    return FieldTypeEnum.Boolean;
                case "S":
                    return FieldTypeEnum.Dropdown;
                case "N":
                    return FieldTypeEnum.Number;
                case "L":
                    return FieldTypeEnum.LargeList;
                case "C":
                    return FieldTypeEnum.Connector;

                default:
                    throw new ArgumentException("Unexpected field type passed in: " + fieldTypeCode);
            }
        }

        /// <summary>Maps the FieldType enumeration with the character representation used in the db</summary>
        /// <param name="fieldTypeCode">Character representation of the field type as saved in the db.</param>
        /// <returns>Tbe database mapping for the field type.</returns>
        public static string ConvertFieldTypeToDb(FieldTypeEnum fieldTypeCode)
        {
            // The codes here must mirror ConvertFieldType so that values written to the database
            // read back as the same type.
            switch (fieldTypeCode)
            {
                case FieldTypeEnum.Text:
                    return "T";
                case FieldTypeEnum.Date:
                    return "D";
                case FieldTypeEnum.DateTime:
                    return "A";
                case FieldTypeEnum.Boolean:
                    return "B";
                case FieldTypeEnum.Dropdown:
                    return "S";
                case FieldTypeEnum.Number:
                    return "N";
                case FieldTypeEnum.LargeList:
                    return "L";
                case FieldTypeEnum.Connector:
                    return "C";
                default:
                    throw new ArgumentException("Unexpected field type passed in: " + fieldTypeCode);
            }
        }

        /// <summary>Gets the display for the field id</summary>
        /// <param name="fieldId">The database id for the field.</param>
        /// <param name="connectionString">Connection string to Aldavo.</param>
        /// <returns>The field label or name.</returns>
        public static string GetCustomFieldName(int fieldId, string connectionString)
        {
            var cfdao = new CustomFieldsDataAccess(connectionString);
            return cfdao.GetCustomFieldName(fieldId);
        }

        /// <summary>Inserts a value into the list</summary>
        /// <param name="fieldId">ID for the field</param>
        /// <param name="value">Value to be inserted</param>
        public void AddDropdownListItem(int fieldId, string value)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            cfdao.AddDropdownListItem(fieldId, value);
        }

        /// <summary>
        /// Delete any custom urgent field mappings for the team id
        /// </summary>
        /// <param name="teamId">The team id of the team to delete any mappings on</param>
        public void ClearUrgentFieldMappingsForTeam(string teamId)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            cfdao.ClearUrgentFieldMappingsForTeam(teamId);
        }

        /// <summary>Gets the list of field names and ids (this is used when exporting dropdown lists)</summary>
        /// <param name="fieldId">Database id for the custom field.</param>
        /// <returns>Display value, database value, sequence number etc.</returns>
        public List<CustomFieldDropDownItem> GetAllDropdownListRows(int fieldId)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            return cfdao.GetAllDropdownListRows(fieldId);
        }

        /// <summary>
        /// Method to retrieve all custom field mappings
        /// </summary>
        /// <returns>List of all custom field mappings</returns>
        public List<CustomFieldMapping> GetCustomFieldMappings()
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            return cfdao.GetCustomFieldMappings();
        }

        /// <summary>Gets the list of information for available custom entry fields</summary>
        /// <param name="userId">only notes for the user identified</param>
        public async Task<IEnumerable<CustomFieldEntry>> GetCustomFieldsAsync(string userId)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);

            // Entries are appended to internalFieldList and nothing is cleared first. A second
            // call, or a call after the constructor already loaded fields, adds duplicate entries.
            // This path never reads or writes the web cache.
            foreach (CustomFieldsAssignedtem assignedField in await cfdao.GetFieldListAsync(userId))
            {
                var cfe = new CustomFieldEntry
                {
                    FieldID = assignedField.FieldID,
                    IsRequired = assignedField.Required,
                    Label = assignedField.FieldName,
                    RecordType = assignedField.RecordType,
                    DocumentIndexingName = assignedField.DocumentIndexingName
                };

                cfe.SetFieldType(assignedField.FieldType);

                // An empty or null default leaves DefaultValue at whatever CustomFieldEntry starts
                // with.
                if (!string.IsNullOrEmpty(assignedField.DefaultValue))
                {
                    cfe.DefaultValue = assignedField.DefaultValue;
                }

                this.internalFieldList.Add(cfe);
            }

            return this.internalFieldList;
        }

        /// <summary>Gets the list of field names and ids (this is used when exporting dropdown lists)</summary>
        /// <param name="fieldId">Database id for the custom field.</param>
        /// <param name="teamId">Database id for team.</param>
        /// <returns>Display value, database value, sequence number etc.</returns>
        public List<CustomFieldDropDownItem> GetCustomizedLargeListRows(int fieldId, string teamId = null)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            return cfdao.GetCustomizedListRows(fieldId, teamId);
        }

        /// <summary>Gets the list of field names and ids (this is used when exporting dropdown lists)</summary>
        /// <param name="fieldId">Database id for the custom field.</param>
        /// <param name="teamId">Database id for team.</param>
        /// <returns>Display value, database value, sequence number etc.</returns>
        public List<CustomFieldDropDownItem> GetDropdownListRows(int fieldId, string teamId = null)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            return cfdao.GetDropdownListRows(fieldId, teamId);
        }

        /// <summary>Method to retrieve field association values</summary>
        /// <param name="fieldId">The ID of the field to retrieve the associations for</param>
        /// <returns>Associations for the selected field</returns>
        public List<CustomFieldAssociationItem> GetFormattedFieldAssociation(int? fieldId)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            return cfdao.GetCustomFieldAssociations(fieldId);
        }

        /// <summary>
        /// Method to retrieve all urgent custom field mappings
        /// </summary>
        /// <returns>List of all urgent custom field mappings</returns>
        public List<UrgentMappingItem> GetUrgentFieldMappings()
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            return cfdao.GetUrgentFieldMappings();
        }

        /// <summary>
        /// Method to retrieve urgent custom field mappings for the team with ID teamId
        /// </summary>
        /// <param name="teamId">The team ID of the team to retrieve urgent mappings for</param>
        /// <returns>List of all urgent custom field mappings for the team with ID teamId</returns>
        public List<UrgentMappingTeamItem> GetUrgentFieldMappingsForTeam(string teamId)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            return cfdao.GetUrgentFieldMappingsForTeam(teamId);
        }

        /// <summary>Method to retrieve field association values</summary>
        /// <param name="fieldId">The ID of the field to retrieve the associations for</param>
        /// <param name="teamId">The team ID to retrieve the associations for</param>
        /// <returns>Boolean statement to indicate there are customized field mappings for the requested team</returns>
        public bool HasAnyCustomizedDropdownItems(int fieldId, string teamId)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            return cfdao.HasAnyCustomizedDropdownItems(fieldId, teamId);
        }

        /// <summary>Method to add a dropdown list item</summary>
        /// <param name="item">A new list item to be added to the database</param>
        public void Insert(CustomDataItem item)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            cfdao.Insert(item);
        }

        /// <summary>Insert a new urgent custom field mapping for the team</summary>
        /// <param name="teamId">The team ID this mapping is for</param>
        /// <param name="fieldId">The field ID this mapping is for</param>
        /// <param name="fieldValue">The field value this mapping is related to</param>
        /// <param name="allowedHours">The number of hours until a message is not urgent</param>
        public void InsertUrgentFieldMappingForTeam(string teamId, int fieldId, string fieldValue, int? allowedHours)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            cfdao.InsertUrgentFieldMappingForTeam(teamId, fieldId, fieldValue, allowedHours);
        }

        /// <summary>Delete a custom field urgent mapping</summary>
        /// <param name="fieldId">Database id for the custom field.</param>
        /// <param name="teamId">Database id for team.</param>
        public void DeleteUrgentRule(string fieldId, string teamId)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            cfdao.DeleteUrgentRule(fieldId, teamId);
        }

        /// <summary>Determines if the custom field mapping data is available before creating tracking entries</summary>
        /// <returns>True if all necessary data is available, otherwise false</returns>
        public bool IsCustomFieldMappingAvailable()
        {
            // This check reads the reporting database, while every other call here uses AldavoDb.
            var cfdao = new CustomFieldsDataAccess(this.currentServer.ReportingDB);
            return cfdao.IsCustomFieldMappingAvailable();
        }

        /// <summary>Determines if the document indexing custom fields exist before creating tracking entries</summary>
        /// <returns>True if all necessary data is available, otherwise false</returns>
        public bool IsDocumentIndexingAvailable()
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            return cfdao.IsDocumentIndexingAvailable();
        }

        /// <summary>
        /// This condition provides a difference matching condition from LargeListSearch with the text field so that it
        /// only considers matches at the start rather than matching all contained items.
        /// As of CloverLeaf 7.1, this has been transitioned to larger list searches.
        /// </summary>
        /// <param name="fieldId">The field ID to search.</param>
        /// <param name="searchPhrase">The search phrase to match.</param>
        /// <param name="teamId">The team context of the search</param>
        /// <returns>The matched entries from the large list search.</returns>
        public IEnumerable<CustomFieldDropDownItem> LargeListSearch(int fieldId, string searchPhrase, string teamId = null)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            // AsEnumerable only changes the static type. The data-access result is returned as it
            // is.
            return cfdao.GetDropdownListMatchingSearchPhrase(fieldId, searchPhrase, teamId).AsEnumerable();
        }

        /// <summary>
        /// This condition provides a difference matching condition from LargeListSearch with the text field so that it
        /// only considers matches at the start rather than matching all contained items.
        /// As of CloverLeaf 7.1, this has been transitioned to larger list searches.
        /// </summary>
        /// <param name="fieldId">The field ID to search.</param>
        /// <param name="searchPhrase">The search phrase to match.</param>
        /// <param name="teamId">The team context of the search</param>
        /// <returns>The matched entries from the large list search.</returns>
        public async Task<IEnumerable<CustomFieldDropDownItem>> LargeListSearchAsync(int fieldId, string searchPhrase, string teamId = null)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            return await cfdao.GetDropdownListMatchingSearchPhraseAsync(fieldId, searchPhrase, teamId);
        }

        /// <summary>looks up current values for all entries</summary>
        /// <param name="trackingNumber">current window's tracking number</param>
        /// <param name="patientNumber">current window's patient number</param>
        public void LoadCustomFieldData(int trackingNumber, int patientNumber)
        {
            // Each FieldList access builds a new Collection, but it wraps internalFieldList
            // itself. The entry taken here is the stored object, and the values written to it stay
            // in the list.
            for (int i = 0; i < this.FieldList.Count; i++)
            {
                // Use a new variable reference for the underlying entry.
                // in that way, foreach cannot delete a reference to the list.
                CustomFieldEntry entry = this.FieldList[i];

                this.SetEntryValue(ref entry, trackingNumber, patientNumber);
            }
        }

        /// <summary>Loads the custom field collection with the corresponding data from the other collection.</summary>
        /// <param name="customFieldEntries">a collection of the custom field entries to use as a model for the internalFieldList.</param>
        /// <remarks>This method does not retrieve data, it only copies data from the one collection to the other.</remarks>
        public void LoadCustomFieldData(Collection<CustomFieldEntry> customFieldEntries)
        {
            for (int i = 0; i < this.internalFieldList.Count; i++)
            {
                // this method is not meant for loading user values into the contact values as the field id is unique across types
                int iIndex = i;
                // iIndex is captured in the lambda so that the predicate uses this iteration's
                // index. FieldID is compared across all record types.
                List<CustomFieldEntry> successResult = customFieldEntries.Where(item => item.FieldID == this.internalFieldList[iIndex].FieldID).ToList();

                // something like a url can throw an exception because that item's value is not saved.
                if (successResult.Count == 1)
                {
                    switch (this.internalFieldList[i].FieldType)
                    {
                        case FieldTypeEnum.Text:
                            this.internalFieldList[i].SavedTextValue = successResult.First().SavedTextValue;
                            break;
                        case FieldTypeEnum.Date:
                        case FieldTypeEnum.DateTime:
                            this.internalFieldList[i].SavedDateValue = successResult.First().SavedDateValue;
                            break;
                        case FieldTypeEnum.Boolean:
                            this.internalFieldList[i].SavedBoolValue = successResult.First().SavedBoolValue;
                            break;
                        case FieldTypeEnum.Dropdown:
                        case FieldTypeEnum.LargeList:
                            this.internalFieldList[i].SavedDropDownValue = successResult.First().SavedDropDownValue;
                            break;
                        case FieldTypeEnum.Number:
                            this.internalFieldList[i].SavedNumberValue = successResult.First().SavedNumberValue;
                            break;
                        case FieldTypeEnum.Connector:
                            // A connector holds no saved value, so there is nothing to copy.
                            break;
                        default:
                            throw new InvalidEnumArgumentException("Unknown custom field type");
                    }
                }
            }
        }

        /// <summary>looks up current values for all entries</summary>
        /// <param name="trackingNumber">current window's tracking number</param>
        /// <param name="patientNumber">current window's patient number</param>
        /// <remarks>This method returns an array of custom field entries.</remarks>
        /// <returns>A copy of the internalFieldList with populated values from the trackingNumber and patientNumber parameters.</returns>
        public CustomFieldEntry[] LoadCustomFieldDataInBatch(int trackingNumber, int patientNumber)
        {
            var cfda = new CustomFieldsDataAccess(this.currentServer.AldavoDb);

            List<CustomFieldSummaryItem> customFieldsSummaryData = cfda.GetCustomFieldSummaryData(trackingNumber, patientNumber);
            var customFieldEntries = new CustomFieldEntry[this.internalFieldList.Count];
            // CopyTo copies references, not entries. The resets and values below are written into
            // the same entry objects held in internalFieldList, which are this instance's own
            // copies, never the cached listing's.
            this.internalFieldList.CopyTo(customFieldEntries);

            foreach (CustomFieldEntry fieldEntry in customFieldEntries)
            {
                // SavedDropDownValue is not cleared here. A Date, Boolean or Number entry with no
                // row keeps whatever dropdown value it already held.
                fieldEntry.SavedBoolValue = null;
                fieldEntry.SavedDateValue = null;
                fieldEntry.SavedTextValue = null;
                fieldEntry.SavedNumberValue = null;
                fieldEntry.IsFieldBlank = true;

                CustomFieldSummaryItem customFieldItem =
                    customFieldsSummaryData.SingleOrDefault(e => e.FieldID == fieldEntry.FieldID);
                if (customFieldItem != null)
                {
                    // Connector fields have no case here. They stay marked blank even when a
                    // summary row exists.
                    switch (fieldEntry.FieldType)
                    {
                        case FieldTypeEnum.Date:
                        case FieldTypeEnum.DateTime:
                            fieldEntry.SavedDateValue = customFieldItem.DateValue;
                            fieldEntry.IsFieldBlank = false;
                            break;
                        case FieldTypeEnum.Boolean:
                            fieldEntry.SavedBoolValue = customFieldItem.BoolValue;
                            fieldEntry.IsFieldBlank = false;
                            break;
                        case FieldTypeEnum.Text:
                        case FieldTypeEnum.Dropdown:
                        case FieldTypeEnum.LargeList:
                            // Text, dropdown and large-list values all come from the same
                            // StringValue column, so both text and dropdown slots get the same
                            // string.
                            fieldEntry.SavedTextValue = customFieldItem.StringValue;
                            fieldEntry.SavedDropDownValue = customFieldItem.StringValue;
                            fieldEntry.IsFieldBlank = false;
                            break;
                        case FieldTypeEnum.Number:
                            fieldEntry.SavedNumberValue = customFieldItem.NumberValue;
                            fieldEntry.IsFieldBlank = false;
                            break;
                    }
                }
            }

            return customFieldEntries;
        }

        /// <summary>looks up current values for all entries</summary>
        /// <param name="trackingNumber">current window's tracking number</param>
        /// <param name="patientNumber">current window's patient number</param>
        /// <remarks>This method returns an array of custom field entries.</remarks>
        /// <returns>A copy of the internalFieldList with populated values from the trackingNumber and patientNumber parameters.</returns>
        public async Task<CustomFieldEntry[]> LoadCustomFieldDataInBatchAsync(int trackingNumber, int patientNumber)
        {
            var cfda = new CustomFieldsDataAccess(this.currentServer.AldavoDb);

            List<CustomFieldSummaryItem> customFieldsSummaryData = await cfda.GetCustomFieldSummaryDataAsync(trackingNumber, patientNumber);
            var customFieldEntries = new CustomFieldEntry[this.internalFieldList.Count];
            // Each entry is deep-copied before the values are reset. Unlike the synchronous
            // version, internalFieldList is left unchanged.
            this.internalFieldList.Select(e => e.DeepCopy()).ToList().CopyTo(customFieldEntries);

            foreach (CustomFieldEntry fieldEntry in customFieldEntries)
            {
                // SavedDropDownValue is not cleared here. Only the value types named below are
                // reset before the lookup.
                fieldEntry.SavedBoolValue = null;
                fieldEntry.SavedDateValue = null;
                fieldEntry.SavedTextValue = null;
                fieldEntry.SavedNumberValue = null;
                fieldEntry.IsFieldBlank = true;

                CustomFieldSummaryItem customFieldItem =
                    customFieldsSummaryData.SingleOrDefault(e => e.FieldID == fieldEntry.FieldID);
                if (customFieldItem != null)
                {
                    // Connector fields have no case here. They stay marked blank even when a
                    // summary row exists.
                    switch (fieldEntry.FieldType)
                    {
                        case FieldTypeEnum.Date:
                        case FieldTypeEnum.DateTime:
                            fieldEntry.SavedDateValue = customFieldItem.DateValue;
                            fieldEntry.IsFieldBlank = false;
                            break;
                        case FieldTypeEnum.Boolean:
                            fieldEntry.SavedBoolValue = customFieldItem.BoolValue;
                            fieldEntry.IsFieldBlank = false;
                            break;
                        case FieldTypeEnum.Text:
                        case FieldTypeEnum.Dropdown:
                        case FieldTypeEnum.LargeList:
                            fieldEntry.SavedTextValue = customFieldItem.StringValue;
                            fieldEntry.SavedDropDownValue = customFieldItem.StringValue;
                            fieldEntry.IsFieldBlank = false;
                            break;
                        case FieldTypeEnum.Number:
                            fieldEntry.SavedNumberValue = customFieldItem.NumberValue;
                            fieldEntry.IsFieldBlank = false;
                            break;
                    }
                }
            }

            return customFieldEntries;
        }

        /// <summary>Remove a specific custom field mapping from the custom field mapping use</summary>
        /// <param name="mappingTypeId">The database id for the mapping type</param>
        /// <param name="fieldId">The field id this mapping item is associated with</param>
        /// <remarks>See database for information on mapping use</remarks>
        public void RemoveCustomFieldMapping(int mappingTypeId, int fieldId)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            cfdao.RemoveCustomFieldMapping(mappingTypeId, fieldId);
        }

        /// <summary>Saves a collection of custom field with window entries using info from window and current user</summary>
        /// <param name="customFieldEntries">the custom field entries to be saved for the current or new tracking window or patient</param>
        /// <param name="trackingNumber">key into the database that defines the operation stored in the database</param>
        /// <param name="patientNumber">key into the database that defines the recipient of the operation in the database</param>
        /// <param name="userId">key into the database that identies who performed the operation in the database</param>
        public void Save(Collection<CustomFieldEntry> customFieldEntries, int trackingNumber, int patientNumber, string userId)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            cfdao.Save(customFieldEntries, trackingNumber, patientNumber, userId);
        }

        /// <summary>Saves a collection of custom field with window entries using info from window and current user</summary>
        /// <param name="customFieldEntries">the custom field entries to be saved for the current or new tracking window or patient</param>
        /// <param name="trackingNumber">key into the database that defines the operation stored in the database</param>
        /// <param name="patientNumber">key into the database that defines the recipient of the operation in the database</param>
        /// <param name="userId">key into the database that identies who performed the operation in the database</param>
        public async Task SaveAsync(Collection<CustomFieldEntry> customFieldEntries, int trackingNumber, int patientNumber, string userId)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            await cfdao.SaveAsync(customFieldEntries, trackingNumber, patientNumber, userId);
        }

        /// <summary>Save a specific custom field with the associated window from the current user</summary>
        /// <param name="entry">the custom field entry to be saved for the current or new tracking window or patient</param>
        /// <param name="trackingNumber">key into the database that defines the operation stored in the database</param>
        /// <param name="patientNumber">key into the database that defines the recipient of the operation in the database</param>
        /// <param name="userId">key into the database that identies who performed the operation in the database</param>
        public void Save(CustomFieldEntry entry, int trackingNumber, int patientNumber, string userId)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            cfdao.Save(entry, trackingNumber, patientNumber, userId);
        }

        /// <summary>Saves values into the customized dropdown item table</summary>
        /// <param name="fieldId">Custom Field ID</param>
        /// <param name="teamId">Team ID</param>
        /// <param name="postFields">Customized fields</param>
        public void SaveCustomDropdownListItems(int fieldId, string teamId, List<CustomFieldCustomItem> postFields)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            // A null or empty list removes all customized items for this field and team instead of
            // saving nothing.
            if (postFields == null || postFields.Count == 0)
            {
                cfdao.DeleteCustomizedDropdownItems(fieldId, teamId);
            }
            else
            {
                cfdao.SaveCustomizedDropdownItems(fieldId, teamId, postFields);
            }
        }

        /// <summary>Updates the visibility for a dropdown item</summary>
        /// <param name="fieldId">The field to enter the dropdown item into</param>
        /// <param name="fieldText">The display text for the item</param>
        /// <param name="isHiding">True to hide the item, false to show it</param>
        public void SetDropDownVisibility(int fieldId, string fieldText, bool isHiding)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            cfdao.SetDropDownVisibility(fieldId, fieldText, isHiding);
        }

        /// <summary>loads one entry's value using the window info passed</summary>
        /// <param name="entry">the entry whose value needs changing</param>
        /// <param name="trackingNumber">id to access the desired collection of entries</param>
        /// <param name="patientNumber">additional id to access the desired collection of entries</param>
        /// <remarks>This subroutine directly manipulates the field value with an additional value.  The query to run depends directly on the data type of the field.</remarks>
        public void SetEntryValue(ref CustomFieldEntry entry, int trackingNumber, int patientNumber)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);

            // The query used depends on the field type. Dropdown and LargeList share one getter,
            // as do Date and DateTime.
            switch (entry.FieldType)
            {
                case FieldTypeEnum.Boolean:
                    entry.SavedBoolValue = cfdao.GetBoolean(entry.FieldID, trackingNumber, patientNumber);
                    entry.IsFieldBlank = !entry.SavedBoolValue.HasValue;

                    break;
                case FieldTypeEnum.Date:
                case FieldTypeEnum.DateTime:
                    entry.SavedDateValue = cfdao.GetDate(entry.FieldID, trackingNumber, patientNumber);
                    entry.IsFieldBlank = !entry.SavedDateValue.HasValue;

                    break;
                case FieldTypeEnum.Dropdown:
                case FieldTypeEnum.LargeList:
                    entry.SavedDropDownValue = cfdao.GetDropdown(entry.FieldID, trackingNumber, patientNumber);
                    entry.IsFieldBlank = entry.SavedDropDownValue == null;

                    break;
                case FieldTypeEnum.Number:
                    entry.SavedNumberValue = cfdao.GetNumeric(entry.FieldID, trackingNumber, patientNumber);
                    entry.IsFieldBlank = !entry.SavedNumberValue.HasValue;

                    break;
                case FieldTypeEnum.Text:
                    entry.SavedTextValue = cfdao.GetText(entry.FieldID, trackingNumber, patientNumber);
                    entry.IsFieldBlank = entry.SavedTextValue == null;

                    break;
                default:
                    // Connector and any other type return without a lookup and leave the entry
                    // untouched.
                    return;
            }
        }

        /// <summary>Update a dropdown list item value</summary>
        /// <param name="item">Custom item which contains updated list item value</param>
        public void Update(CustomDataItem item)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            cfdao.Update(item);
        }

        /// <summary>Update the field id in a custom field mapping used by mapping id</summary>
        /// <param name="mappingTypeId">The database id for the mapping type this field is in</param>
        /// <param name="fieldId">The field id to set it to</param>
        /// <param name="oldFieldId">The field id that was previously used</param>
        /// <remarks>See database for info on mapping use</remarks>
        public void UpdateCustomFieldMapping(int mappingTypeId, int fieldId, int oldFieldId)
        {
            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);
            cfdao.UpdateCustomFieldMapping(mappingTypeId, fieldId, oldFieldId);
        }

        /// <summary>Loads the custom fields contained within by the object.</summary>
        /// <param name="userId">key into the database pulls the subset of custom field entries for this user.</param>
        /// <param name="teamId">the team id.</param>
        private void GetCustomFields(string userId, string teamId = null)
        {
            // The cache is read only inside a web request and only when a user id is given. A
            // team-only lookup therefore always goes to the database.
            if (System.Web.HttpContext.Current != null
                && userId != null
                && System.Web.HttpContext.Current.Cache[CUSTOM_FIELD_LISTING + userId + "|" + teamId] != null)
            {
                // Each instance takes copies of the cached entries, so the saved values one
                // request loads are never seen by another that read the same cache key.
                this.internalFieldList = ((List<CustomFieldEntry>)System.Web.HttpContext.Current.Cache[CUSTOM_FIELD_LISTING + userId + "|" + teamId]).Select(e => e.DeepCopy()).ToList();
                return;
            }

            var cfdao = new CustomFieldsDataAccess(this.currentServer.AldavoDb);

            // The listing depends on both user id and team id, so both make the cache key below.
            foreach (CustomFieldsAssignedtem assignedField in cfdao.GetFieldList(userId, teamId))
            {
                var cfe = new CustomFieldEntry
                {
                    FieldID = assignedField.FieldID,
                    IsRequired = assignedField.Required,
                    Label = assignedField.FieldName,
                    RecordType = assignedField.RecordType,
                    DocumentIndexingName = assignedField.DocumentIndexingName
                };

                cfe.SetFieldType(assignedField.FieldType);

                // An empty or null default leaves DefaultValue at whatever CustomFieldEntry starts
                // with.
                if (!string.IsNullOrEmpty(assignedField.DefaultValue))
                {
                    cfe.DefaultValue = assignedField.DefaultValue;
                }

                this.internalFieldList.Add(cfe);
            }

            if (System.Web.HttpContext.Current != null && userId != null)
            {
                // The key is built from the user id and the team id, for example
                // "CUSTOM_FIELD_LISTING" + "u42" + "|" + "T7" gives "CUSTOM_FIELD_LISTINGu42|T7", so
                // a later call for the same user with another team reads its own listing.
                // Copies of the entries are cached, so the values this instance loads stay its own.
                // Cache.Add leaves an existing entry in place rather than replacing it.
                // The absolute one-minute expiry means definition changes can take up to a minute
                // to show.
                System.Web.HttpContext.Current.Cache.Add(CUSTOM_FIELD_LISTING + userId + "|" + teamId, this.internalFieldList.Select(e => e.DeepCopy()).ToList(), null, DateTime.Now.AddMinutes(CUSTOM_FIELD_CACHE_TIME_MINUTES), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
            }
        }
    }
}
