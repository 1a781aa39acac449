/*
 * Records queue activity through its own lazily built NLog logger, configured from the QueueLog
 * app settings. The target is either a file or, by default, a database target that inserts each
 * event as a row of the QueueLog table. LogQueueMessage fills the queuename, messageinfo and
 * trackingnumber properties that the insert reads. LogQueueMessageWithException does the same with
 * the exception text and then inserts an error instance through Dapper, or falls back to
 * LogQueueMessage when no exception is given. The logger state is static and shared, and failures
 * while logging are swallowed.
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
    public class QueueLog
    {
        /// <summary>
        /// Built once on the first Logger access and shared by all callers; it stays null if setup
        /// throws, so the next call tries again.
        /// </summary>
        private static Logger logger;
        /// <summary>
        /// Set only in the database branch of the Logger setup, and read afterwards for the
        /// error-instance insert in LogQueueMessageWithException.
        /// </summary>
        private static string loggingConnectionString;
        private static readonly object loggerLock = new object();

        public QueueLog(string connectionString)
        {
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        private string ConnectionString { get; set; }

        private static Logger Logger
        {
            get
            {
                if (logger == null)
                    lock (loggerLock)
                        if (logger == null)
                        {
                            // Lets NLog errors surface as exceptions, which the catch blocks of
                            // both public methods absorb.
                            LogManager.ThrowExceptions = true;
                            var config = new LoggingConfiguration();

                            var logTarget = "database";
                            // Any QueueLogTarget value other than "file", compared lower-cased,
                            // selects the database target.
                            if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["QueueLogTarget"]))
                                logTarget = ConfigurationManager.AppSettings["QueueLogTarget"].ToLower();

                            Target target;
                            if (logTarget == "file")
                            {
                                // The path may start with a bracketed folder key for
                                // ResolveKeyedPath; a missing QueueLogTargetPath setting arrives
                                // there as null, StartsWith throws, and the logger stays unbuilt.
                                target = new FileTarget
                                {
                                    FileName = FileUtility.ResolveKeyedPath(ConfigurationManager.AppSettings["QueueLogTargetPath"]),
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
                                // Comes from the same Server.BuildStartupLoggingConnection call
                                // that Log uses.
                                loggingConnectionString =
                                    Server.BuildStartupLoggingConnection().SanitizeConnectionString();
                                // The INSERT binds by parameter name, for example @logger to
                                // Title, @message to QueueMessage and @messageinfo to MessageInfo.
                                // Each Insert at index 0 leaves the list in reverse of the code
                                // order.
                                target = new DatabaseTarget
                                {
                                    ConnectionString = loggingConnectionString,
                                    CommandType = CommandType.Text,
                                    CommandText = @"INSERT INTO [dbo].[QueueLog]
           ([TrackingNumber]
           ,[QueueName]
           ,[Severity]
           ,[Title]
           ,[Timestamp]
           ,[MachineName]
           ,[AppDomainName]
           ,[ProcessID]
           ,[ProcessName]
           ,[ThreadName]
           ,[Win32ThreadId]
           ,[QueueMessage]
           ,[MessageInfo])
     VALUES
           (@trackingnumber
           ,@queuename
           ,@level
           ,@logger
           ,@logged
           ,@machinename
           ,@appdomain
           ,@processid
           ,@processname
           ,@threadname
           ,@threadid
           ,@message
           ,@messageinfo)"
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
                                    new DatabaseParameterInfo("@properties", "${all-event-properties:separator=|}"));
                                ((DatabaseTarget)target).Parameters.Insert(0,
                                    new DatabaseParameterInfo("@callsite", "${callsite}"));
                                ((DatabaseTarget)target).Parameters.Insert(0,
                                    new DatabaseParameterInfo("@trackingnumber",
                                        "${event-context:item=trackingnumber}"));
                                ((DatabaseTarget)target).Parameters.Insert(0,
                                    new DatabaseParameterInfo("@queuename", "${event-context:item=queuename}"));
                                ((DatabaseTarget)target).Parameters.Insert(0,
                                    new DatabaseParameterInfo("@messageinfo", "${event-context:item=messageinfo}"));
                                ((DatabaseTarget)target).Parameters.Insert(0,
                                    new DatabaseParameterInfo("@exception", "${exception:tostring}"));
                            }

                            config.AddTarget(logTarget, target);

                            // Warn is used when QueueLogLevel is unset, and the "*" rule applies
                            // the minimum to every logger name.
                            var minimumLogLevel = LogLevel.Warn;
                            if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["QueueLogLevel"]))
                                minimumLogLevel = LogLevel.FromString(ConfigurationManager.AppSettings["QueueLogLevel"]);
                            var rule = new LoggingRule("*", minimumLogLevel, target);

                            config.LoggingRules.Add(rule);
                            // Replaces NLog's process-wide configuration, which Log's Logger
                            // getter also assigns; both then hand out a logger named "Common".
                            LogManager.Configuration = config;
                            logger = LogManager.GetLogger("Common");
                        }

                return logger;
            }
        }

        /// <summary>
        ///     Log a message.  This is used for informational messages intended for the guardian (Trace the stream of activities)
        /// </summary>
        public static void LogQueueMessage(ApplicationEnum application, string methodName, string queueName,
                                           string queueMessage, string messageNote = "", int? trackingNumber = null,
                                           TraceEventType severity = TraceEventType.Information)
        {
            try
            {
                // The application name becomes the event's logger name, written to the Title
                // column, and queueMessage fills the QueueMessage column.
                var ev = new LogEventInfo(severity.TraceToNLogLevel(), application.ToString(), queueMessage);
                ev.Properties["queuename"] = queueName;
                // For example, severity Information, method "Send" and note "retry 2" give
                // "Information: Send: retry 2".
                ev.Properties["messageinfo"] = $"{severity}: {methodName}: {messageNote}";
                // -1 is recorded when no tracking number is given.
                ev.Properties["trackingnumber"] = trackingNumber ?? -1;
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
        public static void LogQueueMessageWithException(ApplicationEnum application, string methodName,
                                                        string queueName, string queueMessage, Exception ex,
                                                        int? trackingNumber = null,
                                                        TraceEventType severity = TraceEventType.Error)
        {
            try
            {
                // Without an exception this is an ordinary queue message with an empty note, and
                // no error instance is inserted.
                if (ex == null)
                {
                    LogQueueMessage(application, methodName, queueName, queueMessage, string.Empty, trackingNumber,
                                    severity);
                    return; // No need to continue
                }

                // The full exception text takes the place of the note in MessageInfo.
                var exceptionMsg = ex.ExceptionAsText();
                var ev = new LogEventInfo(severity.TraceToNLogLevel(), application.ToString(), queueMessage);
                ev.Properties["queuename"] = queueName;
                ev.Properties["messageinfo"] = $"{severity}: {methodName}: {exceptionMsg}";
                ev.Properties["trackingnumber"] = trackingNumber ?? -1;
                Logger.Log(ev);

                // Second write, through Dapper, to the LogErrorInstances_Insert procedure; it
                // relies on loggingConnectionString, which the Logger access just above has set
                // up. DateAdded uses local time.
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
