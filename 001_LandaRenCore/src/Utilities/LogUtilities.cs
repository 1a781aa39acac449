/*
 * Maps failures and trace severities onto logging categories. ConvertErrorToType sorts an
 * Exception into LogErrorTypes, and TraceToNLogLevel translates a System.Diagnostics
 * TraceEventType into an NLog LogLevel.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using NLog;

namespace LandaRen.Core.Utilities
{
    public static class LogUtilities 
    {
        public enum LogErrorTypes
        {
            /// <summary>
            /// Values are explicit integers starting at 1, so default(LogErrorTypes), which is 0,
            /// matches no member.
            /// </summary>
            Other = 1,
            SqlTimeout = 2,
            SqlDeadlock = 3,
            NullReference = 4,
            InvalidOperation = 5,
            Cryptographic = 6,
            FileNotFound = 7,
            DirectoryNotFound = 8,
            UnauthorizedAccess = 9,
            IoError = 10,
            SqlTransactionLogFull = 11
        }

        /// <summary>
        /// Convert .NET Exception object into LogErrorType.
        /// Specified exception types are to remain consistent with the original COP implementation of this method
        /// plus a few more common types that may be set in the future
        /// </summary>        
        /// <param name="ex"></param>
        /// <returns></returns>
        public static LogErrorTypes ConvertErrorToType(this Exception ex)
        {
            // A null exception, or one with an empty message, is classified as Other without its
            // type being checked.
            if (ex != null && !string.IsNullOrEmpty(ex.Message))
            {
                // SqlExceptions are told apart only by a case-insensitive search of the message
                // text, tried in the order timeout, deadlock, then full transaction log. One that
                // matches none of these phrases goes on to the type checks below and ends as
                // Other.
                if (ex is SqlException)
                {
                    if (ex.Message.IndexOf("execution timeout expired", StringComparison.InvariantCultureIgnoreCase) != -1)
                        return LogErrorTypes.SqlTimeout;

                    if (ex.Message.IndexOf("deadlock", StringComparison.InvariantCultureIgnoreCase) != -1)
                        return LogErrorTypes.SqlDeadlock;

                    if (ex.Message.IndexOf("the transaction log for database", StringComparison.InvariantCultureIgnoreCase) != -1)
                        return LogErrorTypes.SqlTransactionLogFull;
                }

                if (ex is NullReferenceException)
                    return LogErrorTypes.NullReference;

                if (ex is InvalidOperationException)
                    return LogErrorTypes.InvalidOperation;

                if (ex is CryptographicException)
                    return LogErrorTypes.Cryptographic;

                // FileNotFoundException and DirectoryNotFoundException derive from IOException, so
                // they are tested before the IOException check. Moving that check higher would
                // report both as IoError.
                if (ex is FileNotFoundException)
                    return LogErrorTypes.FileNotFound;

                if (ex is DirectoryNotFoundException)
                    return LogErrorTypes.DirectoryNotFound;

                if (ex is UnauthorizedAccessException)
                    return LogErrorTypes.UnauthorizedAccess;

                if (ex is IOException)
                    return LogErrorTypes.IoError;
            }


            return LogErrorTypes.Other;
        }

        public static LogLevel TraceToNLogLevel(this TraceEventType severity)
        {
            // Critical, Error, Warning, Information and Verbose map one to one. Start, Stop,
            // Suspend, Resume, Transfer and any other value fall back to Debug.
            switch (severity)
            {
                case TraceEventType.Critical:
                    return LogLevel.Fatal;
                case TraceEventType.Error:
                    return LogLevel.Error;
                case TraceEventType.Warning:
                    return LogLevel.Warn;
                case TraceEventType.Information:
                    return LogLevel.Info;
                case TraceEventType.Verbose:
                    return LogLevel.Debug;
                default:
                    return LogLevel.Debug;
            }
        }
    }
}
