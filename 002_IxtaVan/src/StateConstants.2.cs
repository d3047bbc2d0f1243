/*
 * Defines the string keys that installer code uses to share values through a Hashtable of state,
 * the install-action enum, and helper methods that read that table, plus a collection of MSI
 * entries keyed by product GUID. The Helper methods look up INSTALLACTION or SILENTINSTALL in a
 * table the caller passes in and unbox the stored value. The table must therefore hold an
 * InstallActions value and a bool under those keys before any helper is called. MsiCollection
 * keeps MsiForInstall objects in a Hashtable keyed by MSIProductGuid, and every query walks that
 * table. Because Hashtable order is unspecified, the methods that need a sequence rebuild one from
 * each entry's order field on every call.
 */
using System;
using WindowsInstaller;
using System.Collections;
using System.Windows.Forms;


namespace IxtaVan
{
    using INSTALLSTATE = WindowsInstaller.InstallState;
    using PROGRESSTYPE = WindowsInstaller.InstallProgress;

    /// <summary>
    /// Constants and messages used in the installer
    /// </summary>
    public class StateConstants
    {
        /// <summary>
        /// Enum of the Install Actions possible
        /// </summary>
        public enum InstallActions
        {
            /// <summary>
            /// Values are fixed at 0 to 4, and each Helper.DoingX method tests for exactly one of
            /// them, so a stored value outside this range makes all five return false.
            /// </summary>
            DoingInstall = 0,
            DoingModify = 1,
            DoingUninstall = 2,
            DoingRepair = 3,
            DoingUpgrade = 4
        };

        /// <summary>
        /// Relative path with backslash separators, so it only resolves once it is combined with a
        /// base folder.
        /// </summary>
        public const string MULTILICENSEFILE_PATH = "External\\Branding\\license.xps";

        public const string MULTILICENSEFOLDER_PATH = "External\\Branding";


        /// <summary>
        /// Declared const, so its value is copied into every assembly that references it at compile
        /// time; the static string fields below are read at run time instead and can be reassigned
        /// by any code in the process.
        /// </summary>
        public const string MULTILICENSEFROMCREATED = "multilicensefromcreated";

        /// <summary>
        /// If a form has already been skipped once
        /// used by Forms that get displayed because jump conditions are TRUE.
        /// Say Clean Up Question 
        /// </summary>
        public const string SKIPTHISFORMONCE = "skipthisformonce";
        static public string LOCALIZEDPRODUCTID = "Install.LocalizedProductID";
        static public string LOCALIZEDLANGUAGES = "Install.LocalizedLanguageList";
        static public string LOCALIZEDLANGUAGEDESC = "Install.LocalizedLanguageDesc";
        static public string LOCALIZEDLANGUAGELOCS = "Install.LocalizedLanguagesLoc";
        static public string SELECTEDLOCALIZEDLANGUAGE = "Install.SelectedLocalizedLanguage";
        /// <summary>
        /// XMLFILENAME holds a literal file name, while XMLFILE and XMLDOCUMENT just below look
        /// like the other key strings; the names alone do not show which fields are keys and which
        /// are literal values.
        /// </summary>
        static public string XMLFILENAME = "setup.xml";
        public const string SYSTEMBASEINSTALLATION = "System Base Installation";
        static public string LOCALIZECLASS = "localizeclass";
        static public string XMLFILE = "xmlfile";
        /// <summary>
        /// Helper.SilentRunning reads this key and unboxes the entry as bool, so the stored value
        /// must be a boolean and not text such as "true".
        /// </summary>
        static public string SILENTINSTALL = "silent";
        static public string SILENTINSTALLNOREBOOT = "silentnoreboot";
        static public string FEATUREDATACOLLECTOR = "featuredatacollector";
        static public string REPORTERRORS = "reporterrors";
        /// <summary>
        /// Key under which Helper reads the current InstallActions value; a default Hashtable
        /// compares keys as exact, case-sensitive strings, so writers must use this field rather
        /// than a retyped literal.
        /// </summary>
        static public string INSTALLACTION = "installaction";
        static public string XMLDOCUMENT = "xmldocument";
        static public string MINGUI = "mingui";
        static public string INSTALLLOCALIZEDLANGUAGE = "installlocalizedlanguage";
        /// <summary>
        /// Subkey paths with no hive, so the hive is chosen wherever they are opened;
        /// LOCALIZATION_REGPATH and THEME_REGPATH further down are child keys of INSTALL_REGPATH.
        /// </summary>
        static public string LOCALIZATION_REGPATH = "SOFTWARE\\Galleto\\Installs\\Localization";
        static public string INSTALL_REGPATH = "SOFTWARE\\Galleto\\Installs";
        static public string LOCALIZATION_LANGUAGE = "Language";
        static public string LOCALIZATION = "Localization";
        static public string PRODUCT_SELECTION = "Product Based Selection";
        static public string MAINPRODUCTNAME = "productname";
        static public string MAINPRODUCTGUID = "productguid";
        static public string COMPONENTPRODUCTGUID = "componentguid";
        static public string MAININSTALLFOLDER = "maininstallfolder";
        static public string PUBLISHER = "Publisher";
        static public string DISPLAYVERSION = "Displayversion";
        static public string BUILDVERSION = "buildversion";
        static public string ISCORESW = "IsCoreSW";
        public const string ISCORESWNO = "no";

