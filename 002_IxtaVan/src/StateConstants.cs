/*
 * Holds the shared string vocabulary of the setup, together with the InstallActions enum. It
 * includes short names such as INSTALLACTION and SILENTINSTALL, which Helper uses as keys into the
 * state Hashtable, along with registry subkey paths, relative file and XAML theme paths, form
 * names and GUID strings. Code that writes a state entry and code that reads it must use the same
 * text, because a default Hashtable matches string keys exactly, case included. Most fields are
 * public static and not readonly, so an assignment anywhere changes the value every later reader
 * sees. The const and static readonly fields cannot be reassigned that way.
 */
using System;

namespace IxtaVan
{
    /// <summary>
    /// Every member is static or const, so there is no instance state. The class is not marked
    /// static, so it can still be instantiated, but an instance carries nothing.
    /// </summary>
    public class StateConstants
    {
        /// <summary>
        /// These five names share a dotted "Install." prefix, unlike the plain lowercase names
        /// below. The prefix is part of the text, so any lookup must include it.
        /// </summary>
        public static string LOCALIZEDPRODUCTID = @"Install.LocalizedProductID";
        public static string LOCALIZEDLANGUAGES = @"Install.LocalizedLanguageList";
        public static string LOCALIZEDLANGUAGEDESC = @"Install.LocalizedLanguageDesc";
        public static string LOCALIZEDLANGUAGELOCS = @"Install.LocalizedLanguagesLoc";
        public static string SELECTEDLOCALIZEDLANGUAGE = @"Install.SelectedLocalizedLanguage";

        /// <summary>
        /// A bare file name with no directory, so it resolves against whatever base directory the
        /// caller combines it with, or the current directory if used alone.
        /// </summary>
        public static string XMLFILENAME = @"setup.xml";
        public static string LOCALIZECLASS = @"localizeclass";
        public static string XMLFILE = @"xmlfile";
        /// <summary>
        /// SILENTINSTALL is the key Helper.SilentRunning reads and unboxes as a bool.
        /// SILENT_INSTALL_TRUE and SILENT_INSTALL_FALSE further down repeat the same "silent" text
        /// as name=value pairs.
        /// </summary>
        public static string SILENTINSTALL = @"silent";
        public static string SKIPCONFIGURATOR = @"skipconfigurator";
        public static string SILENTINSTALLNOREBOOT = @"silentnoreboot";
        public static string FEATUREDATACOLLECTOR = @"featuredatacollector";
        public static string REPORTERRORS = @"reporterrors";
        /// <summary>
        /// INSTALLACTION is the key every Helper.DoingX predicate reads, so the value stored under
        /// it must be a boxed InstallActions.
        /// </summary>
        public static string INSTALLACTION = @"installaction";
        public static string XMLDOCUMENT = @"xmldocument";
        public static string MINGUI = @"mingui";
        public static string INSTALLSQLSERVERMANUALLY = @"installSQLServerManually";
        public static string SQLSERVERANALYSISOPTIONLSELECTED = @"SQLServerAnalysisOptionlSelected";
        public static string INSTALLLOCALIZEDLANGUAGE = @"installlocalizedlanguage";
        /// <summary>
        /// The *_REGPATH values are subkey paths with no hive, so the caller picks the root key,
        /// for example Registry.LocalMachine.OpenSubKey. LOCALIZATION_REGPATH and the other paths
        /// under it repeat INSTALL_REGPATH as literal text rather than building on that field, so
        /// changing the parent means editing each one.
        /// </summary>
        public static string LOCALIZATION_REGPATH = @"SOFTWARE\Galleto\Installs\Localization";
        public static string INSTALL_REGPATH = @"SOFTWARE\Galleto\Installs";
        public static string LOCALIZATION_LANGUAGE = @"Language";
        public static string LOCALIZATION = @"Localization";
        public static string PRODUCT_SELECTION = @"Product Based Selection";
        /// <summary>
        /// The last segment of READMSIINMAINT_REGPATH has the same text as READMSIINMAINTMODE.
        /// READMSI is a separate, shorter name.
        /// </summary>
        public static string READMSIINMAINT_REGPATH = @"SOFTWARE\Galleto\Installs\ReadMSIInMaintMode";
        public static string READMSIINMAINTMODE = @"ReadMSIInMaintMode";
        public static string READMSI = @"ReadMsi";
        public static string MAINT_MODE_RUNNING_FROM_SETUP = @"maintmoderunningfromsetup";


        /// <summary>
        /// Names are compared exactly, so the field to use is the one whose value the writing code
        /// used, not one whose name seems to fit. For example, COMPONENTPRODUCTGUID's value is
        /// "componentguid".
        /// </summary>
        public static string MAINPRODUCTNAME = @"productname";
        public static string MAINPRODUCTGUID = @"productguid";
        public static string COMPONENTPRODUCTGUID = @"componentguid";
        public static string MAININSTALLFOLDER = @"maininstallfolder";

