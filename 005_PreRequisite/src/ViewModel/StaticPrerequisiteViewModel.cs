/*
 * Backs a WPF prerequisite dialog: it builds the rows the grid shows, then installs each missing
 * prerequisite on a BackgroundWorker and reports reboot needs and whether setup may go on. The
 * caller builds it with the container list from the ini scan and may call
 * PopulatePrerequisiteDetails to fill PrerequisiteDetailsList. It then calls
 * StartBackGroundWorkerToInstallPrerequisites, which runs InstallPrerequisites off the UI thread.
 * That method launches each install command, updates the container and grid row status through
 * SetStatusToListItem, and sets m_bCanContinueInstall and m_nRebootStatus. Callers read these back
 * through CancontinueToInstall and RebootStatus. The localization singleton is shared state:
 * SetLocalizationSupportAndGetId swaps it to the ini resources and then points it back at this
 * assembly's resources.
 */
using static IxtaVan.CheckPrereqIniFile;
using PreRequisite;
using PreRequisite.Common;
using PreRequisite.Model;
using PreRequisite.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using IxtaVan;

namespace PreRequisite.ViewModel
{
    public class StaticPrerequisiteViewModel : INotifyPropertyChanged
    {
        private string m_sInifilename;
        /// <summary>
        /// Starts at the enum's default value and is only raised by installers that exit with 3010
        /// or need a reboot after all prerequisites. It is reset to eRebootNotRequired on any
        /// cancel, failure or failed reboot, and the caller reads it through RebootStatus.
        /// </summary>
        private eRebootStatus m_nRebootStatus;
        private List<PrerequisiteContainer> m_PrerequisiteContainerList;
        /// <summary>
        /// Set to true at the start of InstallPrerequisites and cleared by any cancel, failed
        /// launch, missing command or failed reboot, so after the worker ends it tells the caller
        /// whether setup may carry on.
        /// </summary>
        private bool m_bCanContinueInstall;
        private bool m_bRunStandAloneMode;
        private bool m_bSilentInstall;
        /// <summary>
        /// True in normal mode until the install run finishes; InstallPrerequisites sets it to
        /// false after switching the button text to continue. Changing it raises no PropertyChanged
        /// event.
        /// </summary>
        private bool m_ReadyToInstallPrereqs;
        private bool m_bEnableOkButton;
        private bool m_bEnableShowAllChecekBox;
        private bool m_bEnableCloseButton;
        private bool m_bHideCloseButton;
        private string ownerGuid;
        private string culture;
        /// <summary>
        /// Number of install command slots tried per prerequisite: the inner loop passes slot
        /// indexes 0 to 5 to GetInstallCommand.
        /// </summary>
        private int MAX_INSTALL_COUNT = 6;


        /// <summary>
        /// Created once in the constructor with progress reporting and cancellation switched on;
        /// its handlers are attached only when StartBackGroundWorkerToInstallPrerequisites runs.
        /// </summary>
        private BackgroundWorker m_PrerequisiteInstallWorker;
        private string sInstallPrerequisiteButtonContent = String.Empty;

        /// <summary>
        /// Rows bound to the grid. PopulatePrerequisiteDetails rebuilds this list, and
        /// SetStatusToListItem changes row statuses in place during installation.
        /// </summary>
        List<PrerequisiteDetailModel> m_PrerequisiteDetailsList = new List<PrerequisiteDetailModel>();

        /// <summary>
        /// The setter is empty, so assigning this property does nothing; the value only changes
        /// through m_bCanContinueInstall.
        /// </summary>
        public bool CancontinueToInstall { get => m_bCanContinueInstall; private set { } }

        public eRebootStatus RebootStatus { get { return m_nRebootStatus; } private set { } }

        public string OwnerGuid { get => ownerGuid; private set => ownerGuid = value; }

        public string Culture { get => culture; private set => culture = value; }

        public string InstallPrerequisitesButtonContent
        {
            get => sInstallPrerequisiteButtonContent;
            set
            {
                sInstallPrerequisiteButtonContent = value;
                OnPropertyChanged("InstallPrerequisitesButtonContent");
            }
        }

        public List<PrerequisiteDetailModel> PrerequisiteDetailsList { get { return m_PrerequisiteDetailsList; } private set { } }

        /// <summary>
        /// Windows exit codes that InstallPrerequisites handles on their own. Any other non-zero
        /// exit code counts as a failure.
        /// </summary>
        private enum LaunchResult
        {
            ERROR_SUCCESS = 0,
            ERROR_CANCELLED = 1223,
            ERROR_INSTALL_USEREXIT = 1602,
            ERROR_SUCCESS_REBOOT_REQUIRED = 3010
        }

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached, so setters called before
        /// binding, such as the one in the constructor, are harmless.
        /// </summary>
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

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
            set
            {
                m_bEnableShowAllChecekBox = value;
                OnPropertyChanged("EnableShowAllCheckBox");
            }
        }

        public bool ReadyToInstallPrerequisites { get => m_ReadyToInstallPrereqs; private set { } }

