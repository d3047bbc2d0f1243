/*
 * Asks the user for missing install media. It first scans CD-ROM drives for a disc with the
 * expected volume label and file, and otherwise lets the user pick the file in an open-file
 * dialog. Both routes end in SearchForInstallFile, which requires the file to exist and then
 * validates it in one of three ways: against an MSI's upgrade code, product code and version
 * range; against setup.xml's product id and display version; or by existence alone. On success the
 * found path goes to retPath, DialogResult becomes true, and the install-files folder is written
 * through InstallFilesDirectoryPath into the shared StateInfo. A later InternalShowDialog call
 * reuses that stored folder to return a path without showing the window.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Forms;
using System.Diagnostics;
using IxtaVan;
using IxtaVan.Models;
using System.Security;
using System.Text.RegularExpressions;
using System.Collections;
using System.Xml;
using IxtaVan.ViewModels;
using System.Diagnostics.CodeAnalysis;

namespace IxtaVan.NextGen
{  
    // This form provides the browse office file dialog for cases where the install files cab file is , 
    // missing or corrupt
    public partial class BrowseForMedia : Window
    {
        /// <summary>
        /// Fallback appended to the user message when BmArguments.SearchFileName is null or empty,
        /// so the prompt is still completed.
        /// </summary>
        private const string CONSTFILE = "the file";

        /// <summary>
        /// Caller-supplied arguments. Several methods write into this object (SearchFileName,
        /// XmlFile, MinGuiXMLPath and StateInfo), so those changes carry into later checks made by
        /// this window.
        /// </summary>
        private Models.BrowseForMediaArgs bmArguments;

        public Models.BrowseForMediaArgs BmArguments
        {
            get { return bmArguments; }
            set { bmArguments = value; }
        }

        /// <summary>
        /// Raised by the KeyDown handler on Alt+F4 and reset by the closing handler after it
        /// cancels that one close.
        /// </summary>
        private bool bFormClosing;
     
        /// <summary>
        /// Title built in BrowseForMedia_Load and reused as the caption of every warning box. It
        /// stays null if Load closed the window through the early CD check.
        /// </summary>
        private string TitleText;

        /// <summary>
        /// Id of the registered QueryCancelAutoPlay message. A value of 0 means it is not yet
        /// registered, and WndProc registers it on the first message it receives.
        /// </summary>
        private uint QCAPmessageID = 0;		
        private LocalizedStrings lss;

        /// <summary>
        /// Full path of the located file. It is set by CheckCD, the Browse handler or
        /// InternalShowDialog, and callers read it through RetPath once the dialog returns.
        /// </summary>
        private string retPath;

        public string RetPath
        {
            get { return retPath; }
            set { retPath = value; }
        }

     
        private string installFilesDirectoryPath;

        /// <summary>
        /// Folder where the install files were found. Reading never returns null, because null is
        /// replaced by an empty string and stored. Every assignment is also written to
        /// BmArguments.StateInfo under INSTALLFILESDIRECTORYPATH, where InternalShowDialog reads
        /// it, so BmArguments must be set before assigning.
        /// </summary>
        public String InstallFilesDirectoryPath
        {
            get
            {
                if (installFilesDirectoryPath == null)
                {
                    installFilesDirectoryPath = string.Empty;
                }
                return installFilesDirectoryPath;
            }
            set
            {
                this.installFilesDirectoryPath = value;
                this.BmArguments.StateInfo[StateConstants.INSTALLFILESDIRECTORYPATH] = this.installFilesDirectoryPath;
            }
        }

        private String msiPathToInstall;

        /// <summary>
        /// Assigned only by GetMsiPathToInstall from a product node's msipath attribute, so it
        /// stays null until that finds one.
        /// </summary>
        public String MsiPathToInstall
        {
            get { return msiPathToInstall; }
        }

        /// <summary>
        /// Stores the arguments and localizer before InitializeComponent so they exist when window
        /// handlers run. Any exception is traced and swallowed, so construction always returns,
        /// possibly without the controls created. The MouseLeftButtonDown handler lets the window
        /// be dragged by pressing on its surface.
        /// </summary>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public BrowseForMedia(Models.BrowseForMediaArgs bmArgs)
        {
            try
            {
                this.BmArguments = bmArgs;
                
                lss = bmArgs.Localizer;
                InitializeComponent();
                this.MouseLeftButtonDown += (p, q) => DragMove();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception caught in BrowseForMedia constructor. " +
                    "Exception - " + e.Message +
                    " Stack trace is " + e.StackTrace, TraceEventType.Warning.ToString());
            }
        }

        /// <summary>
        /// Values equal the codes GetDriveType returns, which is what lets CheckCD cast the raw
        /// result directly to this enum.
        /// </summary>
        public enum VolumeType
        {
            Unknown = 0,    // Drive type can't be determined.
            Invalid = 1,    // The root directory doesn't exist
            Removable = 2,  // The drive is a type that has removable media. For example, floppy drives or removable hard disks.
            Fixed = 3,      // The drive has fixed media and is a type that can only be accessed through a local bus. For example, local hard disks.
            Remote = 4,     // The drive is a remote (network) drive
            CDROM = 5,      // The drive is a CD-ROM drive
            RAMDisk = 6     // The drive is a RAM disk.
        }

        /// <summary>
        /// Takes a drive root such as D:\ and returns its type code.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern long GetDriveType(string driveLetter);

        /// <summary>
        /// Hook for raw window messages. The registered QueryCancelAutoPlay message is answered
        /// with 1, and handled is set so WPF does no further processing. This tells the shell to
        /// cancel AutoPlay, so inserting the requested disc while this window is in front doesn't
        /// raise an AutoPlay prompt over it. Every other message returns zero with handled left
        /// false, so normal processing continues.
        /// </summary>
        [SecuritySafeCritical]
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            if (this.QCAPmessageID == 0)
            {
                this.QCAPmessageID = RegisterWindowMessage("QueryCancelAutoPlay");
            }

            if (msg == this.QCAPmessageID)
            {
                SetWindowLong(hwnd, 0, 1);
                handled = true;
                return new System.IntPtr(1);
            }

            return System.IntPtr.Zero;
        }

        [DllImport("user32.dll",SetLastError=true,CharSet=CharSet.Auto)]
        private static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll")]
        [SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.Runtime.InteropServices.DllImportAttribute.#SetLastError")]
        [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, Int32 dwNewLong);

        /// <summary>
        /// The HWND only exists once the source is initialized, so the message hook is attached
        /// here and not in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            
            HwndSource hwndSource = System.Windows.PresentationSource.FromVisual(this) as HwndSource;

            // Add the windows message proc hook
            hwndSource.AddHook(WndProc);
        }      

        /// <summary>
        /// On a window opened with ShowDialog, assigning DialogResult closes it and makes
        /// ShowDialog return false.
        /// </summary>
        private void BrowseForMediaCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Runs when the window loads. If CheckCD finds valid media already inserted, the window
        /// closes at once with true and none of the text is filled in. Otherwise the product label,
        /// title, browse box and user message are prepared.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        private void BrowseForMedia_Load(object sender, RoutedEventArgs e)
        {
            if (CheckCD())
            {
                this.DialogResult = true;
            }
            else
            {            
                //Form is loaded, we need to do some preprocing to the 
                string productName = BmArguments.ProductName;
                string verStr = "";

                // A range is shown only when MaxVersion is non-empty and differs from MinVersion
                // ignoring case. Min "1.0" with Max "2.0" gives "1.0 - 2.0", while Max "" or "1.0"
                // gives just "1.0".
                if ((bmArguments.MaxVersion != string.Empty) &&
                    bmArguments.MaxVersion.ToLower().CompareTo(bmArguments.MinVersion.ToLower()) != 0)
                {
                    verStr = bmArguments.MinVersion + " - " + bmArguments.MaxVersion;
                }
                else
                {
                    verStr = bmArguments.MinVersion;
                }
                    
                // When the product name already equals the version text, ignoring case, it is
                // shown once instead of twice.
                if (productName.ToLower() == verStr.ToLower())
                {
                    MissingCDLabel.Text = productName;
                }
                else
                {
                    MissingCDLabel.Text = productName + "  " + verStr;
                }

                //Generate the title text for BrowseForMedeia - for example
                //1. If BrowseForMedia is for MergeModule, Title is MergeModule name + BrowseForMedia - > 'Outlook Tools BrowseforMedia'
                //2. If BrowseForMedia is for Patch, main product name + Provided title -> 'Office 2007 Media Required'
                string partialTitleText = this.Title;
                // The XAML title is read first and becomes the suffix, so MainProductName "Suite"
                // with title "Media Required" yields "Suite Media Required". TitleText keeps the
                // same string for the warning boxes.
                this.TitleText = this.Title = bmArguments.MainProductName + " " + partialTitleText;

                // An empty destination leaves the browse box with its XAML text. Otherwise the
                // folder is shown without a trailing install-files folder.
                if (bmArguments.DestinationFolder != "")
                {
                    BrowseTextBox.Text = ProcessAndShowDestinationFolder(bmArguments.DestinationFolder);
                }
                //Some files which do not require XMLs and have maxversion as empty in such cases
                //we need to go ahead and look at find location step for that filename itself.
                if (!string.IsNullOrEmpty(BmArguments.SearchFileName))
                {
                    // The user message is completed by appending the expected file name, or the
                    // fallback text when none is given.
                    UserMessageLabel.Text = UserMessageLabel.Text + BmArguments.SearchFileName;
                }
                else
                {
                    UserMessageLabel.Text = UserMessageLabel.Text + CONSTFILE;
                }
            }
        }

        /// <summary>
        /// Drops a trailing install-files folder name, compared case-insensitively after trimming,
        /// so the user sees the media root. Any other path is returned unchanged.
        /// </summary>
        private string ProcessAndShowDestinationFolder(string DestinationFolder)
        {
            string finalDestinationFolder = string.Empty;
            string lowerCaseDestinationFolder = DestinationFolder.ToLower().Trim();
            string installFilesFolder = Helper.INSTALLFILESFOLDERNAME;
            installFilesFolder = installFilesFolder.ToLower().Trim();

            if (lowerCaseDestinationFolder.EndsWith(installFilesFolder))
            {
                // Removes the folder name plus one separator character. With a folder name N
                // characters long, "E:\Pkg\" followed by that name loses N + 1 characters and
                // becomes "E:\Pkg".
                finalDestinationFolder = DestinationFolder.Trim().Substring(0, (DestinationFolder.Length - (installFilesFolder.Length + 1)));
            }
            else
            {
                finalDestinationFolder = DestinationFolder;
            }

            return finalDestinationFolder;
        }

        /// <summary>
        /// OK re-scans the CD-ROM drives only; a successful Browse has already closed the window,
        /// so no browsed path is involved here. If no drive holds valid media, a warning is shown
        /// and the window stays open.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        private void BrowseForMediaOK_Click(object sender, RoutedEventArgs e)
        {            
            //Check for the file location - 
            // checks validity of the file given the checks in BMArguments requirement
            // - for example, it checks if the file is CD, if CD, then makes sure CD is valid CD 
            // by looking at its XML. 
            if (!CheckCD())
            {
                string incorrectFileText = lss.GetLocalizedTextFor("BMIncorrectFile");
                DisplayMessageBox.Show(incorrectFileText, TitleText, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.Warning);
            }
            else
            {
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Checks each logical drive in the order Directory.GetLogicalDrives returns them,
        /// searching only CD-ROM drives. The first drive whose disc passes SearchForInstallFileInCD
        /// wins: its path is stored in retPath and the loop stops. Returns false when no drive
        /// qualifies, leaving retPath unchanged.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        public bool CheckCD()
        {
            bool flag = false;

            string[] drives = Directory.GetLogicalDrives();

            VolumeType symbol = VolumeType.Invalid;
            foreach (string drive in drives)
            {
                // GetDriveType's result is narrowed to uint and mapped onto VolumeType, and only
                // the CDROM value leads to a search.
                symbol = (VolumeType)(uint)GetDriveType(drive);
                
                if (symbol.Equals(VolumeType.CDROM))
                {
                    flag = SearchForInstallFileInCD(drive);
                    if (flag)
                    {
                        // Drive roots end in a separator, so "D:\" plus "setup.exe" gives
                        // "D:\setup.exe". If ProcessRelativePathInCD prefixed SearchFileName with
                        // "x64", the result is "D:\x64\setup.exe".
                        this.retPath = drive + BmArguments.SearchFileName;
                        break;
                    }
                }
            }

            return flag;
        }

        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private void BrowseForMediaBrowse_Click(object sender, RoutedEventArgs e)
        {
            //Browse button is clicked and we want to serach for the 
            // 1) Cab file given at the search location
            // 2) XML file for the corresponding cab file..
            // As a special case, when MSI file given 
            // 1) Find the msi file
            // 2) Find the CAB file
            // 3) Find the XML file.
            
            using (OpenFileDialog openFileDlg = new OpenFileDialog())
            {
                // The dialog is filtered on the bare file name of SearchFileName. After a pick,
                // the folder may be adjusted by ExeRelativePath and the name is checked against
                // the expected one. SearchForInstallFile then validates the combined path before
                // the window closes with true.
                string shortFileName = System.IO.Path.GetFileName(this.bmArguments.SearchFileName);

                // Explore computers' files always
                //following file opens "My Computer"
                openFileDlg.InitialDirectory = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";
                openFileDlg.FileName = shortFileName;
                // A filter of the form "name|name" uses the name both as the label and as the
                // pattern, so only files with exactly that name are listed.
                openFileDlg.Filter = shortFileName + "|" + shortFileName;
                if (openFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string selectedFilePath = openFileDlg.FileName;
                    Trace.WriteLine("Selected file is " + openFileDlg.FileName, TraceEventType.Information.ToString());
                    string setupDir = System.IO.Path.GetDirectoryName(selectedFilePath);
                    // From here on selectedFilePath holds only the file name, which the name
                    // comparison below uses.
                    selectedFilePath = Path.GetFileName(selectedFilePath);

                    // setupDir is redirected into ExeRelativePath when the expected file exists
                    // there (see ProcessRelativePath).
                    setupDir = ProcessRelativePath(setupDir, shortFileName);
                    string retPathBeforeCheck = string.Empty;
                    // The expected name, not the picked one, is joined to the folder. The
                    // comparison below ignores case, so the two can differ only in casing.
                    string temp = retPathBeforeCheck = System.IO.Path.Combine(setupDir, shortFileName);

                    // Did user select the file we wanted?
                    string fileToCheckAgainst = System.IO.Path.GetFileName(bmArguments.SearchFileName);

                    // Case-insensitive invariant comparison: picking "SETUP.EXE" for an expected
                    // "setup.exe" passes, while any other name shows the incorrect-file warning.
                    if (selectedFilePath.ToUpperInvariant().CompareTo(fileToCheckAgainst.ToUpperInvariant()) == 0)
                    {
                        // User selected the file we wanted...               
                        if (SearchForInstallFile(temp) == true)
                        {
                            // So set as new return path...
                            this.retPath = retPathBeforeCheck;
                            Trace.WriteLine("retPath is set to " + this.retPath, TraceEventType.Information.ToString());
                            this.DialogResult = true;
                        }
                        else
                        {
                            // Clearing the folder also clears the StateInfo entry, so a rejected
                            // pick leaves no stored media path for InternalShowDialog.
                            InstallFilesDirectoryPath = string.Empty;
                            DisplayMessageBox.Show(lss.GetLocalizedTextFor("BMDoesntMatch"), TitleText, 
                                DisplayMessageBoxButton.OK, DisplayMessageBoxImage.Warning);
                        }
                    }
                    else
                    {
                        string incorrectFileText = lss.GetLocalizedTextFor("BMIncorrectFile");
                        DisplayMessageBox.Show(incorrectFileText, TitleText, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Appends ExeRelativePath to the chosen folder and keeps the result only if the file
        /// exists there. With "E:\Media", relative path "x64" and "setup.exe", it returns
        /// "E:\Media\x64" when "E:\Media\x64\setup.exe" exists and "E:\Media" otherwise. An empty
        /// relative path returns the folder unchanged.
        /// </summary>
        private string ProcessRelativePath(string setupDir, string filename)
        {
            string oldSetupDir = setupDir;
            if (!string.IsNullOrEmpty(bmArguments.ExeRelativePath))
            {
                setupDir = System.IO.Path.Combine(setupDir, bmArguments.ExeRelativePath);
                if (!System.IO.File.Exists(System.IO.Path.Combine(setupDir, filename)))
                {
                    Trace.WriteLine("processed relative path is " + System.IO.Path.Combine(setupDir, filename) + 
                        " and file does not exists " , TraceEventType.Information.ToString());
                    Trace.WriteLine("returning the original selected path " + oldSetupDir, TraceEventType.Information.ToString());
                    return oldSetupDir;
                }
            }
            return setupDir;
        }

        /// <summary>
        /// Validates one CD drive root. A volume label must be configured and the disc's label must
        /// equal it (by string CompareTo) before the file itself is checked. A label mismatch
        /// returns false without touching state, while a failed file check also clears
        /// InstallFilesDirectoryPath and its StateInfo entry.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        private bool SearchForInstallFileInCD(string searchPath)
        {            
            // Must run before fileToCheckAgainst is built, because it may rewrite SearchFileName
            // to include ExeRelativePath.
            ProcessRelativePathInCD(searchPath);
            string fileToCheckAgainst = searchPath + BmArguments.SearchFileName;
            
            CDVolumeReader cdreader = new CDVolumeReader(searchPath);
            if (BmArguments.CdVolumeLabel != null &&
                BmArguments.CdVolumeLabel != string.Empty &&
                cdreader.WorkingDirVolume.CompareTo(BmArguments.CdVolumeLabel) == 0)
            {
                    if (SearchForInstallFile(fileToCheckAgainst) == true)
                    {
                       return true;
                    }
                    else
                    {
                        this.InstallFilesDirectoryPath = string.Empty;
                        return false;
                    }
            }
            return false;
        }

        /// <summary>
        /// If the file exists under ExeRelativePath on this drive, this rewrites
        /// BmArguments.SearchFileName to that relative form, so "setup.exe" becomes
        /// "x64\setup.exe". The change stays on the shared arguments, so the retPath that CheckCD
        /// builds uses the prefixed name.
        /// </summary>
        private void ProcessRelativePathInCD(string searchpath)
        {
            if (!string.IsNullOrEmpty(BmArguments.ExeRelativePath))
            {
                string tsearchPath = System.IO.Path.Combine(BmArguments.ExeRelativePath, bmArguments.SearchFileName);
                tsearchPath = System.IO.Path.Combine(searchpath, tsearchPath);
                if (System.IO.File.Exists(tsearchPath))
                {
                    BmArguments.SearchFileName = System.IO.Path.Combine(BmArguments.ExeRelativePath, bmArguments.SearchFileName);
                    Trace.WriteLine(" process relative path in CD is " + tsearchPath, TraceEventType.Information.ToString());
                }
            }
        }

        /// <summary>
        /// Validates a full path. The file must exist, and then one of three rules applies. With an
        /// .msi ValidateMsi, that MSI must sit in the same folder (unless it is the file itself)
        /// and pass CheckMSIFile. Otherwise, with an XmlFile configured, setup.xml is located
        /// beside the file or in its install-files subfolder and must pass CheckXML. With neither
        /// configured, existence alone returns true.
        /// </summary>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private bool SearchForInstallFile(string searchFullPathFile)
        {
            Trace.WriteLine("In SearchForInstallFile, full path is " + searchFullPathFile, 
                TraceEventType.Information.ToString());
            if(!System.IO.File.Exists(searchFullPathFile))
            {
                 Trace.WriteLine("Search for Install file - file is missing " + searchFullPathFile,
                    TraceEventType.Error.ToString());
                return false;
            }
            string basePath = System.IO.Path.GetDirectoryName(searchFullPathFile);
            //For VS Tools, some files are zip files and we should not compare with Upgrade Code
            //If the SearchFileName is an msi. We will check upgrade code and product code.

            if (bmArguments.ValidateMsi != null && bmArguments.ValidateMsi != string.Empty &&
            System.IO.Path.GetExtension(bmArguments.ValidateMsi).ToLower() == ".msi")
            {
                // If the searched file is itself the MSI, the existence check above is enough.
                // Otherwise the MSI must be in basePath itself, because passing false skips the
                // install-files subfolder and leaves InstallFilesDirectoryPath untouched.
                if ((System.IO.Path.GetFileName(searchFullPathFile).ToLower() != System.IO.Path.GetFileName(bmArguments.ValidateMsi).ToLower())
                    && (!IsFileExists(bmArguments.ValidateMsi, basePath,false)))
                {
                    Trace.WriteLine("Search for Install file - validating MSI file is missing. Msi is " + bmArguments.ValidateMsi + "basepath is "
                        + basePath, TraceEventType.Error.ToString());
                    return false;
                }

                Trace.WriteLine(basePath + bmArguments.ValidateMsi);
                // The MSI is read from basePath, where the checks above confirmed it.
                CDMSIReader msiReader = new CDMSIReader(System.IO.Path.Combine(basePath, bmArguments.ValidateMsi));
                if (CheckMSIFile(msiReader) == false)
                {
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(bmArguments.XmlFile))
            {
                // Products never had setup.xml or custom.xml quite often, unless the media maintainer
                // made changes to the settings.cfg file. Hence the change to always pick setup.xml as the file
                bmArguments.XmlFile = "setup.xml";

                // Each lookup below also records where setup.xml was found: MinGuiXMLPath in
                // min-GUI mode, otherwise InstallFilesDirectoryPath. pathToCheckAgainst is built
                // from that record, so the lookup must come first.
                if (BmArguments.MinGuiMode)
                {
                    if (!IsFileExistsMinGuiMode(bmArguments.XmlFile, basePath))
                    {
                        Trace.WriteLine("Search for setup xml file - setup xml file is missing ",
                            TraceEventType.Error.ToString());
                        return false;
                    }
                }
                else
                {
                    if (!IsFileExists(bmArguments.XmlFile, basePath))
                    {
                        Trace.WriteLine("Search for setup xml file - setup xml file is missing ",
                            TraceEventType.Error.ToString());
                        return false;
                    }
                }
                // check the xml file
                string pathToCheckAgainst = string.Empty;
                if (BmArguments.MinGuiMode)
                {
                    pathToCheckAgainst = Path.Combine(BmArguments.MinGuiXMLPath, bmArguments.XmlFile);
                }
                else
                {
                    pathToCheckAgainst = Path.Combine(InstallFilesDirectoryPath, bmArguments.XmlFile);
                }
                // MinVersion is passed as the display version that setup.xml must carry.
                return CheckXML(
                    pathToCheckAgainst,
                    bmArguments.ProductCode,
                    bmArguments.MinVersion,
                    bmArguments.ComponentGuid);
            }

            // Reached after the MSI checks pass, or when neither an .msi ValidateMsi nor an
            // XmlFile is configured, leaving existence as the only test.
            return true;
        }

        /// <summary>
        /// Looks for fileName in basePath, then in basePath's install-files subfolder. With the
        /// flag true and not in min-GUI mode, it records the folder where the file was found in
        /// InstallFilesDirectoryPath, and so in StateInfo; on a miss that property is left as
        /// basePath. With the flag false or in min-GUI mode, only basePath is checked and nothing
        /// is recorded.
        /// </summary>
        private bool IsFileExists(string fileName, string basePath, bool setInstallFilesDirectoryPath = true)
        {
            bool isFileExists = false;
            if (!System.IO.File.Exists(System.IO.Path.Combine(basePath, fileName)))
            {
                if (setInstallFilesDirectoryPath == true && !BmArguments.MinGuiMode)
                {
                    // Assigns only when the value differs, so StateInfo is rewritten only on a
                    // change.
                    if (InstallFilesDirectoryPath != basePath)
                    {
                        InstallFilesDirectoryPath = basePath;
                    }
                    if (System.IO.File.Exists(System.IO.Path.Combine(
                        System.IO.Path.Combine(InstallFilesDirectoryPath, Helper.INSTALLFILESFOLDERNAME), fileName)))
                    {
                        InstallFilesDirectoryPath = System.IO.Path.Combine(InstallFilesDirectoryPath, Helper.INSTALLFILESFOLDERNAME);
                        isFileExists = true;
                    }
                }
            }
            else
            {
                if (setInstallFilesDirectoryPath == true && !BmArguments.MinGuiMode)
                {
                    InstallFilesDirectoryPath = basePath;
                }
                isFileExists = true;
            }
            return isFileExists;
        }

        /// <summary>
        /// Same two-place search as IsFileExists, used in min-GUI mode. It records the folder in
        /// BmArguments.MinGuiXMLPath instead of InstallFilesDirectoryPath and leaves StateInfo
        /// alone. On a miss, MinGuiXMLPath keeps its previous value.
        /// </summary>
        private bool IsFileExistsMinGuiMode(string fileName, string basePath)
        {
            bool isFileExists = false;
            if (!System.IO.File.Exists(System.IO.Path.Combine(basePath, fileName)))
            {
                if (System.IO.File.Exists(System.IO.Path.Combine(
                    System.IO.Path.Combine(basePath, Helper.INSTALLFILESFOLDERNAME), fileName)))
                {
                    BmArguments.MinGuiXMLPath = System.IO.Path.Combine(basePath, Helper.INSTALLFILESFOLDERNAME);
                    isFileExists = true;
                }
            }
            else
            {
                BmArguments.MinGuiXMLPath = basePath;
                isFileExists = true;
            }
            return isFileExists;
        }

        /// <summary>
        /// Similar to Show dialog, but performs some internal synchronization
        /// This function is called by InstallController for the backplane user
        /// Shows the BrowseForMedia dialog. If Media is already available overrides the control and returns
        /// passing RetPath appropriately. InstallController depends on RetPath to continue
        /// </summary>
        /// <returns>true if the setup can be run, false if setup should be canceled</returns>
        public bool? InternalShowDialog()
        {

            // Decides whether the window needs to appear at all. With no install-files folder
            // stored in StateInfo, it falls back to ShowDialog. If a folder is stored and retPath
            // is empty, a stored path containing the install-files folder name yields its parent
            // plus setup.exe as retPath, and true is returned without showing anything. An already
            // set retPath is kept and true returned.
            Trace.WriteLine("Entered InternalShowDialog",TraceEventType.Information.ToString());
            string installFilesPath = this.bmArguments.StateInfo[StateConstants.INSTALLFILESDIRECTORYPATH] as string;
            if (string.IsNullOrEmpty(installFilesPath))
            {
                //No INSTALLFILESDIRECTORYPATH set, nothing to overide control to, show dialog and let use browse for media
                return ShowDialog();                
            }

            Trace.WriteLine("stored install files directory path is " + installFilesPath);
            // Example: a stored path of "E:\Media\" plus the install-files folder name is combined
            // with "..", and GetFullPath gives "E:\Media"; the later step makes retPath
            // "E:\Media\setup.exe". A stored path not containing that name (case-sensitive) leaves
            // retPath empty, and the window is shown.
            if (string.IsNullOrEmpty(retPath))
            {
                //We have media stored in StateInfo, we need to use that to pass the correct RetPath to InstallController
                //When no RetPath is set in BrowseForMedia, then search if we need to find the parent directory of the set INSTALLFILESDIRECTORYPATH
                if ((bmArguments.StateInfo[StateConstants.INSTALLFILESDIRECTORYPATH] as string).Contains(Helper.INSTALLFILESFOLDERNAME))
                {
                    //Set the one level up parent path from INSTALLFILESDIRECTORYPATH
                    //This is the backplane stored path, this can be used regardless if this is a CD or network path
                    retPath = Path.GetFullPath(Path.Combine(bmArguments.StateInfo[StateConstants.INSTALLFILESDIRECTORYPATH] as string, ".."));
                }


                if (string.IsNullOrEmpty(retPath))
                {
                    //If we cannot find a retpath this way, we just have to show the form and let user browse for media
                    return ShowDialog();
                }

                //We cannot just set the parent directory path, we need to set the file, so go one more level up, to set the setup.exe
                //when returning the path to the InstallController, because InstallController internally parses the parent of the parent directory
                //to set INSTALLLFILESDIRECTORYPATH again and expects to find the files there.
                retPath = Path.Combine(retPath, "setup.exe");
            }

            // On every path that reaches here, retPath is non-empty, so true is returned without
            // the window showing.
            if (retPath != null)
            {
                Trace.WriteLine("retpath is " + retPath);
            }

            //We have a valid RetPath, so return true
            
            return true;
        }

        /// <summary>
        /// Finds the product element whose guid attribute equals ProductGuid under
        /// mainproduct/products and copies its msipath attribute into msiPathToInstall. When the
        /// document is null, no node matches or the attribute is absent, the field keeps its
        /// previous value. Exceptions are traced as warnings and not rethrown.
        /// </summary>
        private void GetMsiPathToInstall(XmlDocument xDoc, string ProductGuid)
        {
            try
            {
                // The leading // matches the path at any depth, so guid "{ABC}" selects
                // //mainproduct/products/product[@guid='{ABC}'].
                String xPath = "//mainproduct/products/product[@guid='" + ProductGuid + "']";

                if (xDoc != null)
                {
                    XmlNode xNode = xDoc.SelectSingleNode(xPath);
                    if (xNode != null)
                    {
                        XmlAttributeCollection xAttributeCollection = xNode.Attributes;
                        if (xAttributeCollection != null)
                        {
                            XmlNode xNamedNode = xAttributeCollection.GetNamedItem("msipath");
                            if (xNamedNode != null)
                            {
                                msiPathToInstall = xNamedNode.Value;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string exceptionStr = "Exception thrown in BrowseForMedia:CheckMSIFile. Exception- " + e.Message + System.Environment.NewLine;
                exceptionStr += e.StackTrace;
                Trace.WriteLine(exceptionStr, TraceEventType.Warning.ToString());
            }
        }

        /// <summary>
        /// Returns true only when setup.xml loads, its root element is mainproduct, its id
        /// attribute equals productCode, and its displayversion attribute, if present, equals
        /// displayVersion. Example: id="P1" displayversion="1.0" matches ("P1", "1.0") but not
        /// ("P1", "1.1"), and with no displayversion an id match alone is enough. Load or parse
        /// errors are traced and give false.
        /// </summary>
        private bool CheckXML(string xmlPath, string productCode, string displayVersion, string compGuid)
        {
            bool fileMatch = false;

            try
            {
                XmlDocument xDoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched while loading.
                xDoc.XmlResolver = null;
                xDoc.Load(xmlPath);
                
                // Selecting relative to the document finds mainproduct only as the root element,
                // so any other root gives false.
                XmlNode xNode = xDoc.SelectSingleNode("mainproduct");
                if (xNode != null)
                {
                    XmlAttributeCollection xAttributeCollection = xNode.Attributes;
                    XmlAttribute idAttribute = xAttributeCollection["id"];
                    if (idAttribute != null)
                    {
                        String compareWithId = idAttribute.Value;
                        if (compareWithId.CompareTo(productCode) == 0)
                        {
                            fileMatch = true;
                        }
                        XmlAttribute displayVersionAttribute = xAttributeCollection["displayversion"];

                        // fileMatch is false here unless the id matched, so displayversion is
                        // compared only after a successful id match.
                        if (fileMatch && displayVersionAttribute != null)
                        {
                            String compareWithDisplayVersion = displayVersionAttribute.Value;
                            if (compareWithDisplayVersion.CompareTo(displayVersion) == 0)
                            {
                                fileMatch = true;
                            }
                            else
                            {
                                fileMatch = false;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("CheckXml exception - " + e.Message + " Stack trace is " + e.StackTrace + " " + e.Message, TraceEventType.Error.ToString());
                fileMatch = false;
            }

            return fileMatch;
        }

        /// <summary>
        /// Applies the checks in order and stops at the first failure. The upgrade code must be
        /// set, differ from the GUID literal excluded below, and equal the MSI's. The product code
        /// must match when one is configured. The MSI version must be at least MinVersion and at
        /// most MaxVersion when those are set. Example: MSI "12.0.4518" passes Min "12.0.4000" with
        /// Max "12.0.9999". Any exception is traced and yields false.
        /// </summary>
        private bool CheckMSIFile(CDMSIReader msiReader)
        {

            try
            {
                if (bmArguments.UpgradeCode != null &&
                    bmArguments.UpgradeCode != "{00000000-0000-0000-0000-000000000000}" && 
                    msiReader.CDUpgradeCode.CompareTo(bmArguments.UpgradeCode) == 0)
                {
                    Trace.WriteLine("CheckMSIFile has matched upgrade codes " + bmArguments.UpgradeCode,
                        TraceEventType.Information.ToString());

                }
                else
                {
                    Trace.WriteLine("CheckMSIFile upgrade code mismatch: require " + bmArguments.UpgradeCode + " but found " + msiReader.CDUpgradeCode,
                        TraceEventType.Information.ToString());
                    return false;
                }
                if (!string.IsNullOrEmpty(bmArguments.ProductCode) && msiReader.CDProductCode.CompareTo(bmArguments.ProductCode) != 0)
                {
                    Trace.WriteLine("CheckMSI file returning false for ProductCode mismatch, require " + bmArguments.ProductCode + " but found " + msiReader.CDProductCode,
                        TraceEventType.Information.ToString());
                    return false;                    
                }                
                if(!string.IsNullOrEmpty(bmArguments.MinVersion) && !versionEqualOrGreater(msiReader.CDVersion, bmArguments.MinVersion))
                {
                    return false;
                }
                if(!string.IsNullOrEmpty(bmArguments.MaxVersion) && !versionLessToOrEqual(msiReader.CDVersion, bmArguments.MaxVersion))
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                string exceptionStr = "Exception thrown in BrowseForMedia:CheckMSIFile. Exception - " + e.Message + System.Environment.NewLine;
                exceptionStr += e.StackTrace;
                Trace.WriteLine(exceptionStr, TraceEventType.Warning.ToString());
                return false;
            }

            Trace.WriteLine("Check Msi File is returnign true", TraceEventType.Information.ToString());
            return true;
        }

        /// <summary>
        /// Compares up to four numeric parts and returns true only if each present part is equal
        /// and both versions end at the same position. "12.0" against "12.0" unpacks to [12, 0, -1,
        /// -1] twice and stops at slot 2 with true. "12.0" against "12.0.0" is false, because slot
        /// 2 is missing on one side. Two strings without digits both unpack to -1 at slot 0 and
        /// compare equal.
        /// </summary>
        public static bool versionEqual(string version, string referenceVersion)
        {
            ArrayList curVersion = unpackVersionInfo(version);
            ArrayList refVersion = unpackVersionInfo(referenceVersion);

            bool isEqual = true;
            for (int i = 0; i < 4; i++)
            {
                int curMajor = (int)curVersion[i];
                int refMajor = (int)refVersion[i];

                // Cannot be null on both
                if (refMajor.Equals(-1) && curMajor.Equals(-1))
                {
                    break;
                }

                // Cannot be null only on one
                if (refMajor.Equals(-1) || curMajor.Equals(-1))
                {
                    isEqual = false;
                    break;
                }

                // Perform the check
                if (curMajor.Equals(refMajor))
                {
                    isEqual = true;
                }
                else
                {
                    isEqual = false;
                    break;
                }
            }
            return isEqual;
        }

        /// <summary>
        /// Returns true when version is at least referenceVersion, comparing parts left to right
        /// and stopping at the first larger or smaller part. A part missing on one side counts as 0
        /// and the scan continues, while a part missing on both sides at slot 0 gives false.
        /// Examples: "12.0.4518" against "12.0.4000" stops at slot 2 with true; "12" against "12.0"
        /// is true; "12.0" against "12.0.1" is false, since the missing 0 is less than 1.
        /// </summary>
        public static bool versionEqualOrGreater(string version, string referenceVersion)
        {
            ArrayList curVersion = unpackVersionInfo(version);
            ArrayList refVersion = unpackVersionInfo(referenceVersion);
            bool isGreater = true;
            for (int i = 0; i < 4; i++)
            {
                int curMajor = (int)curVersion[i];
                int refMajor = (int)refVersion[i];

                // Cannot be null on both
                if (refMajor.Equals(-1) && curMajor.Equals(-1))
                {
                    if (i.Equals(0))
                    {
                        isGreater = false;
                    }
                    else
                    {
                        isGreater = isGreater;
                    }
                    break;
                }

                // Cannot be null only on one
                if (refMajor.Equals(-1))
                {
                    // A missing reference part counts as 0, so any present non-negative part
                    // satisfies it, and the loop moves on to the next slot instead of stopping.
                    isGreater = isGreater && (curMajor >= 0);
                }
                else if (curMajor.Equals(-1))
                {
                    // A missing part in version counts as 0, so it passes only if the reference
                    // part is 0 too. Once false, the && keeps the result false.
                    isGreater = isGreater && (0 >= refMajor);
                }
                // Perform the check
                else if (curMajor > refMajor)
                {
                    isGreater = isGreater;
                    break;
                }
                else if (curMajor == refMajor)
                {
                    isGreater = isGreater;
                }
                else
                {
                    isGreater = false;
                    break;
                }
            }
            return isGreater;
        }

        /// <summary>
        /// Mirror of versionEqualOrGreater for version at most referenceVersion: the first smaller
        /// part gives true, the first larger gives false, and a missing part counts as 0.
        /// "12.0.4518" against "12.0" is false, because 4518 &lt;= 0 fails at slot 2, while "12.0"
        /// against "12.0.4518" is true. No parsable first part on either side gives false.
        /// </summary>
        public static bool versionLessToOrEqual(string version, string referenceVersion)
        {
            ArrayList curVersion = unpackVersionInfo(version);
            ArrayList refVersion = unpackVersionInfo(referenceVersion);

            bool isLess = true;
            for (int i = 0; i < 4; i++)
            {
                int curMajor = (int)curVersion[i];
                int refMajor = (int)refVersion[i];

                // Cannot be null on both
                if (refMajor.Equals(-1) && curMajor.Equals(-1))
                {
                    if (i.Equals(0))
                    {
                        isLess = false;
                    }
                    else
                    {
                        isLess = isLess;
                    }
                    break;
                }

               
                // Cannot be null only on one
                if (refMajor.Equals(-1))
                {
                    // A missing reference part counts as 0, so a present part passes only if it is
                    // 0.
                    isLess = isLess && (curMajor <= 0);
                }
                else if (curMajor.Equals(-1))
                {
                    isLess = isLess && (0 <= refMajor);
                }
                // Perform the check
                else if (curMajor < refMajor)
                {
                    isLess = isLess;
                    break;
                }
                else if (curMajor == refMajor)
                {
                    isLess = isLess;
                }
                else
                {
                    isLess = false;
                    break;
                }
            }
            return isLess;
        }

        /// <summary>
        /// Splits a version string into four ints, using -1 for a missing or unparsable part. The
        /// regex only gates the split: a string with no digit at all returns five -1 entries, and
        /// callers read indexes 0 to 3 only. "12.0.4518" gives [12, 0, 4518, -1], and "1.2.3.4.5"
        /// gives [1, 2, 3, 4], dropping the fifth part.
        /// </summary>
        private static ArrayList unpackVersionInfo(string version_string)
        {
            ArrayList tempArr = new ArrayList();

            // First find the major version in the string
            string regexpVersionMajor = @"(\d{1,4})(\.)?(\d{1,4})?(\.)?(\d{1,4})?(\.)?(\d{1,4})?";
            var rgx = new Regex(regexpVersionMajor);

            Match reMatch = rgx.Match(version_string);

            if (reMatch.Success)
            {
                // Parts come from a plain split on '.', not from the regex groups, so a part like
                // "v12" becomes -1 instead of 12.
                string[] actualVersions = version_string.Split('.');

                for (int i = 0; i < 4; i++)
                {
                    if (actualVersions.Length > i)
                    {
                        try
                        {
                            tempArr.Add(int.Parse(actualVersions[i]));
                        }
                        catch
                        {
                            // Non-numeric parts, empty parts (as in "12..1") and values beyond int
                            // range throw here and are stored as -1.
                            tempArr.Add(-1);
                        }
                    }
                    else
                    {
                        tempArr.Add(-1);
                    }
                }
            }
            else
            {
                for (int i = 0; i < 5; i++)
                {
                    tempArr.Add(-1);
                }
            }
            return tempArr;
        }

        /// <summary>
        /// In WPF, Alt combinations arrive as Key.System with the real key in SystemKey, which is
        /// why Alt+F4 is detected through SystemKey.
        /// </summary>
        private void BrowseForMedia_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
            {
                // one of the paths to standard close 
                this.bFormClosing = true;	
            }
        }

        /// <summary>
        /// Cancels the close only when the Alt+F4 flag is set, then resets it. Alt+F4 therefore
        /// doesn't close the window, while Cancel and other closes go through.
        /// </summary>
        private void BrowseForMedia_FormClosing(object sender, CancelEventArgs e)
        {
            // this is the code path taken after Alt + F4 is received above in KeyDown above...
            if (bFormClosing)
            {
                if (this.bFormClosing)
                {
                    // block F4/close for standard close buttons
                    e.Cancel = true;
                    this.bFormClosing = false;
                }
            }
        }
    }
}
