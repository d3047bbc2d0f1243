/*
 * Decides, during setup, whether to show a page about the installed SQL Server, and what a silent
 * install should do about it. The constructor takes the localized strings, SQL analysis sections,
 * prerequisite name map and an INI reader from the shared props table. If there are no SQL
 * sections, it marks the form to be skipped instead. On load, AnalysisForSQLServer checks whether
 * any feature selected for install names a prerequisite that maps to one of those sections. If one
 * does, IdentifyToDisplaySQLForm evaluates the sections and picks a message; otherwise the form
 * leaves through the Back or Next handler. SilentCall runs the same checks without showing the
 * window and returns true to proceed or null to abort.
 */
namespace IxtaVan.NextGen
{
    using Core_BL;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Security;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for SQLServerAnalysisForm.xaml
    /// </summary>
    public partial class SQLServerAnalysisForm
    {
        #region Class Members

        /// <summary>
        /// Shared state table passed between setup forms; this form reads its inputs from it and
        /// writes BACK and SKIPTHISFORM into it.
        /// </summary>
        Hashtable props;
        /// <summary>
        /// Outcome reported by SilentCall: true means continue the installation and null means
        /// abort; the code here never sets it to false.
        /// </summary>
        bool? silentResult;

        LocalizedStrings lss;

        /// <summary>
        /// Set by an Alt+F4 key press so that the closing handler cancels that one close request.
        /// </summary>
        bool bFormClosing;

        /// <summary>
        /// Prerequisite names of the feature currently being examined, overwritten for each
        /// qualifying feature.
        /// </summary>
        string[] strdynamicPrereqSections;

        List<SQLAnalysisDetails> sqlAnalyisList;
        /// <summary>
        /// Reads prerequisite sections from the INI file in the folder holding the setup XML file;
        /// it is only created when props is not null.
        /// </summary>
        CheckPrereqIniFile m_checkPreqs;

        /// <summary>
        /// Maps a prerequisite name, as written in a feature's Prerequisite list, to the INI
        /// section name used by the SQL analysis entries.
        /// </summary>
        List<PrerequisitesMap> PrereqMaps;

        /// <summary>
        /// True only after SilentCall, so that IdentifyToDisplaySQLForm records silentResult
        /// instead of relying on the user.
        /// </summary>
        bool isSilentMode;

        #endregion