        /// <summary>
        /// PUBLISHER, DISPLAYVERSION and HELPLINK are capitalized differently from DISPLAY_VERSION
        /// and HELPLINK_ATTRIBUTE further down. Registry value names ignore case, but Hashtable
        /// keys and XML attribute names do not, so "Helplink" and "helplink" are distinct there.
        /// </summary>
        public static String PUBLISHER = @"Publisher";
        public static String DISPLAYVERSION = @"Displayversion";
        public static String BUILDVERSION = @"buildversion";
        public static String HELPLINK = @"Helplink";


        /// <summary>
        /// Storing any key again through Hashtable's indexer replaces the earlier value, while
        /// Hashtable.Add throws ArgumentException if the key already exists.
        /// </summary>
        public static string CANCELFORM = @"cancelform";
        public static string BACK = @"back";
        public static string SKIPTHISFORM = @"skipthisform";
        public static string LISTMSIS = @"listmsis";
        public static string LISTMSIBRANDINFO = @"listmsibrandinfo";
        public static string LISTFEATURENODES = @"listfeaturenodes";
        public static string LISTMSIPRODUCTGUIDS = @"listmsiproductguids";
        public static string PRESPECIFIEDFEATURES = @"prespecifiedfeatures";
        public static string COPYFILES = @"copyfiles";
        public static string FORMINDEX = @"formindex";
        public static string USERCANCELED = @"usercanceled";
        public static string REBOOTREQUIRED = @"rebootrequired";
        public static string PRODUCTCHANGES = @"productchanges";
        public static string FEATURESADDEDPERMSI = @"featuresaddedpermsi";
        public static string FEATURENODESADDED = @"featurenodesadded";
        public static string FEATURESREMOVEDPERMSI = @"featuresremovedpermsi";
        public static string FEATURENODESREMOVED = @"featurnodesremoved";
        public static string MSIERRORS = @"msierrors";
        public static string INSTALLPROPERTYMANAGER = @"installpropertymanager";
        public static string INSTALLPROPERTYINTERFACE = @"installpropertyinterface";
        public static string USERPROPERTYINTERFACE = @"userpropertyinterface";
        public static string USERPROPERTYMANAGER = @"userpropertymanager";
        public static string FOUNDEVENTS = @"foundevents";
        public static string FOUNDINSTALLEVENTS = @"foundinstallevents";

        public static string UPGRADERULES = @"upgraderules";
        public static string EXPLICITUPGRADERULES = @"explicitupgraderules";
        public static string PRODUCTSBEINGUPGRADED = @"productsbeingupgraded";
        public static string INSTALLINFODIR = @"installinfodir";
        public static string OPTIONS = @"options";

        public static string MAINUPGRADEGUID = @"upgradeguid";
        public static string LISTMSIPROGRAMSTORUN = @"listmsiprogramstorun";
        public static string LISTSILENTPLUGINORDER = @"listsilentpluginorder";
        public static string CONFIGURATORWILLRUN = @"configuratorwillrun";

        public static string COREPRODUCTCDLABEL = @"coreproductcdlabel";
        public static string COREPRODUCTVOLUMELABEL = @"coreproductvolumelabel";
        public static string COREPRODUCTXML = @"coreproductxml";
        public static string COREPRODUCTGUID = @"coreproductguid";
        public static string OLDPRODUCTGUID = @"oldproductguid";
        public static string OLDMAINPRODUCTID = @"oldmainproductid";

        public static string UNINSTALLPROGRAM = @"uninstallprogram";
        public static string UNINSTALLNAMEPROGMAP = @"uninstallnameprogmap";
        public static string ONLYINDEPENDENTCOMPONENTUPGRADING = @"onlyindepedentcomponentupgrading";
        /// <summary>
        /// Unlike most names here, these have mixed case, such as "iRestartForm", "numOfSkips" and
        /// "Adminusernextclicked". A default Hashtable compares keys ordinally, so "numofskips"
        /// would be a different entry.
        /// </summary>
        public static string ISTARTFORM = @"iRestartForm";
        public static string NUMOFSKIPS = @"numOfSkips";
        public static string ISRETURNLATER = @"isreturnlater";
        public static string REPAIRING = @"repairing";
        public static string PRODUCTISINDEPENDENT = @"productisindepedent";
        public static string REQUIREMSIREMOVE = @"requiremsiremove";
        public static string QPSELECTMODE = @"quickpickselectmode";
        public static string LISTQUICKPICKNODES = @"listquickpicknodes";
        public static string PRODUCTQUICKPICKNODES = @"productquickpicknodes";
        public static string SELECTEDQUICKPICKS = @"selectedquickpicks";
        public static string QPSELECTED = @"qpselected";
        public static string ADMINUSERNEXT = @"Adminusernextclicked";
        public static string ENHANCESECURITY = @"EnhanceSecurity";
        public static string LISTPREINSTALLFEATURES = @"listpreinstallfeatures";

