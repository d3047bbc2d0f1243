/*
 * Trace listener that writes each message to a StreamWriter log, prefixed with an hh:mm:ss
 * timestamp in the invariant culture, and forwards messages beginning with "mingui:" in any case
 * to an optional delegate.
 */
namespace IxtaVan
{
    using System;
    using System.Diagnostics;
    using System.IO;

    public class MyListener : TraceListener
    {
        StreamWriter elog;
        DelegateMinGuiText minguidel;

        public MyListener(StreamWriter eLog)
        {
            elog = eLog;
        }

        public MyListener(StreamWriter eLog, DelegateMinGuiText del)
        {
            elog = eLog;
            minguidel = del;
        }

        public override void WriteLine(string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            if (minguidel != null && message.ToLower().StartsWith("mingui:"))
            {
                // Strips the seven-character prefix, so "MinGui:Copying files" reaches the
                // delegate as "Copying files"; the log still gets the full message.
                minguidel(message.Remove(0, 7));
            }
            try
            {
                if(elog != null)
                {
                    elog.WriteLine(System.DateTime.Now.ToString("hh:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + " " + message);
                }
            }
            catch (NullReferenceException)
            {
                // don't care
            }
            catch (ObjectDisposedException)
            {
                // don't care
            }
        }

        /// <summary>
        /// Routing Write to WriteLine gives every fragment its own timestamped line.
        /// </summary>
        public override void Write(string message)
        {
            WriteLine(message);
        }
    }
}
