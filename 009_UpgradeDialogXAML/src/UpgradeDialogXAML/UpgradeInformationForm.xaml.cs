/*
 * Implements an installer dialog that compares, for three DLLs, the file version bundled under the
 * install source's Redist folder with the installed copy in a common folder named by a registry
 * value under HKLM\SOFTWARE. The constructor runs every check and either fills or hides each
 * section, setting show_form when at least one installed copy differs. Window_Loaded then closes
 * the window at once if nothing differs. Results reach the installer only through the shared state
 * hashtable and DialogResult: Back writes the BACK entry, Next just closes, and Cancel closes with
 * false only when confirmed.
 */
using System.Collections;
using System;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.IO;




namespace UpgradeDialogXAML
{
    /// <summary>
    /// Interaction logic for UpgradeDialog.xaml
    /// </summary>
    public partial class UpgradeInformationForm : Window
    {
        //Global fields
        private System.Collections.Hashtable props;
        /// <summary>
        /// Set to true only in the constructor, when at least one DLL's installed version differs
        /// from the bundled one. Window_Loaded reads it to decide whether to close without showing
        /// anything.
        /// </summary>
        private bool show_form = false;
        /// <summary>
        /// Taken from the state table and dereferenced in the constructor, so the OPTIONS entry
        /// must hold a CInstallOptions or construction throws.
        /// </summary>
        private IxtaVan.CInstallOptions MyOpts = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpgradeInformationForm"/> class.
        /// </summary>
        /// <param name="_state">Installer state hashtable</param>
        public UpgradeInformationForm(System.Collections.Hashtable _state)
        {
            // _state must already contain OPTIONS and an "installpropertyinterface" entry, or the
            // later dereferences throw NullReferenceException. The same table is kept in props and
            // later written by the Back button and Window_Loaded.
            Trace.WriteLine("Entered DAS Upgrade Information Form Constructor");
            //Setup the hashtable to work with the installer
            props = _state;
            //Get the installer options
            MyOpts = props[IxtaVan.StateConstants.OPTIONS] as IxtaVan.CInstallOptions;

            //Obtain property interface without the form state.
            IxtaVan.ISIWWInstallInterface pi = props["installpropertyinterface"] as IxtaVan.ISIWWInstallInterface;

            //Startup control method to get the right state and visibility of all controls
            InitializeComponent();
            bool showDASEngine = true;
            string installerDASEngine = null;
            string systemDASEngine = null;
            string DASEngineMSIVersion = "0";
            string DASEngineSystemVersion = "0";

            // The bundled DLL path for each of the three checks is built from this installer
            // folder attribute.
            installerDASEngine = pi.GetInstallAttribute("Install.CurrentXmlFolder");

            // Named controls exist only after InitializeComponent above, so this and every later
            // control access must follow that call.
            if (MyOpts.Contains(IxtaVan.CInstallOptions.Options.InstallGuideButton))
            {
                viewInstallGuide.Visibility = Visibility.Visible;
            }
            else
            {
                viewInstallGuide.Visibility = Visibility.Hidden;
            }

            // A quoted folder value has every quote character removed and is then trimmed, so a
            // value like "C:\Setup" in quotes becomes C:\Setup before the Redist path is appended.
            if (installerDASEngine.StartsWith("\""))
            {
                installerDASEngine = installerDASEngine.Replace("\"", string.Empty).Trim();
            }

            installerDASEngine += "\\Redist\\ArchestrA\\DASEngine.dll";

            try
            {
                // Any exception while reading the bundled file's version is swallowed and leaves
                // an empty string. That differs from any non-empty installed version, so the
                // section is then shown with a blank new version.
                DASEngineMSIVersion = WW.MSI.Installer.GetFileVersion(installerDASEngine);
            }
            catch
            {
                DASEngineMSIVersion = string.Empty;
            }

            // OpenSubKey returns null when the key is absent. systemDASEngine then stays null,
            // File.Exists(null) returns false, and the section is hidden.
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\ArchestrA");
            if (key != null)
            {
                // CommonPath is concatenated directly with the file name, so it must end in a path
                // separator. A missing value leaves just the bare file name, which File.Exists
                // resolves against the current directory.
                systemDASEngine = key.GetValue("CommonPath", "").ToString();
                systemDASEngine += "DASEngine.dll";
            }

            if (File.Exists(systemDASEngine))
            {
                DASEngineSystemVersion = WW.MSI.Installer.GetFileVersion(systemDASEngine);
                if (DASEngineSystemVersion == DASEngineMSIVersion)
                {
                    showDASEngine = false;
                }
                else
                {
                    showDASEngine = true;
                }
            }
            else
            {
                // With no installed copy there is nothing to upgrade, so this DLL is not listed
                // even when the bundled file exists.
                showDASEngine = false;
            }

            /////////////////////////////////////////
            //* DASPlugIn DLL version information *//
            /////////////////////////////////////////
            bool showPlugInDDESL = true;
            // Repeats the first DLL's steps for PlugInDDESL.dll. The three blocks share no
            // variables, so a change to one check has to be copied to the others.
            string installerDASPlugIn = null;
            string systemDASPlugIn = null;
            string DASPlugInMSIVersion = "0";
            string DASPlugInSystemVersion = "0";

            installerDASPlugIn = pi.GetInstallAttribute("Install.CurrentXmlFolder");

            if (installerDASPlugIn.StartsWith("\""))
            {
                installerDASPlugIn = installerDASPlugIn.Replace("\"", string.Empty).Trim();
            }

            installerDASPlugIn += "\\Redist\\ArchestrA\\PlugInDDESL.dll";

            try
            {
                DASPlugInMSIVersion = WW.MSI.Installer.GetFileVersion(installerDASPlugIn);
            }
            catch
            {
                DASPlugInMSIVersion = string.Empty;
            }

            // Unlike the first check, CreateSubKey creates the key when it is missing and opens it
            // for writing, which needs write permission on HKLM. A freshly created key has no
            // CommonPath, which leaves the bare file name.
            Microsoft.Win32.RegistryKey key2 = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\ArchestrA");
            if (key2 != null)
            {
                systemDASPlugIn = key2.GetValue("CommonPath", "").ToString();
                systemDASPlugIn += "PlugInDDESL.dll";
            }

            if (File.Exists(systemDASPlugIn))
            {
                DASPlugInSystemVersion = WW.MSI.Installer.GetFileVersion(systemDASPlugIn);
                if (DASPlugInSystemVersion == DASPlugInMSIVersion)
                {
                    showPlugInDDESL = false;
                }
                else
                {
                    showPlugInDDESL = true;
                }
            }
            else
            {
                showPlugInDDESL = false;
            }

            /////////////////////////////////////////////////
            //* DAServerManager DLL version information *//
            /////////////////////////////////////////////////
            bool showDAServerManager = true;
            string installerDAServerManager = null;
            string systemDAServerManager = null;
            string DAServerManagerMSIVersion = "0";
            string DAServerManagerSystemVersion = "0";

            installerDAServerManager = pi.GetInstallAttribute("Install.CurrentXmlFolder");

            if (installerDAServerManager.StartsWith("\""))
            {
                installerDAServerManager = installerDAServerManager.Replace("\"", string.Empty).Trim();
            }

            installerDAServerManager += "\\Redist\\ArchestrA\\DAServerManager.dll";

            try
            {
                DAServerManagerMSIVersion = WW.MSI.Installer.GetFileVersion(installerDAServerManager);
            }
            catch
            {
                DAServerManagerMSIVersion = string.Empty;
            }

            // Uses the same CreateSubKey lookup as the PlugInDDESL check, so the same key-creation
            // and permission behaviour applies.
            Microsoft.Win32.RegistryKey key3 = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\ArchestrA");
            if (key3 != null)
            {
                systemDAServerManager = key3.GetValue("CommonPath", "").ToString();
                systemDAServerManager += "DAServerManager.dll";
            }

            if (File.Exists(systemDAServerManager))
            {
                DAServerManagerSystemVersion = WW.MSI.Installer.GetFileVersion(systemDAServerManager);
                if (DAServerManagerSystemVersion == DAServerManagerMSIVersion)
                {
                    showDAServerManager = false;
                }
                else
                {
                    showDAServerManager = true;
                }
            }
            else
            {
                showDAServerManager = false;
            }



            // When no DLL differs, no control is touched and show_form stays false, leaving
            // Window_Loaded to close the window.
            if (showDAServerManager || showPlugInDDESL || showDASEngine)
            {
                show_form = true;

                //Setup DASEngine
                if (showDASEngine == false)
                    HideDASEngine();
                else
                {
                    // "cur" fields show the installed version and "new" fields show the bundled
                    // version. The same pattern holds in the other two sections.
                    cur_DASEngineVer.Text = DASEngineSystemVersion;
                    new_DASEngineVer.Text = DASEngineMSIVersion;
                }

                //Setup DDESL
                if (showPlugInDDESL == false)
                    HideDDESL(showDASEngine);
                else
                {
                    cur_DDESLVersion.Text = DASPlugInSystemVersion;
                    new_DDESLVersion.Text = DASPlugInMSIVersion;
                }

                //setup DAServerManager
                if (showDAServerManager == false)
                    HideDAServerManager();
                else
                {
                    cur_DASMgrVersion.Text = DAServerManagerSystemVersion;
                    new_DASMgrVersion.Text = DAServerManagerMSIVersion;
                }

            }//end if (show_form)

            Trace.WriteLine("DAS Upgrade Information Form");
        }//eof ctor

