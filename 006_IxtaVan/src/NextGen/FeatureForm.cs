using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;

namespace IxtaVan.NextGen
{
    /// <summary>
    /// The feature selection page, hosted by MultiDirFeatureForm (which owns the window). It shows
    /// LISTFEATURENODES as a check-box tree and, on Next or in a silent run, stores the choice:
    /// FEATURENODESADDED / FEATURENODESREMOVED (the nodes as they stood before the choice) and
    /// FEATURESADDEDPERMSI / FEATURESREMOVEDPERMSI (feature names per product code).
    /// </summary>
    public class FeatureForm
    {
        private Hashtable props;
        private FeatureCollection Feats;
        private FeatureNode selectedNode;

        public bool bDialogResultSet;
        public bool? bDialogResult;
        public bool returnedFromFeatureForm;
        public string m_TempProgramFiles;
        public bool bNextButtonEnableorDisable;
        public bool bFormClosing;
        public FeatureCollection OriginalInstalledFeatureList;

        /// <summary>Silent: comma separated features (Feature or Parent.Feature) to install, or ALL.</summary>
        public string SFeatureList { get; set; }

        /// <summary>Silent: comma separated features (Feature or Parent.Feature) not to install.</summary>
        public string SExcludeFeatureList { get; set; }

        /// <summary>Silent: the main install folder.</summary>
        public string SInstallDir
        {
            set { m_TempProgramFiles = value; }
        }

        /// <summary>Silent: a registry value ("HKEY_...\key\value") holding the main install folder.</summary>
        public string SRegInstallDir
        {
            set
            {
                int ix = value.LastIndexOf('\\');
                string dir = ix > 0 ? Registry.GetValue(value.Substring(0, ix), value.Substring(ix + 1), null) as string : null;
                if (!string.IsNullOrEmpty(dir))
                    m_TempProgramFiles = dir;
            }
        }

        public FeatureForm(Hashtable _props)
        {
            props = _props;
            // As on the quick pick verify page: costs, titles and required features are complete
            // before the page reads them.
            CollectFeatureData collectFeatureData = props[StateConstants.FEATUREDATACOLLECTOR] as CollectFeatureData;
            if (collectFeatureData.NeedToWait)
                collectFeatureData.EndCollectingMsiFeatureData();
            Feats = props[StateConstants.LISTFEATURENODES] as FeatureCollection;
            m_TempProgramFiles = props[StateConstants.MAININSTALLFOLDER] as string;
            if (string.IsNullOrEmpty(m_TempProgramFiles))
                m_TempProgramFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            OriginalInstalledFeatureList = props[StateConstants.MARK_INSTALLED_FEATURES_IN_QUICKPICKSFORM] as FeatureCollection;
            if (OriginalInstalledFeatureList == null)
                OriginalInstalledFeatureList = MarkInstalledFeatures();

            // With DoNotShow set for the hosting page the preset choice is kept and the page is
            // skipped, unless a Back during modify asked for it again (DONTSHOWFEATUREFORM true).
            if (CommonUtil.IsDoNotShowSet(props, StateConstants.MULTIDIR_FEATUREFORM) && !(props[StateConstants.DONTSHOWFEATUREFORM] is bool && (bool)props[StateConstants.DONTSHOWFEATUREFORM]))
            {
                InitialiseSelection();
                StoreSelection();
                props[StateConstants.SKIPTHISFORM] = 1;
            }
        }

        /// <summary>
        /// Snapshot of the feature nodes with their installed state (CheckedForInstall when the
        /// feature is installed locally or from source).
        /// </summary>
        private FeatureCollection MarkInstalledFeatures()
        {
            FeatureCollection original = new FeatureCollection();
            foreach (FeatureNode fn in Feats)
            {
                if (fn.MSIProdGuid == null)
                    continue;
                FeatureNode copy = ((ICloneable)fn).Clone() as FeatureNode;
                QUAVIRA.MSI.InstallState st = MsiForInstall.IsFeatureInstalled(fn.MSIProdGuid, fn.FeatureName);
                copy.SelectedState = (st == QUAVIRA.MSI.InstallState.Local || st == QUAVIRA.MSI.InstallState.Source)
                    ? FeatureNode.SelectedStates.CheckedForInstall : FeatureNode.SelectedStates.NotCheckedForInstall;
                original.AddFeature(copy);
            }
            return original;
        }

