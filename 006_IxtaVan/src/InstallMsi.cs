using System;
using System.Collections;
using IxtaVan.ViewModels;
using IxtaVan.NextGen;
using WW.MSI;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.Collections.Generic;
using System.Text;
using MSI = WW.MSI;

namespace IxtaVan
{
    /// <summary>
    /// Class for doing a msi install or refresh or change
    /// </summary>
    public class InstallMsi
    {
        #region Private Variables

        private Hashtable props;
        private String PathToMsiFile;
        private String MsiCommandLine;
        /// <summary>
        /// Progress totals are doubles because they are handed straight to SendProgress.
        /// </summary>
        private Double maxticks;
        private Double currentticks;
        /// <summary>
        /// True only after a type 0 progress record with reset field 0; until then tick records are
        /// ignored.
        /// </summary>
        private Boolean GotProgressReset;
        private Boolean SilentInstall;
        private IntPtr ParentWindowHandle = IntPtr.Zero;

        private LocalizedStrings lss;

        // keep the functions passed in by the caller
        public SendProgress LocalSendProgress;

        //CA2000: Microsoft.Reliability : In method 'InstallMsi.InstallMsi(string, string, Hashtable, IntPtr)',
        //call System.IDisposable.Dispose on object 'new Installer.UIHandlerDelegateRecord(this.UIHandlerRecord)' created at line 47 before all references to it are out of scope.

        //We have to disable that message since we do GC.KeepAlive(RecordDelegate) to keep it alive long enough 
        //and do NOT know when it is no longer needed so we continue until our program exits

        // to keep the callback delegate from getting GC'd we keep a copy here too, also as part of instance, don't know how 
        // long we need to keep it alive
        private Installer.UIHandlerDelegateRecord RecordDelegate;