        /// <summary>
        /// Hides this section's heading together with its four version fields. Visibility.Hidden,
        /// unlike Collapsed, still reserves the layout space.
        /// </summary>
        private void HideDAServerManager()
        {
            //This hides the DAServerManager section of the form
            lbl_DASMgrHeading.Visibility = Visibility.Hidden;
            lbl_CurDASMgrVer.Visibility = Visibility.Hidden;
            lbl_NewDASMgrVer.Visibility = Visibility.Hidden;
            cur_DASMgrVersion.Visibility = Visibility.Hidden;
            new_DASMgrVersion.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The first DLL and PlugInDDESL share lbl_DASEngineHeading. The caller passes
        /// showDASEngine so the heading is hidden only when both sections are empty.
        /// </summary>
        private void HideDDESL(bool show_DASEngine)
        {
            //This hides the DDESL section of the form
            lbl_CurDDESLVer.Visibility = Visibility.Hidden;
            lbl_NewDDESLVer.Visibility = Visibility.Hidden;
            cur_DDESLVersion.Visibility = Visibility.Hidden;
            new_DDESLVersion.Visibility = Visibility.Hidden;

            //if neither DDESL or DASEngine will be installed, hide the DASEngine heading
            if (show_DASEngine == false)
                lbl_DASEngineHeading.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Leaves the shared lbl_DASEngineHeading visible, because HideDDESL decides on that
        /// heading.
        /// </summary>
        private void HideDASEngine()
        {
            //This hides the DASEngine section of the form
            lbl_CurDASEngineVer.Visibility = Visibility.Hidden;
            lbl_NewDASEngineVer.Visibility = Visibility.Hidden;
            cur_DASEngineVer.Visibility = Visibility.Hidden;
            new_DASEngineVer.Visibility = Visibility.Hidden;
        }

        private void ViewInstallGuide_Click(object sender, RoutedEventArgs e)
        {
            // Clearing Topmost lets the guide window come in front of this dialog. The flag is not
            // restored afterwards.
            Topmost = false;
            // The guide location comes from the folder of the XMLFILE state entry, which must hold
            // a string path.
            IxtaVan.HelpFileNode.DisplayInstallGuide(Path.GetDirectoryName(props[IxtaVan.StateConstants.XMLFILE] as string), MyOpts, props);
        }

        private void FormBack_Click(object sender, RoutedEventArgs e)
        {
            // This saves the state of 'Back' as true when the 'Back' button is  clicked, and closes current form.
            props[IxtaVan.StateConstants.BACK] = "true";
            // Setting DialogResult closes the modal window. Back and Next both return true and
            // differ only in the BACK entry written to the state table.
            DialogResult = true;
        }

        private void FormNext_Click(object sender, RoutedEventArgs e)
        {
            // Closes with true and leaves any existing BACK entry unchanged.
            DialogResult = true;
            return;
        }

        private void FormCancel_Click(object sender, RoutedEventArgs e)
        {

            Topmost = false;
            // The confirmation dialog receives the same state table.
            IxtaVan.NextGen.CancelForm cfrm =
                new IxtaVan.NextGen.CancelForm(props);

            bool? res = cfrm.ShowDialog();
            // Only an explicit false from the confirmation closes this dialog, returning false.
            // True or null keeps it open.
            if (res.HasValue && !res.Value)
            {
                DialogResult = res;
            }
        }

        /// <summary>
        /// Returns true without running any version check or touching the state table.
        /// </summary>
        public bool? SilentCall()
        {
            return true;
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs after the constructor has set show_form. Setting DialogResult here closes the
            // window as it loads, so the user never interacts with it.
            if (show_form == false)
            {
                // Nothing to upgrade: set 'Back' when it is not set yet and close the form.
                string WBack = string.Empty;
                // The hashtable indexer yields null for a missing key, so an absent BACK passes
                // the check below, while an existing value such as "true" is kept. A non-string
                // value would make this cast throw.
                WBack = (string)props[IxtaVan.StateConstants.BACK];
                if (string.IsNullOrEmpty(WBack))
                    props[IxtaVan.StateConstants.BACK] = "true";
                DialogResult = true;
            }
        }
    }
}
