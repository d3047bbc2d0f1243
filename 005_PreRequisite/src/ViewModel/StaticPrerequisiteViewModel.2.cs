// File : StaticPrereqViewModel.cs
// Description : File contains StaticPrerequisiteViewModel class

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using PreRequisite.Common;
using PreRequisite.Model;
using PreRequisite.Properties;


namespace PreRequisite.ViewModel
{
    /// <summary>
    ///  This class will implements the ViewModel calls for Static prerequisite window
    ///  static prereq window does install 
    ///  and communicates with UI using MVVM design pattern
    /// </summary>
    public class StaticPrerequisiteViewModel : INotifyPropertyChanged
    {
        #region Private Members

        private String m_sInifilename;
        private int m_nNumPrerequisites;
        private CheckPrereqIniFile.eRebootStatus m_nRebootStatus;
        /// <summary>
        /// Holds the caller's list reference. InstallPrerequisites writes Status, PrerequisiteInfo
        /// and bDisplayAlwaysInDlg back into its entries, so the caller sees those changes.
        /// </summary>
        private List<PrerequisiteContainer> m_PrerequisiteContainerList;

        private string sInstallPrerequisiteButtonContent = String.Empty;
        private bool m_bCanContinueInstall = false;
        private bool m_bInitializing = false;
        private bool m_bCanInstall = false;
        private bool m_bRunStandAloneMode = false;
        private bool m_bSilentInstall = false;
        private bool m_ReadyToInstallPrereqs = false;
        private bool m_bEnableOkButton = false;
        private bool m_bEnableShowAllChecekBox = false;
        private bool m_bEnableCloseButton = false;
        private bool m_bHideCloseButton = false;
        /// <summary>
        /// Created in the constructor. Its handlers are attached only when
        /// StartBackGroundWorkerToInstallPrerequisites runs.
        /// </summary>
        private BackgroundWorker m_PrerequisiteInstallWorker = null;

        /// <summary>
        /// The rows bound to the list view. PopulatePrerequisiteDetails rebuilds it, and
        /// SetStatusToListItem edits single rows by name.
        /// </summary>
        private List<PreRequisite.Model.PrerequisiteDetailModel> m_PrerequisiteDetailsList = new List<PreRequisite.Model.PrerequisiteDetailModel>(); //form list 
        #endregion

        #region Public Properties

        /// <summary>
        /// InstallPrerequisites sets this true when it starts. It turns false if an installer is
        /// cancelled or fails, if no install command is found, or if a needed reboot cannot be
        /// started.
        /// </summary>
        public bool CancontinueToInstall
        {
            get
            {
                return m_bCanContinueInstall;
            }
            private set
            { }
            
        }
        /// <summary>
        /// Only InstallPrerequisites changes this. A deferred reboot request from any prerequisite
        /// is kept here for the code that reads it after the dialogs close.
        /// </summary>
        public CheckPrereqIniFile.eRebootStatus RebootStatus
        {
            get
            {
                return m_nRebootStatus;
            }
            private set { }
            
            
        }

        /// <summary>
        /// Setting this raises PropertyChanged, so the bound button caption follows the install
        /// stage, for example switching to IDS_CONTINUE after installation.
        /// </summary>
        public string InstallPrerequisitesButtonContent
        {
            get
            {
                return sInstallPrerequisiteButtonContent;
            }
            set
            {
                sInstallPrerequisiteButtonContent = value;
                OnPropertyChanged("InstallPrerequisitesButtonContent");
                
            }
        }

        public List<PreRequisite.Model.PrerequisiteDetailModel> PrerequisiteDetailsList
        {
            get
            {
                return m_PrerequisiteDetailsList;
            }
            private set {}
        }
       
        #endregion

        #region PropertyChangeEvent Handler

        /// <summary>
        /// PropertyChangeEvent
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual function  PropertyChanged call backs UI 
        /// </summary>
        /// <param name="prop">string property name  based on this value UI will determine which variable current ViewModel has to update</param>        
        private void OnPropertyChanged(String prop)
        {
            // The handler is checked for null so that a change raised before any binding has
            // subscribed, as in the constructor, does nothing.
            if (PropertyChanged != null)
            {
               
                PropertyChanged(this, new PropertyChangedEventArgs(prop));

            }

        }

