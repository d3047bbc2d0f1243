/*
 * Shows the quick pick groups as a two-level check box tree, where each root is a group and its
 * children are that group's quick picks, and writes the user's choice back into the shared
 * property table. The constructor reads groups, options, localized strings and the feature
 * collection from that table. On load, the tree is built and any earlier selection stored under
 * SELECTEDQPGROUPS is checked again. Next rebuilds the group-to-quick-picks list from the checked
 * nodes and stores it, while Back sets a flag instead; both end with DialogResult true. Selecting
 * a node shows either the group description or the quick pick's feature comment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using System.Diagnostics;
using System.Resources;
using System.Collections;
using System.Security;

namespace IxtaVan.NextGen
{
    public partial class QuickPickGroupForm : Window
    {
        /// <summary>
        /// Shared state table from the caller; inputs are read from it, and BACK, QPSELECTED and
        /// SELECTEDQPGROUPS are written into it.
        /// </summary>
        private Hashtable props;
        /// <summary>
        /// Set by the key handler on Alt+F4 and consumed by the closing handler, which cancels one
        /// close and then clears it.
        /// </summary>
        private bool bFormClosing;
        private List<QPGroups> QPGrps = new List<QPGroups>();
        /// <summary>
        /// Root nodes of the tree, one per group, each holding its quick picks as children; bound
        /// as the tree's ItemsSource.
        /// </summary>
        private List<QPNode> m_qpGroupNodes = new List<QPNode>();
        private LocalizedStrings lss;
        private CInstallOptions MyOpts;
        private IxtaVan.FeatureCollection QPicks;
        /// <summary>
        /// Maps a group name to the names of its selected quick picks; SortedList keeps keys in
        /// sorted order and rejects duplicate keys.
        /// </summary>
        private SortedList<string, ArrayList> QuickPicks = new SortedList<string, ArrayList>();

        public QuickPickGroupForm()
        {
            InitializeComponent();
            this.MouseLeftButtonDown += delegate { this.DragMove(); };
            Topmost = true;
        }

        public QuickPickGroupForm(Hashtable _props)
        {
            // The "as" casts yield null when an entry is missing or of another type. Any
            // exception, including one from InitializeComponent, is only traced as a warning.
            try
            {
                props = _props;
                QPGrps = props[StateConstants.QPGROUPS] as List<QPGroups>;
                MyOpts = props[StateConstants.OPTIONS] as CInstallOptions;
                lss = props[StateConstants.LOCALIZECLASS] as LocalizedStrings;
                QPicks = props[StateConstants.LISTQUICKPICKNODES] as FeatureCollection;
                InitializeComponent();
                this.MouseLeftButtonDown += delegate { this.DragMove(); };
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Concat(@"Exception caught in QuickPickGroupForm constructor", ex.Message, ex.StackTrace), TraceEventType.Warning.ToString());
            }
        }

        /// <summary>
        /// Returns true without showing the window or reading any state.
        /// </summary>
        public bool? SilentCall()
        {
            bool? ret = new bool?(true);
            return ret;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Topmost is set at initialization and dropped after the first render, so the window
            // comes to the front once and can then be covered.
            Topmost = false;
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            this.Topmost = true;
        }

        private void QuickPickGroupForm_Load(object sender, RoutedEventArgs e)
        {
            Title = lss.LocalizedFormTitle;
            Trace.WriteLine(@"QuickPickGroupForm: Loading all the Quick Pick Groups.", TraceEventType.Information.ToString());
            // The tree is filled only when Helper.DoingInstall reports an install; otherwise it
            // stays empty and Next keeps its XAML state.
            if (Helper.DoingInstall(props))
            {
                PopulateQPGroups();
                if (props.ContainsKey(StateConstants.SELECTEDQPGROUPS))
                {
                    QuickPicks = props[StateConstants.SELECTEDQPGROUPS] as SortedList<string, ArrayList>;
                    // Next becomes enabled only if at least one stored group name matched a tree
                    // root.
                    QuickPickGroupFormNext.IsEnabled = MarkSelectedQPGroupsAsChecked();
                }
            }

            if (MyOpts.Contains(CInstallOptions.Options.InstallGuideButton))
            {
                QuickPickGroupFormViewInstallGuide.Visibility = Visibility.Visible;
            }
            else
            {
                QuickPickGroupFormViewInstallGuide.Visibility = Visibility.Hidden;
            }
            // ContainerFromIndex returns null if the first container has not been generated yet;
            // focus then stays where it is.
            TreeViewItem tvi = QPGroupTree.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
            if (tvi != null)
            {
                tvi.Focus();
            }
        }

        /// <summary>
        /// Given the selected QP and a root QPGroup node,
        /// mark the node as Checked
        /// </summary>
        private void MarkSelectedQPAsChecked(string SelectedQP, QPNode tn)
        {
            // A childless node is matched against its own name. Otherwise each child is compared
            // and the search recurses into children that have children, so every match at any
            // depth is checked. For example, with group G holding A and B and SelectedQP "A", only
            // A is checked. CompareTo returning 0 means equal under culture-sensitive comparison.
            if (tn.Children.Count == 0)
            {
                if (tn.Name.CompareTo(SelectedQP) == 0)
                {
                    tn.IsChecked = true;
                }
            }
            else
            {
                foreach (QPNode c in tn.Children)
                {
                    if (c.Name.CompareTo(SelectedQP) == 0)
                    {
                        c.IsChecked = true;

                    }
                    if (c.Children.Count > 0)
                    {
                        MarkSelectedQPAsChecked(SelectedQP, c);
                    }
                }
            }
        }

        /// <summary>
        /// For each selected group, mark the corresponding
        /// node and selected quick picks as Checked
        /// </summary>
        private bool MarkSelectedQPGroupsAsChecked()
        {
            // For each stored key, only the first root with that name is marked, because of the
            // break. The result is true if any key matched a root, even when none of its quick
            // picks matched.
            bool nextEnabled = false;
            if (QuickPicks == null)
            {
                return nextEnabled;
            }
            foreach (KeyValuePair<string, ArrayList> kvp in QuickPicks)
            {
                foreach (QPNode qp in m_qpGroupNodes)
                {
                    if (qp.Name.CompareTo(kvp.Key) == 0)
                    {
                        //now mark the selected meincs as Checked
                        foreach (string selectedQP in kvp.Value)
                        {
                            MarkSelectedQPAsChecked(selectedQP, qp);
                        }
                        nextEnabled = true;
                        break;
                    }
                }
            } //outer foreach
            return nextEnabled;
        }

        private void PopulateQPGroups()
        {
            if (QPGrps != null)
            {
                foreach (QPGroups QPG in QPGrps)
                {
                    // create a node, for this Quick Pick Group
                    QPNode QPGroupNode = new QPNode();
                    QPGroupNode.Name = QPG.QPGroupName;
                    QPGroupNode.Desc = QPG.QPGroupDescription;
                    Trace.WriteLine(@"Quick Pick Group Form: Add QP Group" + QPG.QPGroupName, TraceEventType.Information.ToString());
                    //now iterate over all its Quick Picks
                    ArrayList QPGroupMIncList = QPG.QPGroupList;
                    // A group with no quick picks becomes a childless root, which
                    // GetSelectedQPGroups then treats as a selectable item under its own name.
                    if (QPGroupMIncList.Count > 0)
                    {
                        foreach (object QPChildNode in QPGroupMIncList)
                        {
                            Trace.WriteLine(@"Quick Pick Group Form: Add Quick Pick Group QP's", TraceEventType.Information.ToString());
                            //create a node for each such quick picks
                            QPNode chNode = new QPNode();
                            // Entries that are not strings give a child with a null name.
                            string data = QPChildNode as string;
                            chNode.Name = data;
                            chNode.Parent = QPGroupNode;
                            QPGroupNode.Children.Add(chNode);
                        }
                    }
                    //now add all this as a group
                    m_qpGroupNodes.Add(QPGroupNode);
                } //foreach

                //now populate the tree..
                QPGroupTree.ItemsSource = m_qpGroupNodes;
                // Whether Next starts enabled depends on the initial IsChecked values of the new
                // nodes.
                QuickPickGroupFormNext.IsEnabled = AnyCheckedQPGroup(m_qpGroupNodes);
            }
        }

        private void QuickPickGroupFormBack_Click(object sender, EventArgs e)
        {
            Topmost = false;
            props[StateConstants.BACK] = @"true";
            if (props.ContainsKey(StateConstants.QPSELECTED))
            {
                // QPSELECTED is reset only if it already exists; it is never added here.
                props[StateConstants.QPSELECTED] = @"false";
            }
            DialogResult = true;
        }

        /// <summary>
        /// Gets the selected children from the selected Quck Pick Group and adds it to the QP Groups ArrayList
        /// </summary>
        private void GetSelectedQPGroups(QPNode tn)
        {
            // Requires that QuickPicks already has a key for tn.Name, as added by the Next
            // handler; otherwise the indexer throws. A childless group adds its own name when it
            // is checked or indeterminate. A group with children adds only the children that are
            // fully checked. For example, if G has A checked and B unchecked, QuickPicks["G"]
            // becomes [A].
            if (tn.Children.Count == 0)
            {
                if (!tn.IsChecked.HasValue || tn.IsChecked.Value)
                {
                    QuickPicks[tn.Name].Add(tn.Name);
                    Trace.WriteLine(string.Format(@"Quick Pick Group Form: Added {0} to the QP Group List", tn.Name), TraceEventType.Information.ToString());
                }
            }
            else
            {
                foreach (QPNode node in tn.Children)
                {
                    if (node.IsChecked.HasValue && node.IsChecked.Value)
                    {
                        QuickPicks[tn.Name].Add(node.Name);
                        Trace.WriteLine(string.Format(@"Quick Pick Group Form: Added {0} to the QP Group List", node.Name), TraceEventType.Information.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Return true if atleast one group is checked
        /// </summary>
        private bool AnyCheckedQPGroup(List<QPNode> Coll)
        {
            // Depth-first search that returns on the first checked node at any level. An
            // indeterminate (null) node does not count itself, but its children are still
            // searched.
            foreach (QPNode n in Coll)
            {
                if ((n.IsChecked.HasValue) && (n.IsChecked.Value))
                {
                    return true;
                }
                if ((n.Children.Count > 0) && AnyCheckedQPGroup(n.Children))
                {
                    return true;
                }
            }
            return false;
        }

        private void QuickPickGroupFormNext_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(@"Quick Pick Group Form: Retrieving the selected QP Group.", TraceEventType.Information.ToString());
            // After load this may be the same SortedList instance read from props, so clearing and
            // refilling it also changes that stored entry.
            QuickPicks.Clear();
            foreach (QPNode node in m_qpGroupNodes)
            {
                // A null IsChecked means partly checked. Such groups are included, but
                // GetSelectedQPGroups collects only their fully checked children.
                if (!node.IsChecked.HasValue || node.IsChecked.Value)
                {
                    // This group is checked or partially checked
                    QuickPicks.Add(node.Name, new ArrayList());
                    GetSelectedQPGroups(node);
                }
            }

            // The table entry is assigned only when at least one group was selected.
            if (QuickPicks != null && QuickPicks.Count > 0)
            {
                props[StateConstants.SELECTEDQPGROUPS] = QuickPicks;
            }
            // Setting DialogResult on a modal window already closes it; Close follows.
            DialogResult = true;
            Close();
        }

        private void QuickPickGroupFormCancel_Click(object sender, EventArgs e)
        {
            Topmost = false;
            // The confirmation dialog decides: only a false result is passed on and closes this
            // form, while true or null leaves it open.
            CancelForm cf = new CancelForm(props);
            bool? ret = cf.ShowDialog();
            if (ret.HasValue && !ret.Value)
            {
                DialogResult = ret;
            }
        }

        private void ShowQPGroupInfo(QPNode Selected)
        {
            QPGroupText.Text = "";
            object nodename = Selected.Name;
            bool descSet = false;
            // if this is a QP Group, show the info from the xml file.

            foreach (QPNode node in m_qpGroupNodes)
            {
                // Names are first looked up among the groups, so a quick pick with the same name
                // as a group shows that group's description. A group without a description leaves
                // the text blank.
                if (node.Name == nodename.ToString())
                {
                    if (!string.IsNullOrEmpty(node.Desc))
                    {
                        QPGroupText.Text = node.Desc;
                    }
                    descSet = true;
                    break;
                }
            }

            if (!descSet) // this is an individual quick pick
            {
                // get the MInc desc..
                FeatureNode mi = QPicks.GetFeatureNode(nodename.ToString(), null);
                // Otherwise the name is treated as a quick pick, and its comment comes from the
                // feature collection when one is found.
                if (mi != null && mi.FeatureComment != null)
                {
                    QPGroupText.Text = mi.FeatureComment;
                }
            }
        }

        private void QuickPickGroupForm_FormClosing(object sender, CancelEventArgs e)
        {
            // Cancels only the close that follows an Alt+F4 press, then resets the flag so later
            // closes go ahead.
            if (bFormClosing)
            {
                e.Cancel = true;
                bFormClosing = false;
            }
        }

        private void QuickPickGroupForm_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            QPNode Selected = (QPNode)e.NewValue;
            ShowQPGroupInfo(Selected);
        }

        public void EnableorDisableNextButton(object sender, RoutedEventArgs e)
        {
            // Recomputes Next from the whole tree, so it is enabled exactly when some node at any
            // depth is fully checked.
            QuickPickGroupFormNext.IsEnabled = AnyCheckedQPGroup(m_qpGroupNodes);
        }

        private void QuickPickGroupForm_KeyDown(object sender, KeyEventArgs e)
        {
            // With Alt held, F4 arrives as a system key, so e.SystemKey is tested. Modifiers must
            // be exactly Alt, so Ctrl+Alt+F4 does not match.
            if ((Keyboard.Modifiers == ModifierKeys.Alt) && (e.SystemKey == Key.F4))
            {
                bFormClosing = true;
            }
        }

        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private void QuickPickGroupFormViewInstallGuide_Click(object sender, RoutedEventArgs e)
        {
            Topmost = false;
            // The guide is looked up from the directory that contains the file path stored under
            // XMLFILE.
            HelpFileNode.DisplayInstallGuide((Path.GetDirectoryName(props[StateConstants.XMLFILE] as string)), MyOpts, props);
        }
    }
}
