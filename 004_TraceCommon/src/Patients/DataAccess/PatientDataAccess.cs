/*
 * Reads and writes patient visit records in SQL Server through Dapper, mostly by calling stored
 * procedures, with one inline query for quick index matching. Static methods take a raw connection
 * string and sanitize it on every call. Instance methods reuse the string the constructor
 * sanitized once. Each method opens its own short-lived SqlConnection and disposes it before
 * returning. Both Create overloads index a visit and write custom field values in one transaction,
 * raise an event action for each stored value, and roll everything back on any failure. Lookups
 * return typed DataSet rows, mapped items, lists, or an IsValid=false placeholder, depending on
 * the method.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Trace.Common.CustomFields;
using Trace.Common.EventActions;
using Trace.Common.Patients.Models;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Common.Patients.DataAccess
{
    /// <summary>
    /// Class definition for PatientDataAccess
    /// </summary>
    public class PatientDataAccess
    {
        /// <summary>
        /// Member variable for connection string
        /// </summary>
        private string ConnectionString { get; }

        /// <summary>
        /// Base constructor sanitizes connection string
        /// </summary>
        /// <param name="connectionString">database connection string</param>
        public PatientDataAccess(string connectionString)
        {
            // Because the string is sanitized once here, every instance method can pass
            // ConnectionString straight to a new SqlConnection. The static methods below repeat
            // this step on each call because they have no instance to draw on.
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        /// <summary>
        /// Static version that uses a datatable reader
        /// </summary>
        /// <param name="hl7VisitId">HL7 visit id</param>
        /// <param name="connectionString">connection string</param>
        /// <returns>dataset containing row of data(if found)</returns>
        public static PatientDataSet.PatientsRow GetPatientByHL7VisitID(int hl7VisitId, string connectionString)
        {
            // Dapper's ExecuteReader opens the closed connection itself. The nested usings dispose
            // the typed table, the loader table, the reader and the connection, in that order,
            // when the block ends.
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            using (var reader = conn.ExecuteReader("Patients_GetDataByHL7VisitID", new { HL7_VisitID = hl7VisitId }, commandType: CommandType.StoredProcedure))
            using (var dataTableLoader = new DataTable())
            using (var dataSet = new PatientDataSet.PatientsDataTable())
            {
                // The reader is first loaded into an untyped DataTable, so it takes whatever
                // columns the procedure returns. Merge then copies those rows into the typed
                // PatientsDataTable, matching columns by name.
                dataTableLoader.Load(reader);
                dataSet.Merge(dataTableLoader);
                // When the procedure yields several rows only the first is returned. Zero rows
                // gives null, so callers must check before reading any column.
                return dataSet.Count > 0 ? dataSet[0] : null;
            }
        }

        /// <summary>
        /// Static version supplied for backwards compatibility
        /// </summary>
        /// <param name="visitId">visit id</param>
        /// <param name="connectionString">connection string</param>
        /// <returns>one row of patientdata</returns>
        public static PatientDataSet.PatientsRow GetPatientByVisitID(int visitId, string connectionString)
        {
            // Follows the same load-and-merge path as GetPatientByHL7VisitID, keyed by the local
            // visit id and using a different procedure. The result is the first merged row, or
            // null when nothing matched.
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            using (var reader = conn.ExecuteReader("Patients_GetDataByVisitID", new { VisitID = visitId }, commandType: CommandType.StoredProcedure))
            using (var dataTableLoader = new DataTable())
            using (var dataSet = new PatientDataSet.PatientsDataTable())
            {
                dataTableLoader.Load(reader);
                dataSet.Merge(dataTableLoader);
                return dataSet.Count > 0 ? dataSet[0] : null;
            }
        }

        /// <summary>
        /// Instanceless version using connection string supplied for backwards compatibility
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <param name="patientNumber"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static string GetPatientNote(int trackingNumber, int patientNumber, string connectionString)
        {
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            {
                // Query buffers all rows, then SingleOrDefault picks the result. No note returned
                // gives null, one row gives that string, and two or more rows throw
                // InvalidOperationException.
                return conn.Query<string>("VCNotes_GetNoteForPatient", new { VCTrkNo = trackingNumber, VCPatNo = patientNumber }, commandType: CommandType.StoredProcedure).SingleOrDefault();
            }
        }

        /// <summary>
        /// Instanceless version using connection string supplied for backwards compatibility
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <param name="patientNumber"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static PatientDataSet.PatientIdsRow GetPatientVisitIds(int trackingNumber, int patientNumber, string connectionString)
        {
            // Uses the same procedure and parameter names as TryGetPatientVisit, but loads the
            // result into the typed PatientIdsDataTable instead of dynamic rows.
            using (var conn = new SqlConnection(connectionString.SanitizeConnectionString()))
            using (var reader = conn.ExecuteReader("Patients_GetVisitIDs", new { VCTrkNo = trackingNumber, VCPatNo = patientNumber }, commandType: CommandType.StoredProcedure))
            using (var dataTableLoader = new DataTable())
            using (var dataSet = new PatientDataSet.PatientIdsDataTable())
            {
                dataTableLoader.Load(reader);
                dataSet.Merge(dataTableLoader);

                // A found visit returns the first merged row, with both id columns exactly as the
                // procedure supplied them.
                if (dataSet.Count > 0)
                {
                    return dataSet[0];
                }

                // When nothing matches, a new row is built from the table's schema but never added
                // to it, and both ids are marked null explicitly. Callers therefore always get a
                // row back and must test the null state of the id columns, not the row reference.
                var row = dataSet.NewPatientIdsRow();
                row.SetHL7_VisitIDNull();
                row.SetVisitIDNull();
                return row;
            }
        }

        /// <summary>
        /// Copies indexing information from source patient to target patient
        /// </summary>
        /// <param name="sourceTrackingNumber"></param>
        /// <param name="sourcePatientNumber"></param>
        /// <param name="trackingNumber"></param>
        public void CopyIndexing(int sourceTrackingNumber, int sourcePatientNumber, int trackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // A single procedure call with no transaction. The target is identified only by
                // tracking number, and no target patient number is passed.
                conn.Execute("Patients_CopyIndexing", new
                {
                    sourceTn = sourceTrackingNumber,
                    sourcePn = sourcePatientNumber,
                    tn = trackingNumber
                }, commandType: CommandType.StoredProcedure);
            }
        }

        #region Create

        /// <summary>
        /// Create patient from source credentials - indexes either as hl7 or local
        /// </summary>
        /// <param name="hl7VisitId">hl7 visit id</param>
        /// <param name="visitId">visit id</param>
        /// <param name="trackingNumber">tracking number</param>
        /// <param name="patientNumber">patient number</param>
        /// <param name="userId">user id</param>
        /// <param name="applicationId">application id</param>
        /// <param name="entries">custom field entries</param>
        public void Create(int? visitId, int? hl7VisitId, int trackingNumber, int patientNumber, string userId, ApplicationEnum? applicationId, Collection<CustomFieldEntry> entries)
        {
            // The engine is built from the same connection string and is never given the
            // transaction object. Its notifications are raised one by one as each field is
            // written, all before the final commit.
            var actions = new EventActionEngine(ConnectionString);

            using (var conn = new SqlConnection(ConnectionString))
            {
                // BeginTransaction needs an open connection, so the connection is opened
                // explicitly here rather than left to Dapper.
                conn.Open();
                using (var transaction = conn.BeginTransaction())
                {
                    try
                    {
                        // Indexing runs first, inside the transaction, with whichever visit ids
                        // the caller supplied. Convert.ToInt16 turns a null applicationId into 0,
                        // so a missing application is sent as zero.
                        conn.Execute("IndexToVisit",
                            new
                            {
                                HL7_VisitID = hl7VisitId,
                                visitId,
                                vctrkno = trackingNumber,
                                vcpatno = patientNumber,
                                userId,
                                vcAppID = Convert.ToInt16(applicationId)
                            },
                            transaction: transaction,
                            commandType: CommandType.StoredProcedure);
                        // A null entries collection means only the indexing is stored. Blank
                        // entries are skipped, so they neither write a value nor raise a change
                        // event.
                        if (entries != null)
                        {
                            foreach (var entry in entries)
                            {
                                // The blank check comes before the switch. A blank entry of an
                                // unrecognized field type is therefore skipped quietly and never
                                // reaches the default throw.
                                if (entry.IsFieldBlank == false)
                                {
                                    // Every field type writes through the same
                                    // Custom.SetFieldValue procedure and differs only in its type
                                    // code and which Value parameter carries the data. Text uses T
                                    // with ValueString, Dropdown uses S and LargeList uses L with
                                    // the dropdown value, both date kinds share D with ValueDate,
                                    // Boolean uses B with ValueBool, and Number uses N with
                                    // ValueNumeric.
                                    switch (entry.FieldType)
                                    {
                                        case FieldTypeEnum.Text:
                                            // Every command inside the transaction passes
                                            // transaction explicitly. SqlClient refuses to run a
                                            // command on a connection with a pending local
                                            // transaction unless the command is enlisted in that
                                            // transaction.
                                            conn.Execute("Custom.SetFieldValue", new
                                            {
                                                vctrkno = trackingNumber,
                                                vcpatno = patientNumber,
                                                CustomFieldID = entry.FieldID,
                                                valueType = 'T',
                                                ValueString = entry.SavedTextValue,
                                                vcuserid = userId
                                            }, transaction: transaction, commandType: CommandType.StoredProcedure);
                                            // The change event is raised with the value as text
                                            // and a null last argument, right after its write
                                            // succeeds. If the write throws, no event is raised
                                            // for that entry, and events already raised for
                                            // earlier entries are not withdrawn by the rollback
                                            // here.
                                            actions.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedTextValue, null);
                                            break;

                                        case FieldTypeEnum.Date:
                                        // Date and DateTime fall through to a single case, so both
                                        // are stored with the D code in ValueDate and are
                                        // indistinguishable in this call.
                                        case FieldTypeEnum.DateTime:
                                            conn.Execute("Custom.SetFieldValue", new
                                            {
                                                vctrkno = trackingNumber,
                                                vcpatno = patientNumber,
                                                CustomFieldID = entry.FieldID,
                                                valueType = 'D',
                                                ValueDate = entry.SavedDateValue,
                                                vcuserid = userId
                                            }, transaction: transaction, commandType: CommandType.StoredProcedure);
                                            actions.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedDateValue.ToString(), null);
                                            break;

                                        // The boolean goes to the procedure as a typed value, but
                                        // reaches the event engine as text through ToString, as
                                        // the date and numeric values also do.
                                        case FieldTypeEnum.Boolean:
                                            conn.Execute("Custom.SetFieldValue", new
                                            {
                                                vctrkno = trackingNumber,
                                                vcpatno = patientNumber,
                                                CustomFieldID = entry.FieldID,
                                                valueType = 'B',
                                                ValueBool = entry.SavedBoolValue,
                                                vcuserid = userId
                                            }, transaction: transaction, commandType: CommandType.StoredProcedure);
                                            actions.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedBoolValue.ToString(), null);
                                            break;

                                        case FieldTypeEnum.Dropdown:
                                            // Dropdown stores SavedDropDownValue rather than
                                            // SavedTextValue, under the S code.
                                            conn.Execute("Custom.SetFieldValue", new
                                            {
                                                vctrkno = trackingNumber,
                                                vcpatno = patientNumber,
                                                CustomFieldID = entry.FieldID,
                                                valueType = 'S',
                                                ValueString = entry.SavedDropDownValue,
                                                vcuserid = userId
                                            }, transaction: transaction, commandType: CommandType.StoredProcedure);
                                            actions.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedDropDownValue, null);
                                            break;

                                        case FieldTypeEnum.LargeList:
                                            // LargeList also reads SavedDropDownValue. Only the L
                                            // type code sets it apart from Dropdown in the stored
                                            // call.
                                            conn.Execute("Custom.SetFieldValue", new
                                            {
                                                vctrkno = trackingNumber,
                                                vcpatno = patientNumber,
                                                CustomFieldID = entry.FieldID,
                                                valueType = 'L',
                                                ValueString = entry.SavedDropDownValue,
                                                vcuserid = userId
                                            }, transaction: transaction, commandType: CommandType.StoredProcedure);
                                            actions.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedDropDownValue, null);
                                            break;

                                        case FieldTypeEnum.Number:
                                            // Numbers travel in ValueNumeric. The anonymous object
                                            // carries only the properties listed, so the other
                                            // Value parameters are simply absent from this call.
                                            conn.Execute("Custom.SetFieldValue", new
                                            {
                                                vctrkno = trackingNumber,
                                                vcpatno = patientNumber,
                                                CustomFieldID = entry.FieldID,
                                                valueType = 'N',
                                                ValueNumeric = entry.SavedNumberValue,
                                                vcuserid = userId
                                            }, transaction: transaction, commandType: CommandType.StoredProcedure);
                                            actions.CustomFieldValueChanged(trackingNumber, patientNumber, entry.FieldID, entry.SavedNumberValue.ToString(), null);
                                            break;

                                        default:
                                            // An unlisted field type aborts the whole operation.
                                            // The exception is caught below, the indexing and any
                                            // values already written are rolled back, and the
                                            // caller sees this message as the inner exception of
                                            // the wrapped one.
                                            throw new System.InvalidOperationException("Custom field not recognized");
                                    }
                                }
                            }
                        }
                        // Reached only after indexing and every non-blank entry have succeeded, so
                        // the visit and its custom values become visible together.
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Any failure, including the unrecognized-type exception above, rolls back
                        // and is rethrown wrapped with the tracking number. For tracking number 42
                        // the message reads "Error in creating/indexing patient for tracking
                        // number: 42", and the original exception is kept as InnerException.
                        transaction.Rollback();
                        throw new InvalidOperationException("Error in creating/indexing patient for tracking number: " + trackingNumber, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Create patient
        /// </summary>
        /// <param name="patient">patient object</param>
        /// <returns>new visit id</returns>
        /// <exception cref="InvalidOperationException"></exception>
        public int Create(CreatePatientDataItem patient)
        {
            // Declared outside the try so it can be returned after the using blocks. It is always
            // assigned on the path that reaches the return, because the catch always rethrows.
            int newVisitId;

            // As in the other Create, notifications come from an engine that holds only the
            // connection string, and they fire during the transaction before commit.
            var actions = new EventActionEngine(ConnectionString);

            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                using (var transaction = conn.BeginTransaction())
                {
                    try
                    {
                        // DynamicParameters is used instead of an anonymous object because
                        // NewVisitID is an output parameter that must be read back after the call.
                        // String fields are sent as AnsiString, which maps to varchar rather than
                        // nvarchar.
                        var parameters = new DynamicParameters();
                        parameters.Add("NewLastName", patient.patientLastName, DbType.AnsiString, ParameterDirection.Input);
                        parameters.Add("NewFirstName", patient.patientFirstName, DbType.AnsiString, ParameterDirection.Input);
                        parameters.Add("NewAccountNo", patient.accountNumber, DbType.AnsiString, ParameterDirection.Input);
                        parameters.Add("NewMRNo", patient.medicalRecordNumber, DbType.AnsiString, ParameterDirection.Input);
                        parameters.Add("NewDOB", patient.patientDob, DbType.DateTime, ParameterDirection.Input);
                        parameters.Add("NewPolicyNo", patient.insuranceId, DbType.AnsiString, ParameterDirection.Input);
                        parameters.Add("NewInsCompName", patient.insurancePayer, DbType.AnsiString, ParameterDirection.Input);
                        parameters.Add("NewAdmitDate", patient.admitDate, DbType.DateTime, ParameterDirection.Input);
                        // Only a type and a direction are given. The procedure fills this
                        // parameter with the id of the inserted visit.
                        parameters.Add("NewVisitID", dbType: DbType.Int32, direction: ParameterDirection.Output);
                        parameters.Add("UserID", patient.userId, DbType.AnsiString, ParameterDirection.Input);

                        conn.Execute("InsertPatientData", parameters, transaction: transaction, commandType: CommandType.StoredProcedure);
                        // The output can be read only after Execute has returned. The new id then
                        // indexes the visit in the same transaction, so a later failure also
                        // undoes the insert.
                        newVisitId = parameters.Get<int>("NewVisitID");

                        // HL7_VisitID is cast to int? so the anonymous property has a type and is
                        // sent as a database null. The visit is therefore indexed only by the
                        // freshly created local id.
                        conn.Execute("IndexToVisit",
                            new
                            {
                                HL7_VisitID = (int?)null,
                                visitId = newVisitId,
                                vctrkno = patient.trackingNumber,
                                vcpatno = patient.patientNumber,
                                userId = patient.userId,
                                vcAppID = Convert.ToInt16(patient.applicationId)
                            },
                            transaction: transaction,
                            commandType: CommandType.StoredProcedure);

                        // This custom-field loop repeats the one in the other Create overload case
                        // for case. It takes the tracking number, patient number and user id from
                        // the patient item instead of from separate arguments.
                        if (patient.customFieldData != null)
                        {
                            foreach (var entry in patient.customFieldData)
                            {
                                // As in the other overload, blank entries are skipped before the
                                // type switch, so they write nothing and raise no event.
                                if (entry.IsFieldBlank == false)
                                {
                                    switch (entry.FieldType)
                                    {
                                        case FieldTypeEnum.Text:
                                            conn.Execute("Custom.SetFieldValue", new
                                            {
                                                vctrkno = patient.trackingNumber,
                                                vcpatno = patient.patientNumber,
                                                CustomFieldID = entry.FieldID,
                                                valueType = 'T',
                                                ValueString = entry.SavedTextValue,
                                                vcuserid = patient.userId
                                            }, transaction: transaction, commandType: CommandType.StoredProcedure);
                                            actions.CustomFieldValueChanged(patient.trackingNumber, patient.patientNumber, entry.FieldID,
                                                entry.SavedTextValue, null);
                                            break;

                                        case FieldTypeEnum.Date:
                                        case FieldTypeEnum.DateTime:
                                            conn.Execute("Custom.SetFieldValue", new
                                            {
                                                vctrkno = patient.trackingNumber,
                                                vcpatno = patient.patientNumber,
                                                CustomFieldID = entry.FieldID,
                                                valueType = 'D',
                                                ValueDate = entry.SavedDateValue,
                                                vcuserid = patient.userId
                                            }, transaction: transaction, commandType: CommandType.StoredProcedure);
                                            actions.CustomFieldValueChanged(patient.trackingNumber, patient.patientNumber, entry.FieldID,
                                                entry.SavedDateValue.ToString(), null);
                                            break;

                                        case FieldTypeEnum.Boolean:
                                            conn.Execute("Custom.SetFieldValue", new
                                            {
                                                vctrkno = patient.trackingNumber,
                                                vcpatno = patient.patientNumber,
                                                CustomFieldID = entry.FieldID,
                                                valueType = 'B',
                                                ValueBool = entry.SavedBoolValue,
                                                vcuserid = patient.userId
                                            }, transaction: transaction, commandType: CommandType.StoredProcedure);
                                            actions.CustomFieldValueChanged(patient.trackingNumber, patient.patientNumber, entry.FieldID,
                                                entry.SavedBoolValue.ToString(), null);
                                            break;

                                        case FieldTypeEnum.Dropdown:
                                            conn.Execute("Custom.SetFieldValue", new
                                            {
                                                vctrkno = patient.trackingNumber,
                                                vcpatno = patient.patientNumber,
                                                CustomFieldID = entry.FieldID,
                                                valueType = 'S',
                                                ValueString = entry.SavedDropDownValue,
                                                vcuserid = patient.userId
                                            }, transaction: transaction, commandType: CommandType.StoredProcedure);
                                            actions.CustomFieldValueChanged(patient.trackingNumber, patient.patientNumber, entry.FieldID,
                                                entry.SavedDropDownValue, null);
                                            break;

                                        case FieldTypeEnum.LargeList:
                                            conn.Execute("Custom.SetFieldValue", new
                                            {
                                                vctrkno = patient.trackingNumber,
                                                vcpatno = patient.patientNumber,
                                                CustomFieldID = entry.FieldID,
                                                valueType = 'L',
                                                ValueString = entry.SavedDropDownValue,
                                                vcuserid = patient.userId
                                            }, transaction: transaction, commandType: CommandType.StoredProcedure);
                                            actions.CustomFieldValueChanged(patient.trackingNumber, patient.patientNumber, entry.FieldID,
                                                entry.SavedDropDownValue, null);
                                            break;

                                        case FieldTypeEnum.Number:
                                            conn.Execute("Custom.SetFieldValue", new
                                            {
                                                vctrkno = patient.trackingNumber,
                                                vcpatno = patient.patientNumber,
                                                CustomFieldID = entry.FieldID,
                                                valueType = 'N',
                                                ValueNumeric = entry.SavedNumberValue,
                                                vcuserid = patient.userId
                                            }, transaction: transaction, commandType: CommandType.StoredProcedure);
                                            actions.CustomFieldValueChanged(patient.trackingNumber, patient.patientNumber, entry.FieldID,
                                                entry.SavedNumberValue.ToString(), null);
                                            break;

                                        default:
                                            // Throwing here sends control to the catch, which
                                            // rolls back the patient insert as well as the
                                            // indexing and any values already stored.
                                            throw new InvalidOperationException("Custom field not recognized");
                                    }
                                }
                            }
                        }
                        // One commit covers the insert, the indexing and every stored custom value
                        // together.
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // The rollback undoes the inserted visit along with everything else. The
                        // wrapped message then reports patient.trackingNumber.
                        transaction.Rollback();
                        throw new InvalidOperationException("Error in creating/indexing patient for tracking number: " + patient.trackingNumber,
                            ex);
                    }
                }
            }

            // Reached only after a successful commit, and returns the id set by InsertPatientData.
            return newVisitId;
        }

        /// <summary>
        /// Create simple patient - note will be indexed as simple visit
        /// </summary>
        /// <param name="firstName">first name</param>
        /// <param name="lastName">last name</param>
        /// <param name="dateBirth">date of birth</param>
        /// <param name="mrnNumber">medical record number</param>
        /// <param name="admitDate">admit</param>
        /// <param name="insuranceId">insurance ID</param>
        /// <param name="payerInfo">payer info</param>
        /// <param name="accountNumber">account number</param>
        /// <param name="userId">user id</param>
        /// <returns></returns>
        public int CreatePatientRecord(string firstName, string lastName, DateTime? dateBirth, string mrnNumber, DateTime? admitDate, string insuranceId,
            string payerInfo, string accountNumber, string userId)
        {
            // Runs only the insert, with the same parameters as the transactional Create overload,
            // but with no transaction, no indexing and no custom fields. Dapper opens the
            // connection for this single call.
            using (var conn = new SqlConnection(ConnectionString))
            {
                var parameters = new DynamicParameters();
                parameters.Add("NewLastName", lastName, DbType.AnsiString, ParameterDirection.Input);
                parameters.Add("NewFirstName", firstName, DbType.AnsiString, ParameterDirection.Input);
                parameters.Add("NewAccountNo", accountNumber, DbType.AnsiString, ParameterDirection.Input);
                parameters.Add("NewMRNo", mrnNumber, DbType.AnsiString, ParameterDirection.Input);
                parameters.Add("NewDOB", dateBirth, DbType.DateTime, ParameterDirection.Input);
                parameters.Add("NewPolicyNo", insuranceId, DbType.AnsiString, ParameterDirection.Input);
                parameters.Add("NewInsCompName", payerInfo, DbType.AnsiString, ParameterDirection.Input);
                parameters.Add("NewAdmitDate", admitDate, DbType.DateTime, ParameterDirection.Input);
                parameters.Add("NewVisitID", dbType: DbType.Int32, direction: ParameterDirection.Output);
                parameters.Add("UserID", userId, DbType.AnsiString, ParameterDirection.Input);

                conn.Execute("InsertPatientData", parameters, commandType: CommandType.StoredProcedure);
                // The output parameter is read after Execute completes and returned as the new
                // visit id.
                return parameters.Get<int>("NewVisitID");
            }
        }

        #endregion

        /// <summary>
        /// Both overloads call the same procedure and differ only in the parameters sent; this one
        /// filters by HL7 visit id. Dapper buffers the rows and ToList copies them into a List, so
        /// the result is complete before the connection is disposed.
        /// </summary>
        public List<PatientInsuranceSummmary> GetAdditionalInsuranceSummaries(int hl7VisitId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<PatientInsuranceSummmary>("Patients_GetAdditionalInsuranceSummaries", new
                {
                    hl7_visitid = hl7VisitId
                }, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Sends the primary patient id and the account number under their own names. No HL7 visit
        /// id parameter is included in this call.
        /// </summary>
        public List<PatientInsuranceSummmary> GetAdditionalInsuranceSummaries(string primaryPatId, string accountNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                return conn.Query<PatientInsuranceSummmary>("Patients_GetAdditionalInsuranceSummaries",
                    new
                    {
                        primaryPatId,
                        accountNumber
                    }, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Gets extended patient information
        /// </summary>
        /// <param name="hl7VisitId">hl7 visit id</param>
        public PatientExtendedDataItem GetExtendedPatientInformation(int hl7VisitId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Single throws when the procedure returns no row or more than one. An unknown HL7
                // visit id therefore surfaces as an InvalidOperationException, not as null.
                return conn.Query<PatientExtendedDataItem>("Patients_GetExtendedData", new
                {
                    hl7_visitid = hl7VisitId
                }, commandType: CommandType.StoredProcedure).Single();
            }
        }

        /// <summary>
        /// Gets extended patient insurance information
        /// </summary>
        /// <param name="hl7VisitId">hl7 visit id</param>
        public List<PatientExtendedInsuranceDataItem> GetExtendedPatientInsuranceInformation(int hl7VisitId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // A visit with no insurance rows yields an empty list, not null.
                return conn.Query<PatientExtendedInsuranceDataItem>("Patients_GetExtendedInsuranceData", new
                {
                    hl7_visitid = hl7VisitId
                }, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Gets extended patient diagnosis information
        /// </summary>
        /// <param name="hl7VisitId">hl7 visit id</param>
        public List<PatientExtendedDiagnosticItem> GetExtendedPatientDiagnosisInformation(int hl7VisitId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Follows the same pattern as the insurance lookup: every diagnosis row for the
                // HL7 visit, or an empty list.
                return conn.Query<PatientExtendedDiagnosticItem>(
                    "Patients_GetExtendedDiagnosisData", new
                    {
                        hl7_visitid = hl7VisitId
                    }, commandType: CommandType.StoredProcedure)
                    .ToList();
            }
        }

        /// <summary>
        /// Gets extended HL7 data
        /// </summary>
        /// <param name="hlVisitId">hl7 visit id</param>
        public Hl7ExtendedPatientData GetHl7ExtendedData(int hlVisitId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Unlike GetExtendedPatientInformation, SingleOrDefault returns null for a missing
                // visit. Two or more rows still throw.
                return conn.Query<Hl7ExtendedPatientData>("Patients_GetExtendedHl7Data", new
                {
                    hl7_visitid = hlVisitId
                }, commandType: CommandType.StoredProcedure).SingleOrDefault();
            }
        }

        /// <summary>
        /// Gets next global patient number
        /// </summary>
        /// <param name="trackingNumber">tracking number</param>
        /// <returns>new globalpatno</returns>
        public int GetNextPatientNumber(int trackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // SingleOrDefault on int yields 0 when the procedure returns no row, and throws if
                // it returns several.
                return conn.Query<int>("Patients_GetNextPatientNumber", new
                {
                    vctrkno = trackingNumber
                }, commandType: CommandType.StoredProcedure).SingleOrDefault();
            }
        }

        /// <summary>
        /// Gets patient data for one or many providers associated with a patient
        /// </summary>
        /// <param name="trackingNumber">tracking number</param>
        /// <param name="patientIndex">patient index</param>
        /// <returns>collection of patient data items</returns>
        public List<PatientDataItemDetail> GetPatientCoreData(int trackingNumber, int? patientIndex)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // A null patientIndex is passed to the procedure as a database null. The result is
                // a list with one item per returned row.
                return conn.Query<PatientDataItemDetail>("vVCPatientData_Retrieve", new
                {
                    prmVCTrkNo = trackingNumber,
                    prmVCPatNo = patientIndex
                }, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Gets core patients data
        /// </summary>
        /// <param name="visitId">visit id</param>
        /// <param name="hl7VisitId">hl 7 visit id</param>
        /// <returns>collection of patient data items</returns>
        public PatientDataItemSimple GetPatientCoreData(int? visitId, int? hl7VisitId)
        {
            // Starts as null. When neither id is supplied, no query runs and the invalid
            // placeholder below is returned.
            PatientDataItemSimple patientDataItem = null;

            using (var conn = new SqlConnection(ConnectionString))
            {
                // The local visit lookup runs first.
                if (visitId.HasValue)
                {
                    patientDataItem = conn.Query<PatientDataItemSimple>("Patients_GetDataByVisitID", new
                    {
                        VisitID = visitId.Value
                    }, commandType: CommandType.StoredProcedure).FirstOrDefault();
                }

                // When both ids are given, this HL7 lookup runs second and replaces the first
                // result. It does so even when it finds nothing and yields null, so the HL7 id
                // decides the outcome.
                if (hl7VisitId.HasValue)
                {
                    patientDataItem = conn.Query<PatientDataItemSimple>("Patients_GetDataByHL7VisitID", new
                    {
                        HL7_VisitID = hl7VisitId.Value
                    }, commandType: CommandType.StoredProcedure).FirstOrDefault();
                }
            }

            // Callers never receive null. A missing patient comes back as an otherwise empty item
            // with IsValid false, so callers must test IsValid before using its fields.
            if (patientDataItem == null)
            {
                return new PatientDataItemSimple
                {
                    IsValid = false
                };
            }
            
            patientDataItem.IsValid = true;
            return patientDataItem;
        }

        /// <summary>
        /// Gets core patients data async
        /// </summary>
        /// <param name="visitId">visit id</param>
        /// <param name="hl7VisitId">hl 7 visit id</param>
        /// <returns>collection of patient data items</returns>
        public async Task<PatientDataItemSimple> GetPatientCoreDataAsync(int? visitId, int? hl7VisitId)
        {
            // Mirrors GetPatientCoreData: the local lookup runs first, the HL7 lookup runs second
            // and overrides it, and the same IsValid placeholder rule applies.
            PatientDataItemSimple patientDataItem = null;

            using (var conn = new SqlConnection(ConnectionString))
            {
                if (visitId.HasValue)
                {
                    // The QueryAsync task is awaited before FirstOrDefault is applied. The using
                    // keeps the connection alive across both awaits and disposes it afterwards.
                    patientDataItem = (await conn.QueryAsync<PatientDataItemSimple>("Patients_GetDataByVisitID", new
                    {
                        VisitID = visitId.Value
                    }, commandType: CommandType.StoredProcedure)).FirstOrDefault();
                }

                // As in the synchronous version, a supplied HL7 id makes this result replace the
                // local-visit result, including with null.
                if (hl7VisitId.HasValue)
                {
                    patientDataItem = (await conn.QueryAsync<PatientDataItemSimple>("Patients_GetDataByHL7VisitID", new
                    {
                        HL7_VisitID = hl7VisitId.Value
                    }, commandType: CommandType.StoredProcedure)).FirstOrDefault();
                }
            }

            if (patientDataItem == null)
            {
                return new PatientDataItemSimple
                {
                    IsValid = false
                };
            }

            patientDataItem.IsValid = true;
            return patientDataItem;
        }

        /// <summary>
        /// Gets only demographics of HL7 patients
        /// </summary>
        /// <param name="hl7VisitId">hl7 visit id</param>
        /// <returns>collection of hl7 patients</returns>
        public List<PatientSystemIndexedItem> GetPatientDemographicsByHl7Visit(int hl7VisitId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // The connection is opened explicitly. Dapper leaves an already open connection
                // open, and the using closes it.
                conn.Open();

                return conn.Query<PatientSystemIndexedItem>("GetPatientDemographicsByHL7Visit", new
                {
                    HL7_VisitID = hl7VisitId
                }, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Fetches patient discharge date if any
        /// </summary>
        /// <param name="visitId">visit id</param>
        /// <returns>either datetime of discharge or null if not discharged</returns>
        public DateTime? GetPatientDischargeDate(int visitId)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // FirstOrDefault returns null both when no row comes back and when the row holds a
                // null date. Null therefore covers an unknown visit as well as one not yet
                // discharged.
                return conn.Query<DateTime?>("Patients_GetDischargeDate", new
                {
                    VisitID = visitId
                }, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        /// <summary>
        /// Get patient summary data
        /// </summary>
        /// <param name="trackingNumber">tracking number</param>
        /// <returns>collection of patient summaries</returns>
        public List<PatientSummaryItem> GetPatientSummaryData(int trackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Returns every summary row for the tracking number, or an empty list.
                return conn.Query<PatientSummaryItem>("Patients_GetSummaryInfo", new
                {
                    vctrkno = trackingNumber
                }, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Get patient summary data
        /// </summary>
        /// <param name="trackingNumber">tracking number</param>
        /// <returns>collection of patient summaries</returns>
        public async Task<List<PatientSummaryItem>> GetPatientSummaryDataAsync(int trackingNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Async twin of GetPatientSummaryData, with the same procedure and parameter. The
                // task is awaited before ToList.
                return (await conn.QueryAsync<PatientSummaryItem>("Patients_GetSummaryInfo", new
                {
                    vctrkno = trackingNumber
                }, commandType: CommandType.StoredProcedure)).ToList();
            }
        }

        /// <summary>
        /// Get core indexed patient data for IDs, this is limited to indexed patients ONLY
        /// </summary>
        /// <param name="visitId">visit id</param>
        /// <param name="hl7VisitId">hl7 visit id</param>
        /// <returns>single instance of indexed item</returns>
        public PatientDataItemSimple GetTransactionPatientCoreData(int? visitId, int? hl7VisitId)
        {
            // Uses the same control flow and IsValid rule as GetPatientCoreData, but calls a
            // separate pair of procedures for the two ids.
            PatientDataItemSimple patientDataItem = null;

            using (var conn = new SqlConnection(ConnectionString))
            {
                if (visitId.HasValue)
                {
                    var parameters = new
                    {
                        VisitID = visitId.Value
                    };

                    patientDataItem = conn.Query<PatientDataItemSimple>("Patients_GetCoreIndexedPatient", parameters, commandType: CommandType.StoredProcedure).FirstOrDefault();
                }

                if (hl7VisitId.HasValue)
                {
                    var parameters = new
                    {
                        HL7_VisitID = hl7VisitId.Value
                    };

                    // The HL7 lookup uses its own procedure name. As in GetPatientCoreData, a
                    // supplied HL7 id overrides the visit-id result.
                    patientDataItem = conn.Query<PatientDataItemSimple>("Patients_GetCoreH7IndexedPatient", parameters, commandType: CommandType.StoredProcedure).FirstOrDefault();
                }
            }

            if (patientDataItem == null)
            {
                return new PatientDataItemSimple
                {
                    IsValid = false
                };
            }

            patientDataItem.IsValid = true;
            return patientDataItem;
        }

        /// <summary>
        /// Find patients by mrn or accountNumber - converted from uspSearchPatientToIndex to incorporate new mrn -> acctNo change
        /// </summary>
        /// <param name="mrn">medical record number</param>
        /// <param name="accountNo">account number number</param>
        /// <returns></returns>
        public PatientSearchMatchItem QuickSearchPatientsToIndex(string mrn, string accountNo)
        {
            // The inline SQL aliases the view's columns to the PatientSearchMatchItem property
            // names so Dapper can map them. It reads from a view in an explicitly named database
            // rather than the connection's default one. A row matches when both MRN and account
            // number match, or when the account number alone matches and is not UNASSIGNED.
            // Example: mrn M1 with account UNASSIGNED matches only rows holding both values, while
            // account 7731 matches any row with that account whatever its MRN.
            const string Query = @"
SELECT [HL7_VisitID] AS [Hl7VisitId]
      ,[VisitID] AS [VisitId]
      ,[PatLastName] AS [LastName]
      ,[PatFirstName] AS [FirstName]
      ,[PatAcctNo] AS [AccountNumber]
      ,[PatMRNo] AS [MedicalRecordNumber]
      ,[PatDOB] AS [DateOfBirth]
      ,[AdmitDate] AS [AdmitDate]
      ,[InsCompName] AS [InsuranceProvider]
      ,[PolicyNo] AS [InsurancePolicyNumber]
      ,[SiteID] AS [SiteId]
      ,[PatientType] AS [PatientType]
  FROM [aldavo].[dbo].[vSearchPatientsToIndex]
  WHERE (PatMrNo = @Mrn AND PatAcctNo = @AccountNumber) OR (@AccountNumber != 'UNASSIGNED' AND PatAcctNo = @AccountNumber)
";

            // Values are bound as SQL parameters. With no ORDER BY, FirstOrDefault keeps whichever
            // matching row the server returns first, and null means no match. Under default null
            // handling a null accountNo makes both conditions unknown, so nothing matches.
            using (var conn = new SqlConnection(ConnectionString))
            {
                //get the patient to index if any is found...
                return conn.Query<PatientSearchMatchItem>(Query, new {Mrn = mrn, AccountNumber = accountNo}).FirstOrDefault();
            }
        }

        /// <summary>
        /// Search for hl7 patients
        /// </summary>
        /// <param name="query">query</param>
        /// <param name="userId">userId</param>
        /// <param name="forceSiteId">optional - sideID</param>
        /// <returns>collection of matching patient items</returns>
        public List<PatientSearchMatchItem> SearchHl7Patients(PatientQuery query, string userId, string forceSiteId = null)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // A non-null forceSiteId skips the site lookup entirely. Otherwise the user's site
                // comes from the hospital procedure, and SingleOrDefault throws if that procedure
                // returns more than one site.
                var siteId = forceSiteId ?? conn.Query<string>("Hospital_GetSiteIDFromUserHospital", new { USER_ID = userId }, commandType: CommandType.StoredProcedure).SingleOrDefault();

                // No search runs without a site. A null lookup result and an empty forced site id
                // both return an empty list, because ?? replaces only null, so forceSiteId of an
                // empty string passes through and is caught here.
                if (string.IsNullOrEmpty(siteId))
                {
                    return new List<PatientSearchMatchItem>();
                }

                // Text criteria pass through EscapeQuotes before they reach the procedure. Dates
                // and the resolved site id are sent unchanged.
                return conn.Query<PatientSearchMatchItem>("SearchHL7PatientsToIndex", new
                {
                    PatFirstName = query.FirstName.EscapeQuotes(),
                    PatLastName = query.LastName.EscapeQuotes(),
                    PatMrNo = query.MedicalRecordNumber.EscapeQuotes(),
                    PatAcctNo = query.AccountNumber.EscapeQuotes(),
                    PatDOB = query.Dob,
                    SiteID = siteId,
                    Policy = query.InsuranceID.EscapeQuotes(),
                    InsComp = query.Payer.EscapeQuotes(),
                    AdmitDate = query.AdmitDate
                }, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Search patients
        /// </summary>
        /// <param name="query">query string</param>
        /// <returns>collection of matching patient items</returns>
        public List<PatientSearchMatchItem> SearchPatients(PatientQuery query)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Opened explicitly before the query. This search is scoped by the user id carried
                // on the query object, not by a site lookup.
                conn.Open();
            
                return conn.Query<PatientSearchMatchItem>("SearchPatients_Main", new
                {
                    PatFirstName = query.FirstName.EscapeQuotes(),
                    PatLastName = query.LastName.EscapeQuotes(),
                    PatMrNo = query.MedicalRecordNumber.EscapeQuotes(),
                    PatAcctNo = query.AccountNumber.EscapeQuotes(), 
                    PatDOB = query.Dob,
                    Policy = query.InsuranceID.EscapeQuotes(),
                    InsComp = query.Payer.EscapeQuotes(),
                    UserID = query.UserID.EscapeQuotes()
                }, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Tries to get visit id's
        /// </summary>
        /// <param name="trackingNumber">tracking number</param>
        /// <param name="patientNumber">patient number</param>
        /// <param name="outVisitId">output visit id</param>
        /// <param name="outHl7VisitId">output hl visit id</param>
        /// <returns>true if the patient visit was found</returns>
        public bool TryGetPatientVisit(int trackingNumber, int patientNumber, out int? outVisitId, out int? outHl7VisitId)
        {
            // Both outputs start as null so the not-found path returns defined values.
            outVisitId = null;
            outHl7VisitId = null;

            using (var conn = new SqlConnection(ConnectionString))
            {
                // The non-generic Query returns dynamic rows, so VisitID and HL7_VisitID are
                // resolved by column name at runtime. SingleOrDefault throws if the procedure
                // returns more than one row.
                var retrievedRow = conn.Query("Patients_GetVisitIDs", new
                {
                    VCTrkNo = trackingNumber,
                    VCPatNo = patientNumber
                }, commandType: CommandType.StoredProcedure).SingleOrDefault();

                // Returns true whenever a row exists, even when both id columns are null. A
                // database null read from the dynamic row arrives as null and is stored as a null
                // int?.
                if (retrievedRow != null)
                {
                    outVisitId = retrievedRow.VisitID;
                    outHl7VisitId = retrievedRow.HL7_VisitID;
                    return true;
                }
            }

            return false;
        }

        #region Update

        /// <summary>
        /// Update patient
        /// </summary>
        /// <param name="visitId">visit id</param>
        /// <param name="firstName">first name</param>
        /// <param name="lastName">last name</param>
        /// <param name="accountNumber">account number</param>
        /// <param name="mrn">medical record number</param>
        /// <param name="dob">date of birth</param>
        /// <param name="policyNumber">policy number</param>
        /// <param name="insuranceCompany">insurance company</param>
        /// <param name="admitDate">admit date</param>
        public void Update(int visitId, string firstName, string lastName, string accountNumber, string mrn, DateTime? dob, string policyNumber, string insuranceCompany, DateTime? admitDate)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Every column is sent on each call, so a null argument reaches the procedure as a
                // database null. Whether that clears the stored value depends on the procedure.
                conn.Execute("UpdatePatientData", new
                {
                    PatLastName = lastName,
                    PatFirstName = firstName,
                    PatAcctNo = accountNumber,
                    PatMRNo = mrn,
                    PatDOB = dob,
                    PolicyNo = policyNumber,
                    InsCompName = insuranceCompany,
                    AdmitDate = admitDate,
                    VisitID = visitId
                }, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Updates patient
        /// </summary>
        /// <param name="visitId">visit id</param>
        /// <param name="patientFirstName"></param>
        /// <param name="patientLastName"></param>
        /// <param name="patientDob"></param>
        /// <param name="medicalRecordNumber"></param>
        /// <param name="admitDate"></param>
        /// <param name="insuranceId"></param>
        /// <param name="insurancePayer"></param>
        /// <param name="accountNumber"></param>
        public void Update(int visitId, string patientFirstName, string patientLastName, DateTime? patientDob,
            string medicalRecordNumber, DateTime? admitDate, string insuranceId, string insurancePayer, string accountNumber)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Uses the same procedure and column mapping as the other Update; only the C#
                // parameter order differs. Here dob follows the last name and the account number
                // comes last, so positional callers must match the overload they intend.
                conn.Execute("UpdatePatientData", new
                {
                    PatLastName = patientLastName,
                    PatFirstName = patientFirstName,
                    PatAcctNo = accountNumber,
                    PatMRNo = medicalRecordNumber,
                    PatDOB = patientDob,
                    PolicyNo = insuranceId,
                    InsCompName = insurancePayer,
                    AdmitDate = admitDate,
                    VisitID = visitId
                }, commandType: CommandType.StoredProcedure);
            }
        }

        #endregion
    }
}
