/*
 * Shows the maintenance page for an installed product and turns the user's choice of remove,
 * repair or modify into an install action in the shared state table, which the caller reads after
 * the dialog closes. The same Hashtable is held as both props and somedata and is handed on to the
 * confirmation, cancel and repair helpers, so they all read and write one state. Remove and repair
 * hide this window, run a confirmation dialog or the repair, and then call ShowDialog on it again.
 * The Activated handler then reads the bUninstall, bRepair or bRepairCanceled flags and sets
 * DialogResult, and bDialogResultSet keeps it from being set twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Windows.Threading;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Security.Permissions;

namespace IxtaVan.NextGen
{
    /// <summary>
    /// Interaction logic for AddRemovePrograms.xaml
    /// </summary>
    public partial class AddRemovePrograms : Window
    {
        /// <summary>
        /// props and somedata refer to the same state table once the state constructor has run.
        /// </summary>
        Hashtable props;
        CInstallOptions MyOpts;
        Hashtable somedata;
        /// <summary>
        /// Set on load from CommonUtil.IsDoNotShowSet; when true, the remove and repair paths skip
        /// their confirmation dialogs.
        /// </summary>
        bool bDonotShow;
        LocalizedStrings lss;
        /// <summary>
        /// Set by Alt+F4 so the Closing handler cancels that one close attempt.
        /// </summary>
        bool bFormClosing;
        /// <summary>
        /// bUninstall, bRepair and bRepairCanceled carry the outcome of the hidden confirmation or
        /// repair step into AddRemovePrograms_FormActivated when the window is shown again.
        /// </summary>
        bool bUninstall;
        bool bRepair;
        bool bRepairCanceled;
        /// <summary>
        /// Stops DialogResult from being assigned a second time by the Activated handler or the end
        /// of the Next handler.
        /// </summary>
        bool bDialogResultSet;
        /// <summary>
        /// Feature nodes from the state table; their selection is reset before a confirmed repair.
        /// </summary>
        FeatureCollection Feats;


        #region Private Helper Functions
        /// <summary>
        /// Collects the guid attribute of every product element under the products elements of the
        /// mainproduct root in the state's XML document, in document order. Child element names are
        /// matched in any case, and the list is empty when there is no mainproduct root. Each
        /// product element needs a guid attribute, because its value is read without a check.
        /// </summary>
        private List<string> GetMsiGuids()
        {
            List<string> MsiGuids = new List<string>();

            XmlDocument xdoc = somedata[StateConstants.XMLDOCUMENT] as XmlDocument;

            // A bare name selected from the document matches only the document element, and this
            // match is case-sensitive, unlike the checks below.
            XmlNode xn = xdoc.SelectSingleNode("mainproduct");
            if (xn != null)
            {
                foreach (XmlNode xn1 in xn.ChildNodes)
                {
                    if (xn1.Name.ToLower() == "products")
                    {
                        XmlNodeList proprows = xn1.ChildNodes;
                        foreach (XmlNode xn2 in proprows)
                        {
                            if (xn2.Name.ToLower() == "product")
                            {
                                string s = null;
                                XmlAttributeCollection xac = xn2.Attributes;
                                XmlNode nameNode = xac.GetNamedItem("guid");
                                s = nameNode.Value.ToString();
                                MsiGuids.Add(s);
                            }
                        }
                    }
                }
            }
            return MsiGuids;
        }

        #endregion

        /// <summary>
        /// Builds the window with no state table, so props, somedata, the options and the flags
        /// stay unset.
        /// </summary>
        public AddRemovePrograms()
        {
            InitializeComponent();
            // Dragging with the left mouse button anywhere on the window moves it.
            this.MouseLeftButtonDown += (sender, args) => this.DragMove();
        }
        /// <summary>
        /// Reads the install options, feature list and localized strings from the shared state
        /// table before building the controls. Any exception during this setup is written to the
        /// trace as a warning rather than passed to the caller.
        /// </summary>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public AddRemovePrograms(Hashtable Props)
        {
            try
            {
                if (Props != null)
                {
                    props = Props;
                    somedata = Props;
                }
                MyOpts = props[StateConstants.OPTIONS] as CInstallOptions;
                Feats = props[StateConstants.LISTFEATURENODES] as FeatureCollection;

                InitializeComponent();
                this.MouseLeftButtonDown += (sender, args) => this.DragMove();
                lss = somedata[StateConstants.LOCALIZECLASS] as LocalizedStrings;
                Title = lss.LocalizedFormTitle;

                bUninstall = false;
              
                // The uninstall text names the component product when a component guid is present
                // and differs from the main product guid; otherwise, including when no component
                // guid is set, it names the main product.
                if (props[StateConstants.COMPONENTPRODUCTGUID] != null && props[StateConstants.COMPONENTPRODUCTGUID].ToString() != props[StateConstants.MAINPRODUCTGUID].ToString())
                {
                    ARPUninstallText.Text = ARPUninstallText.Text + somedata[StateConstants.COMPONENTPRODUCTNAME];
                }
                else
                {
                    ARPUninstallText.Text = ARPUninstallText.Text + somedata[StateConstants.MAINPRODUCTNAME];
                }

    
                
            }
            catch (Exception  exc)
            {
                System.Diagnostics.Trace.WriteLine("Exception caught in AddRemovePrograms constructor. Exception -" + exc.Message + " stack trace is " + exc.StackTrace, System.Diagnostics.TraceEventType.Warning.ToString());
            }

        }
        
        /// <summary>
        /// Topmost is set on initialization and cleared once content is rendered, which brings the
        /// window to the front at startup without keeping it above other windows.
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
        /// CancelForm returns false when the user chooses to exit, and this page then closes with
        /// DialogResult false; resuming leaves the page open.
        /// </summary>
        private void AddRemoveProgramsCancel_Click(object sender, System.EventArgs e)
        {
            CancelForm cf = new CancelForm(props);

            double hTop = (this.ActualHeight - cf.ActualHeight) / 2;
            cf.Top = this.Top + hTop;
            cf.Left = this.Left + hTop;

            if (cf.ShowDialog() == false)
            {
                this.DialogResult = false;
                this.Close();
            }

        }
        /// <summary>
        /// Remove and repair may hide this window and call ShowDialog on it again, which returns
        /// only when the re-shown window closes; the Activated handler then chooses the
        /// DialogResult from the flags set here. Modify closes at once with true.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        private void AddRemoveProgramsNext_Click(object sender, System.EventArgs e)
        {
          
            if (ARPRemoveRadioButton.IsChecked == true)
            {
                // The uninstall action is written before any confirmation, so it is already in the
                // state table if the user backs out.
                somedata[StateConstants.INSTALLACTION] = StateConstants.InstallActions.DoingUninstall;
                if (bDonotShow)
                {
                    // With confirmation suppressed, setting DialogResult closes the page and hands
                    // the uninstall action to the caller.
                    this.DialogResult = true;
                }
                else
                {
                    ConfirmUninstall cu = new ConfirmUninstall(somedata);
                    this.Hide();
                    cu.ShowDialog();
                    if (cu.DialogResult == true)
                    {
                        // Going back from the confirmation leaves bUninstall false, so the
                        // re-shown page waits for another choice instead of closing.
                        if (cu.isbackclicked == false)
                        {
                            bUninstall = true;
                        }
                        ShowDialog();                        
                    }
                }
            }
            else if (ARPRepairRadioButton.IsChecked == true)
            {
                if (bDonotShow)
                {
                    List<string> MsiGuids;
                    RepairMsiFiles rmsi;
                    // ProcessRepair picks the MSI guids and records the repair action. Repair's
                    // return value is kept as the canceled flag, so false sets bRepair and true
                    // marks a canceled repair.
                    ProcessRepair(out MsiGuids, out rmsi);
                    this.Hide();
                    bRepairCanceled = rmsi.Repair(MsiGuids);
                    if (bRepairCanceled == false)
                    {
                        bRepair = true;
                    }                    
                    // Showing the window again fires Activated, which closes it with true after a
                    // repair or false after a cancel.
                    ShowDialog();
                }
                else
                {
                    ConfirmRepair cr = new ConfirmRepair(somedata);                    
                    this.Hide();
                    cr.ShowDialog();
                    if (cr.DialogResult == true)
                    {
                        //if user selects back then need to get back into the ARP page
                        if (cr.isbackclicked == true)
                        {
                            ShowDialog();
                        }
                        else
                        {
                            Trace.WriteLine("Setting all features selected state to NotSet in AddRemovePrograms Next Click", TraceEventType.Information.ToString());
                            foreach (FeatureNode fn in Feats)
                            {
                                fn.SelectedState = FeatureNode.SelectedStates.NotSet;
                            }

                            List<string> MsiGuids;
                            RepairMsiFiles rmsi;
                            ProcessRepair(out MsiGuids, out rmsi);
                            this.Hide();
                            bRepairCanceled = rmsi.Repair(MsiGuids);
                            if (bRepairCanceled == false)
                            {
                                bRepair = true;
                            }
                            ShowDialog();
                        }
                    }
                }


            }
            else if (ARPModifyRadioButton.IsChecked == true)
            {
                // The caller reads DoingModify from the state after this dialog closes with true.
                somedata[StateConstants.INSTALLACTION] = StateConstants.InstallActions.DoingModify;
                this.DialogResult = true;
            }

            // Runs after any nested ShowDialog has returned; if the repair was canceled and
            // Activated has not already set a result, the page closes with false here.
            if (bRepairCanceled == true && bDialogResultSet == false)
            {
                this.DialogResult = false;
                this.bDialogResultSet = true;
            }

        }
        /// <summary>
        /// Records the repair action in the state and chooses which MSI packages to repair. When
        /// ISCORESW is present and not "no" in any case, the guids are keys of COMPONENTMSIGUIDS:
        /// for a component product that differs from the main product, only the keys whose value
        /// equals that component's guid, otherwise every key. For example, with entries A:P1, B:P2,
        /// C:P1 and component P1 different from the main product, the list is A then C. Otherwise
        /// the guids come from the product elements of the XML document.
        /// </summary>
        private void ProcessRepair(out List<string> MsiGuids, out RepairMsiFiles rmsi )
        {
            MsiGuids = new List<string>();
            rmsi = new RepairMsiFiles(somedata);
           

            somedata[StateConstants.INSTALLACTION] = StateConstants.InstallActions.DoingRepair;
            //Do repair


            if (somedata[StateConstants.ISCORESW] != null && somedata[StateConstants.ISCORESW].ToString().ToLower() != "no")
            {
                string key = "";
                string ss1 = somedata[StateConstants.COMPONENTPRODUCTGUID] as string;
                SortedList<string, string> ssl = new SortedList<string, string>();
                ssl = somedata[StateConstants.COMPONENTMSIGUIDS] as SortedList<string, string>;

                if (ss1 != null && ss1.ToString() != somedata[StateConstants.MAINPRODUCTGUID].ToString())
                {
                    foreach (KeyValuePair<string, string> kp in ssl)
                    {
                        if (kp.Value.CompareTo(ss1) == 0)
                        {
                            key = kp.Key;
                            MsiGuids.Add(key);
                        }
                    }
                }
                else
                {
                    foreach (KeyValuePair<string, string> kp in ssl)
                    {
                        key = kp.Key;
                        MsiGuids.Add(key);
                    }
                }
            }
            else
            {
                MsiGuids = GetMsiGuids();

            }
        }
        /// <summary>
        /// Topmost is cleared first so the install guide, opened from the folder of the setup XML
        /// file, can appear above this window.
        /// </summary>
        private void AddRemoveProgramsViewInstallGuide_Click(object sender, RoutedEventArgs e)
        {
            this.Topmost = false;
            HelpFileNode.DisplayInstallGuide(Path.GetDirectoryName(props[StateConstants.XMLFILE] as string), MyOpts, props);
        }

        /// <summary>
        /// Shows the install guide button only when the install options include InstallGuideButton,
        /// and reads whether the confirmation dialogs are suppressed for this window type.
        /// </summary>
        private void AddRemovePrograms_Load(object sender, RoutedEventArgs e)
        {
           

            this.Topmost = true;
            if (MyOpts != null && MyOpts.Contains(CInstallOptions.Options.InstallGuideButton))
            {
                AddRemoveProgramsViewInstallGuide.Visibility = System.Windows.Visibility.Visible;               
            }
            else
            {
                AddRemoveProgramsViewInstallGuide.Visibility = System.Windows.Visibility.Hidden;
            }


            bDonotShow = CommonUtil.IsDoNotShowSet(props, this.GetType().Name);

            // Restoring, activating and focusing are queued at Background priority, so they run
            // after the work already waiting on the dispatcher.
            Application.Current.Dispatcher.BeginInvoke(
                    DispatcherPriority.Background,
                    new Action(() =>
                    {
                        this.WindowState = WindowState.Normal;
                        this.Activate();
                        this.Focus();
                    }));
        }



        
        /// <summary>
        /// Alt+F4 only marks the next close attempt, and AddRemovePrograms_FormClosing cancels that
        /// attempt and clears the mark, so the shortcut does not close the page. Other closes, such
        /// as setting DialogResult, go through because the mark is unset.
        /// </summary>
        private void AddRemovePrograms_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
            {
                this.bFormClosing = true;
            }
        }

        private void AddRemovePrograms_FormClosing(object sender, CancelEventArgs e)
        {
            if (bFormClosing)
            {
                e.Cancel = true;
                bFormClosing = false;
            }
        }

        /// <summary>
        /// Next is enabled whenever a radio button's visibility changes, and nothing here disables
        /// it again.
        /// </summary>
        private void ARPRadioButton_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AddRemoveProgramsNext.IsEnabled = true;
        }

        /// <summary>
        /// Runs each time the window is activated, including when the Next handler shows it again
        /// after a hidden step. Once a result is set it does nothing; a finished uninstall or
        /// repair closes with true, and a canceled repair closes with false.
        /// </summary>
        private void AddRemovePrograms_FormActivated(object sender, System.EventArgs e)
        {
            if (bDialogResultSet) return;

            if (bUninstall || bRepair)
            {
                bDialogResultSet = true;
                this.DialogResult = true;
                return;
            }
            if (bRepairCanceled)
            {
                bDialogResultSet = true;
                this.DialogResult = false;
                Close();
            }
        }

    }
}
