/*
 * Routes install diagnostics and user-facing messages. The constructor builds a per-product folder
 * under the common program files directory, records it in the shared state table and opens a
 * timestamped, auto-flushing log there. AddTraceErr then attaches a trace listener on that writer.
 * Warnings and errors are always traced, and they are also shown in a message box unless the state
 * marked the install silent. SetupMsiLogging separately turns on MSI engine logging once per
 * process; the label methods store and read back one key=value line per product folder, and
 * Dispose closes tracing and the writer.
 */
using System;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Security;
using System.ComponentModel;
using System.Security.Policy;
using System.Security.Permissions;
using System.Globalization;

using WW.MSI;
using WW.MSI.Interop;

using System.Diagnostics.CodeAnalysis;
using IxtaVan.ViewModels;

namespace IxtaVan
{
    [DataContract]
    public class ReportErrors : IDisposable

    {
        /// <summary>
        /// Relative folder under the common program files directory; the constructor and both label
        /// methods combine it with a product GUID, so changing it moves all of these files
        /// together.
        /// </summary>
        public static string InstallInfoDir = @"ArchestrA\Install";

        /// <summary>
        /// Process-wide guard, set only after the first SetupMsiLogging call completes, so later
        /// calls return without opening another MSI log.
        /// </summary>
        static bool AlreadyLogging = false;