        #region Constructor
        /// <summary>
        /// Stores the inputs and sets the starting button states straight into the fields, so no
        /// change events fire for them. Only InstallPrerequisitesButtonContent goes through its
        /// setter. The worker is created here but not started.
        /// </summary>
        public StaticPrerequisiteViewModel(List<PrerequisiteContainer> prerequisiteContainerList, bool bSilentInstall,
            bool bRunStandaloneMode,string ownerguid,string culture,string inifilepath)
        {
            m_PrerequisiteContainerList = prerequisiteContainerList;
            m_bSilentInstall = bSilentInstall;
            m_bRunStandAloneMode = bRunStandaloneMode;
            m_bEnableOkButton = true;
            OwnerGuid = ownerguid;
            Culture = culture;
            m_sInifilename = inifilepath;
            m_bCanContinueInstall = false;
            m_PrerequisiteInstallWorker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            string result = string.Empty;

            // Stand-alone mode only lists prerequisites: the close button is hidden, nothing is
            // marked ready to install, and the main button reads OK. InstallPrerequisites returns
            // early in this mode.
            if (m_bRunStandAloneMode)
            {
                m_bEnableOkButton = true;
                m_bEnableShowAllChecekBox = true;
                m_bHideCloseButton = true;
                m_ReadyToInstallPrereqs = false;
                // Each localized lookup in this class falls back to the compiled resource string
                // when the localized value is null or empty.
                result = GetLocalizedString("IDS_OK");
                if (string.IsNullOrEmpty(result))
                {
                    InstallPrerequisitesButtonContent = PreRequisite.Properties.Resources.IDS_OK;
                }
                else
                {
                    InstallPrerequisitesButtonContent = result;
                }
            }
            else 
            {
                // Normal mode also enables the close button, which stand-alone mode leaves at its
                // default of false, and marks the dialog as ready to install.
                m_bEnableOkButton = true;
                m_bEnableShowAllChecekBox = true;
                m_bEnableCloseButton = true;
                m_bHideCloseButton = false;
                m_ReadyToInstallPrereqs = true;
                result = GetLocalizedString("IDS_SPF_InstallPrereqs");
                if (string.IsNullOrEmpty(result))
                {
                    InstallPrerequisitesButtonContent = PreRequisite.Properties.Resources.IDS_SPF_InstallPrereqs;
                }
                else
                {
                    InstallPrerequisitesButtonContent = result;
                }
            }
        }

        #endregion

        /// <summary>
        /// Reads from whatever resource source the shared LocalizationSupport instance currently
        /// points at. SetLocalizationSupportAndGetId can change that source for a moment.
        /// </summary>
        private string GetLocalizedString(string localizationId)
        {
            LocalizationSupport local = LocalizationSupport.GetLocalizationSupportInstance();
            string localizedString = local.GetLocalizedString(localizationId);
            return localizedString;
        }