        public static string CUSTOMINSTALLATIONCHECK = @"custominstallationcheck";
        public static string DONTSHOWFEATUREFORM = @"dontshowfeatureform";
        public static string DONTSHOWQPGROUPFORM = @"dontshowqpqroupform";
        public static string DONTSHOWLANGUAGEFORM = @"languageform";
        public static string DONTSHOWQPFORM = @"dontshowqpform";
        public static string LISTMINGUIVALUES = @"listminguivalues";
        public static string COMPONENTARPENTRYXMLFILES = @"ComponentARPXMLFiles";
        public static string COMPONENTARPENTRYFILESTOCOPY = @"ComponentARPXMLFilestocopy";
        public static string ARPENTRY = @"ARPEntry";
        public static string MAINTMODE = @"MaintMode";
        public static string ISCORESW = @"IsCoreSW";
        public static string MARKINSTALLEDFEATURES = @"MarkInstalledFeatures";
        public static string STEALING = @"Stealing";

        public static string COMPONENTMSIGUIDS = @"componentmsiguids";
        public static string COMPONENTPRODUCTNAME = @"componentproductname";
        public static string PREREQUISITESECTIONS = @"prerequisitesections";
        public static string PRIMARYINSTALLDIR = @"primaryinstalldir";
        public static string ARPSIZEFOLDER = @"arpsizefolder";
        public static string CUSTOMINSTALFOLDER = @"custominstallfolder";
        public static string RESTARTEDONREBOOT = @"restartedonreboot";
        public static string MINGUISETUPPATH = @"minguisetuppath";

        public static string FEATURESREMOVEDURINGUPGRADE = @"featuresremovedduringupgrade";
        public static string MINGUIINSTANCE = @"minguiformint";
        public static string FORM_Ix = @"FormIx";
        public static string FORM_TO_CALL = @"FormsToCall";
        public static string XML_SERIALIZESTATE = @"SerializeState";
        public static string CUSTOM_FORM_GUID = @"CustomFormGuids";
        public static string FORM_SEQUENCE_TO_FOLLOW = @"FormSequenceToFollow";
        public static string RESPONSE_FILE_PROPERTIES = @"ResponseFileProperties";

        public static string ARPSIZEFOLDERS = @"arpsizefolders";
        public static string QPGROUPS = @"quickpickgroups";
        public static string SELECTEDQPGROUPS = @"selectedqpgroups";
        public static string SELECTELIST = @"selectedlist";
        public static string PREREQUISITESMAP = @"prerequisitesmap";
        public static string SWITCHPREQISITES = @"switchprerequisites";
        public static string PRODUCTSELECTIONTYPE = @"productselectiontype";
        public static string USERSELECTIONS = @"userselections";
        public static string REQUIREDFEATURES = @"requiredfeatures";
        public static string LANGUAGECODES = @"languagecodes";
        public static string ARP_ICON_PRODUCTCODE = @"arpiconproductcode";
        public static string ARP_ICON_COMPONENTCODE = @"arpiconcomponentcode";

        /// <summary>
        /// These three hold names rather than paths, since their text contains no separators. The
        /// relative paths themselves are the const values that follow.
        /// </summary>
        public static string INSTALLFILESDIRECTORYPATH = @"installFilesDirectoryPath";
        public static string MSIBRANDING_PATH = @"msibrandingpath";
        public static string LICENSEFILE_PATH = @"licensefilepath";
        /// <summary>
        /// Const fields are copied into calling code at compile time, so a change here reaches
        /// other assemblies only when they are rebuilt. Static fields, by contrast, are read at run
        /// time. Both license paths are relative and use backslashes, and the file path lies inside
        /// the folder path, so Path.Combine(baseDir, MULTILICENSEFILE_PATH) yields
        /// baseDir\External\Branding\license.xps.
        /// </summary>
        public const string MULTILICENSEFILE_PATH = @"External\Branding\license.xps";
        public const string MULTILICENSEFOLDER_PATH = @"External\Branding";
        public const string MULTILICENSEFROMCREATED = @"multilicensefromcreated";
        /// <summary>
        /// Holds the literal text "no". An ordinary string comparison with it is case-sensitive, so
        /// "No" does not match.
        /// </summary>
        public const string ISCORESWNO = @"no";
        public const string SKIPTHISFORMONCE = @"skipthisformonce";
        public const string SYSTEMBASEINSTALLATION = @"System Base Installation";


        /// <summary>
        /// Each value is a whole "name=value" token whose name part matches SILENTINSTALL's text.
        /// An ordinal comparison against "Silent=True" fails, so accepting other casings needs
        /// StringComparison.OrdinalIgnoreCase.
        /// </summary>
        public static string SILENT_INSTALL_TRUE = @"silent=true";
        public static string SILENT_INSTALL_FALSE = @"silent=false";

        public static string MAINPRODUCT_ID_TRUE = @"mainproductid=true";
        public static string MAINPRODUCT_ID_FALSE = @"mainproductid=false";

