/*
 * Writes a per-run XML log under the common application data folder. The constructor opens a
 * timestamped file and starts a Messages root element. WriteLog adds text inside that element and
 * flushes it at once. Dispose closes the element and the document and flushes, so the file is
 * well-formed only after Dispose runs.
 */
using System;
using System.IO;
using System.Xml;
using System.Security;

namespace Configurator.Common
{
    public class SilentLogging : IDisposable
    {
        XmlTextWriter SilentLog;
        TextWriter tw;

        public SilentLogging()
        {
            //  Fetch the path to the common appdata folder
            String appCommonAppData = System.IO.Path.Combine(
                System.Environment.GetFolderPath(
                System.Environment.SpecialFolder.CommonApplicationData), "Galleto");

            if (!System.IO.Directory.Exists(appCommonAppData))
            {
                System.IO.Directory.CreateDirectory(appCommonAppData);
            }

            String appDataFolder = Path.Combine(appCommonAppData, "SilentConfigurator");

            if (!System.IO.Directory.Exists(appDataFolder))
            {
                System.IO.Directory.CreateDirectory(appDataFolder);
            }

            String logFileName = "Configurator" + System.DateTime.Now.ToString("yyyyMMddhhmmss") + ".xml";

            String logFile = Path.Combine(appDataFolder, logFileName);

            tw = new StreamWriter(logFile);

            SilentLog = new XmlTextWriter(tw);

            SilentLog.WriteStartDocument();
            SilentLog.WriteStartElement("Messages");
        }

        public void WriteLog(String msg)
        {
            // WriteRaw adds msg without escaping, so callers must pass well-formed XML fragments.
            // Plain text containing '<' or '&' would break the document.
            SilentLog.WriteRaw(msg);
            tw.Flush();
        }

        public void Dispose()
        {
            SilentLog.WriteEndElement();
            SilentLog.WriteEndDocument();
            tw.Flush();
        }

    }
}
