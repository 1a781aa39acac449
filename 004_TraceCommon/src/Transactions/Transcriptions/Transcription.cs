/*
 * Holds settable values about a transcription: tracking and server numbers, user, phone number,
 * request type, amount and notes, with no logic.
 */
namespace Trace.Common.Transactions.Transcriptions {
    public class Transcription {

        public int TrackingNumber { get; set; }
        public int ServerID { get; set; }
        public string UserID { get; set; }
        public string PhoneNumber { get; set; }
        public string RequestType { get; set; }
        public int Amount { get; set; }
        public string Notes { get; set; }
        
    }
}
