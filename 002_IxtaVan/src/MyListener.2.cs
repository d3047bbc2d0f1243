/*
 * A trace listener that writes each message to a log stream with a time prefix and, when built
 * with a delegate, also forwards messages starting with "mingui:" (any letter case) to that
 * delegate without the prefix.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Globalization;

namespace IxtaVan
{
    public class MyListener : TraceListener
    {
        StreamWriter elog;

        DelegateMinGuiText minguidel;

        public MyListener(StreamWriter eLog)
        {
            this.elog = eLog;
        }

        public MyListener(StreamWriter eLog , DelegateMinGuiText del)
        {
            this.elog = eLog;
            minguidel = del;
        }

        public override void WriteLine(string message)
        {

            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            if (this.minguidel != null)
            {
                if (message.ToLower().StartsWith("mingui:") == true)
                {
                    // Remove(0, 7) drops the seven-character prefix, so "MinGui:Copying files"
                    // reaches the delegate as "Copying files".
                    this.minguidel(message.Remove(0, 7));
                }
            }

            // A null or disposed writer is ignored, so tracing after ReportErrors.Dispose has
            // closed the log does not throw.
            try
            {
                
                if (this.elog != null)
                {
                    // "hh" is the 12-hour clock with no AM/PM marker, so 14:05:09 is written as
                    // "02:05:09".
                    string stef = DateTime.Now.ToString("hh:mm:ss", CultureInfo.InvariantCulture );
                    this.elog.WriteLine(stef + " " + message);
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
            // Write is routed to WriteLine, so every partial Write becomes its own timestamped
            // line.
            this.WriteLine(message);
        }

    }
}
