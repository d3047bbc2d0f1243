/*
 * Lists programs that must not be running, shows any that are, and keeps the Next button disabled
 * until they have stopped. The constructor reads process names from the exitprocesslist element of
 * the setup XML held in the shared state hashtable. It also follows procref entries into other
 * products' setup files, and collects every name through AddToProcessList into ProcessesToStop.
 * SomethingToShow then matches those names against running processes and fills the list view; when
 * the list is absent or nothing matches, the form marks itself skipped in the state. Try Again
 * repeats the check, and Back, Next and Cancel report the user's choice through DialogResult and
 * the shared state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using System.IO;
using System.Diagnostics;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.XPath;
using System.Security.Permissions;
using System.Security;
using IxtaVan.Models;   
using IxtaVan;

namespace IxtaVan.NextGen
{
    public partial class CloseTheseAppsForm : System.Windows.Window
    {
     
        #region private member

        /// <summary>
        /// Maps a process name to its optional description; a name listed more than once keeps the
        /// first description found.
        /// </summary>
        Hashtable ProcessesToStop = new Hashtable();
        /// <summary>
        /// props and State both refer to the state hashtable given to the constructor, so writes
        /// through either are seen by the caller.
        /// </summary>
        Hashtable props;
        /// <summary>
        /// Install options taken from the state; when null, the install guide button stays hidden.
        /// </summary>
        CInstallOptions MyOpts; 
        
        Hashtable State;
        IxtaVan.LocalizedStrings lss;
        /// <summary>
        /// Set by an Alt+F4 key press so that the next closing attempt is cancelled.
        /// </summary>
        bool bFormClosing;
        #endregion
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public CloseTheseAppsForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_state">State hashtable</param>
        [SecuritySafeCritical]
        public CloseTheseAppsForm(Hashtable _state)
        {
            try
            {
                ProcessesToStop = new Hashtable();
                props = _state;
                MyOpts = props[StateConstants.OPTIONS] as CInstallOptions;
                State = _state;
                InitializeComponent();
                this.MouseLeftButtonDown += delegate
                {
                    DragMove();
                };
                lss = State[StateConstants.LOCALIZECLASS] as LocalizedStrings;
                XmlDocument doc = State[StateConstants.XMLDOCUMENT] as XmlDocument;

                // Only the first mainproduct/exitprocesslist element is read; without it there is
                // nothing to check, and the caller is told to skip this form.
                XmlNode exitprocess = doc.SelectSingleNode("mainproduct" + "/" + "exitprocesslist");

                if (null == exitprocess)
                {
                    State[StateConstants.SKIPTHISFORM] = 1;
                    return;
                }

                // A do-not-show setting for this form type also skips it, before any process is
                // looked up.
                if (CommonUtil.IsDoNotShowSet(props, this.GetType().Name))
                {
                    State[StateConstants.SKIPTHISFORM] = 1;
                    return;
                }

                XmlNodeList procList = exitprocess.ChildNodes;
                
                if (procList == null)
                    return;

                #region XML file parsing for the ExitProcess

                Trace.WriteLine("Enumerating processes to see if they in the ExitProcessList", TraceEventType.Information.ToString());
                // Direct proc entries are added as they are, while procref entries point to
                // another product's setup XML whose own list is merged in; children with any other
                // name are ignored.
                foreach (XmlNode process in procList)
                {
                    if (process.Name.ToLower() == "proc")
                        AddToProcessList(process);
                    else if (process.Name.ToLower() == "procref")
                    {
                        XmlAttributeCollection attrs = process.Attributes;
                        XmlAttribute xAttr;
                        xAttr = attrs["location"];
                        XmlAttribute xAttrGuid;
                        xAttrGuid = attrs["ownerguid"];
                        // Both attributes must be present: location is used for install or
                        // upgrade, ownerguid for modify or uninstall.
                        if (xAttr != null && xAttrGuid != null)
                        {
                            string strFullPath;
                            string xmlPath;
                            strFullPath = State[StateConstants.XMLFILE] as string;
                            xmlPath = (string.Empty);

                            #region construct xmlfile path if Modify/Uninst
                          
                            if (Helper.DoingModify(State) || Helper.DoingUnInstall(State))
                            {
                                Trace.WriteLine("Constructing xml path modify mode", TraceEventType.Information.ToString());
                                // With an XMLFILE of C:\a\b\setup.xml this yields C:\a\b, then its
                                // parent C:\a, and finally C:\a\<ownerguid>\setup.xml, a folder
                                // named by the referenced product's GUID beside the current one.
                                xmlPath = System.IO.Path.GetDirectoryName(strFullPath);
                                xmlPath = System.IO.Directory.GetParent(xmlPath).FullName;
                                if (false == string.IsNullOrEmpty(xmlPath))
                                    xmlPath = xmlPath + "\\" + xAttrGuid.Value.ToString() + "\\setup.xml";
                                
                                Trace.WriteLine("xml path modify mode: " + xmlPath, TraceEventType.Information.ToString());
                            }
                            
                            #endregion

                            #region construct xmlfile path if pure Install or Upgrade
                           
                            else if (Helper.DoingInstall(State) || Helper.DoingUpgrade(State))
                            {
                                Trace.WriteLine("Constructing xml path fresh install mode", TraceEventType.Information.ToString());
                                // With an XMLFILE of C:\a\b\setup.xml and a location of ref.xml,
                                // the result is C:\a\b\ref.xml, relative to the current setup
                                // file's folder.
                                xmlPath = System.IO.Path.GetDirectoryName(strFullPath);
                                xmlPath = xmlPath + "\\" + xAttr.Value.ToString();
                                Trace.WriteLine("xml path fresh install  mode: " + xmlPath, TraceEventType.Information.ToString());
                            }
                           
                            #endregion

                            #region xmlfile path not empty check
                            // In any other mode xmlPath stays empty and the reference is skipped;
                            // a file that does not exist is only traced.
                            if (false == string.IsNullOrEmpty(xmlPath))
                            {
                                if (File.Exists(xmlPath))
                                    GetReferenceExitProcessInfo(xmlPath);
                                else
                                    Trace.WriteLine("xml path does not exists"+ xmlPath + "for Exitprocess: ", TraceEventType.Information.ToString());
                            }
                            #endregion

                        }
                    }
                }
                #endregion XML file parsing for the ExitProcess

                // Runs the live process check once here; when none of the listed programs is
                // running, the form is skipped.
                if (!SomethingToShow())
                {
                    State[StateConstants.SKIPTHISFORM] = 1;
                    Trace.WriteLine("Skipping CloseTheseProcesses because nothing to be shown", TraceEventType.Information.ToString());
                    return;
                }
                // Next stays disabled until Try Again finds none of the programs running.
                CloseTheseAppsFormNext.IsEnabled = false;
            }
            catch (Exception ex)
            {
                // Any exception is traced, and the form is left as far as it was built;
                // SKIPTHISFORM is not set on this path.
                Trace.WriteLine("Exception caught in CloseTheseAppsForm constructor. Exception - " + ex.Message + " Stack trace is " + ex.StackTrace, TraceEventType.Warning.ToString());
            }
        }

        #endregion

        #region Event Handle region
        /// <summary>
        /// Function to set the topmost attribute of the form to false
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Topmost is raised in Window_Initialized for the first render only, then dropped here
            // so other windows can cover the form.
            this.Topmost = false;
        }

        /// <summary>
        /// Function to set the topmost attribute of the form to true
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            this.Topmost = true;
        }

        /// <summary>
        /// Function to proceed to the previous form
        /// </summary>
        private void CloseTheseAppsFormBack_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Back also closes with true, so the caller tells Back from Next by the BACK flag in
            // the shared state.
            props[IxtaVan.StateConstants.BACK] = "true";
            this.DialogResult = true;
        }

        /// <summary>
        /// function to proceed to next form
        /// </summary>
        private void CloseTheseAppsFormNext_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Cancel button click
        /// </summary>
        private void CloseTheseAppsFormCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The shared state is handed to CancelForm; only a false result from it closes this
            // form, with false, and a true result leaves this form open.
            CancelForm oCancelForm = new CancelForm(this.props);
            
            Nullable<bool> ret = oCancelForm.ShowDialog();
            if (ret != null)
            {
                if (ret == false || !ret.HasValue)
                {
                    this.DialogResult = ret;
                }
            }
        }
        #endregion Event Handle region

        #region public  method region

        /// <summary>
        /// Retrieves the exit process information from the specified XML file
        /// </summary>
        /// <param name="xmlFilePath">XML file path</param>
        public void GetReferenceExitProcessInfo(string xmlFilePath)
        {
            // Loads the referenced setup file and passes every child of its exitprocesslist to
            // AddToProcessList, whatever the element name, so procref children there are not
            // followed; a file without that list adds nothing.
            XmlDocument xdocToStop = new XmlDocument();
            xdocToStop.Load(xmlFilePath);
            XmlNode exitprocessRef = xdocToStop.SelectSingleNode("mainproduct" + "/" + "exitprocesslist");
            if (exitprocessRef == null)
            {
                return;
            }
            XmlNodeList procListRef = exitprocessRef.ChildNodes;
            foreach (XmlNode process in procListRef)
            {
                AddToProcessList(process);
            }
        }

        /// <summary>
        /// Enumerate the process collection
        /// </summary>
        /// <param name="xn">Process Node</param>
        public void AddToProcessList(XmlNode xn)
        {
            // Entries without a name attribute are ignored, and the description is stored as null
            // when absent. The Hashtable lookup is case-sensitive, so Notepad and notepad are kept
            // as two entries.
            XmlAttributeCollection attrs = xn.Attributes;
            XmlAttribute xAttr;
            

            xAttr = attrs["name"];
            if (xAttr == null)
            {
                return;
            }
            string procName = xAttr.Value;

            string procDescription = null;
            XmlAttribute xAttrDesc;            
            xAttrDesc = attrs["description"];
            if (xAttrDesc != null)
            {
                procDescription = xAttrDesc.Value;
            }

            if (!ProcessesToStop.Contains(procName))
            {
                ProcessesToStop.Add(procName, procDescription);
            }
        }

        /// <summary>
        /// Function used for silent runs
        /// </summary>
        /// <returns>Always true</returns>
        public Nullable<bool> SilentCall()
        {
            // Always reports success, so a silent run passes this form without checking processes.
            return true;            
        }

        /// <summary>
        /// Function to show the application that needs to to be closed, if they are running
        /// </summary>
        /// <returns>true if running else false</returns>
        [SecuritySafeCritical]
        public bool SomethingToShow()
        {
            // Each name goes to Process.GetProcessesByName, which expects it without the .exe
            // extension, and each running instance becomes its own row. For example, two copies of
            // one program give two rows with the same description and different IDs. The list view
            // source is replaced on every call, so it shows only what is running now.
            bool processdetected = false;
            CloseTheseAppsProcessDetails Objprocesslist = null;
            List<CloseTheseAppsProcessDetails> info = new List<CloseTheseAppsProcessDetails>();
            
            foreach (DictionaryEntry entry in ProcessesToStop)
            {
                Process[] theProcesses;
                theProcesses = Process.GetProcessesByName(entry.Key.ToString());
                if (theProcesses.Length > 0)
                {
                    foreach (Process diffprocess in theProcesses)
                    {
                        Objprocesslist = new CloseTheseAppsProcessDetails();
                        Objprocesslist.ProcessName = diffprocess.ProcessName;
                        Objprocesslist.ProcessID = diffprocess.Id.ToString();
                        Objprocesslist.ProcessDesc = Convert.ToString(entry.Value);
                        info.Add(Objprocesslist);
                    }
                    processdetected = true;                        
                }
            }
             //showing the list for process to be stopped
            ClistView.ItemsSource = info;

            // True when at least one listed name has a running instance.
            return processdetected;
           
        }

        /// <summary>
        /// TryAgain button click
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">event arguments</param>
        [SecuritySafeCritical]
        private void CloseTheseAppsFormTryAgain_Click(object sender, EventArgs e)
        {
            // Next is enabled only after a check finds nothing running; if a program has been
            // started again, a later check disables it once more.
            if (!SomethingToShow())
            {
                CloseTheseAppsFormNext.IsEnabled = true;
            }
            else
            {
                CloseTheseAppsFormNext.IsEnabled = false;
            }
        }

        /// <summary>
        /// Form Load event
        /// </summary>
        private void CloseTheseAppsForm_Load(object sender, RoutedEventArgs e)
        {
            if (State == null)
                return;
            // FORMINDEX 0 marks the first form of the sequence, which has no Back step; the
            // localized title is applied only on later forms.
            if (((int)State[StateConstants.FORMINDEX]) == 0)
            {
                CloseTheseAppsFormBack.Visibility = Visibility.Hidden;
            }
            else
            {
                Title = lss.LocalizedFormTitle;
            }
            // Queued at background priority so it runs after loading has finished; it restores,
            // activates and focuses the window and raises Topmost again.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => 
            {
                WindowState = System.Windows.WindowState.Normal;
                Activate();
                this.Focus(); 

                Topmost = true; 
            }));

            // Without install options, the guide button stays hidden.
            if (MyOpts != null)
            {
                // The install guide button is shown only when the InstallGuideButton option is set.
                if (MyOpts.Contains(CInstallOptions.Options.InstallGuideButton))
                {
                    CloseTheseAppsViewInstallGuide.Visibility = Visibility.Visible;
                }
                else
                {
                    CloseTheseAppsViewInstallGuide.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                CloseTheseAppsViewInstallGuide.Visibility = Visibility.Hidden;
            }
            
           
        }

        /// <summary>
        /// To view install guide "view install guide" button is clicked
        /// </summary>
        private void CloseTheseAppsViewInstallGuide_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Topmost is dropped first so the guide can come to the front; the guide is given the
            // folder of the setup XML file.
            Topmost = false;
            HelpFileNode.DisplayInstallGuide(Path.GetDirectoryName(props[StateConstants.XMLFILE] as string),MyOpts,props);
        }
        #endregion public  method region

        #region closing handling
        private void CloseTheseAppsForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the Alt+F4 combination is recorded, and the flag is consumed by the next
            // closing event.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
            {
                bFormClosing = true;
            }
        }
        private void CloseTheseAppsForm_FormClosing(object sender, CancelEventArgs e)
        {
            // A close caused by Alt+F4 is cancelled and the flag reset, so other closes, such as
            // the one from setting DialogResult, go through.
            if (bFormClosing)
            {
                e.Cancel = true;
                bFormClosing = false;
            }
        }
       #endregion//closing handling
    }



}