        static public string HELPLINK = "Helplink";
        static public string CANCELFORM = "cancelform";
        static public string BACK = "back";
        static public string SKIPTHISFORM = "skipthisform";
        static public string LISTMSIS = "listmsis";
        static public string LISTMSIBRANDINFO = "listmsibrandinfo";
        static public string LISTFEATURENODES = "listfeaturenodes";
        static public string LISTMSIPRODUCTGUIDS = "listmsiproductguids";
        static public string PRESPECIFIEDFEATURES = "prespecifiedfeatures";
        static public string COPYFILES = "copyfiles";
        static public string FORMINDEX = "formindex";
        static public string USERCANCELED = "usercanceled";
        static public string REBOOTREQUIRED = "rebootrequired";
        static public string PRODUCTCHANGES = "productchanges";
        static public string FEATURESADDEDPERMSI = "featuresaddedpermsi";
        static public string FEATURENODESADDED = "featurenodesadded";
        static public string FEATURESREMOVEDPERMSI = "featuresremovedpermsi";
        /// <summary>
        /// The key text is spelled differently from the field name, so writers and readers stay in
        /// agreement only if both go through this field.
        /// </summary>
        static public string FEATURENODESREMOVED = "featurnodesremoved";
        static public string MSIERRORS = "msierrors";
        static public string INSTALLPROPERTYMANAGER = "installpropertymanager";
        static public string INSTALLPROPERTYINTERFACE = "installpropertyinterface";
        static public string USERPROPERTYINTERFACE = "userpropertyinterface";
        static public string USERPROPERTYMANAGER = "userpropertymanager";
        static public string FOUNDEVENTS = "foundevents";
        static public string FOUNDINSTALLEVENTS = "foundinstallevents";
        static public string UPGRADERULES = "upgraderules";
        static public string EXPLICITUPGRADERULES = "explicitupgraderules";
        static public string PRODUCTSBEINGUPGRADED = "productsbeingupgraded";
        static public string INSTALLINFODIR = "installinfodir";
        static public string OPTIONS = "options";
        static public string MAINUPGRADEGUID = "upgradeguid";
        static public string LISTMSIPROGRAMSTORUN = "listmsiprogramstorun";
        static public string CONFIGURATORWILLRUN = "configuratorwillrun";
        static public string COREPRODUCTCDLABEL = "coreproductcdlabel";
        static public string COREPRODUCTVOLUMELABEL = "coreproductvolumelabel";
        static public string COREPRODUCTXML = "coreproductxml";
        static public string COREPRODUCTGUID = "coreproductguid";
        static public string OLDPRODUCTGUID = "oldproductguid";
        static public string OLDMAINPRODUCTID = "oldmainproductid";
        static public string UNINSTALLPROGRAM = "uninstallprogram";
        static public string UNINSTALLNAMEPROGMAP = "uninstallnameprogmap";
        static public string REQUIREMSIREMOVE = "requiremsiremove";

