/*
 * Holds one transcription request as plain get/set properties with no logic. [Serializable] lets
 * it pass through binary serialization. BinaryFormatterHelper's replacements leave the
 * LandaRen.Tracker.Admin namespace untouched, so the type's full name must stay as written for
 * serialized data to resolve.
 */
using System;

namespace LandaRen.Tracker.Admin.DataAccess
{
	[Serializable]
	public class TranscriptionItem
	{
		public int	   TranscriptionRequestID		{ get; set; }
		public int	   TrackingNumber				{ get; set; }
		public int?	   TrackingNumber_Transcript	{ get; set; }
		public string  UserID						{ get; set; }
		public string  Reason						{ get; set; }
		public double? Amount						{ get; set; }
		public string  Notes						{ get; set; }
		public bool    IsUsingIndexedPatient		{ get; set; }
		public string  PatientName					{ get; set; }
		public string  PatientAccount				{ get; set; }
		public string  Payer						{ get; set; }
		/// <summary>
		/// ProcessingStatus is a numeric code with ProcessingStatusText beside it, and nothing here
		/// keeps the two in step.
		/// </summary>
		public short   ProcessingStatus				{ get; set; }
		public string  ProcessingStatusText			{ get; set; }
		public DateTime  DateSubmitted				{ get; set; }
		public DateTime? DateCompleted				{ get; set; }
		public string  TranscriptionistNotes		{ get; set; }
		public string  UserName						{ get; set; }
	}
}
