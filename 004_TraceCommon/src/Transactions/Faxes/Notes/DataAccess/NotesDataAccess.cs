/*
 * Runs the note and note-assignment stored procedures through Dapper, one procedure call per
 * method. Each method opens its own SqlConnection from the sanitized connection string and
 * disposes it when the call ends, so no connection or transaction is shared between calls. Reads
 * map result columns onto Note or NoteAssignment by name, and writes pass an anonymous object
 * whose property names become the procedure's parameter names. Exceptions are not caught here and
 * reach the Note and NoteAssignment wrappers.
 */
using Trace.Common.Transactions.Faxes.Models;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using LandaRen.Core.Utilities;

namespace Trace.Common.Transactions.Faxes.Notes.DataAccess
{
    public static class NotesDataAccess
    {
        public static int AssignNoteToTeam(Guid noteId, string teamId, string assignedBy, string connectionString)
        {
            using (SqlConnection connection = new(connectionString.SanitizeConnectionString()))
            {
                // ExecuteScalar returns the first column of the first row, converted to int, and
                // that value is passed straight back to the caller.
                return connection.ExecuteScalar<int>("NoteAssignments_AssignNoteToTeam", new { noteId, teamId, assignedBy }, commandType: CommandType.StoredProcedure);
            }
        }

        public static int AssignNoteToUser(Guid noteId, string userId, string assignedBy, string connectionString)
        {
            using (SqlConnection connection = new(connectionString.SanitizeConnectionString()))
            {
                return connection.ExecuteScalar<int>("NoteAssignments_AssignNoteToUser", new { noteId, userId, assignedBy }, commandType: CommandType.StoredProcedure);
            }
        }

        public static void DeleteNote(Guid noteId, string connectionString)
        {
            using (SqlConnection connection = new(connectionString.SanitizeConnectionString()))
            {
                connection.Execute("Notes_Delete", new { noteId }, commandType: CommandType.StoredProcedure);
            }
        }

        public static void DeleteNoteAssignment(int assignmentId, string connectionString)
        {
            using (SqlConnection connection = new(connectionString.SanitizeConnectionString()))
            {
                connection.Execute("NoteAssignments_Delete", new { assignmentId }, commandType: CommandType.StoredProcedure);
            }
        }

        public static List<Note> GetAssignedNotes(string userId, NoteTypes noteType, string connectionString)
        {
            using (SqlConnection connection = new(connectionString.SanitizeConnectionString()))
            {
                // NoteTypeID is sent as the enum's numeric value cast to short; ToList turns the
                // query result into the List the caller receives.
                return connection.Query<Note>("Notes_GetAssignedNotes", new { userId, NoteTypeID = (short)noteType }, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        public static List<NoteAssignment> GetAssignmentsForNote(Guid noteId, string connectionString)
        {
            using (SqlConnection connection = new(connectionString.SanitizeConnectionString()))
            {
                return connection.Query<NoteAssignment>("NoteAssignments_GetAssignmentsForNote", new { noteId }, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        public static Note GetNote(Guid noteId, string connectionString)
        {
            using (SqlConnection connection = new(connectionString.SanitizeConnectionString()))
            {
                // FirstOrDefault gives null when the procedure returns no row and ignores any rows
                // after the first.
                return connection.Query<Note>("Notes_GetNote", new { noteId }, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        public static List<Note> GetNotesByTypeAndSource(NoteTypes noteType, NoteSources noteSource, string connectionString)
        {
            using (SqlConnection connection = new(connectionString.SanitizeConnectionString()))
            {
                // Both enums go out as short values under the parameter names NoteTypeID and
                // NoteSource.
                return connection.Query<Note>("Notes_GetNotesByTypeAndSource", new { NoteTypeID = (short)noteType, NoteSource = (short)noteSource }, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        public static void SaveNote(Note note, string connectionString)
        {
            using (SqlConnection connection = new(connectionString.SanitizeConnectionString()))
            {
                // Only these six fields are sent, with the enums cast to short as in the reads;
                // Note.SaveNote fills an empty NoteID and a null Subject or Body before it calls
                // this.
                connection.Execute("Notes_SaveNote", new { note.NoteID, NoteTypeID = (short)note.NoteTypeID, NoteSource = (short)note.NoteSource, note.UserID, note.Subject, note.Body }, commandType: CommandType.StoredProcedure);
            }
        }
    }
}
