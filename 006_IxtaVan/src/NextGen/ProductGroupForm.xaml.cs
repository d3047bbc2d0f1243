/*
 * Shows the installer's quick-pick groups as a checkable tree and writes the user's choices back
 * into a shared Hashtable of wizard state. The constructor reads options, group definitions,
 * localized strings and quick-pick features from that table. On Load the form does one of three
 * things: it leaves at once through the do-not-show flow, it passes straight through when not in
 * product-selection mode, or it builds the tree and restores earlier choices. Next stores the
 * checked items as a SortedList keyed by group name, while Back sets a back flag; both end by
 * setting DialogResult to true. Checkbox clicks and key presses recompute whether Next is enabled.
 */
#pragma warning disable 1591

namespace IxtaVan.NextGen {
    using System;
    using System.IO;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Collections;
    using System.Resources;
    using System.Collections.Generic;

    /// <summary>
    /// ProductGroupForm.xaml 的 Class
    /// </summary>
    public partial class ProductGroupForm : System.Windows.Window {
        /// <summary>
        /// Wizard state shared with the caller; the form reads its inputs here and writes BACK,
        /// DONTSHOWQPGROUPFORM and SELECTEDQPGROUPS back into it, so results reach the caller
        /// through this same object.
        /// </summary>
        private System.Collections.Hashtable props;
        /// <summary>
        /// Group definitions; the as-cast in the constructor can leave this null, which
        /// PopulateQPGroups checks for.
        /// </summary>
        private List<QPGroups> QPGrps = new List<QPGroups>();
        /// <summary>
        /// Quick-pick features searched by ShowQPGroupInfo for a leaf's comment.
        /// </summary>
        private FeatureCollection QPicks;
        /// <summary>
        /// One root node per group, bound as the tree's ItemsSource; every checked-state query
        /// walks this list.
        /// </summary>
        private List<QPNode> m_qpGroupNodes = new List<QPNode>();

        private LocalizedStrings lss;
        private CInstallOptions MyOpts;
        /// <summary>
        /// Set by Alt+F4 in KeyDown and consumed by the closing handler, which cancels exactly one
        /// close.
        /// </summary>
        private bool bFormClosing = false;
        /// <summary>
        /// Group name to list of selected quick-pick names; replaced by the stored list when
        /// restoring and rebuilt on Next.
        /// </summary>
        private SortedList<string, ArrayList> QuickPicks = new SortedList<string, ArrayList>();
        /// <summary>
        /// Decides whether the tree is shown at all; true only when PRODUCTSELECTIONTYPE equals
        /// PRODUCT_SELECTION.
        /// </summary>
        private bool ProductSelection = false;