        #endregion

        public bool EnableOkButton
        {
            get
            {
                return m_bEnableOkButton;
            }
            set
            {
                m_bEnableOkButton = value;
                OnPropertyChanged("EnableOkButton");
            }
        }
        public bool EnableCloseButton
        {
            get
            {
                return m_bEnableCloseButton;
            }
            set
            {
                m_bEnableCloseButton = value;
                OnPropertyChanged("EnableCloseButton");
            }
        }
        public bool HideCloseButton
        {
            get
            {
                return m_bHideCloseButton;
            }
            set
            {
                m_bHideCloseButton = value;
                OnPropertyChanged("HideCloseButton");
            }
        }
        public bool EnableShowAllCheckBox
        {
            get
            {
                return m_bEnableShowAllChecekBox;
            }
            set{
                m_bEnableShowAllChecekBox = value;
                OnPropertyChanged("EnableShowAllCheckBox");
            }
        }
        /// <summary>
        /// True only in non-standalone mode, until InstallPrerequisites finishes its loop.
        /// </summary>
        public bool ReadyToInstallPrerequisites
        {
            get
            {
                return m_ReadyToInstallPrereqs;
            }
            private set
            {
            }
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="prerequisiteContainerList"></param>
        public StaticPrerequisiteViewModel(List<PrerequisiteContainer> prerequisiteContainerList, bool bSilentInstall,bool bRunStandaloneMode)
        {
            // Stores the reference as given; the list is not copied.
            m_PrerequisiteContainerList = prerequisiteContainerList;
            m_bSilentInstall = bSilentInstall;
            m_bRunStandAloneMode = bRunStandaloneMode;
            m_bEnableOkButton = true;
            m_bCanContinueInstall = false;
            m_bInitializing = false;
            m_bCanInstall = false;
            // Progress reporting and cancellation are turned on, although no code here reports
            // progress or requests cancellation.
            m_PrerequisiteInstallWorker = new BackgroundWorker();
            m_PrerequisiteInstallWorker.WorkerReportsProgress = true;
            m_PrerequisiteInstallWorker.WorkerSupportsCancellation = true;
            
            // In standalone mode the close button is hidden and not enabled, and the main button
            // just says OK. InstallPrerequisites later returns at once in this mode.
            if (m_bRunStandAloneMode)
            {
                m_bEnableOkButton = true;
                m_bEnableShowAllChecekBox = true;
                m_bHideCloseButton = true;
                m_ReadyToInstallPrereqs = false;
                InstallPrerequisitesButtonContent = Resources.IDS_OK;
            }
            else
            {
                // Normal mode shows an enabled close button and labels the main button as the
                // install action.
                m_bEnableOkButton = true;
                m_bEnableShowAllChecekBox = true;
                m_bEnableCloseButton = true;
                m_bHideCloseButton = false;
                m_ReadyToInstallPrereqs = true;
                InstallPrerequisitesButtonContent = Resources.IDS_SPF_InstallPrereqs;
            }
        }


        /// <summary>
        /// Starts the background worker that installs the prerequisites
        /// </summary>
        public void StartBackGroundWorkerToInstallPrerequisites()
        {
            // The handlers are attached on each call rather than in the constructor, so every call
            // adds one more subscription of each.
            m_PrerequisiteInstallWorker.DoWork += new DoWorkEventHandler(InstallPrerequisites);
            m_PrerequisiteInstallWorker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            m_PrerequisiteInstallWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            // InstallPrerequisites runs on a thread-pool thread. RunWorkerAsync throws if the
            // worker is already busy.
            m_PrerequisiteInstallWorker.RunWorkerAsync();
            
        }
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            // On cancellation or an exception in InstallPrerequisites, the buttons that the
            // install turned off stay turned off.
            if (e.Cancelled)
            {
                Trace.WriteLine("BackGroundWorker - worker has been Cancelled", TraceEventType.Information.ToString());
                return;
            }
            else if (e.Error != null)
            {
                // e.Error holds any exception thrown inside InstallPrerequisites. Only the trace
                // records it.
                Trace.WriteLine("Worker exception: " + e.Error.ToString(), TraceEventType.Information.ToString());
                return;
            }

            // Re-enables the controls that InstallPrerequisites turned off once the run finished
            // without error. In standalone mode they were never turned off.
            EnableOkButton = true;
            EnableCloseButton = true;
            EnableShowAllCheckBox = true;
            Trace.WriteLine("Complete: " + e.Result, TraceEventType.Information.ToString());
        }
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }


