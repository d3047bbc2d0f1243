using ArchestrA.Diagnostics;

namespace Configurator
{
    /// <summary>
    /// A logger which logs the trace messages to a Log file only if the platform logger
    /// is not initialized and if the platform logger has been initialized then logs to the platform log.
    /// </summary>
    public class CustomLogger
    {
        /// <summary>
        /// Only static members are used; the private constructor keeps the class from being
        /// instantiated.
        /// </summary>
        private CustomLogger()
        {
        }

        public static void LogError(string message)
        {
            // Initialize is checked on every call, so each message goes to the platform log when
            // it returns true and otherwise to the temporary log file.
            if (Logger.Initialize())
            {
                Logger.LogError(message);
            }
            else
            {
                TextLogger.LogError(message);
            }
        }

        public static void LogTrace(string message)
        {
            if (Logger.Initialize())
            {
                Logger.LogTrace(message);
            }
            else
            {
                TextLogger.LogTrace(message);
            }
        }

        public static void LogWarning(string message)
        {
            if (Logger.Initialize())
            {
                Logger.LogWarning(message);
            }
            else
            {
                TextLogger.LogWarning(message);
            }
        }

        public static void LogInfo(string message)
        {
            if (Logger.Initialize())
            {
                Logger.LogInfo(message);
            }
            else
            {
                TextLogger.LogInfo(message);
            }
        }
    }
}