        static public string QPSELECTMODE = "quickpickselectmode";
        static public string LISTQUICKPICKNODES = "listquickpicknodes";
        static public string PRODUCTQUICKPICKNODES = "productquickpicknodes";
        static public string SELECTEDQUICKPICKS = "selectedquickpicks";
        static public string QPSELECTED = "qpselected";
        static public string ADMINUSERNEXT = "Adminusernextclicked";

        static public string LISTPREINSTALLFEATURES = "listpreinstallfeatures";
        static public string CUSTOMINSTALLATIONCHECK = "custominstallationcheck";

        static public string DONTSHOWFEATUREFORM = "dontshowfeatureform";
        static public string DONTSHOWQPGROUPFORM = "dontshowqpqroupform";
        static public string DONTSHOWLANGUAGEFORM = "languageform";
        static public string DONTSHOWQPFORM = "dontshowqpform";
        static public string COMPONENTARPENTRYXMLFILES = "ComponentARPXMLFiles";
        static public string ARPENTRY = "ARPEntry";
        static public string MAINTMODE = "MaintMode";
        static public string MARKINSTALLEDFEATURES = "MarkInstalledFeatures";
        static public string STEALING = "Stealing";
        static public string COMPONENTMSIGUIDS = "componentmsiguids";
        static public string COMPONENTPRODUCTNAME = "componentproductname";
        static public string PREREQUISITESECTIONS = "prerequisitesections";
        static public string PRIMARYINSTALLDIR = "primaryinstalldir";
        static public string ARPSIZEFOLDER = "arpsizefolder";
        static public string CUSTOMINSTALFOLDER = "custominstallfolder";
        static public string RESTARTEDONREBOOT = "restartedonreboot";
        static public string MINGUISETUPPATH = "minguisetuppath";
        static public string FEATURESREMOVEDURINGUPGRADE = "featuresremovedduringupgrade";

        /// <summary>
        /// Variable used to store the instance of the minGUIForm.
        /// </summary>
        static public string MINGUIINSTANCE = "minguiformint";

        static public string FORM_Ix = "FormIx";
        static public string FORM_TO_CALL = "FormsToCall";
        static public string XML_SERIALIZESTATE = "SerializeState";
        static public string CUSTOM_FORM_GUID = "CustomFormGuids";

        /// <summary>
        /// This variable will be used to store the form sequence to be followed.
        /// </summary>
        static public string FORM_SEQUENCE_TO_FOLLOW = "FormSequenceToFollow";

        /// <summary>
        /// This variable will be used to store the properties read from the RespFile object.
        /// </summary>
        static public string RESPONSE_FILE_PROPERTIES = "ResponseFileProperties";
        static public string ARPSIZEFOLDERS = "arpsizefolders";
        static public string QPGROUPS = "quickpickgroups";
        static public string SELECTEDQPGROUPS = "selectedqpgroups";
        static public string PREREQUISITESMAP = "prerequisitesmap";
        static public string SWITCHPREQISITES = "switchprerequisites";
        public static string PRODUCTSELECTIONTYPE = "productselectiontype";
        public static string USERSELECTIONS = "userselections";
        public static string REQUIREDFEATURES = "requiredfeatures";
        public static string LANGUAGECODES = "languagecodes";
        public static string ARP_ICON_PRODUCTCODE = "arpiconproductcode"; 
        public static string ARP_ICON_COMPONENTCODE = "arpiconcomponentcode";

        /// <summary>
        /// path for MediaPath
        /// </summary>
        static public string INSTALLFILESDIRECTORYPATH = "installFilesDirectoryPath";

        static public string MSIBRANDING_PATH = "msibrandingpath";

        static public string LICENSEFILE_PATH = "licensefilepath";

        static public string SILENT_INSTALL_TRUE = "silent=true";
        static public string SILENT_INSTALL_FALSE = "silent=false";

