/*
 * Sends System.Diagnostics Trace output to a new log file under the local application data folder
 * for as long as this instance lives. The constructor creates the folder chain, opens a
 * timestamped file and registers a listener on the process-wide Trace listener collection. Dispose
 * closes the underlying writer.
 */
using System;
using System.Diagnostics;
using System.Security;
using System.IO;

namespace Configurator.Common
{
    public class DebugTracing : IDisposable
    {
        private StreamWriter errlog;

        [SecurityCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public DebugTracing()
        {
            //  Fetch the path to the applications local appdata folder
            String appDataFolder = System.IO.Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Galleto");

            if (!System.IO.Directory.Exists(appDataFolder))
            {
                System.IO.Directory.CreateDirectory(appDataFolder);
            }

            appDataFolder = System.IO.Path.Combine(appDataFolder, "ConfigLogs");

            if (!System.IO.Directory.Exists(appDataFolder))
            {
                System.IO.Directory.CreateDirectory(appDataFolder);
            }

            // The format uses hh, the 12-hour field, so a run at 14:05:09 contributes 020509 to
            // the name.
            String logFileName = "ConfigLog" + System.DateTime.Now.ToString("yyyyMMddhhmmss") + ".log";

            String logFile = System.IO.Path.Combine(appDataFolder, logFileName);

            errlog = new System.IO.StreamWriter(logFile);
            // AutoFlush pushes each trace line to disk as soon as it is written.
            errlog.AutoFlush = true;
            // Trace writes from all threads then go through one global lock.
            Trace.UseGlobalLock = true;
            Trace.Listeners.Add(new TextWriterTraceListener(errlog));
        }

        public void Dispose()
        {
            errlog.Dispose();
        }

    }
}
