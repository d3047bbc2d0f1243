/*
 * Sets up installer logging and reports warnings and errors to the log and, unless the install is
 * silent, to a message box. The constructor reads the localized strings and silent flag from the
 * shared State table, creates a log folder under Common Program Files named by the main product
 * GUID, writes that folder back into State, and opens an auto-flushing log file. AddTraceErr then
 * attaches a MyListener to that file, so it must follow construction. SetupMsiLogging separately
 * turns on MSI logging once per application domain, and Dispose closes the trace listeners and the
 * log.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Globalization;
using System.Collections;
using System.Diagnostics;
using System.Security.Permissions;
using System.Security;
using System.Text;
using IxtaVan.ViewModels;


namespace IxtaVan
{
    [Serializable]
    public class ReportErrors : IDisposable
    {
        /// <summary>
        /// Relative path, combined with the Common Program Files folder by the constructor.
        /// </summary>
        public static string InstallInfoDir = "ElleLix\\Install";
        private StreamWriter errlog;
        private Hashtable m_StateValues;
        private LocalizedStrings lss;
        /// <summary>
        /// Static, so shared by all instances; SetupMsiLogging does its work only on the first call
        /// in the application domain.
        /// </summary>
        private static bool AlreadyLogging = false;

        bool SilentInstall;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        public static void SetupMsiLogging(string directoryPath)
        {
            if (ReportErrors.AlreadyLogging == true)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            // "hh" is the 12-hour clock, so runs twelve hours apart on the same day with the same
            // minute and second get the same file name.
            string filename = Path.Combine(directoryPath, "MSI" + DateTime.Now.ToString("yyyyMMddhhmmss", CultureInfo.InvariantCulture) + ".log");
           
            sb.Append(filename);

            QUAVIRA.MSI.InstallLogMode LogValue = (QUAVIRA.MSI.InstallLogMode.FATALEXIT |
                                                 QUAVIRA.MSI.InstallLogMode.PROPERTY |
                                                 QUAVIRA.MSI.InstallLogMode.ERROR |
                                                 QUAVIRA.MSI.InstallLogMode.WARNING |
                                                 QUAVIRA.MSI.InstallLogMode.USER |
                                                 QUAVIRA.MSI.InstallLogMode.INFO |
                                                 QUAVIRA.MSI.InstallLogMode.INITIALIZEUI |
                                                 QUAVIRA.MSI.InstallLogMode.RESOLVESOURCE |
                                                 QUAVIRA.MSI.InstallLogMode.EXECUTEACTION |
                                                 QUAVIRA.MSI.InstallLogMode.OUTOFDISKSPACE);

            // APPEND means a file of that name already present is added to, not replaced.
            QUAVIRA.MSI.Installer.EnableLog(LogValue, sb.ToString(), QUAVIRA.MSI.InstallLogAttributes.APPEND);
            Trace.WriteLine("Logging path is " + sb.ToString(), TraceEventType.Information.ToString());

            // Set only after EnableLog returns, so if EnableLog throws, a later call tries again.
            ReportErrors.AlreadyLogging = true;

        }

        /// <summary>
        /// Setup the logging destinations.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        public ReportErrors(Hashtable State)
        {
            if (State == null)
            {
                throw new ArgumentNullException("State");
            }

            this.m_StateValues = State;

            // An "as" cast, so a missing or wrongly typed entry leaves lss null; the Report
            // methods then fail when not silent, because they read its LocalizedFormTitle.
            this.lss = this.m_StateValues[StateConstants.LOCALIZECLASS] as LocalizedStrings;

            // Unboxing throws if the entry is missing or not a bool, so State must hold
            // SILENTINSTALL before construction.
            this.SilentInstall = (bool)State[StateConstants.SILENTINSTALL];


            // Create the directory for the error log
            string folderCommon = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            string commonpath = Path.Combine(folderCommon, ReportErrors.InstallInfoDir);
            Directory.CreateDirectory(commonpath);
            // Each product GUID gets its own subfolder; a null GUID makes Path.Combine throw.
            string logpath = Path.Combine(commonpath, (String)State[StateConstants.MAINPRODUCTGUID]);
            Directory.CreateDirectory(logpath);

            // Written back into the caller's table so later steps can locate this log folder.
            State[StateConstants.INSTALLINFODIR] = logpath;


            string strFileName = "ILog" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".log";

            string sstrFullPath = Path.Combine(logpath, strFileName);
           
            // This StreamWriter constructor creates the file or overwrites an existing one of the
            // same name.
            errlog = new StreamWriter(sstrFullPath);
            errlog.AutoFlush = true;

            // Makes Trace call its listeners under one global lock.
            System.Diagnostics.Trace.UseGlobalLock = true;
          }

        public void AddTraceErr()
        {
            // Each call adds another listener, so calling this twice writes every trace line to
            // the file twice.
            Trace.Listeners.Add(new MyListener(errlog));
            Trace.WriteLine(DateTime.Now.ToLongDateString());
        }

        public string ReportAnWarning(String txt, String logtxt)
        {
            Trace.WriteLine(logtxt, TraceEventType.Warning.ToString());

            // In a silent install nothing is shown, but the text is still logged and returned.
            if (this.SilentInstall == false)
            {
                DisplayMessageBox.Show(txt, this.lss.LocalizedFormTitle, DisplayMessageBoxButton.OK , DisplayMessageBoxImage.Warning);
            }
            return txt;

        }

        public string ReportAnError(string txt, String logtxt)
        {
            Trace.WriteLine(logtxt, TraceEventType.Error.ToString());

            if (this.SilentInstall == false)
            {
                DisplayMessageBox.Show(txt, this.lss.LocalizedFormTitle, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.Error);
            }
               
             
            return txt;

        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        public void ReportWin32Error(int errorNumber)
        {
            //Get the message for the specified error
            Win32Exception myException = new Win32Exception(errorNumber);

            // The message comes from the system for that code; on an English system 5 gives
            // "Access is denied. (5)".
            string strError = myException.Message + " (" + errorNumber.ToString(CultureInfo.InvariantCulture) + ")"; 

            String UserError = strError;

            String LogError = UserError;
  
            // The same text is both shown and logged.
            this.ReportAnError(UserError, LogError);
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose of the log file
        /// </summary>
        public void Dispose()
        {
            //
            //  Close and dispose the trace logging here.
            //
            Trace.Close();

            //
            //  Close and dispose the error reporting here.
            //
            errlog.Dispose();
        }

        #endregion
    }
}
