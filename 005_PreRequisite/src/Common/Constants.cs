/*
 * Gathers the fixed strings and numbers that other code reads by name. These are slash-prefixed
 * option names, file and folder names, theme names with their XAML resource paths, word keys, an
 * msiexec template, Win32 wait results and Windows Installer exit codes. Each member is public
 * static readonly, so nothing here holds state or depends on call order.
 */
namespace PreRequisite.Common
{
    public class Constants
    {
        public static readonly string PREREQUISITES_INI_FILE = "Prerequisites.ini";
        public static readonly string RUNFROMSETUPCMDLINEPARAMETER = "/runfromsetup";
        public static readonly string SILENTINSTALL = "/silent";
        public static readonly string SETUPCONFIGFILENAME = "setup.xml";
        public static readonly string INSTALLINFODIR1 = "ElleLix";
        public static readonly string INSTALLINFODIR2 = "Install";
        public static readonly string EMPTY_STRING = "";
        public static readonly string OS_TYPE = "OS";
        public static readonly string LOCALIZATION = "/localization";
        public static readonly string DEFAULT_LANGUAGE = "en-US";
        /// <summary>
        /// Relative path one folder up, with Windows separators; where it points depends on the
        /// directory it is combined with or the current directory.
        /// </summary>
        public static readonly string INSTALLFILES = @"..\InstallFiles";
        public static readonly string GALLETO_FOLDER = "galleto";
        public static readonly string INSTALLLOGS_FOLDER = "InstallLogs";
        public static readonly string THEME = "/theme";
        public static readonly string IOMDARKTHEME = "IOMDark";
        public static readonly string IOMLIGHTTHEME = "IOMLight";
        public static readonly string XPStyleTHEME = "XPStyle";
        /// <summary>
        /// Most theme paths come in pairs: a default file and a variant ending in MELNOVO, the same
        /// text as the AVEVATHEME value.
        /// </summary>
        public static readonly string BUTTONANDMISCXAML = "Themes/ButtonAndMisc.xaml";
        public static readonly string BUTTONANDMISCXAML_MELNOVO = "Themes/ButtonAndMiscMELNOVO.xaml";
        public static readonly string LISTXAML = "Themes/ListView.xaml";
        public static readonly string LISTXAML_MELNOVO = "Themes/ListViewMELNOVO.xaml";
        public static readonly string XPStyleTHEMEXAML = "Themes/XPStyle.xaml";
        public static readonly string PREREQUISITESXAML = "Themes/PreRequisites.xaml";
        public static readonly string PREREQUISITESXAML_MELNOVO = "Themes/PreRequisitesMELNOVO.xaml";
        public static readonly string MESSAGEBOXICONSXAML = "Themes/MessageBoxIcons.xaml";
        public static readonly string AVEVATHEME = "MELNOVO";
        public static readonly string SINGLETHEME_XAML = "Themes/SingleTheme.xaml";
        public static readonly string ALTERNATE = "ALTERNATE";
        public static readonly string REFERENCE = "REFERENCE";
        public static readonly string SEPERATE = "SEPERATE";
        public static readonly string CHECK = "CHECK";
        /// <summary>
        /// Format template: {0} is the package path, quoted so a path with spaces stays one
        /// argument, and {1} holds further options; C:\a b.msi and /qn give Msiexec.exe /i "C:\a
        /// b.msi" /qn.
        /// </summary>
        public static readonly string MSI_INSTALLER = "Msiexec.exe /i \"{0}\" {1}";
        /// <summary>
        /// Win32 wait values: INFINITE is the largest uint and means no timeout, WAIT_OBJECT_0
        /// means the object was signalled, and WAIT_TIMEOUT means the interval ran out.
        /// </summary>
        public static readonly uint INFINITE = 0xFFFFFFFF;
        public static readonly uint WAIT_ABANDONED = 0x00000080;
        public static readonly uint WAIT_OBJECT_0 = 0x00000000;
        public static readonly uint WAIT_TIMEOUT = 0x00000102;
        /// <summary>
        /// Windows Installer codes for success that needs a restart (3010) or has already started
        /// one (1641).
        /// </summary>
        public static readonly int ERROR_SUCCESS_REBOOT_REQUIRED = 3010;
        public static readonly int ERROR_SUCCESS_REBOOT_INITIATED = 1641;
        public static readonly string ONLYNEGATIVEPREREQUISITES = "/negative";
        public static readonly string PREREQUISITES = "PreRequisites";
        public static readonly string OWNERGUID = "/ownerguid";
    }
}
