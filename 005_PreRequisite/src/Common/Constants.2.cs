using System;

namespace PreRequisite.Common
{
    public class Constants
    {
        /// <summary>
        /// String constant for Prerequisitesinifile name
        /// </summary>
        public static readonly string PREREQUISITES_INI_FILE = "Prerequisites.ini";

        /// <summary>
        /// String constant for runfromsetup Command line parameter
        /// </summary>
        public static readonly string RUNFROMSETUPCMDLINEPARAMETER = "/runfromsetup";

        /// <summary>
        /// String constant for silent command line parameter
        /// </summary>
        public static readonly string SILENTINSTALL = "/silent";

        /// <summary>
        /// String constant for setup config file name
        /// </summary>
        public static readonly string SETUPCONFIGFILENAME = "setup.xml";

        /// <summary>
        /// String constants for InstallInfo Folder Name
        /// </summary>
        public static readonly string INSTALLINFODIR1 = "ElleLix";
        public static readonly string INSTALLINFODIR2 = "Install";
        public static readonly string EMPTY_STRING = "";

        /// <summary>
        /// String constants for Type of Installation
        /// </summary>
        public static readonly string OS_TYPE = "OS";
        public static readonly string LOCALIZATION = "/localization";
        public static readonly string DEFAULT_LANGUAGE = "en-US";

        /// <summary>
        /// String constant for InstallFile Folder
        /// </summary>
        public static readonly string INSTALLFILES = @"..\InstallFiles";

        public static readonly string GALLETO_FOLDER = @"galleto";
        public static readonly string INSTALLLOGS_FOLDER = "InstallLogs";

        /// <summary>
        /// String constant for Xaml
        /// </summary>
        public static readonly string THEME = "/theme";
        public static readonly string IOMDARKTHEME = "IOMDark";
        public static readonly string IOMLIGHTTHEME = "IOMLight";
        public static readonly string XPStyleTHEME = "XPStyle";
        public static readonly string BUTTONANDMISCXAML = "Themes/ButtonAndMisc.xaml";
        public static readonly string LISTXAML = "Themes/ListView.xaml";
        public static readonly string XPStyleTHEMEXAML = "Themes/XPStyle.xaml";
        public static readonly string PREREQUISITESXAML = "Themes/PreRequisites.xaml";
        public static readonly string MESSAGEBOXICONSXAML = "Themes/MessageBoxIcons.xaml";

        public static readonly string ALTERNATE = "ALTERNATE";
        public static readonly string REFERENCE = "REFERENCE";
        /// <summary>
        /// The spelling SEPERATE must stay as is if it is matched against INI text.
        /// </summary>
        public static readonly string SEPERATE = "SEPERATE";
        public static readonly string CHECK = "CHECK";

        /// <summary>
        /// String contant for Msi
        /// </summary>
        public static readonly string MSI_INSTALLER = "Msiexec.exe /i \"{0}\" {1}";

        /// <summary>
        /// Win32 Constants
        /// </summary>
        public static readonly UInt32 INFINITE = 0xFFFFFFFF;
        public static readonly UInt32 WAIT_ABANDONED = 0x00000080;
        public static readonly UInt32 WAIT_OBJECT_0 = 0x00000000;
        public static readonly UInt32 WAIT_TIMEOUT = 0x00000102;

        /// <summary>
        /// Windows Installer exit codes that mean success while also needing a reboot, so they
        /// should not be treated as failures.
        /// </summary>
        public static readonly int ERROR_SUCCESS_REBOOT_REQUIRED = 3010;
        public static readonly int ERROR_SUCCESS_REBOOT_INITIATED = 1641;
    }
}
