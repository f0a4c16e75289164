using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace ADBulkContacts.Common.Tracing
{
    public static class Logger
    {
        /// <summary>
        /// The name of the Trace Listener that will log our results
        /// </summary>
        public const string TraceListenerName = "ADBulkContacts";

        /// <summary>
        /// Default Windows Event Log Source
        /// </summary>
        public const string DefaultEventLogSource = "AD Bulk Contacts";

        /// <summary>
        /// Windows Event Log name
        /// </summary>
        public const string EventLogName = "Application";

        /// <summary>
        /// Starts logging to specified file
        /// </summary>
        /// <param name="filePath">The log file path</param>
        public static void StartLogging(string filePath)
        {
            //Let's ensure the directories exist before we attempt to write to folder
            var directoryName = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            //We dont want to start logging if we are already logging, thus we create one Trace Listener
            //per run
            if (!IsLoggingEnabled())
            {
                var listener = new TextWriterTraceListener(filePath, TraceListenerName);
                // The path is stored on the listener so GetLogFilePath and Clear can find it again
                // after the call returns.
                listener.Attributes["FILENAME"] = filePath;

                Trace.Listeners.Add(listener);
                // AutoFlush is a global Trace setting and stays on after StopLogging.
                Trace.AutoFlush = true;
            }
        }

        /// <summary>
        /// Stops the logging to file and also removes the listener
        /// </summary>
        public static void StopLogging()
        {
            var listener = GetTraceListener();
            if (listener != null)
            {
                Trace.Listeners.Remove(listener);
                // Removed from the collection first so no other write reaches the listener while
                // it is closing.
                listener.Close();
                listener.Dispose();
            }
        }

        /// <summary>
        /// Is logging enabled
        /// </summary>
        /// <returns>True if logging is enabled otherwise false</returns>
        public static bool IsLoggingEnabled()
        {
            return GetTraceListener() != null;
        }

        /// <summary>
        /// Gets the log file path
        /// </summary>
        /// <returns>The log file path, a NULL value indicates that logging has not been started</returns>
        public static string GetLogFilePath()
        {
            // Null when logging has not started.
            return GetTraceListener()?.Attributes["FILENAME"];
        }

        /// <summary>
        /// Looks the listener up by name in the global Trace.Listeners, so a listener from
        /// elsewhere with the same name would be treated as this one.
        /// </summary>
        private static TraceListener GetTraceListener()
        {
            foreach (TraceListener listener in Trace.Listeners)
            {
                if (listener.Name == TraceListenerName)
                {
                    return listener;
                }
            }

            return null;
        }

        public static void Write(string message)
        {
            // Goes to every Trace listener, not only the file listener.
            Trace.WriteLine($"{DateTime.Now}: {message}");
        }

        public static void Write(string format, params object[] args)
        {
            Write(string.Format(format, args));
        }

        public static void Write(Exception ex)
        {
            Write(GetExceptionInfo(ex));
        }

        #region Event Log

        /// <summary>
        /// Writes a message to the Event Log
        /// </summary>
        /// <param name="ex">The exception to write</param>
        public static void WriteToEventLog(Exception ex)
        {
            WriteToEventLog(GetExceptionInfo(ex), DefaultEventLogSource, EventLogEntryType.Error);
        }

        /// <summary>
        /// Writes a message to the Event Log
        /// </summary>
        /// <param name="ex">The exception to write</param>
        /// <param name="source">Event Log source</param>
        public static void WriteToEventLog(Exception ex, string source)
        {
            WriteToEventLog(GetExceptionInfo(ex), source, EventLogEntryType.Error);
        }

        public static void WriteToEventLog(string message)
        {
            WriteToEventLog(message, DefaultEventLogSource, EventLogEntryType.Information);
        }

        public static void WriteToEventLog(string message, EventLogEntryType entryType)
        {
            WriteToEventLog(message, DefaultEventLogSource, entryType);
        }

        /// <summary>
        /// Creating an event source needs administrative rights, so the first write from a
        /// non-elevated process can throw. A source created here may only be usable after a
        /// restart.
        /// </summary>
        public static void WriteToEventLog(string message, string source, EventLogEntryType entryType)
        {
            // Create source 
            if (!EventLog.SourceExists(source))
                EventLog.CreateEventSource(source, EventLogName);

            EventLog.WriteEntry(source, message, entryType);
        }
        #endregion

        /// <summary>
        /// If logging was never started, logFilePath is null and StartLogging(null) throws.
        /// </summary>
        public static void Clear()
        {
            var logFilePath = GetLogFilePath();
            StopLogging();

            //Clear the file
            if (File.Exists(logFilePath))
            {
                File.WriteAllText(logFilePath, string.Empty);
            }

            // Restarting opens the file again, so it starts empty.
            StartLogging(logFilePath);
        }


        /// <summary>
        /// Nests inner exceptions recursively, each in its own block, so a chain of depth N gives N
        /// blocks.
        /// </summary>
        private static string GetExceptionInfo(Exception ex)
        {
            if (ex == null)
            {
                return string.Empty;
            }

            var stringBuilder = new StringBuilder();

            stringBuilder.AppendLine();
            stringBuilder.AppendLine("Exception information:");
            stringBuilder.AppendLine("--------------------------------------------------");
            stringBuilder.Append("Message: ");
            stringBuilder.AppendLine(ex.Message);
            stringBuilder.AppendLine("Stack Trace: ");
            stringBuilder.AppendLine(ex.StackTrace);
            stringBuilder.AppendLine("--------------------------------------------------");

            if (ex.InnerException != null)
            {
                stringBuilder.AppendLine("Inner exception");
                stringBuilder.AppendLine(GetExceptionInfo(ex.InnerException));
            }

            return stringBuilder.ToString();
        }
    }
}