        public static string CLEANER = @"Cleaner";
        public static String HELPLINK_ATTRIBUTE = @"helplink";
        public static String INSTALLSOURCE = @"InstallSource";
        public static String SETUPEXENAME = @"setup.exe";
        public static string NOFEATURECHANGE = @"nofeaturechange";
        public static String CYCLETIME = @"cycletime";
        public static String LOOPIMAGES = @"loopimages";
        public static String SHOWALLIMAGES = @"showallimages";
        public static String IMAGECOLLECTION = @"imagecollection";
        public static String EULAINFO = @"eulainfo";
        public static String LICENSEFILES = @"licensefiles";
        public static String COMPONENTMSIGUIDSTOBEREMOVED = @"componentmsiguidstoberemoved";
        /// <summary>
        /// Sits in the same External\Branding folder as the license paths above, and its first
        /// segment is EXTERNAL_FOLDER's text. Unlike those paths it is static, so it is read at run
        /// time.
        /// </summary>
        public static string BRANDINFO_XMLPATH = @"External\Branding\BrandInfo.xml";
        /// <summary>
        /// UNINSTALL_REGSITRY_PATH and MAINGUID_REGISTRY_PATH hold the same Windows uninstall
        /// subkey, where Add/Remove Programs keeps one subkey per product with values such as
        /// DisplayName and DisplayVersion. The first is const, while the second is a mutable
        /// static.
        /// </summary>
        public const string UNINSTALL_REGSITRY_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        public static string MAINGUID_REGISTRY_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// MEDIA_PATH and INSTALL_MEDIA_PATH have identical text, so anything keyed by either one
        /// sees a single entry.
        /// </summary>
        public static string MEDIA_PATH = @"MediaPath";
        public static string DISPLAY_VERSION = @"displayversion";
        public static string ID = @"id";
        public static string DISPLAY_NAME = @"DisplayName";

        public static string MAIN_PRODUCT = @"mainproduct";
        public static string EXTERNAL_FOLDER = @"External";
        public static string PLUGINPRODUCTORDER = @"pluginproductorder";
        /// <summary>
        /// PLUGINS_PRODUCT_ORDER_KEY is this path plus "\" plus PLUGIN_NAME, giving
        /// "...\Ellelix\PluginsOrder". The license mode paths below sit under the same parent.
        /// </summary>
        public static string PLUGIN_PRODUCT_ORDER = @"SOFTWARE\Galleto\Ellelix";
        public static string PLUGIN_NAME = @"PluginsOrder";
        /// <summary>
        /// A separate literal, not computed from the two fields above, so reassigning
        /// PLUGIN_PRODUCT_ORDER or PLUGIN_NAME at run time leaves it unchanged.
        /// </summary>
        public static string PLUGINS_PRODUCT_ORDER_KEY = @"SOFTWARE\Galleto\Ellelix\PluginsOrder";
        /// <summary>
        /// Both license-mode paths are also full literals. CREATELICENSEMODE goes two levels
        /// deeper, through a Plugins subkey and a segment that contains a space.
        /// </summary>
        public static String ENABLELICENSEMODE = @"SOFTWARE\Galleto\Ellelix\EnableLicenseMode";
        public static String CREATELICENSEMODE = @"SOFTWARE\Galleto\Ellelix\Plugins\Common Platform\LicenseModePlugin";

        public static string CUSTOMDESTINATIONFORMCUSTOMIDS = @"customdestinationformcustomids";
        public static string ENGLISH = @"English";
        public static string OWNERGUID = @"ownerguid";
        public static string LANGUAGE_OWNERGUID_DICTIONARY = @"languageownerguiddictionary";
        public static string LANGUAGE_DISPLAYNAME = @"displayname";
        /// <summary>
        /// An XPath location path of two child steps with no leading slash, so it is evaluated
        /// relative to the context node. From a navigator on the document root, it selects each
        /// installdirectories element under a top-level responsefile element.
        /// </summary>
        public static string INSTALL_DIRECTORIES_NODE = @"responsefile/installdirectories";
        /// <summary>
        /// Begins with MULTIDIR_FEATUREFORM's text followed by a dot, but it is a literal rather
        /// than being built from that field.
        /// </summary>
        public static string FEATURE_INSTALL_DIRECTORIES = @"MultiDirFeatureForm.SFeatureInstallDir";
        public static string NAME = @"name";
        public static string LOCATION = @"location";
        public static string CUSTOMDESTINATIONFORMDETAILS = @"customdestinationformdetails";
        public static string FEATUREFORMCUSTOMDESTINATIONCHECK = @"featureformcustomdestinationcheck";
        public static string DONTSHOWCUSTOMDESTINATIONFORM = @"CustomDestinationForm";
        public static string SYSTEMBASEINSTALLATIONPATH = @"SystemBaseInstallationPath";
        public static string MULTIDIRFEATUREFORMCREATED = @"multidirfeaturefromcreated";

        public static string CHECKFORUPGRADES = @"checkforupgrades";

        public static string FORMS_DO_NOT_SHOW = @"formsdonotshow";
        public static string MULTIDIR_FEATUREFORM = @"MultiDirFeatureForm";