        static public string MAINPRODUCT_ID_TRUE = "mainproductid=true";
        static public string MAINPRODUCT_ID_FALSE = "mainproductid=false";

        static public string CLEANER = "Cleaner";
        static public string HELPLINK_ATTRIBUTE = "helplink";
        static public string INSTALLSOURCE = "InstallSource";
        static public string SETUPEXENAME = "setup.exe";

        static public string NOFEATURECHANGE = "nofeaturechange";
        static public string CYCLETIME = "cycletime";
        static public string LOOPIMAGES = "loopimages";
        static public string SHOWALLIMAGES = "showallimages";
        static public string IMAGECOLLECTION = "imagecollection";
        static public string EULAINFO = "eulainfo";
        static public string LICENSEFILES = "licensefiles";

        static public string COMPONENTMSIGUIDSTOBEREMOVED = "componentmsiguidstoberemoved";
        /// <summary>
        /// Lies in the same External\\Branding folder used by MULTILICENSEFOLDER_PATH and
        /// EXTERNAL_FOLDER, so moving that folder means updating all three strings.
        /// </summary>
        static public string BRANDINFO_XMLPATH = "External\\Branding\\BrandInfo.xml";
        /// <summary>
        /// MAINGUID_REGISTRY_PATH and UNINSTALL_REGSITRY_PATH hold the same subkey, one as a
        /// verbatim string and one with escaped backslashes; the first is a run-time field and the
        /// second a compile-time const.
        /// </summary>
        static public string MAINGUID_REGISTRY_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        public const string UNINSTALL_REGSITRY_PATH = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        /// <summary>
        /// MEDIA_PATH and INSTALL_MEDIA_PATH both hold "MediaPath", so if they are used as keys in
        /// one table they name the same entry.
        /// </summary>
        static public string MEDIA_PATH = "MediaPath";
        static public string DISPLAY_VERSION = "displayversion";
        static public string ID = "id";
        static public string DISPLAY_NAME = "DisplayName";
        static public string MAIN_PRODUCT = "mainproduct";
        static public string EXTERNAL_FOLDER = "External";
        static public string CUSTOMDESTINATIONFORMCUSTOMIDS = "customdestinationformcustomids";
        static public string ENGLISH = "English";
        static public string OWNERGUID = "ownerguid";
        static public string LANGUAGE_OWNERGUID_DICTIONARY = "languageownerguiddictionary";
        static public string INSTALL_DIRECTORIES_NODE = "responsefile/installdirectories";
        static public string FEATURE_INSTALL_DIRECTORIES = "MultiDirFeatureForm.SFeatureInstallDir";

        static public string NAME = "name";
        static public string LOCATION = "location";
        static public string CUSTOMDESTINATIONFORMDETAILS = "customdestinationformdetails";
        static public string FEATUREFORMCUSTOMDESTINATIONCHECK = "featureformcustomdestinationcheck";
        static public string DONTSHOWCUSTOMDESTINATIONFORM = "CustomDestinationForm";
        static public string SYSTEMBASEINSTALLATIONPATH = "SystemBaseInstallationPath";
        static public string MULTIDIRFEATUREFORMCREATED = "multidirfeaturefromcreated";
        static public string CHECKFORUPGRADES = "checkforupgrades";
        static public string FORMS_DO_NOT_SHOW = "formsdonotshow";
        static public string MARK_INSTALLED_FEATURES_IN_QUICKPICKSFORM = "markinstalledfeaturesinquickpicksform";
        static public string FEATUREFORM = "FeatureForm";
        static public string MULTIDIR_FEATUREFORM = "MultiDirFeatureForm";

