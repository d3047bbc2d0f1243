/*
 * Runs the installer wizard's prerequisite page: it works out which prerequisite checks apply to
 * the chosen features, shows their results, and can install the unmet ones. The constructor goes
 * through the features that are checked for install or already installed. It resolves each
 * prerequisite name through the prerequisite map, including localized and switch variants, then
 * runs the matching ini section check. It records which sections apply and which feature titles
 * depend on each one. Load builds the list and the unmet set from those records, then either skips
 * the page, takes the do-not-show path, or enables the buttons. Installing launches the unmet
 * prerequisites by command, msi or media, rechecks each section and refreshes statuses and
 * buttons. A second STA thread shows a wait dialog while the constructor runs, and every step
 * reads and writes the shared state hashtable.
 */
using System.Diagnostics.CodeAnalysis;

namespace IxtaVan.NextGen
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.Xml;

    using IxtaVan.Models;
    using IxtaVan.ViewModels;

    /// <summary>
    /// PrerequisiteForm
    /// </summary>
    public partial class PrerequisiteForm
    {
        #region fields
        /// <summary>
        /// Value name passed to ArpEntries.GetInstallFolder to read the main product's recorded
        /// media folder; used for the modify and uninstall ini lookup and for the maintenance-mode
        /// launch directory.
        /// </summary>
        private const string INSTALL_MEDIA_PATH = "MediaPath";

        /// <summary>
        /// Alternate value name for GetInstallFolder; its result is always reduced to its parent
        /// with Path.GetDirectoryName before use, so a stored value of D:\Media\setup.exe yields
        /// D:\Media.
        /// </summary>
        private const string ALTERNATE_INSTALL_MEDIA_PATH = "AlternateMediaPath";

        /// <summary>
        /// Shared wizard state passed to the constructor; once the constructor gets past the
        /// uninstall and repair exit, ParamList refers to the same hashtable, so writes through
        /// either name reach the other forms.
        /// </summary>
        private Hashtable props;

        /// <summary>
        /// Install options taken from the state; they decide whether the install guide button is
        /// visible and are handed to the guide display.
        /// </summary>
        private CInstallOptions MyOpts;

        /// <summary>
        /// Install state properties shared with the other forms.
        /// </summary>
        private Hashtable ParamList;

        /// <summary>
        /// Provides all prerequsites checking functions.
        /// </summary>
        private CheckPrereqIniFile m_checkPreqs;

        /// <summary>
        /// Result of the silent run.
        /// </summary>
        private bool? silentResult;

        /// <summary>
        /// Indicates a collection of features where key features and values are array lists.
        /// </summary>
        private SortedList<string, ArrayList> m_SelFeatures = new SortedList<string, ArrayList>();

        /// <summary>
        /// Indicates Prerequisite features collection.
        /// </summary>
        private Hashtable preqSect_Feature = new Hashtable();

        /// <summary>
        /// Stores the prerequisite sections.
        /// </summary>
        private Hashtable sect_prereq = new Hashtable();

        /// <summary>
        /// Stores the details of the non met prerequisites.
        /// </summary>
        private List<CheckPrereqIniFile.PREREQINFO> preqsNotMet = new List<CheckPrereqIniFile.PREREQINFO>();

        /// <summary>
        /// Stores the names of the dynamic prerequisite sections.
        /// </summary>
        private List<string> dynamicPrereqSections = new List<string>();

        /// <summary>
        /// Stores the names(strings) of the dynamic prerequisite sections.
        /// </summary>
        private string[] strdynamicPrereqSections;

        /// <summary>
        /// The title of the form
        /// </summary>
        private string TitleText;

        /// <summary>
        /// Return codes of LaunchPreRequisites beyond process exit codes; startInstalls stops its
        /// loop when it sees this value.
        /// </summary>
        private enum InstallationStatus
        {
            InstallationCannotProceed = -2
        }

        /// <summary>
        /// Localized text source, read from the state in the constructor; it stays null when the
        /// constructor returns early for uninstall or repair.
        /// </summary>
        private LocalizedStrings lss = null;

        /// <summary>
        /// Program used for msi packages; LaunchInstall passes it "/i", the quoted package path and
        /// the msi arguments.
        /// </summary>
        private string g_strMsiCmdLine = "Msiexec";

        /// <summary>
        /// Cleared by ShowButtons(false) while prerequisites install and set again afterwards;
        /// FormClosing refuses to close while it is false.
        /// </summary>
        private bool bThreadCompleted = true;

        /// <summary>
        /// True when the state says modify; it is only used to decide whether the removal-only flag
        /// below is computed.
        /// </summary>
        private bool bMaintMode;

        /// <summary>
        /// Set only in modify mode when the removed list has entries and the added list exists but
        /// is empty; Load then skips the page entirely.
        /// </summary>
        private bool bMaintModeOnlyRemove;

        /// <summary>
        /// Set by Alt+F4 in KeyDown; the next close request is refused once and the flag is
        /// cleared.
        /// </summary>
        private bool bFormClosing;

        /// <summary>
        /// Subsections of the most recent "Architecture" section lookup; the constructor and
        /// FeatureBasedPrerequisites both read it right after each lookup, so its contents always
        /// belong to the latest one.
        /// </summary>
        private List<string> strArchitectureSectionList = new List<string>(20);

        private bool bDonotShow;

        /// <summary>
        /// Rows bound to the list box; ShowPreRequisites rebuilds them and SetPrerequisteStatus
        /// edits their status text in place.
        /// </summary>
        private List<PrerequisiteDetails> m_listOfPrereq = new List<PrerequisiteDetails>();

        /// <summary>
        /// Wait dialog owned by the separate STA thread; static so the thread delegate can assign
        /// it, and set to null if that thread fails to create it.
        /// </summary>
        private static GenericWaitDialog gw = null;

        /// <summary>
        /// Thread hosting the wait dialog's dispatcher; StartGenericWaitDialog applies the install
        /// language culture to it.
        /// </summary>
        private static Thread newWindowThread = null;

        /// <summary>
        /// Signalled by the dialog thread once the dialog is shown or creation failed; the
        /// constructor blocks on it so gw is settled before the checks start.
        /// </summary>
        private static AutoResetEvent waitDialogCreated = new AutoResetEvent(false);
        #endregion
        #region ctors

        /// <summary>
        /// PrerequisiteForm
        /// </summary>
        /// <param name="_props">Hashtable list</param>
        [System.Security.SecurityCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public PrerequisiteForm(Hashtable _props)
        {
            // Any exception during setup is traced and swallowed, leaving whatever maps and lists
            // were filled so far.
            try
            {
                this.props = _props;
                // The as cast leaves the options null when the state holds something else under
                // that key.
                MyOpts = props[StateConstants.OPTIONS] as CInstallOptions;
                m_listOfPrereq.Clear();
                // Uninstall and repair need no prerequisite check, so the page is flagged to be
                // skipped and the constructor returns before InitializeComponent; no controls,
                // checker or wait dialog exist for such runs.
                if (Helper.DoingUnInstall(_props) || Helper.DoingRepair(_props))
                {
                    _props[StateConstants.SKIPTHISFORM] = 1;
                    return;
                }

                InitializeComponent();
                // Pressing the left button anywhere on the window drags it; DragMove throws when
                // the button is no longer down, and that exception is ignored.
                this.MouseLeftButtonDown += delegate
                {
                    try
                    {
                        DragMove();
                    }
                    catch (Exception)
                    {
                    }
                };
                // Routes the Copy command on the list to CopyCmdExecuted, which puts the selected
                // rows on the clipboard as plain text.
                CommandBinding cbinding = new CommandBinding(ApplicationCommands.Copy, this.CopyCmdExecuted);
                PrerequisiteList.CommandBindings.Add(cbinding);

                ParamList = _props;
                lss = ParamList[StateConstants.LOCALIZECLASS] as LocalizedStrings;
                // Maps the prerequisite names used by features to ini section names, localized
                // flags, owner guids and ini locations; it is searched linearly once for each
                // name.
                List<PrerequisitesMap> PrequisitesMap = ParamList[StateConstants.PREREQUISITESMAP] as System.Collections.Generic.List<PrerequisitesMap>;

                bMaintMode = Helper.DoingModify(ParamList);
                if (bMaintMode)
                {
                    FeatureCollection fc_added = new FeatureCollection();
                    fc_added = ParamList[StateConstants.FEATURENODESADDED] as FeatureCollection;
                    FeatureCollection fc_removed = new FeatureCollection();
                    fc_removed = ParamList[StateConstants.FEATURENODESREMOVED] as FeatureCollection;
                    // Example: two features removed and none added gives true; two removed and one
                    // added gives false; a missing added collection also gives false.
                    if (fc_removed != null && fc_removed.Count > 0 && fc_added != null && fc_added.Count <= 0)
                    {
                        bMaintModeOnlyRemove = true;
                    }
                    else
                    {
                        bMaintModeOnlyRemove = false;
                    }
                }

                // Directory of the main xml file; the checker reads its ini from here, and the
                // same directory is the base for launching commands in install mode.
                string PreqsIniFile = Path.GetDirectoryName(ParamList[StateConstants.XMLFILE] as string);
                string sMainProductInstallDir = (string)ParamList[StateConstants.INSTALLINFODIR];
                // The checker is told whether this is a modify run; it collects each checked
                // section's result for the later GetSectionPrereqMap call.
                m_checkPreqs = new CheckPrereqIniFile(PreqsIniFile, Helper.DoingModify(ParamList));
                bool bChooseArch = false;

                // Example: "No" or "no" leaves it false; "yes" or any other value makes it true.
                // When true, checks can use a feature's own ini file and relative path.
                if (ParamList[StateConstants.ISCORESW] != null
                    && ParamList[StateConstants.ISCORESW].ToString().ToLower() != "no")
                {
                    bChooseArch = true;
                }

                // Every feature in the product, with its selection state and prerequisite names.
                FeatureCollection listOfAllFeatures = _props[StateConstants.LISTFEATURENODES] as FeatureCollection;

                // The wait dialog appears for interactive runs and for silent runs with minimal
                // GUI; a fully silent run skips it and gw keeps whatever it already held.
                if (((bool)props[StateConstants.SILENTINSTALL] && (bool)props[StateConstants.MINGUI]) || !(bool)props[StateConstants.SILENTINSTALL])
                {
                    // The dialog gets its own STA thread and dispatcher so it keeps painting while
                    // this thread runs the checks; as a background thread it does not keep the
                    // process alive.
                    newWindowThread = new Thread(new ThreadStart(delegate () { StartGenericWaitDialog((LocalizedStrings)props[StateConstants.LOCALIZECLASS], waitDialogCreated, props); }));
                    newWindowThread.SetApartmentState(ApartmentState.STA);
                    newWindowThread.IsBackground = true;
                    newWindowThread.Start();
                    // Blocks until the dialog thread signals, which it does both after showing the
                    // dialog and after a failure.
                    waitDialogCreated.WaitOne();
                }

                // Only features checked for install or already installed, and not marked
                // DisallowedPrereq, contribute prerequisites.
                foreach (FeatureNode fn in listOfAllFeatures) // prime the pump with the stuff to start with
                {
                    if (fn.SelectedState == FeatureNode.SelectedStates.CheckedForInstall || fn.SelectedState == FeatureNode.SelectedStates.InstalledPreviously)
                    {
                        if (!fn.ContainsFeatureState(FeatureNode.FeatureStates.DisallowedPrereq))
                        {
                            if (!String.IsNullOrEmpty(fn.Prerequisite))
                            {
                                // The prerequisite field is a comma list of names; for example
                                // "A,,B" gives "A", "" and "B", and the empty entry is skipped
                                // below.
                                strdynamicPrereqSections = fn.Prerequisite.Split(',');

                                if (strdynamicPrereqSections != null)
                                {
                                    foreach (string dynamicPrereqSection in strdynamicPrereqSections)
                                    {
                                        // Starts as the name from the feature and is replaced step
                                        // by step by the map, localized and switch lookups until
                                        // it holds the section to check.
                                        string ActualSection = dynamicPrereqSection;
                                        if (!String.IsNullOrEmpty(ActualSection))
                                        {
                                            string actualPrerequisiteName = null;
                                            bool IsLocalizedPrereq = false;
                                            string PrereqOwnerGuid = null;

                                            Trace.WriteLine("Prerequisite to search in Map: " + ActualSection, TraceEventType.Information.ToString());
                                            // The first map entry whose name compares equal wins;
                                            // with no match the name itself is used as the section
                                            // name and the localized flag stays false.
                                            foreach (PrerequisitesMap prereqMap in PrequisitesMap)
                                            {
                                                if (prereqMap.PrerequisiteName.CompareTo(ActualSection) == 0)
                                                {
                                                    Trace.WriteLine("Prerequisite found. Prerequisite name = " + prereqMap.PrerequisiteSectionName, TraceEventType.Information.ToString());
                                                    actualPrerequisiteName = prereqMap.PrerequisiteName;
                                                    ActualSection = prereqMap.PrerequisiteSectionName;
                                                    IsLocalizedPrereq = prereqMap.IsLocalizedPrereq;
                                                    PrereqOwnerGuid = prereqMap.PrereqOwnerGuid;
                                                    break;
                                                }
                                            }

                                            // Localized entries are looked up again in the main
                                            // xml for the selected language, which also points the
                                            // feature at the localized ini; an empty result keeps
                                            // the mapped section.
                                            if (IsLocalizedPrereq)
                                            {
                                                Trace.WriteLine("Localized Prerequisite found. Prerequisite name = " + actualPrerequisiteName, TraceEventType.Information.ToString());
                                                string localizedPrereqSectionNamelocated = GetLocalizedPrereq(PrereqOwnerGuid, actualPrerequisiteName, fn);
                                                if (!String.IsNullOrEmpty(localizedPrereqSectionNamelocated))
                                                {
                                                    ActualSection = localizedPrereqSectionNamelocated;
                                                }
                                            }

                                            // Section names containing "switch" in any letter case
                                            // are resolved through the switch maps; a null result
                                            // skips the check and the recording below.
                                            if (ActualSection.ToLower().Contains("switch"))
                                            {
                                                // if ActualSection is a switch section then find the prerequisite for that switch from the prerequisite map.
                                                Trace.WriteLine("Searching switch pre-requisite: " + ActualSection, TraceEventType.Information.ToString());
                                                ActualSection = GetSwitchPrerequisiteInformation(ActualSection, fn);
                                            }

                                            // ret stays 0 when no check runs, and 0 still counts
                                            // as a result, so the section is still linked to the
                                            // feature.
                                            int ret = 0;
                                            if (!String.IsNullOrEmpty(ActualSection))
                                            {
                                                // With the core switch on and a feature-specific
                                                // ini, checks read that ini with the feature's
                                                // relative path; otherwise the else branch below
                                                // decides per section.
                                                if (bChooseArch && !String.IsNullOrEmpty(fn.IniFilePath))
                                                {
                                                    //Checking for Architecture
                                                    if (ActualSection.Contains("Architecture"))
                                                    {
                                                        if (IsLocalizedPrereq)
                                                        {
                                                            strArchitectureSectionList = m_checkPreqs.GetAllSubSection(ActualSection, fn.IniFilePath);
                                                            foreach (string SectionName in strArchitectureSectionList)
                                                            {
                                                                if (!String.IsNullOrEmpty(SectionName))
                                                                {
                                                                    // Checks run only for install, upgrade or modify; in
                                                                    // any other action ret stays 0.
                                                                    if (Helper.DoingInstall(ParamList) || Helper.DoingUpgrade(ParamList) || Helper.DoingModify(ParamList))
                                                                    {
                                                                        ret = m_checkPreqs.CheckSection(fn.IniFilePath, SectionName, fn.RelativePath);
                                                                    }
                                                                }
                                                            }

                                                        }
                                                        else
                                                        {
                                                            // Without the localized flag, subsections come from
                                                            // the checker's own ini rather than the feature's
                                                            // file.
                                                            strArchitectureSectionList = m_checkPreqs.GetAllSubSection(ActualSection);
                                                            foreach (string SectionName in strArchitectureSectionList)
                                                            {
                                                                if (!String.IsNullOrEmpty(SectionName))
                                                                {
                                                                    if (Helper.DoingInstall(ParamList) || Helper.DoingUpgrade(ParamList) || Helper.DoingModify(ParamList))
                                                                    {
                                                                        ret = m_checkPreqs.CheckSection(SectionName);
                                                                    }
                                                                }
                                                            }
                                                        }

                                                    }
                                                    else if (Helper.DoingInstall(ParamList) || Helper.DoingUpgrade(ParamList) || Helper.DoingModify(ParamList))
                                                    {
                                                        // Non-architecture sections with a feature ini are
                                                        // checked only for install, upgrade or modify.
                                                        ret = m_checkPreqs.CheckSection(fn.IniFilePath, ActualSection, fn.RelativePath);
                                                    }
                                                }
                                                else
                                                {
                                                    // Same architecture expansion as above, used when
                                                    // the core switch is off or the feature has no ini
                                                    // path.
                                                    if (ActualSection.Contains("Architecture"))
                                                    {
                                                        if (IsLocalizedPrereq)
                                                        {
                                                            strArchitectureSectionList = m_checkPreqs.GetAllSubSection(ActualSection, fn.IniFilePath);
                                                            foreach (string SectionName in strArchitectureSectionList)
                                                            {
                                                                if (!String.IsNullOrEmpty(SectionName))
                                                                {
                                                                    if (Helper.DoingInstall(ParamList) || Helper.DoingUpgrade(ParamList) || Helper.DoingModify(ParamList))
                                                                    {
                                                                        ret = m_checkPreqs.CheckSection(fn.IniFilePath, SectionName, fn.RelativePath);
                                                                    }
                                                                }
                                                            }

                                                        }
                                                        else
                                                        {
                                                            strArchitectureSectionList = m_checkPreqs.GetAllSubSection(ActualSection);
                                                            foreach (string SectionName in strArchitectureSectionList)
                                                            {
                                                                if (!String.IsNullOrEmpty(SectionName))
                                                                {
                                                                    if (Helper.DoingInstall(ParamList) || Helper.DoingUpgrade(ParamList) || Helper.DoingModify(ParamList))
                                                                    {
                                                                        ret = m_checkPreqs.CheckSection(SectionName);
                                                                    }
                                                                }
                                                            }
                                                        }

                                                    }
                                                    else
                                                    {
                                                        // When the feature has no ini path, the checker is
                                                        // first pointed at prerequisites.ini in the install
                                                        // info directory; this check runs whatever the
                                                        // install action.
                                                        SetIniFilePath(fn.IniFilePath);
                                                        ret = m_checkPreqs.CheckSection(ActualSection);
                                                    }
                                                }

                                                // Records the section, or for an architecture
                                                // section each non-empty subsection, once each in
                                                // first-seen order; ShowPreRequisites later walks
                                                // this list in that order.
                                                if (!dynamicPrereqSections.Contains(ActualSection))
                                                {
                                                    if (ActualSection.Contains("Architecture"))
                                                    {
                                                        foreach (string SectionName in strArchitectureSectionList)
                                                        {
                                                            if (!String.IsNullOrEmpty(SectionName) && !dynamicPrereqSections.Contains(SectionName))
                                                            {
                                                                dynamicPrereqSections.Add(SectionName);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        dynamicPrereqSections.Add(ActualSection);
                                                    }
                                                }

                                                // A check returning -1 is still recorded above but
                                                // gets no feature titles, so ShowPreRequisites later
                                                // skips it.
                                                if (ret != -1)
                                                {
                                                    FeatureBasedPrerequisites(fn, ActualSection);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Section-to-result map taken after all checks; the list, the details box and
                // UpdatePreqStatus look results up by section name.
                this.sect_prereq = m_checkPreqs.GetSectionPrereqMap();

                // gw is null when the dialog thread failed; closing it also shuts down that
                // thread's dispatcher through the Closed handler.
                if (gw != null)
                {
                    CloseGenericWaitDialog(gw);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception caught in PrerequisiteForm constructor" + ex.Message + ex.StackTrace, TraceEventType.Warning.ToString());
            }
        }
        #endregion
        #region  handlers

        private void Window_ContentRendered(Object sender, EventArgs e)
        {
            // Paired with Window_Initialized: the window starts on top so it comes to the front,
            // then stops being topmost once its content has rendered.
            Topmost = false;
        }

        private void Window_Initialized(Object sender, EventArgs e)
        {
            Topmost = true;
        }

        /// <summary>
        /// Builds one line per selected row, with name, feature, status and comment separated by
        /// single spaces, for example "Name FeatA Met text".
        /// </summary>
        private void CopyCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            ListBox l = e.OriginalSource as ListBox;

            string notes = string.Empty;
            foreach (PrerequisiteDetails p in l.SelectedItems)
            {
                notes = notes + p.PrerequisiteName.ToString();
                notes = notes + " ";
                notes = notes + p.prerequisiteFeatureName.ToString();
                notes = notes + " ";
                notes = notes + p.prerequisiteStatus.ToString();
                notes = notes + " ";
                notes = notes + p.prerequisiteComment.ToString();
                notes = notes + Environment.NewLine;
            }

            // Replaces the clipboard contents with the built text; with no rows selected that text
            // is empty.
            System.Windows.Clipboard.SetText(notes);
        }
        #endregion
        #region  Check Prerequisite and Install

        /// <summary>
        /// Keeps a map from section to a comma-joined list of feature titles; for example section S
        /// checked for features A and then B ends as "A, B".
        /// </summary>
        private void FeatureBasedPrerequisites(FeatureNode fn, string ActualSection)
        {

            // A key already present gets the new title appended after a comma and a space.
            if (preqSect_Feature.ContainsKey(ActualSection))
            {
                string strFeatures = (string)preqSect_Feature[ActualSection];
                strFeatures = strFeatures + ", " + fn.FeatureTitle;
                preqSect_Feature[ActualSection] = strFeatures;
            }
            else
            {
                // An architecture section that is not yet a key spreads the title over each
                // subsection from the latest lookup, appending where one already exists.
                if (ActualSection.Contains("Architecture"))
                {
                    foreach (string strSection in strArchitectureSectionList)
                    {
                        if (!String.IsNullOrEmpty(strSection) && preqSect_Feature.ContainsKey(strSection))
                        {
                            string strFeatures = (string)preqSect_Feature[strSection];
                            strFeatures = strFeatures + ", " + fn.FeatureTitle;
                            preqSect_Feature[strSection] = strFeatures;
                        }
                        else
                        {
                            preqSect_Feature[strSection] = fn.FeatureTitle;
                        }
                    }
                }
                else
                {
                    // First feature for this section starts the list.
                    preqSect_Feature[ActualSection] = fn.FeatureTitle;
                }

            }
        }


        private string GetSwitchPrerequisiteInformation(string ActualSection, FeatureNode featNode)
        {
            // Stays null, which makes the constructor skip the check, unless the install property,
            // the product guid and the maps all match.
            string mainSwitchPrereqSection = null;
            // Get the prerequisite map from the Hashtable
            List<PrerequisitesMap> PrequisitesMap = ParamList[StateConstants.PREREQUISITESMAP] as List<PrerequisitesMap>;

            // Check for the Install.
            //get the Feature GUID for the branded switch prerequisite "Proj.Prereq01.Switch.PrereqA".
            ManageInstallProperties installPropertyManager = ParamList[StateConstants.INSTALLPROPERTYMANAGER] as ManageInstallProperties;
            // The property holds two dot-separated parts: the product guid of the switch feature,
            // then the prerequisite name to select.
            string SwitchPrereqFeatureList = installPropertyManager.GetInstallProperty("Install.ChangeFeaturePrereq");
            if (!string.IsNullOrEmpty(SwitchPrereqFeatureList))
            {
                Trace.WriteLine("ChangeFeature Prereq list contains" + SwitchPrereqFeatureList, TraceEventType.Information.ToString());
                // Example: "G.P1" gives "G" to compare with the feature's MSI product guid and
                // "P1" to pass to GetSwitchPrerequisiteName.
                string[] strFeaturePrereqList = SwitchPrereqFeatureList.Split('.');
                // now compare it with the Feature Guid
                if (featNode.MSIProdGuid.CompareTo(strFeaturePrereqList[0]) == 0)
                {
                    // Turns the switch section plus the selected name into the real prerequisite
                    // name, or null when the switch map has no match.
                    string PrequisiteName = GetSwitchPrerequisiteName(ActualSection, strFeaturePrereqList[1]);
                    Trace.WriteLine("Checking the prerequisite map for : " + PrequisiteName, TraceEventType.Information.ToString());
                    // search for "Proj.Prereq99" section in the maps list
                    foreach (PrerequisitesMap prereqMap in PrequisitesMap)
                    {
                        // if found then set the ActualSection to found section name
                        if (prereqMap.PrerequisiteName.CompareTo(PrequisiteName) == 0)
                        {
                            // The matching map entry supplies the section name, the ini file path
                            // and the location, so the check below reads the right file.
                            string PrereqIniFilePath = prereqMap.PrereqIniFilePath;
                            // ActualSection = "Proj.Prereq99"
                            mainSwitchPrereqSection = prereqMap.PrerequisiteSectionName;
                            Trace.WriteLine("Found the prerequisite name " + PrequisiteName + " in the Prerequisite Map and the Section name: " + mainSwitchPrereqSection, TraceEventType.Information.ToString());

                            // update the branded switch prerequisite feature with the ini file path and the prerequisite section location
                            featNode.IniFilePath = PrereqIniFilePath;
                            // The feature node is changed in place, so the constructor's later
                            // CheckSection call uses this ini file and location.
                            featNode.RelativePath = prereqMap.PrereqLocation;
                            break;
                        }
                    }

                }
            }

            // return the actual section status.
            return mainSwitchPrereqSection;
        }

        /// <summary>
        /// Finds the switch map entry whose key equals the switch section; its value is a comma
        /// list of "from.to" pairs, and the "to" part of the first pair whose "from" equals prereq
        /// is returned. Example: value "P1.Q1,P2.Q2" with prereq "P2" returns "Q2". Pairs without a
        /// dot are skipped, and "a.b.c" yields "b". Returns null when nothing matches.
        /// </summary>
        private string GetSwitchPrerequisiteName(string switchprereq, string prereq)
        {
            Trace.WriteLine("Checking all the Switch prerequisites ....", TraceEventType.Information.ToString());
            Dictionary<string, string> SwitchPrequisitesMap = ParamList[StateConstants.SWITCHPREQISITES] as Dictionary<string, string>;

            foreach (KeyValuePair<string, string> switchPrereqMap in SwitchPrequisitesMap)
            {
                Trace.WriteLine("Checking the Switch prerequisites map for ." + switchprereq, TraceEventType.Information.ToString());
                string switchPrereqName = switchPrereqMap.Key;
                // search for the "Proj.Prereq99.Switch.PrereqA" from the Switch Prerequisites map
                if (switchPrereqName.CompareTo(switchprereq) == 0)
                {
                    string switchPrereqValuesList = switchPrereqMap.Value;
                    Trace.WriteLine("Switch prerequisite map for prereq = " + prereq, TraceEventType.Information.ToString());
                    // Empty entries from doubled commas are skipped below.
                    string[] splitSwitchPrereqList = switchPrereqValuesList.Split(',');

                    foreach (string str in splitSwitchPrereqList)
                    {
                        if (!String.IsNullOrEmpty(str))
                        {
                            string[] splitSwitchPrereq = str.Split('.');

                            // "Prereq1.Prereq_1" -- there should be 2 splitSwitchPrereq if it is a valid switch prereq mapping
                            if (splitSwitchPrereq.Length > 1 && prereq.CompareTo(splitSwitchPrereq[0]) == 0)
                            {
                                Trace.WriteLine("Found matching switch prerequisite map." + splitSwitchPrereq[0] + " and actual Prerequisite to search in prerequisite map = " + splitSwitchPrereq[1], TraceEventType.Information.ToString());
                                // search for "Prereq_1" name from the prerequisite map
                                return splitSwitchPrereq[1];
                            }
                        }

                    }
                }
            }

            Trace.WriteLine("No Switch prerequisite found for " + switchprereq + "  prereq " + prereq, TraceEventType.Information.ToString());
            return null;
        }

        /// <summary>
        /// Returns the Prerequisites.ini for a localized prerequisite. In modify or uninstall it
        /// tries the recorded media folder plus the location, and falls back to the parent of the
        /// xml directory plus the owner guid without checking that file exists. An empty media
        /// folder gives null. In install mode it returns the xml directory plus the location,
        /// unchecked. Example: xml in C:\S and location "fr" gives C:\S\fr\Prerequisites.ini.
        /// </summary>
        [System.Security.SecurityCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private string GetPrereqIniFilePath(string location, string ownerguid)
        {
            string mainXmlInstallDir = Path.GetDirectoryName(ParamList[StateConstants.XMLFILE] as string);

            String localizedPrereqPath = null;
            String dirpath = null;

            if (Helper.DoingModify(ParamList) || Helper.DoingUnInstall(ParamList))
            {
                string installFolder = ArpEntries.GetInstallFolder(ParamList[StateConstants.MAINPRODUCTGUID] as String, INSTALL_MEDIA_PATH);
                if (!String.IsNullOrEmpty(installFolder))
                {
                    dirpath = Path.Combine(installFolder, location);
                    localizedPrereqPath = Path.Combine(dirpath, "Prerequisites.ini");
                    if (File.Exists(localizedPrereqPath))
                    {
                        return localizedPrereqPath;
                    }
                    else
                    {
                        // Example: xml directory C:\Cache\Main and owner guid G give
                        // C:\Cache\G\Prerequisites.ini.
                        string localizedPrereqRootPath = Path.GetDirectoryName(mainXmlInstallDir);
                        dirpath = Path.Combine(localizedPrereqRootPath, ownerguid);
                        localizedPrereqPath = Path.Combine(dirpath, "Prerequisites.ini");
                        return localizedPrereqPath;
                    }
                }
            }
            else
            {
                dirpath = Path.Combine(mainXmlInstallDir, location);
                localizedPrereqPath = Path.Combine(dirpath, "Prerequisites.ini");
            }
            return localizedPrereqPath;
        }

        /// <summary>
        /// Reads the section and ini location for a localized prerequisite from the main xml, but
        /// only when a language has been selected. It uses the first localized language entry whose
        /// product id occurs in the feature's product guid. It also points the feature at the found
        /// ini, and returns the section or null.
        /// </summary>
        [System.Security.SecurityCritical]
        private string GetLocalizedPrereq(string OwnerGuid, string PrereqName, FeatureNode fn)
        {
            String section = null;
            String localizedlanguage = null;
            SortedDictionary<string, LocalizedLanguages> LocalizedLanguagesList = null;

            Trace.WriteLine("Retrieving Localized Prerequisite information for " + PrereqName, TraceEventType.Information.ToString());

            // With no selected language nothing is read and null is returned, so the caller keeps
            // the mapped section.
            if (ParamList.ContainsKey(StateConstants.SELECTEDLOCALIZEDLANGUAGE))
            {
                LocalizedLanguagesList = ParamList[StateConstants.LOCALIZEDLANGUAGES] as SortedDictionary<string, LocalizedLanguages>;

                foreach (KeyValuePair<string, LocalizedLanguages> LocalizedLanguagesMap in LocalizedLanguagesList)
                {

                    LocalizedLanguages localizedproductinfo = LocalizedLanguagesMap.Value;
                    if (fn.MSIProdGuid.Contains(localizedproductinfo.LocalizedProductID))
                    {
                        Trace.WriteLine("Selected Localized Product Guid = " + localizedproductinfo.LocalizedProductID, TraceEventType.Information.ToString());
                        // Example: name "P" with selected language "fr" builds the XPath
                        // //mainproduct/prerequisitesmap/P/fr.
                        StringBuilder sb = new StringBuilder(@"//mainproduct/prerequisitesmap/");
                        sb.Append(PrereqName);
                        sb.Append("/");

                        if (ParamList.ContainsKey(StateConstants.SELECTEDLOCALIZEDLANGUAGE))
                        {
                            localizedlanguage = ParamList[StateConstants.SELECTEDLOCALIZEDLANGUAGE].ToString();
                        }

                        Trace.WriteLine("Newly selected language = " + localizedlanguage, TraceEventType.Information.ToString());
                        sb.Append(localizedlanguage);

                        try
                        {
                            Trace.WriteLine("Reading PrerequisiteMap section to get the Localized prerequisite information.", TraceEventType.Information.ToString());
                            XmlDocument doc = new XmlDocument();
                            // With no resolver, external resources referenced by the document are
                            // not fetched while loading.
                            doc.XmlResolver = null;
                            doc.Load(ParamList[StateConstants.XMLFILE] as string);
                            XmlNode node = doc.SelectSingleNode(sb.ToString());
                            if (node != null)
                            {
                                XmlAttributeCollection xmlAttributes = node.Attributes;
                                if (xmlAttributes != null)
                                {
                                    // A missing attribute makes GetNamedItem return null and this
                                    // line throw; the catch traces it, and if only "location" is
                                    // missing the section read here is still returned.
                                    section = xmlAttributes.GetNamedItem("section").Value.ToString();
                                    string location = xmlAttributes.GetNamedItem("location").Value.ToString();
                                    Trace.WriteLine("Localized Prerequisite section name = " + section, TraceEventType.Information.ToString());
                                    String localizedFilePath = GetPrereqIniFilePath(location, OwnerGuid);
                                    if (!String.IsNullOrEmpty(localizedFilePath))
                                    {
                                        Trace.WriteLine("Localized Ini file path location = " + localizedFilePath, TraceEventType.Information.ToString());
                                        fn.IniFilePath = localizedFilePath;
                                        fn.RelativePath = location;
                                    }

                                }
                            }

                            // Only the first language entry matching the product is used, whether
                            // or not its node was found.
                            break;
                        }
                        catch (System.Exception ex)
                        {
                            Trace.WriteLine("PrerequisiteForm: Failed to read the Localized prerequisite information." + ex.Message + ex.StackTrace, TraceEventType.Warning.ToString());
                            break;
                        }
                    }


                }
            }

            return section;
        }

        /// <summary>
        /// Runs when the window loads, in this order: button state, the skip check, filling the
        /// list, the do-not-show path, then Next enabling and the title. Each step relies on the
        /// lists filled by the one before.
        /// </summary>
        private void PrerequisiteForm_Load(object sender, RoutedEventArgs e)
        {
            bool bShowAll = false;

            // When every check passed, the install button is disabled and Show all is checked so
            // met rows are listed; otherwise only unmet rows are listed and Back, Cancel, the list
            // and Show all are enabled.
            if (m_checkPreqs.MeetsAllPrereq)
            {
                PrerequisiteFormInstallPrerequisites.IsEnabled = false;
                bShowAll = true;
                Showall.IsChecked = bShowAll;
            }
            else
            {
                Showall.IsChecked = bShowAll;
                ShowButtons(true);
            }

            bDonotShow = CommonUtil.IsDoNotShowSet(props, this.GetType().Name);

            // Nothing to check, or only removals: with no Back value recorded the page acts as if
            // Back was pressed; with Back "false" it closes with true. With any other value the
            // form stays open.
            if (dynamicPrereqSections.Count <= 0 || bMaintModeOnlyRemove)
            {
                if (ParamList[StateConstants.BACK] == null)
                {
                    PrerequisiteFormBack_Click(this, null);
                }
                else
                {
                    if (ParamList[StateConstants.BACK] != null && ParamList[StateConstants.BACK].ToString().CompareTo("false") == 0)
                        this.DialogResult = true;
                }

                return;
            }

            // This also rebuilds preqsNotMet, which the do-not-show check and
            // EnableDisableNextButton both read, so it must come first.
            ShowPreRequisites(bShowAll);

            if (RunDoNotShowWorkFlow())
            {
                return;
            }
            else
            {

                // Next and Install Prerequisites are enabled from the unmet entries collected just
                // above.
                EnableDisableNextButton(preqsNotMet);

                this.TitleText = this.Title = lss.LocalizedFormTitle;

                // The guide button is only hidden, not collapsed, so the layout keeps its space.
                if (MyOpts.Contains(CInstallOptions.Options.InstallGuideButton))
                {
                    PrerequisiteFormViewInstallGuide.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    PrerequisiteFormViewInstallGuide.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// DoNotShow workflow
        /// </summary>
        /// <returns>returns true if DoNotShow workflow is executed</returns>
        private bool RunDoNotShowWorkFlow()
        {
            bool IsDoNotShow = false;

            //If DoNotShow flag is on
            //If some of the prerequisites are found as not met, we need to process the prerequisites (or DoNotShow workflow)
            if (CommonUtil.IsDoNotShowSet(props, this.GetType().Name) && preqsNotMet.Count == 0)
            {
                // Back null means the page was reached going forward for the first time, so it
                // acts as Back; Back "false" acts as Next. Any other value does nothing but still
                // returns true, so Load does no further setup.
                if (props[StateConstants.BACK] == null)
                {
                    Trace.WriteLine("Exit the PrerequisiteForm DoNotShowWorkFlow using Back click", TraceEventType.Information.ToString());

                    this.PrerequisiteFormBack_Click(this, null);
                }
                else
                {
                    if (props[StateConstants.BACK] != null && props[StateConstants.BACK].ToString().CompareTo("false") == 0)
                    {
                        // With nothing unmet, Next closes the page with true, or in silent mode
                        // sets silentResult to true.
                        this.PrerequisiteFormNext_Click(null, null);
                        Trace.WriteLine("Exit the PrerequisiteForm DoNotShowWorkFlow", TraceEventType.Information.ToString());
                    }
                }

                IsDoNotShow = true;
            }

            return IsDoNotShow;
        }

        /// <summary>
        /// ShowPreRequisites
        /// </summary>
        /// <param name="preq">preq</param>
        /// <param name="DependentFeature">DependentFeature</param>
        /// <param name="bOnlyNotMet">bOnlyNotMet</param>
        private void ShowPreRequisites(
            CheckPrereqIniFile.PREREQINFO preq,
            string DependentFeature, bool bOnlyNotMet)
        {
            // Feature titles arrive joined by ", " from FeatureBasedPrerequisites.
            DependentFeature = DependentFeature.Trim();

            // Example: "A, B," becomes "A, B", because everything from the last comma on is
            // removed.
            if (DependentFeature.EndsWith(","))
            {
                DependentFeature = DependentFeature.Remove(DependentFeature.LastIndexOf(','));
            }

            PrerequisiteDetails prereqDetail = new PrerequisiteDetails();

            prereqDetail.PrerequisiteName = preq.Name;
            prereqDetail.prerequisiteFeatureName = DependentFeature;

            // A met prerequisite shows as met only when all rows are listed; otherwise the status
            // comes from the branches below.
            if (PrereqMet(preq) && !bOnlyNotMet)
            {
                prereqDetail.prerequisiteStatus = lss.GetLocalizedTextFor("IsMet");
            }
            else if (preq.ExceedRequirement == 1)
            {
                if (preq.MinRequired == 1)
                {
                    prereqDetail.prerequisiteStatus = lss.GetLocalizedTextFor("IsNotMet");
                    preqsNotMet.Add(preq);
                }
                else
                {
                    prereqDetail.prerequisiteStatus = lss.GetLocalizedTextFor("IsExceeded");
                }
            }
            else
            {
                // An incompatible product gets the literal status "Incompatible" rather than
                // localized text.
                if (preq.Type == 1)  // Incompatible
                {
                    prereqDetail.prerequisiteStatus = "Incompatible";
                    preqsNotMet.Add(preq);
                }
                else
                {
                    prereqDetail.prerequisiteStatus = lss.GetLocalizedTextFor("IsNotMet");
                    preqsNotMet.Add(preq);
                }
            }

            prereqDetail.prerequisiteComment = preq.Comment;

            m_listOfPrereq.Add(prereqDetail);

        }

        /// <summary>
        /// Next is enabled only when no entry has MinRequired 1. Install Prerequisites is disabled
        /// when no entry has any install command, or when some required entry is an incompatible
        /// product (Type 1). Example: an empty list enables Next and, since 0 equals 0, disables
        /// Install Prerequisites.
        /// </summary>
        private void EnableDisableNextButton(List<CheckPrereqIniFile.PREREQINFO> prereqs)
        {
            bool bMinReqsMet = true; //Disable the next button if any of the min requirements is not met
            bool bIncompatibleExists = false;
            int numPrereqToDisableInstallPreq = 0;

            foreach (CheckPrereqIniFile.PREREQINFO p in prereqs)
            {
                string TraceMessage = "MINREQUIRED PROPERTY OF {0} is {1}";
                var tempOfTraceMessage = p.Name;
                var tempOfTraceMessage1 = p.MinRequired;
                Trace.WriteLine(string.Format(TraceMessage, tempOfTraceMessage, tempOfTraceMessage1.ToString()), TraceEventType.Information.ToString());

                // Only required entries block Next; optional or exceeded ones leave it enabled.
                if (p.MinRequired == 1)
                {
                    bMinReqsMet = false;

                    //Check if there is an incompatible product present on the system. 
                    //If so, just uninstall and proceed with other prerequisites
                    //Only Install prereqs if there is no incompatible product present

                    if (p.Type == 1 && !bIncompatibleExists)    //Incompatible is set true.
                    {
                        bIncompatibleExists = true;         //There is atleast 1 incompatible product
                    }
                }

                //if all of the install commands are null in prerequisite information, then disable install prerequisites button.
                if (string.IsNullOrEmpty(p.InstallCmd) && string.IsNullOrEmpty(p.SilentInstallCmd) && string.IsNullOrEmpty(p.InstallMsi) && string.IsNullOrEmpty(p.SilentCommandMsi) && string.IsNullOrEmpty(p.InstallfromCD))
                {
                    numPrereqToDisableInstallPreq++;
                }
            }

            PrerequisiteFormNext.IsEnabled = bMinReqsMet;
            //if install commands are not set for any prerequisites disable the install prerequisite button.
            if (prereqs.Count == numPrereqToDisableInstallPreq || bIncompatibleExists)
            {
                PrerequisiteFormInstallPrerequisites.IsEnabled = false;
            }
            else
            {
                PrerequisiteFormInstallPrerequisites.IsEnabled = true;
            }
        }

        /// <summary>
        /// ShowPreRequisites
        /// </summary>
        /// <param name="bShowAll">bShowAll</param>
        private void ShowPreRequisites(bool bShowAll)
        {
            // Rebuilds the rows and the unmet list from scratch, walking sections in recorded
            // order. A section is listed only if it also has feature titles, which sections whose
            // check returned -1 do not.
            try
            {
                m_listOfPrereq.Clear();
                preqsNotMet.Clear();

                // Both lists are cleared first, so toggling Show all never duplicates rows or
                // unmet entries.
                foreach (string section in dynamicPrereqSections)
                {
                    foreach (Object key in preqSect_Feature.Keys)
                    {
                        string strkey = key.ToString();
                        if (section.CompareTo(strkey) == 0)
                        {
                            CheckPrereqIniFile.PREREQINFO prereqInfo = (CheckPrereqIniFile.PREREQINFO)sect_prereq[section];
                            if (bShowAll)
                            {
                                // With Show all on, every section gets a row and only the unmet
                                // ones are added to preqsNotMet.
                                ShowPreRequisites(prereqInfo, (string)preqSect_Feature[section], false);
                            }
                            else if (!bShowAll && !PrereqMet(prereqInfo)) //Show both min requireds that arent met as well as the not-required ones
                            {
                                ShowPreRequisites(prereqInfo, (string)preqSect_Feature[section], true);
                            }
                        }
                    }
                }

                // A List gives no change notifications, so after reassigning the same list the
                // view is refreshed explicitly.
                PrerequisiteList.ItemsSource = m_listOfPrereq;
                PrerequisiteList.Items.Refresh();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception showing Prerequisites " + ex.Message, TraceEventType.Warning.ToString());
            }
        }

        /// <summary>
        /// LaunchPrerequisites
        /// </summary>
        /// <param name="installFullPathFile">installFullPathFile</param>
        /// <param name="bMsi">bMsi</param>
        /// <param name="strCmdArgs">startCmdParams</param>
        /// <param name="strMsiCmdArgs">msiCmdArgs</param>
        /// <returns>returns launchinstall</returns>
        [System.Security.SecurityCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private int LaunchInstall(String installFullPathFile, bool bMsi, String strCmdArgs, String strMsiCmdArgs)
        {
            // Returns -1 when the file is missing (reported through ReportErrors) or the process
            // cannot start; otherwise it returns the exit code. An msi is run through the msi
            // program, for example ' /i "C:\M\a.msi" X=1' for path C:\M\a.msi and arguments X=1.
            int iRet = -1;
            ProcessStartInfo startInfo = null;
            Process process = null;

            if (!File.Exists(installFullPathFile))
            {
                ReportErrors re = props[StateConstants.REPORTERRORS] as ReportErrors;
                string ms = lss.GetLocalizedTextFor("NoPrereqFile") + installFullPathFile;
                string ms2 = "Prerequisite install file does not exist " + installFullPathFile;
                re.ReportAnError(ms, ms2);

                return iRet;
            }

            if (!bMsi)
            {
                // Executables start directly with the given arguments and without the shell.
                startInfo = new ProcessStartInfo(installFullPathFile);
                startInfo.Arguments = strCmdArgs;
                startInfo.UseShellExecute = false;
            }
            else
            {
                startInfo = new System.Diagnostics.ProcessStartInfo(g_strMsiCmdLine);
                startInfo.Arguments = " /i" + " " + "\"" + installFullPathFile + "\"" + " " + strMsiCmdArgs;
                startInfo.UseShellExecute = false;
            }

            try
            {
                process = System.Diagnostics.Process.Start(startInfo);
                // Invoking an empty delegate at Background priority lets the UI dispatcher work
                // off pending higher-priority items before this thread blocks.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
                // Blocks the calling thread, normally the UI thread, until the installer exits;
                // exit code 3010 is handled by startInstalls.
                process.WaitForExit();
                iRet = process.ExitCode;
            }
            catch (Exception)
            {
                return iRet;
            }
            finally
            {
                // The process object is closed on every path once it exists.
                if (process != null)
                    process.Close();
            }
            return iRet;
        }

        /// <summary>
        /// LaunchInstallCmd
        /// </summary>
        /// <param name="currentDirectory">currentDirectory</param>
        /// <param name="strInstallCmd">strInstallCmd</param>
        /// <returns>returns launchinstall</returns>
        [System.Security.SecurityCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private int LaunchInstallCmd(String currentDirectory, String strInstallCmd)
        {
            // Runs an interactive install command, for example "setup.exe /q". It splits at the
            // first space, so "/q" becomes the arguments, and a command without a space runs whole
            // with no arguments. If the file is missing, it tries the earlier browsed folder, then
            // the alternate media folder, then a media browse dialog. Cancelling that dialog
            // returns -1 without launching anything.
            Trace.WriteLine("In LaunchInstallCmd currentDirectory is " + currentDirectory, TraceEventType.Information.ToString());

            int iRet = -1;
            string strCmdArgs = "";

            string strInstallFileName = strInstallCmd;
            int startIndex = strInstallCmd.IndexOf(' ');

            if (startIndex != -1)
            {
                strCmdArgs = strInstallCmd.Substring(startIndex + 1);
                strInstallFileName = strInstallCmd.Substring(0, startIndex + 1);
            }

            strInstallCmd = GetCorrectPath(currentDirectory, strInstallFileName);

            //if installcmd exist in the path location then everything is fine. No need for the browse functionality.
            if (!File.Exists(strInstallCmd))
            {
                if (!CheckInNewLocation(strInstallFileName, ref currentDirectory, strInstallFileName))
                {
                    // The browsed-folder key is cleared so that, after the dialog, it holds only
                    // the folder chosen now; the dialog's state is this same hashtable.
                    props[StateConstants.INSTALLFILESDIRECTORYPATH] = string.Empty;
                    BrowseForMediaArgs bmArgs = ConstructMainSIBrowseMediaArgs();
                    BrowseForMedia browseForMedia = new BrowseForMedia(bmArgs);
                    bool? ret = browseForMedia.InternalShowDialog();
                    if (ret.HasValue && ret.Value)
                    {
                        currentDirectory = bmArgs.StateInfo[StateConstants.INSTALLFILESDIRECTORYPATH] as string;
                    }
                    else
                        return iRet;
                }
            }

            // Recomputed because currentDirectory may have been replaced by CheckInNewLocation or
            // the browse dialog.
            strInstallCmd = GetCorrectPath(currentDirectory, strInstallFileName);

            Trace.WriteLine("In LaunchInstallCmd,launching the prereq, strInstallCmd is " + strInstallCmd, TraceEventType.Information.ToString());
            iRet = LaunchInstall(strInstallCmd, false, strCmdArgs, "");

            return iRet;
        }

        /// <summary>
        /// Looks for the file in the folder from an earlier browse, then in the parent of the
        /// alternate media path. On success it replaces the caller's currentDirectory with that
        /// folder. Both callers pass the same name as strInstallFileName and fileName.
        /// </summary>
        private bool CheckInNewLocation(string strInstallFileName, ref string currentDirectory, string fileName)
        {
            string strInstallCmdFilePath = string.Empty;
            bool bFileExists = false;

            Trace.WriteLine("In CheckInNewLocation " + strInstallFileName, TraceEventType.Information.ToString());

            // A file found in the browsed directory makes that directory the caller's current one.
            if (!string.IsNullOrEmpty(props[StateConstants.INSTALLFILESDIRECTORYPATH] as String))
            {
                strInstallCmdFilePath = GetCorrectPath(props[StateConstants.INSTALLFILESDIRECTORYPATH] as String, strInstallFileName);
                Trace.WriteLine("Checking whether installcmd file exists or not", TraceEventType.Information.ToString());
                if (File.Exists(strInstallCmdFilePath))
                {
                    bFileExists = true;
                    currentDirectory = props[StateConstants.INSTALLFILESDIRECTORYPATH] as String;
                }
            }

            if (!bFileExists)
            {
                // Reached when no browsed folder is set or the file is not in it.
                string installFolder = ArpEntries.GetInstallFolder(props[StateConstants.MAINPRODUCTGUID] as String, ALTERNATE_INSTALL_MEDIA_PATH);

                string currentDirectoryregpath = string.Empty;

                Trace.WriteLine("Getting the alternate path " + installFolder, TraceEventType.Information.ToString());

                if (!string.IsNullOrWhiteSpace(installFolder))
                {
                    currentDirectoryregpath = Path.GetDirectoryName(installFolder);

                    strInstallCmdFilePath = GetCorrectPath(currentDirectoryregpath, fileName);

                    Trace.WriteLine("Setting the alternate path " + strInstallCmdFilePath, TraceEventType.Information.ToString());
                }

                // With no alternate folder this tests the earlier path or an empty string; both
                // fail, so currentDirectory stays unchanged and false is returned.
                if (File.Exists(strInstallCmdFilePath))
                {
                    bFileExists = true;
                    currentDirectory = currentDirectoryregpath;
                }
            }

            Trace.WriteLine("Current directory path is " + currentDirectory, TraceEventType.Information.ToString());

            return bFileExists;
        }


        /// <summary>
        /// LaunchSilentInstallCmd
        /// </summary>
        /// <param name="currentDirectory">currentDirectory</param>
        /// <param name="strSilentInstallCmd">strSilentInstallCmd</param>
        /// <returns>returns launch installation</returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecurityCritical]
        private int LaunchSilentInstallCmd(String currentDirectory, String strSilentInstallCmd)
        {
            // Runs a silent command with the same first-space split as LaunchInstallCmd, but with
            // no fallback folders or browsing; a missing file is reported by LaunchInstall and
            // gives -1.
            string strSilentCmdArgs = "";

            string strSilentInstallCmdFileName = strSilentInstallCmd;
            int startIndex = strSilentInstallCmd.IndexOf(' ');

            if (startIndex != -1)
            {
                strSilentCmdArgs = strSilentInstallCmd.Substring(startIndex + 1);
                strSilentInstallCmdFileName = strSilentInstallCmd.Substring(0, startIndex + 1);
            }

            strSilentInstallCmd = GetCorrectPath(currentDirectory, strSilentInstallCmdFileName);

            return LaunchInstall(strSilentInstallCmd, false, strSilentCmdArgs, "");
        }

        /// <summary>
        /// LaunchMSIInstall
        /// </summary>
        /// <param name="currentDirectory">currentDirectory</param>
        /// <param name="strInstallMsi">strInstallMsi</param>
        /// <param name="commandMsi">commandMsi</param>
        /// <returns>returns LaunchInstall</returns>
        [System.Security.SecurityCritical]
        private int LaunchMSIInstall(String currentDirectory, String strInstallMsi, String commandMsi)
        {
            // Installs an msi named with no arguments part; commandMsi carries the msi arguments.
            // It uses the same fallback chain as LaunchInstallCmd (earlier browse, alternate
            // media, browse dialog), and cancelling returns -1.
            Trace.WriteLine("In LaunchMSIInstall currentDirectory is " + currentDirectory, TraceEventType.Information.ToString());
            int iRet = -1;
            string strInstallMsiFileName = strInstallMsi;
            strInstallMsi = GetCorrectPath(currentDirectory, strInstallMsi);

            //if installmsi exist in the path location then everything is fine. No need for the browse functionality.
            if (!File.Exists(strInstallMsi))
            {
                if (!CheckInNewLocation(strInstallMsiFileName, ref currentDirectory, strInstallMsiFileName))
                {
                    props[StateConstants.INSTALLFILESDIRECTORYPATH] = string.Empty;
                    BrowseForMediaArgs bmArgs = ConstructMainSIBrowseMediaArgs();
                    BrowseForMedia browseForMedia = new BrowseForMedia(bmArgs);
                    bool? ret = browseForMedia.InternalShowDialog();
                    if (ret.HasValue && ret.Value)
                    {
                        currentDirectory = bmArgs.StateInfo[StateConstants.INSTALLFILESDIRECTORYPATH] as string;
                    }
                    else
                        return iRet;
                }
            }
            // Recomputed from the bare name because currentDirectory may have changed above.
            strInstallMsi = GetCorrectPath(currentDirectory, strInstallMsiFileName);
            Trace.WriteLine("In LaunchMSIInstall,launching msi strInstallMsi is " + strInstallMsi, TraceEventType.Information.ToString());
            iRet = LaunchInstall(strInstallMsi, true, "", commandMsi);

            return iRet;

        }

        private string GetCorrectPath(String currentDirectory, String strInstallMsi)
        {
            string browsePath = string.Empty;

            // A relative name with a directory is combined and made absolute. For example,
            // "C:\Media" and "sub\a.msi" give "C:\Media\sub\a.msi". A name with its own drive or
            // share is used as it is. Otherwise the two are simply concatenated, so an empty
            // directory returns the name unchanged.
            if (!Path.IsPathRooted(strInstallMsi) && !string.IsNullOrEmpty(currentDirectory))
            {
                browsePath = Path.GetFullPath(Path.Combine(currentDirectory, strInstallMsi));
            }
            else if (Path.IsPathRooted(strInstallMsi) && Path.GetPathRoot(strInstallMsi).Length > 1)
            {
                browsePath = strInstallMsi;
            }
            else
            {
                // Example: "" with a.msi gives a.msi, and C:\M with \x.msi gives C:\M\x.msi.
                browsePath = currentDirectory + strInstallMsi;
            }

            return browsePath;
        }

        /// <summary>
        /// LaunchSilentMSIInstall
        /// </summary>
        /// <param name="currentDirectory">currentDirectory</param>
        /// <param name="strSilentMsiCmd">strSilentMsiCmd</param>
        /// <param name="commandMsi">commandMsi</param>
        /// <returns>returns launchinstall</returns>
        [System.Security.SecurityCritical]
        private int LaunchSilentMSIInstall(String currentDirectory, String strSilentMsiCmd, String commandMsi)
        {
            // Silent msi launch with no fallback folders or browsing; the package path is resolved
            // against the directory as given.
            strSilentMsiCmd = GetCorrectPath(currentDirectory, strSilentMsiCmd);

            return LaunchInstall(strSilentMsiCmd, true, "", commandMsi);
        }

        /// <summary>
        /// ShowCDInstallDialog
        /// </summary>
        /// <param name="preq">preq</param>
        /// <param name="sRetFullPathFileName">sRetFullPathFileName</param>
        /// <returns>return true or false value</returns>
        private bool? ShowCDInstallDialog(CheckPrereqIniFile.PREREQINFO preq, ref string sRetFullPathFileName)
        {
            // dummy operation to offset the thread operations
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));

            // Builds browse arguments from the prerequisite's version range, codes, name and
            // volume label, so the dialog can check that the media holds the right product.
            BrowseForMediaArgs bmArgs = new BrowseForMediaArgs(lss);
            string cdPath = null;

            bmArgs.MinVersion = preq.MinVer;
            // A maximum version starting with "9999" means no upper bound, so none is passed.
            if (!preq.MaxVer.StartsWith("9999"))
            {
                bmArgs.MaxVersion = preq.MaxVer;
            }

            bmArgs.UpgradeCode = preq.UpgradeCode;
            bmArgs.ProductCode = preq.ProductCode;
            bmArgs.ProductName = preq.Name;
            bmArgs.CdVolumeLabel = preq.CDVolumeLabel;

            bmArgs.MainProductName = ParamList[StateConstants.MAINPRODUCTNAME] as String;

            // The state goes along with the arguments, giving the dialog access to the shared
            // wizard values.
            bmArgs.DestinationFolder = Path.GetDirectoryName(ParamList[StateConstants.XMLFILE].ToString());
            bmArgs.StateInfo = ParamList;

            //update relative path
            preq = UpdateRelativePath(preq, bmArgs);

            //if InstallFileName is set, update if. Otherwise update InstallMsi
            //if both are null, then send null, which will accept anything from CD
            if (!string.IsNullOrEmpty(preq.InstallFileName))
            {
                bmArgs.SearchFileName = preq.InstallFileName;
            }
            else
            {
                if (!string.IsNullOrEmpty(preq.InstallMsi))
                {
                    bmArgs.SearchFileName = preq.InstallMsi;
                }
            }

            // An msi package name is passed for validation even when the search uses
            // InstallFileName.
            if (!string.IsNullOrEmpty(preq.InstallMsi))
            {
                bmArgs.ValidateMsi = preq.InstallMsi;
            }

            BrowseForMedia frm = new BrowseForMedia(bmArgs);

            // Silent runs check the media without a dialog; interactive runs ask the user.
            bool bd = (bool)ParamList[StateConstants.SILENTINSTALL];
            if (bd == true)
            {
                //check for media - if the media path is found then launch the prerequisite
                if (frm.CheckCD() == true)
                {
                    cdPath = frm.RetPath;
                    sRetFullPathFileName = cdPath;
                    return true;
                }
            }
            else
            {
                // here when silent mode = false.
                if (frm.ShowDialog() == true)
                {
                    // RetPath is the full path of the chosen file, for example a .exe or .msi on
                    // the media.
                    cdPath = frm.RetPath;     // full path file name - C:\Program Files\Test\launcher.msi, launcher.exe
                    sRetFullPathFileName = cdPath;
                    return true;
                }
            }

            // On failure the path is cleared and the error is reported with the searched file name
            // and the prerequisite name.
            sRetFullPathFileName = string.Empty;
            //Report the failure and provide a message indicating why it failed.
            ReportErrors re = props[StateConstants.REPORTERRORS] as ReportErrors;
            // A null search name becomes empty so both messages can still be built.
            if (bmArgs.SearchFileName == null)
            {
                bmArgs.SearchFileName = string.Empty;
            }
            string ms = string.Format(lss.GetLocalizedTextFor("InvalidCDPath"), bmArgs.SearchFileName, preq.Name);
            string strErrMessage = "The CD path - " + bmArgs.SearchFileName + " - provided for prerequisite - " + preq.Name + " - does not exist";
            re.ReportAnError(ms, strErrMessage);

            return false;
        }

        /// <summary>
        /// UpdateRelativePath
        /// </summary>
        /// <param name="preq">preq</param>
        /// <param name="bmArgs">bmArgs</param>
        /// <returns>return UpdateRelativePath</returns>
        private static CheckPrereqIniFile.PREREQINFO UpdateRelativePath(CheckPrereqIniFile.PREREQINFO preq, BrowseForMediaArgs bmArgs)
        {
            // Copies the executable's relative path to the browse arguments when one is set; the
            // prerequisite itself is returned unchanged.
            if (!string.IsNullOrEmpty(preq.ExeRelativePath))
            {
                bmArgs.ExeRelativePath = preq.ExeRelativePath;
            }

            return preq;
        }

        /// <summary>
        /// LaunchInstallFromCD
        /// </summary>
        /// <param name="preq">preq</param>
        /// <returns>returns LaunchInstall</returns>
        [System.Security.SecurityCritical]
        private int LaunchInstallFromCD(CheckPrereqIniFile.PREREQINFO preq)
        {
            // Installs from media chosen through ShowCDInstallDialog. A path ending in "exe" runs
            // with CmdArgs, one ending in "msi" runs through the msi program with CommandMsi, and
            // any other ending, or a failed dialog, returns -1. The suffix test is case-sensitive.
            int iRet = -1;
            string pathFullFileName = "";

            Trace.WriteLine("2.Inside Launch Prerequisites", TraceEventType.Error.ToString());
            //
            //Ask the user for the media to install this prerequisite from.
            //
            bool? b = ShowCDInstallDialog(preq, ref pathFullFileName);
            if (b.HasValue && b.Value == true && pathFullFileName != null)
            {
                if (pathFullFileName.EndsWith("exe"))
                {
                    string strCmdArgs = preq.CmdArgs;

                    //Property Templating 
                    if (strCmdArgs.Contains("{0}"))
                    {
                        strCmdArgs = ReturnSubstitutedString(strCmdArgs);
                    }

                    iRet = LaunchInstall(pathFullFileName, false, strCmdArgs, "");
                }
                else if (pathFullFileName.EndsWith("msi"))
                {
                    string strMsiCmdArgs = preq.CommandMsi;

                    //Property Templating 
                    if (strMsiCmdArgs.Contains("{0}"))
                    {
                        strMsiCmdArgs = ReturnSubstitutedString(strMsiCmdArgs);
                    }

                    iRet = LaunchInstall(pathFullFileName, true, "", strMsiCmdArgs);
                }
            }

            return iRet;
        }

        /// <summary>
        /// LaunchPreRequisites
        /// </summary>
        /// <param name="PreRequisiteInfo">PreRequisiteInfo</param>
        /// <returns>returns launchinstallfromCD</returns>
        [System.Security.SecurityCritical]
        private int LaunchPreRequisites(CheckPrereqIniFile.PREREQINFO PreRequisiteInfo)
        {
            // Installs one prerequisite and returns its exit code, -1 when nothing ran, or -2 when
            // the user cancels. It picks the first non-empty method in this order: media, silent
            // command, command, silent msi, msi. The base directory comes from the mode, and the
            // prerequisite's relative path is appended to it.
            int iRet = -1;

            String strInstallCmd = PreRequisiteInfo.InstallCmd;
            String strSilentInstallCmd = PreRequisiteInfo.SilentInstallCmd;
            String strInstallMsi = PreRequisiteInfo.InstallMsi;
            String strSilentMsiCmd = PreRequisiteInfo.SilentCommandMsi;
            String strInstallFromCD = PreRequisiteInfo.InstallfromCD;
            String strRelativePath = PreRequisiteInfo.mRelPath;

            // All five fields are trimmed, so fields holding only spaces count as empty below.
            strInstallCmd = strInstallCmd.Trim();
            strSilentInstallCmd = strSilentInstallCmd.Trim();
            strInstallMsi = strInstallMsi.Trim();
            strSilentMsiCmd = strSilentMsiCmd.Trim();
            strInstallFromCD = strInstallFromCD.Trim();

            bool bInstallFromCD = false;
            bool bMaintMode = false;

            // Maintenance mode is decided here by the install action value 1, independently of the
            // modify flag set in the constructor.
            if ((int)ParamList[StateConstants.INSTALLACTION] == 1)
            {
                bMaintMode = true;
            }

            // A prerequisite with no install method cannot be installed. Interactive runs ask
            // whether to continue: No returns -2, which stops startInstalls, and Yes returns -1.
            // Silent runs just return -1.
            if (strInstallCmd.CompareTo("") == 0 && strSilentInstallCmd.CompareTo("") == 0
                && strInstallMsi.CompareTo("") == 0 && strSilentMsiCmd.CompareTo("") == 0
                && strInstallFromCD.CompareTo("") == 0)
            {
                if ((bool)ParamList[StateConstants.SILENTINSTALL] == false)
                {
                    Trace.WriteLine(PreRequisiteInfo.Name
                   + " component doesn't meet the required minimum environment.", TraceEventType.Warning.ToString());

                    StringBuilder str = new StringBuilder(PreRequisiteInfo.Comment);

                    str.Append(Environment.NewLine);
                    str.Append(Environment.NewLine);
                    str.Append(lss.GetLocalizedTextFor("CancelPrerequisites"));

                    MessageBoxResult infoquestres = DisplayMessageBox.Show(
                        str.ToString(),
                        lss.LocalizedFormTitle, DisplayMessageBoxButton.YesNo, DisplayMessageBoxImage.Warning);

                    if (infoquestres == MessageBoxResult.No)
                    {
                        System.Diagnostics.Trace.WriteLine("LaunchPrerequisites: Installation is cancelled.", TraceEventType.Error.ToString());
                        return (int)InstallationStatus.InstallationCannotProceed;
                    }
                }
                return iRet;
            }

            // Any letter case of "yes" selects the media path.
            if (strInstallFromCD.ToLower().CompareTo("yes") == 0)
            {
                bInstallFromCD = true;
            }

            if (!bInstallFromCD)
            {
                bool bExecPrereq = true;
                //Properties will be set and directories will also be set. Any subsequent code can use these values where appropriate.
                String currentDirectory = string.Empty;

                // Maintenance base order: the folder from an earlier browse, then the recorded
                // media folder, then the alternate media folder if media plus relative path does
                // not exist. If none of these exists, the user is asked to browse.
                if (bMaintMode)
                {
                    //check for installfiles
                    if (!string.IsNullOrEmpty(props[StateConstants.INSTALLFILESDIRECTORYPATH] as String))
                    {
                        currentDirectory = props[StateConstants.INSTALLFILESDIRECTORYPATH] as String;
                        Trace.WriteLine("In maint mode currentDirectory is " + currentDirectory + "got it from installfiles directory path", TraceEventType.Information.ToString());
                    }
                    else
                    {
                        //check for registry
                        currentDirectory = ArpEntries.GetInstallFolder(ParamList[StateConstants.MAINPRODUCTGUID] as String, INSTALL_MEDIA_PATH);

                        // Only the existence of the folder plus relative path is tested; the base
                        // kept on success is still the plain media folder.
                        string pathToCheck = Path.Combine(currentDirectory, strRelativePath);
                        //check for the existence of the initial path
                        if (!Directory.Exists(pathToCheck))
                        {
                            string alternatemediapath = ArpEntries.GetInstallFolder(props[StateConstants.MAINPRODUCTGUID] as String, ALTERNATE_INSTALL_MEDIA_PATH);

                            if (!string.IsNullOrWhiteSpace(alternatemediapath))
                            {
                                currentDirectory = Path.GetDirectoryName(alternatemediapath);
                            }
                        }
                        Trace.WriteLine("In maint mode currentDirectory is " + currentDirectory + "got it from meda path", TraceEventType.Information.ToString());
                    }

                    Trace.WriteLine("In maint mode currentDirectory is " + currentDirectory, TraceEventType.Information.ToString());
                    if (!Directory.Exists(currentDirectory))
                    {
                        //initialize the browsemediaform dialog
                        Trace.WriteLine("currentDirectory doesn't exist", TraceEventType.Information.ToString());

                        BrowseForMediaArgs bmArgs = ConstructMainSIBrowseMediaArgs();
                        BrowseForMedia browseForMedia = new BrowseForMedia(bmArgs);
                        bool? ret = browseForMedia.InternalShowDialog();
                        if (ret.HasValue && ret.Value)
                        {
                            currentDirectory = bmArgs.StateInfo[StateConstants.INSTALLFILESDIRECTORYPATH] as string;
                        }
                        else
                        {
                            //installFilesDirectoryPath originally is "" What if the dir path not broswed yet
                            bExecPrereq = false;
                        }
                    }

                }
                else
                {
                    //installation mode
                    currentDirectory = ParamList[StateConstants.XMLFILE].ToString();
                    // Install mode uses the directory of the main xml file.
                    currentDirectory = Path.GetDirectoryName(currentDirectory);
                    Trace.WriteLine("In installation mode " + currentDirectory, TraceEventType.Information.ToString());
                }

                // An empty or missing directory falls back to the process's current working
                // directory.
                if (!Directory.Exists(currentDirectory))
                {
                    //if it doesnt exists, reinitialize it to the current directory
                    currentDirectory = Directory.GetCurrentDirectory();
                    Trace.WriteLine("currentDirectory is " + currentDirectory, TraceEventType.Information.ToString());
                }

                if (bExecPrereq)
                {
                    if (!String.IsNullOrEmpty(strSilentInstallCmd))
                    {
                        //update the path with relative path if rel path exists.
                        if (!string.IsNullOrEmpty(strRelativePath))
                        {
                            // Example: base C:\Media with relative path prq\vc gives
                            // C:\Media\prq\vc as the folder the command is resolved against.
                            currentDirectory = Path.Combine(currentDirectory, strRelativePath);
                        }

                        //Property Templating 
                        if (strSilentInstallCmd.Contains("{0}"))
                        {
                            strSilentInstallCmd = ReturnSubstitutedString(strSilentInstallCmd);
                        }

                        iRet = LaunchSilentInstallCmd(currentDirectory, strSilentInstallCmd);
                    }
                    else if (!String.IsNullOrEmpty(strInstallCmd))
                    {
                        //update the path with relative path if rel path exists.
                        if (!string.IsNullOrEmpty(strRelativePath))
                        {
                            currentDirectory = Path.Combine(currentDirectory, strRelativePath);
                        }

                        //Property Templating 
                        if (strInstallCmd.Contains("{0}"))
                        {
                            strInstallCmd = ReturnSubstitutedString(strInstallCmd);
                        }

                        iRet = LaunchInstallCmd(currentDirectory, strInstallCmd);
                    }
                    else if (!String.IsNullOrEmpty(strSilentMsiCmd))
                    {
                        //update the path with relative path if rel path exists.
                        if (!string.IsNullOrEmpty(strRelativePath))
                        {
                            currentDirectory = Path.Combine(currentDirectory, strRelativePath);
                        }

                        // Msi arguments come from CommandMsi untrimmed, while the package name
                        // comes from the trimmed field.
                        string strCommandMsi = PreRequisiteInfo.CommandMsi;
                        //Property Templating 
                        if (strCommandMsi.Contains("{0}"))
                        {
                            strCommandMsi = ReturnSubstitutedString(strCommandMsi);
                        }

                        iRet = LaunchSilentMSIInstall(currentDirectory, strSilentMsiCmd, strCommandMsi);
                    }
                    else if (!String.IsNullOrEmpty(strInstallMsi))
                    {
                        //update the path with relative path if rel path exists.
                        if (!string.IsNullOrEmpty(strRelativePath))
                        {
                            currentDirectory = Path.Combine(currentDirectory, strRelativePath);
                            // Only this branch normalizes the folder, for example C:\S\..\P
                            // becomes C:\P.
                            currentDirectory = Path.GetFullPath(currentDirectory);
                        }

                        string strCommandMsi = PreRequisiteInfo.CommandMsi;
                        //Property Templating 
                        if (strCommandMsi.Contains("{0}"))
                        {
                            strCommandMsi = ReturnSubstitutedString(strCommandMsi);
                        }

                        iRet = LaunchMSIInstall(currentDirectory, strInstallMsi, strCommandMsi);
                    }
                }
            }
            else
                iRet = LaunchInstallFromCD(PreRequisiteInfo);

            return iRet;
        }

        /// <summary>
        /// ReturnSubstitutedString
        /// </summary>
        /// <param name="InString">InString</param>
        /// <returns>InString</returns>
        [System.Security.SecuritySafeCritical]
        private string ReturnSubstitutedString(string InString)
        {
            //Property Templating 
            PropertyTemplating templ = new PropertyTemplating(ParamList, PropertyTemplating.PropertyType.InstallProperties);
            // Install-property templates are resolved against the shared state; callers only use
            // this when the text contains "{0}".
            string CommandMsi = templ.ResolveString(InString, null);

            Trace.WriteLine("Prereq form resolved " + InString + " as " + CommandMsi, TraceEventType.Information.ToString());

            return CommandMsi;
        }

        /// <summary>
        /// ConstructMainSIBrowseMediaArgs
        /// </summary>
        /// <returns>returns bmArgs</returns>
        private BrowseForMediaArgs ConstructMainSIBrowseMediaArgs()
        {
            // Arguments for finding the main product's own media: they look for setup.exe, pin
            // both the minimum and maximum version to the display version, and use the main
            // product guid. Callers read the chosen folder back from the browsed-folder key of the
            // shared state.
            BrowseForMediaArgs bmArgs = new BrowseForMediaArgs(lss);
            bmArgs.XmlFile = ParamList[StateConstants.XMLFILE].ToString();
            bmArgs.ProductName = ParamList[StateConstants.MAINPRODUCTNAME].ToString();
            bmArgs.MainProductName = ParamList[StateConstants.MAINPRODUCTNAME].ToString();
            // The volume label is optional; the other keys used here are read without a null
            // check.
            if (ParamList[StateConstants.COREPRODUCTVOLUMELABEL] != null)
                bmArgs.CdVolumeLabel = ParamList[StateConstants.COREPRODUCTVOLUMELABEL].ToString();
            bmArgs.ProductCode = ParamList[StateConstants.MAINPRODUCTGUID].ToString();
            bmArgs.MinVersion = ParamList[StateConstants.DISPLAYVERSION].ToString();
            bmArgs.MaxVersion = ParamList[StateConstants.DISPLAYVERSION].ToString();
            bmArgs.SearchFileName = "setup.exe";
            bmArgs.DestinationFolder = Path.GetDirectoryName(ParamList[StateConstants.XMLFILE].ToString());
            bmArgs.StateInfo = ParamList;
            return bmArgs;
        }

        #endregion

        /// <summary>
        /// public delegate for Start Install
        /// </summary>
        public delegate void StartInstallDelegate();

        /// <summary>
        /// StartInstall
        /// </summary>
        [System.Security.SecurityCritical]
        private void startInstalls()
        {

            //Changing 'Install Prerequisites' to Cursor as Wait
            this.Cursor = System.Windows.Input.Cursors.Wait;

            // Installs the unmet prerequisites one by one, marking each row "Installing" before
            // its launch and rechecking it afterwards. It handles exit code 3010 according to each
            // entry's reboot setting and stops early on -2. Then it reconciles the unmet list and
            // resets the buttons.
            bool bReboot = false;
            int iRetCode = -1;

            // Collects the rechecked results, which are matched against the unmet list after the
            // loop.
            List<CheckPrereqIniFile.PREREQINFO> preqsInstalled = new List<CheckPrereqIniFile.PREREQINFO>();

            foreach (CheckPrereqIniFile.PREREQINFO preq in preqsNotMet)
            {
                bool bRunProgram = false;
                bool bRebootRequired = false;

                //Dummy Thread to force a dispatch to look after some events
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));

                // RUNPROGRAM entries are neither rechecked nor launched.
                if (preq.PreReqType.CompareTo("RUNPROGRAM") == 0)
                {
                    bRunProgram = true;
                }

                if (!bRunProgram)
                {
                    // First recheck with the installing flag: the row shows "Installing" and
                    // nothing is added to preqsInstalled.
                    UpdatePreqStatus(preq.ReferencedIniFiles, preq.Section, true, ref preqsInstalled, bRebootRequired, preq.mRelPath);
                }

                if (!bRunProgram)
                {
                    iRetCode = LaunchPreRequisites(preq);
                }

                // 3010 is the Windows Installer exit code for success that needs a restart.
                if (iRetCode == 3010)
                {
                    string builder = preq.Name + " installed, but requires reboot";
                    Trace.WriteLine(builder, TraceEventType.Information.ToString());

                    // Passed to the recheck below as bInstalled, which forces the row to show as
                    // met.
                    bRebootRequired = true;

                    switch (preq.REBOOTSTATUS)
                    {
                        // Immediate: ask now and shut down on yes. After prerequisites: ask once
                        // after the loop. After install: flag the state for later.
                        case (int)CheckPrereqIniFile.eRebootStatus.eRebootImmediate:
                            {
                                RebootForm rb = new RebootForm(ParamList);
                                bool? b = rb.ShowDialog();
                                if (b.HasValue && b.Value)
                                {
                                    CommonUtil.ShutDown(ParamList[StateConstants.MAINPRODUCTNAME] as string, true);
                                }
                                break;
                            }
                        case (int)CheckPrereqIniFile.eRebootStatus.eRebootAfterPreReqs:
                            {
                                bReboot = true;
                                break;
                            }
                        case (int)CheckPrereqIniFile.eRebootStatus.eRebootAfterInstall:
                            {
                                ParamList[StateConstants.REBOOTREQUIRED] = "true";
                                break;
                            }
                        default:
                            break;
                    }
                }
                else
                {
                    string builder = preq.Name + " installation is complete." + " " + "Installation has returned code" + " - ";
                    builder += iRetCode.ToString();

                    Trace.WriteLine(builder, TraceEventType.Information.ToString());
                }

                if (!bRunProgram)
                {
                    // Second recheck: adds fresh results to preqsInstalled and updates the row
                    // status.
                    UpdatePreqStatus(preq.ReferencedIniFiles, preq.Section, false, ref preqsInstalled, bRebootRequired, preq.mRelPath);
                }

                // -2 is the value returned when the user declines to continue past a prerequisite
                // that cannot be installed.
                if (iRetCode == -2)
                {
                    Trace.WriteLine("User selected to cancel the installation. Installation cannot proceed.", TraceEventType.Error.ToString());
                    break;
                }
            }

            this.Cursor = System.Windows.Input.Cursors.Arrow;

            // One reboot prompt covers every prerequisite that asked to reboot after the others.
            if (bReboot == true)
            {
                RebootForm rb = new RebootForm(ParamList);
                bool? b = rb.ShowDialog();
                if (b.HasValue && b.Value)
                {
                    CommonUtil.ShutDown(ParamList[StateConstants.MAINPRODUCTNAME] as string, true);
                }
            }

            //Search the everything list in 'PreRequsisteList" and update the non met prereq list.
            //This is because non met prereq list might or might not contain all the prereqs. Example: Perforce
            //will not be in the non met list, hence while updating the status, info is lost.
            foreach (CheckPrereqIniFile.PREREQINFO everythinginlist in preqsInstalled)
            {
                // The first unmet entry with the same name is removed when the recheck now passes;
                // the break right after Remove keeps the enumeration valid.
                foreach (CheckPrereqIniFile.PREREQINFO preq in preqsNotMet)
                {
                    if (PrereqMet(everythinginlist))
                    {
                        if (everythinginlist.Name.CompareTo(preq.Name) == 0)
                        {
                            preqsNotMet.Remove(preq);
                            break;
                        }
                    }
                }

                // Entries still unmet with the same name are replaced by their rechecked copy when
                // that copy is exceeded.
                UpdateNotMetPrerequisiteInfo(everythinginlist);
            }

            preqsInstalled.Clear();

            // EnableDisableNextButton below recomputes Install Prerequisites and can disable it
            // again.
            if (preqsNotMet.Count > 0)
            {
                this.PrerequisiteFormInstallPrerequisites.IsEnabled = true;
            }
            else
            {
                this.PrerequisiteFormInstallPrerequisites.IsEnabled = false;
            }

            Trace.WriteLine("Calling EnableDisable Next Button after processing all the prerequisites.", TraceEventType.Information.ToString());
            EnableDisableNextButton(preqsNotMet);
            // Re-enables Back, Cancel, the list and Show all, and allows the window to close
            // again.
            ShowButtons(true);
        }

        /// <summary>
        /// Update the noot met prerequisite if required!!
        /// </summary>
        /// <param name="Updatedpreq">Updatedpreq</param>
        private void UpdateNotMetPrerequisiteInfo(CheckPrereqIniFile.PREREQINFO Updatedpreq)
        {
            // Each same-named entry is replaced only when the rechecked copy is exceeded, so
            // Next_Click groups it with current values.
            for (int i = 0; i < preqsNotMet.Count; i++)
            {
                if (Updatedpreq.Name.CompareTo(preqsNotMet[i].Name) == 0)
                {
                    if (Updatedpreq.ExceedRequirement == 1)
                        preqsNotMet[i] = Updatedpreq;
                }
            }
        }

        /// <summary>
        /// PrereqMet
        /// </summary>
        /// <param name="p">p - valid PreReqInfo</param>
        /// <returns>true or false value</returns>
        private bool PrereqMet(CheckPrereqIniFile.PREREQINFO p)
        {
            // The Prereq Met value is true when the MetLastRequirement > 0 and Type = 0 and vice versa for incompatbile.
            //MetLastRequirement  1 or 2  1    2    3   4
            //Type                0           1    0   1
            //Result              Met     NotMet    M  NM

            if ((p.MetLastRequirement > 0 && p.Type == 0)
                || (p.MetLastRequirement <= 0 && p.Type == 1))
            {
                // Example: MetLastRequirement 2 with Type 0 is met, and 0 with Type 1
                // (incompatible product absent) is met; any Type other than 0 or 1 is never met.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Set Ini File Path AND Guid Folder
        /// </summary>
        /// <param name="iniFilePath">Ini File Path</param>
        private void SetIniFilePath(string iniFilePath)
        {
            // Only an empty path changes anything: the checker's guid folder becomes
            // prerequisites.ini in the install info directory. A non-empty path leaves the checker
            // as it was.
            if (String.IsNullOrEmpty(iniFilePath) == true)
            {
                string strIniFilePath = ParamList[StateConstants.INSTALLINFODIR] as string;
                strIniFilePath = Path.Combine(strIniFilePath, "prerequisites.ini");
                m_checkPreqs.SetGuidFolder(strIniFilePath);
            }
        }

        /// <summary>
        /// UpdatePreqStatus
        /// </summary>
        /// <param name="iniFilePath">iniFilePath</param>
        /// <param name="section">section</param>
        /// <param name="bInstalling">bInstalling</param>
        /// <param name="newUpdateList">newUpdateList</param>
        /// <param name="bInstalled">bInstalled</param>
        [System.Security.SecurityCritical]
        private void UpdatePreqStatus(
            string iniFilePath, string section, bool bInstalling,
            ref List<CheckPrereqIniFile.PREREQINFO> newUpdateList,
            bool bInstalled, string RelativePath)
        {
            // Rechecks one section; -1 means nothing changes. Otherwise the fresh result replaces
            // the stored one for its section. Before a launch the status is "Installing". After
            // it, the status is met if the check passes or a reboot was flagged. An exceeded
            // result shows "exceeded" for MinRequired 2 or 0 and "not met" otherwise, and any
            // other failure shows "not met". Only after-launch results go into newUpdateList.
            CheckPrereqIniFile.PREREQINFO prereqInfo = new CheckPrereqIniFile.PREREQINFO();
            SetIniFilePath(iniFilePath);
            //Call to CheckSection updates Below values based on the newly found.
            //Prereqinfo PreReqNames in preqsNotMet,preqsInstalled & PreqReqSectionList

            int ret = m_checkPreqs.CheckSection(iniFilePath, section, RelativePath, ref prereqInfo);

            if (ret != -1)
            {
                // Keyed by the result's own section, so the details box shows the rechecked
                // values.
                sect_prereq[prereqInfo.Section] = prereqInfo;
                string prereqStatus = "";

                if (bInstalling)
                {
                    prereqStatus = lss.GetLocalizedTextFor("Installing");
                }
                else // if installed. 
                {
                    if (PrereqMet(prereqInfo) || bInstalled)
                    {
                        prereqStatus = lss.GetLocalizedTextFor("IsMet");
                    }
                    else
                    {
                        if (prereqInfo.ExceedRequirement == 1)
                        {
                            if (prereqInfo.MinRequired == 2 || prereqInfo.MinRequired == 0)
                                prereqStatus = lss.GetLocalizedTextFor("IsExceeded");
                            else
                                prereqStatus = lss.GetLocalizedTextFor("IsNotMet");
                        }
                        else
                        {
                            if (!bInstalling && !PrereqMet(prereqInfo))
                            {
                                prereqStatus = lss.GetLocalizedTextFor("IsNotMet");
                            }
                        }
                    }

                    newUpdateList.Add(prereqInfo);
                }

                // Silent runs keep row statuses unchanged.
                bool bSilent = (bool)ParamList[StateConstants.SILENTINSTALL];
                if (!bSilent)
                {
                    SetPrerequisteStatus(prereqInfo, prereqStatus);
                }
            }
        }

        /// <summary>
        /// SetPrerequisteStatus
        /// </summary>
        /// <param name="preq">preq</param>
        /// <param name="statusToUpdate">statusToUpdate</param>
        private void SetPrerequisteStatus(CheckPrereqIniFile.PREREQINFO preq, string statusToUpdate)
        {
            // Every row with the same prerequisite name gets the status, since the same
            // prerequisite can be listed from more than one section.
            foreach (PrerequisiteDetails p in m_listOfPrereq)
            {
                if (p.PrerequisiteName.CompareTo(preq.Name) == 0)
                {
                    p.prerequisiteStatus = statusToUpdate;
                }
            }
        }

        /// <summary>
        /// PrerequisiteFormInstallPrerequisites_Click
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">routedevent</param>
        [System.Security.SecuritySafeCritical]
        private void PrerequisiteFormInstallPrerequisites_Click(Object sender, RoutedEventArgs e)
        {
            // Disabling the buttons also clears bThreadCompleted, so the window refuses to close
            // until startInstalls finishes.
            ShowButtons(false);

            PrerequisiteFormInstallPrerequisites.IsEnabled = false;

            // Under a debugger the install runs directly on this call.
            if (Debugger.IsAttached)
            {
                startInstalls();
                return;
            }

            if ((bool)ParamList[StateConstants.SILENTINSTALL] == true)
            {
                // The synchronous Invoke finishes every install before returning, so SilentCall's
                // following Next click sees the updated unmet list.
                this.Dispatcher.Invoke(new StartInstallDelegate(startInstalls));
            }
            else
            {
                // Interactive runs queue the install on the dispatcher and return from the click
                // at once.
                this.Dispatcher.BeginInvoke(new StartInstallDelegate(startInstalls));
            }

        }

        /// <summary>
        /// ShowButtons
        /// </summary>
        /// <param name="bState">bState</param>
        private void ShowButtons(bool bState)
        {
            // Next and Install Prerequisites are left alone; their state comes from
            // EnableDisableNextButton and startInstalls.
            PrerequisiteFormBack.IsEnabled = bState;
            PrerequisiteFormViewInstallGuide.IsEnabled = bState;
            PrerequisiteFormCancel.IsEnabled = bState;
            PrerequisiteList.IsEnabled = bState;
            Showall.IsEnabled = bState;
            bThreadCompleted = bState;
        }

        /// <summary>
        /// ShowAll_CheckedChanged
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">eventarg</param>
        private void ShowAll_CheckedChanged(Object sender, EventArgs e)
        {
            // Rebuilds the rows, listing all sections when checked and only unmet ones otherwise.
            if (Showall.IsChecked == true)
            {
                ShowPreRequisites(true);
            }
            else
            {
                ShowPreRequisites(false);
            }
        }
        /// <summary>
        /// PrerequisiteFormBack_Click
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">routedevent</param>
        private void PrerequisiteFormBack_Click(Object sender, RoutedEventArgs e)
        {
            //If Back button is pressed in Modify mode, then going to the Feature selection screen, 
            //need to enable that form as user is being given an option to modify the selection.
            if (Helper.DoingModify(props))
            {
                if (CommonUtil.IsDoNotShowSet(props, StateConstants.MULTIDIR_FEATUREFORM))
                {
                    props[StateConstants.DONTSHOWFEATUREFORM] = true;
                }
            }

            // DialogResult true closes the page just like Next; the "true" stored under BACK is
            // what tells the two apart.
            props[StateConstants.BACK] = "true";

            base.DialogResult = true;

        }

        /// <summary>
        /// PrerequisiteFormNext_Click
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">routedevent</param>
        private void PrerequisiteFormNext_Click(Object sender, RoutedEventArgs e)
        {
            // Unmet entries are grouped: MinRequired 1 is required; MinRequired 2 and exceeded is
            // exceeded; MinRequired 2 not exceeded, or MinRequired 0, is optional. Each group
            // string stays null until it gets a name.
            if (preqsNotMet.Count > 0)
            {
                string strMinErrReqsNotMet = null;
                string strminErrAndNotReq = null;
                string strminErrNotMet = null;
                foreach (CheckPrereqIniFile.PREREQINFO strval in preqsNotMet)
                {
                    if (strval.MinRequired == 1)
                    {
                        strMinErrReqsNotMet += strval.Name;
                        strMinErrReqsNotMet += Environment.NewLine;
                    }
                    else if (strval.MinRequired == 2)
                    {
                        if (strval.ExceedRequirement == 1)
                        {
                            strminErrNotMet += strval.Name;
                            strminErrNotMet += Environment.NewLine;
                        }
                        else
                        {
                            strminErrAndNotReq += strval.Name;
                            strminErrAndNotReq += Environment.NewLine;
                        }
                    }
                    else if (strval.MinRequired == 0)
                    {
                        strminErrAndNotReq += strval.Name;
                        strminErrAndNotReq += Environment.NewLine;
                    }
                }

                // Any required entry blocks the page: interactive runs show the list and stay, and
                // silent runs fall through without setting silentResult.
                if (strMinErrReqsNotMet != null)
                {
                    Trace.WriteLine("Following Prerequisites are not met. Installation cannot proceed further. " +
                        "Install the prerequisites and start the installation again.",
                        TraceEventType.Error.ToString());
                    Trace.WriteLine(strMinErrReqsNotMet, TraceEventType.Error.ToString());

                    if ((bool)ParamList[StateConstants.SILENTINSTALL] == false)
                    {
                        // The prerequisite(s) listed below is(are) required and needs to be installed.
                        DisplayMessageBox.Show(lss.GetLocalizedTextFor("FollPrereqInst") +
                            Environment.NewLine + Environment.NewLine + strMinErrReqsNotMet, this.TitleText, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.Error);

                        return;
                    }
                }
                else if (strminErrAndNotReq != null || strminErrNotMet != null)
                {
                    //This message is given when there are atleast one non required prerequisite has not been met

                    if ((bool)ParamList[StateConstants.SILENTINSTALL] == true)
                    {
                        silentResult = true;
                        return;
                    }


                    string MessageBox = string.Empty;

                    if (strminErrAndNotReq != null)
                    {
                        MessageBox = lss.GetLocalizedTextFor("FollPrereqForFeatures") + Environment.NewLine +
                        Environment.NewLine + strminErrAndNotReq;

                        MessageBox += Environment.NewLine + Environment.NewLine;
                    }

                    if (strminErrNotMet != null)
                    {
                        MessageBox += lss.GetLocalizedTextFor("FollPrereqFeaturesExceed") +
                            Environment.NewLine + Environment.NewLine + strminErrNotMet;

                        MessageBox += Environment.NewLine + Environment.NewLine;
                    }

                    MessageBox += lss.GetLocalizedTextFor("ClickOK");

                    // The user continues with OK; Cancel leaves the page open.
                    MessageBoxResult warningAndErr_BuilderInfo = DisplayMessageBox.Show(MessageBox, this.TitleText, DisplayMessageBoxButton.OKCancel, DisplayMessageBoxImage.Warning);
                    if (warningAndErr_BuilderInfo == MessageBoxResult.OK)
                    {
                        base.DialogResult = true;
                        return;
                    }
                }

            }
            else
            {
                // Nothing unmet: silent runs record success, interactive runs close with true.
                if ((bool)ParamList[StateConstants.SILENTINSTALL] == true)
                {
                    silentResult = true;
                    return;
                }

                base.DialogResult = true;
            }
        }

        /// <summary>
        /// PrerequisiteFormCancel_Click
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">routedevent</param>
        private void PrerequisiteFormCancel_Click(Object sender, RoutedEventArgs e)
        {
            // The window stops being topmost so the cancel dialog is not hidden behind it.
            Topmost = false;

            CancelForm frm = new CancelForm(props);
            bool? b = frm.ShowDialog();
            // Only a false result from the cancel dialog closes this page, passing false on; true
            // keeps it open.
            if (b.HasValue && b.Value == false)
            {

                this.DialogResult = b;
                this.Close();
            }
        }
        /// <summary>
        /// PrereqestList_DoubleClick
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">eventarg</param>
        private void PrerequisiteList_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click shows the details of the first selected row.
            showPrerequisiteDetails();
        }

        /// <summary>
        /// showPrerequisiteDetails
        /// </summary>
        private void showPrerequisiteDetails()
        {
            //Display the prerequisite information only if a Prequisite is selected.
            if (this.PrerequisiteList.SelectedItems.Count > 0)
            {
                String prereqName = null;
                String prereqStatus = null;
                String prereqFeature = null;
                // Only the first selected row is shown, even when several are selected.
                PrerequisiteDetails SelectedPreqInfo = this.PrerequisiteList.SelectedItems[0] as PrerequisiteDetails;
                prereqName = SelectedPreqInfo.PrerequisiteName;
                prereqFeature = SelectedPreqInfo.prerequisiteFeatureName;
                prereqStatus = SelectedPreqInfo.prerequisiteStatus;

                // Exceeded rows get the localized warning appended; the check compares the row
                // text with the localized "exceeded" string.
                if (prereqStatus == lss.GetLocalizedTextFor("IsExceeded"))
                {
                    prereqStatus = prereqStatus + lss.GetLocalizedTextFor("Exceededwarning");
                }

                // A section matches when its stored result has the row's name and its feature
                // title list equals the row's feature text; each match shows its own message box.
                foreach (Object key in this.sect_prereq.Keys)
                {
                    string section = key.ToString();

                    foreach (Object key1 in this.preqSect_Feature.Keys)
                    {
                        string strkey = key1.ToString();
                        string dependantFeature = this.preqSect_Feature[strkey] as string;

                        if (section.CompareTo(strkey) == 0)
                        {
                            CheckPrereqIniFile.PREREQINFO prereqInfo = (CheckPrereqIniFile.PREREQINFO)this.sect_prereq[section];

                            if (prereqName.CompareTo(prereqInfo.Name) == 0 && prereqFeature.CompareTo(dependantFeature) == 0)
                            {
                                string PrereqNameResource = lss.GetLocalizedTextFor("PrereqName");
                                string PrereqStatusResource = lss.GetLocalizedTextFor("PrereqStatus");
                                string PrereqCommentResource = lss.GetLocalizedTextFor("PrereqComment");
                                string PrereqDetailResource = lss.GetLocalizedTextFor("PrereqDetail");
                                string PrereqAddlResource = lss.GetLocalizedTextFor("PrereqAddl");

                                String xxx = PrereqNameResource + " " + prereqInfo.Name + Environment.NewLine + Environment.NewLine +
                                    PrereqStatusResource + " " + prereqStatus + Environment.NewLine + Environment.NewLine +
                                    PrereqCommentResource + " " + prereqInfo.Comment + Environment.NewLine + Environment.NewLine + Environment.NewLine +
                                    PrereqDetailResource + " " + prereqInfo.XtraInfo + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine +
                                    PrereqAddlResource + " " + prereqInfo.InfoURL + Environment.NewLine + Environment.NewLine;

                                DisplayMessageBox.Show(xxx, this.TitleText);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// PrerequisiteForm_FormClosing
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e as canceleventargs</param>
        private void PrerequisiteForm_FormClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A close right after Alt+F4 is refused once, and the flag is cleared so the next
            // close request can go through.
            if (bFormClosing)
            {
                e.Cancel = true;
                bFormClosing = false;
                return;
            }

            // Closing is refused while an install started from this page is still running.
            if (!bThreadCompleted)
            {
                e.Cancel = true;
                return;
            }

            e.Cancel = false;
        }

        /// <summary>
        /// SilentCall
        /// </summary>
        /// <returns>return silentResult - ok or cancel</returns>
        public bool? SilentCall()
        {
            // Silent sequence: list only unmet entries, install them synchronously, then press
            // Next. The result is true when nothing required remains, and otherwise whatever
            // silentResult already held, null unless set earlier.
            ShowPreRequisites(false);
            PrerequisiteFormInstallPrerequisites_Click(null, null);
            PrerequisiteFormNext_Click(null, null);

            return silentResult;
        }

        /// <summary>
        /// PrerequisiteForm_KeyDown
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">eventArgs</param>
        private void PrerequisiteForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Alt with F4 arms the one-time close refusal; WPF reports that key as a system
            // key.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
            {
                bFormClosing = true;
            }
        }

        /// <summary>
        /// DisplayInstallGuide
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">eventArgs</param>
        private void PrerequisiteFormViewInstallGuide_Click(Object sender, EventArgs e)
        {
            Topmost = false;

            // The guide is looked up next to the main xml file.
            HelpFileNode.DisplayInstallGuide(Path.GetDirectoryName(props[StateConstants.XMLFILE] as string), MyOpts, props);
        }

        /// <summary>
        /// StartWaitDialog launches the GenericWaitDialog
        /// </summary>
        public static void StartGenericWaitDialog(LocalizedStrings ls, AutoResetEvent waitDialogCreated, Hashtable _props)
        {
            // Runs on the wait dialog thread. It installs a synchronization context for this
            // thread's dispatcher, applies the install language culture, shows the dialog, signals
            // the waiting constructor and then runs the message loop. On any exception gw is
            // cleared and the event is still set, so the constructor does not wait forever.
            try
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));

                string installLanguage = string.Empty;
                CultureInfo culture = null;
                if (_props.ContainsKey("installlocalizedlanguage"))
                {
                    installLanguage = _props["installlocalizedlanguage"] as string;
                }

                if (!string.IsNullOrWhiteSpace(installLanguage))
                {
                    culture = new CultureInfo(installLanguage);
                    // newWindowThread is the thread running this method, because it is assigned
                    // before Start; an unknown culture name throws and ends up in the catch.
                    newWindowThread.CurrentCulture = culture;
                    newWindowThread.CurrentUICulture = culture;
                }

                gw = new GenericWaitDialog(ls.GetLocalizedTextFor("ProgInit"), ls);
                // Closing the dialog shuts down this thread's dispatcher, which ends
                // Dispatcher.Run and lets the thread finish.
                gw.Closed += (s, e) => Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);

                // The dialog was created on this thread, so it is shown directly here.
                if (gw.Dispatcher.CheckAccess())
                {
                    gw.Show();
                }
                else
                {
                    gw.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(gw.Show));
                }

                // The constructor continues only after this signal, with gw already assigned.
                waitDialogCreated.Set();
                // Processes the dialog's messages until the Closed handler shuts the dispatcher
                // down.
                Dispatcher.Run();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Ocuured in GenricWaitDialog Thread" + ex.StackTrace, TraceEventType.Error.ToString());
                gw = null;
                waitDialogCreated.Set();
            }
        }

        /// <summary>
        /// Closes the GenericWaitDialog
        /// </summary>
        private static void CloseGenericWaitDialog(GenericWaitDialog gw)
        {
            // Called from the constructor's thread, so Close is normally marshalled synchronously
            // to the dialog's own thread, whose dispatcher then shuts down.
            if (gw.Dispatcher.CheckAccess())
            {
                gw.Close();
                return;
            }

            gw.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(gw.Close));
        }

    }
}