        // To Mark the installed features in quick picks form
        public static string MARK_INSTALLED_FEATURES_IN_QUICKPICKSFORM = @"markinstalledfeaturesinquickpicksform";
        /// <summary>
        /// The texts of IOMDARKTHEME, IOMLIGHTTHEME and XPStyleTHEME match the file names in
        /// DARKTHEME_XAML, LIGHTHEME_XAML and XPStyleTHEME_XAML. AEVATHEME's text "MELNOVO" matches
        /// the suffix of the MELNOVO paths below.
        /// </summary>
        public static string IOMDARKTHEME = @"IOMDark";
        public static string IOMLIGHTTHEME = @"IOMLight";
        public static string XPStyleTHEME = @"XPStyle";
        public static string FORMLIBDLL = @"Formlib.dll";
        public static string AEVATHEME = @"MELNOVO";
        /// <summary>
        /// These relative paths use forward slashes, as URIs do. The first six have no leading
        /// slash, while every path from GROUPBOX_XAML onward starts with "/". In a relative WPF
        /// resource URI, a leading slash anchors the path at the root of the resource location,
        /// while a path without one is resolved relative to the referencing file.
        /// </summary>
        public static string XPStyleTHEME_XAML = @"Themes/XPStyle.xaml";
        public static string NGFORMLIB_XAML = @"Themes/NGFormLib.xaml";
        public static string DARKTHEME_XAML = @"Themes/IOMDark.xaml";
        public static string LIGHTHEME_XAML = @"Themes/IOMLight.xaml";
        public static string SINGLETHEME_XAML = @"Themes/SingleTheme.xaml";
        public static string NGFORMLIB_MELNOVO_XAML = @"Themes/NGFormLibMelnovo.xaml";
        public static string GROUPBOX_XAML = @"/Themes/GroupBox.xaml";
        public static string TREEVIEW_XAML = @"/Themes/TreeView.xaml";
        /// <summary>
        /// TREEVIEW_MELNOVO_XAML has the same text as TREEVIEW_XAML, so choosing the MELNOVO
        /// variant loads the same dictionary for tree views.
        /// </summary>
        public static string TREEVIEW_MELNOVO_XAML = @"/Themes/TreeView.xaml";
        public static string RADIOLISTBOX_XAML = @"/Themes/RadioListBox.xaml";
        public static string RADIOLISTBOX_MELNOVO_XAML = @"/Themes/RadioListBoxMELNOVO.xaml";
        public static string CHECKLISTBOX_XAML = @"/Themes/CheckListBox.xaml";
        public static string TABCONTROL_XAML = @"/Themes/TabControl.xaml";
        public static string HYPERLINKTEXTBLOCK_XAML = @"/Themes/HyperLinkTextBlock.xaml";
        public static string MESSAGEBOXICONS_XAML = @"/Themes/MessageBoxIcons.xaml";
        public static string INSTALLOPTIONS_XAML = @"/Themes/InstallOptions.xaml";
        public static string BUTTONANDMISC_XAML = @"/Themes/ButtonAndMisc.xaml";
        public static string BUTTONANDMISC_MELNOVO_XAML = @"/Themes/ButtonAndMiscMELNOVO.xaml";
        public static string CheckBox_MELNOVO_XAML = @"/Themes/CheckBoxMELNOVO.xaml";
        public static string CheckBox_XAML = @"/Themes/CheckBox.xaml";
        public static string ComboBox_XAML = @"/Themes/ComboBox.xaml";
        public static string GRIDSPLITTER_XAML = @"/Themes/GridSplitter.xaml";
        public static string LISTBOX_XAML = @"/Themes/ListBox.xaml";
        public static string LISTBOX_MELNOVO_XAML = @"/Themes/ListBoxMELNOVO.xaml";
        public static string LISTVIEW_XAML = @"/Themes/ListView.xaml";
        /// <summary>
        /// Same text as LISTVIEW_XAML, so list views get one dictionary in either variant.
        /// </summary>
        public static string LISTVIEW_MELNOVO_XAML = @"/Themes/ListView.xaml";
        public static string PROGRESSBAR_XAML = @"/Themes/ProgressBar.xaml";
        public static string RADIOBUTTON_XAML = @"/Themes/RadioButton.xaml";
        public static string RADIOBUTTON_MELNOVO_XAML = @"/Themes/RadioButtonMELNOVO.xaml";
        public static string TEXTBLOCK_XAML = @"/Themes/TextBlock.xaml";
        public static string TextBox_XAML = @"/Themes/TextBox.xaml";
        public static string PASSWORDBOX_XAML = @"/Themes/PasswordBox.xaml";
        public static string CHECKBOXXP_XAML = @"/Themes/CheckBoxXP.xaml";

