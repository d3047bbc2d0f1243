namespace PreRequisite.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PreRequisite.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No.
        /// </summary>
        public static string displayMessageNo {
            get {
                return ResourceManager.GetString("displayMessageNo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Yes.
        /// </summary>
        public static string displayMessageYes {
            get {
                return ResourceManager.GetString("displayMessageYes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You need administrative privileges to run Setup.exe.
        ///                        
        ///Please log in as administrator account before running Setup.exe.    
        ///.
        /// </summary>
        public static string IDS_ADMIN_REQUIRED {
            get {
                return ResourceManager.GetString("IDS_ADMIN_REQUIRED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Automatically installing prerequisites.
        /// </summary>
        public static string IDS_AUTOINSTALL {
            get {
                return ResourceManager.GetString("IDS_AUTOINSTALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Continue?.
        /// </summary>
        public static string IDS_CONTINUE {
            get {
                return ResourceManager.GetString("IDS_CONTINUE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The program cannot run from the current directory. Please execute setup.exe from the directory containing the installation files..
        /// </summary>
        public static string IDS_CURRENT_DIR_ERROR {
            get {
                return ResourceManager.GetString("IDS_CURRENT_DIR_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ok.
        /// </summary>
        public static string IDS_DP_Ok {
            get {
                return ResourceManager.GetString("IDS_DP_Ok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  exceeds the maximum version.
        /// </summary>
        public static string IDS_EXCEEDED_MAX_VER {
            get {
                return ResourceManager.GetString("IDS_EXCEEDED_MAX_VER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error reading and parsing INI file.
        /// </summary>
        public static string IDS_INIFILE_INIT_ERROR {
            get {
                return ResourceManager.GetString("IDS_INIFILE_INIT_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installed.
        /// </summary>
        public static string IDS_INSTALLED {
            get {
                return ResourceManager.GetString("IDS_INSTALLED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manually installing prerequisites.
        /// </summary>
        public static string IDS_MANUAL_INSTALL {
            get {
                return ResourceManager.GetString("IDS_MANUAL_INSTALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Negative requirements specified in the ini file have not been met. Setup cannot continue.
        /// </summary>
        public static string IDS_NEGATIVE_REQS_NOT_MET {
            get {
                return ResourceManager.GetString("IDS_NEGATIVE_REQS_NOT_MET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No prerequisite found from command line arguments..
        /// </summary>
        public static string IDS_NO_PREREQ_CMDLINE {
            get {
                return ResourceManager.GetString("IDS_NO_PREREQ_CMDLINE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to N/A.
        /// </summary>
        public static string IDS_NO_PREREQ_DETAIL {
            get {
                return ResourceManager.GetString("IDS_NO_PREREQ_DETAIL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ok.
        /// </summary>
        public static string IDS_OK {
            get {
                return ResourceManager.GetString("IDS_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Additional Information:.
        /// </summary>
        public static string IDS_PD_AdditionalInformation {
            get {
                return ResourceManager.GetString("IDS_PD_AdditionalInformation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  Comment:.
        /// </summary>
        public static string IDS_PD_Comment {
            get {
                return ResourceManager.GetString("IDS_PD_Comment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Detail:.
        /// </summary>
        public static string IDS_PD_Detail {
            get {
                return ResourceManager.GetString("IDS_PD_Detail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name:.
        /// </summary>
        public static string IDS_PD_Name {
            get {
                return ResourceManager.GetString("IDS_PD_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Status:.
        /// </summary>
        public static string IDS_PD_Status {
            get {
                return ResourceManager.GetString("IDS_PD_Status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prerequisite Details.
        /// </summary>
        public static string IDS_PD_Title {
            get {
                return ResourceManager.GetString("IDS_PD_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Errors detected in prerequisites, prerequisites might not be installed.
        ///                        Do you want Setup to continue?.
        /// </summary>
        public static string IDS_PREREQ_INSTALL_FAILURE {
            get {
                return ResourceManager.GetString("IDS_PREREQ_INSTALL_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Errors detected in prerequisites, prerequisites were not installed.
        /// </summary>
        public static string IDS_PREREQ_INSTALL_FAILURE2 {
            get {
                return ResourceManager.GetString("IDS_PREREQ_INSTALL_FAILURE2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reboot Needed.
        /// </summary>
        public static string IDS_REBOOT_CAPTION {
            get {
                return ResourceManager.GetString("IDS_REBOOT_CAPTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pre-Requisites have been installed, but your computer needs to be restarted for some of those pre-requisites.       
        ///                     Please restart your computer.      
        ///                              Do not run Setup until you have restarted your computer.      
        ///                              Alternatively, to continue and ignore the requirement to restart..
        /// </summary>
        public static string IDS_REBOOT_MANUAL {
            get {
                return ResourceManager.GetString("IDS_REBOOT_MANUAL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prerequisites have been installed, but your computer needs to be restarted.
        ///Would you like to reboot now?.
        /// </summary>
        public static string IDS_REBOOT_QUERY {
            get {
                return ResourceManager.GetString("IDS_REBOOT_QUERY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Positive requirements specified in the ini file have not been met. Setup cannot continue.
        /// </summary>
        public static string IDS_REQS_NOT_MET {
            get {
                return ResourceManager.GetString("IDS_REQS_NOT_MET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Setup.exe - Prerequisites Check.
        /// </summary>
        public static string IDS_SETUPEXE {
            get {
                return ResourceManager.GetString("IDS_SETUPEXE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Comment.
        /// </summary>
        public static string IDS_SPF_CHeadComment {
            get {
                return ResourceManager.GetString("IDS_SPF_CHeadComment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prerequisites.
        /// </summary>
        public static string IDS_SPF_CHeadPrerequisites {
            get {
                return ResourceManager.GetString("IDS_SPF_CHeadPrerequisites", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Status.
        /// </summary>
        public static string IDS_SPF_CHeadStatus {
            get {
                return ResourceManager.GetString("IDS_SPF_CHeadStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Close.
        /// </summary>
        public static string IDS_SPF_Close {
            get {
                return ResourceManager.GetString("IDS_SPF_Close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install Prerequisites.
        /// </summary>
        public static string IDS_SPF_InstallPrereqs {
            get {
                return ResourceManager.GetString("IDS_SPF_InstallPrereqs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Click cancel to stop the installation. Click on the Install Prerequisites to continue..
        /// </summary>
        public static string IDS_SPF_InstructionText {
            get {
                return ResourceManager.GetString("IDS_SPF_InstructionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show All.
        /// </summary>
        public static string IDS_SPF_ShowAll {
            get {
                return ResourceManager.GetString("IDS_SPF_ShowAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prerequisite Check.
        /// </summary>
        public static string IDS_SPF_Title {
            get {
                return ResourceManager.GetString("IDS_SPF_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prerequisite installation was cancelled.
        ///.
        /// </summary>
        public static string IDS_STATUS_CANCELLED {
            get {
                return ResourceManager.GetString("IDS_STATUS_CANCELLED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installing prerequisites.
        /// </summary>
        public static string IDS_STATUS_INSTALLING {
            get {
                return ResourceManager.GetString("IDS_STATUS_INSTALLING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string IDS_WO_Cancel {
            get {
                return ResourceManager.GetString("IDS_WO_Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;Next &gt;.
        /// </summary>
        public static string IDS_WO_Next {
            get {
                return ResourceManager.GetString("IDS_WO_Next", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prerequisite Installation.
        /// </summary>
        public static string IDS_WO_Title {
            get {
                return ResourceManager.GetString("IDS_WO_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unsupported - Illegal Prerequisite.
        /// </summary>
        public static string IDS_WO_UnSupported {
            get {
                return ResourceManager.GetString("IDS_WO_UnSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View Installation Guide.
        /// </summary>
        public static string IDS_WO_ViewInstallGuide {
            get {
                return ResourceManager.GetString("IDS_WO_ViewInstallGuide", resourceCulture);
            }
        }
    }
}
