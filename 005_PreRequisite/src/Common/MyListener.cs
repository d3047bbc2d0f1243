/*
 * Trace listener that writes each non-empty message as a timestamped line to a StreamWriter the
 * caller supplies; Write also ends the line.
 */
using System;
using System.Globalization;
using System.IO;
using System.Diagnostics;

namespace PreRequisite.Common
{
    public class MyListener : TraceListener
    {
        private StreamWriter elog;
        public MyListener(StreamWriter eLog)
        {
            elog = eLog;
        }
        public override void WriteLine(string message)
        {
            // Messages sent after the writer is disposed are dropped rather than thrown.
            try
            {
                if (elog != null && !string.IsNullOrEmpty(message))
                {
                    // hh is the 12-hour clock with no AM/PM mark, so 14:05:09 is logged as
                    // 02:05:09.
                    elog.WriteLine(DateTime.Now.ToString("hh:mm:ss", CultureInfo.InvariantCulture) + " " + message);
                }
            }
            catch (NullReferenceException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }
        public override void Write(string message)
        {
            WriteLine(message);
        }
    }
}
