/*
 * A modal WPF dialog that asks the user to confirm an uninstall and lets them choose which extra
 * programs listed in the setup XML are also removed. The constructor reads options, localized
 * strings and the setup XmlDocument from the shared props Hashtable, and fills the checklist
 * through CheckUninsall_Option. That method reads the UninstallOptions entries directly and
 * follows optionref entries to a sibling setup.xml through GetReferenceUninstallOptions. Each
 * entry passes through StoreUninstallPrograms, which fills both the bound programdetails list and
 * the UninstallPrgList map. On Uninstall, unchecked entries are dropped from the map, which is
 * written back into props for the caller.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Windows;
using System.Windows.Input;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using IxtaVan.Models;
using IxtaVan;
using QUAVIRA.MSI;
using System.Linq;

namespace IxtaVan.NextGen
{
    /// <summary>
    ///  Helps in Uninstalling the application
    /// </summary>
    public partial class ConfirmUninstall : Window
    {

        #region Private Attribute

        /// <summary>
        /// Install options taken from props; null when the parameterless constructor is used, in
        /// which case the Load handler hides the install-guide button.
        /// </summary>
        private CInstallOptions MyOpts;

        /// <summary>
        /// Shared state bag supplied by the caller; it is read throughout and written back under
        /// UNINSTALLNAMEPROGMAP when Uninstall is clicked.
        /// </summary>
        private Hashtable props;

        /// <summary>
        /// Maps "name:program" keys to the path of the XML file the option came from. It only holds
        /// entries that had both attributes.
        /// </summary>
        private Hashtable UninstallPrgList;

        /// <summary>
        /// Localized strings taken from props; only the window title is read from them here.
        /// </summary>
        private LocalizedStrings lss;

        /// <summary>
        /// Indicates whether the form is closing
        /// </summary>
        private bool bFormClosing;

        /// <summary>
        /// Indicates if Back is clicked.
        /// </summary>
        public bool isbackclicked;

        /// <summary>
        /// stores the uninstall prgrams info
        /// </summary>
        private List<UninstallProgramDetails> programdetails = new List<UninstallProgramDetails>();
        #endregion Private Attribute
 
        #region Constructor

        /// <summary>
        /// Builds the window without props, so no option list is loaded and the title and prompt
        /// text are left as the XAML defines them.
        /// </summary>
        public ConfirmUninstall()
        {
            UninstallPrgList = new Hashtable();
            InitializeComponent();
            // Lets the borderless window be dragged by pressing the left mouse button anywhere on
            // it.
            this.MouseLeftButtonDown += new MouseButtonEventHandler((s, e) =>
            {
                this.DragMove();
            });
        }

        /// <summary>
        /// Takes the caller's state bag, sets the title, loads the uninstall options and appends
        /// the product name and "?" to the prompt text.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        public ConfirmUninstall(Hashtable _props)
        {
            UninstallPrgList = new Hashtable();
            try
            {
                props = _props;
                InitializeComponent();

                this.MouseLeftButtonDown += new MouseButtonEventHandler((s, e) =>
                {
                    this.DragMove();
                });

                isbackclicked = false;
                MyOpts = props[StateConstants.OPTIONS] as CInstallOptions;
                lss = props[StateConstants.LOCALIZECLASS] as LocalizedStrings;
                this.Title = lss.LocalizedFormTitle;
                // Items must be empty before ItemsSource is assigned in WPF, and
                // CheckUninsall_Option assigns it next.
                this.chkUninstallPrgms.Items.Clear();
                programdetails = new List<UninstallProgramDetails>();
                CheckUninsall_Option();
                // Picks the product name for the prompt. With an ARP entry of "yes" during
                // uninstall, the main product name is used when no component GUID is set or it
                // equals the main GUID; every other ARP case uses the component name.
                if (props[StateConstants.ARPENTRY] != null)
                {
                    string arpentry = props[StateConstants.ARPENTRY].ToString();
                    if (arpentry.ToLower()=="yes" && Helper.DoingUnInstall(props))
                    {
                        if (_props[StateConstants.COMPONENTPRODUCTGUID] == null || _props[StateConstants.COMPONENTPRODUCTGUID].ToString() == _props[StateConstants.MAINPRODUCTGUID].ToString())
                        {
                            ConfirmUninstallText.Text += props[StateConstants.MAINPRODUCTNAME];
                    }
                    else
                    {
                            ConfirmUninstallText.Text += props[StateConstants.COMPONENTPRODUCTNAME];
                        }
                    }
                    else
                    {
                        ConfirmUninstallText.Text += props[StateConstants.COMPONENTPRODUCTNAME];
                    }
                }
                else
                {
                    // Without an ARP entry a space is added before the main product name. The ARP
                    // branches append the name directly.
                    ConfirmUninstallText.Text += " ";
                    ConfirmUninstallText.Text += props[StateConstants.MAINPRODUCTNAME];
                }
                ConfirmUninstallText.Text += "?";
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing props entry, is only traced, so the dialog can
                // still open partly filled.
                Trace.WriteLine("Exception caught in ConfirmUninstall constructor" + ex.Message + ex.StackTrace, TraceEventType.Warning.ToString());
            }
        }
        #endregion Constructor

        /// <summary>
        /// Stores One Uninstall program info in memory.
        /// </summary>
        /// <param name="option">passes the program node</param>
        /// <param name="xmlFilePath">Passes the XM filepath</param>
        public void StoreUninstallPrograms(XmlNode option, string xmlFilePath)
        {
            // Attributes is null for non-element nodes such as XML comments, so those are skipped.
            XmlAttributeCollection attributes = option.Attributes;

            if (attributes != null)
            {
                XmlNode namenode = attributes.GetNamedItem("name");
                if (namenode != null)
                {
                    UninstallProgramDetails progDetails = new UninstallProgramDetails();
                    // Every option with a name attribute becomes a checklist row that starts
                    // checked, even when it has no program attribute.
                    progDetails.ProgramName = namenode.Value;
                    progDetails.IsChecked = true;
                    XmlNode programnode = attributes.GetNamedItem("program");
                    // Only options with a non-empty name and a program attribute get a map entry.
                    // For example, name="Tools" program="t.exe" gives the key "Tools:t.exe".
                    // Hashtable.Add throws on a duplicate key, and the caller's catch then ends
                    // the scan.
                    if (programnode != null && !string.IsNullOrEmpty(namenode.Value))
                    {
                        string programnameFullName = namenode.Value + ":" + programnode.Value;
                        UninstallPrgList.Add(programnameFullName, xmlFilePath);
                        progDetails.programnameFullName = programnameFullName;
                    }
                    programdetails.Add(progDetails);
                }
            }
        }

        /// <summary>
        /// Gets the reference uninstall options
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        public void GetReferenceUninstallOptions(string xmlFilePath)
        {
            // Loads a referenced setup.xml and imports its uninstall options only if at least one
            // product GUID listed under mainproduct/products is installed.
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(xmlFilePath);
                XmlNode xnProducts = xmlDocument.SelectSingleNode("mainproduct/products");
                bool bChainedProdInstalled = false;
                if (xnProducts != null)
                {
                    XmlNodeList nodeList = xnProducts.ChildNodes;
                    // Stops at the first installed product, since one is enough to import the
                    // options.
                    foreach (XmlNode node in nodeList)
                    {
                        XmlAttributeCollection atrbuteCollection = node.Attributes;
                        XmlNode idnode = atrbuteCollection.GetNamedItem("guid");
                        if (idnode != null)
                        {
                            string strguid = idnode.Value;
                            bChainedProdInstalled = CheckAnyMsiInstalled(strguid);

                            //breaking the identified loop
                            if (bChainedProdInstalled)
                            {
                                break;
                            }
                        }
                    }
                }
                if (bChainedProdInstalled)
                {
                    XmlNode uninstallOption = xmlDocument.SelectSingleNode("mainproduct/UninstallOptions");
                    if (uninstallOption == null)
                    {
                        return;
                    }
                    XmlNodeList optionNodeList = uninstallOption.ChildNodes;
                    // Unlike CheckUninsall_Option, every child is passed on, whatever its element
                    // name.
                    foreach (XmlNode option in optionNodeList)
                    {
                        StoreUninstallPrograms(option, xmlFilePath);

                    }
                    // Rebinds the checklist to the shared list after the referenced options have
                    // been added.
                    this.chkUninstallPrgms.ItemsSource = programdetails;
                }
            }
            catch (Exception exguro)
            {
                // Load, parse or lookup failures are traced, and the entries stored before the
                // failure are kept.
                Trace.WriteLine("Exception occurred in GetReferenceUninstallOptions " + exguro.Message + exguro.StackTrace, TraceEventType.Warning.ToString());
            }
        }

        /// <summary>
        /// Stores the Uninstall options info in memory.
        /// </summary>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private void CheckUninsall_Option()
        {
            // Reads UninstallOptions from the main setup document. It stores "option" children
            // directly and resolves "optionref" children to another setup.xml. The list is shown
            // only when that element exists.
            try
            {
                string fileName = props[StateConstants.XMLFILENAME] as string;
                string pGuid = props[StateConstants.COMPONENTPRODUCTGUID] as string;

                XmlDocument xmlDocument = props[StateConstants.XMLDOCUMENT] as XmlDocument;
                //Identify the UninstallOptions elements
                XmlNode uninstallOption = xmlDocument.SelectSingleNode("mainproduct/UninstallOptions");
                if (uninstallOption != null)
                {
                    //Make the program list visible if there is UninstallOption.
                    this.chkUninstallPrgms.Visibility = Visibility.Visible;

                    //Iterate the children of UninstallOptions.
                    XmlNodeList optionNodeList = uninstallOption.ChildNodes;
                    foreach (XmlNode option in optionNodeList)
                    {
                        //Get the option from the xml_file and set the options.
                        if (option.Name.ToLower() == "option")
                        {
                            StoreUninstallPrograms(option, fileName);

                        }
                        if (option.Name.ToLower() == "optionref")
                        {
                            XmlAttributeCollection attributes = option.Attributes;
                            XmlAttribute location = attributes["location"];
                            XmlAttribute ownerguid = attributes["ownerguid"];

                            //If any of them are null just ignore the referal UnInstallOptions node.
                            if (location == null || ownerguid == null)
                                continue;

                            // Outside uninstall mode xmlPathToRead stays empty, so optionref
                            // entries are skipped.
                            string xmlFilePath = props[StateConstants.XMLFILE] as string;
                            string xmlPathToRead = string.Empty;

                            if (Helper.DoingUnInstall(props))
                            {
                                Trace.WriteLine("Constructing xml path in modify mode", TraceEventType.Information.ToString());

                                //Build the location from the parent folder of the xml file and the owner guid.
                                xmlPathToRead = Path.GetDirectoryName(xmlFilePath);

                                // The reference path is a sibling folder named by the owner GUID.
                                // For example, C:\Pkg\Main\setup.xml gives C:\Pkg, then
                                // C:\Pkg\{ownerguid}\setup.xml.
                                if (!string.IsNullOrEmpty(xmlPathToRead))
                                {
                                    xmlPathToRead = Directory.GetParent(xmlPathToRead).FullName;
                                    xmlPathToRead = xmlPathToRead + "\\" + ownerguid.Value.ToString() + "\\setup.xml";
                                }
                                Trace.WriteLine("xml path for modify mode: " + xmlPathToRead, TraceEventType.Information.ToString());
                            }

                            if (!string.IsNullOrEmpty(xmlPathToRead))
                            {
                                // When a component other than the main product is being removed,
                                // only references whose path contains that component's GUID are
                                // read; otherwise every reference is read.
                                if (pGuid != null && pGuid.ToString() != props[StateConstants.MAINPRODUCTGUID].ToString())
                                {
                                    if (xmlPathToRead.Contains(pGuid))
                                    {
                                        GetReferenceUninstallOptions(xmlPathToRead);
                                    }
                                }
                                else
                                {
                                    GetReferenceUninstallOptions(xmlPathToRead);
                                }
                            }
                        }
                    }
                    // Binds the checklist once all direct and referenced options have been stored.
                    this.chkUninstallPrgms.ItemsSource = programdetails;
                }
            }
            catch (Exception exguro)
            {
                Trace.WriteLine("Exception occurred in CheckUninstall_Option " + exguro.Message + exguro.StackTrace, TraceEventType.Warning.ToString());
            }
        }

        /// <summary>
        /// Cancels the first close request that follows Alt+F4 and clears the flag, so Alt+F4 does
        /// not close the dialog.
        /// </summary>
        private void ConfirmUninstall_FormClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (bFormClosing)
            {
                e.Cancel = true;
                bFormClosing = false;
            }
        }

        /// <summary>
        /// Alt+F4 arrives as a system key, so SystemKey is checked instead of Key.
        /// </summary>
        private void ConfirmUninstall_KeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers == ModifierKeys.Alt) && (e.SystemKey == Key.F4))
            {
                bFormClosing = true;
            }
        }

        /// <summary>
        /// Shows the install-guide button only when the install options include InstallGuideButton.
        /// </summary>
        private void ConfirmUninstall_Load(object sender, RoutedEventArgs e)
        {
            if (MyOpts != null && MyOpts.Contains(CInstallOptions.Options.InstallGuideButton))
            {
                this.ConfirmUninstallViewInstallGuide.Visibility = Visibility.Visible;
            }
            else
            {
                this.ConfirmUninstallViewInstallGuide.Visibility = Visibility.Hidden;
            }
        }



        /// <summary>
        /// Opens the cancel confirmation as a modal child and closes this dialog with a false
        /// result only if that form returns false.
        /// </summary>
        private void ConfirmUninstallCancel_Click(object sender, RoutedEventArgs e)
        {
            CancelForm cancelForm;
            cancelForm = new CancelForm(props);

            // The same padding is used for both Top and Left. For example, heights of 400 and 200
            // give 100, which places the form 100 below and 100 right of this window's corner.
            double borderPadding = (this.ActualHeight - cancelForm.ActualHeight) / 2;
            cancelForm.Top = this.Top + borderPadding;
            cancelForm.Left = this.Left + borderPadding;

            if (cancelForm.ShowDialog() == false)
            {
                DialogResult = false;
            }
        }

        /// <summary>
        /// Gets if any MSI is installed.
        /// </summary>
        /// <param name="msiGuid">MSI guid</param>
        /// <returns>true: if any MSI installed; else false</returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        private bool CheckAnyMsiInstalled(string msiGuid)
        {
            // Only InstallState.Default counts as installed. Every other state, such as absent or
            // advertised, returns false.
            bool bChainedProdInstalled = false;

            if (Installer.QueryProductState(msiGuid) == InstallState.Default)
            {
                bChainedProdInstalled = true;
            }

            return bChainedProdInstalled;
        }

        /// <summary>
        /// Removes unchecked programs from the map and publishes the result in props. An empty map
        /// is stored as null, so the caller sees no extra programs to remove.
        /// </summary>
        private void ConfirmUninstallUninstall_Click(object sender, RoutedEventArgs e)
        {
            foreach (var programObj in programdetails)
            {
                if (!programObj.IsChecked)
                {
                    // Rows without a program attribute have no key, which is why the null check
                    // comes first.
                    if (programObj.programnameFullName != null && UninstallPrgList.Contains(programObj.programnameFullName))
                    {
                        UninstallPrgList.Remove(programObj.programnameFullName);
                    }
                }
            }
            
            if (UninstallPrgList.Count == 0)
            {
                props[StateConstants.UNINSTALLNAMEPROGMAP] = null;
            }
            else
            {
                props[StateConstants.UNINSTALLNAMEPROGMAP] = UninstallPrgList;
            }

            this.DialogResult = true;
        }

        /// <summary>
        /// The window is topmost from initialization until its first render, which brings it to the
        /// front without keeping it pinned there.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            Topmost = false;
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            Topmost = true;
        }
        /// <summary>
        /// Back also closes with a true result, so the caller must check isbackclicked to tell it
        /// apart from Uninstall.
        /// </summary>
        private void ConfirmUninstallBack_Click(object sender, RoutedEventArgs e)
        {
            isbackclicked = true;
            DialogResult = true;
        }



        /// <summary>
        /// Called when view install guide is pressed.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void ConfirmUninstallViewInstallGuide_Click(object sender, RoutedEventArgs e)
        {
            // Drops Topmost so the guide can appear above this window. The guide is looked up in
            // the folder holding the setup XML file.
            this.Topmost = false;
            string installationPackagePath = Path.GetDirectoryName(props[StateConstants.XMLFILE] as string);
            HelpFileNode.DisplayInstallGuide(installationPackagePath, MyOpts, props);
        }
    }
}
