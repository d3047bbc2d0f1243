using System;
using System.Diagnostics;
using System.IO;

namespace Configurator
{
    /// <summary>
    /// A Custom logger class which logs the trace messages to a Log file.
    /// </summary>
    public class TextLogger
    {
        #region Constants.
        /// <summary>
        /// log file name.
        /// </summary>
        private const string LogFileName = "Configurator";

        #endregion

        #region Private member varaiables.

        /// <summary>
        /// Object to lock
        /// </summary>
        private static object lockObject;

        /// <summary>
        /// file stream to log file
        /// </summary>
        private static StreamWriter fileStream;

        /// <summary>
        /// Path to the log file.
        /// </summary>
        private static string logFilepath;

        #endregion

        #region Constructor

        /// <summary>
        /// Runs once, on first use of the class. The file is named Configurator plus a
        /// yyyyMMddhhmmss stamp with a 12-hour hh, plus .log, so there is one file per process
        /// start.
        /// </summary>
        static TextLogger()
        {
            lockObject = new object();
            logFilepath = string.Empty;
            logFilepath = Path.GetTempPath();
            if (!Directory.Exists(logFilepath))
            {
                Directory.CreateDirectory(logFilepath);
            }

            string fileName = LogFileName + DateTime.Now.ToString("yyyyMMddhhmmss") + ".log";
            logFilepath = Path.Combine(logFilepath, fileName);
            if (fileStream == null)
            {
                // StreamWriter creates the file, or overwrites it if a file with the same name
                // exists.
                fileStream = new StreamWriter(logFilepath);
            }

            // The listener joins the process-wide Trace listeners, so every Trace write in the
            // process reaches this file, not only writes from this class.
            TextWriterTraceListener listener = new TextWriterTraceListener(fileStream);
            System.Diagnostics.Trace.Listeners.Add(listener);
            // AutoFlush pushes each write to disk without an explicit Flush; the global lock
            // serializes listener access.
            System.Diagnostics.Trace.UseGlobalLock = true;
            System.Diagnostics.Trace.AutoFlush = true;
        }

        private TextLogger()
        {
        }

        #endregion


        #region Public static API method.
        /// <summary>
        /// Log method to be used to dump the error messages to the tracing framework.
        /// </summary>
        /// <param name="message">Message to be logged.</param>
        public static void LogError(string message)
        {
            WriteLine(message, TraceEventType.Error.ToString());
        }

        /// <summary>
        /// Log method to be used to dump the Trace messages to the tracing framework.
        /// </summary>
        /// <param name="message">Message to be logged.</param>
        public static void LogTrace(string message)
        {
            WriteLine(message, TraceEventType.Verbose.ToString());
        }

        /// <summary>
        /// Log method to be used to dump the warning/error messages to the tracing framework.
        /// </summary>
        /// <param name="message">Message to be logged.</param>
        public static void LogWarning(string message)
        {
            WriteLine(message, TraceEventType.Warning.ToString());
        }

        /// <summary>
        /// Log method to be used to dump the informational messages to the tracing framework.
        /// </summary>
        /// <param name="message">Message to be logged.</param>
        public static void LogInfo(string message)
        {
            WriteLine(message, TraceEventType.Information.ToString());
        }

        /// <summary>
        /// Actual logging implementation.
        /// </summary>
        /// <param name="message">Message to be logged.</param>
        /// <param name="argCategory">The category of the message.</param>
        private static void WriteLine(string message, string argCategory)
        {
            // Keeps the timestamp and its message together when several threads log at once.
            lock (lockObject)
            {
                // Timestamps must appear in all log messages. Since we are using a custom logger that appends
                // timestamps at wrong end we are explicitly passing the timestamp. 
                Trace.Write(DateTime.Now.ToString("hh:mm:ss") + " ");
                // Written as "category: message". A ConfigStatusTraceListener ignores these,
                // because the category is never "Log".
                Trace.WriteLine(message, argCategory);
            }
        }

        #endregion
    }
}