        /// <summary>
        /// Attaches the three handlers and starts the worker, so InstallPrerequisites runs on a
        /// thread-pool thread while worker_RunWorkerCompleted is raised once the run ends.
        /// </summary>
        public void StartBackGroundWorkerToInstallPrerequisites()
        {
            m_PrerequisiteInstallWorker.DoWork += InstallPrerequisites;
           m_PrerequisiteInstallWorker.ProgressChanged += worker_ProgressChanged;
            m_PrerequisiteInstallWorker.RunWorkerCompleted += worker_RunWorkerCompleted;
            m_PrerequisiteInstallWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Re-enables the OK, close and show-all controls only on normal completion. After an
        /// exception or a cancel they keep the disabled state that InstallPrerequisites gave them,
        /// and the outcome is only traced.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                Trace.WriteLine("BackGroundWorker - worker has been Cancelled", TraceEventType.Information.ToString());
            }
            else if (e.Error != null)
            {
                Trace.WriteLine("Worker exception: " + e.Error.ToString(), TraceEventType.Information.ToString());
            }
            else
            {
                // These setters raise PropertyChanged, so bound controls pick up the re-enabled
                // state.
                EnableOkButton = true;
                EnableCloseButton = true;

                EnableShowAllCheckBox = true;
                Trace.WriteLine("Complete: " + e.Result?.ToString(), TraceEventType.Information.ToString());
            }
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }


        /// <summary>
        /// Rebuilds the grid rows from the container list. ShowAllIsChecked turns off the filter
        /// that otherwise hides rows the user need not act on. In silent mode the list is left
        /// untouched, so later SetStatusToListItem calls find no rows.
        /// </summary>
        public void PopulatePrerequisiteDetails(bool ShowAllIsChecked)
        {
            if (m_bSilentInstall)
            {
                return;
            }
            // Clearing first keeps repeated calls, such as toggling show-all, from adding
            // duplicate rows.
            m_PrerequisiteDetailsList.Clear();
            string sStatus;
            LocalizationSupport local = LocalizationSupport.GetLocalizationSupportInstance();
            foreach (PrerequisiteContainer prc in m_PrerequisiteContainerList)
            {
                PREREQINFO prInfo = prc.PrerequisiteInfo;
                string preReqType = prInfo.PreReqType;


                bool bInstalled = false;
                // Type decides which way MetLastRequirement is read. For example,
                // MetLastRequirement 1 with Type 0 counts as installed, and MetLastRequirement 0
                // with Type 1 also counts as installed. Any other combination, such as a negative
                // MetLastRequirement with Type 1, counts as not installed.
                if ((prInfo.MetLastRequirement > 0 && prInfo.Type == 0) || (prInfo.MetLastRequirement == 0 && prInfo.Type == 1))
                {
                    bInstalled = true;
                }
                else
                {
                    bInstalled = false;
                }

                // A row is shown when show-all is checked, when its container has
                // bDisplayAlwaysInDlg set, or when its installed state differs from what
                // MinRequired expects. For example, an installed item with MinRequired 1 is hidden
                // unless show-all or bDisplayAlwaysInDlg is set, while a missing item with
                // MinRequired 1 is always shown.
                if (ShowAllIsChecked || (prc.bDisplayAlwaysInDlg != 0) || ((bInstalled) && (prInfo.MinRequired == 2)) || ((!bInstalled) && (prInfo.MinRequired != 2)))
                {
                    // Entries of type INIREFERENCES never get a row, even when show-all is
                    // checked.
                    if (string.Compare(preReqType, "INIREFERENCES", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        continue;
                    }

                    // A prerequisite that is not installed but has MinRequired 2 is given the
                    // installed status text.
                    if ((!bInstalled) && (prInfo.MinRequired == 2))
                    {
                        sStatus = local.GetLocalizedString("IDS_INSTALLED");
                        if (string.IsNullOrEmpty(sStatus))
                        {
                            sStatus = PreRequisite.Properties.Resources.IDS_INSTALLED;
                        }
                    }
                    else
                    {
                        if (bInstalled)
                        {
                            // An installed item shows its own MetMsg from the ini when it has any
                            // non-whitespace text, and the generic installed string otherwise.
                            if (!string.IsNullOrWhiteSpace(prInfo.MetMsg))
                            {
                                sStatus = prInfo.MetMsg;
                            }
                            else
                            {
                                sStatus = local.GetLocalizedString("IDS_INSTALLED");
                                if (string.IsNullOrEmpty(sStatus))
                                {
                                    sStatus = PreRequisite.Properties.Resources.IDS_INSTALLED;
                                }
                            }
                        }
                        else
                        {
                            // For a missing item the text falls through three checks: auto install
                            // when CanInstall is positive, then exceeded maximum version when
                            // ExceedRequirement is positive, and otherwise manual install.
                            if (prInfo.CanInstall > 0)
                            {
                                sStatus = local.GetLocalizedString("IDS_AUTOINSTALL");
                                if (string.IsNullOrEmpty(sStatus))
                                {
                                    sStatus = PreRequisite.Properties.Resources.IDS_AUTOINSTALL;
                                }
                            }
                            else
                            {
                                if (prInfo.ExceedRequirement > 0)
                                {
                                    sStatus = local.GetLocalizedString("IDS_EXCEEDED_MAX_VER");
                                    if (string.IsNullOrEmpty(sStatus))
                                    {
                                        sStatus = PreRequisite.Properties.Resources.IDS_EXCEEDED_MAX_VER;
                                    }
                                }
                                else
                                {
                                    sStatus = local.GetLocalizedString("IDS_MANUAL_INSTALL");
                                    if (string.IsNullOrEmpty(sStatus))
                                    {
                                        sStatus = PreRequisite.Properties.Resources.IDS_MANUAL_INSTALL;
                                    }
                                }
                            }
                        }

                    }
                    PrerequisiteDetailModel prerequisiteDetailsModel = new PrerequisiteDetailModel();
                    prerequisiteDetailsModel.Name = prc.PrerequisiteInfo.Name;
                    prerequisiteDetailsModel.Status = sStatus;
                    // A comment localized for the ini section takes priority. The ini Comment is
                    // used only when that lookup returns null or empty.
                    string commentResult = GetCommentDetailsFromResourceFile(prInfo.Section);
                    if(string.IsNullOrEmpty(commentResult))
                    {
                        prerequisiteDetailsModel.Comment = prc.PrerequisiteInfo.Comment;
                    }
                    else
                    {
                        prerequisiteDetailsModel.Comment = commentResult;
                    }
                    prerequisiteDetailsModel.Detail = prc.PrerequisiteInfo.XtraInfo;
                    prerequisiteDetailsModel.AdditionalInformation = prc.PrerequisiteInfo.InfoURL;
                    m_PrerequisiteDetailsList.Add(prerequisiteDetailsModel);
                }
            }
        }

        /// <summary>
        /// If the appropriate comment is present in the resource fiile for the particular
        /// prerequisite, it should be loaded into the
        /// Comment Column of the Grid to be shown in the UI. else the comment is taken from 
        /// the Ini file for that prerequisite 
        /// </summary>
        private string GetCommentDetailsFromResourceFile(string sectionName)
        {
            string LocalizedValue = string.Empty;
            // Takes the text before the first dot of the section name and adds Comment to build
            // the resource key. For example, section Foo.1a2b gives the key FooComment, and a
            // section with no dot uses the whole name.
            string[] AppnameAndHashArray = sectionName.Split('.');
            string localizedStringUniqueID = String.Empty;

            // A section name that starts with a dot gives an empty first part, so no lookup is
            // made and the empty result sends the caller back to the ini comment.
            if (!string.IsNullOrEmpty(AppnameAndHashArray[0]))
            {
                localizedStringUniqueID = AppnameAndHashArray[0];
                localizedStringUniqueID = localizedStringUniqueID + "Comment";
                LocalizedValue = SetLocalizationSupportAndGetId(localizedStringUniqueID);
            }

            return LocalizedValue;

        }

        /// <summary>
        /// Returns an empty string unless both Culture and OwnerGuid are set. The lookup then reads
        /// from the ini file's resources, using OwnerGuid as the assembly name.
        /// </summary>
        private string SetLocalizationSupportAndGetId(string localizedID)
        {
            string resultID = String.Empty;
            if (!String.IsNullOrEmpty(Culture))
            {
                if (!String.IsNullOrEmpty(OwnerGuid))
                {
                    // The static settings are changed only between close calls, so the instance
                    // fetched next is built for the ini resources rather than one already opened
                    // for this assembly.
                    LocalizationSupport.CloseLocalizationInstance();
                    LocalizationSupport.resourceFilePath = m_sInifilename;
                    LocalizationSupport.Culture = Culture;
                    LocalizationSupport.AssemblyName = OwnerGuid;
                    resultID = LocalizationSupport.GetLocalizationSupportInstance().GetLocalizedString(localizedID);
                    LocalizationSupport.CloseLocalizationInstance();
                    // Points the shared localization settings back at this assembly's resources,
                    // so later lookups in this class read prerequisite strings again.
                    LoadPrerequisteResourceFile();
                }
            }
            return resultID;
        }

        /// <summary>
        /// Closes the current instance and rebuilds it for the executing assembly's file, the
        /// current culture and the Constants.PREREQUISITES assembly name. The final call only
        /// creates the instance; its return value is not used.
        /// </summary>
        private void LoadPrerequisteResourceFile()
        {
            LocalizationSupport.CloseLocalizationInstance();
            LocalizationSupport.resourceFilePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            LocalizationSupport.Culture = Culture;
            LocalizationSupport.AssemblyName = Constants.PREREQUISITES;
            LocalizationSupport.GetLocalizationSupportInstance();
        }



        /// <summary>
        /// Runs the command line as a child process and blocks the worker thread until it exits,
        /// then returns its exit code.
        /// </summary>
        private int LaunchInstall(string sCommandLine)
        {
            Trace.WriteLine("Launching " + sCommandLine, TraceEventType.Information.ToString());
            // Stays non-zero when the process cannot be started, so it is read as a failure.
            uint ret = uint.MaxValue;

            PreRequisite.Common.Utils.STARTUPINFO si = new PreRequisite.Common.Utils.STARTUPINFO();
            PreRequisite.Common.Utils.PROCESS_INFORMATION pi = new PreRequisite.Common.Utils.PROCESS_INFORMATION();

            // The application name is null, so CreateProcess takes the program from the command
            // line. This is why script commands are turned into a runnable program plus arguments
            // before this call.
            if (Utils.CreateProcess(null, sCommandLine, IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, null, ref si, out pi))
            {
                Utils.CloseHandle(pi.hThread);
                // The thread handle is closed first because only the process handle is needed to
                // wait and to read the exit code.
                Utils.WaitForSingleObject(pi.hProcess, Constants.INFINITE);
                Utils.GetExitCodeProcess(pi.hProcess, out ret);
                Utils.CloseHandle(pi.hProcess);
            }


            // The cast is unchecked by default, so the uint.MaxValue left by a failed start
            // becomes -1. That value matches none of the LaunchResult codes and falls into the
            // generic failure branch of InstallPrerequisites.
            return (int)ret;
        }

        /// <summary>
        /// DoWork handler for the install run. For each prerequisite that is not met but can be
        /// installed, it tries up to MAX_INSTALL_COUNT command slots in order. It launches each
        /// command and handles its exit code, then deals with any reboot. At the end it may reboot
        /// for eRebootAfterPreReqs and switches the button to its continue text.
        /// </summary>
        public void InstallPrerequisites(object sender, DoWorkEventArgs e)
        {
            // Set before the stand-alone check, so a stand-alone run reports that setup may
            // continue without installing anything.
            m_bCanContinueInstall = true;
            if (m_bRunStandAloneMode)
            {
                return;
            }

            // These setters raise PropertyChanged from the worker thread. The controls stay
            // disabled until worker_RunWorkerCompleted re-enables them after a normal finish.
            EnableOkButton = false;
            EnableShowAllCheckBox = false;
            EnableCloseButton = false;

            string szExecutable = string.Empty;
            string MiscLog = String.Empty;
            bool bRebootRequired = false;
            bool PrerequisteRequireReboot = false;

            // A cancel or failure only stops the command loop for the current prerequisite. The
            // outer loop goes on to the next prerequisite, except after the missing-command case,
            // which ends it.
            for (int i = 0; i < m_PrerequisiteContainerList.Count; i++)
            {
                bRebootRequired = false;
                PrerequisteRequireReboot = false;
                PREREQINFO prerequisiteInfo = m_PrerequisiteContainerList[i].PrerequisiteInfo;
                //Work out if an install needs to be performed
                if ((prerequisiteInfo.MetLastRequirement <= 0) && (prerequisiteInfo.CanInstall > 0))
                {
                    Trace.WriteLine(String.Format("{0} not installed so installing it", prerequisiteInfo.Name),
                        TraceEventType.Information.ToString());
                    // Counts slots whose command is empty. It only reaches MAX_INSTALL_COUNT when
                    // GetInstallCommand returned true with an empty command for all six slots. For
                    // example, commands in slots 0 and 1 with four empty slots give 4, and no
                    // message is shown.
                    int count = 0;
                    bool bLoopExit = false;
                    // Passed by ref so GetInstallCommand can clear it. When it is false, a .ps1 or
                    // .bat command is launched as it stands rather than being wrapped.
                    bool bAssignDotOne = true;
                    for (int cnt = 0; cnt < MAX_INSTALL_COUNT; cnt++)
                    {
                        // Fills szExecutable for slot cnt. Slots for which it returns false are
                        // skipped and do not count toward the empty-command total.
                        if (PreRequisite.Common.Utils.GetInstallCommand(prerequisiteInfo, ref szExecutable, m_bSilentInstall, cnt, ref bAssignDotOne))
                        {
                            // Empty slots are skipped so gaps between command slots do not stop
                            // later commands from running.
                            if (string.IsNullOrEmpty(szExecutable))
                            {
                                count = count + 1;
                                continue;
                            }

                            Trace.WriteLine(String.Format("{0} InstallCmd={1}", prerequisiteInfo.Name, szExecutable),
                                TraceEventType.Information.ToString());


                            MiscLog = "Setting prc status  text to installing...";
                            Trace.WriteLine(MiscLog, TraceEventType.Information.ToString());
                            // The installing text comes straight from the compiled resources, not
                            // from the localized strings, and is copied to the matching grid row.
                            m_PrerequisiteContainerList[i].Status = PreRequisite.Properties.Resources.IDS_STATUS_INSTALLING + "...";
                            SetStatusToListItem(prerequisiteInfo.Name, m_PrerequisiteContainerList[i].Status);

                            string FileName; // Gets populated in Function call
                            string Arguments; // Gets populated in Function call
                            // A .ps1 command becomes powershell.exe followed by the script path. A
                            // .bat command becomes the path plus a trailing space. The switch
                            // compares extensions exactly, so only lowercase .ps1 and .bat match,
                            // and all other commands run as given.
                            if ((bAssignDotOne) && (CheckIfInstallCmdHasScripts(Path.GetExtension(szExecutable), szExecutable, out FileName, out Arguments)))
                            {
                                szExecutable = FileName + " " + Arguments;
                                Trace.WriteLine("InstallCmd set with Filename = " + FileName + "and Arguments = " + Arguments, TraceEventType.Information.ToString());

                            }


                            // Blocks until the installer exits, so prerequisites and their command
                            // slots are installed strictly one after another.
                            int Launchresult = LaunchInstall(szExecutable);
                            MiscLog = String.Format("Installresult = {0} for {1}", Launchresult, prerequisiteInfo.Name);
                            Trace.WriteLine(MiscLog, TraceEventType.Information.ToString());
                            // A user exit (1602) or a cancel (1223) marks the item cancelled,
                            // forbids continuing, clears any pending reboot and stops this
                            // prerequisite's remaining command slots.
                            if ((Launchresult == (int)LaunchResult.ERROR_INSTALL_USEREXIT) || (Launchresult == (int)LaunchResult.ERROR_CANCELLED))
                            {
                                m_bCanContinueInstall = false;
                                m_nRebootStatus = eRebootStatus.eRebootNotRequired;
                                m_PrerequisiteContainerList[i].Status = PreRequisite.Properties.Resources.IDS_STATUS_CANCELLED;
                                SetStatusToListItem(prerequisiteInfo.Name, PreRequisite.Properties.Resources.IDS_STATUS_CANCELLED);
                                MiscLog = String.Empty;
                                string cancellationErrorMessage = String.Empty;
                                cancellationErrorMessage = PreRequisite.Properties.Resources.IDS_PREREQ_INSTALL_FAILURE2;
                                // The failure text is read from the compiled resources and
                                // formatted with the prerequisite name as {0}. If it is blank, the
                                // loop ends without showing a message.
                                if (string.IsNullOrWhiteSpace(cancellationErrorMessage))
                                {
                                    break;
                                }
                                string formattedMessage = String.Format(cancellationErrorMessage, prerequisiteInfo.Name);
                                string appName = LocalizationSupport.GetLocalizationSupportInstance().GetLocalizedString("IDS_SETUPEXE");
                                if (string.IsNullOrEmpty(appName))
                                {
                                    appName = PreRequisite.Properties.Resources.IDS_SETUPEXE;
                                }
                                PreRequisite.Common.Utils.ShowMessage(formattedMessage, appName, 
                                    MessageBoxButton.OK, MessageBoxImage.Error, m_bSilentInstall);
                                break;
                            }
                            else if ((String.Compare(prerequisiteInfo.ForceReboot, "true", StringComparison.OrdinalIgnoreCase) == 0)
                                && (Launchresult == (int)LaunchResult.ERROR_SUCCESS))
                            {
                                if (cnt == MAX_INSTALL_COUNT)
                                {
                                   bLoopExit = RebootandCreateRunOne(bLoopExit);

                                }
                                else
                                {
                                    // For ForceReboot true with a zero exit code, the reboot is
                                    // only flagged here and carried out after the command loop.
                                    // This branch does not mark the prerequisite as met, and the
                                    // loop moves on to the next command slot.
                                    bRebootRequired = true;
                                }
                            }
                            else if (Launchresult == (int)LaunchResult.ERROR_SUCCESS_REBOOT_REQUIRED)
                            {

                                Trace.WriteLine(String.Format("{0} installed but reboot required.",
                            prerequisiteInfo.Name),
                                    TraceEventType.Information.ToString());
                                if (cnt != MAX_INSTALL_COUNT)
                                {
                                    // Exit code 3010: the REBOOTSTATUS from the ini decides
                                    // whether to reboot right after this prerequisite or to record
                                    // the reboot for after all prerequisites or after the full
                                    // install. Any other value only sets the flag that updates the
                                    // status later.
                                    PrerequisteRequireReboot = true;
                                    if (prerequisiteInfo.REBOOTSTATUS == (int)eRebootStatus.eRebootImmediate)
                                    {
                                        Trace.WriteLine(String.Format("Reboot status is Reboot Immediate." +
                                                        "So,Setting rebootrequireafterthisprereqinstall to true"),
                                                        TraceEventType.Information.ToString());
                                        bRebootRequired = true;
                                    }
                                    else if (prerequisiteInfo.REBOOTSTATUS == (int)eRebootStatus.eRebootAfterPreReqs)
                                    {
                                        Trace.WriteLine(String.Format("Reboot status is Reboot After Prereqs." +
                                                        "So, Setting m_nRebootStatus to RebootAfterPreReqs"),
                                                        TraceEventType.Information.ToString());
                                        // Reboot required after all prereqs installed
                                        m_nRebootStatus = eRebootStatus.eRebootAfterPreReqs;
                                       
                                    }
                                    else if (prerequisiteInfo.REBOOTSTATUS == (int)eRebootStatus.eRebootAfterInstall)
                                    {
                                        Trace.WriteLine(String.Format("Reboot status is eRebootAfterInstall." +
                                                        "So, Setting m_nRebootStatus to RebootAfterInstall"),
                                                        TraceEventType.Information.ToString());
                                        // Reboot required after the installation and not before
                                        m_nRebootStatus = eRebootStatus.eRebootAfterInstall;  
                                    }
                                    // Goes on to the next command slot without reaching the
                                    // StatusUpdate at the end of the iteration; the installed
                                    // status is set after the loop through
                                    // PrerequisteRequireReboot.
                                    continue;
                                }
                                else
                                {
                                    Trace.WriteLine(String.Format("count is equal to MAX_INSTALL_COUNT"),
                                                         TraceEventType.Information.ToString());
                                    prerequisiteInfo.MetLastRequirement = 1;
                                    m_PrerequisiteContainerList[i].bDisplayAlwaysInDlg = 1;

                                    LocalizationSupport local = LocalizationSupport.GetLocalizationSupportInstance();
                                    switch (prerequisiteInfo.REBOOTSTATUS)
                                    {
                                        
                                        case (int)eRebootStatus.eRebootImmediate:
                                          string showMessge =  local.GetLocalizedString("IDS_REBOOT_QUERY");
                                            if (string.IsNullOrEmpty(showMessge))
                                            {
                                                showMessge = PreRequisite.Properties.Resources.IDS_REBOOT_QUERY;
                                            }
                                            /// Show Localized String for Reboot Capion.
                                            string caption = local.GetLocalizedString("IDS_REBOOT_CAPTION");
                                            if (string.IsNullOrEmpty(caption))
                                            {
                                                caption = PreRequisite.Properties.Resources.IDS_REBOOT_CAPTION;
                                            }
                                            PreRequisite.Common.Utils.ShowMessage(showMessge, caption, MessageBoxButton.OK,
                                                MessageBoxImage.Information, m_bSilentInstall);

                                            if (!PreRequisite.Common.Utils.InitiateReboot())
                                            {
                                                string resultValue = local.GetLocalizedString("IDS_SETUPEXE");
                                                if (string.IsNullOrEmpty(resultValue))
                                                {
                                                    resultValue = PreRequisite.Properties.Resources.IDS_SETUPEXE;
                                                }
                                                string rebootManual = local.GetLocalizedString("IDS_REBOOT_MANUAL");
                                                if (string.IsNullOrEmpty(rebootManual))
                                                {
                                                    rebootManual = PreRequisite.Properties.Resources.IDS_REBOOT_MANUAL;
                                                }
                                                PreRequisite.Common.Utils.ShowMessage(rebootManual, resultValue, MessageBoxButton.OK,
                                                    MessageBoxImage.Error, m_bSilentInstall);
                                                m_bCanContinueInstall = false;
                                                m_nRebootStatus = eRebootStatus.eRebootNotRequired;                                               
                                                bLoopExit = true;
                                                break;

                                            }


                                            break;

                                        case (int)eRebootStatus.eRebootAfterPreReqs:
                                            Trace.WriteLine($"{prerequisiteInfo.Name} is setting reboot required after prereq installed.",
                                                TraceEventType.Information.ToString());
                                            m_nRebootStatus = eRebootStatus.eRebootAfterPreReqs;
                                            break;

                                        case (int)eRebootStatus.eRebootAfterInstall:
                                            if (m_nRebootStatus == eRebootStatus.eRebootNotRequired)
                                            {
                                                Trace.WriteLine($"{prerequisiteInfo.Name} is setting reboot required after complete installation.",
                                                    TraceEventType.Information.ToString());
                                                m_nRebootStatus = eRebootStatus.eRebootAfterInstall;
                                            }
                                            break;
                                    }
                                    if (bLoopExit)
                                    {
                                        break;
                                    }
                                }
                            }
                            else if (Launchresult == (int)LaunchResult.ERROR_SUCCESS)
                            {
                                // A clean exit marks the prerequisite as met and forces its row to
                                // stay visible, so PopulatePrerequisiteDetails keeps it listed
                                // after installation.
                                prerequisiteInfo.MetLastRequirement = 1;
                                m_PrerequisiteContainerList[i].bDisplayAlwaysInDlg = 1;
                            }
                            else
                            {
                                // Any other exit code, including -1 from a failed process start,
                                // is handled like a cancel but with the localized cancelled text.
                                // It clears any pending reboot and forbids continuing.
                                m_bCanContinueInstall = false;
                                m_nRebootStatus = eRebootStatus.eRebootNotRequired;
                                LocalizationSupport local = LocalizationSupport.GetLocalizationSupportInstance();
                                string cancelledString = local.GetLocalizedString("IDS_STATUS_CANCELLED");
                                if (string.IsNullOrEmpty(cancelledString))
                                {
                                    cancelledString = PreRequisite.Properties.Resources.IDS_STATUS_CANCELLED;
                                }
                                m_PrerequisiteContainerList[i].Status = cancelledString;
                                SetStatusToListItem(prerequisiteInfo.Name, cancelledString);
                                MiscLog = String.Empty;
                                string cancellationErrorMessage = String.Empty;
                                cancellationErrorMessage = PreRequisite.Properties.Resources.IDS_PREREQ_INSTALL_FAILURE2; 

                                if (string.IsNullOrWhiteSpace(cancellationErrorMessage))
                                {
                                    break;
                                }
                                string formattedMessage = String.Format(cancellationErrorMessage, prerequisiteInfo.Name);
                                

                                string appName = local.GetLocalizedString("IDS_SETUPEXE");
                                if (string.IsNullOrEmpty(appName))
                                {
                                    appName = PreRequisite.Properties.Resources.IDS_SETUPEXE;
                                }
                                PreRequisite.Common.Utils.ShowMessage(formattedMessage, appName, 
                                    MessageBoxButton.OK, MessageBoxImage.Error, m_bSilentInstall);
                                // Stops this prerequisite's command slots after the error message;
                                // the outer loop still moves on to the next prerequisite.
                                break;
                            }
                            // Reached after a clean exit or a forced-reboot success, so the
                            // installed status is written after each command that succeeds, not
                            // only after the last one.
                            StatusUpdate(ref MiscLog, i, ref prerequisiteInfo);
                        }
                    }
                    // Every slot held an empty command: the user is told no command line exists,
                    // setup may not continue, and the whole prerequisite loop ends here, leaving
                    // the rest uninstalled.
                    if (count == MAX_INSTALL_COUNT)
                    {
                        LocalizationSupport local = LocalizationSupport.GetLocalizationSupportInstance();
                        string result = local.GetLocalizedString("IDS_SETUPEXE");
                        if (string.IsNullOrEmpty(result))
                        {
                            result = PreRequisite.Properties.Resources.IDS_SETUPEXE;
                        }

                        String loadMessage = local.GetLocalizedString("IDS_NO_PREREQ_CMDLINE");
                        if (string.IsNullOrEmpty(loadMessage))
                        {
                            loadMessage = PreRequisite.Properties.Resources.IDS_NO_PREREQ_CMDLINE;
                        }
                        PreRequisite.Common.Utils.ShowMessage(loadMessage, result, MessageBoxButton.OK,
                            MessageBoxImage.Error, m_bSilentInstall);
                        m_bCanContinueInstall = false;
                        break;
                    }


                    // A forced or immediate reboot writes the RunOnce restart entry and asks
                    // Windows to reboot. The value RebootandCreateRunOne returns is not used here,
                    // so a failed reboot does not end the outer loop.
                    if (bRebootRequired)
                    {
                        StatusUpdate(ref MiscLog, i, ref prerequisiteInfo);
                        RebootandCreateRunOne(bLoopExit);                      
                    }
                    else if (PrerequisteRequireReboot)
                    {
                        StatusUpdate(ref MiscLog, i, ref prerequisiteInfo);
                        
                    }
                    // Writes the local copy back so the container keeps the MetLastRequirement
                    // changes made above even if PREREQINFO is a value type.
                    m_PrerequisiteContainerList[i].PrerequisiteInfo = prerequisiteInfo;
                }
                else
                {
                    Trace.WriteLine(
                        String.Format("{0} already installed or (is not installed and cannot install it)", prerequisiteInfo.Name),
                        TraceEventType.Information.ToString());
                }
            }
            MiscLog = "Changing cursor from hourglass...";
            Trace.WriteLine(MiscLog, TraceEventType.Information.ToString());

            // A reboot deferred until after all prerequisites is done here, once the loop ends.
            // Unlike RebootandCreateRunOne, this path writes no RunOnce entry before rebooting.
            if (m_nRebootStatus == eRebootStatus.eRebootAfterPreReqs)
            {
                LocalizationSupport local = LocalizationSupport.GetLocalizationSupportInstance();
                /// Show Localized String for Reboot Capion.
                String Message1 = local.GetLocalizedString("IDS_REBOOT_QUERY");
                if (string.IsNullOrEmpty(Message1))
                {
                    Message1 = PreRequisite.Properties.Resources.IDS_REBOOT_QUERY;
                }
                string caption = local.GetLocalizedString("IDS_REBOOT_CAPTION");
                if (string.IsNullOrEmpty(caption))
                {
                    caption = PreRequisite.Properties.Resources.IDS_REBOOT_CAPTION;
                }
                PreRequisite.Common.Utils.ShowMessage(Message1, caption, MessageBoxButton.OK,
                    MessageBoxImage.Information, m_bSilentInstall);
                // If the reboot cannot be started, the user is told to reboot by hand and setup
                // may not continue. m_nRebootStatus still holds eRebootAfterPreReqs.
                if (!PreRequisite.Common.Utils.InitiateReboot())
                {
                    string resultValue = local.GetLocalizedString("IDS_SETUPEXE");
                    if (string.IsNullOrEmpty(resultValue))
                    {
                        resultValue = PreRequisite.Properties.Resources.IDS_SETUPEXE;
                    }
                    string preRebootManual = local.GetLocalizedString("IDS_REBOOT_MANUAL");
                    if (string.IsNullOrEmpty(preRebootManual))
                    {
                        preRebootManual = PreRequisite.Properties.Resources.IDS_REBOOT_MANUAL;
                    }
                    PreRequisite.Common.Utils.ShowMessage(preRebootManual, resultValue, MessageBoxButton.OK, MessageBoxImage.Error, m_bSilentInstall);
                    m_bCanContinueInstall = false;
                }
            }

            // Runs on every path that finishes the loop, including after a cancel, so the main
            // button always switches from install to its continue text.
            m_ReadyToInstallPrereqs = false;
            MiscLog = "Changing button to Next.....";
            Trace.WriteLine(MiscLog, TraceEventType.Information.ToString());
            string buttonResult = LocalizationSupport.GetLocalizationSupportInstance().GetLocalizedString("IDS_CONTINUE");
            if (string.IsNullOrEmpty(buttonResult))
            {
                buttonResult = PreRequisite.Properties.Resources.IDS_CONTINUE;
            }
            // Goes through the property setter so the bound button caption updates.
            InstallPrerequisitesButtonContent = buttonResult;
            MiscLog = "Enabling Close button.....";
            Trace.WriteLine(MiscLog, TraceEventType.Information.ToString());
        }

        /// <summary>
        /// Sets the installed status on the container at index and on the grid row with the same
        /// name, using the localized installed string or its compiled fallback. MiscLog is only set
        /// for the trace line.
        /// </summary>
        private void StatusUpdate(ref string MiscLog, int index, ref PREREQINFO prerequisiteInfo)
        {
            /// Show Localized String for Installed.
            LocalizationSupport local = LocalizationSupport.GetLocalizationSupportInstance();
            string installedString = local.GetLocalizedString("IDS_INSTALLED");
            if (string.IsNullOrEmpty(installedString))
            {
                installedString = PreRequisite.Properties.Resources.IDS_INSTALLED;
            }
            m_PrerequisiteContainerList[index].Status = installedString;
            SetStatusToListItem(prerequisiteInfo.Name, installedString);
            MiscLog = "Updating item text....";
            Trace.WriteLine(MiscLog, TraceEventType.Information.ToString());
        }

        /// <summary>
        /// Shows the reboot message, writes a RunOnce restart entry, and then asks Windows to
        /// reboot. It returns true when the reboot could not be started, after forbidding the setup
        /// from continuing and clearing the reboot status. Otherwise it returns the value it was
        /// given.
        /// </summary>
        private bool RebootandCreateRunOne(bool bExitPreReqInstallLoop)
        {
            /// Show Localized String for Reboot Capion.
            LocalizationSupport local = LocalizationSupport.GetLocalizationSupportInstance();
            string Message1 = local.GetLocalizedString("IDS_REBOOT_QUERY");
            if (string.IsNullOrEmpty(Message1))
            {
                Message1 = PreRequisite.Properties.Resources.IDS_REBOOT_QUERY;
            }
            string caption = local.GetLocalizedString("IDS_REBOOT_CAPTION");
            if (string.IsNullOrEmpty(caption))
            {
                caption = PreRequisite.Properties.Resources.IDS_REBOOT_CAPTION;
            }
            PreRequisite.Common.Utils.ShowMessage(Message1, caption, MessageBoxButton.OK,
                MessageBoxImage.Information, m_bSilentInstall);
            // Interactive installs restart through setup.exe; silent installs restart through a
            // batch file under the common application data folder.
            if (!m_bSilentInstall)
            {
                CreateRunOnce();
            }
            else
            {
                CreateRebootEntriesForSilentInstall();
            }

            // The restart entry is written before the reboot request, so it is already in place
            // whether the reboot succeeds or fails.
            if (!PreRequisite.Common.Utils.InitiateReboot())
            {
                string resultValue = local.GetLocalizedString("IDS_SETUPEXE");
                if (string.IsNullOrEmpty(resultValue))
                {
                    resultValue = PreRequisite.Properties.Resources.IDS_SETUPEXE;
                }
                string preRebootManual = local.GetLocalizedString("IDS_REBOOT_MANUAL");
                if (string.IsNullOrEmpty(preRebootManual))
                {
                    preRebootManual = PreRequisite.Properties.Resources.IDS_REBOOT_MANUAL;
                }
                PreRequisite.Common.Utils.ShowMessage(preRebootManual, resultValue, MessageBoxButton.OK,
                    MessageBoxImage.Error, m_bSilentInstall);
                m_bCanContinueInstall = false;
                m_nRebootStatus = eRebootStatus.eRebootNotRequired;
                bExitPreReqInstallLoop = true;
            }

            // Only the failure path changes the incoming flag, so callers can pass in an existing
            // exit flag and get it back unchanged.
            return bExitPreReqInstallLoop;
        }

        /// <summary>
        /// Updates only the first row whose name matches, ignoring case. No event is raised, and if
        /// no row matches, as in silent mode where the list stays empty, nothing happens.
        /// </summary>
        private void SetStatusToListItem(string sPrerequisiteName,string sStaus)
        {
            for(int index = 0;index < m_PrerequisiteDetailsList.Count;index++)
            {
                if (string.Compare(m_PrerequisiteDetailsList[index].Name, sPrerequisiteName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    m_PrerequisiteDetailsList[index].Status = sStaus;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns true only for .ps1 and .bat extensions and fills FileName and Arguments for
        /// them. For any other extension, or if an exception is caught, both outputs stay null and
        /// the result is false.
        /// </summary>
        private bool CheckIfInstallCmdHasScripts(string extension, string installFullPathFile, out string FileName, out string Arguments)
        {
            bool extensionSupported = false;
            FileName = null;
            Arguments = null;
            try
            {
                switch (extension)
                {
                    case ".ps1":
                        FileName = "powershell.exe";
                        Arguments = installFullPathFile;
                        extensionSupported = true;
                        Trace.WriteLine("Install command with extension " + extension + "Returned" + extensionSupported.ToString(), TraceEventType.Information.ToString());
                        break;
                    case ".bat":
                        // A batch file is launched directly, so Arguments is empty and the
                        // caller's join leaves a single trailing space.
                        FileName = installFullPathFile;
                        Arguments = "";
                        extensionSupported = true;
                        Trace.WriteLine("Install command with extension " + extension + "Returned" + extensionSupported.ToString(), TraceEventType.Information.ToString());
                        break;
                    default:
                        return extensionSupported;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error occured when executing a script from InstallCmd " + ex.Message, TraceEventType.Error.ToString());
            }
            return extensionSupported;
        }

        /// <summary>
        /// Writes a per-user RunOnce value named WWInstallRestart, so Windows runs the command once
        /// at the next logon of the current user. CreateSubKey opens the key or creates it if it is
        /// missing.
        /// </summary>
        private void CreateRebootEntriesForSilentInstall()
        {
            Microsoft.Win32.RegistryKey RunOnceKey =
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\RunOnce");

            if (RunOnceKey != null)
            {

                string commonApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // CMD /K leaves the console window open after the batch file ends.
                string runSubProcess = "CMD.exe /K " + commonApplicationData + "\\SilentConfigFolder\\SilentConFig.bat";

                RunOnceKey.SetValue("WWInstallRestart", runSubProcess);
            }


        }

        /// <summary>
        /// Writes the same RunOnce value name as the silent path, so either entry replaces the
        /// other, pointing at setup.exe in the process's current directory.
        /// </summary>
        private bool CreateRunOnce()
        {
            Microsoft.Win32.RegistryKey RunOnceKey =
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\RunOnce");

            if (RunOnceKey != null)
            {

                // The restart path depends on the current directory at the time of the call, not
                // on where this assembly is stored.
                string sFilePath = System.IO.Directory.GetCurrentDirectory();
                string sFileName = sFilePath;
                sFileName += "\\setup.exe";
                if (!File.Exists(sFileName))
                {
                    sFileName = sFilePath + "\\setup.exe"; ;
                }
                RunOnceKey.SetValue("WWInstallRestart", sFileName);
            }

            // Returns true whether or not the registry value was written.
            return true;


        }
    }
}
