/*
 * Holds one interprocess command row as read by InterprocDataAccess. The row has a command, four
 * parameters, and status, dates and times kept as strings.
 */
using Trace.Common.Queues.DataAccess;

namespace Trace.Common.Queues
{
    public class InterprocDetails
    {
        public int CmdTrackNo { get; set; }
        public string SourceProc { get; set; }
        public string DestProc { get; set; }
        public string Cmd { get; set; }
        public string Parm1 { get; set; }
        public string Parm2 { get; set; }
        public string Parm3 { get; set; }
        public string Parm4 { get; set; }
        public string Received { get; set; }
        public string Closed { get; set; }
        public string Status { get; set; }
        public string Result { get; set; }
        public string StartTime { get; set; }
        public string StartDate { get; set; }
        public string UpdateTime { get; set; }
        public string UpdateDate { get; set; }

        /// <summary>
        /// Forwards unchanged to InterprocDataAccess.CloseInterprocJob, so the same blank-result
        /// defaults and Y/N closed flag apply.
        /// </summary>
        public static void Close(int interprocid, bool success, string connectionString, string result = "", bool isClosed = true)
        {
            InterprocDataAccess.CloseInterprocJob(interprocid, success, connectionString, result, isClosed);
        }
    }
}
