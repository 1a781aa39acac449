/*
 * Reads and writes patient mobile numbers, text reminders and reminder facilities in SQL Server by
 * calling stored procedures through Dapper. The only shared state is the connection string stored
 * by the constructor. Every method opens its own SqlConnection inside a using block, so the
 * connection is closed when the method returns or throws. Single-row reads use SingleOrDefault,
 * which gives null when no row comes back and throws when more than one does. SaveMobileNumber and
 * SaveTextReminder look a row up first and then update or insert it as a separate call, while
 * SaveTextReminderFacility decides from the id alone.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Trace.Clients.Tracker.Patients.DataAccess;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Patients.DataAccess
{

    public class PatientTextReminder
    {
        public int PatientTextRemindersID { get; set; }
        public int Status { get; set; }
        public string MobileNumber { get; set; }
        /// <summary>
        /// Nullable because the same value is passed as an int? to the save procedures.
        /// </summary>
        public int? AppointmentFacilityID { get; set; }
        public DateTime AppointmentDateTime { get; set; }
        public int ReminderHoursPrior { get; set; }
        public int TrackingNumber { get; set; }
        public string Type { get; set; }
        public string PIN { get; set; }
        public bool IncludeSignature { get; set; }
    }


    public class PatientTextReminderFacility
    {
        public int PatientTextReminderFacilityID { get; set; }
        public string FacilityName { get; set; }
    }


    public class PatientTextRemindersDataAccess
    {
        public PatientTextRemindersDataAccess(string connectionString)
        {
            // The string is passed through SanitizeConnectionString once here, and every method
            // then uses the stored result.
            ConnectionString = connectionString.SanitizeConnectionString();
        }


        private string ConnectionString { get; }


        public PatientMobileNumber GetMobileNumber(int? hl7VisitId, int? visitId)
        {
            // Either id may be null; Dapper sends a null argument to the procedure as a database
            // NULL.
            using (var trackerConnection = new SqlConnection(ConnectionString))
            {
                trackerConnection.Open();

                return trackerConnection
                    .Query<PatientMobileNumber>("PatientMobileNumbers_RetrieveByVisitID", new
                    {
                        HL7VisitID = hl7VisitId,
                        VisitID = visitId
                    }, commandType: CommandType.StoredProcedure)
                    .SingleOrDefault();
            }
        }


        public void SaveMobileNumber(int? hl7VisitId, int? visitId, string mobileNumber)
        {
            using (var trackerConnection = new SqlConnection(ConnectionString))
            {
                trackerConnection.Open();

                // Calls the same retrieval procedure as GetMobileNumber, so a save updates exactly
                // the row that a later read would return.
                var existing = trackerConnection
                   .Query<PatientMobileNumber>("PatientMobileNumbers_RetrieveByVisitID", new
                   {
                       HL7VisitID = hl7VisitId,
                       VisitID = visitId
                   }, commandType: CommandType.StoredProcedure)
                   .SingleOrDefault();

                if (existing != null)
                {
                    // The update sends the PatientMobileNumbersID of the row just found, together
                    // with the ids and the new number.
                    trackerConnection.Execute("PatientMobileNumbers_Update", new
                    {
                        HL7VisitID = hl7VisitId,
                        VisitID = visitId,
                        MobileNumber = mobileNumber,
                        PatientMobileNumbersID = existing.PatientMobileNumbersID
                    }, commandType: CommandType.StoredProcedure);
                }
                else
                {
                    trackerConnection.Execute("PatientMobileNumbers_Insert", new
                    {
                        HL7VisitID = hl7VisitId,
                        VisitID = visitId,
                        MobileNumber = mobileNumber
                    }, commandType: CommandType.StoredProcedure);
                }
            }
        }


        public void SaveTextReminder(int trackingNumber, int status, string mobileNumber, DateTime appointmentDateTime, int reminderHoursPrior, int? appointmentFacilityId, string type = "appointment", bool includeSignature = false)
        {
            using (var trackerConnection = new SqlConnection(ConnectionString))
            {
                trackerConnection.Open();

                // The lookup sends both tracking number and type, so the row chosen is whichever
                // one the procedure returns for that pair; for example, SaveTextReminder(42, ...)
                // with the default type looks up 42 with "appointment".
                var existing = trackerConnection
                    .Query<PatientTextReminder>("PatientTextReminders_RetrieveByTrackingNumber", new
                    {
                        TrackingNumber = trackingNumber,
                        Type = type
                    }, commandType: CommandType.StoredProcedure)
                    .SingleOrDefault();

                // if exists, update
                if (existing != null)
                {
                    // Type is not among the update parameters, because the row was already picked
                    // using it; the row id from the lookup identifies what changes.
                    trackerConnection.Execute("PatientTextReminders_Update", new
                    {
                        PatientTextRemindersID = existing.PatientTextRemindersID,
                        TrackingNumber = trackingNumber,
                        MobileNumber = mobileNumber,
                        Status = status,
                        AppointmentDateTime = appointmentDateTime,
                        ReminderHoursPrior = reminderHoursPrior,
                        AppointmentFacilityID = appointmentFacilityId,
                        IncludeSignature = includeSignature
                    }, commandType: CommandType.StoredProcedure);
                }
                else
                {
                    // if not, insert
                    trackerConnection.Execute("PatientTextReminders_Insert", new
                    {
                        TrackingNumber = trackingNumber,
                        MobileNumber = mobileNumber,
                        Status = status,
                        AppointmentDateTime = appointmentDateTime,
                        ReminderHoursPrior = reminderHoursPrior,
                        AppointmentFacilityID = appointmentFacilityId,
                        IncludeSignature = includeSignature,
                        Type = type
                    }, commandType: CommandType.StoredProcedure);
                }
            }
        }

        /// <summary>
        /// Uses the same procedure and default type as SaveTextReminder, so it returns the row that
        /// a save with the same arguments would update, or null if none exists.
        /// </summary>
        public PatientTextReminder GetTextReminder(int trackingNumber, string type = "appointment")
        {
            using (var trackerConnection = new SqlConnection(ConnectionString))
            {
                trackerConnection.Open();

                return trackerConnection
                    .Query<PatientTextReminder>("PatientTextReminders_RetrieveByTrackingNumber", new
                    {
                        TrackingNumber = trackingNumber,
                        Type = type
                    }, commandType: CommandType.StoredProcedure)
                    .SingleOrDefault();
            }
        }


        public List<PatientTextReminder> GetPendingTextReminders()
        {
            using (var trackerConnection = new SqlConnection(ConnectionString))
            {
                trackerConnection.Open();

                // The empty anonymous object sends no parameters, and ToList gathers the rows into
                // a list before the connection is disposed.
                return trackerConnection
                    .Query<PatientTextReminder>("PatientTextReminders_RetrieveAllPending", new
                    {
                    },
                    commandType: CommandType.StoredProcedure)
                    .ToList();
            }
        }


        /// <summary>
        /// The id is the PatientTextRemindersID carried on rows returned by the read methods above.
        /// </summary>
        public void DeleteTextReminder(int patientTextReminderId)
        {
            using (var trackerConnection = new SqlConnection(ConnectionString))
            {
                trackerConnection.Open();

                trackerConnection.Execute("PatientTextReminders_Delete", new
                {
                    PatientTextRemindersID = patientTextReminderId
                }, commandType: CommandType.StoredProcedure);
            }
        }


        /// <summary>
        /// Changes only the status of one reminder, unlike SaveTextReminder, which resends every
        /// field; the status value is passed through exactly as given.
        /// </summary>
        public void UpdateTextReminderStatus(int patientTextReminderId, int status)
        {
            using (var trackerConnection = new SqlConnection(ConnectionString))
            {
                trackerConnection.Open();

                trackerConnection.Execute("PatientTextReminders_UpdateStatus", new
                {
                    PatientTextRemindersID = patientTextReminderId,
                    Status = status
                }, commandType: CommandType.StoredProcedure);
            }
        }


        // Facilities

        public void SaveTextReminderFacility(int? id, string name)
        {
            // Unlike SaveTextReminder, there is no lookup: a non-null id always goes to the update
            // procedure and a null id always inserts a new facility with the given name.
            using (var trackerConnection = new SqlConnection(ConnectionString))
            {
                trackerConnection.Open();

                if (id.HasValue)
                {
                    // update
                    trackerConnection.Execute("PatientTextReminderFacilities_Update", new
                    {
                        PatientTextReminderFacilityID = id.Value,
                        FacilityName = name
                    }, commandType: CommandType.StoredProcedure);
                }
                else
                {
                    // insert
                    trackerConnection.Execute("PatientTextReminderFacilities_Insert", new
                    {
                        FacilityName = name
                    }, commandType: CommandType.StoredProcedure);
                }
            }
        }

        public List<PatientTextReminderFacility> GetAllTextReminderFacilities()
        {
            using (var trackerConnection = new SqlConnection(ConnectionString))
            {
                trackerConnection.Open();

                // Runs with no parameters and returns every row as a list, which is empty when the
                // procedure returns no rows.
                return trackerConnection
                    .Query<PatientTextReminderFacility>("PatientTextReminderFacilities_RetrieveAll", new
                    {
                    }, commandType: CommandType.StoredProcedure)
                    .ToList();
            }
        }

        public PatientTextReminderFacility GetTextReminderFacility(int patientTextReminderFacilityId)
        {
            using (var trackerConnection = new SqlConnection(ConnectionString))
            {
                trackerConnection.Open();

                // Returns null when no facility has this id, and throws if more than one row comes
                // back.
                return trackerConnection
                    .Query<PatientTextReminderFacility>("PatientTextReminderFacilities_RetrieveByID", new
                    {
                        PatientTextReminderFacilityID = patientTextReminderFacilityId
                    }, commandType: CommandType.StoredProcedure)
                    .SingleOrDefault();
            }
        }

        public void DeleteTextReminderFacility(int patientTextReminderFacilityId)
        {
            using (var trackerConnection = new SqlConnection(ConnectionString))
            {
                trackerConnection.Open();

                // Removes the facility by id alone; this method does not check whether any
                // reminder still refers to it.
                trackerConnection.Execute("PatientTextReminderFacilities_Delete", new
                {
                    PatientTextReminderFacilityID = patientTextReminderFacilityId
                }, commandType: CommandType.StoredProcedure);
            }
        }

    }
}