        #endregion Private Variables

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallMsi"/> class.
        /// </summary>
        /// <param name="_state">The state of hashtable.</param>
        [System.Security.SecuritySafeCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public InstallMsi(Hashtable  _state)
        {
            props = _state;
            lss = props[StateConstants.LOCALIZECLASS] as LocalizedStrings;
            // In silent mode error and files-in-use prompts are not shown and the handler picks
            // the answer itself.
            SilentInstall = Helper.SilentRunning(props);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallMsi"/> class.
        /// Used when doing just one msi via a console e.g. repair
        /// </summary>
        /// <param name="_pathtomsi">The _pathtomsi.</param>
        /// <param name="_msicommandline"> The _msicommandline.</param>
        /// <param name="_props">The state of hashtable.</param>
        /// <param name="_windowhandle">The _windowhandle.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecuritySafeCritical]
        public InstallMsi(string _pathtomsi, string _msicommandline, Hashtable _props, IntPtr _windowhandle)
        {
            PathToMsiFile = _pathtomsi;
            MsiCommandLine = _msicommandline;
            props = _props;
            lss = props[StateConstants.LOCALIZECLASS] as LocalizedStrings;
            SilentInstall = Helper.SilentRunning(this.props);

            // Only this constructor creates RecordDelegate, so Run must be called on an instance
            // built with a path and command line.
            RecordDelegate = new MSI.Installer.UIHandlerDelegateRecord(UIHandlerRecord);
            ParentWindowHandle = _windowhandle;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Do a change as opposed to installing or modifyng
        /// </summary>
        /// <param name="CallBack">The call back.</param>
        /// <param name="mc"> The _mc.</param>
        /// <returns>success of change</returns>
        [System.Security.SecuritySafeCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public uint DoChange(SendProgress CallBack, MsiChange mc)
        {
            // Must be set before any installer message arrives, because the handler calls it
            // without a null check.
            LocalSendProgress = new SendProgress(CallBack);

            int argcookie = -1;
            // A local delegate is used here; the KeepAlive below stops it being collected while
            // the change is running.
            MSI.Installer.UIHandlerDelegateRecord rd = new MSI.Installer.UIHandlerDelegateRecord( UIHandlerRecord );
            // The record handler is registered before the internal UI level is lowered, so
            // messages reach UIHandlerRecord rather than the built-in dialogs.
            MSI.Installer.SetExternalUIRecord(rd, argcookie, IntPtr.Zero, IntPtr.Zero);

            //Dont set the owning window since we always want the default UI handler
            //handle it ourself using LocalSendprogress
            IntPtr frm = IntPtr.Zero;
            // Only source resolution keeps the built-in UI; everything else is reported through
            // the record handler.
            MSI.Installer.SetInternalUI(MSI.InstallUILevel.None | MSI.InstallUILevel.SourceResOnly, frm);
            int r = mc.DoChange();

            // Without this the delegate could be collected while native code still calls it during
            // mc.DoChange.
            GC.KeepAlive( rd );
            
            // A negative result from DoChange wraps to a large unsigned value in this cast.
            return (uint) r;
        }

        /// <summary>
        /// Run the installer
        /// </summary>
        /// <returns>success of msi install</returns>
        /// <remarks>Right now if we don't specify a uihandler then certain msis will throw keyboard tabbing exceptions
        /// .it could be a problem of our uihandler being too strict or it can be a problem inherent in the way the msi authored.
        /// simple installs without complex dialogs will not have an issue. To avoid we always specify a uihandler ourself so
        /// we can handle all the keyboard input and it fixes the exception issue.
        ///</remarks>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecuritySafeCritical]
        public uint Run(SendProgress CallBack)
        {
            // pass the message we get from the installer back to the display function the wizard supplied
            LocalSendProgress = new SendProgress(CallBack);

            int argcookie = -1;
            // Registering the instance field instead of a fresh delegate keeps one handler alive
            // across repeated Run calls.
            MSI.Installer.SetExternalUIRecord(RecordDelegate, argcookie, IntPtr.Zero, IntPtr.Zero);

            //Dont set the owning window since we always want the default UI handler
            //handle it ourself using LocalSendprogress
            IntPtr frm = IntPtr.Zero;
            MSI.Installer.SetInternalUI(MSI.InstallUILevel.None | MSI.InstallUILevel.SourceResOnly, frm);

            // The package path comes only from the four-argument constructor; with the
            // one-argument constructor it is null.
            MSI.Package pkg = new MSI.Package(PathToMsiFile);
            uint r = pkg.Install(MsiCommandLine);

            // because we pinned the delegate it may not get GCd however we got into it by a different method
            // it might be neccesary causing this call to make sure it is kept alive as long as we need it
            System.GC.KeepAlive(this.LocalSendProgress);
            // Keeps the registered delegate reachable until the install has returned.
            System.GC.KeepAlive(this.RecordDelegate);

            return r;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// function to start the fileinuse dialog in a new thread
        /// </summary>
        /// <param name="filetxt">The filetxt.</param>
        /// <returns>dialog return code</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecuritySafeCritical]
        private Int32 ShowFilesInUse(List<string> filetxt)
        {
            // Ignore is returned if the dialog thread fails or throws before it sets a result.
            int result = (int)MSI.ErrorResult.IDIGNORE;

            //the result of a messagebox is not available unless it is called on the same thread it was issued on.
            //since we might be calling this dialog from a different thread we have to jump thru these hoops to get
            //this method called on a page of its own that allows us to wait for the result and get the return code
            try
            {
                // The lambda writes the captured result from the dialog thread; Join below makes
                // that write visible before it is read.
                Thread t = new Thread(new ThreadStart(() =>
                {
                    result = DispalyFileInUseDialog(filetxt);
                }));

                // WPF windows need a single threaded apartment thread.
                t.SetApartmentState(System.Threading.ApartmentState.STA);
                // The dialog thread uses the resource culture so its localized text matches the
                // rest of the wizard.
                t.CurrentUICulture = Properties.Resources.Culture;
                t.Start();
                // Blocks the installer callback until the user closes the dialog, so the installer
                // waits for the answer.
                t.Join();
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside the dialog thread itself are not caught here; only
                // failures to create, start or join it are.
                Trace.WriteLine("Exception in showFileinUSe " + ex.Message, TraceEventType.Warning.ToString());
            }
            return (Int32)result;
        }

        /// <summary>
        /// Dispals the file in use dialog.
        /// </summary>
        /// <param name="filetxt">The filetxt.</param>
        /// <returns></returns>
        private Int32 DispalyFileInUseDialog(List<string> filetxt)
        {
            Trace.WriteLine(" Start Processing for showFileinUSe", TraceEventType.Information.ToString());
            // Gives this fresh thread a dispatcher-based context so async work inside the dialog
            // runs back on this thread.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));

            FilesInUse fiu = new FilesInUse(filetxt, props);
            fiu.Closed += (s, e) =>
                          {
                              // Closing the dialog ends the Dispatcher.Run loop below so this
                              // thread can return the result.
                              Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                          };

            //Show the dialog on a new thread owned by a new dispatcher

            // If we have a new dispatcher already then just show the dialog
            // otherwise use the current dispatcher to show the dialog and we will be blocked until it closes
            if (fiu.Dispatcher.CheckAccess())
            {
                // The window was created on this thread, so this path is the one normally taken.
                fiu.ShowDialog();
            }
            else
            {
                fiu.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(fiu.Show));
            }

            // Pumps messages until the Closed handler shuts the dispatcher down; it returns only
            // after the dialog closes.
            Dispatcher.Run();

            // Read after the message loop ends, so it holds the user's final choice.
            return (fiu.DialogResultValue);
        }

        /// <summary>
        /// Shows an installer message; true when the user pressed Cancel. Kept out of
        /// UIHandlerRecord so the handler itself uses no WPF type.
        /// </summary>
        private static bool ShowMessageCancelled(string msg, string caption, DisplayMessageBoxButton buttons, DisplayMessageBoxImage image)
        {
            return DisplayMessageBox.Show(msg, caption, buttons, image) == MessageBoxResult.Cancel;
        }

        #endregion Private Functions

        #region Callback Functions

        /// <summary>
        /// UIHandler receives the messages from the install and sends status messages
        /// to the caller.
        /// </summary>
        /// <param name="context">context to pass to the installer= 0</param>
        /// <param name="messageType">type of message</param>
        /// <param name="hRecord">The h record.</param>
        /// <returns>
        /// A return value of zero (0) continues the installation. Based on the
        /// message type of the record, the caller should return a predefined
        /// value as specified in the following topic, Return Values for
        /// External UI Handlers.
        /// </returns>
        [System.Security.SecurityCriticalAttribute]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        internal int UIHandlerRecord(IntPtr context, uint messageType, IntPtr hRecord)
        {
            // First extract the message type from it's mask
            InstallMessage msgtype = (InstallMessage)(messageType & 0xFF000000u);

            // Now default the return value to IDOK
            int retval = (int)MSI.ErrorResult.IDOK;

            // Get the buttons relative to this message (mask with 0x00FFFFFF )
            uint uiButtons = ((uint)messageType & 0x00FFFFFFu);

            Record rec = null;
            string msg = null;

            // A null record handle skips every case and returns IDOK, including for errors.
            if (hRecord != IntPtr.Zero)
            {
                // The record wrapper is disposed when the switch finishes, so no reference to it
                // may be kept past this block.
                using (rec = new Record(hRecord))
                {
                    switch (msgtype)
                    {
                        case InstallMessage.ActionData:
                            // tell the progress form we did an action and give it the actiondata
                            retval = (int)MSI.ErrorResult.IDOK;
                            msg = rec.FormatRecord(rec);
                            // Passing -1 for both counts tells the progress sink that only the
                            // text changed.
                            LocalSendProgress(-1, -1, msg);

                            break;

                        case InstallMessage.ActionStart:
                            retval = (int)MSI.ErrorResult.IDOK;
                            msg = rec.FormatRecord(rec);
                            break;

                        case InstallMessage.Progress:

                            retval = (int)MSI.ErrorResult.IDOK;
                            // Field 1 is Progress Type
                            int progresstype = rec.GetInteger(1);
                            // Field 2 is the total number of ticks in the progressbar
                            int totalTicksForProgressBar = rec.GetInteger(2);
                            // Field 3 is 0 for XForward progress-bars.
                            // Field 3 is 1 for YForward progress-bars, when used with a control that supports backwards YForward movement,
                            //  such as vertical progress bar.
                            int progressdirection = rec.GetInteger(3);
                            // Field 4 is reset rowdenotes how the progress bar should respond to the ProgressMessage:
                            //      0 - the control should initialize and display itself in its starting position, ready
                            //          to respond to subsequent ProgressMessages. At this time the control has not yet
                            //          actually performed any progress in the installation, but is preparing and
                            //          initializing itself. All remaining arguments will be zero for this control mode.
                            //
                            //      1 - executing an action when rows is sent as type 2. Completely supports both forward and
                            // backward motion.
                            //
                            //      2 - Progress is made; the control should advance its progress position based on
                            // the sUnits argument. Unless the control has been initialized for YForward
                            // movement, backwards progress ticks should be ignored.
                            int resetfield = rec.GetInteger(4);

                            msg = null;

                            // Type 0 resets the bar: field 2 becomes the new maximum and the count
                            // returns to zero.
                            if (progresstype == 0)
                            {
                                msg = "Reset progress - ticks = " + totalTicksForProgressBar.ToString() + " Field3 = " + progressdirection.ToString() +
                                    " Field4=" + resetfield.ToString();
                                maxticks = totalTicksForProgressBar;

                                currentticks = 0;
                                // only set the following flag with the below condition some msis send progress messages with the bar set to 0
                                // ands 0 ticks later we get legitimate progess ticks with 0 reset field aso this causes the progressbar
                                // to reset to zero and always be 0 even though we are ticking up
                                if (resetfield == 0)
                                {
                                    GotProgressReset = true;
                                }
                                else
                                {
                                    GotProgressReset = false;
                                }
                            }
                            else
                            {
                                if (GotProgressReset)
                                {
                                    // Create an Action: Column Field 1 is 1
                                    // first msg will indicate how many bits for each action
                                    if (progresstype == 1)
                                    {
                                        // Per-action ticks count only when field 3 is non-zero;
                                        // for example a record of 1, 50, 1 adds 50 ticks.
                                        if (progressdirection != 0)
                                        {
                                            currentticks += totalTicksForProgressBar;
                                            LocalSendProgress(maxticks, currentticks, null);
                                        }
                                        msg = "Progress Ticks per ActionData = " + totalTicksForProgressBar.ToString();
                                        System.Diagnostics.Trace.WriteLine(msg, TraceEventType.Information.ToString());
                                    }
                                    else
                                        if (progresstype == 2)
                                        {
                                            // The message shows the count before this step; with
                                            // 200 of 1000 done and a record of 2, 30, the log says
                                            // 200 and the bar then moves to 230.
                                            msg = "Progress has moved " + totalTicksForProgressBar.ToString() + " ticks and is now " + (currentticks).ToString() + " out of " + maxticks.ToString();
                                            currentticks += totalTicksForProgressBar;
                                            LocalSendProgress(maxticks, currentticks, null);
                                        }
                                    else
                                        if (progresstype == 3)
                                        {
                                            //This is the total ticks that we are going to add to the total progress this action
                                            msg = "Add " + totalTicksForProgressBar.ToString() + " ticks to total progress";
                                            // Type 3 grows the maximum mid-install, for example
                                            // 1000 plus 250 gives a bar out of 1250.
                                            maxticks += totalTicksForProgressBar;
                                            System.Diagnostics.Trace.WriteLine(msg, TraceEventType.Information.ToString());
                                        }
                                }
                            }
                            break;

                        case InstallMessage.CommonData:

                            retval = (int)MSI.ErrorResult.IDOK;

                            int iact = rec.GetInteger(1);

                            if (iact == 0)
                            {
                                System.Diagnostics.Trace.WriteLine("Langid=" + rec.GetInteger(2) + " Codepage=" + rec.GetInteger(3), TraceEventType.Information.ToString());
                            }

                            if (iact == 1)
                            {
                                System.Diagnostics.Trace.WriteLine("Caption=" + rec.GetString(2), TraceEventType.Information.ToString());
                            }

                            if (iact == 2)
                            {
                                System.Diagnostics.Trace.WriteLine("Cancel Show = " + rec.GetInteger(2), TraceEventType.Information.ToString());
                            }

                            break;

                        case InstallMessage.Error:
                            retval = (int)MSI.ErrorResult.IDOK;

                            msg = rec.FormatRecord(rec);
                            System.Diagnostics.Trace.WriteLine(msg + " uiFlags = " + (uiButtons).ToString(), TraceEventType.Warning.ToString());

                            if (!SilentInstall)
                            {
                                // OK lets the install continue and Cancel aborts it.
                                if (ShowMessageCancelled(msg, lss.GetLocalizedTextFor("TextError"), DisplayMessageBoxButton.OKCancel, DisplayMessageBoxImage.Warning))
                                {
                                    retval = (int)MSI.ErrorResult.IDABORT;
                                }
                                else
                                    retval = (int)MSI.ErrorResult.IDOK;
                            }
                            else
                                retval = (int)MSI.ErrorResult.IDABORT;
                            break;

                        case InstallMessage.InstallStart:
                            retval = (int)MSI.ErrorResult.IDOK;
                            msg = rec.FormatRecord(rec);
                            System.Diagnostics.Trace.WriteLine("InstallStart " + msg, TraceEventType.Information.ToString());
                            break;

                        case InstallMessage.InstallEnd:
                            retval = (int)MSI.ErrorResult.IDOK;
                            msg = rec.FormatRecord(rec);
                            System.Diagnostics.Trace.WriteLine("InstallEnd " + msg, TraceEventType.Information.ToString());
                            break;

                        case InstallMessage.Fatalexit:
                            retval = (int)MSI.ErrorResult.IDOK;
                            msg = rec.FormatRecord(rec);
                            System.Diagnostics.Trace.WriteLine(msg, TraceEventType.Error.ToString());
                            break;

                        case InstallMessage.FilesInUse:

                            retval = (int)MSI.ErrorResult.IDOK;

                            // retval starts as IDOK and keeps it when no application is listed or
                            // the dialog returns some other code.
                            InstallMsgFileInUse(ref retval, rec, ref msg);

                            break;

                        case InstallMessage.RMFilesInUse:

                            retval = (int)MSI.ErrorResult.IDOK;
                            if (rec != null) msg = rec.FormatRecord(rec);

                            System.Diagnostics.Trace.WriteLine("RMFilesInUse " + msg, TraceEventType.Information.ToString());
                            break;

                        case InstallMessage.Info:
                            retval = (int)MSI.ErrorResult.IDOK;
                            msg = rec.FormatRecord(rec);
                            break;

                        case InstallMessage.OutOfDiskspace:
                            if (rec != null) msg = rec.FormatRecord(rec);
                            System.Diagnostics.Trace.WriteLine(msg, TraceEventType.Error.ToString());

                            if (!SilentInstall) ShowMessageCancelled(msg, lss.LocalizedFormTitle, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.Error);
                            // Out of disk space always aborts, in silent and interactive runs
                            // alike.
                            retval = (int)MSI.ErrorResult.IDABORT;
                            break;

                        case InstallMessage.ResolveSource:
                            msg = rec.FormatRecord(rec);
                            System.Diagnostics.Trace.WriteLine(msg, TraceEventType.Information.ToString());
                            // Zero is returned so the installer resolves the source itself, which
                            // the SourceResOnly UI level allows.
                            retval = 0;
                            break;

                        case InstallMessage.ShowDialog:
                            retval = (int)MSI.ErrorResult.IDOK;
                            msg = rec.FormatRecord(rec);
                            System.Diagnostics.Trace.WriteLine(msg, TraceEventType.Information.ToString());
                            break;

                        case InstallMessage.Terminate:
                            retval = (int)MSI.ErrorResult.IDOK;
                            msg = rec.FormatRecord(rec);
                            System.Diagnostics.Trace.WriteLine(msg, TraceEventType.Error.ToString());
                            break;

                        case InstallMessage.User:
                            // User messages keep the IDOK default and only forward their text to
                            // the progress sink.
                            msg = rec.FormatRecord(rec);
                            LocalSendProgress(-1, -1, msg);
                            break;

                        case InstallMessage.Warning:
                            retval = (int)MSI.ErrorResult.IDOK;
                            if (rec != null) msg = rec.FormatRecord(rec);

                            System.Diagnostics.Trace.WriteLine(msg);
                            LocalSendProgress(-1, -1, msg);

                            break;

                        case InstallMessage.Initialize:
                            // Initialize is deliberately passed over so it does not fall into the
                            // unknown message log.
                            break;

                        default:
                            System.Diagnostics.Trace.WriteLine("Unknown message " + msgtype.ToString(), TraceEventType.Warning.ToString());
                            break;
                    }
                }
            }

            return (retval);
        }

        /// <summary>
        /// Process the FilesInUse messages from the msi
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="rec">The rec.</param>
        /// <param name="msg">The formatted FilesInUseMessage.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecuritySafeCritical]
        private void InstallMsgFileInUse(ref int result, Record rec, ref string msg)
        {
            msg = rec.FormatRecord(rec);
            System.Diagnostics.Trace.WriteLine("FilesInUse " + msg, TraceEventType.Information.ToString());
            List<string> filetxt = new List<string>();
            // Fields after 0 come in pairs of file name and application name; an odd last field is
            // never read.
            int pairOfrecords = rec.FieldCount / 2;
            int nAppPair = 1;
            int appcount = 0;

            // Field 0 holds the heading text, added before the pairs with a blank line after it.
            if (rec.DataSize(0) > 0)
            {
                filetxt.Add(rec.GetString(0));
                filetxt.Add(" ");
            }

            while (pairOfrecords > 0)
            {
                StringBuilder stbr = new StringBuilder();
                int nFieldSize0 = 0;
                int nFieldSize1 = 0;
                nFieldSize0 = rec.DataSize(nAppPair);
                nFieldSize1 = rec.DataSize(nAppPair + 1);

                stbr.Append("Rec " + nAppPair.ToString() + " Size 1=" + nFieldSize0.ToString());
                stbr.Append(" Size 2=" + nFieldSize1.ToString());

                System.Diagnostics.Trace.WriteLine(stbr.ToString(), TraceEventType.Information.ToString());

                // A pair with an empty first field is logged but neither listed nor counted.
                if (nFieldSize0 > 0)
                {
                    string field1 = rec.GetString(nAppPair);

                    string field2 = rec.GetString(nAppPair + 1);

                    String j = field1 + " in use by application " + field2;
                    System.Diagnostics.Trace.WriteLine(j, TraceEventType.Information.ToString());
                    filetxt.Add(j);

                    appcount++;
                }

                // We've get a complete pair, decrement the outer loop
                pairOfrecords--;

                // Move the array indexes to the next set of data
                nAppPair += 2;
            }

            // The dialog shows only when at least one application was listed.
            if (appcount > 0)
            {
                if (!SilentInstall)
                {
                    int retValue = ShowFilesInUse(filetxt);
                    if (retValue == (int)MSI.ErrorResult.IDRETRY)
                    {
                        result = (int)MSI.ErrorResult.IDRETRY;
                    }
                    else
                        if (retValue == (int)MSI.ErrorResult.IDIGNORE)
                        {
                            result = (int)MSI.ErrorResult.IDIGNORE;
                        }
                        else
                            if (retValue == (int)MSI.ErrorResult.IDCANCEL)
                            {
                                result = (int)MSI.ErrorResult.IDCANCEL;
                            }
                    System.Diagnostics.Trace.WriteLine("FilesInUse returned " + retValue.ToString(), TraceEventType.Information.ToString());
                }
                else
                {
                    // In silent mode the list is only logged and the result stays IDOK, so the
                    // install continues.
                    System.Diagnostics.Trace.WriteLine("FilesInUse " + string.Join(", ", filetxt), TraceEventType.Information.ToString());
                }
            }
        }

        #endregion Callback Functions

        /// <summary>
        /// Delegate to send progress
        /// We use a delegate because we don't want to use inheritance
        /// And allow both presenter and wizard to use this common class with
        /// their differentdifferneces in updating progress and logging progress
        /// </summary>
        /// <param name="max">The max.</param>
        /// <param name="current">The current.</param>
        /// <param name="msg">The MSG.</param>
        public delegate void SendProgress(Double max, Double current, String msg);
    }
}
