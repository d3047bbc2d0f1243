/*
 * Shows an installer window listing the features implied by the chosen quick picks, with their
 * total size and a target folder, and records the result in the shared props table. The
 * constructor reads collections and options from props. The Loaded handler marks each selected
 * quick pick's children for install and builds the tree from them. Back and Next write their
 * outcome into props and set DialogResult to true to close the dialog. SilentCall and the
 * do-not-show path run the same mark, populate and Next steps without user input. QuickPickList
 * must be set after construction because it looks names up in QFeats, which the constructor fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using IxtaVan;
using System.Collections;
using System.Windows.Input;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Security;
namespace IxtaVan.NextGen
{
    /// <summary>
    /// This form shows the list of features, based on Quick Pick selection, together with their size
    /// and the installation folder.
    /// </summary>
    public partial class QPVerifyInstallForm : Window
    {
        #region Variables declaration
        /// <summary>
        /// Contains list of properties passed from winmain.cs file. This object is generic object and have different commond data objects.
        /// Store the current context of the Installer.
        /// </summary>
        private Hashtable props;

        /// <summary>
        /// Available quick picks.
        /// </summary>
        private FeatureCollection QFeats;

        /// <summary>
        /// List of selected quick pick nodes and their child nodes.
        /// </summary>
        private IxtaVan.FeatureCollection SelectedQP;

        /// <summary>
        /// pre selected features
        /// </summary>
        private PreSpecifiedFeatures prespecs;

        /// <summary>
        /// List of features based on selected quickpick.
        /// </summary>
        private FeatureCollection Feats;

        /// <summary>
        /// gets the program files folder.
        /// </summary>
        private static string m_ProgramFiles;

        /// <summary>
        /// Gets the temporary programs folder.
        /// </summary>
        private string m_TempProgramFiles;

        /// <summary>
        /// pre selected features
        /// </summary>
        private string m_FeatureList;

        /// <summary>
        /// Localize message strings.
        /// </summary>
        LocalizedStrings lss;

        /// <summary>
        /// Install options read from props, used to decide whether the install guide button is
        /// shown and passed on when the guide is opened.
        /// </summary>
        CInstallOptions MyOpts;

        /// <summary>
        /// Set by an Alt+F4 key press so the next Closing event is cancelled once; other closes,
        /// such as setting DialogResult, pass through while it is false.
        /// </summary>
        private bool bFormClosing = false;


        /// <summary>
        /// Running sum of the Cost of each feature added to the tree, including features hidden in
        /// the UI; shown in thousands with the resource text for KB.
        /// </summary>
        private long CummulativeSize = 0;
        List<TreeViewItem> notChecked = new List<TreeViewItem>();
        /// <summary>
        /// Built from props in the constructor; its GetCheckedStateForInstall is handed to
        /// PopulateFeatureTreePreSelected.
        /// </summary>
        FeatureStates featStates;
        
        #endregion

        #region New methods
        /// <summary>
        /// Constructor method - initialize all private variables
        /// </summary>
        /// <param name="_props"></param>
        /// 
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        public QPVerifyInstallForm(Hashtable _props)
        {
            // Any exception here is only traced as a warning and the window is still created, so
            // later members may find some fields unset.
            try             
            {
                Trace.WriteLine("Started executing QPVerifyInstallForm constructor", TraceEventType.Information.ToString());
                props = _props;
                MyOpts = props[StateConstants.OPTIONS] as CInstallOptions;
                lss = props[StateConstants.LOCALIZECLASS] as LocalizedStrings;
                // Options and localized strings are read before InitializeComponent, so they are
                // already set when the XAML wiring creates the controls.
                InitializeComponent();

                // Lets the user drag the window by pressing the left mouse button anywhere on it.
                MouseLeftButtonDown += delegate { this.DragMove(); };
                CollectFeatureData collectFeatureData = props[StateConstants.FEATUREDATACOLLECTOR] as CollectFeatureData;
                // When NeedToWait is true, EndCollectingMsiFeatureData is called before any
                // feature collection is read from props, so the lists read below come after
                // collection has ended.
                if (collectFeatureData.NeedToWait)
                {
                    collectFeatureData.EndCollectingMsiFeatureData();
                }

                prespecs = new IxtaVan.PreSpecifiedFeatures();
                QFeats = props[StateConstants.LISTQUICKPICKNODES] as FeatureCollection;
                SelectedQP = props[StateConstants.SELECTEDQUICKPICKS] as FeatureCollection;
                Feats = props[StateConstants.LISTFEATURENODES] as FeatureCollection;
                // Runs after Feats is read because it copies titles from Feats into the quick pick
                // nodes.
                GetQPFeatureTitles();
                
                featStates = new FeatureStates(props);
                Trace.WriteLine("Exited from QPVerifyInstallForm constructor", TraceEventType.Information.ToString());

            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception caught in QPVerifyInstallForm constructor"
                    + e.Message + e.StackTrace, TraceEventType.Warning.ToString());
            }
        }

        /// <summary>
        /// Initialized sets Topmost and this handler clears it once content is drawn, so the window
        /// comes to the front when it opens but does not stay above other windows afterwards.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            this.Topmost = false;
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            this.Topmost = true;
        }
    
        /// <summary>
        /// Get the selected features title
        /// </summary>
        private void GetQPFeatureTitles()
        {
            Trace.WriteLine("Entered GetQPFeatureTitles", TraceEventType.Information.ToString());
            // Each quick pick node with a product GUID takes the title of the Feats node with the
            // same name and GUID; nodes with no match keep their existing title.
            foreach (FeatureNode f in QFeats)
            {
                if (f.MSIProdGuid != null)
                {
                    FeatureNode fNode = Feats.GetFeatureNode(f.FeatureName, f.MSIProdGuid);
                    if (fNode != null)
                        f.FeatureTitle = fNode.FeatureTitle;                    
                }                
            }
            Trace.WriteLine("Exit from GetQPFeatureTitles", TraceEventType.Information.ToString());
        }

        /// <summary>
        /// Method to pass the feature node with selected state during selection
        /// </summary>
        /// <param name="fcheck"></param>
        private void QPCheckChildNodes(FeatureNode.SelectedStates fcheck)
        {
            // For each selected quick pick, every QFeats entry whose QPParent equals that quick
            // pick's name and that has a product GUID gets the given state. The same state goes to
            // the matching Feats node when there is one. For example, with "Typical" selected,
            // each entry whose QPParent is "Typical" is set. Load and SilentCall pass
            // CheckedForInstall; Back passes NotCheckedForInstall to undo the marking.
            Trace.WriteLine("Entered QPCheckChildNodes", TraceEventType.Information.ToString());
            // With no selected quick picks nothing is changed.
            if (SelectedQP != null)
            {
                foreach (FeatureNode fn in SelectedQP)
                {
                    foreach (FeatureNode f in QFeats)
                    {
                        if ((f.QPParent == fn.FeatureName) && (f.MSIProdGuid != null))
                        {
                            FeatureNode featureNode = Feats.GetFeatureNode(f.FeatureName, f.MSIProdGuid);
                            if (featureNode != null)
                            {
                                featureNode.SelectedState = fcheck;
                            }
                            f.SelectedState = fcheck;
                        }
                    }
                }
            }
           Trace.WriteLine("Exit from QPCheckChildNodes", TraceEventType.Information.ToString());
        }

        /// <summary>
        /// Load features in tree view. 
        /// </summary>
        /// <param name="DefaultCheck">default check state</param>
        private void PopulateFeatureTreePreSelected(FeatureNode.SelectedStates DefaultCheck, FeatureStates.SetCheckedFunction SetCheck)
        {
            // Accumulates parent comments but is not read after the loop.
            string s = "";

            // Walks every quick pick entry; only those already marked CheckedForInstall, normally
            // by QPCheckChildNodes, reach the tree, the prespecs list and the size total.
            foreach (FeatureNode f in QFeats)
            {
                // A selected quick pick child with no matching node in Feats has no hidden state,
                // so its title is shown.
                FeatureNode fn = Feats.GetFeatureNode(f.FeatureName, f.MSIProdGuid);

                if (f.SelectedState == FeatureNode.SelectedStates.CheckedForInstall)
                {
                    // Prespec names are "Parent.Feature" when the entry has a parent and the bare
                    // feature name otherwise.
                    if (!string.IsNullOrEmpty(f.FeatureParent))
                    {
                        prespecs.Add(f.FeatureParent + "." + f.FeatureName);
                    }
                    else
                    {
                        prespecs.Add(f.FeatureName);
                    }

                    // Looks for an existing tree item whose header equals the parent name, so
                    // children of the same parent share one top-level item.
                    TreeViewItem featureParentItem = FindItem(f.FeatureParent) as TreeViewItem;

                    if (featureParentItem == null)
                    {
                        // First child seen for this parent: a new top-level item headed by the
                        // parent name is created and the child goes beneath it, unless the
                        // matching Feats node is hidden in the UI.
                        if (f.FeatureParent != null)
                        {
                            TreeViewItem FeatureTreeViewItem = new TreeViewItem();
                            FeatureTreeViewItem.Header = f.FeatureParent;
                            FeatureTreeViewItem.IsExpanded = true;
                            this.QPFeatureTree.Items.Add(FeatureTreeViewItem);

                            TreeViewItem childItem = null;

                            if (fn == null || fn.ContainsFeatureState(FeatureNode.FeatureStates.HiddenInUI) == false)
                            {
                                childItem = new TreeViewItem();
                                childItem.Header = f.FeatureTitle;
                                childItem.IsExpanded = true;
                                FeatureTreeViewItem.Items.Add(childItem);
                            }
                            FeatureNode featureNode = Feats.GetFeatureNode(f.FeatureName, f.MSIProdGuid);
                            if (featureNode != null)
                            {
                                if (childItem != null)
                                {
                                    childItem.Tag = featureNode;
                                }
                                // The cost counts even when the child item was not created because
                                // it is hidden.
                                CummulativeSize = CummulativeSize + featureNode.Cost;
                            }
                            f.SelectedState = FeatureNode.SelectedStates.CheckedForInstall;
                            // The parent item is tagged with the Feats node looked up by parent
                            // name and a null GUID, so selecting it shows that node's description.
                            FeatureNode fnParent = Feats.GetFeatureNode(f.FeatureParent, null);
                            FeatureTreeViewItem.Tag = fnParent;
                            if (fnParent != null)
                            {
                                s = s + "  " + fnParent.FeatureComment;
                            }

                        }
                        else
                        {
                            // Entry without a parent: it is added as a top-level item only if no
                            // item with the same title exists anywhere in the tree, so a repeated
                            // title is neither shown nor counted twice.
                            TreeViewItem featureTreeViewItem = FindItem(f.FeatureTitle);
                            if (featureTreeViewItem == null)
                            {
                                TreeViewItem FeatureTreeViewItem = null;

                                if (fn == null || fn.ContainsFeatureState(FeatureNode.FeatureStates.HiddenInUI) == false)
                                {
                                    FeatureTreeViewItem = new TreeViewItem();
                                    FeatureTreeViewItem.Header = f.FeatureTitle;
                                    FeatureTreeViewItem.IsExpanded = true;
                                    this.QPFeatureTree.Items.Add(FeatureTreeViewItem);

                                    // Top-level entries are tagged with the quick pick node
                                    // itself, not the Feats node, and their size comes from that
                                    // node's Cost.
                                    FeatureTreeViewItem.Tag = f;
                                }
                                CummulativeSize = CummulativeSize + f.Cost;
                                f.SelectedState = FeatureNode.SelectedStates.CheckedForInstall;
                            }
                        }                        
                    }
                    else
                    {
                        // The parent item already exists; the child is added under it only when no
                        // item with the same title is found anywhere in the tree, and only then is
                        // its size added.
                        TreeViewItem childItem = FindItem(f.FeatureTitle);
                        if (childItem == null)
                        {
                            TreeViewItem FeatureTreeViewItem = null;
                            if (fn == null || fn.ContainsFeatureState(FeatureNode.FeatureStates.HiddenInUI) == false)
                            {
                                FeatureTreeViewItem = new TreeViewItem();
                                FeatureTreeViewItem.Header = f.FeatureTitle;
                                FeatureTreeViewItem.IsExpanded = true;
                                featureParentItem.Items.Add(FeatureTreeViewItem);
                            }
                            FeatureNode featureNode = Feats.GetFeatureNode(f.FeatureName, f.MSIProdGuid);
                            if (featureNode != null)
                            {
                                if (FeatureTreeViewItem != null)
                                {
                                    FeatureTreeViewItem.Tag = featureNode;
                                }
                                CummulativeSize = CummulativeSize + featureNode.Cost;
                            }
                            
                        }
                    }
    
                }
            }
        }

        /// <summary>
        /// Method to show all the nodes using load event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QuickPickVerifyInstall_Load(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("Entered QuickPickVerifyInstall_Load", TraceEventType.Information.ToString());
            // When the do-not-show setting is on, that path completes the form's work and the rest
            // of the load is skipped.
            if (RunDoNotShowWorkFlow() == true)
                return;

            try
            {
                // The install guide button is hidden rather than collapsed when the option is
                // absent, so it keeps its place in the layout.
                if (MyOpts.Contains(CInstallOptions.Options.InstallGuideButton))
                {
                    QPVerifyInstallFormViewInstallGuide.Visibility = Visibility.Visible;
                }
                else
                {
                    QPVerifyInstallFormViewInstallGuide.Visibility = Visibility.Hidden;
                }
            }
            catch (System.IO.FileNotFoundException fe)
            {
                Trace.WriteLine("QuickPickVerifyInstall: Branding file " + fe.Message + " not found",
                    TraceEventType.Warning.ToString());
            }
            // A non-empty custom folder in props wins and is also copied to the static
            // m_ProgramFiles, which is shared by every instance, so later screens start from it.
            if (props[StateConstants.CUSTOMINSTALFOLDER] != null &&
                (props[StateConstants.CUSTOMINSTALFOLDER].ToString().CompareTo("") != 0))
            {
                m_TempProgramFiles = props[StateConstants.CUSTOMINSTALFOLDER].ToString();

                /*propogate the new program files folder to the next screen also*/
                m_ProgramFiles = m_TempProgramFiles;
            }
            else
            {
                // With no custom folder, the static value set by an earlier instance is reused;
                // only the first time is it filled from the system Program Files folder.
                if (m_ProgramFiles == null)
                {
                    m_ProgramFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    m_TempProgramFiles = m_ProgramFiles;
                }
                else
                {
                    m_TempProgramFiles = m_ProgramFiles;
                }
            }
            BrowseTextBox.Text = m_TempProgramFiles;

            // The absence of the CUSTOMINSTALLATIONCHECK key means the box is checked; Back and
            // Next remove the key when checked and write "notchecked" otherwise.
            if (!props.ContainsKey(StateConstants.CUSTOMINSTALLATIONCHECK))
            {
                CustomInstallCheck.IsChecked = true;
            }

            // Marking must happen before the tree is populated, since population only picks up
            // entries already CheckedForInstall.
            QPCheckChildNodes(FeatureNode.SelectedStates.CheckedForInstall);

            // These shortcuts are skipped when props holds RESTARTEDONREBOOT.
            if (!props.ContainsKey(StateConstants.RESTARTEDONREBOOT))
            {
                // If "Custom" is a selected quick pick, QPSELECTED is not "false" and
                // DONTSHOWFEATUREFORM is absent, the form skips its own display and goes straight
                // to Next with the custom box checked; DONTSHOWFEATUREFORM is set so this shortcut
                // is not taken again.
                if ((SelectedQP.GetFeatureNode("Custom", null) != null) &&
                    (props[StateConstants.QPSELECTED].ToString().ToLower() != "false") &&
                    (!props.ContainsKey(StateConstants.DONTSHOWFEATUREFORM)))
                {
                    props[StateConstants.DONTSHOWFEATUREFORM] = false;
                    CustomInstallCheck.IsChecked = true;
                    QPVerifyInstallFormNext_Click(this, null);
                    return;
                }
                else if ((SelectedQP.GetFeatureNode("Custom", null) != null) && (props[StateConstants.QPSELECTED].ToString().ToLower() == "false"))
                {
                    QPVerifyInstallFormBack_Click(this, null);
                    CustomInstallCheck.IsChecked = true;
                    return;
                }
            }
            // The tree is filled only after the shortcuts above, so a form that closes early does
            // not add to prespecs or the size total.
            PopulateFeatureTreePreSelected( FeatureNode.SelectedStates.CheckedForInstall,
                                            featStates.GetCheckedStateForInstall);
            this.Title = lss.LocalizedFormTitle;

            // The first top-level item's description and the total size are shown at once, and
            // focus moves to it so key presses reach the window.
            if (QPFeatureTree.Items.Count > 0)
            {
                ShowQPFeatureInfo(QPFeatureTree.Items[0] as TreeViewItem);
                TreeViewItem selectedItem = QPFeatureTree.Items[0] as TreeViewItem;
                // Keep form visible and move focus so keypress can be handled
                if (selectedItem != null)
                    selectedItem.Focus();                
            }
            Trace.WriteLine("Exit from QuickPickVerifyInstall_Load", TraceEventType.Information.ToString());
        }

        /// <summary>
        /// Returns true whenever the do-not-show setting applies to this form, telling Load to
        /// stop, even when BACK holds a value other than "false" and nothing else runs.
        /// </summary>
        private bool RunDoNotShowWorkFlow()
        {
            bool workflowRun = false;

            if (CommonUtil.IsDoNotShowSet(props, this.GetType().Name) == true)
            {
                // No BACK entry yet: the form goes Back straight away.
                if (props[StateConstants.BACK] == null)
                {
                    QPVerifyInstallFormBack_Click(this, null);
                }
                else if ((props[StateConstants.BACK] != null) && (props[StateConstants.BACK].ToString().CompareTo("false") == 0))
                {
                    // With BACK equal to "false" and no selected quick picks, the dialog closes
                    // with true without touching props.
                    if ((SelectedQP == null) || (SelectedQP.Count <= 0))
                    {
                        workflowRun = true;
                        DialogResult = true;
                        Trace.WriteLine("No Quick Picks are provided RunDoNotShowWorkFlow", TraceEventType.Information.ToString());
                        return workflowRun;
                    }
                    // Same sequence as SilentCall: mark children, build the tree so prespecs and
                    // the size are filled, then store the result through Next.
                    QPCheckChildNodes(FeatureNode.SelectedStates.CheckedForInstall);
                    PopulateFeatureTreePreSelected(FeatureNode.SelectedStates.CheckedForInstall,
                                           featStates.GetCheckedStateForInstall);                   
                    QPVerifyInstallFormNext_Click(null, null);

                    Trace.WriteLine("Exit from QPVerifyInstall DoNotShowWorkFlow", TraceEventType.Information.ToString());
                }
                workflowRun = true;
            }

            return workflowRun;

        }

        /// <summary>
        /// handle click event of back button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QPVerifyInstallFormBack_Click(object sender, RoutedEventArgs e)
        {
            this.Topmost = false;
            // Undoes the install marking that Load applied to the selected quick pick children.
            QPCheckChildNodes(FeatureNode.SelectedStates.NotCheckedForInstall);

            if (CustomInstallCheck.IsChecked == true)
            {
                if (props.ContainsKey(StateConstants.CUSTOMINSTALLATIONCHECK))
                {
                    props.Remove(StateConstants.CUSTOMINSTALLATIONCHECK);
                }
            }
            else
            {
                props[StateConstants.CUSTOMINSTALLATIONCHECK] = "notchecked";
            }

            // Back and Next both close with DialogResult true; Back differs by setting BACK to
            // "true" and by always clearing DONTSHOWFEATUREFORM, so the Custom shortcut in Load
            // can run again.
            props.Remove(StateConstants.DONTSHOWFEATUREFORM);
            props[StateConstants.BACK] = "true";
            DialogResult = true;
        }

        /// <summary>
        /// Method to handle the click event of next button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QPVerifyInstallFormNext_Click(object sender, RoutedEventArgs e)
        {
            // Hands on the prespec names gathered while the tree was populated; if the tree was
            // never populated this list is empty.
            props[StateConstants.PRESPECIFIEDFEATURES] = prespecs;

            if (CustomInstallCheck.IsChecked == true)
            {
                if (props.ContainsKey(StateConstants.CUSTOMINSTALLATIONCHECK))
                {
                    props.Remove(StateConstants.CUSTOMINSTALLATIONCHECK);
                }
            }
            else
            {
                props[StateConstants.CUSTOMINSTALLATIONCHECK] = "notchecked";
                // DONTSHOWFEATUREFORM is cleared only when the custom box is unchecked; when it is
                // checked the key is left as is.
                props.Remove(StateConstants.DONTSHOWFEATUREFORM);
            }
            // Writes the quick pick list back with the selected states set during this form.
            props[StateConstants.LISTQUICKPICKNODES] = QFeats;
            this.DialogResult = true;
        }

        /// <summary>
        /// Method to handle the click event of cancel button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QPVerifyInstallFormCancel_Click(object sender, RoutedEventArgs e)
        {
            // Only an explicit false from the cancel dialog closes this form, with false; true or
            // no result leaves it open.
            this.Topmost = false;
            CancelForm f = new CancelForm(props);
            bool? result = f.ShowDialog();
            if ((result.HasValue) && (result.Value == false))
            {
                DialogResult = result;
            }
        }
        #endregion

        #region Get Set methods
        /// <summary>
        /// This property help to to specify available quick picks with feature collection.
        /// </summary>

        public string QuickPickList
        {
            set
            {
                // Replaces any existing selection with a new collection built from the comma
                // separated value.
                SelectedQP = new FeatureCollection();
                m_FeatureList = value;
                char[] charSeparator = new char[] { ',' };
                // Each piece is trimmed, so "Typical, Custom" gives the names "Typical" and
                // "Custom". An empty piece, such as from a trailing comma, is looked up like any
                // other name.
                string[] featureList = m_FeatureList.Split(charSeparator);
                foreach (string s in featureList)
                {
                    string featureName = s.Trim();
                    Trace.WriteLine("Adding pre specified feature " + featureName,
                        TraceEventType.Information.ToString());
                    FeatureNode quickPickNode = QFeats.GetFeatureNode(featureName, null);
                    // A name is kept only when QFeats has a node with that name, looked up with a
                    // null GUID, that is not marked DisallowedPrereq; any other name is only
                    // traced.
                    if ((quickPickNode != null) && !quickPickNode.ContainsFeatureState(FeatureNode.FeatureStates.DisallowedPrereq))
                    {
                        SelectedQP.AddFeature(quickPickNode);
                    }
                    else
                    {
                        Trace.WriteLine("Invalid/Disallowed Quick Pick ignored : " + featureName,
                            TraceEventType.Warning.ToString());
                        if ((quickPickNode != null) && quickPickNode.ContainsFeatureState(FeatureNode.FeatureStates.DisallowedPrereq))
                        {
                            Trace.WriteLine("Disallowed reason : " + quickPickNode.FeatureDisallowReason,
                            TraceEventType.Information.ToString());
                        }
                    }
                }
            }
        }
        #endregion

        #region Silent Caller of UI functions
        /// <summary>
        /// Silent Installation of this form 
        /// </summary>
        /// <returns></returns>
        public bool? SilentCall()
        {
            Trace.WriteLine("started executing SilentCall of QPVerifyInstallForm", TraceEventType.Information.ToString());

            // With no selected quick picks there is nothing to record and true is returned at
            // once.
            if ((SelectedQP == null) || (SelectedQP.Count <= 0))
            {
                Trace.WriteLine("No Quick Picks are provided in response file", TraceEventType.Information.ToString());
                return true;
            }
            // Mirrors the interactive flow without showing the window: mark children, build the
            // tree to collect prespecs and size, then store the result through Next.
            QPCheckChildNodes(FeatureNode.SelectedStates.CheckedForInstall);
            PopulateFeatureTreePreSelected(FeatureNode.SelectedStates.CheckedForInstall,
                                                featStates.GetCheckedStateForInstall);
           
            QPVerifyInstallFormNext_Click(null, null);
            Trace.WriteLine("Exit from SilentCall", TraceEventType.Information.ToString());

            // The result is true in every path.
            return true;
        }
        #endregion

        #region treeview and button events
        /// <summary>
        /// Show information about selected feature 
        /// </summary>
        /// <param name="Selected"></param>
        private void ShowQPFeatureInfo(TreeViewItem Selected)
        {
            // Items with no Tag change neither the description nor the size text.
            Object myObject = Selected.Tag;

            if (myObject != null)
            {
                if (myObject is FeatureNode)
                {
                    FeatureNode selectedNode = myObject as FeatureNode;
                    StringBuilder sb = new StringBuilder();
                    // The old text is cleared first, so a node with neither a comment nor a
                    // disallow reason leaves the box empty.
                    QPVerifyInstallFeatureText.Clear();
                    string disallowText = null;
                    // A disallow reason is shown only for nodes marked DisallowedPrereq that have
                    // a reason set.
                    if (selectedNode.ContainsFeatureState(FeatureNode.FeatureStates.DisallowedPrereq) == true
                        && selectedNode.FeatureDisallowReason != null)
                    {
                        disallowText = selectedNode.FeatureDisallowReason;
                    }

                    if (string.IsNullOrEmpty(selectedNode.FeatureComment) == false)
                    {
                        // A line break separates the comment from the reason only when both are
                        // present; for example comment "Core files" and reason "Needs X" gives two
                        // lines.
                        if (disallowText != null)
                        {
                            sb.AppendLine(selectedNode.FeatureComment);
                        }
                        else
                        {
                            sb.Append(selectedNode.FeatureComment);
                        }
                       
                    }
                    if (!String.IsNullOrEmpty(disallowText))
                    {
                        sb.Append(disallowText);
                    }
                    if (sb.Length > 0)
                    {
                        QPVerifyInstallFeatureText.Text = sb.ToString();
                    }
                    
                }

                // The size line is updated for any tagged item, not only feature nodes. Integer
                // division by 1000 drops the remainder: a total of 2,500,600 shows 2500, and 999
                // shows 0.
                if (CummulativeSize > 0)
                {
                    long workingSize = CummulativeSize / 1000;
                    QPFeatureCost.Text = Properties.Resources.IDS_QPVIF_FeatureCostMessage + workingSize.ToString() + Properties.Resources.IDS_QPVIF_KB;
                    QPFeatureCost.Visibility = Visibility.Visible;
                }
                else
                {
                    QPFeatureCost.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Disable close window system button for the dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QPVerifyInstallForm_FormClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancels exactly one close after Alt+F4 and then clears the flag, so a later close
            // requested by the code is allowed.
            if (bFormClosing)
            {
                e.Cancel = true;
                bFormClosing = false;
            }
        }

        /// <summary>
        /// Catch a Window Close event on this form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QPVerifyInstallForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Alt+F4 arrives as a system key, so SystemKey is tested rather than Key.
            if ((Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Alt) && (e.SystemKey == System.Windows.Input.Key.F4))
            {
                bFormClosing = true;

            }
        }

        /// <summary>
        /// Handle the mouse click against View Install Guide Button 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [SecurityCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private void QPVerifyInstallFormViewInstallGuide_Click(object sender, RoutedEventArgs e)
        {            
            this.Topmost = false;
            // The guide is looked up in the directory of the XML file path stored in props.
            IxtaVan.HelpFileNode.DisplayInstallGuide(
                Path.GetDirectoryName(props[StateConstants.XMLFILE] as string), MyOpts, props);

        }
        /// <summary>
        /// Search for selected node and return it
        /// </summary>
        /// <param name="featureParent"></param>
        /// <returns></returns>
        private TreeViewItem FindItem(string featureParent)
        {
            // Searches each top-level item in order and returns the first item at any depth whose
            // header equals the given text, or null when the tree is empty or nothing matches.
            TreeViewItem featureTreeViewItem = null;
            if (this.QPFeatureTree.Items.Count > 0)
            {
                foreach (TreeViewItem tvItem in this.QPFeatureTree.Items)
                {
                    featureTreeViewItem = FindChildNodes(tvItem, featureParent);
                    if (featureTreeViewItem != null)
                    {
                        break;
                    }
                }
            }
            return featureTreeViewItem;
        }

        /// <summary>
        /// Find child nodes
        /// </summary>
        /// <param name="tvItem"></param>
        /// <param name="featureParent"></param>
        /// <returns></returns>
        private TreeViewItem FindChildNodes(TreeViewItem tvItem, string featureParent)
        {
            TreeViewItem featureTreeViewItem = null;
            // A null name never matches, so lookups with a null parent return null. Headers are
            // compared as text with ToString, depth first, before the children.
            if (featureParent != null && tvItem.Header.ToString() == featureParent.ToString())
            {
                return tvItem;
            }
            if (tvItem.Items.Count > 0)
            {
                foreach (TreeViewItem child in tvItem.Items)
                {
                    featureTreeViewItem = FindChildNodes(child, featureParent);
                    if (featureTreeViewItem != null)
                    {
                        break;
                    }
                }
            }
            return featureTreeViewItem;
        }

        /// <summary>
        /// When user select any node of TreeView, this event is fired and another function is called which
        /// displays information about this feature.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments</param>
        private void QPFeatureTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            // Shows the description and size for the newly selected item.
            TreeView treeView = (TreeView)sender;
            ShowQPFeatureInfo(treeView.SelectedItem as System.Windows.Controls.TreeViewItem);
        }
        
        #endregion 

    }
}