        #region Form Constructors
        [SecurityCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public SQLServerAnalysisForm(Hashtable Props)
        {
            // Starts undecided; SilentCall replaces this with true before running any analysis.
            silentResult = null;
            try
            {
                props = Props;
                if (null != props)
                {
                    lss = props[StateConstants.LOCALIZECLASS] as LocalizedStrings;
                    sqlAnalyisList = props[StateConstants.SQLVERSIONS] as List<SQLAnalysisDetails>;
                    PrereqMaps = props[StateConstants.PREREQUISITESMAP] as List<PrerequisitesMap>;
                    // Only the folder of the XML file is kept, because the INI reader is given a
                    // directory.
                    string IniFilePah = Path.GetDirectoryName(props[StateConstants.XMLFILE] as string);
                    m_checkPreqs = new CheckPrereqIniFile(IniFilePah, Helper.DoingModify(props));

                }
                // This also catches a props table that lacks the SQLVERSIONS entry or holds a
                // value of another type, because the as cast then yields null.
                if (sqlAnalyisList == null || sqlAnalyisList.Count == 0)
                {
                    Trace.WriteLine("Skipping SQLServerAnalysisForm as list of SQL Versions are empty or zero", TraceEventType.Information.ToString());
                    // Tells the caller not to show this form; returning before InitializeComponent
                    // means no controls are created.
                    props[StateConstants.SKIPTHISFORM] = 1;
                    return;
                }
                this.InitializeComponent();
                // Lets the borderless window be dragged by pressing the left mouse button anywhere
                // on it.
                this.MouseLeftButtonDown += (param0, param1) => this.DragMove();
            }
            catch (Exception e)
            {
                // Any failure is only traced, so the form may be returned without its controls
                // initialized.
                Trace.WriteLine("Exception caught in SQLServerAnalysisForm constructor" + e.Message + e.StackTrace, TraceEventType.Warning.ToString());
            }
        }
        #endregion
        #region Private Method
        /// <summary>
        /// check for prerequisites for SQlServer if found it will return true else will return false
        /// </summary>
        /// <returns>returns true if prerequisite for SQLSserver found or returns false if prequisite not found</returns>
        private bool AnalysisForSQLServer()
        {
            bool retValue = false;
            // Features are walked in collection order, and the search stops at the first selected
            // feature whose prerequisites hit an SQL section.
            FeatureCollection currState = props[StateConstants.LISTFEATURENODES] as FeatureCollection;
            bool bSQLSelectedFound = false;
            foreach (FeatureNode item in currState)
            {
                // Only features checked for install or grey-checked count; features marked hidden
                // in the UI or with no Prerequisite text are ignored.
                if (item.SelectedState == FeatureNode.SelectedStates.CheckedForInstall || item.SelectedState == FeatureNode.SelectedStates.GreyChecked)
                {
                    if (!item.ContainsFeatureState(FeatureNode.FeatureStates.HiddenInUI) && !string.IsNullOrEmpty(item.Prerequisite))
                    {
                        // Names are compared exactly as split, so a list such as "A, B" yields "
                        // B" with a leading space, which matches no map entry that lacks the
                        // space.
                        strdynamicPrereqSections = item.Prerequisite.Split(',');

                        if (strdynamicPrereqSections != null)
                        {
                            foreach (string strItem in strdynamicPrereqSections)
                            {
                                // Stays empty when no map entry matches the name, and an empty
                                // section name matches only an SQL entry whose Section is also
                                // empty.
                                string sectionName = string.Empty;
                                if (PrereqMaps != null && PrereqMaps.Count > 0)
                                {
                                    foreach (PrerequisitesMap item2 in PrereqMaps)
                                    {
                                        // The first map entry whose name matches, ignoring case,
                                        // supplies the section; later duplicates are not
                                        // consulted.
                                        if (string.Compare(item2.PrerequisiteName, strItem, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            Trace.WriteLine("Prerequisite found. Prerequisite name = " + item2.PrerequisiteName + " and section = " + item2.PrerequisiteSectionName, TraceEventType.Information.ToString());
                                            sectionName = item2.PrerequisiteSectionName;
                                            break;
                                        }
                                    }
                                }

                                if (sqlAnalyisList != null)
                                {
                                    foreach (SQLAnalysisDetails item2 in sqlAnalyisList)
                                    {
                                        // For example, a feature listing "SqlPrereq" mapped to
                                        // section "SQL2016" succeeds if any SQL analysis entry has
                                        // Section "sql2016", since case is ignored.
                                        if (string.Compare(item2.Section, sectionName, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            bSQLSelectedFound = true;
                                            Trace.WriteLine("SQL Section found. Actual Section is " + sectionName, TraceEventType.Information.ToString());
                                            break;
                                        }
                                    }
                                }
                                // Ends the loop over this feature's prerequisite names once one
                                // maps to an SQL section.
                                if (bSQLSelectedFound)
                                    break;
                            }
                        }
                    }
                    // Ends the loop over features as well, so the first hit decides the result.
                    if (bSQLSelectedFound)
                        break;
                }
            }
            retValue = bSQLSelectedFound;
            return retValue;
        }

        /// <summary>
        /// Either writes the chosen message into the Message text for the user, or leaves the form
        /// straight away when no SQL prerequisite applies or the SQL check needs no display.
        /// </summary>
        private void ProcessSQLAnalysisResult(bool bSQLSelectedFound)
        {
            string IdentifiedText = string.Empty;
            if (bSQLSelectedFound)
            {
                if (IdentifyToDisplaySQLForm(out IdentifiedText))
                {
                    Message.Text = IdentifiedText;
                    Trace.WriteLine("SQL Server Anlaysis identified to display the form. So displaying SQL Server Analysis Form",
                            TraceEventType.Information.ToString());
                }
                else
                {
                    ProcessFormBackorNext();
                }

            }
            else
            {
                Trace.WriteLine("SQL Section not found.So not displaying SQL Analysis Form",
                    TraceEventType.Information.ToString());
                ProcessFormBackorNext();
            }
        }
        private void ProcessFormBackorNext()
        {
            // A missing BACK entry sends the form through the Back handler, which also records
            // BACK as "true"; if the entry already exists, the Next handler runs instead.
            if (props[StateConstants.BACK] == null)
            {
                Trace.WriteLine("Exit the SQLServerAnalysisForm using Back click",
                    TraceEventType.Information.ToString());
                this.SQLServerAnalysisFormBack_Click(this, null);
            }
            else
            {
                Trace.WriteLine("SQL Server Anlaysis found to proceed the installation. So not displaying the SQL Anslysis Form",
                    TraceEventType.Information.ToString());
                // Null arguments are enough because the Next handler reads only props.
                this.SQLServerAnalysisFormNext_Click(null, null);
            }
        }

        /// <summary>
        /// Returns false only when a positive prerequisite is met; every other outcome shows the
        /// form with the message in displayText. In silent mode, it also sets silentResult.
        /// </summary>
        private bool IdentifyToDisplaySQLForm(out string displayText)
        {
            bool displayForm = true;
            displayText = string.Empty;
            bool prerequisiteFound = false;
            bool negativefound = false;
            bool positiveMetFound = false;
            bool posExceededreqFound = false;
            bool negativeMinReqFound = false, posMinReqFound = false;
            // Entries are evaluated in list order. A met positive prerequisite stops the scan,
            // while negative and exceeded ones only set flags and the scan goes on.
            foreach (SQLAnalysisDetails item2 in sqlAnalyisList)
            {
                if (!string.IsNullOrEmpty(item2.Section) && null != m_checkPreqs)
                {
                    CheckPrereqIniFile.PREREQINFO prereq = new CheckPrereqIniFile.PREREQINFO();
                    int retValue = m_checkPreqs.CheckSection(item2.Section, ref prereq);
                    // A result of -1 from CheckSection leaves the section out of every flag, as
                    // though it were not listed.
                    if (retValue != -1)
                    {
                        bool isMet = IsPrerequisiteMet(prereq);
                        if (isMet)
                        {
                            prerequisiteFound = true;
                            // Example: section A is negative and met with MinRequired set, and
                            // section B is positive and met. A sets negativefound and
                            // negativeMinReqFound, then B sets positiveMetFound and stops the
                            // loop. The method returns false with no text, because a met positive
                            // takes precedence below.
                            if (prereq.Type == (int)CheckPrereqIniFile.eInstallType.eNegative)
                            {
                                negativefound = true;
                                if (prereq.MinRequired == (int)CheckPrereqIniFile.eMinRequiredType.eRequired)
                                {
                                    Trace.WriteLine("Prerequisite " + prereq.Name + " found which is of type negavite and has min required to true", TraceEventType.Information.ToString());
                                    negativeMinReqFound = true;
                                }
                                else
                                    Trace.WriteLine("Negative Prerequisite " + prereq.Name + " found and met", TraceEventType.Information.ToString());
                                continue;

                            }
                            else
                            {
                                positiveMetFound = true;
                                Trace.WriteLine("Prerequisite " + prereq.Name + " found and met", TraceEventType.Information.ToString());
                                break;
                            }
                        }
                        else
                        {
                            //Handling the requirements are exceeded
                            // if an alternate prereq exists that clearly indicates they do not want the form to show
                            // We also check that the prerequisite has a 'Exceeds Requirement' group
                            if (System.String.IsNullOrEmpty(prereq.Alternate) && prereq.ExceedRequirement == (int)MpiExceedRequirement.mpiExceedRequirement)
                            {
                                prerequisiteFound = true;

                                // Check Prerequisite type  
                                if (prereq.Type == (int)CheckPrereqIniFile.eInstallType.eNegative)
                                {
                                    negativefound = true;

                                    // Check whether MpiMinRequired is set
                                    if (prereq.MinRequired == (int)CheckPrereqIniFile.eMinRequiredType.eRequired)
                                    {
                                        Trace.WriteLine("Prerequisite " + prereq.Name + " found which is of type negavite and has min required to true", TraceEventType.Information.ToString());
                                        negativeMinReqFound = true;
                                    }
                                    else
                                        Trace.WriteLine("Negative Prerequisite " + prereq.Name + " is Exceeded", TraceEventType.Information.ToString());


                                }
                                else
                                {
                                    posExceededreqFound = true;

                                    // Check whether MpiMinRequired is set
                                    if (prereq.MinRequired == (int)CheckPrereqIniFile.eMinRequiredType.eRequired)
                                    {
                                        Trace.WriteLine("Prerequisite " + prereq.Name + " is Exceeded requirement has minrequired true", TraceEventType.Information.ToString());
                                        posMinReqFound = true;
                                    }
                                    else
                                        Trace.WriteLine("Prerequisite " + prereq.Name + " is Exceeded requirement", TraceEventType.Information.ToString());


                                }
                            }
                            else
                            {
                                Trace.WriteLine("Prerequisite " + prereq.Name + " is not met", TraceEventType.Information.ToString());
                            }
                        }
                    }

                }
            }
            // Flags are checked in a fixed priority: a met positive, then an exceeded positive,
            // then a negative match, and last the case where nothing was found.
            if (prerequisiteFound)
            {

                if (positiveMetFound)
                {
                    displayForm = false;

                    if (isSilentMode)
                    {
                        Trace.WriteLine("A compatible version of SQL Server found. " +
                            "Proceeding ahead with installation.", TraceEventType.Information.ToString());
                        silentResult = true;
                    }
                }
                else if (posExceededreqFound)
                {
                    // Only the exceeded-version warning is shown here, even if a negative section
                    // also matched.
                    displayText = lss.GetLocalizedTextFor("ExceededSQLServer");

                    if (posMinReqFound)
                    {
                        // Disabling Next leaves the user only Back or Exit, because this exceeded
                        // version is marked as a minimum requirement.
                        this.SQLServerAnalysisFormNext.IsEnabled = false;

                        if (isSilentMode)
                        {
                            Trace.WriteLine("The version of SQL server installed on this machine is newer than the one tested at the time of release. "
                                + "Aborting the installation. Please contact your local support representative.", TraceEventType.Information.ToString());
                            // Null makes SilentCall report an abort.
                            silentResult = null;
                        }
                    }
                    else if (isSilentMode)
                    {
                        Trace.WriteLine("The version of SQL server installed on this machine is newer than the one tested at the time of release. "
                            + "Proceeding ahead with installation.", TraceEventType.Information.ToString());
                        silentResult = true;
                    }
                }
                else if (negativefound)
                {
                    // When neither positive flag is set, a matched negative section chooses this
                    // message.
                    displayText = lss.GetLocalizedTextFor("NegativeSQLServer");
                    if (negativeMinReqFound)
                    {
                        // Blocks moving on when the matching negative section is marked as a
                        // minimum requirement.
                        this.SQLServerAnalysisFormNext.IsEnabled = false;

                        if (isSilentMode)
                        {
                            Trace.WriteLine("The version of SQL server installed on this machine " +
                                "is not compatible with the selected product(s).Aborting the installation." +
                                "Please install or upgrade SQLserver.", TraceEventType.Information.ToString());
                            silentResult = null;
                        }
                    }
                    else if (isSilentMode)
                    {
                        Trace.WriteLine("The version of SQL server installed on this machine " +
                            "is not compatible with the selected product(s).Proceeding ahead with installation.", TraceEventType.Information.ToString());
                        silentResult = true;
                    }
                }

            }
            else
            {
                Trace.WriteLine("None of the Prerequisite  is met ", TraceEventType.Information.ToString());
                // Reached when no section produced a result, including an empty SQL list or a
                // missing INI reader. The form is still displayed with this message.
                displayText = lss.GetLocalizedTextFor("NoSQLServerFound");
                if (isSilentMode)
                {
                    Trace.WriteLine("The product(s) you selected require SQLServer. Proceeding ahead with installation.", TraceEventType.Information.ToString());
                    silentResult = true;
                }
            }
            return displayForm;
        }

        /// <summary>
        /// Takes a specified Prerequisite and determines whether the prerequisite is met
        /// </summary>
        /// <param name="prerequisite"></param>
        /// <returns></returns>
        public bool IsPrerequisiteMet(CheckPrereqIniFile.PREREQINFO prerequisite)
        {
            // Example: a MetLastRequirement of 1 counts as met, while 0 or any negative value does
            // not.
            if (prerequisite.MetLastRequirement > 0)
            { return true; }

            return false;
        }
        #endregion
        #region Form Events
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Paired with Window_Initialized, this brings the window to the front when it first
            // appears and then lets other windows cover it.
            this.Topmost = false;
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            this.Topmost = true;
        }
        private void SQLServerAnalysisForm_Load(object sender, RoutedEventArgs e)
        {
            // The title is set before the analysis, which may close the window straight away
            // through DialogResult.
            this.Title = lss.LocalizedFormTitle;
            bool bSQLSelectedFound = AnalysisForSQLServer();
            ProcessSQLAnalysisResult(bSQLSelectedFound);
        }
        private void SQLServerAnalysisFormBack_Click(object sender, RoutedEventArgs e)
        {
            // Records in the shared table that the user left this form by going back.
            props[StateConstants.BACK] = "true";
            // Setting DialogResult closes the dialog, and true is used for both Back and Next, so
            // callers tell them apart by the BACK entry.
            this.DialogResult = true;
        }

        private void SQLServerAnalysisFormNext_Click(object sender, RoutedEventArgs e)
        {
            // In a silent install no dialog is shown, so only silentResult is set; the cast
            // assumes SILENTINSTALL holds a bool.
            if ((bool)props[StateConstants.SILENTINSTALL])
            {
                silentResult = true;
            }
            else
            {
                this.DialogResult = true;
            }

        }
        private void SQLServerAnalysisFormExit_Click(object sender, RoutedEventArgs e)
        {
            // Drops Topmost first so that the cancel confirmation can appear above this window.
            this.Topmost = false;
            CancelForm cf = new CancelForm(props);
            bool? CancelResult = cf.ShowDialog();
            // Only an explicit false from the cancel form closes this form with false; true or
            // null keeps the user here.
            if (CancelResult.HasValue && !CancelResult.Value)
            {
                this.DialogResult = CancelResult;
                this.Close();
            }
        }

        private void SQLServerAnalysisForm_FormClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Swallows the one close request caused by Alt+F4 and clears the flag, so later closes
            // through DialogResult go ahead.
            if (bFormClosing)
            {
                e.Cancel = true;
                bFormClosing = false;
            }
        }

        /// <summary>
        /// Runs the same checks as loading the form, but keeps the result instead of showing
        /// anything. It returns true to proceed, or null when a minimum requirement blocks the
        /// install.
        /// </summary>
        public bool? SilentCall()
        {
            isSilentMode = true;
            // Proceeding is the default, so any path that sets nothing, such as no selected SQL
            // prerequisite, continues the installation.
            silentResult = true;
            bool bSQLSelectedFound = AnalysisForSQLServer();
            string DialogText = string.Empty;
            if (bSQLSelectedFound)
            {
                // Only the silentResult side effect matters here, so the message text and the
                // display decision are discarded.
                IdentifyToDisplaySQLForm(out DialogText);
            }
            return silentResult;
        }

        private void SQLServerAnalysisForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Alt+F4 arrives as a system key, so e.SystemKey is checked instead of e.Key.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
                bFormClosing = true;
        }


        #endregion
    }
}