        /// <summary>
        /// THEME_REGPATH and CONFIGURATOR_THEME_REGPATH are sibling subkeys written out under
        /// INSTALL_REGPATH's text. THEMENAME and THEME are plain names with no separators.
        /// </summary>
        public static string THEMENAME = @"ThemeName";
        public static string THEME_REGPATH = @"SOFTWARE\Galleto\Installs\Theme";
        public static string CONFIGURATOR_THEME_REGPATH = @"SOFTWARE\Galleto\Installs\Configurator";
        public static string THEME = @"Theme";


        public static string SILAUNCHER_APP = @"SILauncher";
        public static string SQLVERSIONS = @"SqlVersions";
        public static string DVD_CD_SUPPORT = @"support";
        public static string INSTALL_MEDIA_PATH = @"MediaPath";
        public static string ALTERNATE_INSTALL_MEDIA_PATH = @"AlternateMediaPath";

        /// <summary>
        /// No explicit values are given, so the members take 0 to 4 in declaration order:
        /// DoingInstall 0, DoingModify 1, DoingUninstall 2, DoingRepair 3 and DoingUpgrade 4. As a
        /// result, default(InstallActions) is DoingInstall, and inserting or reordering members
        /// renumbers the ones after them, which matters for anything stored or compared as an
        /// integer.
        /// </summary>
        public enum InstallActions
        {
            DoingInstall,
            DoingModify,
            DoingUninstall,
            DoingRepair,
            DoingUpgrade
        };

        public static string UNAVAILABLE_UPGRADEIDS = @"unavailable_upgradeids";
        public static string UNAVAILABLE_UPGRADEIDS_VERSIONS = @"unavailable_upgradeids_versions";
        public static string UNAVAILABLE_PRODUCTGUIDS = @"unavailableproductguids";
        /// <summary>
        /// LIST_INDEPENDENTCOMPONENT and INDEPENDENT_COMPONENT_KEY share the text
        /// "IndependentComponents", which is also the last segment of
        /// INDEPENDENT_COMPONENT_REGPATH. UPGRADE_ID_REGKEY's text matches the last segment of
        /// INSTALL_REGPATH.
        /// </summary>
        public static string LIST_INDEPENDENTCOMPONENT = "IndependentComponents";
        public static string UPGRADE_ID_REGKEY = @"Installs";
        public static string INDEPENDENT_COMPONENT_REGPATH = @"SOFTWARE\Galleto\Installs\IndependentComponents";
        public static string INDEPENDENT_COMPONENT_KEY = @"IndependentComponents";
        public static string NO_SQL_PRESENT_IN_SYSTEM = @"noslqpresentinsystem";
        public static string OLD_UNSUPPORTED_SQL_IN_SYSTEM = @"oldunsupportedsqlinsystem";
        public static string FUTURE_SQL_PRESENT_IN_SYSTEM = @"futuresqlpresentinsystem";
        public static string UPDATE_SQL_OPTIONAL_INSTRUCTION_TEXT = @"updatesqloptionalinstructiontext";

        /// <summary>
        /// Its last segment is INDEPENDENT_COMPONENT's text, and it is a sibling of
        /// INDEPENDENT_COMPONENT_REGPATH under the same parent. INDEPENDENT_COMPONENT_PRODUCT_KEY
        /// is a plain name.
        /// </summary>
        public static string INDEPENDENT_COMPONENT_PRODUCTS_REGPATH = @"SOFTWARE\Galleto\Installs\IndependentProductComponents";
        public static string INDEPENDENT_COMPONENT_PRODUCT_KEY = @"ReferenceCount";
        public static string INDEPENDENT_COMPONENT = @"IndependentProductComponents";
        public static string INDEPENDENT_COMPONENT_FROMMSI = @"independentComponentFrommsi";
        public static string IS_INDEPENDENT_COMPONENT_FROMMSI = @"isindependentComponentFrommsi";
        public static string INDEPENDENT_COMPONENT_REGISTR_LIST = @"IndependentProductComponentsregistrylist";
        public static string LIST_REPAIR_PRODUCT_GUIDS = @"repairproductguids";