        /// <summary>
        /// Start selection: during modify the installed features; otherwise what an earlier page
        /// chose, else the feature's default check state. Disallowed features stay off.
        /// </summary>
        private void InitialiseSelection()
        {
            foreach (FeatureNode fn in Feats)
            {
                if (Helper.DoingModify(props))
                {
                    FeatureNode orig = OriginalInstalledFeatureList[fn];
                    if (orig != null)
                        fn.SelectedState = orig.SelectedState;
                }
                else if (fn.SelectedState == FeatureNode.SelectedStates.NotSet)
                {
                    fn.SelectedState = fn.FeatureDefaultCheckState == FeatureNode.DefaultCheckState.NotCheckedByDefault
                        ? FeatureNode.SelectedStates.NotCheckedForInstall : FeatureNode.SelectedStates.CheckedForInstall;
                }
                if (fn.ContainsFeatureState(FeatureNode.FeatureStates.DisallowedPrereq))
                    fn.SelectedState = FeatureNode.SelectedStates.NotCheckedForInstall;
            }
        }

        public FeatureCollection CollectFeatureListToInstall(FeatureCollection roll)
        {
            FeatureCollection toInstall = new FeatureCollection();
            foreach (FeatureNode fn in roll)
            {
                if (fn.SelectedState == FeatureNode.SelectedStates.CheckedForInstall || fn.SelectedState == FeatureNode.SelectedStates.GreyChecked)
                    toInstall.AddFeature(fn);
            }
            return toInstall;
        }

        /// <summary>
        /// The product features whose choice differs from the original state (null without an
        /// original list).
        /// </summary>
        public FeatureCollection CompareFeatureChanges(FeatureCollection original, FeatureCollection toInstall)
        {
            if (original == null)
                return null;
            FeatureCollection diff = new FeatureCollection();
            foreach (FeatureNode fn in Feats)
            {
                FeatureNode orig = original[fn];
                if (orig == null)
                    continue;
                bool was = orig.SelectedState == FeatureNode.SelectedStates.CheckedForInstall;
                if (was != toInstall.ContainsKey(fn))
                    diff.AddFeature(fn);
            }
            return diff;
        }

        /// <summary>
        /// Stores the choice in the state table for the steps that follow.
        /// </summary>
        private void StoreSelection()
        {
            FeatureCollection toInstall = CollectFeatureListToInstall(Feats);
            FeatureCollection added = new FeatureCollection();
            FeatureCollection removed = new FeatureCollection();
            SortedList<string, ArrayList> addedPerMsi = new SortedList<string, ArrayList>(StringComparer.OrdinalIgnoreCase);
            SortedList<string, ArrayList> removedPerMsi = new SortedList<string, ArrayList>(StringComparer.OrdinalIgnoreCase);
            FeatureCollection changed = Helper.DoingModify(props) ? CompareFeatureChanges(OriginalInstalledFeatureList, toInstall) : toInstall;
            foreach (FeatureNode fn in changed)
            {
                if (fn.MSIProdGuid == null)
                    continue;
                bool add = toInstall.ContainsKey(fn);
                FeatureNode before = OriginalInstalledFeatureList[fn] ?? fn;
                (add ? added : removed).AddFeature(before);
                SortedList<string, ArrayList> perMsi = add ? addedPerMsi : removedPerMsi;
                if (!perMsi.ContainsKey(fn.MSIProdGuid))
                    perMsi.Add(fn.MSIProdGuid, new ArrayList());
                perMsi[fn.MSIProdGuid].Add(fn.FeatureName);
            }
            props[StateConstants.FEATURENODESADDED] = added;
            props[StateConstants.FEATURENODESREMOVED] = removed;
            props[StateConstants.FEATURESADDEDPERMSI] = addedPerMsi;
            props[StateConstants.FEATURESREMOVEDPERMSI] = removedPerMsi;
            props[StateConstants.MAININSTALLFOLDER] = m_TempProgramFiles;
        }

