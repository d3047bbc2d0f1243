/*
 * Shows a license agreement from an XPS file as a step of an installer wizard and reports the
 * user's choice back through the window's dialog result. The constructor reads the shared settings
 * hashtable, resolves the license file against the directory of the setup XML file and loads it
 * into the viewer. The accept choice is kept in a static field, so a later instance restores the
 * radio buttons through StateToButton. Next, Back and Cancel each end the dialog in a different
 * way, and Back also writes a flag into the same hashtable for the caller to read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Xps.Packaging;

namespace IxtaVan.NextGen
{
    /// <summary>
    /// Interaction logic for LicenseForm.xaml
    /// </summary>
    public partial class LicenseForm
    {
        #region Private members

        private enum LicenseState
        {
            Unknown,
            Accepted,
            NotAccepted
        }

        #endregion

        /// <summary>
        /// Both props and parmlist hold the same hashtable passed to the constructor, so a key
        /// written through one can be read through the other.
        /// </summary>
        private Hashtable props;
        private CInstallOptions MyOpts;
        private Hashtable parmlist;
        /// <summary>
        /// License
        /// </summary>
        public String LICENSEFILE_PATH
        {
            get
            {
                return m_LicenseFilePath;
            }
            set
            {
                m_LicenseFilePath = value;
            }
        }

        /// <summary>
        /// Relative to the setup XML file's directory; GetLicenseFilePath uses it when the
        /// hashtable gives no usable path.
        /// </summary>
        private string m_LicenseFilePath = @"External\Branding\license.xps";
        private Dictionary<string, string> m_productsSeclected = new Dictionary<string, string>();

        /// <summary>
        /// Static, so the choice is shared by every instance in the process and survives closing
        /// and reopening the form.
        /// </summary>
        private static LicenseState LicenseValue = LicenseState.Unknown;
        private bool bFormClosing = false;

        private LocalizedStrings lss;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LicenseForm()
        {
            this.InitializeComponent();
            // DragMove lets the borderless window be moved by pressing the left mouse button
            // anywhere on it.
            this.MouseLeftButtonDown += (delegate { this.DragMove(); });
        }
        public LicenseForm(Hashtable _props)
        {
            try
            {
                props = _props;

                if (IxtaVan.Helper.DoingRepair(_props) ||
                    IxtaVan.Helper.DoingUnInstall(_props))
                {
                    // On repair or uninstall the form only marks itself to be skipped and returns
                    // before InitializeComponent, so its controls are never built.
                    props[StateConstants.SKIPTHISFORM] = 1;
                    return;
                }
                MyOpts = props[StateConstants.OPTIONS] as CInstallOptions;
                // Must be set before GetLicenseFilePath runs on the next lines, because that
                // method reads the XML path through parmlist.
                parmlist = _props;
                this.InitializeComponent();
                this.MouseLeftButtonDown += (delegate { this.DragMove(); });
                this.Topmost = true;

                string xmlFile = parmlist[StateConstants.XMLFILE] as string;
                string xmlDir = Path.GetDirectoryName(xmlFile);
                // Example: with the XML file at C:\Setup\setup.xml and no path in the hashtable,
                // this yields C:\Setup\External\Branding\license.xps.
                string licenseFileName = Path.Combine(xmlDir,GetLicenseFilePath());

                lss = parmlist[StateConstants.LOCALIZECLASS] as LocalizedStrings;
                // The unboxing cast throws if the key is missing or not an int; the catch below
                // then logs the exception and the form stays partly set up.
                int iFormIndex = (int)parmlist[StateConstants.FORMINDEX];

                // Index 0 is the first wizard page, so Back is hidden there.
                if (iFormIndex == 0)
                {
                    LicenseFormBack.Visibility = System.Windows.Visibility.Hidden;
                }
                if (File.Exists(licenseFileName))
                {
                    ReadXpsFile(licenseFileName);
                    this.Title = parmlist[StateConstants.MAINPRODUCTNAME].ToString();
                    // Restores the radio buttons from any choice made in an earlier instance.
                    StateToButton();
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("License agreement file is not found", TraceEventType.Warning.ToString());
                    DialogResult = false;
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Exception caught in LicenseForm constructor" + e.Message + e.StackTrace, TraceEventType.Warning.ToString());

            }
        }

        public void ReadXpsFile(string filePath)
        {
            XpsDocument xpsDoc = new XpsDocument(filePath, System.IO.FileAccess.Read);
            LicenseF.Document = xpsDoc.GetFixedDocumentSequence();
            // Scales the pages to the width of the viewer.
            LicenseF.FitToWidth();
        }

        public bool? SilentCall()
        {
            return true;
        }

        private void StateToButton()
        {
            // Only the Accepted case enables Next; in the other states Next keeps whatever state
            // it had before.
            switch (LicenseValue)
            {
                case LicenseState.Unknown:
                    LicenseFormYes.IsChecked = false;
                    LicenseFormNo.IsChecked = false;
                    break;

                case LicenseState.Accepted:
                    LicenseFormYes.IsChecked = true;
                    this.LicenseFormNext.IsEnabled = true;
                    break;

                case LicenseState.NotAccepted:
                    LicenseFormNo.IsChecked = true;
                    break;
            }
        }

        private void ButtonsToState()
        {
            // Yes is checked first, so if both buttons were checked the result is Accepted; with
            // neither checked the state falls back to Unknown.
            if (LicenseFormYes.HasContent)
            {
                if (LicenseFormYes.IsChecked == true)
                {
                    LicenseValue = LicenseState.Accepted;
                    return;
                }
            }
            if (LicenseFormNo.HasContent)
            {
                if (LicenseFormNo.IsChecked == true)
                {
                    LicenseValue = LicenseState.NotAccepted;
                    return;
                }
            }
            LicenseValue = LicenseState.Unknown;
        }

        private void LicenseFormNext_Click(object sender, RoutedEventArgs e)
        {
            // Next records acceptance in the static field before closing, so a later instance
            // shows Yes checked.
            LicenseValue = LicenseState.Accepted;
            DialogResult = true;
        }

        private void LicenseFormCancel_Click(object sender, RoutedEventArgs e)
        {
            // Topmost is cleared so the cancel dialog is not held beneath this window.
            this.Topmost = false;
            CancelForm dlg = new CancelForm(props);
            bool? bResult = dlg.ShowDialog();
            // Only a false result from the cancel dialog closes this form, passing false on to the
            // caller; true or null leaves the license form open.
            if (bResult != null)
            {
                if (bResult == false)
                    DialogResult = bResult;
            }
        }

        private void LicenseFormBack_Click(object sender, RoutedEventArgs e)
        {
            this.Topmost = false;
            // Back also closes with true, so the caller tells it apart from Next by this hashtable
            // entry.
            props[StateConstants.BACK] = "true";
            DialogResult = true;
        }

        private void LicenseFormYes_Click(object sender, RoutedEventArgs e)
        {
            LicenseFormNext.IsEnabled = (bool)LicenseFormYes.IsChecked;
        }

        private void LicenseFormNo_Click(object sender, RoutedEventArgs e)
        {
            LicenseFormNext.IsEnabled = (bool)LicenseFormYes.IsChecked;
        }

        private void LicenseForm_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Replaces the product name set as the title in the constructor, because Loaded
                // runs after construction.
                Title = lss.LocalizedFormTitle;
                // set the display of Install Guide
                if (MyOpts.Contains(CInstallOptions.Options.InstallGuideButton))
                {
                    LicenseFormViewInstallGuide.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    LicenseFormViewInstallGuide.Visibility = System.Windows.Visibility.Hidden;
                }
                CheckForProductsTodisplayLicense();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("LicenseForm: " + ex.Message, TraceEventType.Information.ToString());

            }
        }

        private void CheckForProductsTodisplayLicense()
        {
            FeatureCollection arrayFeatureNodes = props[StateConstants.LISTFEATURENODES] as FeatureCollection;
            m_productsSeclected.Add("General", "general.xps");
            foreach (FeatureNode feature in arrayFeatureNodes)
            {
            }
        }

        private void LicenseForm_KeyDown(object sender, KeyEventArgs e)
        {
            // While Alt is held, WPF reports F4 through SystemKey rather than Key, which is why
            // SystemKey is tested here.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
                bFormClosing = true;
        }

        private void LicenseFormViewInstallGuide_Click(object sender, RoutedEventArgs e)
        {
            this.Topmost = false;
            HelpFileNode.DisplayInstallGuide((Path.GetDirectoryName(props[StateConstants.XMLFILE] as string)), MyOpts, props);
        }

        private void ReadFile(string inFilename, FlowDocument inFlowDocument)
        {
            // The range covers the whole document, so loading replaces all existing content with
            // the RTF file.
            TextRange textRange = new TextRange(inFlowDocument.ContentStart, inFlowDocument.ContentEnd);
            FileStream fileStream = new FileStream(inFilename, FileMode.Open, FileAccess.Read, FileShare.Read);
            textRange.Load(fileStream, DataFormats.Rtf);
            fileStream.Close();
        }

        string GetLicenseFilePath()
        {
            string licenseFilePath = string.Empty;
            licenseFilePath = props[StateConstants.LICENSEFILE_PATH] as string;
            string xmlFile = parmlist[StateConstants.XMLFILE] as string;
            string xmlDir = Path.GetDirectoryName(xmlFile);

            // The configured path is used only when it is non-empty and the combined file exists;
            // otherwise the default in LICENSEFILE_PATH is returned.
            if (!string.IsNullOrEmpty(licenseFilePath) && File.Exists(Path.Combine(xmlDir, licenseFilePath)))
            {
                System.Diagnostics.Trace.WriteLine("License File Path is " + licenseFilePath, TraceEventType.Information.ToString());
                return licenseFilePath;
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("License File Path is " + LICENSEFILE_PATH, TraceEventType.Information.ToString());
                return licenseFilePath = LICENSEFILE_PATH;
            }
        }

        private void LicenseForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // KeyDown runs before Closing, so an Alt+F4 press cancels exactly one close attempt
            // and then resets the flag.
            if (bFormClosing)
            {
                e.Cancel = true;
                bFormClosing = false;
            }
        }
    }
}