        /// <summary>
        /// 0xffffffff is uint.MaxValue, 4294967295. Being static readonly rather than const, it is
        /// fixed after type initialization but read at run time.
        /// </summary>
        public static readonly uint INFINITE = 0xffffffff;
        /// <summary>
        /// PREREQ_INSTALLFILES goes up one directory and then into a folder with the same text as
        /// Helper.INSTALLFILESFOLDERNAME. Being relative, it resolves against whatever directory it
        /// is combined with.
        /// </summary>
        public static readonly string PREREQUISITES_INI_FILE = @"Prerequisites.ini";
        public static readonly string PREREQ_INSTALLFILES = @"..\InstallFiles";
        /// <summary>
        /// A composite format string in which the doubled quotes of the verbatim literal become
        /// single quotes around {0}, so a package path with spaces stays one argument. For example,
        /// string.Format(MSI_INSTALLER, @"C:\My Setup\a.msi", "/qn") gives Msiexec.exe /i "C:\My
        /// Setup\a.msi" /qn. {1} is appended unquoted, and an empty second argument leaves a
        /// trailing space.
        /// </summary>
        public static readonly string MSI_INSTALLER = @"Msiexec.exe /i ""{0}"" {1}";
        /// <summary>
        /// The form names are static readonly, so they are set once during type initialization and
        /// cannot be reassigned afterwards.
        /// </summary>
        public static readonly string CLOSETHESEAPPSFORM = @"CloseTheseApps Form";
        public static readonly string SELECTIONFORM = @"Selection Form";
        public static readonly string PRODUCTGROUPFORM = @"ProductGroup Form";
        public static readonly string QUICKPICKGROUPFORM = @"QuickPickGroup Form";
        public static readonly string QUICKPICKSFORM = @"QuickPicks Form";
        public static readonly string QPVERIFYINSTALLFORM = @"QPVerifyInstall Form";
        public static readonly string FEATUREFORM = @"Feature Form";
        /// <summary>
        /// Its text "MultiDirFeature Form" differs from MULTIDIR_FEATUREFORM's
        /// "MultiDirFeatureForm", so the two never compare equal.
        /// </summary>
        public static readonly string MULTIDIRFEATUREFORM = @"MultiDirFeature Form";
        public static readonly string MULTIDESTINATIONFORM = @"MultiDestination Form";
        public static readonly string MULTILICENSEFORM = @"MultiLicense Form";
        public static readonly string LICENSEFORM = @"License Form";
        public static readonly string ADMINUSERFORM = @"AdminUser Form";
        public static readonly string SQLSERVERANALYSISFORM = @"SQLServerAnalysis Form";
        public static readonly string NEGATIVEPREREQUISITESFORM = @"NegativePrerequisites Form";
        public static readonly string READYTOINSTALLWITHPREREQUISITESFORM = @"ReadyToInstallWithPrerequisites Form";
        public static readonly string NGPROGRESSFORM = @"NGProgress Form";
        public static readonly string CONFIRMFEATURECHANGEWITHPREREQUISITES = @"ConfirmFeatureChangeWithPrerequisites Form";
        public static readonly string STOPSERVICESFORM = @"StopServices Form";
        /// <summary>
        /// Same text as SQLSERVERANALYSISFORM, so either field names the same form. The other form
        /// names in this group are all distinct.
        /// </summary>
        public static readonly string SQLServerAnalysisForm = @"SQLServerAnalysis Form";
        public static readonly string SQLServerAnalysisOptionalForm = @"SQLServerAnalysisOptional Form";
        public static readonly string ADDREMOVEPROGRAMS = @"AddRemovePrograms Form";
        public static readonly string ALREADYINPROGRESSFORM = @"Already Progress Form";
        public static readonly string BADDRIVEPATH = @"Bad Drive Path Form";
        public static readonly string CONFIRMFEATURECHANGE = @"ConfirmFeatureChange Form";
        public static readonly string CONFIRMREPAIR = @"ConfirmRepair Form";
        public static readonly string CUSTOMIZEDESTINATIONFORM = @"CustomizeDestination Form";
        public static readonly string MEPRODUCTGROUPFORM = @"MEProductGroup Form";
        public static readonly string MEQUICKPICKSFORM = @"MEQuickPicks Form";
        public static readonly string PREINSTALLFEATUREFORM = @"PreInstallFeature Form";
        public static readonly string PREREQUISITEFORM = @"Prerequisite Form";
        public static readonly string PROGRESSFORM = @"Progress Form";
        public static readonly string READYTOINSTALLFORM = @"ReadyToInstall Form";
        public static readonly string READYTOUPGRADEFORM = @"ReadyToUpgrade Form";
        public static readonly string READYTOUPGRADEWITHPREREQUISITESFORM = @"ReadyToUpgradeWithPrerequisites Form";
        public static readonly string CONFIRMUNINSTALL = @"ConfirmUninstall Form";


        public static readonly string REBOOTFORM = @"Reboot Form";
        public static readonly string REBOOTRECOVERFORM = @"RebootRecover Form";
        public static readonly string COMPLETEDFORM = @"Completed Form";
        public static readonly string COMPLETEDFORMWARNING = @"CompletedWarning Form";
        public static readonly string COMPLETEDCONFIGUREFORM = @"CompletedConfigure Form";
        public static readonly string NOFEATURESCHANGEDMAINT = @"NoFeaturesChangedMaint Form";
        public static readonly string PROCESSCOMPLETEDFORM = @"ProcessCompleted Form";
        public static readonly string CANCELEDFORM = @"Canceled Form";
        public static string PREREQUISITESFORINSTALL = @"prerequisitesforinstall";
        public static string LIST_STATIC_PREREQUISITESCONTAINER = @"StaticPrerequisitesContainer";
        public static string LIST_DYNAMIC_PREREQUISITE = @"DynamicPrerequisites";

        /// <summary>
        /// Uppercase literal tokens. Ordinary string comparisons with them are case-sensitive, so
        /// "os" does not match OS_TYPE.
        /// </summary>
        public static readonly string OS_TYPE = @"OS";
        public static readonly string ALTERNATE = @"ALTERNATE";
        public static readonly string REFERENCE = @"REFERENCE";
        public static readonly string SEPERATE = @"SEPERATE";
        public static readonly string CHECK = @"CHECK";

