/*
 * Sends application events through one lazily built NLog logger whose target comes from app
 * settings. That target is either a file whose path goes through ResolveKeyedPath or, by default,
 * a database target calling the Log_CreateEvent stored procedure. LogDetail and LogException fill
 * the coremessage and trackingnumber event properties that the database parameters read.
 * LogException then also records an error instance through Dapper on the connection string stored
 * during logger setup. Failures inside the logging calls are swallowed, so callers are not
 * interrupted.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using Dapper;
using NLog;
using NLog.Config;
using NLog.Targets;
using LandaRen.Core.Exceptions;
using LandaRen.Core.Servers;

namespace LandaRen.Core.Utilities
{
    public static class Log
    {
        /// <summary>
        /// Built once on the first Logger access and then shared; if setup throws it stays null, so
        /// the next access tries again.
        /// </summary>
        private static Logger logger;
        /// <summary>
        /// Assigned only when the database target is built inside the Logger getter; LogException
        /// reads it after calling Logger.Log, so that setup has run first.
        /// </summary>
        private static string loggingConnectionString;
        /// <summary>
        /// Guards the double-checked null test so concurrent first calls build the configuration
        /// only once.
        /// </summary>
        private static readonly object loggerLock = new object();

        private static Logger Logger
        {
            get
            {
                if (logger == null)
                    lock (loggerLock)
                    {
                        if (logger == null)
                        {
                            // Makes NLog raise errors from logging calls; the try blocks in the
                            // public methods catch them.
                            LogManager.ThrowExceptions = true;
                            var config = new LoggingConfiguration();

                            // Any LogTarget value other than "file", compared lower-cased, falls
                            // to the database target.
                            var logTarget = "database";
                            if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["LogTarget"]))
                                logTarget = ConfigurationManager.AppSettings["LogTarget"].ToLower();

                            Target target;
                            if (logTarget == "file")
                            {
                                // LogTargetPath may begin with a bracketed folder key such as
                                // "[CommonApplicationData]"; the archive settings move the old
                                // file aside on startup under a date-and-sequence name.
                                target = new FileTarget
                                {
                                    FileName = FileUtility.ResolveKeyedPath(ConfigurationManager.AppSettings["LogTargetPath"]),
                                    AutoFlush = true,
                                    CreateDirs = true,
                                    KeepFileOpen = true,
                                    ArchiveNumbering = ArchiveNumberingMode.DateAndSequence,
                                    ArchiveFileKind = FilePathKind.Absolute,
                                    ArchiveDateFormat = "MM-dd-yyyy",
                                    ArchiveOldFileOnStartup = true,
                                    ForceMutexConcurrentWrites = true,
                                    LineEnding = LineEndingMode.CRLF
                                };
                            }
                            else
                            {
                                // Kept in the static field for the error-instance insert in
                                // LogException.
                                loggingConnectionString = Server.BuildStartupLoggingConnection().SanitizeConnectionString();
                                // Each Insert at index 0 puts the new parameter ahead of the
                                // earlier ones, so the list ends in reverse of the code order;
                                // coremessage and trackingnumber are read from the event
                                // properties that LogDetail and LogException set.
                                target = new DatabaseTarget
                                {
                                    ConnectionString = loggingConnectionString,
                                    CommandType = CommandType.StoredProcedure,
                                    CommandText = "Log_CreateEvent"
                                };
                                ((DatabaseTarget)target).Parameters.Insert(0,
                                    new DatabaseParameterInfo("@machinename", "${machinename}"));
                                ((DatabaseTarget)target).Parameters.Insert(0,
                                    new DatabaseParameterInfo("@appdomain", "${appdomain:format={1\\}}"));
                                ((DatabaseTarget)target).Parameters.Insert(0,
                                    new DatabaseParameterInfo("@processname", "${processname}"));
                                ((DatabaseTarget)target).Parameters.Insert(0,
                                    new DatabaseParameterInfo("@processid", "${processid}"));
                                ((DatabaseTarget)target).Parameters.Insert(0,
                                    new DatabaseParameterInfo("@threadid", "${threadid}"));
                                ((DatabaseTarget)target).Parameters.Insert(0,
                                    new DatabaseParameterInfo("@threadname", "${threadname}"));
                                ((DatabaseTarget)target).Parameters.Insert(0,
                                    new DatabaseParameterInfo("@logged", "${date}"));
                                ((DatabaseTarget)target).Parameters.Insert(0,
                                    new DatabaseParameterInfo("@level", "${level}"));
                                ((DatabaseTarget)target).Parameters.Insert(0,
                                    new DatabaseParameterInfo("@message", "${message}"));
                                ((DatabaseTarget)target).Parameters.Insert(0,
                                    new DatabaseParameterInfo("@logger", "${logger}"));
                                ((DatabaseTarget)target).Parameters.Insert(0,
                                    new DatabaseParameterInfo("@hostname", "${local-ip}${literal:text='-'}${hostname}"));
                                ((DatabaseTarget)target).Parameters.Insert(0,
                                    new DatabaseParameterInfo("@trackingnumber",
                                        "${event-context:item=trackingnumber}"));
                                ((DatabaseTarget)target).Parameters.Insert(0,
                                    new DatabaseParameterInfo("@coremessage", "${event-context:item=coremessage}"));
                            }

                            config.AddTarget(logTarget, target);

                            // Without a LogLevel setting only Warn and above are written, and the
                            // "*" rule applies that minimum to every logger name.
                            var minimumLogLevel = !string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["LogLevel"]) ?
                                                     LogLevel.FromString(ConfigurationManager.AppSettings["LogLevel"]) : LogLevel.Warn;
                            var rule = new LoggingRule("*", minimumLogLevel, target);

                            config.LoggingRules.Add(rule);
                            // Replaces NLog's process-wide configuration, which QueueLog's Logger
                            // getter also assigns.
                            LogManager.Configuration = config;
                            logger = LogManager.GetLogger("Common");
                        }
                    }

                return logger;
            }
        }

        /// <summary>
        ///     Log a message.  This is used for informational messages intended for the guardian (Trace the stream of activities)
        /// </summary>
        public static void LogDetail(this ApplicationEnum appProduct, string location, string text,
                                     int? productTransactionNumber = null, TraceEventType eventType = TraceEventType.Information)
        {
            try
            {
                // The product name becomes the event's logger name, rendered by ${logger} into
                // @logger.
                var ev = new LogEventInfo(eventType.TraceToNLogLevel(), appProduct.ToString(), text);
                // Only the first 1500 characters of text go into coremessage, so a 2000-character
                // text keeps characters 0 to 1499, while the event message keeps all of it; a null
                // text throws here and nothing is logged.
                ev.Properties["coremessage"] = $"{eventType}: {location}: {text.Substring(0, text.Length > 1500 ? 1500 : text.Length)}";
                // -1 is recorded when no transaction number is given.
                ev.Properties["trackingnumber"] = productTransactionNumber ?? -1;
                Logger.Log(ev);
            }
            catch
            {
                // if we can't log (this just to the database) then don't bother the customer.  Provide them what they need from the API.
            }
        }

        /// <summary>
        ///     Log a message with an exception.  This is used for errors that will be stored in the general error table.
        ///     It is used to TRACE these particular errors.
        /// </summary>
        public static void LogException(ApplicationEnum application, string methodName, string logNote, Exception ex,
                                        TraceEventType severity = TraceEventType.Error)
        {
            // Passes a null tracking number, which the full overload records as -1.
            LogException(application, methodName, logNote, null, ex, severity);
        }

        /// <summary>
        ///     Log a message with an exception.  This is used for errors that will be stored in the general error table.
        ///     It is used to TRACE these particular errors.
        /// </summary>
        public static void LogException(ApplicationEnum application, string methodName, string logNote,
                                        int? trackingNumber, Exception ex, TraceEventType severity = TraceEventType.Error)
        {
            try
            {
                // With no exception the note itself is the message and the severity name serves as
                // the short text.
                var exceptionMsg = logNote;
                var exceptionMSgShort = severity.ToString();
                if (ex != null)
                {
                    exceptionMsg = ex.ExceptionAsText();
                    exceptionMSgShort = ex.Message;
                }

                var ev = new LogEventInfo(severity.TraceToNLogLevel(), application.ToString(), exceptionMsg);
                // Leaves room within 1500 characters for the short text and the "; " separator: a
                // 20-character ex.Message gives 1478, so a 2000-character note is cut to 1478. A
                // short text longer than 1498 makes this negative, Substring throws, and the catch
                // swallows it.
                var replaceLength = 1500 - exceptionMSgShort.Length - 2;
                var exceptionNote = logNote.Substring(0, logNote.Length > replaceLength ? replaceLength : logNote.Length);
                ev.Properties["coremessage"] = $"{severity}: {methodName}: {exceptionNote}; {exceptionMSgShort}";
                ev.Properties["trackingnumber"] = trackingNumber ?? -1;
                Logger.Log(ev);

                // Second write, outside NLog, to the LogErrorInstances_Insert procedure through
                // Dapper, which opens the connection for the call; the using closes it.
                using (var logcon = new SqlConnection(loggingConnectionString))
                {
                    var errorType = ex.ConvertErrorToType();
                    logcon.Execute(
                                   "LogErrorInstances_Insert", new
                                                               {
                                                                   ErrorTypeID = (int)errorType,
                                                                   ApplicationTypeID = (int)application,
                                                                   ApplicationName = application.ToString(),
                                                                   DateAdded = DateTime.Now
                                                               },
                                   null, null, CommandType.StoredProcedure);
                }
            }
            catch
            {
                // if we can't log (this just to the database) then don't bother the end user.  Provide them what they need from the API.
            }
        }
    }
}