        /// <summary>
        /// Silent run: the preset choice, narrowed by SFeatureList and SExcludeFeatureList.
        /// </summary>
        public bool? SilentCall()
        {
            InitialiseSelection();
            List<string> include = Split(SFeatureList);
            List<string> exclude = Split(SExcludeFeatureList);
            foreach (FeatureNode fn in Feats)
            {
                if (include.Count > 0 && !include.Contains("ALL"))
                    fn.SelectedState = Listed(include, fn) ? FeatureNode.SelectedStates.CheckedForInstall : FeatureNode.SelectedStates.NotCheckedForInstall;
                else if (include.Contains("ALL"))
                    fn.SelectedState = FeatureNode.SelectedStates.CheckedForInstall;
                if (Listed(exclude, fn) || fn.ContainsFeatureState(FeatureNode.FeatureStates.DisallowedPrereq))
                    fn.SelectedState = FeatureNode.SelectedStates.NotCheckedForInstall;
            }
            StoreSelection();
            return true;
        }

        /// <summary>
        /// True when the list names the feature alone or as Parent.Feature (the form
        /// CheckInstalledProducts reads from FeatureForm.SFeatureList).
        /// </summary>
        private static bool Listed(List<string> names, FeatureNode fn)
        {
            return names.Contains(fn.FeatureName.ToUpperInvariant()) || names.Contains((fn.FeatureParent + "." + fn.FeatureName).ToUpperInvariant());
        }

        private static List<string> Split(string list)
        {
            List<string> names = new List<string>();
            if (!string.IsNullOrEmpty(list))
            {
                foreach (string s in list.Split(','))
                {
                    if (s.Trim().Length > 0)
                        names.Add(s.Trim().ToUpperInvariant());
                }
            }
            return names;
        }

        public void FeatureForm_Load_Worker(object sender, RoutedEventArgs e, TreeView tree, Window w)
        {
            InitialiseSelection();
            List<FeatureNode> roots = new List<FeatureNode>();
            foreach (FeatureNode fn in Feats)
            {
                if (fn.ContainsFeatureState(FeatureNode.FeatureStates.HiddenInUI))
                    continue;
                FeatureNode parent = string.IsNullOrEmpty(fn.FeatureParent) ? null : Feats[fn.FeatureParent, fn.MSIProdGuid];
                if (parent != null)
                    parent.Children.Add(fn);
                else
                    roots.Add(fn);
            }
            foreach (FeatureNode root in roots)
                root.Initialize();
            foreach (FeatureNode fn in Feats)
            {
                if (fn.Children.Count == 0)
                    fn.IsChecked = fn.SelectedState == FeatureNode.SelectedStates.CheckedForInstall;
                if (fn.ContainsFeatureState(FeatureNode.FeatureStates.DisallowedPrereq))
                    fn.IsEnabled = false;
            }

            FrameworkElementFactory check = new FrameworkElementFactory(typeof(CheckBox));
            check.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsChecked") { Mode = BindingMode.TwoWay });
            check.SetBinding(CheckBox.IsEnabledProperty, new Binding("IsEnabled"));
            check.SetBinding(CheckBox.ContentProperty, new Binding("Name"));
            check.SetValue(CheckBox.StyleProperty, w.TryFindResource("FeatureCheckBoxStyle"));
            HierarchicalDataTemplate template = new HierarchicalDataTemplate(typeof(FeatureNode));
            template.ItemsSource = new Binding("Children");
            template.VisualTree = check;
            tree.ItemTemplate = template;
            tree.ItemsSource = roots;
            EnableorDisableNextButton(sender, e);
        }

