/*
 * Represents one assignment of a note to a team or user, with who assigned it and when, and
 * exposes static wrappers over NotesDataAccess. Each wrapper catches any exception, logs it with
 * the note, team, user or assignment ID, and returns 0, an empty list or nothing instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Common.Transactions.Faxes.Notes
{
    public class NoteAssignment
    {
        public string AssignedBy { get; set; }

        public DateTime DateAssigned { get; set; }

        public int NoteAssignmentID { get; set; }

        /// <summary>
        /// Links to Note.NoteID; GetAssignmentsForNote looks rows up by this value.
        /// </summary>
        public Guid NoteID { get; set; }

        public string TeamID { get; set; }

        public string UserID { get; set; }

        public static int AssignNoteToTeam(Guid noteId, string teamId, string assignedBy, string connectionString)
        {
            try
            {
                return DataAccess.NotesDataAccess.AssignNoteToTeam(noteId, teamId, assignedBy, connectionString);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "NoteAssignment.AssignNoteToTeam", $"Error assigning note to team; NoteID {noteId}; Team {teamId}", ex);
                // 0 stands for a failed call and is returned in place of whatever int the
                // assignment procedure would have given.
                return 0;
            }
        }

        public static int AssignNoteToUser(Guid noteId, string userId, string assignedBy, string connectionString)
        {
            try
            {
                return DataAccess.NotesDataAccess.AssignNoteToUser(noteId, userId, assignedBy, connectionString);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "NoteAssignment.AssignNoteToUser", $"Error assigning note to user; NoteID {noteId}; UserID {userId}", ex);
                return 0;
            }
        }

        public static void DeleteAssignment(int assignmentId, string connectionString)
        {
            try
            {
                // Deletes by NoteAssignmentID, not by note, and a failure is only logged.
                DataAccess.NotesDataAccess.DeleteNoteAssignment(assignmentId, connectionString);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "NoteAssignment.DeleteAssignment", $"Error deleting assignment; AssignmentID {assignmentId}", ex);
            }
        }

        public static List<NoteAssignment> GetAssignmentsForNote(Guid noteId, string connectionString)
        {
            try
            {
                return DataAccess.NotesDataAccess.GetAssignmentsForNote(noteId, connectionString);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "NoteAssignment.GetAssignmentsForNote", $"Error getting assignments note; NoteID {noteId}", ex);
                // An empty list after a failure looks the same as a note with no assignments.
                return new List<NoteAssignment>();
            }
        }
    }
}