        [System.Security.SecuritySafeCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public ProductGroupForm(Hashtable _props) {
            // Exceptions here are only traced, so the window can still be created with fields left
            // unset, and later handlers then run against them.
            try {
                this.props = _props;
                // The as-casts give null rather than throwing when a key is missing or holds
                // another type.
                this.MyOpts = (props[StateConstants.OPTIONS] as CInstallOptions);
                this.QPGrps = (props[StateConstants.QPGROUPS] as List<QPGroups>);
                this.lss = props[StateConstants.LOCALIZECLASS] as LocalizedStrings;
                this.QPicks = props[StateConstants.LISTQUICKPICKNODES] as FeatureCollection;

                string strDlgType = props[StateConstants.PRODUCTSELECTIONTYPE] as string;
                if (strDlgType != null) {
                    // A missing or different selection type leaves ProductSelection false, which
                    // makes Load pass the page through without showing the tree.
                    if (strDlgType.CompareTo(StateConstants.PRODUCT_SELECTION) == 0) {
                        ProductSelection = true;
                    }
                }
                InitializeComponent();
                // Lets a left-click anywhere on the window drag it.
                this.MouseLeftButtonDown += delegate { this.DragMove(); };
                this.Topmost = true;
            } catch (Exception ex) {
                Trace.WriteLine("Exception caught in ProductGroupForm constructor" + ex.Message + ex.StackTrace, TraceEventType.Warning.ToString());
            }
        }
        public bool? SilentCall() {
            bool? DialogResult = true;
            return DialogResult;
        }
        /// <summary>
        /// When do-not-show is set for this form's type name, an absent BACK goes back, and BACK
        /// equal to "false" goes next. Any other BACK value, such as "true", triggers neither, yet
        /// the method still returns true so Load stops.
        /// </summary>
        bool RunDoNotShowWorkFlow() {
            bool bDoNotShow = false;
            if (CommonUtil.IsDoNotShowSet(props, this.GetType().Name)) {
                if (props[StateConstants.BACK] == null) {
                    Trace.WriteLine("Exit the ProductGroupForm DoNotShowWorkFlow using Back click", TraceEventType.Information.ToString());
                    ProductGroupFormBack_Click(this, null);
                } else if (props[StateConstants.BACK] != null &&
                    props[StateConstants.BACK].ToString().CompareTo("false") == 0) {
                    // With ProductSelection true the tree is still empty here, so Next stores
                    // nothing and any earlier SELECTEDQPGROUPS entry stays as it was.
                    ProductGroupFormNext_Click(null, null);
                    Trace.WriteLine("Exit the ProductGroupForm DoNotShowWorkFlow", TraceEventType.Information.ToString());
                }
                bDoNotShow = true;
            }
            return bDoNotShow;
        }

        private void Window_ContentRendered(object sender, EventArgs e) {
            // Topmost is set during initialization and cleared once content renders, so the window
            // comes to the front at start without staying above other windows.
            this.Topmost = false;
        }

        private void Window_Initialized(object sender, EventArgs e) {
            this.Topmost = true;
        }

        private void ProductGroupForm_Load(object sender, RoutedEventArgs e) {
            this.Title = lss.LocalizedFormTitle;

            System.Diagnostics.Trace.WriteLine("Quick Pick Group Form: Loading all the Quick Pick Groups.");
            // Returning here skips building the tree, the install-guide button setup and the
            // initial focus.
            if (RunDoNotShowWorkFlow()) return;

            // DONTSHOWQPGROUPFORM works as a toggle. On the first arrival it is set and the form
            // goes Next; on the following arrival it is removed and the form goes Back, so the
            // page is passed in both directions without user input.
            if (ProductSelection == false) {
                if (props.ContainsKey(StateConstants.DONTSHOWQPGROUPFORM) == true) {
                    props.Remove(StateConstants.DONTSHOWQPGROUPFORM);
                    ProductGroupFormBack_Click(sender, e);
                } else {
                    props[StateConstants.DONTSHOWQPGROUPFORM] = "true";
                    ProductGroupFormNext_Click(sender, e);
                }
            } else if(Helper.DoingInstall(props))  {
                this.PopulateQPGroups();
                if (props.ContainsKey(StateConstants.SELECTEDQPGROUPS)) {
                    // Restores an earlier choice. If the stored value has another type, QuickPicks
                    // becomes null and MarkSelectedQPGroupsAsChecked returns false.
                    QuickPicks = props[StateConstants.SELECTEDQPGROUPS] as SortedList<string, ArrayList>;
                    // Overrides the enabled state set by PopulateQPGroups: Next is enabled when
                    // any stored group name matches a root.
                    ProductGroupFormNext.IsEnabled = MarkSelectedQPGroupsAsChecked();
                }
            }

            if (MyOpts.Contains(CInstallOptions.Options.InstallGuideButton)) {
                ProductGroupFormViewInstallGuide.Visibility = Visibility.Visible;
            } else {
                ProductGroupFormViewInstallGuide.Visibility = Visibility.Hidden;
            }

            // Select first tree view item.
            TreeViewItem item = this.QPGroupTree.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
            // ContainerFromIndex returns null when no container has been generated yet, hence the
            // check.
            if (item != null) item.Focus();
        }

        /// <summary>
        /// Builds one root per group. A group with list entries gets one child per entry, each
        /// enabled by GetFeatureEnableState; a group with an empty list is itself a leaf, and its
        /// enabled state comes from the group's own name.
        /// </summary>
        private void PopulateQPGroups() {
            if (QPGrps != null) {
                foreach (QPGroups QPGrp in QPGrps) {
                    QPNode QPGroup = new QPNode();
                    QPGroup.Name = QPGrp.QPGroupName;
                    QPGroup.Desc = QPGrp.QPGroupDescription;

                    Trace.WriteLine("Quick Pick Group Form: Add QP Group" + QPGrp.QPGroupName,
                        TraceEventType.Information.ToString());

                    ArrayList QPGrpList = QPGrp.QPGroupList;
                    if (QPGrpList.Count > 0) {
                        foreach (Object QPGrpItem in QPGrpList) {
                            Trace.WriteLine("Quick Pick Group Form: Add Quick Pick Group QP's",
                                TraceEventType.Information.ToString());
                            QPNode sQPNode = new QPNode();
                            // Entries that are not strings become children with a null name.
                            string QPGrpName = QPGrpItem as string;
                            sQPNode.Name = QPGrpName;
                            sQPNode.Parent = QPGroup;
                            sQPNode.IsEnabled = this.GetFeatureEnableState(QPGrpName);
                            QPGroup.Children.Add(sQPNode);
                        }
                    } else {
                        QPGroup.IsEnabled = this.GetFeatureEnableState(QPGroup.Name);
                    }
                    this.m_qpGroupNodes.Add(QPGroup);
                }
                this.QPGroupTree.ItemsSource = this.m_qpGroupNodes;
                // Next starts enabled only if some node is already checked.
                this.ProductGroupFormNext.IsEnabled = this.AnyCheckedQPGroup(this.m_qpGroupNodes);
            }
        }

        /// <summary>
        /// Returns false as soon as a feature lists featureName among its comma-separated QP
        /// parents while that feature is disabled and has a non-empty OwnerGuid; otherwise returns
        /// true, including when props is null. For example, featureName "G1" and a feature with
        /// QPParentList "G0,G1", IsEnabled false and an OwnerGuid give false. Names are not
        /// trimmed, so the entry " G1" in "G0, G1" does not match.
        /// </summary>
        public bool GetFeatureEnableState(string featureName) {
            bool bEnabled = true;
            bool bFound = false;
            if (props != null) {
                FeatureCollection Features = props[StateConstants.LISTFEATURENODES] as FeatureCollection;
                foreach (FeatureNode fNode in Features) {
                    bFound = false;
                    string QPParents = fNode.QPParentList.ToString();
                    string[] QPParentNames = QPParents.Split(new char[] { ',' });
                    foreach (string QPParentName in QPParentNames) {
                        if (string.Compare(QPParentName, featureName) == 0 && !fNode.IsEnabled && !string.IsNullOrEmpty(fNode.OwnerGuid)) {
                            bEnabled = false;
                            bFound = true;
                            Trace.WriteLine("Quick Pick Group:" + featureName + " is disabled because feature " + fNode.FeatureName + " is disabled",
                                TraceEventType.Information.ToString());
                            break;
                        }
                    }
                    if (bFound) {
                        break;
                    }
                }
            }
            return bEnabled;
        }

        /// <summary>
        /// A leaf is compared directly. For a node with children, the node's own name is skipped:
        /// the first child whose name matches is checked and the scan stops, and children that have
        /// their own children are searched recursively.
        /// </summary>
        private void MarkSelectedQPAsChecked(string SelectedQP, QPNode tn) {
            if (tn.Children.Count == 0) {
                // Got the child QP
                if (tn.Name.CompareTo(SelectedQP) == 0) {
                    tn.IsChecked = true;
                }
            } else {
                // Goes rescursively to each child QP Node
                foreach (QPNode QP in tn.Children) {
                    if (QP.Name.CompareTo(SelectedQP) == 0) {
                        QP.IsChecked = true;
                        break;
                    } else if (QP.Children.Count > 0) {
                        MarkSelectedQPAsChecked(SelectedQP, QP);
                    }
                }
            }
        }
        /// <summary>
        /// For each stored group, finds the root with the same name and marks each stored
        /// quick-pick under it. The result is true when at least one stored group name matched a
        /// root, even if no leaf names matched.
        /// </summary>
        private bool MarkSelectedQPGroupsAsChecked() {
            bool IsSelectionDone = false;
            if (QuickPicks == null) {
                return IsSelectionDone;
            }
            foreach (KeyValuePair<string, ArrayList> QPairs in QuickPicks) {
                foreach (QPNode sNode in m_qpGroupNodes) {
                    if (sNode.Name.CompareTo(QPairs.Key) == 0) {
                        ArrayList QPArray = QPairs.Value;
                        foreach (string sQP in QPArray) {
                            MarkSelectedQPAsChecked(sQP, sNode);
                        }
                        IsSelectionDone = true;
                        break;
                    }
                }
            }
            return IsSelectionDone;
        }

        /// <summary>
        /// Back and Next both return true from the dialog, so the caller tells them apart by the
        /// BACK flag set here.
        /// </summary>
        void ProductGroupFormBack_Click(object sender, RoutedEventArgs e) {
            Topmost = false;
            props[StateConstants.BACK] = "true";
            this.DialogResult = true;
        }

        /// <summary>
        /// A root with no children adds its own name under its own key when checked or
        /// indeterminate. Otherwise each direct child checked true is added; indeterminate children
        /// and deeper levels are not. The key must already exist, which Next ensures.
        /// </summary>
        private void GetSelectedQPGroups(QPNode tn) {
            if (tn.Children.Count == 0) {
                if ((!tn.IsChecked.HasValue) || (tn.IsChecked == true)) {
                    QuickPicks[tn.Name].Add(tn.Name);
                    Trace.WriteLine(string.Format("Quick Pick Group Form: Added {0} to the QP Group List", tn.Name),
                        TraceEventType.Information.ToString());
                }
            } else {
                foreach (QPNode QP in tn.Children) {
                    if (QP.IsChecked == true) {
                        QuickPicks[tn.Name].Add(QP.Name);
                        Trace.WriteLine(string.Format("Quick Pick Group Form: Added {0} to the QP Group List", QP.Name),
                            TraceEventType.Information.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Depth-first search that returns true at the first node whose IsChecked is exactly true.
        /// An indeterminate node does not count by itself, but its children are still searched.
        /// </summary>
        private bool AnyCheckedQPGroup(List<QPNode> Coll) {
            foreach (QPNode node in Coll) {
                if (node.IsChecked == true) {
                    return true;
                }
                if (node.Children.Count > 0) {
                    if (AnyCheckedQPGroup(node.Children) == true) {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Example: root A is indeterminate, child a1 is checked and child a2 is not, so
        /// QuickPicks["A"] becomes [a1]. Roots that are explicitly unchecked are skipped. If
        /// nothing is collected, the props entry is left as it was rather than removed.
        /// </summary>
        private void ProductGroupFormNext_Click(object sender, RoutedEventArgs e) {
            Trace.WriteLine("Quick Pick Group Form: Retrieving the selected QP Group.",
                TraceEventType.Information.ToString());
            if (ProductSelection == true) {
                // Clearing is needed because the list may still hold restored keys, and Add throws
                // on a key that is already present.
                QuickPicks.Clear();
                foreach (QPNode tn in m_qpGroupNodes) {
                    if ((tn.IsChecked != null) && (tn.IsChecked == false))
                        continue;
                    QuickPicks.Add(tn.Name, new ArrayList());
                    GetSelectedQPGroups(tn);
                }

                if (QuickPicks != null && QuickPicks.Count > 0) {
                    props[StateConstants.SELECTEDQPGROUPS] = QuickPicks;
                }
            } else {
                props.Remove(StateConstants.SELECTEDQPGROUPS);
            }
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Only a false result from the cancel dialog sets this dialog's result; true or null
        /// leaves this form open.
        /// </summary>
        void ProductGroupFormCancel_Click(object sender, RoutedEventArgs e) {
            Topmost = false;
            CancelForm cancel_form = new CancelForm(props);
            bool? Result = cancel_form.ShowDialog();
            if (Result.HasValue && !Result.Value) {
                this.DialogResult = Result;
            }
        }

        /// <summary>
        /// First looks for a root with this name and shows its description. Otherwise it treats the
        /// name as a quick pick and shows the matching feature's comment, or empty text when the
        /// comment is null. If no feature matches, the text is left unchanged.
        /// </summary>
        private void ShowQPGroupInfo(QPNode Selected) {
            object Item = Selected.Name;
            bool IsDone = false;
            foreach (QPNode QPGrp in this.m_qpGroupNodes) {
                if (QPGrp.Name == Item.ToString()) {
                    QPGroupText.Text = QPGrp.Desc;
                    IsDone = true;
                    break;
                }
            }
            if (IsDone == false) {
                FeatureNode fNode = QPicks.GetFeatureNode(Item.ToString(), null);
                if (fNode != null) {
                    if (fNode.FeatureComment != null) {
                        QPGroupText.Text = fNode.FeatureComment;
                    } else {
                        QPGroupText.Text = "";
                    }
                }
            }
        }

        /// <summary>
        /// After Alt+F4 sets bFormClosing, the pending close is cancelled and the flag cleared, so
        /// only that one close is blocked.
        /// </summary>
        private void ProductGroupForm_FormClosing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (bFormClosing) {
                e.Cancel = true;
                bFormClosing = false;
            }
        }

        private void ProductGroupForm_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            QPNode Item = (QPNode)e.NewValue;
            ShowQPGroupInfo(Item);
        }

        /// <summary>
        /// Updates the description and focus for the clicked checkbox, then recomputes whether Next
        /// is enabled.
        /// </summary>
        public void EnableorDisableNextButton(object sender, RoutedEventArgs e) {
            this.OnCheckBoxClick_SetDescriptionAndFocusOnTreeviewItem(e);
            this.ProductGroupFormNext.IsEnabled = AnyCheckedQPGroup(m_qpGroupNodes);
        }

        // Called 'EnableorDisableNextButton'
        // Purpose:
        // The normal Event called in case of Item Selection,
        // But in case of CheckBoxClick set the Label according to the Checkbox,
        // so that the Focus will be on correct Checkbox
        private void OnCheckBoxClick_SetDescriptionAndFocusOnTreeviewItem(RoutedEventArgs e) {
            // Gets the quick-pick name from the clicked checkbox's parent StackPanel by finding
            // the element named QPickName and reading its content. The temporary node carries only
            // that name to ShowQPGroupInfo.
            if (e.OriginalSource is CheckBox chkbox) {
                if (chkbox.Parent is StackPanel stkPanel) {
                    if (stkPanel.FindName("QPickName") is ContentPresenter cpTmp) {
                        string sQPName = cpTmp.Content.ToString();
                        QPNode qpNode = new QPNode();
                        qpNode.Name = cpTmp.Content.ToString();
                        this.ShowQPGroupInfo(qpNode);
                        // Find the Treview Item which should be focused
                        if (this.m_qpGroupNodes != null) {
                            foreach (Object qpItem in QPGroupTree.Items) {
                                QPNode qpgrp = qpItem as QPNode;
                                // Items with no generated container are skipped together with
                                // their subtrees. Names are compared case-insensitively; a root
                                // match takes focus and stops, and anything else is searched
                                // deeper.
                                TreeViewItem tvi = this.QPGroupTree.ItemContainerGenerator.ContainerFromItem(qpItem) as TreeViewItem;
                                if (tvi != null) {
                                    if (string.Compare(sQPName, qpgrp.Name, StringComparison.OrdinalIgnoreCase) == 0) {
                                        tvi.Focus();
                                        break;
                                    } else {
                                        SetFocusToTreeViewItem(tvi.Items, sQPName, tvi);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same matching as at the root level, applied recursively to each generated child
        /// container.
        /// </summary>
        private void SetFocusToTreeViewItem(ItemCollection itemCollection, string sQPName, TreeViewItem tvi) {
            foreach (Object qpItem in itemCollection) {
                QPNode qpgrp = qpItem as QPNode;
                TreeViewItem tvitm = tvi.ItemContainerGenerator.ContainerFromItem(qpItem) as TreeViewItem; ;
                if (tvitm != null) {
                    if (string.Compare(sQPName, qpgrp.Name, StringComparison.OrdinalIgnoreCase) == 0) {
                        tvitm.Focus();
                        break;
                    } else {
                        SetFocusToTreeViewItem(tvitm.Items, sQPName, tvitm);
                    }
                }
            }
        }

        private void ProductGroupForm_KeyDown(object sender, KeyEventArgs e) {
            // WPF reports Alt+F4 as a system key, so F4 is read from SystemKey rather than Key.
            if ((Keyboard.Modifiers == ModifierKeys.Alt) && (e.SystemKey == Key.F4)) {
                bFormClosing = true;
            }
            // Recomputed on every key press, so changes made to check states from the keyboard
            // also update Next.
            this.ProductGroupFormNext.IsEnabled = AnyCheckedQPGroup(m_qpGroupNodes);
        }

        [System.Security.SecurityCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private void ProductGroupFormViewInstallGuide_Click(object sender, RoutedEventArgs e) {
            Topmost = false;
            // The guide is looked up relative to the directory of the XML file path stored in
            // props.
            HelpFileNode.DisplayInstallGuide(Path.GetDirectoryName(props[StateConstants.XMLFILE] as String), MyOpts, props);
        }
    }
}

#pragma warning restore 1591