        public void EnableorDisableNextButton(object sender, RoutedEventArgs e)
        {
            // A modify may also only remove features; an install needs one chosen feature.
            bNextButtonEnableorDisable = Helper.DoingModify(props) || CollectFeatureListToInstall(Feats).Count > 0;
        }

        public void FeatureForm_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            selectedNode = e.NewValue as FeatureNode;
        }

        public string GetFeatureText()
        {
            return selectedNode == null ? string.Empty : selectedNode.FeatureDescription;
        }

        public string GetFeatureCostText()
        {
            // Bytes shown in whole KB of 1000, as on the quick pick verify page.
            return selectedNode == null ? string.Empty : Properties.Resources.IDS_QPVIF_FeatureCostMessage + (selectedNode.Cost / 1000).ToString() + Properties.Resources.IDS_QPVIF_KB;
        }

        public Visibility GetFeatureCostTextVisibility()
        {
            return (selectedNode != null && selectedNode.Cost > 0) ? Visibility.Visible : Visibility.Hidden;
        }

        public Visibility GetViewInstallGuideVisibility()
        {
            CInstallOptions opts = props[StateConstants.OPTIONS] as CInstallOptions;
            return (opts != null && opts.Contains(CInstallOptions.Options.InstallGuideButton)) ? Visibility.Visible : Visibility.Hidden;
        }

        public Visibility GetFeatureFormBackVisibility()
        {
            return Visibility.Visible;
        }

        public void FeatureFormViewInstallGuide_Click(object sender, RoutedEventArgs e)
        {
            HelpFileNode.DisplayInstallGuide(Path.GetDirectoryName(props[StateConstants.XMLFILE] as string), props[StateConstants.OPTIONS] as CInstallOptions, props);
        }

        public void ProcessFeatureForm_BackClick(Window w)
        {
            props[StateConstants.BACK] = "true";
            bDialogResultSet = false;
            bDialogResult = true;
        }

        public void ProcessfeatureForm_NextClick(Window w)
        {
            returnedFromFeatureForm = false;
            bDialogResultSet = false;
            if (!Helper.DoingModify(props))
            {
                StoreSelection();
                bDialogResult = true;
                return;
            }

            // Modify: nothing changed keeps the page; otherwise the change is confirmed first.
            FeatureCollection toInstall = CollectFeatureListToInstall(Feats);
            FeatureCollection diff = CompareFeatureChanges(OriginalInstalledFeatureList, toInstall);
            if (diff == null || diff.Count == 0)
            {
                NoFeaturesChangedMaint nf = new NoFeaturesChangedMaint(props);
                nf.NoFeatureSelected = toInstall.Count == 0;
                nf.ShowDialog();
                returnedFromFeatureForm = true;
                return;
            }
            StoreSelection();
            ConfirmFeatureChange cfc = new ConfirmFeatureChange(props, props[StateConstants.FEATURENODESADDED] as FeatureCollection, props[StateConstants.FEATURENODESREMOVED] as FeatureCollection);
            bool? confirmed = cfc.ShowDialog();
            if (confirmed == true || cfc.ExitSetup)
            {
                bDialogResultSet = true;
                w.DialogResult = confirmed == true;
            }
            else
            {
                returnedFromFeatureForm = true;
            }
        }

        public void ProcessFeatureForm_CancelClick(Window w)
        {
            // CancelForm answers false when the user confirms leaving setup.
            CancelForm cf = new CancelForm(props);
            if (cf.ShowDialog() == false)
            {
                bDialogResultSet = true;
                w.DialogResult = false;
            }
        }

        public void FeatureForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
                bFormClosing = true;
        }

        public void FeatureForm_FormClosing(object sender, CancelEventArgs e)
        {
            // Alt+F4 is refused once; the host sees the flag cleared and closes normally after.
            if (bFormClosing)
            {
                e.Cancel = true;
                bFormClosing = false;
            }
        }
    }
}
