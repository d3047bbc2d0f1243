// Stand-in for ArchestrA.Diagnostics.Logger, the platform logger the Configurator tries first
// (001_Configurator/src/CustomLogger.cs). The platform logger is not available here: this one is
// "installed" when the environment variable ARCHESTRA_LOGFILE names a file it can write; it then
// appends each message with its time and kind. Without it Initialize is false and the Configurator
// logs through its own TextLogger.
using System;
using System.IO;

namespace ArchestrA.Diagnostics
{
    public static class Logger
    {
        private static readonly object lockObject = new object();

        public static bool Initialize()
        {
            string file = Environment.GetEnvironmentVariable("ARCHESTRA_LOGFILE");
            if (string.IsNullOrEmpty(file))
            {
                return false;
            }
            try
            {
                lock (lockObject)
                {
                    using (File.AppendText(file)) { }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void LogError(string message) { Write("Error", message); }

        public static void LogTrace(string message) { Write("Trace", message); }

        public static void LogWarning(string message) { Write("Warning", message); }

        public static void LogInfo(string message) { Write("Info", message); }

        private static void Write(string kind, string message)
        {
            lock (lockObject)
            {
                File.AppendAllText(Environment.GetEnvironmentVariable("ARCHESTRA_LOGFILE"),
                    DateTime.Now.ToString("HH:mm:ss.fff") + " " + kind + ": " + message + Environment.NewLine);
            }
        }
    }
}