        /// <summary>
        /// Rebuilds the rows for the details list from the container list. ShowAllIsChecked lists
        /// every section, while unchecked lists only those whose state needs the user's attention
        /// or that are flagged to always show.
        /// </summary>
        public void PopulatePrerequisiteDetails(bool ShowAllIsChecked)
        {

           
            // In silent mode the list is left untouched, so SetStatusToListItem later finds no
            // rows to update.
            if (m_bSilentInstall)
            {
                return;
            }

            // The rows are cleared first, so repeated calls, such as toggling Show All, do not add
            // duplicates.
            m_PrerequisiteDetailsList.Clear();


            String sStatus;

            foreach (PrerequisiteContainer prerequisiteContainerItem in m_PrerequisiteContainerList)
            {

                CheckPrereqIniFile.PREREQINFO prerequisiteInfo = prerequisiteContainerItem.PrerequisiteInfo;
                String sPrereqType = prerequisiteInfo.PreReqType;
                bool bMeetsExistingRequirement = false;
                // Type 1 inverts the check. For example, Type 0 with MetLastRequirement 2 is met,
                // Type 1 with MetLastRequirement 0 is met, and Type 1 with MetLastRequirement 1 is
                // not met.
                if ((prerequisiteInfo.MetLastRequirement > 0 && prerequisiteInfo.Type == 0) ||
                        (prerequisiteInfo.MetLastRequirement == 0 && prerequisiteInfo.Type == 1))
                {

                    bMeetsExistingRequirement = true;
                }
                else
                {
                    bMeetsExistingRequirement = false;
                }

                // The last clause is true when met differs from (MinRequired == 2). For example, a
                // met item with MinRequired 1 is shown only through Show All or
                // bDisplayAlwaysInDlg, while an unmet item with MinRequired 1 is always shown.
                if (
                    ShowAllIsChecked ||
                    prerequisiteContainerItem.bDisplayAlwaysInDlg != 0 ||
                    ((!bMeetsExistingRequirement || prerequisiteInfo.MinRequired == 2) &&
                      (bMeetsExistingRequirement || prerequisiteInfo.MinRequired != 2))
                  )
                {
                    // Sections of type INIREFERENCES are not listed
                    if (String.Compare(sPrereqType, "INIREFERENCES", StringComparison.OrdinalIgnoreCase) != 0)
                    {

                        // An unmet item with MinRequired 2 reaches this row only through Show All
                        // or bDisplayAlwaysInDlg, and it is labelled as installed.
                        if ((!bMeetsExistingRequirement &&
                                    prerequisiteInfo.MinRequired == 2))
                        {
                            sStatus = Resources.IDS_INSTALLED;
                        }
                        else if (bMeetsExistingRequirement)
                        {
                            // This item meets requirements so already installed
                            if (!String.IsNullOrWhiteSpace(prerequisiteInfo.MetMsg))
                            {
                                // A section's own met message takes the place of the generic
                                // installed text, unless that message is blank.
                                sStatus = prerequisiteInfo.MetMsg;
                            }
                            else
                            {
                                sStatus = Resources.IDS_INSTALLED;
                            }
                        }
                        else if (prerequisiteInfo.CanInstall > 0)
                        {
                            // The item is unmet and can be installed, so InstallPrerequisites will
                            // run it automatically.
                            sStatus = Resources.IDS_AUTOINSTALL;

                        }
                        else if (prerequisiteInfo.ExceedRequirement > 0)
                        {
                            // prerequisite exceeds maximum version so cannot install. Just add to text.
                            sStatus = Resources.IDS_EXCEEDED_MAX_VER;
                        }
                        else
                        {
                            // The item is unmet, cannot be installed, and is not over the maximum
                            // version, so the user must install it.
                            sStatus = Resources.IDS_MANUAL_INSTALL;
                        }

                       // Each row copies the name, computed status, comment, extra info and info
                       // URL. SetStatusToListItem later finds the row by this Name.
                       PreRequisite.Model.PrerequisiteDetailModel prerequisite= new PreRequisite.Model.PrerequisiteDetailModel();
                       prerequisite.Name = prerequisiteContainerItem.PrerequisiteInfo.Name;
                       prerequisite.Status = sStatus;
                       prerequisite.Comment = prerequisiteContainerItem.PrerequisiteInfo.Comment;
                       prerequisite.Detail = prerequisiteContainerItem.PrerequisiteInfo.XtraInfo;
                       prerequisite.AdditionalInformation = prerequisiteContainerItem.PrerequisiteInfo.InfoURL;
                       
                       
                        m_PrerequisiteDetailsList.Add(prerequisite);
                    }
                }
            }

            
        }