        public static readonly string SHOWRETURNLATERBUTTON = @"showreturnlaterbutton";


        public static string UNUPGRADEDPRODUCTS = @"unupgradedproducts";
        public static string INTOUCHACESSANYWHERE = @"InTouch Access Anywhere";
        public static readonly string OLDLSPRODUCTS = @"oldlsproduct";
        public static string USERNAME = @"user";
        /// <summary>
        /// Full product names compared as exact text. The first two names differ only by a trailing
        /// " R2", as do the last two, so a StartsWith or Contains test on the shorter name also
        /// matches the longer one.
        /// </summary>
        public static string ASP_2012_PRODUCTNAME = @"ElleLix System Platform 2012";
        public static string ASP_2012R2_PRODUCTNAME = @"ElleLix System Platform 2012 R2";
        public static string WSP_2014_PRODUCTNAME = @"Galleto System Platform 2014";
        public static string WSP_2014R2_PRODUCTNAME = @"Galleto System Platform 2014 R2";

        /// <summary>
        /// Like the silent pairs, these are whole "name=value" tokens. Their name part "recyclebin"
        /// differs from REMOVE_FROM_RECYCLEBIN's text "removefromrecyclebin", so the two are not
        /// interchangeable.
        /// </summary>
        public static string REMOVE_FROM_RECYCLEBIN_TRUE = @"recyclebin=true";
        public static string REMOVE_FROM_RECYCLEBIN_FALSE = @"recyclebin=false";
        public static string REMOVE_FROM_RECYCLEBIN = @"removefromrecyclebin";

        /// <summary>
        /// FORMLOADEREXE is FORMLOADER's text plus ".exe", kept as a separate literal.
        /// </summary>
        public static string FORMLOADEREXE = @"Formloader.exe";
        public static string FORMLOADER = @"Formloader";
        public static string FORMLIB = @"formlib";
        public static string INSTALLCORE = @"installcore";
        public static string LOCALIZESUPPORTCLASS = @"localizesupportclass";
        public static string CONFIGURATORRESOURCES = @"configuratorresources";
        public static string INSTALLEDUNUPGRADED = @"installedunupgraded";
        public static string REINSTALLMODEWITHA = @"reinstallmodewitha";
        /// <summary>
        /// A mutable static int rather than a const, so it can be changed at run time, and every
        /// later reader sees the new value.
        /// </summary>
        public static int CUSTOM_MAXPATH = 130;
        public static string INDEPENDENTCOMPONENTREFERENCE = @"independentcomponentreference";
        public static string INDEPENDENT_REFERENCE_PATH = @"Zallanex Electric\Independent Components";
        public static string INDEPENDENT_COMPONENT_WHICH_FOLLOW_THIS_ONE = "independentcomponentwhichfollowthisone";
        public static string ALLREADY_INSTALLED_PRODUCTS_LIST = @"alreadyinstalledproductlist";
        public static string INDEPENDENT_HIDDENFEATURE_LIST = @"independentcomponentfeaturelist";
        public static string INDEPENDENT_HIDDEN_REMOVE_NODES = @"independenthiddenremovenodes";
        public static string REPAIRMSIGUIDS = "repairmsiguids";
        public static string MAKEINDEPENDENTPRODUCTS = "makeindependentproducts";
        public static string UINSTALLEDPRODUCTGUIDS = "uninstalledproductguids";
        public static string NOTINSTALLEDFROMTHISPRODUCTGUIDSLIST = "notinstalledfromthisproductguidslist";
        public static string QUICKPICKDETAILS = "quickpickdetails";

        //System Base installation
        public static string DEFAULTINSTALLLOCATION = "defaultinstalllocation";
        //to replace the remove files
        public static string REPLACEFILES = "replacefiles";
        public static string SILENTADMINUNAME = "silentadminusername";
        public static string SILENTADMINPD = "silentadminpd";
        public static string SILENTDOMAINNAME = "silentdomainname";
        public static string USRCHECKED = "pass";
        public static string ALREADYINSTALLED_FEATURES = "alreadyinstalledfeatures";
        public static string LICENSE_MANAGER = "LicenseManager";
        public static string LICENSE_SERVER = "LicenseServer";
        /// <summary>
        /// The owner GUIDs are stored as uppercase text in braces. Guid.ToString("B") produces
        /// lowercase, so comparing it with these strings needs a case-insensitive comparison, while
        /// Guid.Parse accepts these strings directly.
        /// </summary>
        public static string RMPOWNER_GUID = "{FA79AC23-D7E2-49A9-B19A-1D6D5C00CD60}";
        public static string LSOWNER_GUID = "{55419212-60CC-4F13-9D96-71F6FAD8B498}";
        public static string LMOWNER_GUID = "{BC3894FA-C48B-4F07-B670-A9149F87F910}";
    }
}
