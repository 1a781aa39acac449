/*
 * Builds the SQL text for the tracker's advanced search: WHERE fragments from a SearchQuery's
 * filters, and the SELECT statements those fragments are appended to. GetAdvancedSearchWhereClause
 * is the entry point. It either builds an OCR image-text condition, or walks the filter
 * collection, sending patient fields into one subquery against the patient search view and every
 * other field to a builder for its category. Each user value goes through the shared
 * SearchParameterHelper, whose returned token is embedded in the SQL, so one helper collects all
 * the values a statement needs. The fragments refer to the alias CS, which the two advanced search
 * selects define over CoreTransactionDataView. GetUnifiedSearchSelectStatement then builds the
 * display query over a results table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Trace.Clients.Helpers;
using Trace.Common.CustomFields;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Records.DataAccess
{
    /// <summary>
    /// Holds no fields of its own. Apart from the full-text setting read from GlobalVar, what each
    /// call produces depends only on the SearchQuery and the SearchParameterHelper it is given.
    /// </summary>
    public static class RecordFilterHelper
    {
        /// <summary>
        /// Returns either an empty string or a fragment starting with " AND (", which is the shape
        /// the select builders below expect for their sqlWhereClause argument. For an OCR text
        /// search the filters are read by position: index 0 holds the search text, index 1 the
        /// confidence level as an integer and index 2 the document type, while TimeFrame is cast to
        /// a number of days. Such a query must therefore carry at least three filters in that
        /// order.
        /// </summary>
        public static string GetAdvancedSearchWhereClause(SearchQuery query, SearchParameterHelper searchParameterHelper)
        {
            if (query.IsOcrTextSearch)
            {
                // Backwards compatibility: we support doing text searches built directly from the search query so really old code did just this.
                return OcrTextWhere(query.Filters[0].ComparisonStringValue, (int)query.Filters[1].ComparisonIntValue, (int)query.TimeFrame,
                                    query.Filters[2].ComparisonStringValue, searchParameterHelper);
            }
            // Any query not flagged for OCR goes through the general filter builder, including one
            // with no filters, which yields an empty string.
            return RecordFilterWhere(query, searchParameterHelper);
        }

        /// <summary>
        /// Builds a condition that keeps records whose tracking number has a non-archived ImageData
        /// row meeting three tests: at least the given confidence, a TransactionDate within the
        /// last daysBack days, and image text containing searchText. searchParameterHelper must be
        /// non-null even though it has a default, because it is used at once. Example: daysBack 30
        /// and confidenceLevel 80 keep images dated from 30 days before now onward whose
        /// ConfidenceLevel is 80 or higher.
        /// </summary>
        private static string OcrTextWhere(string searchText, double confidenceLevel, int daysBack, string docTypes = "ALL",
                                   SearchParameterHelper searchParameterHelper = null)
        {
            // All three values are registered before a branch is chosen, so the helper gains these
            // parameters whichever query text is returned.
            var cLevel = searchParameterHelper.AddLocalParameter(confidenceLevel);
            var daysback = searchParameterHelper.AddLocalParameter(daysBack);
            var doctype = searchParameterHelper.AddLocalParameter(docTypes);
            string searchTextParam;

            // With full-text indexing on, matching uses CONTAINS against ImageText; otherwise it
            // falls back to the LIKE scan further down. The two can match different rows, so
            // results depend on this server setting.
            if (GlobalVar.ServerSettings.UseFullTextIndexing)
            {
                // The text is wrapped in double quotes before it becomes a parameter, which makes
                // CONTAINS treat it as one phrase; e.g. the input chest pain is searched as the
                // phrase "chest pain".
                searchTextParam = searchParameterHelper.AddLocalParameter($"\"{searchText}\"");

                // Only the exact string "ALL" skips the document-type join. Any other value,
                // including a lowercase "all", is compared with TranType.
                if (docTypes == "ALL")
                {
                    return $@" AND (CS.TrackNo IN (select distinct TrackingNumber from TraceImageData.dbo.ImageData where ConfidenceLevel >= {cLevel} and TransactionDate >= DATEADD(DAY, -{daysback}, GETDATE()) AND CONTAINS(ImageText, {searchTextParam}) and IsArchived=0))";
                }
                else
                {
                    // Filtering by document type joins the aldavo table on tracking number. The
                    // same day window is applied to its TranDate as well as to the image
                    // TransactionDate, and only rows whose TranType equals docTypes are kept.
                    return $@" AND (CS.TrackNo IN (
                                        select distinct i.TrackingNumber
                                        from TraceImageData.dbo.ImageData i
                                            inner join aldavo.dbo.aldavo v
                                                on i.TrackingNumber = v.TrackNo and v.TranDate >= DATEADD(DAY, -{daysback}, GETDATE())
                                        where i.ConfidenceLevel >= {cLevel}
                                            and i.TransactionDate >= DATEADD(DAY, -{daysback}, GETDATE())
                                            AND CONTAINS(i.ImageText, {searchTextParam})
                                            and i.IsArchived=0
                                            and v.TranType = {doctype}))";
                }
            }

            // Without full-text indexing the raw text is used, with null turned into an empty
            // string. An empty search text makes the pattern '%%', which matches any non-null
            // ImageText, so only confidence, date and archive status filter the rows.
            searchTextParam = searchParameterHelper.AddLocalParameter(searchText ?? "");

            if (docTypes == "ALL")
            {
                // Line feeds and carriage returns (char(10), char(13)) are removed from ImageText
                // before the contains-match. For example, stored text 'AB' + CRLF + 'C' is
                // compared as 'ABC' and so matches a search for 'BC'.
                return $@" AND (CS.TrackNo IN (select distinct TrackingNumber from TraceImageData.dbo.ImageData where ConfidenceLevel >= {cLevel} and TransactionDate >= DATEADD(DAY, -{daysback}, GETDATE()) AND replace(replace(ImageText,char(10),''),char(13),'') like '%' + {searchTextParam} + '%' and IsArchived=0))";
            }
            else
            {
                // Same document-type join as the full-text branch, with the LIKE comparison in
                // place of CONTAINS.
                return $@" AND (CS.TrackNo IN (
                                        select distinct i.TrackingNumber
                                        from TraceImageData.dbo.ImageData i
                                            inner join aldavo.dbo.aldavo v
                                                on i.TrackingNumber = v.TrackNo and v.TranDate >= DATEADD(DAY, -{daysback}, GETDATE())
                                        where i.ConfidenceLevel >= {cLevel}
                                            and i.TransactionDate >= DATEADD(DAY, -{daysback}, GETDATE())
                                            AND replace(replace(i.ImageText,char(10),''),char(13),'') like '%' + {searchTextParam} + '%'
                                            and i.IsArchived=0
                                            and v.TranType = {doctype}))";
            }
        }

        /// <summary>
        /// Splits the filters into patient fields and record fields. Record conditions are joined
        /// with AND when IsInclusive is set and with OR otherwise, and the patient conditions are
        /// appended as one more term using the same connector. Example: non-inclusive filters
        /// TrackingNumber and PatientLastName give " AND ( CS.TrackNo = p1 OR  CS.TrackNo IN
        /// (SELECT ... WHERE LastName ...))". The whole result is parenthesised so that an OR
        /// inside it cannot combine with the conditions that precede it in the caller's WHERE.
        /// </summary>
        private static string RecordFilterWhere(SearchQuery query, SearchParameterHelper searchParameterHelper)
        {
            // A null or empty filter set adds no condition at all, leaving the caller's base query
            // unchanged.
            if (query.Filters == null || query.Filters.FilterCount == 0)
            {
                return string.Empty;
            }

            // Patient fields come from one view and are gathered into a single subquery; every
            // other filter is translated on its own.
            var patientFilter = new List<FilterOptionItem>();
            var recordFilter = new List<FilterOptionItem>();

            foreach (var filterItem in query.Filters.FilterCollection)
            {
                // These twelve categories are answered from
                // Aldavo.dbo.PatientDataView_TrackerSearch. A category added here also needs a
                // case in BuildPatientFilter, otherwise it produces no condition.
                // PatientNameFirstLast is the exception, because it is rewritten below before it
                // gets there.
                if (filterItem.Category == StandardSearchFieldTypeEnum.PatientDateOfBirth ||
                    filterItem.Category == StandardSearchFieldTypeEnum.PatientLastName ||
                    filterItem.Category == StandardSearchFieldTypeEnum.PatientFirstName ||
                    filterItem.Category == StandardSearchFieldTypeEnum.PatientNameFirstLast ||
                    filterItem.Category == StandardSearchFieldTypeEnum.MedicalRecordNumber ||
                    filterItem.Category == StandardSearchFieldTypeEnum.AccountNumber ||
                    filterItem.Category == StandardSearchFieldTypeEnum.InsuranceID ||
                    filterItem.Category == StandardSearchFieldTypeEnum.PayerID ||
                    filterItem.Category == StandardSearchFieldTypeEnum.Hl7PatientStatus ||
                    filterItem.Category == StandardSearchFieldTypeEnum.Hl7ServiceCode ||
                    filterItem.Category == StandardSearchFieldTypeEnum.EpicHar ||
                    filterItem.Category == StandardSearchFieldTypeEnum.AdmitDate)
                {
                    // A combined name is expected as 'Last, First'. Splitting on the comma then
                    // gives exactly two parts; e.g. 'Smith, John' yields last name Smith and first
                    // name John after trimming. The value must not be null, since Split is called
                    // on it directly.
                    if (filterItem.Category == StandardSearchFieldTypeEnum.PatientNameFirstLast)
                    {
                        var names = filterItem.ComparisonStringValue.Split(",".ToCharArray());
                        if (names.Length == 2)
                        {
                            var firstName = names[1].Trim();
                            var lastName = names[0].Trim();
                            // Both new items copy the original comparison and display text and are
                            // typed as plain text, so both halves use the same operator. With
                            // StartsWith, for example, 'Sm, Jo' tests last names starting Sm and
                            // first names starting Jo. Like all patient terms, the two are joined
                            // by AND only when the query is inclusive.
                            var firstNameFilter = new FilterOptionItem
                            {
                                Category = StandardSearchFieldTypeEnum.PatientFirstName,
                                Comparison = filterItem.Comparison,
                                ComparisonStringValue = firstName,
                                DisplayDetailValue = filterItem.DisplayDetailValue,
                                ComparisonValueType = SearchFieldFormatEnum.Text,
                            };
                            patientFilter.Add(firstNameFilter);
                            var lastNameFilter = new FilterOptionItem
                            {
                                Category = StandardSearchFieldTypeEnum.PatientLastName,
                                Comparison = filterItem.Comparison,
                                ComparisonStringValue = lastName,
                                DisplayDetailValue = filterItem.DisplayDetailValue,
                                ComparisonValueType = SearchFieldFormatEnum.Text,
                            };
                            patientFilter.Add(lastNameFilter);
                        }
                        else
                        {
                            // With no comma, or with more than one, the whole string is searched
                            // as a last name; e.g. 'Smith' or 'Smith, John, Jr' stays intact. The
                            // original item's Category is changed in place, so this call alters
                            // the query's own filter collection.
                            filterItem.Category = StandardSearchFieldTypeEnum.PatientLastName;
                            patientFilter.Add(filterItem);
                        }

                    }
                    else
                    {
                        patientFilter.Add(filterItem);
                    }
                }
                else
                {
                    // Every other category goes to BuildRecordFilterPart, which throws for
                    // categories it does not handle.
                    recordFilter.Add(filterItem);
                }
            }

            var sb = new StringBuilder();
            sb.Append(" AND (");

            // Records whether a record condition was written, so the patient term gets a leading
            // connector only when something precedes it.
            var hasAtLeastOneItem = false;
            for (int i = 0; i < recordFilter.Count; i++)
            {
                hasAtLeastOneItem = true;
                if (i > 0)
                {
                    // The connector goes between terms and never before the first, so n record
                    // filters produce n - 1 connectors.
                    sb.Append(query.Filters.IsInclusive ? " AND " : " OR ");
                }

                sb.Append(BuildRecordFilterPart(recordFilter[i], query, searchParameterHelper));
            }

            if (patientFilter.Count > 0)
            {
                if (hasAtLeastOneItem)
                {
                    sb.Append(query.Filters.IsInclusive ? " AND " : " OR ");
                }

                // OrderBy sorts by the enum value of each category and is stable. The patient
                // conditions therefore come out grouped by category, and items of the same
                // category keep their original order.
                sb.Append(BuildPatientFilter(
                    query.Filters.IsInclusive,
                    patientFilter.OrderBy(item => item.Category).ToList(),
                    searchParameterHelper));
            }

            // Closes the parenthesis opened right after the builder was created. The two must stay
            // paired, or the caller's statement will not parse.
            sb.Append(")");

            return sb.ToString();
        }

        /// <summary>
        /// Produces " CS.TrackNo IN (SELECT TrackNo FROM ...PatientDataView_TrackerSearch WHERE
        /// ...)", in which each patient condition is prefixed with AND or OR and the first prefix
        /// is then cut off. All conditions sit in one WHERE, so with AND a single view row must
        /// satisfy every patient condition. With OR, any row meeting any one of them qualifies the
        /// record.
        /// </summary>
        private static string BuildPatientFilter(bool isInclusive, List<FilterOptionItem> patientFilterBits, SearchParameterHelper searchParameterHelper)
        {
            // Local function for text columns. Between means contains, NotBetween means does not
            // contain, and StartsWith and EndsWith put the wildcard on one side only; comparisons
            // not listed give an empty string. The connector is "AND" or "OR ", both three
            // characters, so every part begins with exactly four characters that the caller can
            // strip.
            string PatientStringPart(FilterOptionItem item, string fieldName, bool isAndConnector, bool considerDashesAsBlank)
            {
                string connector = isAndConnector ? "AND" : "OR ";
                // The value is passed as a parameter, so the database compares against the text
                // as entered.
                var searchTextParam = searchParameterHelper.AddLocalParameter(item.ComparisonStringValue ?? string.Empty);
                switch (item.Comparison)
                {
                    case FilterComparableOperatorEnum.Between:
                        return $" {connector} {fieldName} LIKE '%' + {searchTextParam} + '%'";
                    case FilterComparableOperatorEnum.NotBetween:
                        return $" {connector} {fieldName} NOT LIKE '%' + {searchTextParam} + '%'";
                    case FilterComparableOperatorEnum.StartsWith:
                        return $" {connector} {fieldName} LIKE {searchTextParam} + '%'";
                    case FilterComparableOperatorEnum.EndsWith:
                        return $" {connector} {fieldName} LIKE '%' + {searchTextParam}";
                    case FilterComparableOperatorEnum.Equal:
                        return $" {connector} {fieldName} = {searchTextParam}";
                    case FilterComparableOperatorEnum.IsBlank:
                        // Blank means an empty string or NULL. Where considerDashesAsBlank is
                        // true, '---' also counts; e.g. AccountNumber IsBlank yields
                        // (AccountNumber = '' OR AccountNumber = '---' OR AccountNumber IS NULL).
                        if (!considerDashesAsBlank)
                        {
                            return $" {connector} ({fieldName} = '' OR {fieldName} IS NULL)";
                        }

                        return $" {connector} ({fieldName} = '' OR {fieldName} = '---' OR {fieldName} IS NULL)";
                    // Accepts either a blank value or an exact match with the entered text, using
                    // the same definition of blank as IsBlank.
                    case FilterComparableOperatorEnum.IsBlankOrEqual:
                        if (!considerDashesAsBlank)
                        {
                            return $" {connector} ({fieldName} IS NULL OR {fieldName} = '' OR {fieldName} = {searchTextParam})";
                        }

                        return $" {connector} ({fieldName} IS NULL OR {fieldName} = '' OR {fieldName} = '---' OR {fieldName} = {searchTextParam})";
                    default:
                        return string.Empty;
                }
            }

            // Local function for date columns. Both day bounds come from ComparisonDateValue and
            // are registered up front, whatever the comparison. LessThan compares against the
            // start of that day and GreaterThan against its end, so the chosen day itself is
            // excluded from both. LessThanOrEqual and GreaterThanOrEqual use the opposite bounds
            // to include it.
            string PatientDatePart(FilterOptionItem item, string fieldName, bool isAndConnector)
            {
                string connector = isAndConnector ? "AND" : "OR ";
                var startOfDay = item.ComparisonDateValue.GetStartOfDay();
                var endOfDay = item.ComparisonDateValue.GetEndOfDay();
                var startOfDayParam = searchParameterHelper.AddLocalParameter(startOfDay);
                var endOfDayParam = searchParameterHelper.AddLocalParameter(endOfDay);
                switch (item.Comparison)
                {
                    case FilterComparableOperatorEnum.LessThan:
                        return $" {connector} {fieldName} < {startOfDayParam}";
                    case FilterComparableOperatorEnum.LessThanOrEqual:
                        return $" {connector} {fieldName} <= {endOfDayParam}";
                    case FilterComparableOperatorEnum.Equal:
                        // Equal matches any time within the day.
                        return $" {connector} ({fieldName} >= {startOfDayParam} AND {fieldName} < {endOfDayParam})";
                    case FilterComparableOperatorEnum.GreaterThan:
                        return $" {connector} {fieldName} > {endOfDayParam}";
                    case FilterComparableOperatorEnum.GreaterThanOrEqual:
                        return $" {connector} {fieldName} >= {startOfDayParam}";
                    // Between runs from the start of ComparisonDateValue's day to the end of
                    // ComparisonDateEndValue's day, and SQL BETWEEN is inclusive at both ends. For
                    // example, a range from day A to day C covers all of A, B and C.
                    case FilterComparableOperatorEnum.Between:
                        var endDate = item.ComparisonDateEndValue.GetEndOfDay();
                        var endDateParam = searchParameterHelper.AddLocalParameter(endDate);
                        return $" {connector} ({fieldName} BETWEEN {startOfDayParam} AND {endDateParam})";
                    // For dates, blank means NULL only; there is no empty-string case.
                    case FilterComparableOperatorEnum.IsBlank:
                        return $" {connector} ({fieldName} IS NULL)";
                    case FilterComparableOperatorEnum.IsBlankOrEqual:
                        return $" {connector} ({fieldName} IS NULL OR ({fieldName} >= {startOfDayParam} AND {fieldName} < {endOfDayParam}))";
                    default:
                        return string.Empty;
                }
            }

            // 512 is only the starting capacity; the builder grows as parts are added.
            var sbPatient = new StringBuilder(512);
            foreach (var item in patientFilterBits)
            {
                // Maps each category to its column in the patient search view; AccountNumber is
                // the one column where '---' counts as blank. A category with no case here adds
                // nothing. PatientNameFirstLast never arrives, because RecordFilterWhere has
                // already split it.
                switch (item.Category)
                {
                    case StandardSearchFieldTypeEnum.PatientDateOfBirth:
                        sbPatient.Append(PatientDatePart(item, "DOB", isInclusive));
                        break;
                    case StandardSearchFieldTypeEnum.PatientLastName:
                        sbPatient.Append(PatientStringPart(item, "LastName", isInclusive, false));
                        break;
                    case StandardSearchFieldTypeEnum.PatientFirstName:
                        sbPatient.Append(PatientStringPart(item, "FirstName", isInclusive, false));
                        break;
                    case StandardSearchFieldTypeEnum.MedicalRecordNumber:
                        sbPatient.Append(PatientStringPart(item, "MRN", isInclusive, false));
                        break;
                    case StandardSearchFieldTypeEnum.AccountNumber:
                        sbPatient.Append(PatientStringPart(item, "AccountNumber", isInclusive, true));
                        break;
                    case StandardSearchFieldTypeEnum.InsuranceID:
                        sbPatient.Append(PatientStringPart(item, "PolicyNo", isInclusive, false));
                        break;
                    case StandardSearchFieldTypeEnum.PayerID:
                        sbPatient.Append(PatientStringPart(item, "InsCompName", isInclusive, false));
                        break;
                    case StandardSearchFieldTypeEnum.AdmitDate:
                        sbPatient.Append(PatientDatePart(item, "AdmitDate", isInclusive));
                        break;
                    case StandardSearchFieldTypeEnum.Hl7PatientStatus:
                        sbPatient.Append(PatientStringPart(item, "PatientStatus", isInclusive, false));
                        break;
                    case StandardSearchFieldTypeEnum.Hl7ServiceCode:
                        sbPatient.Append(PatientStringPart(item, "ServiceCode", isInclusive, false));
                        break;
                    case StandardSearchFieldTypeEnum.EpicHar:
                        sbPatient.Append(PatientStringPart(item, "HarAccountNumber", isInclusive, false));
                        break;
                }
            }

            // Removes the leading connector of the first part: " AND LastName ..." and " OR
            // LastName ..." both lose their first four characters and become " LastName ...". An
            // empty first part adds no text, so the cut lands on the next part's connector. If
            // every part were empty, the builder would hold fewer than four characters and Remove
            // would throw ArgumentOutOfRangeException.
            sbPatient.Remove(0, 4);
            // Every column name used in the category switch must exist in
            // Aldavo.dbo.PatientDataView_TrackerSearch, since all patient conditions run against
            // that one view.
            return $" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.dbo.PatientDataView_TrackerSearch WHERE {sbPatient})";
        }

        /// <summary>
        /// Translates one non-patient filter into a condition on the CS row, dispatching on
        /// Category. Most branches return a "CS.TrackNo IN (subquery)" or EXISTS test.
        /// FaxCertSender and some record types instead return "x AND y" without outer parentheses.
        /// These still group correctly under OR connectors, because SQL evaluates AND before OR.
        /// </summary>
        private static string BuildRecordFilterPart(FilterOptionItem filterOption, SearchQuery searchQuery, SearchParameterHelper searchParameterHelper)
        {
            switch (filterOption.Category)
            {
                // Tracking numbers use ComparisonIntValue and always test equality, whatever
                // Comparison holds.
                case StandardSearchFieldTypeEnum.TrackingNumber:
                    var trackingNoParam = searchParameterHelper.AddLocalParameter(filterOption.ComparisonIntValue);
                    return $" CS.TrackNo = {trackingNoParam}";
                // SplitFrom finds records whose VCSplitLookup row names the given tracking number
                // as ParentTrackNo. It also ignores Comparison.
                case StandardSearchFieldTypeEnum.SplitFrom:
                    var splitFromParam = searchParameterHelper.AddLocalParameter(filterOption.ComparisonIntValue);
                    return $" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.dbo.VCSplitLookup WHERE ParentTrackNo = {splitFromParam})";
                case StandardSearchFieldTypeEnum.RecordType:
                    return GetRecordTypeQueryFilter(filterOption, searchParameterHelper);
                case StandardSearchFieldTypeEnum.User:
                    return GetUserQueryTypeFilter(filterOption, searchParameterHelper);
                // Group looks up SecGroupMaster by SecGroupID using the string value, then keeps
                // records linked to that group's SecGroupMasterID in VCSecGroup. Comparison is not
                // consulted.
                case StandardSearchFieldTypeEnum.Group:
                    var groupNameParam = searchParameterHelper.AddLocalParameter(filterOption.ComparisonStringValue);
                    return $" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.dbo.VCSecGroup WHERE SecGroupMasterID = (SELECT SecGroupMasterID FROM SecGroupMaster WHERE SecGroupID = {groupNameParam}))";
                // FaxInGroup adds CS.TranType = 'FCI' inside the correlated subquery, so only
                // records of the type the unified select labels 'Fax In' qualify.
                case StandardSearchFieldTypeEnum.FaxInGroup:
                    var faxGroupNameParam = searchParameterHelper.AddLocalParameter(filterOption.ComparisonStringValue);
                    return $" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.dbo.VCSecGroup WHERE SecGroupMasterID = (SELECT SecGroupMasterID FROM SecGroupMaster WHERE SecGroupID = {faxGroupNameParam}) AND CS.TranType = 'FCI')";
                // Comments and ActiveCommentType share one builder. The true flag passed for
                // ActiveCommentType makes it skip notes that have a DeletedOn value.
                case StandardSearchFieldTypeEnum.Comments:
                    return GetCommentsQueryFilter(false, filterOption, searchParameterHelper);
                // The three fax number categories differ only in the FC_FaxItems column they
                // compare: DestFaxNo, RemoteID or DID.
                case StandardSearchFieldTypeEnum.FaxOutbound:
                    return GetFaxNumberQueryFilter("DestFaxNo", filterOption, searchParameterHelper);
                case StandardSearchFieldTypeEnum.FaxInbound:
                    return GetFaxNumberQueryFilter("RemoteID", filterOption, searchParameterHelper);
                case StandardSearchFieldTypeEnum.FaxSourceNumber:
                    return GetFaxNumberQueryFilter("DID", filterOption, searchParameterHelper);
                case StandardSearchFieldTypeEnum.Team:
                    return GetTeamQueryTypeFilter(filterOption, searchParameterHelper);
                case StandardSearchFieldTypeEnum.ActiveCommentType:
                    return GetCommentsQueryFilter(true, filterOption, searchParameterHelper);
                case StandardSearchFieldTypeEnum.CustomField:
                    return GetCustomFieldQueryFilter(filterOption, searchParameterHelper);
                case StandardSearchFieldTypeEnum.PatientSystemIndexed:
                    return GetPatientSystemIndexedQueryFilter(filterOption);
                case StandardSearchFieldTypeEnum.IsIndexed:
                    return GetIndexedQueryFilter(filterOption);
                case StandardSearchFieldTypeEnum.FaxCertSender:
                    return GetFaxRemoteIdQueryFilter(filterOption, searchParameterHelper);
                case StandardSearchFieldTypeEnum.VoiceAutoRecordReceivedFrom:
                    return GetAutoRecordReceivedFromQueryFilter(filterOption, searchParameterHelper);
                case StandardSearchFieldTypeEnum.VoiceAutoRecordSentTo:
                    return GetAutoRecordSentToQueryFilter(filterOption, searchParameterHelper);
                case StandardSearchFieldTypeEnum.ExportStatus:
                    return GetExportQueryFilter(filterOption, searchParameterHelper);
                case StandardSearchFieldTypeEnum.IsSnoozed:
                    return GetSnoozedRecords(filterOption);
                case StandardSearchFieldTypeEnum.SnoozeDateTime:
                    return GetSnoozedDateRecords(filterOption, searchParameterHelper);
                case StandardSearchFieldTypeEnum.CompletedOnDateTime:
                    return GetCompletedOnDateRecords(filterOption, searchParameterHelper);
                case StandardSearchFieldTypeEnum.IsReserved:
                    return GetAssignedRecords(filterOption);
                case StandardSearchFieldTypeEnum.IsArchived:
                    return GetArchiveRecords(filterOption);
                case StandardSearchFieldTypeEnum.ReservedUser:
                    return GetAssignedToRecords(filterOption, searchParameterHelper);
                case StandardSearchFieldTypeEnum.IsUrgent:
                    return GetUrgentRecords(filterOption, searchQuery, searchParameterHelper);
                // A category without a case throws ArgumentOutOfRangeException naming the
                // category, which aborts building the whole clause.
                default:
                    throw new ArgumentOutOfRangeException(filterOption.Category.ToString(), "Unexpected filter category found");
            }
        }

        internal static string GetAdvancedSearchSelectForReporting(string sqlWhereClause, int? recordsToFetch = 10000)
        {
            // recordsToFetch defaults to 10000, and an explicit null removes the TOP limit. For
            // example, 500 yields "SELECT  TOP 500".
            var recordsToLimit = !recordsToFetch.HasValue ? string.Empty : $" TOP {recordsToFetch.Value}";

            //Used for advanced search reporting.
            return $@"SELECT {recordsToLimit}
                CS.TrackNo
                FROM [AldaVo].[dbo].[CoreTransactionDataView] CS
                WHERE (CS.TranDate BETWEEN @BeginDate and @EndDate)
                AND(
                    EXISTS(SELECT 1 FROM [AldaVo].[dbo].[VCRHA] WHERE TrackNo = CS.TrackNo AND TraceUserId = @TraceUserId)
                    OR
                    EXISTS(SELECT 1 FROM [AldaVo].[dbo].[VCSecGroup] WHERE TrackNo = CS.TrackNo AND SecGroupMasterID IN (SELECT SecGroupMasterID FROM SecGroupMembers WHERE TraceUserId = @TraceUserId))
		        )
                {sqlWhereClause};";
        }

        internal static string GetAdvancedSearchTrackerSelectStatement(string sqlWhereClause, SearchParameterHelper searchParameterHelper)
        {
            return $@"SELECT TOP 5000
                @TraceUserId as TraceUserId,
                CS.TrackNo
                FROM [AldaVo].[dbo].[CoreTransactionDataView] CS
                WHERE CS.TranDate BETWEEN @BeginDate and @EndDate
                AND (
                    EXISTS(SELECT 1 FROM [AldaVo].[dbo].[VCRHA] WHERE TrackNo = CS.TrackNo AND TraceUserId = @TraceUserId)
                    OR
                    EXISTS(SELECT 1 FROM [AldaVo].[dbo].[VCSecGroup] WHERE TrackNo = CS.TrackNo AND SecGroupMasterID IN (SELECT SecGroupMasterID FROM Aldavo.dbo.SecGroupMembers WHERE TraceUserId = @TraceUserId))
		        )
                {sqlWhereClause}";
        }

        /// <summary>
        /// Urgency is judged for the team in query.HomeTeamID, not from anything on the filter. A
        /// record is urgent when one of its custom select values matches an UrgentMapping row for
        /// that team, and the hours from CreateDate to CompletedOn (or to now, if not completed)
        /// exceed AllowedHours. Example: a record created 50 hours ago, still open, with
        /// AllowedHours 48 gives DATEDIFF 50, which is over 48, so it is urgent. A null
        /// AllowedHours becomes 2147483647, the largest int, so that mapping in practice never
        /// makes a record urgent.
        /// </summary>
        private static string GetUrgentRecords(FilterOptionItem filterOption, SearchQuery query, SearchParameterHelper searchParameterHelper)
        {
            var teamIdParam = searchParameterHelper.AddLocalParameter(query.HomeTeamID);
            switch (filterOption.Comparison)
            {
                case FilterComparableOperatorEnum.IsTrue:
                    return $@"  CS.TrackNo IN (SELECT v.TrackNo
            FROM
                UrgentMapping um
                INNER JOIN [Custom].SelectValue sv ON um.FieldID = sv.FieldID AND um.FieldValue = sv.SelectValue
                INNER JOIN aldavo v ON sv.TrackNo = v.TrackNo
                LEFT JOIN TransactionStatus ts ON v.TrackNo = ts.TrackingNumber
            WHERE
                um.TeamID = {teamIdParam}
                AND DATEDIFF(
        HOUR,
        v.CreateDate,
        ISNULL(ts.CompletedOn, getdate())
    ) > ISNULL(um.AllowedHours, 2147483647)) ";
                // IsFalse is the exact complement, NOT IN the same urgent set, so records without
                // any matching mapping count as not urgent. DATEDIFF in hours counts hour
                // boundaries crossed, so 10:59 to 11:01 counts as one hour.
                case FilterComparableOperatorEnum.IsFalse:
                    return $@"  CS.TrackNo NOT IN (SELECT v.TrackNo
            FROM
                UrgentMapping um
                INNER JOIN [Custom].SelectValue sv ON um.FieldID = sv.FieldID AND um.FieldValue = sv.SelectValue
                INNER JOIN aldavo v ON sv.TrackNo = v.TrackNo
                LEFT JOIN TransactionStatus ts ON v.TrackNo = ts.TrackingNumber
            WHERE
                um.TeamID = {teamIdParam}
                AND DATEDIFF(
        HOUR,
        v.CreateDate,
        ISNULL(ts.CompletedOn, getdate())
    ) > ISNULL(um.AllowedHours, 2147483647)) ";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Filters on TransactionStatus.CompletedOn using the day bounds of ComparisonDateValue.
        /// LessThanOrEqual, Equal and Between all use a strict '&lt;' against the end-of-day value.
        /// This differs from BuildPatientFilter, which uses '&lt;=' and BETWEEN.
        /// </summary>
        private static string GetCompletedOnDateRecords(FilterOptionItem filter, SearchParameterHelper searchParameterHelper)
        {
            var startOfDay = filter.ComparisonDateValue.GetStartOfDay();
            var startOfDayParam = searchParameterHelper.AddLocalParameter(startOfDay);
            var endOfDay = filter.ComparisonDateValue.GetEndOfDay();
            var endOfDayParam = searchParameterHelper.AddLocalParameter(endOfDay);
            switch (filter.Comparison)
            {
                case FilterComparableOperatorEnum.LessThan:
                    return $@" CS.TrackNo IN (SELECT TrackingNumber FROM Aldavo.dbo.TransactionStatus WHERE CompletedOn < {startOfDayParam})";
                case FilterComparableOperatorEnum.LessThanOrEqual:
                    return $@" CS.TrackNo IN (SELECT TrackingNumber FROM Aldavo.dbo.TransactionStatus WHERE CompletedOn < {endOfDayParam})";
                case FilterComparableOperatorEnum.Equal:
                    return $@" CS.TrackNo IN (SELECT TrackingNumber FROM Aldavo.dbo.TransactionStatus WHERE (CompletedOn >= {startOfDayParam} AND CompletedOn < {endOfDayParam}))";
                case FilterComparableOperatorEnum.GreaterThan:
                    return $@" CS.TrackNo IN (SELECT TrackingNumber FROM Aldavo.dbo.TransactionStatus WHERE CompletedOn > {endOfDayParam})";
                case FilterComparableOperatorEnum.GreaterThanOrEqual:
                    return $@" CS.TrackNo IN (SELECT TrackingNumber FROM Aldavo.dbo.TransactionStatus WHERE CompletedOn >= {startOfDayParam})";
                case FilterComparableOperatorEnum.Between:
                    var endDate = filter.ComparisonDateEndValue.GetEndOfDay();
                    var endDateParam = searchParameterHelper.AddLocalParameter(endDate);
                    return $@" CS.TrackNo IN (SELECT TrackingNumber FROM Aldavo.dbo.TransactionStatus WHERE (CompletedOn >= {startOfDayParam} AND CompletedOn < {endDateParam}))";
                // Blank means there is no TransactionStatus row with a CompletedOn value, so a
                // record with no status row at all also counts as blank.
                case FilterComparableOperatorEnum.IsBlank:
                    return $@" NOT EXISTS (SELECT 1 FROM Aldavo.dbo.TransactionStatus WHERE TrackingNumber = CS.TrackNo and CompletedOn IS NOT NULL)";
                case FilterComparableOperatorEnum.IsBlankOrEqual:
                    return $@" (NOT EXISTS (SELECT 1 FROM Aldavo.dbo.TransactionStatus WHERE TrackingNumber = CS.TrackNo and CompletedOn IS NOT NULL) OR CS.TrackNo IN (SELECT TrackingNumber FROM Aldavo.dbo.TransactionStatus WHERE (CompletedOn >= {startOfDayParam} AND CompletedOn < {endOfDayParam})))";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only Equal is supported. The one parameter is tested both as a user ID in
        /// AssignmentUsers and as a group ID in AssignmentGroups, so a record assigned to either
        /// matches. Other comparisons give an empty string.
        /// </summary>
        private static string GetAssignedToRecords(FilterOptionItem filter, SearchParameterHelper searchParameterHelper)
        {
            var assignedToParam = searchParameterHelper.AddLocalParameter(filter.ComparisonStringValue);
            if (filter.Comparison == FilterComparableOperatorEnum.Equal)
            {
                return $@"
( EXISTS (SELECT 1 FROM Aldavo.dbo.AssignmentUsers WHERE TrackingNumber = CS.TrackNo AND UserID = {assignedToParam})
OR
EXISTS (SELECT 1 FROM Aldavo.dbo.AssignmentGroups WHERE TrackingNumber = CS.TrackNo AND GroupID = {assignedToParam}))";
            }
            return string.Empty;
        }

        /// <summary>
        /// Reserved means the tracking number has any Assignments row, whether for users or for
        /// groups.
        /// </summary>
        private static string GetAssignedRecords(FilterOptionItem filter)
        {
            switch (filter.Comparison)
            {
                case FilterComparableOperatorEnum.IsTrue:
                    return $@" EXISTS (SELECT 1 FROM Aldavo.dbo.Assignments WHERE TrackingNumber = CS.TrackNo) ";
                case FilterComparableOperatorEnum.IsFalse:
                    return $@" NOT EXISTS (SELECT 1 FROM Aldavo.dbo.Assignments WHERE TrackingNumber = CS.TrackNo) ";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// IsFalse uses ArchiveStatus &lt;&gt; 1, so under SQL's three-valued logic a NULL
        /// ArchiveStatus matches neither IsTrue nor IsFalse.
        /// </summary>
        private static string GetArchiveRecords(FilterOptionItem filter)
        {
            switch (filter.Comparison)
            {
                case FilterComparableOperatorEnum.IsTrue:
                    return $@" CS.ArchiveStatus = 1 ";
                case FilterComparableOperatorEnum.IsFalse:
                    return $@" CS.ArchiveStatus <> 1 ";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Built like GetCompletedOnDateRecords but on TransactionStatus.DateSnooze, with the same
        /// day bounds and the same blank rules.
        /// </summary>
        private static string GetSnoozedDateRecords(FilterOptionItem filter, SearchParameterHelper searchParameterHelper)
        {
            var startOfDay = filter.ComparisonDateValue.GetStartOfDay();
            var startOfDayParam = searchParameterHelper.AddLocalParameter(startOfDay);
            var endOfDay = filter.ComparisonDateValue.GetEndOfDay();
            var endOfDayParam = searchParameterHelper.AddLocalParameter(endOfDay);
            switch (filter.Comparison)
            {
                case FilterComparableOperatorEnum.LessThan:
                    return $@" CS.TrackNo IN (SELECT TrackingNumber FROM Aldavo.dbo.TransactionStatus WHERE DateSnooze < {startOfDayParam})";
                case FilterComparableOperatorEnum.LessThanOrEqual:
                    return $@" CS.TrackNo IN (SELECT TrackingNumber FROM Aldavo.dbo.TransactionStatus WHERE DateSnooze < {endOfDayParam})";
                case FilterComparableOperatorEnum.Equal:
                    return $@" CS.TrackNo IN (SELECT TrackingNumber FROM Aldavo.dbo.TransactionStatus WHERE (DateSnooze >= {startOfDayParam} AND DateSnooze < {endOfDayParam}))";
                case FilterComparableOperatorEnum.GreaterThan:
                    return $@" CS.TrackNo IN (SELECT TrackingNumber FROM Aldavo.dbo.TransactionStatus WHERE DateSnooze > {endOfDayParam})";
                case FilterComparableOperatorEnum.GreaterThanOrEqual:
                    return $@" CS.TrackNo IN (SELECT TrackingNumber FROM Aldavo.dbo.TransactionStatus WHERE DateSnooze >= {startOfDayParam})";
                case FilterComparableOperatorEnum.Between:
                    var endDate = filter.ComparisonDateEndValue.GetEndOfDay();
                    var endDateParam = searchParameterHelper.AddLocalParameter(endDate);
                    return $@" CS.TrackNo IN (SELECT TrackingNumber FROM Aldavo.dbo.TransactionStatus WHERE (DateSnooze >= {startOfDayParam} AND DateSnooze < {endDateParam}))";
                case FilterComparableOperatorEnum.IsBlank:
                    return $@" NOT EXISTS (SELECT 1 FROM Aldavo.dbo.TransactionStatus WHERE TrackingNumber = CS.TrackNo and DateSnooze IS NOT NULL)";
                case FilterComparableOperatorEnum.IsBlankOrEqual:
                    return $@" (NOT EXISTS (SELECT 1 FROM Aldavo.dbo.TransactionStatus WHERE TrackingNumber = CS.TrackNo and DateSnooze IS NOT NULL) OR CS.TrackNo IN (SELECT TrackingNumber FROM Aldavo.dbo.TransactionStatus WHERE (DateSnooze >= {startOfDayParam} AND DateSnooze < {endOfDayParam})))";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Snoozed means a TransactionStatus row with IsSnoozed = 1. IsFalse is the complement, so
        /// records with no status row count as not snoozed.
        /// </summary>
        private static string GetSnoozedRecords(FilterOptionItem filter)
        {
            switch (filter.Comparison)
            {
                case FilterComparableOperatorEnum.IsTrue:
                    return $@" EXISTS (SELECT 1 FROM Aldavo.dbo.TransactionStatus WHERE TrackingNumber = CS.TrackNo and IsSnoozed = 1) ";
                case FilterComparableOperatorEnum.IsFalse:
                    return $@" NOT EXISTS (SELECT 1 FROM Aldavo.dbo.TransactionStatus WHERE TrackingNumber = CS.TrackNo and IsSnoozed = 1) ";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The string "0" is handled apart from every other value: Equal "0" keeps records with no
        /// TransferQueue row, and NotEqual "0" keeps records with any row. Other values are
        /// compared with Status, and NotEqual then needs some row whose Status differs. Example: a
        /// record with rows of status 1 and 2 matches NotEqual 1 because of the row with 2, while a
        /// record with no rows matches neither Equal nor NotEqual.
        /// </summary>
        private static string GetExportQueryFilter(FilterOptionItem filter, SearchParameterHelper searchParameterHelper)
        {
            if (filter.ComparisonStringValue != "0")
            {
                var exportStatus = searchParameterHelper.AddLocalParameter(filter.ComparisonStringValue);
                switch (filter.Comparison)
                {
                    case FilterComparableOperatorEnum.Equal:
                        return $@" EXISTS (SELECT 1 FROM Aldavo.dbo.TransferQueue WHERE TrackingNumber = CS.TrackNo and Status = {exportStatus}) ";
                    case FilterComparableOperatorEnum.NotEqual:
                        return $@" EXISTS (SELECT 1 FROM Aldavo.dbo.TransferQueue WHERE TrackingNumber = CS.TrackNo and Status <> {exportStatus}) ";
                }
            }
            else
            {
                switch (filter.Comparison)
                {
                    case FilterComparableOperatorEnum.Equal:
                        return $@" NOT EXISTS (SELECT 1 FROM Aldavo.dbo.TransferQueue WHERE TrackingNumber = CS.TrackNo) ";
                    case FilterComparableOperatorEnum.NotEqual:
                        return $@" EXISTS (SELECT 1 FROM Aldavo.dbo.TransferQueue WHERE TrackingNumber = CS.TrackNo) ";
                }
            }

            // Reached for any comparison other than Equal or NotEqual, in either branch.
            return string.Empty;
        }

        internal static string GetUnifiedSearchSelectStatement(
            string customFieldCte,
            string customFieldSelectClause,
            string customFieldJoinClause,
            bool isAscendingSort,
            string searchResultsTable = "Aldavo.dbo.Tracker_SearchResults",
            string searchResultTableSql = null,
            int? timezoneOffset = null)
        {
            var searchResultTableSqlClause = searchResultTableSql ?? string.Empty;
            // When searchResultTableSql is given, it is placed first in the batch and the
            // TraceUserId filter on r is dropped, so every row of searchResultsTable is shown.
            // With the default null, rows are limited to r.TraceUserId = @TraceUserId.
            var operationalFilter = searchResultTableSql == null ? "WHERE r.TraceUserId = @TraceUserId" : string.Empty;

            // The sort direction applies to TranDate only. TrackNo and PatientNo stay ascending as
            // tie-breakers, so records added at the same instant, and several patients on one
            // record, keep a fixed order.
            var orderByClause = isAscendingSort
                ? "vc.TranDate, r.TrackNo, p.PatientNo"
                : "vc.TranDate DESC, r.TrackNo, p.PatientNo";

            // The offset is a count of hours added to TranDate for the Added column only. For
            // example, -5 shows a 14:00 TranDate as 09:00, while the ordering and Fax Sent still
            // use the raw TranDate.
            var addedClause = timezoneOffset.HasValue
                ? $"DATEADD(hour, {timezoneOffset}, vc.TranDate) AS [Added]"
                : "vc.TranDate AS [Added]";

            // searchResultsTable is inserted as SQL text. It must be a table or source that can
            // take the alias r and exposes TrackNo, plus TraceUserId when the default filter
            // applies.
            var searchResultsTableAlias = $"{searchResultsTable} AS r ";

            // Assigned To turns the Assignments group and user counts into labels, naming the
            // single user or group where there is only one and saying Me when that user is
            // @UserID. Status tests its WHEN branches in order, so the FC-FAILED rule for FCI wins
            // over the general FCI rewrite, which strips 'FC-' and turns 'Forward - ' into
            // 'Forwarded as TN '. Only the insurance row with SequenceNumber = 1 is joined. A
            // record with several VCPatient rows appears once per patient.
            var sql = $@"
{searchResultTableSqlClause}
{customFieldCte}
SELECT
	r.TrackNo as [Tracking #],
	p.PatientNo as [Patient #],
	{addedClause},
	RHA.CalcFullName2 AS [Added By],
	t.[Description] AS [Trace Team],
	CASE
		WHEN vc.TranType = 'FCI' THEN 'Fax In'
		WHEN vc.TranType = 'FC' THEN 'Fax Out'
		WHEN vc.TranType = 'FCA' THEN 'Fax Paper'
        ELSE vc.CalcRecordTypeText
	END AS [Type],
    CASE
		WHEN am.GroupCount > 1 AND am.UserCount > 1 THEN 'Groups/Users'
		WHEN am.GroupCount > 1 AND am.UserCount = 1 THEN (SELECT TOP 1 CASE WHEN UserID = @UserID THEN 'Groups/Me' ELSE 'Groups/User' END FROM AssignmentUsers WHERE TrackingNumber = r.TrackNo )
		WHEN am.GroupCount > 1 AND am.UserCount = 0 THEN 'Groups'
		WHEN am.GroupCount = 1 AND am.UserCount > 1 THEN 'Group/Users'
		WHEN am.GroupCount = 1 AND am.UserCount = 1 THEN (SELECT TOP 1 CASE WHEN UserID = @UserID THEN 'Group/Me' ELSE 'Group/User' END FROM AssignmentUsers WHERE TrackingNumber = r.TrackNo )
		WHEN am.GroupCount = 1 AND am.UserCount = 0 THEN (SELECT GroupName FROM Aldavo.dbo.SecGroupMaster WHERE SecGroupID = (SELECT TOP 1 GroupID FROM AssignmentGroups WHERE TrackingNumber = r.TrackNo))
		WHEN am.GroupCount = 0 AND am.UserCount > 1 THEN 'Users'
		WHEN am.GroupCount = 0 AND am.UserCount = 1 THEN (SELECT
            CASE
                WHEN u.UserID = @UserID then 'Me'
                ELSE (SELECT CalcFullName2 FROM Aldavo.dbo.RHA WHERE RHA_ID = u.UserID)
            END
            FROM AssignmentUsers u WHERE u.TrackingNumber = r.TrackNo
            )
		ELSE NULL
    END  AS [Assigned To],
	pm.PatMrno AS [MRN],
	pv.PatAcctNo AS [Account #],
    CASE
        WHEN pm.PatLastName IS NOT NULL AND pm.PatFirstName IS NULL THEN pm.PatLastName
        WHEN pm.PatLastName IS NULL AND pm.PatFirstName IS NOT NULL THEN pm.PatFirstName
        WHEN pm.PatLastName IS NOT NULL AND pm.PatFirstName IS NOT NULL THEN pm.PatLastName + ', ' + pm.PatFirstName
        ELSE ''
	END AS [Patient],
	pm.PatDOB AS [DOB],
	pv.AdmitDate AS [Admitted],
	pi.InsCompName AS [Payer],
	pi.PolicyNo AS [Insurance ID],
	CASE
		WHEN vc.TranType IN ('FC', 'FCI', 'FCA') AND vc.[Status] = 'FC-READY' THEN 'Ready'
		WHEN vc.TranType IN ('FC', 'FCI', 'FCA') AND vc.[Status] = 'FC-NODTMF' THEN 'New'
		WHEN vc.TranType IN ('FCI') AND vc.[Status] = 'FC-FAILED' THEN 'Failed'
		WHEN vc.TranType IN ('FC', 'FCI', 'FCA') AND vc.[Status] = 'FC-DONE' THEN 'Complete'
		WHEN vc.TranType IN ('FC', 'FCI', 'FCA') AND vc.[Status] = 'FC-NEW' THEN 'Receiving'
		WHEN vc.TranType IN ('FC', 'FCI', 'FCA') AND (vc.[Status] = 'FC-RESEND' OR vc.[Status] = 'FC-RESENDX') THEN 'Resend Pending'
		WHEN vc.TranType IN ('FC', 'FCA') AND (vc.[Status] = 'FC-REFERENCE' OR vc.[Status] = 'FC-ARCHIVE') THEN 'Reference'
		WHEN vc.TranType IN ('FC', 'FCI', 'FCA') AND (vc.[Status] = 'FC-DONE-Incomplete' OR vc.[Status] = 'FC-CONVERTED-Incomplete') THEN 'Incomplete'
		WHEN vc.TranType IN ('FCI', 'FC', 'FCA') AND (vc.[Status] = 'FC-RECVCONVERTED-WErr' OR vc.[Status] = 'FC-CONVERTED-WErr') THEN 'Received With Errors'
		WHEN vc.TranType IN ('FCI') THEN REPLACE(REPLACE(vc.Status, 'Forward - ', 'Forwarded as TN '), 'FC-', '')
		WHEN vc.TranType IN ('FC') AND vc.[Status] = 'FC-FAILOVER' THEN 'Sending'
		WHEN vc.TranType IN ('FC', 'FCA') AND vc.[Status] = 'FC-FAILED' THEN (SELECT ISNULL((SELECT [Status] FROM [AldaVo].[dbo].[FaxStatusCodes] WHERE [FaxStatusCodeID] = (SELECT TOP 1 ISNULL([FaxStatusCodeID], 2) FROM [AldaVo].[dbo].[OutgoingFaxAttempts] WHERE TrackingNumber=r.TrackNo ORDER BY EndTime DESC )), 'Failed'))
		WHEN vc.TranType IN ('FC', 'FCA') THEN 'Sending'
	END AS [Status],
	CASE
		WHEN vc.TranType = 'FCI' THEN (SELECT ISNULL((SELECT [Description] FROM Aldavo.dbo.FC_RemoteID WHERE RTRIM(LTRIM(RemoteID)) = fx.RemoteID), fx.RemoteID))
	END AS [Fax Sender],
	CASE
		WHEN vc.TranType IN ('FC', 'FCA') THEN ISNULL(fx.DestFaxNo, fx.RemoteID)
	END AS [Fax Destination],
	CASE
		WHEN vc.TranType IN ('FC', 'FCA') THEN vc.TranDate
	END AS [Fax Sent],
    CASE
        WHEN vc.ArchiveStatus = 1
        THEN 1
        ELSE 0
    END AS [IsArchived],
	CASE
		WHEN vc.TranType = 'AV' AND vc.SubTranType = 'FF' THEN 'Face To Face'
		WHEN vc.TranType = 'AV' THEN 'On-Demand'
		WHEN vc.TranType = 'CCM' THEN 'Auto Record'
		WHEN vc.TranType = 'MC' THEN 'Anywhere'
	END AS [Call Type],
    ts.CompletedOn AS [Completed On]
    {customFieldSelectClause}
    FROM {searchResultsTableAlias}
		INNER JOIN Aldavo.dbo.AldaVo AS vc
		  ON vc.TrackNo = r.TrackNo
		INNER JOIN Aldavo.dbo.TeamMaster AS t
			ON t.Team = vc.TranTeam
		LEFT JOIN Aldavo.dbo.RHA AS RHA
			ON vc.DemRHA_ID = RHA.RHA_ID
		LEFT JOIN Aldavo.dbo.VCPatient AS p
			ON r.TrackNo = p.TrackNo
        LEFT JOIN Aldavo.dbo.HL7_PatientVisit pv
            ON p.VisitID = pv.VisitID
        LEFT JOIN Aldavo.dbo.HL7_PatientMaster pm
            ON pv.PrimaryPatID = pm.PrimaryPatID
        LEFT JOIN Aldavo.dbo.HL7_PatientInsurance pi
            ON pv.PrimaryPatID = pi.PrimaryPatID AND pv.PatAcctNo = pi.PatAcctNo AND pi.SequenceNumber = 1
        LEFT JOIN Aldavo.dbo.TransactionStatus ts
            ON r.TrackNo = ts.TrackingNumber
 	    LEFT JOIN Aldavo.dbo.FC_FaxItems AS fx
		  ON fx.TrackNo = r.TrackNo
        LEFT JOIN Aldavo.dbo.Assignments am
            ON r.TrackNo = am.TrackingNumber
        {customFieldJoinClause}
    {operationalFilter}
ORDER BY {orderByClause}";
            // In the returned text, an outgoing fax in FC-FAILED shows the FaxStatusCodes text of
            // its latest attempt by EndTime, or 'Failed' when none is found. Fax Sender resolves
            // an incoming RemoteID to its trimmed-match FC_RemoteID description and falls back to
            // the raw ID.
            return sql;
        }

        /// <summary>
        /// Both branches require the record to be linked through VCPatient to an HL7_PatientVisit:
        /// IsTrue looks for PatientDataSourceId 0 and IsFalse for 1. A record with no linked visit
        /// therefore matches neither, and one with visits of both kinds matches both.
        /// </summary>
        private static string GetPatientSystemIndexedQueryFilter(FilterOptionItem filter)
        {
            switch (filter.Comparison)
            {
                case FilterComparableOperatorEnum.IsTrue:
                    return $@" EXISTS (SELECT 1 FROM Aldavo.dbo.VCPatient vcp JOIN HL7_PatientVisit hpv ON vcp.VisitID = hpv.VisitID AND hpv.PatientDataSourceId = 0  AND vcp.TrackNo = CS.TrackNo) ";
                case FilterComparableOperatorEnum.IsFalse:
                    return $@" EXISTS (SELECT 1 FROM Aldavo.dbo.VCPatient vcp JOIN HL7_PatientVisit hpv ON vcp.VisitID = hpv.VisitID AND hpv.PatientDataSourceId = 1  AND vcp.TrackNo = CS.TrackNo) ";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Indexed means at least one VCPatient row exists for the tracking number.
        /// </summary>
        private static string GetIndexedQueryFilter(FilterOptionItem filter)
        {
            switch (filter.Comparison)
            {
                case FilterComparableOperatorEnum.IsTrue:
                    return $@" EXISTS (SELECT 1 FROM Aldavo.dbo.VCPatient WHERE TrackNo = CS.TrackNo) ";
                case FilterComparableOperatorEnum.IsFalse:
                    return $@" NOT EXISTS (SELECT 1 FROM Aldavo.dbo.VCPatient WHERE TrackNo = CS.TrackNo) ";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Compares CS.TranTeam with the string value; only Equal and NotEqual produce a condition.
        /// </summary>
        private static string GetTeamQueryTypeFilter(FilterOptionItem filter, SearchParameterHelper searchParameterHelper)
        {
            var teamName = searchParameterHelper.AddLocalParameter(filter.ComparisonStringValue);
            switch (filter.Comparison)
            {
                case FilterComparableOperatorEnum.Equal:
                    return $@" CS.TranTeam = {teamName}";
                case FilterComparableOperatorEnum.NotEqual:
                    return $@" CS.TranTeam <> {teamName}";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Compares CS.DemRHA_ID with the string value as given; only Equal and NotEqual produce a
        /// condition.
        /// </summary>
        private static string GetUserQueryTypeFilter(FilterOptionItem filter, SearchParameterHelper searchParameterHelper)
        {
            var userName = searchParameterHelper.AddLocalParameter(filter.ComparisonStringValue);
            switch (filter.Comparison)
            {
                case FilterComparableOperatorEnum.Equal:
                    return $@" CS.DemRHA_ID = {userName}";
                case FilterComparableOperatorEnum.NotEqual:
                    return $@" CS.DemRHA_ID <> {userName}";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Matches records by the DNIS of their CallCopyQueue rows, and Between means contains.
        /// NotBetween keeps records that have at least one row whose DNIS does not contain the
        /// text, so a record with one matching row and one non-matching row still qualifies. A NULL
        /// DNIS fails both the LIKE and the NOT LIKE test.
        /// </summary>
        private static string GetAutoRecordSentToQueryFilter(FilterOptionItem filter, SearchParameterHelper searchParameterHelper)
        {
            var dnisParam = searchParameterHelper.AddLocalParameter(filter.ComparisonStringValue);
            switch (filter.Comparison)
            {
                case FilterComparableOperatorEnum.Equal:
                    return $@" CS.TrackNo IN (
                                                SELECT TrackingNumber FROM Aldavo.dbo.CallCopyQueue C
                                                WHERE C.DNIS = {dnisParam})";
                case FilterComparableOperatorEnum.StartsWith:
                    return $@" CS.TrackNo IN (
                                                SELECT TrackingNumber FROM Aldavo.dbo.CallCopyQueue C
                                                WHERE C.DNIS LIKE {dnisParam} + '%')";
                case FilterComparableOperatorEnum.EndsWith:
                    return $@" CS.TrackNo IN (
                                                SELECT TrackingNumber FROM Aldavo.dbo.CallCopyQueue C
                                                WHERE C.DNIS LIKE '%' + {dnisParam})";
                case FilterComparableOperatorEnum.Between:
                    return $@" CS.TrackNo IN (
                                                SELECT TrackingNumber FROM Aldavo.dbo.CallCopyQueue C
                                                WHERE C.DNIS LIKE '%' + {dnisParam} + '%')";
                case FilterComparableOperatorEnum.NotBetween:
                    return $@" CS.TrackNo IN (
                                                SELECT TrackingNumber FROM Aldavo.dbo.CallCopyQueue C
                                                WHERE C.DNIS NOT LIKE '%' + {dnisParam} + '%')";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Same shape and rules as GetAutoRecordSentToQueryFilter, applied to the ANI column of
        /// CallCopyQueue.
        /// </summary>
        private static string GetAutoRecordReceivedFromQueryFilter(FilterOptionItem filter, SearchParameterHelper searchParameterHelper)
        {
            var aniParam = searchParameterHelper.AddLocalParameter(filter.ComparisonStringValue);
            switch (filter.Comparison)
            {
                case FilterComparableOperatorEnum.Equal:
                    return $@" CS.TrackNo IN (
                                                SELECT TrackingNumber FROM Aldavo.dbo.CallCopyQueue C
	                                            WHERE C.ANI = {aniParam})";
                case FilterComparableOperatorEnum.StartsWith:
                    return $@" CS.TrackNo IN (
                                                SELECT TrackingNumber FROM Aldavo.dbo.CallCopyQueue C
	                                            WHERE C.ANI LIKE {aniParam} + '%')";
                case FilterComparableOperatorEnum.EndsWith:
                    return $@" CS.TrackNo IN (
                                                SELECT TrackingNumber FROM Aldavo.dbo.CallCopyQueue C
	                                            WHERE C.ANI LIKE '%' + {aniParam})";
                case FilterComparableOperatorEnum.Between:
                    return $@" CS.TrackNo IN (
                                                SELECT TrackingNumber FROM Aldavo.dbo.CallCopyQueue C
	                                            WHERE C.ANI LIKE '%' + {aniParam} + '%')";
                case FilterComparableOperatorEnum.NotBetween:
                    return $@" CS.TrackNo IN (
                                                SELECT TrackingNumber FROM Aldavo.dbo.CallCopyQueue C
	                                            WHERE C.ANI NOT LIKE '%' + {aniParam} + '%')";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Dispatches on CustomFieldType. Date and DateTime share one builder, as do Dropdown and
        /// LargeList, and any other type throws ArgumentOutOfRangeException.
        /// </summary>
        private static string GetCustomFieldQueryFilter(FilterOptionItem filter, SearchParameterHelper searchParameterHelper)
        {
            switch (filter.CustomFieldType)
            {
                case FieldTypeEnum.Text:
                    return GetCustomFieldTextFilter(filter, searchParameterHelper);
                case FieldTypeEnum.Date:
                case FieldTypeEnum.DateTime:
                    return GetCustomFieldDateFilter(filter, searchParameterHelper);
                case FieldTypeEnum.Boolean:
                    return GetCustomFieldBooleanFilter(filter, searchParameterHelper);
                case FieldTypeEnum.Dropdown:
                case FieldTypeEnum.LargeList:
                    return GetCustomFieldDropdownFilter(filter, searchParameterHelper);
                case FieldTypeEnum.Number:
                    return GetCustomFieldNumberFilter(filter, searchParameterHelper);
                default:
                    throw new ArgumentOutOfRangeException(filter.CustomFieldType.ToString(), "Unexpected custom field type");
            }
        }

        /// <summary>
        /// Text custom fields live in Aldavo.Custom.TextValue, keyed by FieldID and TrackNo. The
        /// entered value passes through EscapeQuotes before it becomes a parameter, so the database
        /// compares against the escaped text. Between means contains. IsBlank means no TextValue
        /// row for the field at all, so a row holding NULL does not count as blank here.
        /// </summary>
        private static string GetCustomFieldTextFilter(FilterOptionItem filter, SearchParameterHelper searchParameterHelper)
        {
            var escapedValue = filter.ComparisonStringValue.EscapeQuotes();
            var searchTextParam = searchParameterHelper.AddLocalParameter(escapedValue);
            var fieldIdParam = searchParameterHelper.AddLocalParameter(filter.CustomFieldID);
            switch (filter.Comparison)
            {
                case FilterComparableOperatorEnum.Between:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.TextValue WHERE FieldID = {fieldIdParam} AND TextValue IS NOT NULL AND TextValue LIKE '%' + {searchTextParam} + '%')";
                case FilterComparableOperatorEnum.NotBetween:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.TextValue WHERE TextValue IS NOT NULL AND TextValue NOT LIKE '%' + {searchTextParam} + '%' AND FieldID = {fieldIdParam})";
                case FilterComparableOperatorEnum.StartsWith:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.TextValue WHERE FieldID = {fieldIdParam} AND TextValue LIKE {searchTextParam} + '%')";
                case FilterComparableOperatorEnum.EndsWith:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.TextValue WHERE TextValue IS NOT NULL AND TextValue LIKE '%' + {searchTextParam} AND FieldID = {fieldIdParam})";
                case FilterComparableOperatorEnum.Equal:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.TextValue WHERE FieldID = {fieldIdParam} AND TextValue = {searchTextParam})";
                case FilterComparableOperatorEnum.IsBlank:
                    return $@" NOT EXISTS (SELECT TrackNo FROM Aldavo.Custom.TextValue WHERE TrackNo = CS.TrackNo AND FieldID = {fieldIdParam})";
                case FilterComparableOperatorEnum.IsBlankOrEqual:
                    return $@" (NOT EXISTS (SELECT TrackNo FROM Aldavo.Custom.TextValue WHERE TrackNo = CS.TrackNo AND FieldID = {fieldIdParam}) OR CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.TextValue WHERE TextValue = {searchTextParam} AND FieldID = {fieldIdParam}))";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Uses the same day bounds as the other date filters, with a strict '&lt;' against the
        /// end-of-day value for LessThanOrEqual, Equal and Between. Unlike text fields, IsBlank
        /// here excludes only records that have a non-NULL DateValue for the field. A record whose
        /// only DateValue row for the field holds NULL therefore matches IsBlank.
        /// </summary>
        private static string GetCustomFieldDateFilter(FilterOptionItem filter, SearchParameterHelper searchParameterHelper)
        {
            var startOfDay = filter.ComparisonDateValue.GetStartOfDay();
            var startOfDayParam = searchParameterHelper.AddLocalParameter(startOfDay);
            var endOfDay = filter.ComparisonDateValue.GetEndOfDay();
            var endOfDayParam = searchParameterHelper.AddLocalParameter(endOfDay);
            var fieldIdParam = searchParameterHelper.AddLocalParameter(filter.CustomFieldID);
            switch (filter.Comparison)
            {
                case FilterComparableOperatorEnum.LessThan:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.DateValue WHERE DateValue < {startOfDayParam} AND FieldID = {fieldIdParam})";
                case FilterComparableOperatorEnum.LessThanOrEqual:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.DateValue WHERE DateValue < {endOfDayParam} AND FieldID = {fieldIdParam})";
                case FilterComparableOperatorEnum.Equal:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.DateValue WHERE DateValue >= {startOfDayParam} AND DateValue < {endOfDayParam} AND FieldID = {fieldIdParam})";
                case FilterComparableOperatorEnum.GreaterThan:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.DateValue WHERE DateValue > {endOfDayParam} AND FieldID = {fieldIdParam})";
                case FilterComparableOperatorEnum.GreaterThanOrEqual:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.DateValue WHERE DateValue >= {startOfDayParam} AND FieldID = {fieldIdParam})";
                case FilterComparableOperatorEnum.Between:
                    var endDate = filter.ComparisonDateEndValue.GetEndOfDay();
                    var endDateParam = searchParameterHelper.AddLocalParameter(endDate);
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.DateValue WHERE DateValue >= {startOfDayParam} AND DateValue < {endDateParam} AND FieldID = {fieldIdParam})";
                case FilterComparableOperatorEnum.IsBlank:
                    return $@" CS.TrackNo NOT IN (SELECT TrackNo FROM Aldavo.Custom.DateValue WHERE DateValue IS NOT NULL AND FieldID = {fieldIdParam})";
                case FilterComparableOperatorEnum.IsBlankOrEqual:
                    return $@" (CS.TrackNo NOT IN (SELECT TrackNo FROM Aldavo.Custom.DateValue WHERE DateValue IS NOT NULL AND FieldID = {fieldIdParam}) OR CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.DateValue WHERE DateValue >= {startOfDayParam} AND DateValue < {endOfDayParam} AND FieldID = {fieldIdParam}))";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// A record needs a BoolValue row for the field to match either IsTrue or IsFalse; with no
        /// row, or with a NULL value, it matches neither.
        /// </summary>
        private static string GetCustomFieldBooleanFilter(FilterOptionItem filter, SearchParameterHelper searchParameterHelper)
        {
            var fieldIdParam = searchParameterHelper.AddLocalParameter(filter.CustomFieldID);
            switch (filter.Comparison)
            {
                case FilterComparableOperatorEnum.IsTrue:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.BoolValue WHERE BoolValue = 1 AND FieldID = {fieldIdParam})";
                case FilterComparableOperatorEnum.IsFalse:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.BoolValue WHERE BoolValue = 0 AND FieldID = {fieldIdParam})";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Registers the field ID, then settles the value to compare. An empty
        /// ComparisonStringValue falls back to DisplayDetailValue, and if that is also null or
        /// empty it becomes an empty string. These assignments write back into the filter item, so
        /// the caller's filter keeps the substituted value. NotEqual needs a SelectValue row for
        /// the field with a different value, and IsBlank means no row for the field.
        /// </summary>
        private static string GetCustomFieldDropdownFilter(FilterOptionItem filter, SearchParameterHelper searchParameterHelper)
        {
            var fieldIdParam = searchParameterHelper.AddLocalParameter(filter.CustomFieldID);
            if (string.IsNullOrEmpty(filter.ComparisonStringValue))
            {
                filter.ComparisonStringValue = filter.DisplayDetailValue;
            }

            if (string.IsNullOrEmpty(filter.ComparisonStringValue))
            {
                filter.ComparisonStringValue = string.Empty;
            }

            var selectValueParam = searchParameterHelper.AddLocalParameter(filter.ComparisonStringValue);
            switch (filter.Comparison)
            {
                case FilterComparableOperatorEnum.Equal:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.SelectValue WHERE FieldID = {fieldIdParam} AND SelectValue = {selectValueParam})";
                case FilterComparableOperatorEnum.NotEqual:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.SelectValue WHERE SelectValue <> {selectValueParam} AND FieldID = {fieldIdParam})";
                case FilterComparableOperatorEnum.IsBlank:
                    return $@" NOT EXISTS (SELECT TrackNo FROM Aldavo.Custom.SelectValue WHERE TrackNo = CS.TrackNo AND FieldID = {fieldIdParam})";
                case FilterComparableOperatorEnum.IsBlankOrEqual:
                    return $@" (NOT EXISTS (SELECT TrackNo FROM Aldavo.Custom.SelectValue WHERE TrackNo = CS.TrackNo AND FieldID = {fieldIdParam}) OR CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.SelectValue WHERE SelectValue = {selectValueParam} AND FieldID = {fieldIdParam}))";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Branches on whether NumUtil.IsInteger accepts ComparisonDoubleValue. If it does, the
        /// value is converted with Convert.ToInt32 and registered as an int; that conversion rounds
        /// to the nearest integer (halves to even) and throws OverflowException outside the int
        /// range. Otherwise the double is registered as it is. The SQL is the same in both
        /// branches. Only the five ordering and equality comparisons are handled; Between, IsBlank
        /// and the rest fall through to an empty string.
        /// </summary>
        private static string GetCustomFieldNumberFilter(FilterOptionItem filter, SearchParameterHelper searchParameterHelper)
        {
            var fieldIdParam = searchParameterHelper.AddLocalParameter(filter.CustomFieldID);
            if (NumUtil.IsInteger(filter.ComparisonDoubleValue))
            {
                var value = Convert.ToInt32(filter.ComparisonDoubleValue);
                var valueParam = searchParameterHelper.AddLocalParameter(value);
                switch (filter.Comparison)
                {
                    case FilterComparableOperatorEnum.LessThan:
                        return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.NumberValue WHERE NumberValue < {valueParam} AND FieldID = {fieldIdParam})";
                    case FilterComparableOperatorEnum.LessThanOrEqual:
                        return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.NumberValue WHERE NumberValue <= {valueParam} AND FieldID = {fieldIdParam})";
                    case FilterComparableOperatorEnum.Equal:
                        return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.NumberValue WHERE NumberValue = {valueParam} AND FieldID = {fieldIdParam})";
                    case FilterComparableOperatorEnum.GreaterThan:
                        return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.NumberValue WHERE NumberValue > {valueParam} AND FieldID = {fieldIdParam})";
                    case FilterComparableOperatorEnum.GreaterThanOrEqual:
                        return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.NumberValue WHERE NumberValue >= {valueParam} AND FieldID = {fieldIdParam})";
                }
            }
            else
            {
                var valueParam = searchParameterHelper.AddLocalParameter(filter.ComparisonDoubleValue);
                switch (filter.Comparison)
                {
                    case FilterComparableOperatorEnum.LessThan:
                        return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.NumberValue WHERE NumberValue < {valueParam} AND FieldID = {fieldIdParam})";
                    case FilterComparableOperatorEnum.LessThanOrEqual:
                        return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.NumberValue WHERE NumberValue <= {valueParam} AND FieldID = {fieldIdParam})";
                    case FilterComparableOperatorEnum.Equal:
                        return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.NumberValue WHERE NumberValue = {valueParam} AND FieldID = {fieldIdParam})";
                    case FilterComparableOperatorEnum.GreaterThan:
                        return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.NumberValue WHERE NumberValue > {valueParam} AND FieldID = {fieldIdParam})";
                    case FilterComparableOperatorEnum.GreaterThanOrEqual:
                        return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.Custom.NumberValue WHERE NumberValue >= {valueParam} AND FieldID = {fieldIdParam})";
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Searches note text in VCNotes. Between means contains, and NotBetween keeps records with
        /// at least one note that does not contain the text. Equal is a LIKE with no added
        /// wildcards, so a % or _ typed by the user still acts as a wildcard. With
        /// isFilteringDeletedItems set, notes with a DeletedOn value are ignored.
        /// </summary>
        private static string GetCommentsQueryFilter(bool isFilteringDeletedItems, FilterOptionItem filter, SearchParameterHelper searchParameterHelper)
        {
            var filterDeletedItems = isFilteringDeletedItems ? "DeletedOn is null AND " : string.Empty;
            var escapedValue = filter.ComparisonStringValue.EscapeQuotes();
            var comparisonStringValueParam = searchParameterHelper.AddLocalParameter(escapedValue);
            switch (filter.Comparison)
            {
                case FilterComparableOperatorEnum.StartsWith:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.dbo.VCNotes WHERE {filterDeletedItems} Note LIKE {comparisonStringValueParam} + '%')";
                case FilterComparableOperatorEnum.EndsWith:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.dbo.VCNotes WHERE {filterDeletedItems} Note LIKE '%' + {comparisonStringValueParam})";
                case FilterComparableOperatorEnum.Between:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.dbo.VCNotes WHERE {filterDeletedItems} Note LIKE '%' + {comparisonStringValueParam} + '%')";
                case FilterComparableOperatorEnum.NotBetween:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.dbo.VCNotes WHERE {filterDeletedItems} Note NOT LIKE '%' + {comparisonStringValueParam} + '%')";
                case FilterComparableOperatorEnum.Equal:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM Aldavo.dbo.VCNotes WHERE {filterDeletedItems} Note LIKE {comparisonStringValueParam})";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// fieldName is inserted into the SQL as a column name, so callers pass an FC_FaxItems
        /// column; BuildRecordFilterPart uses DestFaxNo, RemoteID and DID. Stored values are
        /// trimmed on both sides before each comparison, so ' 12345 ' equals '12345'. Blank means
        /// empty after trimming, or NULL.
        /// </summary>
        private static string GetFaxNumberQueryFilter(string fieldName, FilterOptionItem filter, SearchParameterHelper searchParameterHelper)
        {
            var escapedValue = filter.ComparisonStringValue.EscapeQuotes();
            var comparisonStringValueParam = searchParameterHelper.AddLocalParameter(escapedValue);
            switch (filter.Comparison)
            {
                case FilterComparableOperatorEnum.StartsWith:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM AldaVo.dbo.FC_FaxItems WHERE LTRIM(RTRIM({fieldName})) LIKE {comparisonStringValueParam} + '%')";
                case FilterComparableOperatorEnum.EndsWith:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM AldaVo.dbo.FC_FaxItems WHERE LTRIM(RTRIM({fieldName})) LIKE '%' + {comparisonStringValueParam})";
                case FilterComparableOperatorEnum.Equal:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM AldaVo.dbo.FC_FaxItems WHERE LTRIM(RTRIM({fieldName})) = {comparisonStringValueParam})";
                case FilterComparableOperatorEnum.Between:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM AldaVo.dbo.FC_FaxItems WHERE LTRIM(RTRIM({fieldName})) LIKE '%' + {comparisonStringValueParam} + '%')";
                case FilterComparableOperatorEnum.NotBetween:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM AldaVo.dbo.FC_FaxItems WHERE LTRIM(RTRIM({fieldName})) NOT LIKE '%' + {comparisonStringValueParam} + '%')";
                case FilterComparableOperatorEnum.IsBlank:
                    return $@" CS.TrackNo IN (SELECT TrackNo FROM AldaVo.dbo.FC_FaxItems WHERE LTRIM(RTRIM({fieldName})) = '' OR {fieldName} IS NULL)";
                case FilterComparableOperatorEnum.IsBlankOrEqual:
                    return $@" (CS.TrackNo IN (SELECT TrackNo FROM AldaVo.dbo.FC_FaxItems WHERE LTRIM(RTRIM({fieldName})) = '' OR {fieldName} IS NULL OR LTRIM(RTRIM({fieldName})) = {comparisonStringValueParam}))";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Matches incoming faxes by the FC_RemoteID description of their sender, joined through
        /// CalcRemoteID, comparing after trimming. Each condition begins with CS.TranType = 'FCI'.
        /// Apart from IsBlankOrEqual, it is not wrapped in parentheses, and it still groups
        /// correctly under the OR connectors of RecordFilterWhere because SQL evaluates AND first.
        /// </summary>
        private static string GetFaxRemoteIdQueryFilter(FilterOptionItem filter, SearchParameterHelper searchParameterHelper)
        {
            var escapedValue = filter.ComparisonStringValue.EscapeQuotes();
            var comparisonStringValueParam = searchParameterHelper.AddLocalParameter(escapedValue);
            switch (filter.Comparison)
            {
                case FilterComparableOperatorEnum.StartsWith:
                    return $@" CS.TranType = 'FCI' AND CS.TrackNo IN (SELECT TrackNo FROM AldaVo.dbo.FC_FaxItems FI INNER JOIN FC_RemoteID RD ON FI.CalcRemoteID=RD.CalcRemoteID WHERE LTRIM(RTRIM(RD.Description)) LIKE {comparisonStringValueParam} + '%')";
                case FilterComparableOperatorEnum.EndsWith:
                    return $@" CS.TranType = 'FCI' AND CS.TrackNo IN (SELECT TrackNo FROM AldaVo.dbo.FC_FaxItems FI INNER JOIN FC_RemoteID RD ON FI.CalcRemoteID=RD.CalcRemoteID WHERE LTRIM(RTRIM(RD.Description)) LIKE '%' + {comparisonStringValueParam})";
                case FilterComparableOperatorEnum.Equal:
                    return $@" CS.TranType = 'FCI' AND CS.TrackNo IN (SELECT TrackNo FROM AldaVo.dbo.FC_FaxItems FI INNER JOIN FC_RemoteID RD ON FI.CalcRemoteID=RD.CalcRemoteID WHERE LTRIM(RTRIM(RD.Description)) = {comparisonStringValueParam})";
                case FilterComparableOperatorEnum.NotEqual:
                    return $@" CS.TranType = 'FCI' AND CS.TrackNo IN (SELECT TrackNo FROM AldaVo.dbo.FC_FaxItems FI INNER JOIN FC_RemoteID RD ON FI.CalcRemoteID=RD.CalcRemoteID WHERE LTRIM(RTRIM(RD.Description)) <> {comparisonStringValueParam})";
                case FilterComparableOperatorEnum.Between:
                    return $@" CS.TranType = 'FCI' AND CS.TrackNo IN (SELECT TrackNo FROM AldaVo.dbo.FC_FaxItems FI INNER JOIN FC_RemoteID RD ON FI.CalcRemoteID=RD.CalcRemoteID WHERE LTRIM(RTRIM(RD.Description)) LIKE '%' + {comparisonStringValueParam} + '%')";
                case FilterComparableOperatorEnum.NotBetween:
                    return $@" CS.TranType = 'FCI' AND CS.TrackNo IN (SELECT TrackNo FROM AldaVo.dbo.FC_FaxItems FI INNER JOIN FC_RemoteID RD ON FI.CalcRemoteID=RD.CalcRemoteID WHERE LTRIM(RTRIM(RD.Description)) NOT LIKE '%' + {comparisonStringValueParam} + '%')";
                case FilterComparableOperatorEnum.IsBlank:
                    return $@" CS.TranType = 'FCI' AND CS.TrackNo IN (SELECT TrackNo FROM AldaVo.dbo.FC_FaxItems FI INNER JOIN FC_RemoteID RD ON FI.CalcRemoteID=RD.CalcRemoteID WHERE LTRIM(RTRIM(RD.Description)) = '' OR RD.Description IS NULL)";
                case FilterComparableOperatorEnum.IsBlankOrEqual:
                    return $@" (CS.TranType = 'FCI' AND CS.TrackNo IN (SELECT TrackNo FROM AldaVo.dbo.FC_FaxItems FI INNER JOIN FC_RemoteID RD ON FI.CalcRemoteID=RD.CalcRemoteID WHERE LTRIM(RTRIM(RD.Description)) = '' OR RD.Description IS NULL OR LTRIM(RTRIM(RD.Description)) = {comparisonStringValueParam}))";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Enum.Parse accepts a member name or a numeric string. It throws ArgumentException for
        /// anything else and ArgumentNullException for null. In every branch, Equal keeps the named
        /// type and any other comparison is treated as not equal.
        /// </summary>
        private static string GetRecordTypeQueryFilter(FilterOptionItem filter, SearchParameterHelper searchParameterHelper)
        {
            var filterType = (RecordTypeEnum)Enum.Parse(typeof(RecordTypeEnum), filter.ComparisonStringValue);
            string recordTypeFilter;
            if (filterType == RecordTypeEnum.All)
            {
                // All with Equal adds the always-true 1=1 and leaves the results unfiltered; with
                // any other comparison, 1=2 excludes every record.
                recordTypeFilter = filter.Comparison == FilterComparableOperatorEnum.Equal ? " 1=1" : " 1=2";
            }
            else if (filterType == RecordTypeEnum.FaxFailed)
            {
                // FaxFailed, FaxInDoneOnly and FaxInNewOnly each fix one status, and negation
                // flips only the status test. For example, NotEqual with FaxInDoneOnly still
                // requires TranType 'FCI' and keeps FCI records whose Status is not 'FC-DONE'.
                // FaxFailed selects by CS.TWSGApp = 'FX' instead of TranType.
                var joiner = filter.Comparison == FilterComparableOperatorEnum.Equal ? "=" : "<>";
                recordTypeFilter = $" CS.TWSGApp = 'FX' AND CS.[Status] {joiner} 'FC-FAILED'";
            }
            else if (filterType == RecordTypeEnum.FaxInDoneOnly)
            {
                var joiner = filter.Comparison == FilterComparableOperatorEnum.Equal ? "=" : "<>";
                recordTypeFilter = $" CS.TranType = 'FCI' AND CS.[Status] {joiner} 'FC-DONE'";
            }
            else if (filterType == RecordTypeEnum.FaxInNewOnly)
            {
                var joiner = filter.Comparison == FilterComparableOperatorEnum.Equal ? "=" : "<>";
                recordTypeFilter = $" CS.TranType = 'FCI' AND CS.[Status] {joiner} 'FC-NODTMF'";
            }
            else
            {
                // The remaining types compare the enum's integer value, passed as a parameter,
                // with a computed column. For example, a type whose value is 7 becomes
                // "CS.CalcItemType = p", with p holding 7.
                var operatorSql = filter.Comparison == FilterComparableOperatorEnum.Equal ? "=" : "<>";
                var enumParam = searchParameterHelper.AddLocalParameter((int)filterType);
                var fieldAccessor = "CS.CalcItemType";
                // These four types are compared against CS.CalcItemGrouping instead. Another type
                // that should match by grouping needs a case here, or it is compared with
                // CalcItemType.
                switch (filterType)
                {
                    case RecordTypeEnum.FaxCertAll:
                    case RecordTypeEnum.Transcript:
                    case RecordTypeEnum.AllVoiceRecordings:
                    case RecordTypeEnum.PatientFormRequests:
                        fieldAccessor = "CS.CalcItemGrouping";
                        break;
                }

                recordTypeFilter = $" {fieldAccessor} {operatorSql} {enumParam}";
            }

            return recordTypeFilter;
        }
    }
}
