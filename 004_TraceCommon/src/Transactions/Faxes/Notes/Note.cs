/*
 * Represents a note and wraps the NotesDataAccess calls in static methods that catch every
 * exception, log it under the CommonLibrary application with the method name, and carry on. Reads
 * return an empty list or null when the call fails, so callers see the same result for a failure
 * as for no data. Writes return nothing either way.
 */
using System;
using System.Collections.Generic;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Common.Transactions.Faxes.Notes
{
    public class Note
    {
        public Guid NoteID { get; set; }

        public NoteTypes NoteTypeID { get; set; }

        public NoteSources NoteSource { get; set; }

        public string UserID { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public static List<Note> GetNotesByTypeAndSource(NoteTypes noteType, NoteSources noteSource, string connectionString)
        {
            try
            {
                return DataAccess.NotesDataAccess.GetNotesByTypeAndSource(noteType, noteSource, connectionString);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "Note.GetNotesByTypeAndSource", "Error getting notes", ex);
                // An empty list rather than null keeps callers' loops working after a logged
                // failure.
                return new List<Note>();
            }
        }

        public static List<Note> GetAssignedNotes(string userId, NoteTypes noteType, string connectionString)
        {
            try
            {
                return DataAccess.NotesDataAccess.GetAssignedNotes(userId, noteType, connectionString);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "Note.GetAssignedNotes", $"Error getting assigned notes; UserID {userId}", ex);
                return new List<Note>();
            }
        }

        public static Note GetNote(Guid noteId, string connectionString)
        {
            try
            {
                return DataAccess.NotesDataAccess.GetNote(noteId, connectionString);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "Note.GetNote", $"Error getting specific note; NoteID {noteId}", ex);
                // Null here means either no such note or a failed query, and only the log tells
                // them apart.
                return null;
            }
        }

        public static void SaveNote(Note note, string connectionString)
        {
            try
            {
                // A new note is recognised by an empty NoteID and given a fresh GUID on the passed
                // object itself, so the caller can read the ID after saving.
                if (note.NoteID == Guid.Empty)
                {
                    note.NoteID = Guid.NewGuid();
                }

                // A null Subject or Body is stored as an empty string.
                if (note.Subject == null) { note.Subject = ""; }
                if (note.Body == null) { note.Body = ""; }

                DataAccess.NotesDataAccess.SaveNote(note, connectionString);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "Note.SaveNote", "Error saving", ex);
            }
        }

        public static void DeleteNote(Guid noteId, string connectionString)
        {
            try
            {
                // A failed delete is only logged, and the caller cannot tell whether it happened.
                DataAccess.NotesDataAccess.DeleteNote(noteId, connectionString);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.CommonLibrary, "Note.DeleteNote", $"Error deleting note; NoteID {noteId}", ex);
            }
        }
    }
}