        #region Resource files to be included in Formlib
        // XAML theme names
        public static string IOMDARKTHEME = "IOMDark";
        /// <summary>
        /// DARKTHEME_XAML and LIGHTHEME_XAML embed these same theme names in their file names, so
        /// renaming a theme means changing both the name field and the path field.
        /// </summary>
        public static string IOMLIGHTTHEME = "IOMLight";
        public static string XPStyleTHEME = "XPStyle";
        public static string FORMLIBDLL = "Formlib.dll";
        /// <summary>
        /// The four full-theme paths here have no leading slash, while the control-level paths from
        /// GROUPBOX_XAML onward start with one, so the two groups are in different forms.
        /// </summary>
        public static string XPStyleTHEME_XAML = "Themes/XPStyle.xaml";
        public static string NGFORMLIB_XAML = "Themes/NGFormLib.xaml";
        public static string DARKTHEME_XAML = "Themes/IOMDark.xaml";
        public static string LIGHTHEME_XAML = "Themes/IOMLight.xaml";
        public static string GROUPBOX_XAML = "/Themes/GroupBox.xaml";
        public static string TREEVIEW_XAML = "/Themes/TreeView.xaml";
        public static string RADIOLISTBOX_XAML = "/Themes/RadioListBox.xaml";
        public static string CHECKLISTBOX_XAML = "/Themes/CheckListBox.xaml";
        public static string TABCONTROL_XAML = "/Themes/TabControl.xaml";
        public static string HYPERLINKTEXTBLOCK_XAML = "/Themes/HyperLinkTextBlock.xaml";
        public static string MESSAGEBOXICONS_XAML = "/Themes/MessageBoxIcons.xaml";
        public static string INSTALLOPTIONS_XAML = "/Themes/InstallOptions.xaml";
        public static string BUTTONANDMISC_XAML = "/Themes/ButtonAndMisc.xaml";
        public static string CheckBox_XAML = "/Themes/CheckBox.xaml";
        public static string ComboBox_XAML = "/Themes/ComboBox.xaml";
        public static string GRIDSPLITTER_XAML = "/Themes/GridSplitter.xaml";
        public static string LISTBOX_XAML = "/Themes/ListBox.xaml";
        public static string LISTVIEW_XAML = "/Themes/ListView.xaml";
        public static string PROGRESSBAR_XAML = "/Themes/ProgressBar.xaml";
        public static string RADIOBUTTON_XAML = "/Themes/RadioButton.xaml";        
        public static string TEXTBLOCK_XAML = "/Themes/TextBlock.xaml";
        public static string TextBox_XAML = "/Themes/TextBox.xaml";
        public static string PASSWORDBOX_XAML  = "/Themes/PasswordBox.xaml";
        public static string CHECKBOXXP_XAML = "/Themes/CheckBoxXP.xaml";       
        #endregion 

        public static string THEMENAME = "ThemeName";
        public static string THEME_REGPATH = "SOFTWARE\\Galleto\\Installs\\Theme";
        public static string THEME = "Theme";

        public static string SILAUNCHER_APP = "SILauncher";
        public static string SQLVERSIONS = "SqlVersions";
        public static string DVD_CD_SUPPORT = "support";
        public static string INSTALL_MEDIA_PATH = "MediaPath";
        public static string ALTERNATE_INSTALL_MEDIA_PATH = "AlternateMediaPath";
        public static string UNAVAILABLE_UPGRADEIDS = "unavailable_upgradeids";
        public static string UNAVAILABLE_UPGRADEIDS_VERSIONS = "unavailable_upgradeids_versions";
    }

    /// <summary>
    /// Helper methods to get info from the Hashtable
    /// directly in enumerated types is better aprch if available
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// The only field on Helper; as a mutable static it is shared by every user of the class in
        /// the process.
        /// </summary>
        static public string INSTALLFILESFOLDERNAME = "InstallFiles";

        /// <summary>
        /// Tells if we are doing an install.
        /// </summary>
        static public bool DoingInstall(Hashtable state)
        {
            // The null check comes first so that a missing table fails with an
            // ArgumentNullException naming state, instead of a NullReferenceException from the
            // indexer.
            if (state == null)
            {
                throw new System.ArgumentNullException("state");
            }

            // The Hashtable indexer returns null for a missing key, and unboxing null into the
            // enum throws NullReferenceException, so INSTALLACTION must be set before any DoingX
            // call; a value of an unrelated boxed type throws InvalidCastException.
            StateConstants.InstallActions installaction =
                (StateConstants.InstallActions)state[StateConstants.INSTALLACTION];
            // Exact equality: a stored DoingUpgrade (4) makes DoingInstall false and DoingUpgrade
            // true, so a caller must test each action it cares about.
            return (installaction == StateConstants.InstallActions.DoingInstall);
        }

