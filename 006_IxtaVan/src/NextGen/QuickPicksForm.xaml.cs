/*
 * Runs the quick-pick step of an installer wizard: a WPF dialog that lists quick picks as
 * checkboxes and writes the user's choice back into the shared props hashtable. The load handler
 * reads the stored state and may close or skip the form at once. Otherwise it fills
 * m_QuickPickListDetails by the install path or the modify path and binds that list to the list
 * box. In the modify path it first snapshots the installed features and pre-checks their quick
 * picks. Checkbox and selection handlers refresh the description text and the Next button. Next
 * turns the checked entries into SelectedQP, marks every feature whose QPParentList names a
 * selected quick pick, and stores the results in props; Back only sets a flag.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Shapes;
using System.Security.Permissions;
using System.Collections;
using System.Runtime.Versioning;
using System.Security;
using System.Windows.Threading;
using IxtaVan.Models;
using System.Resources;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;



namespace IxtaVan.NextGen
{
    /// <summary>
    /// Interaction logic for QuickPicksForm.xaml
    /// </summary>
    public partial class QuickPicksForm : Window
    {
        /// <summary>
        /// Shared wizard state, read and written in place, so everything this form stores (BACK,
        /// SELECTEDQUICKPICKS and the other keys) is visible to whoever passed the table in.
        /// </summary>
        Hashtable props = null;
        LocalizedStrings lss = null;
        FeatureCollection QFeats = null;        
        FeatureCollection SelectedQP = null;
        /// <summary>
        /// Group name mapped to the quick-pick names in that group; read from props only when the
        /// SELECTEDQPGROUPS key exists, and then it replaces the full quick-pick list.
        /// </summary>
        SortedList<string, ArrayList> SelectedQPGroups = null;
        /// <summary>
        /// Lowercased in the load handler; the value "false" switches the list box to single
        /// selection when all quick picks are listed.
        /// </summary>
        string strQPSelectMode = "false";
        /// <summary>
        /// Clones of the features that have an MSI product GUID, with the states set by
        /// MarkInstalledFeatures; built only on the modify path and handed to props on Next.
        /// </summary>
        FeatureCollection OriginalInstalledFeatureList = null;
        MsiCollection ListMsis = new MsiCollection();
        /// <summary>
        /// Compared with 0 in MarkInstalledFeatures: only 0, together with a run that is not a
        /// modify, gives installed features the InstalledPreviously state.
        /// </summary>
        int iMaintMode = 1; // default to show only feature type source
       
        FeatureCollection Feats = null;
        /// <summary>
        /// True when the do-not-show setting exists for this form's type name; the load handler
        /// then closes at once, and Next skips the modify bookkeeping.
        /// </summary>
        bool bDontNotShow = false;
        CInstallOptions MyOpts = null;
       

        /// <summary>
        /// Set by Alt+F4 in the key handler and consumed by the closing handler, which cancels that
        /// one close.
        /// </summary>
        bool bFormClosing = false;
        /// <summary>
        /// Backing list for the check list box; null until one of the two populate methods runs,
        /// which AnyCheckedQP tolerates but most other methods do not.
        /// </summary>
        List<QuickPickListDetails> m_QuickPickListDetails;
        /// <summary>
        /// Snapshot of each entry's name and checked state taken at the end of loading;
        /// UpdateSelectedDetails compares against it to find which checkbox changed.
        /// </summary>
        List<QuickPickInformation> m_tempDetail= new List<QuickPickInformation>();

        public QuickPicksForm(Hashtable _props)
        {
            // A failure here is only traced, so the window still opens with whatever fields were
            // set before the exception.
            try
            {
                Trace.WriteLine("Entered QuickPicksForm Constructor",
                    System.Diagnostics.TraceEventType.Information.ToString());
                props = _props;
                lss = props[StateConstants.LOCALIZECLASS] as LocalizedStrings;
                MyOpts = props[StateConstants.OPTIONS] as CInstallOptions;
                InitializeComponent();
                // Lets the user drag the window by pressing the left button anywhere on it.
                this.MouseLeftButtonDown += delegate { DragMove(); };
                // Topmost is raised here and in Initialized and cleared in ContentRendered, so the
                // window comes to the front once without staying above other windows.
                this.Topmost = true;
                QFeats = props[StateConstants.LISTQUICKPICKNODES] as FeatureCollection;
                ListMsis = props[StateConstants.LISTMSIS] as MsiCollection;
                SelectedQP = props[StateConstants.SELECTEDQUICKPICKS] as FeatureCollection;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception caught in QuickPicksForm constructor"
                            + ex.Message + ex.StackTrace,
                            System.Diagnostics.TraceEventType.Warning.ToString());
            }
        }

        /// <summary>
        /// This is a work around for a bug in WPF where the window  appears on top of  all other windows. 
        /// We are turning the topmost property on and off to flip the window Z-order once.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            this.Topmost = false;
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            this.Topmost = true;
        }

        private void QuickPickForm_Load(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("Entered QuickPickForm_Load", System.Diagnostics.TraceEventType.Information.ToString());


            this.Topmost = true;
            // Queued at Background priority so the restore and activation run after pending layout
            // and rendering work has been processed.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                this.WindowState = System.Windows.WindowState.Normal;
                Activate();
                this.Focus();                
                this.Topmost = true; 
            }));

            bDontNotShow = CommonUtil.IsDoNotShowSet(props, this.GetType().Name);

            // Unboxed straight to int, so props must hold an int under INSTALLACTION; values 2 and
            // 3 close the form without showing it.
            int iInstallAction = (int)props[StateConstants.INSTALLACTION];
            if (iInstallAction == 2 || iInstallAction == 3 ||
                bDontNotShow)
            {
                // Setting DialogResult on a window shown as a dialog closes it, so the return
                // skips all population.
                DialogResult = true; 
                return;
            }

            Feats = props[StateConstants.LISTFEATURENODES] as FeatureCollection;
            if (Feats != null)
            {
                // Clears every feature before any quick pick is applied; on the modify path
                // MarkInstalledFeatures then overwrites these states.
                foreach (FeatureNode f in Feats)
                {
                    f.SelectedState = FeatureNode.SelectedStates.NotCheckedForInstall;
                }
            }

            if(props[StateConstants.QPSELECTMODE]!=null)
            {
                strQPSelectMode = props[StateConstants.QPSELECTMODE].ToString();
            }
            // Lowercasing lets "False" or "FALSE" in props match the "false" checks in the
            // populate methods.
            strQPSelectMode = strQPSelectMode.ToLower();

            // The first form of the wizard has nowhere to go back to, so its Back button is
            // hidden.
            if ((int)props[StateConstants.FORMINDEX] == 0)
            {
                QuickPicksFormBack.Visibility = System.Windows.Visibility.Hidden;
            }

            if (Helper.DoingInstall(props))
            {
                QPCheckListBox.Visibility = System.Windows.Visibility.Visible;
                // The list must exist before CheckPreviousSelectedQP can tick entries, and
                // ShowSkipThisForm runs last because it may press Next or Back for the user.
                PopulateQPFeatureList();
                CheckPreviousSelectedQP(true);
                ShowSkipThisForm(sender, e);
            }

            if (Helper.DoingModify(props))
            {
                // Installed states must be captured into OriginalInstalledFeatureList before
                // CheckQuickPicksWhichAreInstalled can compare them with the list built on the
                // next line.
                MarkInstalledFeatures();
                this.QPCheckListBox.Visibility = System.Windows.Visibility.Visible;
                this.PopulateQPFeatureListDuringModify();
                CheckQuickPicksWhichAreInstalled();
                CheckPreviousSelectedQP(true);
            }

            // When neither the install nor the modify path ran, the list is null and Next stays
            // disabled.
            this.QuickPicksFormNext.IsEnabled = AnyCheckedQP();

            if (this.MyOpts.Contains(CInstallOptions.Options.InstallGuideButton))
            {
                this.QuickPicksFormViewInstallGuide.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.QuickPicksFormViewInstallGuide.Visibility = System.Windows.Visibility.Hidden;
            }
            this.Title = lss.LocalizedFormTitle;
            Trace.WriteLine("Exit from QuickPickForm_Load", System.Diagnostics.TraceEventType.Information.ToString());

            // Copies names and checked states after all pre-checking, so only later user clicks
            // show up as differences in UpdateSelectedDetails.
            if (m_QuickPickListDetails != null)
            {
                foreach (QuickPickListDetails m_feature in m_QuickPickListDetails)
                {
                    QuickPickInformation detail = new QuickPickInformation();
                    detail.QuickPickName = m_feature.QuickPickName;
                    detail.IsSelected = m_feature.IsSelected;
                    m_tempDetail.Add(detail);
                }
            }

        }

        /// <summary>
        /// Ticks every quick pick named in an installed feature's QPParentList. For example, a
        /// feature with list "Core,Tools" in state CheckedForInstall ticks both "Core" and "Tools".
        /// It needs OriginalInstalledFeatureList and m_QuickPickListDetails, so it is only valid
        /// after MarkInstalledFeatures and PopulateQPFeatureListDuringModify.
        /// </summary>
        private void CheckQuickPicksWhichAreInstalled()
        {
            foreach (FeatureNode ql in OriginalInstalledFeatureList)
            {
                foreach (QuickPickListDetails m_feature in m_QuickPickListDetails)
                {
                    if (ql.QPParentList != null)
                    {
                        string qwp = ql.QPParentList.ToString();
                        // Names are compared exactly as split, without trimming, so "Core, Tools"
                        // yields " Tools", which does not match "Tools".
                        string[] qp = qwp.Split(new char[] { ',' });                        
                        foreach (string s in qp)
                        {

                            if (string.Compare(s, m_feature.QuickPickName) == 0)
                            {
                                if ((ql.SelectedState == FeatureNode.SelectedStates.CheckedForInstall))
                                {
                                    Trace.WriteLine("QuickPick sleced is " + m_feature.QuickPickName + " as " + ql.FeatureName + " feature is installed ",
                                    System.Diagnostics.TraceEventType.Information.ToString());
                                    m_feature.IsSelected = true;
                                }
                            }
                        }
                    }
                }
            }
        }


        //set all the children nodes to checked
        private void QPCheckChildNodes(FeatureNode.SelectedStates fcheck)
        {
            // Rebuilds the feature selection from scratch: every node in Feats is reset, then each
            // node whose QPParentList contains the name of a node in SelectedQP gets fcheck.
            // Because Feats is the collection stored in props, these states are what later steps
            // see.
            Trace.WriteLine("Entered QPCheckChildNodes",
                    System.Diagnostics.TraceEventType.Information.ToString());
            foreach (FeatureNode fn in Feats)
            {
                //always mark children nodes as unselected for a fresh start
                //so that the previously checked can be unchecked if needed
                fn.SelectedState = FeatureNode.SelectedStates.NotCheckedForInstall;
            }

            foreach (FeatureNode fn in Feats)
            {
                foreach (FeatureNode s in SelectedQP)
                {
                    if (fn.QPParentList != null)
                    {
                        string qwp = fn.QPParentList.ToString();
                        string[] qp = qwp.Split(new char[] { ',' });
                        foreach (string f1 in qp)
                        {
                            if (f1 == s.FeatureName)
                            {
                                // Features without an MSI product GUID stay NotCheckedForInstall
                                // even when a selected quick pick names them.
                                if (fn.MSIProdGuid != null)
                                {
                                    // Also applies the state to the node found by name and product
                                    // GUID, which covers a different node object in Feats with the
                                    // same pair.
                                    FeatureNode found = Feats.GetFeatureNode(fn.FeatureName, fn.MSIProdGuid);
                                    if (found != null)
                                    {
                                        found.SelectedState = fcheck;
                                    }
                                    fn.SelectedState = fcheck;
                                }
                            } 
                        }
                    }
                }
            }
            Trace.WriteLine("Exit from QPCheckChildNodes",
                    System.Diagnostics.TraceEventType.Information.ToString());
        }//QPCheckChildNodes()

        /// <summary>
        /// Sets each feature that has a product GUID from its MSI install state. Local or Source
        /// gives CheckedForInstall, or InstalledPreviously when a known MSI meets maintenance mode
        /// 0 outside a modify; any other state gives NotCheckedForInstall. Each node is then cloned
        /// into OriginalInstalledFeatureList, and features without a GUID are left out.
        /// </summary>
        private void MarkInstalledFeatures()
        {
            Trace.WriteLine(" In QuickPicks MarkInstalledFetures ", System.Diagnostics.TraceEventType.Information.ToString());
            OriginalInstalledFeatureList = new FeatureCollection();
            foreach (FeatureNode fn in Feats)
            {
                string msiGuid = fn.MSIProdGuid;
                if (msiGuid != null)
                {
                    // Uses the MSI object from the package list when one has this GUID; otherwise
                    // it asks for the state by GUID and feature name directly.
                    MsiForInstall m4i = this.ListMsis.GetMsiByGuid(msiGuid);
                    QUAVIRA.MSI.InstallState fInstalled = QUAVIRA.MSI.InstallState.Unknown;
                    if (m4i != null)
                    {
                        fInstalled = m4i.IsFeatureInstalled(fn.FeatureName);
                    }
                    else
                    {
                        fInstalled = MsiForInstall.IsFeatureInstalled(msiGuid, fn.FeatureName);
                    }

                    if (fInstalled == QUAVIRA.MSI.InstallState.Local || fInstalled == QUAVIRA.MSI.InstallState.Source)
                    {
                        if (m4i != null)
                        {
                            if (this.iMaintMode == 0 && !Helper.DoingModify(props))
                            {
                                //all features are locked they cannot change
                                //selected state
                                fn.SelectedState = FeatureNode.SelectedStates.InstalledPreviously;
                            }
                            else
                            {
                                fn.SelectedState = FeatureNode.SelectedStates.CheckedForInstall;
                            }
                        }
                        else
                        {
                            fn.SelectedState = FeatureNode.SelectedStates.CheckedForInstall;
                        }
                    }
                    else
                    {
                        fn.SelectedState = FeatureNode.SelectedStates.NotCheckedForInstall;
                    }
                    Trace.WriteLine(fn.FeatureName + " selected state is " + fn.SelectedState.ToString(), System.Diagnostics.TraceEventType.Information.ToString());
                    // The snapshot holds clones, not the live nodes in Feats, whose states
                    // QPCheckChildNodes later overwrites.
                    object tempObject = fn as object;
                    ICloneable cloneableObject = tempObject as ICloneable;
                    FeatureNode tempNode = cloneableObject.Clone() as FeatureNode;
                    OriginalInstalledFeatureList.AddFeature(tempNode);
                }
            }
            Trace.WriteLine(" Out of QuickPicks MarkInstalledFetures ", System.Diagnostics.TraceEventType.Information.ToString());
        }//MarkInstalledFeatures()

        /// <summary>
        /// When the product selection type equals PRODUCT_SELECTION, the form passes itself over.
        /// The first arrival sets DONTSHOWQPFORM and presses Next; the next arrival finds the
        /// marker, removes it and presses Back. The form is passed over in either direction.
        /// </summary>
        private void ShowSkipThisForm(object sender, RoutedEventArgs e)
        {
            string productSelectionType = props[StateConstants.PRODUCTSELECTIONTYPE] as string;
            bool dontShowForm = false;
            if (productSelectionType != null)
            {
                string mergeProdSelection = StateConstants.PRODUCT_SELECTION;
                if (productSelectionType.CompareTo(mergeProdSelection) == 0)
                {
                    dontShowForm = true;
                }

                if (dontShowForm)
                {

                    if (props.ContainsKey(StateConstants.DONTSHOWQPFORM))
                    {
                        props.Remove(StateConstants.DONTSHOWQPFORM);
                        QuickPicksFormBack_Click(sender, e);
                    }
                    else
                    {
                        props[StateConstants.DONTSHOWQPFORM] = "true";
                        QuickPicksFormNext_Click(sender, e);
                    }
                }
            }// productSelectionType!=null
        }//ShowSkipThisFormCheckState()

        /// <summary>
        /// function to check if previously selected quick picks are to be checked
        /// in the check list box
        /// </summary>
        /// <param name="select"></param>
        private void CheckPreviousSelectedQP(bool select)
        {
            //if coming from back button session or if uninstalling/maintenance goto
            //custom install then no previous selected quick picks so nothing to do
            if (this.SelectedQP == null)
            {
                return;
            }
            if (select && this.SelectedQP != null)
            {
                //remove selected items that matter
                foreach (FeatureNode fn in SelectedQP)
                {
                    //find the one in the check box list and check it
                    foreach (QuickPickListDetails m_feature in m_QuickPickListDetails)
                    {
                        // Matches by exact name; the inner break stops at the first list entry
                        // with that name.
                        if (m_feature.QuickPickName == fn.FeatureName)
                        {
                            m_feature.IsSelected = true;
                            this.QuickPicksFormNext.IsEnabled = true;
                            // Shows the description of each re-ticked quick pick, so the text
                            // shown is that of the last match in SelectedQP order.
                            this.BuildQPInfo(QFeats.GetFeatureNode(m_feature.QuickPickName, null));
                            break;
                        }
                    }
                }
            }
        }//CheckSelectedQuickPick()

        /// <summary>
        /// function which adds a checkbox to the list with eigther
        /// checked or unchecked
        /// </summary>
        /// <param name="FeatureName"></param>
        /// <param name="bChecked"></param>
        private void AddQuickPickCheckBoxToList(string FeatureName, bool bChecked)
        {
            // Starts enabled with the requested checked state; the lookup below can override both.
            // When no quick-pick node has this name, the entry keeps these defaults.
            QuickPickListDetails m_feature = new QuickPickListDetails();
            m_feature.IsEnabled = true;
            m_feature.IsSelected = bChecked;
            m_feature.QuickPickName = FeatureName;


            FeatureNode node = QFeats.GetFeatureNode(FeatureName, null);
            if (node != null)
            {
                // A top-level quick pick with a disallowed prerequisite is always shown disabled
                // and unchecked, even when bChecked asked for it to be ticked.
                if ((node.ContainsFeatureState(FeatureNode.FeatureStates.DisallowedPrereq)) &&
                    (node.QPParent == null))
                {
                    m_feature.IsEnabled = false;
                    m_feature.IsSelected = false;
                    Trace.WriteLine("QuickPick " + m_feature.QuickPickName + " is disallowed because one of its feature has DisallowedPrereq",
                        System.Diagnostics.TraceEventType.Information.ToString());
                }
                else
                {
                    // Otherwise its availability depends on the features it groups, and bChecked
                    // is kept.
                    m_feature.IsEnabled = GetFeatureEnableState(m_feature.QuickPickName);
                }
            }

            // The list must already exist; only the two populate methods create it.
            m_QuickPickListDetails.Add(m_feature);
        }//AddQuickPickCheckBoxToList
        
        /// <summary>
        /// function to check if a quick pick is disabled or not based on
        /// "Enabled" flag of the Child Nodes
        /// </summary>
        /// <param name="featureName"></param>
        /// <returns></returns>
        public bool GetFeatureEnableState(string featureName)
        {
            // Returns false as soon as a feature that names featureName in its QPParentList is
            // disabled and has a non-empty OwnerGuid; a disabled feature with an empty OwnerGuid
            // does not count. With props null, or no such feature, the result is true.
            bool enabled = true;
            bool flag = false;

            if (props != null)
            {
                FeatureCollection fcs = props[StateConstants.LISTFEATURENODES] as FeatureCollection;
                foreach (FeatureNode fn in fcs)
                {
                    flag = false;
                    if (fn.QPParentList == null)
                        continue;
                    string FLM;
                    FLM = fn.QPParentList.ToString();
                    string[] qp = FLM.Split(new char[] { ',' });
                    foreach (string s in qp)
                    {
                        if (string.Compare(s, featureName) == 0)
                        {
                            if (!fn.IsEnabled && (!string.IsNullOrEmpty(fn.OwnerGuid)))
                            {
                                enabled = false;
                                flag = true;

                                Trace.WriteLine("Quick Pick Group:" + featureName + " is disabled because feature " + fn.FeatureName + " is disabled",
                                    System.Diagnostics.TraceEventType.Information.ToString());
                                break;
                            }
                        }
                    }

                    // The flag carries the inner break out of the outer loop, so the scan ends at
                    // the first disabling feature.
                    if (flag)
                        break;
                }
            }

            return enabled;
        }


        /// <summary>
        /// populate the quick pick
        /// </summary>
        private void AddAllQPs()
        {
            // Lists every top-level quick pick that is not a product quick pick, all unchecked,
            // skipping names the list box already holds.
            foreach (FeatureNode fn in QFeats)
            {
                if (fn.QPParent == null && !QPCheckListBox.Items.Contains(fn.FeatureName) && !fn.IsProductQP)
                {
                    AddQuickPickCheckBoxToList(fn.FeatureName, false);
                }
            }
        }//AddAllQuickPicks()

        /// <summary>
        /// populate the Quick picks in the QPGroup
        /// </summary>
        private void AddSelectedQPGroupQPs()
        {
            // Groups are visited in the sorted key order of the SortedList. Within a group,
            // matching quick picks are appended in QFeats order and all start checked.
            foreach (KeyValuePair<string, ArrayList> sqpg in this.SelectedQPGroups)
            {
                ArrayList alqps = sqpg.Value;
                foreach (FeatureNode qp in QFeats)
                {
                    if (qp.QPParent == null)
                    {
                        foreach (string s in alqps)
                        {
                            // Only top-level quick picks are compared; the break ends the name
                            // loop once the quick pick has been added.
                            if (qp.FeatureName.CompareTo(s) == 0)
                            {
                                if (!QPCheckListBox.Items.Contains(qp.FeatureName))
                                {
                                    AddQuickPickCheckBoxToList(qp.FeatureName, true);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }//AddSelectedQPGroupQPs()

        /// <summary>
        /// populate the quick picks
        /// </summary>
        private void PopulateQPFeatureList()
        {
            // A new list on every call, so earlier entries and their checked states are dropped.
            m_QuickPickListDetails = new List<QuickPickListDetails>();
            Trace.WriteLine("Populating quick picks from the feature list which has features from the Xml file",
                System.Diagnostics.TraceEventType.Information.ToString());

            if (!props.ContainsKey(StateConstants.SELECTEDQPGROUPS))
            {
                // Single selection applies only when every quick pick is listed; with groups the
                // list box keeps its XAML setting.
                if (strQPSelectMode.Equals("false"))
                {
                    QPCheckListBox.SelectionMode = SelectionMode.Single;
                }
                AddAllQPs();
            }
            else
            {
                Trace.WriteLine("Populating the quick picks from the Selected QP Group List.",
                System.Diagnostics.TraceEventType.Information.ToString());
                SelectedQPGroups = props[StateConstants.SELECTEDQPGROUPS] as SortedList<String, ArrayList>;
                AddSelectedQPGroupQPs();
            }
            // Bound only after the list is full; a plain List raises no change events, so entries
            // added later would not appear.
            QPCheckListBox.ItemsSource = m_QuickPickListDetails;
        }//PopulateQPFeatureList()

        private void PopulateQPFeatureListDuringModify()
        {
            // Builds the list the same way as PopulateQPFeatureList; the modify path then ticks
            // entries from the installed features.
            m_QuickPickListDetails = new List<QuickPickListDetails>();
            Trace.WriteLine("Populating quick picks from the feature list which has features from the Xml file",
                System.Diagnostics.TraceEventType.Information.ToString());

            if (!props.ContainsKey(StateConstants.SELECTEDQPGROUPS))
            {
                if (strQPSelectMode.Equals("false"))
                {
                    QPCheckListBox.SelectionMode = SelectionMode.Single;
                }
                AddAllQPs();
            }
            else
            {
                Trace.WriteLine("Populating the quick picks from the Selected QP Group List.",
                System.Diagnostics.TraceEventType.Information.ToString());
                SelectedQPGroups = props[StateConstants.SELECTEDQPGROUPS] as SortedList<String, ArrayList>;
                AddSelectedQPGroupQPs();
            }
            QPCheckListBox.ItemsSource = m_QuickPickListDetails;
        }//PopulateQPFeatureListDuringModify()


        ///<summary>
        ///Check if any preselected quick pick is there
        ///</summary>
        private void CheckSelectedQuickPick()
        {
            Trace.WriteLine("Entered CheckSelectedQuickPick",
                System.Diagnostics.TraceEventType.Information.ToString());

            // Replaces SelectedQP with a new collection instead of changing the one read from
            // props, so props reflects the new choice only after Next stores it.
            this.SelectedQP = new FeatureCollection();
            foreach (QuickPickListDetails m_feature in m_QuickPickListDetails)
            {
                if (m_feature.IsSelected)
                {
                    Trace.WriteLine("adding the quickpick " + m_feature.QuickPickName + "to the feature collection",
                        System.Diagnostics.TraceEventType.Information.ToString());
                    // Only the name is filled in; QPCheckChildNodes and the "Custom" lookup use
                    // nothing else from these nodes.
                    FeatureNode fn = new FeatureNode(m_feature.QuickPickName, null, null, null, null, null, false, false, null);
                    SelectedQP.AddFeature(fn);
                }
            }

            Trace.WriteLine("Exit from CheckSelectedQuickPick",
                System.Diagnostics.TraceEventType.Information.ToString());

        }//CheckSelectedQuickPick()


        private void QuickPicksFormNext_Click(object sender, RoutedEventArgs e)
        {
            // closing the form
            this.Topmost = false;
            // Must run first, because every props entry written below depends on the rebuilt
            // SelectedQP.
            CheckSelectedQuickPick();

            //write out to the props
            props[StateConstants.QPSELECTED] = "yes";
            props[StateConstants.SELECTEDQUICKPICKS] = this.SelectedQP;
            // CUSTOMINSTALLATIONCHECK is set to "check" only when no selected quick pick is named
            // "Custom"; an existing value is left alone otherwise.
            if (this.SelectedQP.GetFeatureNode("Custom", null) == null)
            {
                props[StateConstants.CUSTOMINSTALLATIONCHECK] = "check";
            }


            {
                // Turns the chosen quick picks into per-feature install states in the shared
                // feature list.
                this.QPCheckChildNodes(FeatureNode.SelectedStates.CheckedForInstall);
            }

            // On a modify, the feature form's skip marker is removed and the installed-state
            // snapshot is handed on through props.
            if (!bDontNotShow && Helper.DoingModify(props))
            {
                if (props.Contains(StateConstants.DONTSHOWFEATUREFORM))
                {
                    props.Remove(StateConstants.DONTSHOWFEATUREFORM);
                }
                props[StateConstants.MARK_INSTALLED_FEATURES_IN_QUICKPICKSFORM] = this.OriginalInstalledFeatureList;
            }

            // Next and Back both end with a true result; the caller tells them apart by the BACK
            // key.
            DialogResult = true;
            Close();
        }//QuickPicksFormNext_Click()

        /// <summary>
        /// Helper function to build the QPInfo content
        /// </summary>
        /// <param name="fn"></param>
        private void BuildQPInfo(FeatureNode fn)
        {

            // Shows the quick pick's comment, its disallow reason, or both separated by a blank
            // line. A comment "A" with reason "B" gives "A", two line breaks, then "B". The reason
            // counts only when the node has the DisallowedPrereq state. A null node, or empty
            // text, leaves the previous description on screen.
            if (fn != null)
            {
                StringBuilder tb = new StringBuilder();
                string strReason = null;

                if (fn.ContainsFeatureState(FeatureNode.FeatureStates.DisallowedPrereq))
                {
                    if (fn.FeatureDisallowReason != null)
                    {
                        strReason = fn.FeatureDisallowReason;
                    }
                }

                if (fn.FeatureComment != null)
                {
                    if (strReason != null)
                    {
                        tb.AppendLine(fn.FeatureComment);
                        tb.AppendLine();
                    }
                    else
                    {
                        tb.Append(fn.FeatureComment);
                    }
                }

                if (strReason != null)
                {
                    // The reason is appended as plain text, so braces in the reason text are kept
                    // as they are.
                    tb.Append(strReason);
                }

                //If any messages are found in the String Builder
                //Set the Feature Text with it.
                if (tb.Length > 0)
                {
                    this.QPFeatureText.Text = tb.ToString();
                }
            }//fn!=null
        }//BuildQPInfo()

        private void QuickPicksFormBack_Click(object sender, RoutedEventArgs e)
        {
            this.Topmost = false;

            // Marks the way out for the caller; setting DialogResult then closes the dialog
            // without changing any selection.
            props[StateConstants.BACK] = "true";
            DialogResult = true;
        }//BackButton_Click()

        #region QPCheckList Item Events
        /// <summary>
        /// helper function to check if any qp is checked in the list
        /// </summary>
        /// <returns></returns>
        private bool AnyCheckedQP()
        {
            // Null, before any list exists, counts as nothing checked.
            if (m_QuickPickListDetails != null)
            {
                foreach (QuickPickListDetails m_feature in m_QuickPickListDetails)
                {
                    if (m_feature.IsSelected)
                        return true;
                }
            }
            return false;
        }//AnyCheckedQP()

        void UpdateSelectedDetails()
        {
            // Finds entries whose checked state differs from the snapshot, updates the snapshot
            // and shows that quick pick's description. The nested loop compares names across both
            // lists in full.
            foreach (QuickPickListDetails m_feature in m_QuickPickListDetails)
            {
                foreach (QuickPickInformation tempFeature in m_tempDetail)
                {
                    if (string.Compare(m_feature.QuickPickName, tempFeature.QuickPickName) == 0)
                    {
                        if (m_feature.IsSelected != tempFeature.IsSelected)
                        {
                            tempFeature.IsSelected = m_feature.IsSelected;
                            this.BuildQPInfo(QFeats.GetFeatureNode(m_feature.QuickPickName, null));
                        }

                    }

                }

            }

        }

        /// <summary>
        /// Function which handles when the checkbox is clicked for a Quick Pick
        /// and executes the logic to build the Feature List
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CheckBoxItemSelected(object sender, RoutedEventArgs e)
        {
            // The checked states are compared with the snapshot first, then the Next button is
            // re-evaluated from the current list.
            UpdateSelectedDetails();
            this.QuickPicksFormNext.IsEnabled = AnyCheckedQP();
        }//CheckBoxItemSelected()

        private void QPCheckListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string FeatureName = string.Empty;
            if (e.RemovedItems.Count > 0)
            {
                FeatureName = (e.RemovedItems[0] as QuickPickListDetails).QuickPickName;
            }

            if (e.AddedItems.Count > 0)
            {
                // When both lists hold items, the added one wins; moving from A to B removes A,
                // adds B and shows B's text.
                FeatureName = (e.AddedItems[0] as QuickPickListDetails).QuickPickName;
            }

            if (!string.IsNullOrEmpty(FeatureName))
            {
                BuildQPInfo(QFeats.GetFeatureNode(FeatureName, null));
            }

            // Next follows the checkboxes, not the highlighted row.
            this.QuickPicksFormNext.IsEnabled = AnyCheckedQP();


        }

        #endregion

        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private void QuickPicksFormViewInstallGuide_Click(object sender, RoutedEventArgs e)
        {
            // Lowered so the guide can appear above this window; the guide is looked up in the
            // folder of the XML file named in props.
            this.Topmost = false;
            string diFileNamePath = props[StateConstants.XMLFILE] as string;
            HelpFileNode.DisplayInstallGuide(System.IO.Path.GetDirectoryName(diFileNamePath),
                                        MyOpts, props);
        }

        private void QuickPicksFormCancel_Click(object sender, RoutedEventArgs e)
        {

            this.Topmost = false;
            // Cancel Button is clicked, has to click Yes for installer to close
            CancelForm TmpForm = new CancelForm(props);
            // The cancel prompt is modal; only a false result is passed on as this window's
            // result, which closes it, while true or null leaves the form open.
            var result = TmpForm.ShowDialog();
            if (result != null && !result.Value)
            {
                DialogResult = result;
            }

        }

        private void QuickPicksForm_FormClosing(object sender, CancelEventArgs e)
        {
            // Cancels the close caused by Alt+F4 and clears the flag, so later closes from code or
            // buttons proceed.
            if (this.bFormClosing)
            {
                e.Cancel = true;
                this.bFormClosing = false;
            }
        }

        private void QuickPicksForm_KeyDown(object sender, KeyEventArgs e)
        {
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey; the check
            // needs Alt alone, so Ctrl+Alt+F4 is not caught.
            if ((System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Alt) && (e.SystemKey == Key.F4))
            {
                this.bFormClosing = true;
            }
        }

    }
}