        /// <summary>
        /// Process exit codes that InstallPrerequisites treats specially. 1602 and 1223 count as
        /// cancellation, 3010 counts as success needing a reboot, and 0 counts as success. Any
        /// other code counts as failure.
        /// </summary>
        private enum LaunchResult
        {
            ERROR_SUCCESS = 0,
            ERROR_CANCELLED = 1223,
            ERROR_INSTALL_USEREXIT = 1602,
            ERROR_SUCCESS_REBOOT_REQUIRED = 3010
        }

        /// <summary>
        /// Runs one installer command line and waits for it to exit, so the worker thread installs
        /// prerequisites one at a time, in list order.
        /// </summary>
        int LaunchInstall(String sCommandLine)
        {
            String sMessage = "Launching ";
            sMessage += sCommandLine;
            Trace.WriteLine(sMessage, TraceEventType.Information.ToString());
            // If CreateProcess fails, this starting value is returned unchanged. Under the default
            // unchecked conversion it becomes -1, which InstallPrerequisites treats as a failure.
            uint result = uint.MaxValue;

            Utils.STARTUPINFO startupInfo = new Utils.STARTUPINFO();
            Utils.PROCESS_INFORMATION processInfo = new Utils.PROCESS_INFORMATION();

            // Because the application name is null, Windows takes the executable from the first
            // token of sCommandLine.
            bool bRet = Utils.CreateProcess(null, sCommandLine, IntPtr.Zero, IntPtr.Zero, false,
                        0, IntPtr.Zero, null, ref startupInfo, out processInfo);
            if (bRet)
            {
                // The thread handle is not used, so it is closed at once. The process handle is
                // kept until the exit code has been read.
                Utils.CloseHandle(processInfo.hThread);
                // INFINITE means the worker has no timeout and waits as long as the installer
                // runs.
                Utils.WaitForSingleObject(processInfo.hProcess, Constants.INFINITE);
                Utils.GetExitCodeProcess(processInfo.hProcess, out result);
                Utils.CloseHandle(processInfo.hProcess);
            }

            return (int)result;
        }
        /// <summary>
        /// DoWork handler that runs on the worker thread. It installs every prerequisite that is
        /// unmet and can be installed, records reboot needs, then handles any deferred reboot and
        /// relabels the main button.
        /// </summary>
        public void InstallPrerequisites(Object sender , DoWorkEventArgs e)
        {
          
        
           // Set before the standalone check, so standalone runs always report that installation
           // can continue.
           m_bCanContinueInstall = true;
            if (m_bRunStandAloneMode)
            {
                return;
            }
            // These controls stay off until worker_RunWorkerCompleted turns them back on after a
            // run without error.
            EnableOkButton = false;
            EnableShowAllCheckBox = false;
            EnableCloseButton = false;




            String sInstallCmd = string.Empty;
            String sInstallCmdwithargs = string.Empty;
            String sMessage = string.Empty;
            string sDebugMsg = string.Empty;
            string sRetVal = string.Empty;
            bool bContinue = false;

            for (int iVarCount = 0; iVarCount < m_PrerequisiteContainerList.Count; iVarCount++)
            {
                bContinue = false;

                CheckPrereqIniFile.PREREQINFO prerequisiteInfo = m_PrerequisiteContainerList[iVarCount].PrerequisiteInfo;


                // Only items not yet met (MetLastRequirement 0 or below) and marked as installable
                // are run. Everything else is logged and skipped.
                if (prerequisiteInfo.MetLastRequirement <= 0 && prerequisiteInfo.CanInstall > 0)
                {
                    sDebugMsg = string.Format("{0} not installed so installing it", prerequisiteInfo.Name);
                    Trace.WriteLine(sDebugMsg, TraceEventType.Information.ToString());



                    // If no install command can be built, the loop stops at this item and blocks
                    // further installation.
                    if (Utils.GetInstallCommand(prerequisiteInfo, ref sInstallCmd, m_bSilentInstall))
                    {
                        sDebugMsg = string.Format("{0} InstallCmd={1}", prerequisiteInfo.Name, sInstallCmd);
                        Trace.WriteLine(sDebugMsg, TraceEventType.Information.ToString());



                        sRetVal = "Setting prc status  text to installing...";
                        Trace.WriteLine(sRetVal, TraceEventType.Information.ToString());
                     

                        // The status shows "Installing..." in both the container and the matching
                        // details row while the installer runs.
                        m_PrerequisiteContainerList[iVarCount].Status = Resources.IDS_STATUS_INSTALLING + "...";

                        //update status
                        SetStatusToListItem(prerequisiteInfo.Name, m_PrerequisiteContainerList[iVarCount].Status);
                       // Blocks until the installer exits, so the status stays at installing for
                       // that whole time.
                       int nInstallResult = LaunchInstall(sInstallCmd);
                        sRetVal = string.Format("Installresult = {0} for {1}", nInstallResult, prerequisiteInfo.Name);
                        Trace.WriteLine(sRetVal, TraceEventType.Information.ToString());


                        // The int result is compared to the uint codes after both are widened to
                        // long, so 1602 and 1223 match directly.
                        if (nInstallResult == (uint)LaunchResult.ERROR_INSTALL_USEREXIT ||
                             nInstallResult == (uint)LaunchResult.ERROR_CANCELLED)
                        {
                            m_bCanContinueInstall = false;
                            m_nRebootStatus = CheckPrereqIniFile.eRebootStatus.eRebootNotRequired;

                            m_PrerequisiteContainerList[iVarCount].Status = Resources.IDS_STATUS_CANCELLED;
                            SetStatusToListItem(prerequisiteInfo.Name, Resources.IDS_STATUS_CANCELLED);

                            string sFormatString = String.Empty;
                            String sFailureMessage = String.Empty;
                            sFormatString = Resources.IDS_PREREQ_INSTALL_FAILURE2;
                            // If the failure text resource is blank, the loop stops without a
                            // message. The Cancelled status has already been set.
                            if (String.IsNullOrWhiteSpace(sFormatString))
                                break;
                            sFailureMessage = String.Format(sFormatString, prerequisiteInfo.Name);
                            Utils.ShowMessage(sFailureMessage, Resources.IDS_SETUPEXE, MessageBoxButton.OK, MessageBoxImage.Error, m_bSilentInstall);
                           
                            // A cancelled installer stops the whole loop. Later prerequisites are
                            // not attempted, and the write-back of PrerequisiteInfo at the end of
                            // the iteration is skipped.
                            break;
                            
                        }
                        else if (nInstallResult == (uint)LaunchResult.ERROR_SUCCESS_REBOOT_REQUIRED)
                        {
                            sDebugMsg = string.Format("{0} installed but reboot required.", prerequisiteInfo.Name);
                            Trace.WriteLine(sDebugMsg, TraceEventType.Information.ToString());

                            sDebugMsg = string.Format("Reboot status is {0}.", prerequisiteInfo.REBOOTSTATUS);
                            Trace.WriteLine(sDebugMsg, TraceEventType.Information.ToString());
                            // Marking the item met and always-displayed keeps it visible after a
                            // repopulation with Show All off, since it now matches
                            // bDisplayAlwaysInDlg.
                            prerequisiteInfo.MetLastRequirement = 1;
                            m_PrerequisiteContainerList[iVarCount].bDisplayAlwaysInDlg = 1;
                            // REBOOTSTATUS 0 asks for an immediate reboot, 1 defers the reboot
                            // until all prerequisites are done, and 2 defers it until after the
                            // main installation.
                            switch (prerequisiteInfo.REBOOTSTATUS)
                            {
                                case 0:
                                    Utils.ShowMessage(Resources.IDS_REBOOT_QUERY, Resources.IDS_REBOOT_CAPTION, MessageBoxButton.OK, MessageBoxImage.Information, m_bSilentInstall);
                                    // If the reboot starts, the inner break only leaves the
                                    // switch, and the loop goes on to mark this item installed.
                                    if (!Utils.InitiateReboot())
                                    {
                                        Utils.ShowMessage(Resources.IDS_REBOOT_MANUAL, Resources.IDS_SETUPEXE, MessageBoxButton.OK, MessageBoxImage.Error, m_bSilentInstall);
                                        m_bCanContinueInstall = false;
                                        m_nRebootStatus = CheckPrereqIniFile.eRebootStatus.eRebootNotRequired;
                                        bContinue = true; // stops the prerequisite installation
                                        // This break only exits the switch. bContinue carries the
                                        // stop out to the loop.
                                        break;
                                    }
                                    
                                    break;

                                case 1:
                                    // Need to reboot after prereq installation
                                    // Soft reboots can happen multiple time but only need to reboot at the end, then we can set the reboot status to reboot require after Prereq installation
                                    // So this is a special case, in this case user will be notified to reboot soon after they exit out the Setup Dialog or Install Dialog
                                    sDebugMsg = string.Format("{0} is setting reboot required after prereq installed.", prerequisiteInfo.Name);
                                    Trace.WriteLine(sDebugMsg, TraceEventType.Information.ToString());
                                    // Any number of status-1 items leave the single
                                    // eRebootAfterPreReqs value, so the prompt after the loop
                                    // appears once.
                                    m_nRebootStatus = CheckPrereqIniFile.eRebootStatus.eRebootAfterPreReqs;
                                    break;
                                // Applied only when no reboot is recorded yet. For example, an
                                // earlier status-1 item keeps eRebootAfterPreReqs and is not
                                // lowered to eRebootAfterInstall.
                                case 2:
                                    // We can just move on to main installation for reboot status is reboot required after Installation, because by then, we haven't install anything into the system.
                                    // We don't pop the reboot status message to let user reboot, but we do set the reboot status so that user is notified after exit out the dialogs
                                    if (m_nRebootStatus == CheckPrereqIniFile.eRebootStatus.eRebootNotRequired)
                                    {
                                        // We only need to reboot after complete installation. 
                                        // Even there are more than one prereq asks us to reboot after complete installation, we don't need to reboot multiple times.
                                        sDebugMsg = string.Format("{0} is setting reboot required after complete installation.", prerequisiteInfo.Name);
                                        Trace.WriteLine(sDebugMsg, TraceEventType.Information.ToString());
                                        m_nRebootStatus = CheckPrereqIniFile.eRebootStatus.eRebootAfterInstall;
                                    }
                                    break;
                            }
                            // Leaves the for loop after an immediate reboot failed, so no further
                            // installers run.
                            if (bContinue)
                            {
                                break;
                            }
                        }
                        else if (nInstallResult == (uint)LaunchResult.ERROR_SUCCESS)
                        {
                            // A success with exit code 0 is marked as met and always-displayed,
                            // the same as the 3010 path.
                            prerequisiteInfo.MetLastRequirement = 1;
                            m_PrerequisiteContainerList[iVarCount].bDisplayAlwaysInDlg = 1;
                        }
                        else
                        {
                            // Covers every other exit code, including -1 when CreateProcess could
                            // not start the installer.
                            m_bCanContinueInstall = false;

                            m_nRebootStatus = CheckPrereqIniFile.eRebootStatus.eRebootNotRequired;

                            m_PrerequisiteContainerList[iVarCount].Status = Resources.IDS_STATUS_CANCELLED;
                            SetStatusToListItem(prerequisiteInfo.Name, Resources.IDS_STATUS_CANCELLED);

                            string sFormatString = String.Empty;
                            String sFailureMessage = String.Empty;
                            sFormatString = Resources.IDS_PREREQ_INSTALL_FAILURE2;
                            if (String.IsNullOrWhiteSpace(sFormatString))
                                break;
                            sFailureMessage = String.Format(sFormatString, prerequisiteInfo.Name);
                            Utils.ShowMessage(sFailureMessage, Resources.IDS_SETUPEXE, MessageBoxButton.OK, MessageBoxImage.Error, m_bSilentInstall);
                            break;
                        }
                       

                      

                        // Reached after a success or a 3010 that did not stop the loop. The item
                        // is then shown as installed.
                        m_PrerequisiteContainerList[iVarCount].Status = Resources.IDS_INSTALLED;
                        SetStatusToListItem(prerequisiteInfo.Name, Resources.IDS_INSTALLED);
                        sRetVal = "Updating item text....";
                        Trace.WriteLine(sRetVal, TraceEventType.Information.ToString());
                       
                    }
                    else
                    {
                        // Shown when GetInstallCommand returns false, after which installation is
                        // blocked and the loop ends.
                        Utils.ShowMessage(Resources.IDS_NO_PREREQ_CMDLINE, Resources.IDS_SETUPEXE, MessageBoxButton.OK, MessageBoxImage.Error, m_bSilentInstall);
                        m_bCanContinueInstall = false;

                        break;
                    }
                    // Writes the local copy back into the container, so a MetLastRequirement set
                    // to 1 above is kept. Every break path leaves the loop before this line.
                    m_PrerequisiteContainerList[iVarCount].PrerequisiteInfo = prerequisiteInfo;

                }
                else
                {
                    // Skipped items include met ones and unmet ones that cannot be installed.
                    // Neither has its status changed.
                    sDebugMsg = string.Format("{0} already installed or (is not installed and cannot install it)", prerequisiteInfo.Name);
                    Trace.WriteLine(sDebugMsg, TraceEventType.Information.ToString());

                }
            }

            sRetVal = "Changing cursor from hourglass...";
            Trace.WriteLine(sRetVal, TraceEventType.Information.ToString());

            // The deferred prompt runs once after the loop, however many items asked for it. It
            // also runs when the loop ended early on a later failure.
            if (m_nRebootStatus == (CheckPrereqIniFile.eRebootStatus.eRebootAfterPreReqs))
            {

                // Pop out message box to ask user to reboot
                Utils.ShowMessage(Resources.IDS_REBOOT_QUERY, Resources.IDS_REBOOT_CAPTION, MessageBoxButton.OK, MessageBoxImage.Information, m_bSilentInstall);
                if (!Utils.InitiateReboot())
                {
                    Utils.ShowMessage(Resources.IDS_REBOOT_MANUAL, Resources.IDS_SETUPEXE, MessageBoxButton.OK, MessageBoxImage.Error, m_bSilentInstall);
                    // Installation is blocked when the reboot could not be started.
                    m_bCanContinueInstall = false;
                }

            }
            //Change button text to Next...
           
            m_ReadyToInstallPrereqs = false;
            sRetVal = "Changing button to Next.....";
            Trace.WriteLine(sRetVal, TraceEventType.Information.ToString());
            // Runs whether or not the loop finished. Callers check CancontinueToInstall to tell
            // whether they may go on.
            InstallPrerequisitesButtonContent = Resources.IDS_CONTINUE;

            sRetVal = "Enabling Close button.....";
            Trace.WriteLine(sRetVal, TraceEventType.Information.ToString());
        }
       
        /// <summary>
        /// Updates the display status of one details row. Only the container entry is changed by
        /// the callers themselves.
        /// </summary>
        private void SetStatusToListItem(string sPrerequisiteName , string sStaus)
        {
            for (int iCount = 0; iCount < m_PrerequisiteDetailsList.Count; iCount++)
            {
                // The name match ignores case, and only the first matching row is updated. If no
                // row has that name, nothing changes, as in silent mode or when the item was
                // filtered out.
                if (String.Compare(m_PrerequisiteDetailsList[iCount].Name, sPrerequisiteName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    m_PrerequisiteDetailsList[iCount].Status = sStaus;
                    break;
                }
            }
        }

        
    }
}