        /// <summary>
        /// Tells if we are doing an uninstall.
        /// </summary>
        static public bool DoingUnInstall(Hashtable state)
        {
            if (state == null)
            {
                throw new System.ArgumentNullException("state");
            }
            // Same read as DoingInstall: a missing INSTALLACTION entry throws instead of returning
            // false.
            StateConstants.InstallActions installaction =
                (StateConstants.InstallActions)state[StateConstants.INSTALLACTION];
            return (installaction == StateConstants.InstallActions.DoingUninstall);
        }

        /// <summary>
        /// Tells if we are doing an Repair.
        /// </summary>
        static public bool DoingRepair(Hashtable state)
        {
            if (state == null)
            {
                throw new System.ArgumentNullException("state");
            }
            StateConstants.InstallActions installaction =
                (StateConstants.InstallActions)state[StateConstants.INSTALLACTION];
            return (installaction == StateConstants.InstallActions.DoingRepair);
        }

        /// <summary>
        /// Tells if we are doing an Modify.
        /// </summary>
        static public bool DoingModify(Hashtable state)
        {
            if (state == null)
            {
                throw new System.ArgumentNullException("state");
            }
            StateConstants.InstallActions installaction =
                (StateConstants.InstallActions)state[StateConstants.INSTALLACTION];
            return (installaction == StateConstants.InstallActions.DoingModify);
        }

        /// <summary>
        /// Tells if we are doing an Migration installation.
        /// </summary>
        static public bool DoingUpgrade(Hashtable state)
        {
            if (state == null)
            {
                throw new System.ArgumentNullException("state");
            }
            // Compares against 4, the last enum member; the five DoingX methods each cover one
            // member, so for any valid stored value exactly one of them returns true.
            StateConstants.InstallActions installaction =
                (StateConstants.InstallActions)state[StateConstants.INSTALLACTION];
            return (installaction == StateConstants.InstallActions.DoingUpgrade);
        }