        /// <summary>
        /// Copied from the state table in the constructor; when true, warnings and errors are only
        /// traced and no message box is shown.
        /// </summary>
        private bool SilentInstall = false;
        /// <summary>
        /// Auto-flushing writer on the ILog file; it is handed to the trace listener in AddTraceErr
        /// and disposed in Dispose.
        /// </summary>
        private StreamWriter errlog;
        private Hashtable m_StateValues;
        /// <summary>
        /// Source of the message box title; it stays null if the state entry is missing or is not a
        /// LocalizedStrings, so non-silent reporting needs that entry set.
        /// </summary>
        private LocalizedStrings lss = null;


        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", 
            Justification="Reviewed")]
        public static void SetupMsiLogging(string directoryPath)
        {
            if (AlreadyLogging)
                return;

	        StringBuilder PathLog = new StringBuilder();

	        // Setup logging: DateTime to string not a issue for the logging. 
            // added invariance anyway, because its there
	        string FullOutPath= Path.Combine(directoryPath, "MSI" + DateTime.Now.ToString("yyyyMMddhhmmss", CultureInfo.InvariantCulture) + ".log");
	        // For directoryPath C:\Logs the path becomes C:\Logs\MSI followed by a 14-digit
	        // timestamp and .log.
	        PathLog.Append(FullOutPath);
	        // The flag below is set only after this call returns, so an exception here leaves a
	        // later call free to try again.
	        Installer.EnableLog (InstallLogMode.Everything, PathLog.ToString(), InstallLogAttributes.FlushEachLine);
            // The second argument of Trace.WriteLine is the category, so entries are tagged with
            // the event type name.
            Trace.WriteLine("Logging path is " + PathLog.ToString(), TraceEventType.Information.ToString());
            AlreadyLogging = true;
        }

        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
            Justification="Reviewed")]
        public ReportErrors(Hashtable State)
        {
            // State is required because every later step in the constructor reads from it.
            if (State == null)
            {
                throw new ArgumentNullException("State");
            }

            m_StateValues = State;
            // The as cast yields null instead of throwing for a missing or mistyped entry.
            lss = m_StateValues[StateConstants.LOCALIZECLASS] as LocalizedStrings;
            // Unboxing cast: a missing SILENTINSTALL entry throws NullReferenceException and a
            // non-bool value throws InvalidCastException, so callers must set it before
            // constructing.
            SilentInstall = (bool) State[StateConstants.SILENTINSTALL];

            // output trace to the same directory the install listens
            string mypath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles),
                InstallInfoDir);

            // CreateDirectory creates any missing parents and does nothing if the folder exists,
            // so repeated runs reuse the same product folder.
            Directory.CreateDirectory(mypath);
            // The product GUID entry must be a string; a null value makes Path.Combine throw.
            string commondataPath = Path.Combine(mypath, (string)State[StateConstants.MAINPRODUCTGUID]);
            Directory.CreateDirectory(commondataPath);

            // Writes the folder back into the shared table so other code using the same state can
            // find this run's files.
            State[StateConstants.INSTALLINFODIR] = commondataPath;

            // Each construction opens a new log named ILog plus a 14-digit timestamp.
            string errfile = "ILog" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".log";
            string logPath = Path.Combine(commondataPath, errfile);

            errlog = new StreamWriter(logPath);
            // AutoFlush pushes every write to disk at once, so the log holds everything written
            // even if Dispose is never reached.
            errlog.AutoFlush = true;

            // Makes Trace take a global lock around listener calls, serializing trace writes from
            // several threads.
            Trace.UseGlobalLock = true;
            
        }

        /// <summary>
        /// Must follow the constructor because it wraps errlog; each call adds another listener
        /// instead of replacing one.
        /// </summary>
        public void AddTraceErr()
        {
            Trace.Listeners.Add(new MyListener(errlog));
            Trace.WriteLine(DateTime.Now.ToLongDateString());
        }

        private string BrowseForDialogLableFileName = "BrowseForDialogLable.txt";

        /// <summary>
        /// Returns txt unchanged to the caller; only this path sets the message box theme, so the
        /// error path shows whatever theme was last assigned.
        /// </summary>
        public string ReportAnWarning(string txt, string logtxt, string tTheme)
        {
            // logtxt goes to the trace log and txt to the user, so the logged and displayed texts
            // may differ.
            Trace.WriteLine(logtxt, TraceEventType.Warning.ToString());
            if (!SilentInstall)
            {
                // Culture and theme are static settings on the message box, so they are assigned
                // right before each Show.
                DisplayMessageBox.CurrentCulture = LocalizationSupport.Culture;
                DisplayMessageBox.theme = tTheme;
                DisplayMessageBox.Show(txt, lss.LocalizedFormTitle, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.Warning);
            }
            return txt;
        }

        /// <summary>
        /// Same flow as ReportAnWarning, with the Error category and icon and no theme argument.
        /// </summary>
        public string ReportAnError(string txt, string logtxt)
        {
            Trace.WriteLine(logtxt, TraceEventType.Error.ToString());
            if (!SilentInstall)
            {
                DisplayMessageBox.CurrentCulture = LocalizationSupport.Culture;
                DisplayMessageBox.Show(txt, lss.LocalizedFormTitle, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.Error);
            }
            return txt;
        }

        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
            Justification="Reviewed")]
        public void ReportWin32Error(int errorNumber)
        {
	        // A Win32Exception built from a code looks up the system message text for that code.
	        Win32Exception excp = new Win32Exception(errorNumber);
            // For errorNumber 5 the result is the system text followed by " (5)"; the invariant
            // culture keeps the number as plain digits.
            string errormessgae = excp.Message + " (" + errorNumber.ToString(CultureInfo.InvariantCulture) + ")";
	        ReportAnError(errormessgae,errormessgae);
        }

        /// <summary>
        /// Used to create a file under a product's installdir information,
        /// which stores the Lable for Independent component which will be shown in wizard in feature form
        /// </summary>
        /// <param name="ownerguid">product guid, under which the file will be created</param>
        /// <param name="lable">Lable for Independent component which will be shown in wizard in feature form</param>
        public void CreateLableForIndependentComponent(String ownerguid, String lable)
        {
            // Any failure, such as a missing product folder, which this method does not create, is
            // only traced as a warning, and the caller gets no signal.
            try
            {
                Trace.Write("Writing lable details for Independent Components", TraceEventType.Information.ToString());
                string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), 
                    InstallInfoDir, ownerguid, BrowseForDialogLableFileName);
                        
                Trace.Write("Writing lable details for Independent Components to " + filePath, TraceEventType.Information.ToString());
                // Passing false truncates an existing file, so each call replaces the previously
                // stored label.
                using (StreamWriter outfile = new StreamWriter(filePath, false))
                {
                    // One key=value line that ReadLableForIndependentComponent parses; for the
                    // label Tools the line is BrowseDialogLable=Tools.
                    String str = "BrowseDialogLable=" + lable;
                    Trace.Write("String to Write in File is " + str, TraceEventType.Information.ToString());
                    outfile.WriteLine(str);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Caught during CreateLableForIndependentComponent", TraceEventType.Warning.ToString());
                Trace.WriteLine("Exception is " + ex.Message, TraceEventType.Warning.ToString());
            }
           
        }

        /// <summary>
        /// Used to read a file under a product's installdir information,
        /// which store the Lable for Independent component which will be shown in wizard in feature form
        /// </summary>
        /// <param name="ownerguid">product guid, from under which the file will be read</param>
        /// <returns>Lable for Independent component</returns>
        public String ReadLableForIndependentComponent(String ownerguid)
        {
            // The empty string is returned for a missing or empty file, a different key, or any
            // exception.
            String Lable = String.Empty;
            try
            {
                Trace.Write("Reading Browse lable details for Independent Components", TraceEventType.Information.ToString());
                string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), 
                    InstallInfoDir, ownerguid, BrowseForDialogLableFileName);
                Trace.Write("Reading Browse lable details for Independent Components from " + filePath, TraceEventType.Information.ToString());

                if(File.Exists(filePath))
                {
                    Trace.WriteLine("File Exists Reading Details", TraceEventType.Information.ToString());
                    using (StreamReader infile = new StreamReader(filePath))
                    {
                        // Only the first line of the file is examined.
                        String readstr = infile.ReadLine();
                        if (string.IsNullOrEmpty(readstr))
                        {
                            Trace.WriteLine("File is Empty", TraceEventType.Information.ToString());
                        }
                        else
                        {
                            Trace.WriteLine("Read String is " + readstr, TraceEventType.Information.ToString());
                            // Splitting on every '=' keeps only the text before a second '=':
                            // BrowseDialogLable=A=B yields A.
                            String[] readSplit = readstr.Split(new char[] { '=' });
                            // String.Compare without options is case-sensitive, so the key must
                            // match exactly; the Length check rejects a line that has no '='.
                            if (String.Compare(readSplit[0], "BrowseDialogLable") == 0 && readSplit.Length > 1)
                            {
                                Lable = readSplit[1];

                            }
                        }
                    }
                }
                else
                {
                    Trace.WriteLine("File Doesn't Exists ", TraceEventType.Information.ToString());
                }
                               
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Caught during ReadLableForIndependentComponent", TraceEventType.Warning.ToString());
                Trace.WriteLine("Exception is " + ex.Message, TraceEventType.Warning.ToString());
               
            }
            Trace.WriteLine("Return String is " + Lable, TraceEventType.Information.ToString());
            return Lable;
        }

        /// <summary>
        /// Trace.Close flushes and closes the registered trace listeners before the writer itself
        /// is disposed.
        /// </summary>
        public void Dispose()
        {
            Trace.Close();
            errlog.Dispose();
        }
    }
}