        /// <summary>
        /// Find out if install is silent running.
        /// </summary>
        static public bool SilentRunning(Hashtable state)
        {
            if (state == null)
            {
                throw new System.ArgumentNullException("state");
            }
            // Direct unbox: a missing key throws NullReferenceException and a stored string throws
            // InvalidCastException, so only a boxed bool gives a result.
            bool running = (bool)state[StateConstants.SILENTINSTALL];
            return running;
        }
    }

    /// <summary>
    /// MsiCollection is a collection of Msi Objects
    /// </summary>
    [Serializable]
    public class MsiCollection : System.Collections.IEnumerable
    {
        /// <summary>
        /// hash table of MsiForInstall
        /// </summary>
        Hashtable MsiList;
        /// <summary>
        /// Read and written only through BrowseFolder; nothing else in the class uses it.
        /// </summary>
        string browsefolder;

        /// <summary>
        /// This is to default state.
        /// </summary>
        public bool CostingComplete;

        /// <summary>
        /// Property to Get/Set Browse Folder
        /// </summary>
        public string BrowseFolder
        {
            get { return browsefolder; }
            set { browsefolder = value; }
        }

        /// <summary>
        /// constructor
        /// </summary>
        public MsiCollection()
        {
            // The table maps MSIProductGuid strings to MsiForInstall values and every query below
            // walks it; its enumeration order is unspecified, so the order-sensitive methods sort
            // by the order field instead.
            MsiList = new Hashtable();
        }

        /// <summary>
        /// add onr msi to the collection
        /// </summary>
        public void AddOne(MsiForInstall msiForInstall)
        {
            if (msiForInstall == null)
            {
                throw new System.ArgumentNullException("msiForInstall");
            }

            // Hashtable.Add throws ArgumentException if an MSI with the same product GUID was
            // already added and ArgumentNullException if that GUID is null; the entry is keyed by
            // the GUID as it is at this moment.
            MsiList.Add(msiForInstall.MSIProductGuid, msiForInstall);
        }

        /// <summary>
        /// find the msi by its guid
        /// </summary>
        public MsiForInstall GetMsiByGuid(string msiGuid)
        {
            // Returns null for an unknown GUID, because the indexer does not throw, and also when
            // the stored value is not an MsiForInstall; a null msiGuid throws
            // ArgumentNullException from Hashtable.
            return MsiList[msiGuid] as MsiForInstall;
        }

        /// <summary>
        /// returns msi count but not including the AuxiliaryMsi
        /// for the purpose of the directory form
        /// </summary>
        public int MsiCountForDirectories
        {
            get
            {
                // Counts the entries whose AuxiliaryMsi is false; for example, three MSIs with one
                // auxiliary give 2 here, while MsiCount gives 3.
                int count = 0;
                MsiForInstall msiForInstall;
                foreach (DictionaryEntry entry in MsiList)
                {
                    msiForInstall = entry.Value as MsiForInstall;
                    if (!msiForInstall.AuxiliaryMsi)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// returns the number of MSIs located in install information.
        /// </summary>
        public int MsiCount
        {
            // Counts every entry, auxiliary ones included.
            get { return MsiList.Count; }
        }

        /// <summary>
        /// Maintaining a list of installed locations.
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.SortedList<string, string> StoreInstalledARPLocations()
        {
            System.Diagnostics.Trace.WriteLine("Storing the Installed locations for already installed products.",
                System.Diagnostics.TraceEventType.Information.ToString());

            // SortedList keeps the result ordered by product GUID under the default string
            // comparer, whatever the Hashtable order was.
            System.Collections.Generic.SortedList<string, string> installedLocations =
                new System.Collections.Generic.SortedList<string, string>();

            MsiForInstall msiForInstall;
            foreach (DictionaryEntry entry in MsiList)
            {
                msiForInstall = entry.Value as MsiForInstall;
                // Only entries flagged as the upgrade installed-location marker contribute; every
                // other entry just writes a trace line, so the log gets one such message per
                // non-marker MSI.
                if (msiForInstall != null && msiForInstall.IsTheUpgradeInstalledLocationMarker)
                {
                    System.Diagnostics.Trace.WriteLine("Installed Product = " + msiForInstall.MSIProductGuid + 
                        "is installed in " + msiForInstall.InstalledLocation,
                        System.Diagnostics.TraceEventType.Information.ToString());

                    // Markers with a null or empty InstalledLocation are traced above but left
                    // out, so the result can be empty even when markers exist.
                    if (!(String.IsNullOrEmpty(msiForInstall.InstalledLocation)))
                        installedLocations.Add(msiForInstall.MSIProductGuid, msiForInstall.InstalledLocation);
                }
                else
                System.Diagnostics.Trace.WriteLine("Upgrade Locator is not specified.",
                    System.Diagnostics.TraceEventType.Information.ToString());
            }

            // The result is an empty list, not null, when no marker has a location.
            return installedLocations;
        }

        /// <summary>
        /// Gets the path of the marker MSI for upgrade.
        /// </summary>
        public string UpgradeLocatorMsiPath
        {
            get
            {
                MsiForInstall msiForInstall;

                // If several entries are markers, which one's location comes back depends on
                // Hashtable enumeration order, which is unspecified; the location returned may
                // itself be null or empty.
                foreach (DictionaryEntry entry in MsiList)
                {
                    msiForInstall = entry.Value as MsiForInstall;
                    if (msiForInstall != null && msiForInstall.IsTheUpgradeInstalledLocationMarker)
                    {
                        return msiForInstall.InstalledLocation;
                    }                  
                }

                // Reached only when no entry is a marker.
                return null;
            }
        }

        /// <summary>
        ///  gets the first of the collection sorted by order
        /// </summary>
        public MsiForInstall GetFirstMsi()
        {
            MsiForInstall result = null;
            MsiForInstall msiForInstall;
            foreach (DictionaryEntry entry in MsiList)
            {
                msiForInstall = entry.Value as MsiForInstall;
                if (msiForInstall != null)
                {
                    // Keeps the entry with the smallest order, and the strict less-than keeps the
                    // earlier-enumerated one on a tie; for example, orders 5, 2 and 9 in any
                    // enumeration order give the MSI with order 2, and an empty collection gives
                    // null.
                    if (result == null)
                        result = msiForInstall;
                    else if (msiForInstall.order < result.order)
                        result = msiForInstall;
                }
            }

            return result;
        }

        /// <summary>
        /// returns next msi
        /// </summary>
        public MsiForInstall GetNextMsi(MsiForInstall previous)
        {
            if (previous == null)
            {
                throw new System.ArgumentNullException("previous");
            }

            MsiForInstall result = null;

            // Rebuilds a SortedList keyed by order on every call, so stepping through n MSIs with
            // GetFirstMsi and then repeated GetNextMsi sorts n times; SortedList.Add throws
            // ArgumentException if two MSIs share an order.
            SortedList sl = new SortedList();
            MsiForInstall msiForInstall;
            foreach (DictionaryEntry entry in MsiList)
            {
                msiForInstall = entry.Value as MsiForInstall;
                if (msiForInstall != null)
                {
                    sl.Add(msiForInstall.order, msiForInstall);
                }
            }

            int i = 0;
            foreach (DictionaryEntry msi in sl)
            {
                // The keys are the boxed order values, so the cast to int requires order to be an
                // int; previous is found by its order value, not by reference.
                if (((int)msi.Key) == previous.order)
                {
                    // Example: with orders 1, 3 and 7 and previous.order 3, i is 1 and the MSI at
                    // index 2 (order 7) is returned; previous.order 7 is last and gives null, as
                    // does an order not present in the collection.
                    if (sl.Count > (i + 1))
                    {
                        result = sl.GetByIndex(i + 1) as MsiForInstall;
                        return result;
                    }
                    else
                        return null;
                }
                i++;
            }
            return null;
        }

        /// <summary>
        /// store a the list of MSIs in registry to be used
        /// by the Bootstrap
        /// </summary>
        public int PreserveMsiList()
        {
            // CreateSubKey opens the key if it exists and creates it otherwise; without write
            // access to the LocalMachine hive the call throws UnauthorizedAccessException.
            Microsoft.Win32.RegistryKey regKey =
                Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\Ellelix\SiMsiList");

            MsiForInstall msiForInstall;
            using (regKey)
            {
                foreach (DictionaryEntry entry in MsiList)
                {
                    msiForInstall = entry.Value as MsiForInstall;
                    if (msiForInstall != null)
                    {
                        // Writes one value per MSI, named by its product GUID, with PathTo and
                        // InstallCommandLine joined by " * "; for example, a.msi with command line
                        // X=1 stores "a.msi * X=1". A value with the same name is overwritten, and
                        // values for MSIs no longer in the collection are left in place.
                        regKey.SetValue(msiForInstall.MSIProductGuid,
                            msiForInstall.PathTo + " * " + msiForInstall.InstallCommandLine);
                    }
                }
            }
            // Returns 1 whenever the method completes; failures arrive as exceptions, not as a
            // different return value.
            return 1;
        }

        #region IEnumerable Members
        /// <summary>
        /// IEnumerator
        /// </summary>
        /// <returns></returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Explicit interface implementation: foreach over the collection yields the
            // MsiForInstall values typed as object, in the unspecified Hashtable order rather than
            // by the order field.
            return MsiList.Values.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Gets whether the Msi is present in Collection
        /// </summary>
        /// <param name="msiProdGuid"></param>
        /// <returns></returns>
        public bool Contains(string msiProdGuid)
        {
            // Checks the key only, so it matches the GUID that AddOne used when it stored the
            // entry; a null argument throws ArgumentNullException.
            return MsiList.ContainsKey(msiProdGuid);
        }
    }
}
