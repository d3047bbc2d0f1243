/*
 * Describes one Windows Installer package to install: its product code, path, install-directory
 * property, command line, order and several upgrade and auxiliary flags, plus per-feature tables
 * filled in later. SetRequiredFeaturesAndCosts opens the package under the machine-wide
 * _MSIExecute mutex and a process-wide lock. It reads every row of the Feature table into the
 * title, description and feature tables, then hands the database to MsiFeatureSizes, which writes
 * sizes back into FeatureCosts. AnInstalledProduct records an installed product and gathers its
 * installed feature names, and CInstallOptions keeps a set of option bits with two string values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WW.MSI;
using System.Collections;
using System.Security.Permissions;
using System.Diagnostics;
using System.Security;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;


namespace IxtaVan
{
    /// <summary>
    /// Most state is set once by the constructor; the feature tables start empty and are filled by
    /// SetRequiredFeaturesAndCosts, AddFeature, AddUpgradeFeature and MsiFeatureSizes.
    /// </summary>
    [Serializable]
    public class MsiForInstall
    {
        /// <summary>
        /// Constructor for the MSI store class, captures the basic information for this MSI.
        /// </summary>
        /// <param name="guid">The Product Guid for this Microsoft MSI</param>
        /// <param name="path">The complete path of the MSI</param>
        /// <param name="installDirectory">The Property used for the installed location</param>
        /// <param name="localDirectory">The complete path of the install directory</param>
        /// <param name="msiCommand">The MSI command line</param>
        /// <param name="Order">The order in which this MSI should be executed</param>
        public MsiForInstall(string guid, string path, string installDirectory, string localDirectory,
            string msiCommand, int Order, string referencePathTo, 
            bool auxiliary, 
            string primaryInstallDirectory,
            bool upgradeLocator)
        {
            this.MSIProductGuid = guid;
            this.InstallDir = installDirectory;
            this.PathTo = path;
            this.local_directory = localDirectory;
            this.MsiCmd = msiCommand;
            this.order = Order;
            this.auxiliarymsi = auxiliary;
            this.primaryinstalldir = primaryInstallDirectory;
            this.upgradelocator_msi = upgradeLocator;
            // Every feature collection starts empty but non-null, so the getters and Add methods
            // below use them without null checks.
            this.AllFeatures = new List<string>();
            this.AddLocal = new Hashtable();
            this.FeatureCosts = new Hashtable();
            this.CommentForFeature = new Hashtable();
            this.TitleOfFeature = new Hashtable();
            this.UpgradeFeatures = new Hashtable();

            // refPathTo is stored as given; msiTransformName and the remaining fields keep their
            // defaults until set.
            this.refPathTo = referencePathTo;
        }

        /// <summary>
        /// The Product Guid for this Microsoft MSI
        /// </summary>
        public string MSIProductGuid;
        
        /// <summary>
        /// The complete path of the MSI
        /// </summary>
        public string PathTo;
        public string refPathTo;
        public string msiTransformName;
        
        string CommandLine;
        
        /// <summary>
        /// Features chosen for local install, with each name stored as both key and value so
        /// ContainsKey can weed out duplicates.
        /// </summary>
        Hashtable AddLocal;
        /// <summary>
        /// Same name-to-name layout as AddLocal, filled by AddUpgradeFeature.
        /// </summary>
        public Hashtable UpgradeFeatures;
        /// <summary>
        /// Feature name to size in bytes, written by MsiFeatureSizes; each key can be added only
        /// once.
        /// </summary>
        public Hashtable FeatureCosts;
        /// <summary>
        /// Every feature name read from the Feature table, in fetch order; this is the list
        /// MsiFeatureSizes prices.
        /// </summary>
        public List<string> AllFeatures;
        /// <summary>
        /// Feature name to its Description column, filled only when that column reads as non-null.
        /// </summary>
        Hashtable CommentForFeature;
        /// <summary>
        /// Feature name to its Title column, filled only when that column reads as non-null.
        /// </summary>
        Hashtable TitleOfFeature;

        public int order;

        /// <summary>
        /// The Property used for the installed location
        /// </summary>
        string InstallDir;

        /// <summary>
        /// The MSI command line
        /// </summary>
        string MsiCmd;

        string local_directory;
        string primaryinstalldir;
        string upgradeableversion;
        string installed_location;
        bool upgrade_target;
        bool upgradelocator_msi;
        bool upgrademigratingfeatures;
        bool auxiliarymsi;
        bool dontuselocaldirectory;
        string custompathdirectory;

        public string PrimaryInstallDir
        {
            get
            {
                return this.primaryinstalldir;
            }
        }

        public string InstalledLocation
        {
            get
            {
                return installed_location;
            }
            set
            {
                installed_location = value;
            }
        }

        public bool IsAnUpgradeTarget
        {
            get
            {
                return this.upgrade_target;
            }
            set
            {
                upgrade_target = value;
            }
        }

        public bool IsTheUpgradeInstalledLocationMarker
        {
            get
            {
                return this.upgradelocator_msi;
            }
        }

        public bool DontUseLocalDirectory
        {
            get
            {
                return this.dontuselocaldirectory;
            }
            set
            {
                this.dontuselocaldirectory = value;
            }
        }

        public string InstallDirProperty
        {
            get
            {
                return this.InstallDir;
            }
        }

        public bool AuxiliaryMsi
        {
            get
            {
                return this.auxiliarymsi;
            }
        }

        public bool MigratingFeatureStates
        {
            get
            {
                return this.upgrademigratingfeatures;
            }
            set
            {
                this.upgrademigratingfeatures = value;
            }
        }

        public string LocalDirectory
        {
            get
            {
                return this.local_directory;
            }
            set
            {
                this.local_directory = value;
            }
        }

        public string MsiCommandString
        {
            get
            {
                return this.MsiCmd;
            }
        }

        public string UpgradeableVersion
        {
            get
            {
                return this.upgradeableversion;
            }
            set
            {
                this.upgradeableversion = value;
            }
        }

        public string InstallCommandLine
        {
            get
            {
                return CommandLine;
            }
            set
            {
                CommandLine = value;
            }
        }

        public string CustomPathDirectory
        {
            get
            {
                return this.custompathdirectory;
            }
            set
            {
                this.custompathdirectory = value;
            }
        }

        /// <summary>
        /// A name already present is ignored, so adding "A" twice leaves a single entry.
        /// </summary>
        public void AddUpgradeFeature(string featureName)
        {
            if( UpgradeFeatures.ContainsKey(featureName) )
                return;

            UpgradeFeatures.Add(featureName, featureName);                                    
        }

        /// <summary>
        /// Returns null, not an empty string, when there are no upgrade features; otherwise it
        /// joins the names with commas in Hashtable order, so "A" and "B" may give "A,B" or "B,A".
        /// </summary>
        public string GetUpgradeFeatureList()
        {
            if (UpgradeFeatures.Count == 0)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();

            foreach (DictionaryEntry item in UpgradeFeatures)
            {
                sb.Append( item.Value.ToString());
                sb.Append(",");
            }

            // Drops the trailing comma that the loop leaves after the last name.
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);            
            }

            return sb.ToString();

        }


        /// <summary>
        /// Weeds out duplicates the same way AddUpgradeFeature does.
        /// </summary>
        public void AddFeature(string featureName)
        {
            if (AddLocal.ContainsKey(featureName))
                return;

           AddLocal.Add(featureName, featureName);
        }

        /// <summary>
        /// A feature with no stored title yields an empty string rather than null.
        /// </summary>
        public string GetTitleOfFeature(string featureName)
        {
            if (TitleOfFeature.ContainsKey(featureName))
            {
                return (TitleOfFeature[featureName] as string);
            }

            return "";
        }

        /// <summary>
        /// A feature with no stored description yields an empty string rather than null.
        /// </summary>
        public string GetCommentForFeature(string featureName)
        {
            if (CommentForFeature.ContainsKey(featureName))
            {
                return (CommentForFeature[featureName] as string);
            }

            return "";
        }

        /// <summary>
        /// Returns null when AddLocal is empty; otherwise an array of its names in Hashtable
        /// enumeration order.
        /// </summary>
        public string[] GetAddLocal()
        {
            if (AddLocal.Count == 0)
            {
                return null;
            }

            List<string> addlocalItems= new List<string>();
            foreach(DictionaryEntry item in AddLocal)
            {
                addlocalItems.Add(item.Value.ToString());
            }

            return addlocalItems.ToArray();
        }

        /// <summary>
        /// Reads the Feature table of the package at PathTo, then computes fresh-install or modify
        /// sizes depending on doingModify; any exception is traced as a warning and not rethrown,
        /// so callers see only whatever tables were filled before it.
        /// </summary>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public void SetRequiredFeaturesAndCosts(bool doingModify)
        {
            IntPtr hwnd = IntPtr.Zero;
            // Sets the installer's internal UI level, with a zero window handle, before the
            // package is opened.
            Installer.SetInternalUI(2, hwnd);

            Package msipackage = new Package(this.PathTo);
            WW.MSI.Database db = null;
            WW.MSI.Session session = null;
            WW.MSI.Database idb = null;

            
            // Global\_MSIExecute is the machine-wide mutex that Windows Installer holds while an
            // installation runs; waiting on it keeps this read from overlapping an install in any
            // process.
            using (System.Threading.Mutex installMutex = new System.Threading.Mutex(false, "Global\\_MSIExecute"))
            {
                try
                {
                    installMutex.WaitOne();

                    int err = 0;

                    // Also serializes on the static Locking object, so only one instance in this
                    // process opens a package at a time.
                    lock (Locking)
                    {

                        // err receives the open result and is traced whether or not db comes back
                        // null.
                        db = msipackage.Open(out err);

                        Trace.WriteLine("Opening MSI " + this.PathTo + " returned " + err.ToString(CultureInfo.InvariantCulture), TraceEventType.Information.ToString());
                        if (db != null)
                        {
                            session = new WW.MSI.Session(db.Handle);

                            idb = session.ActiveDatabase;
                            if (idb != null)
                            {
                                // The column order here fixes the record field indexes used below:
                                // 1 Feature, 2 Attributes, 3 Description, 4 Title.
                                View view = idb.OpenView("Select `Feature`,`Attributes`, `Description`, `Title` FROM `Feature`");

                                view.Execute();
                                Record rec = view.Fetch();
                                while (rec != null)
                                {
                                    int attr = rec.GetInteger(2);
                                    string feature = rec.GetString(1);
                                    // Keeps only bit 0x10; attributes of 0x18 pass and put the
                                    // feature in AddLocal, while 0x08 does not.
                                    attr = attr & 0x10;
                                    if (attr == 0x10)
                                    {
                                        this.AddFeature(feature);
                                    }
                                    string descr = rec.GetString(3);
                                    if (descr != null)
                                    {
                                        // Adding a feature that is already present throws, so a
                                        // second call on the same instance ends in the catch block
                                        // below.
                                        CommentForFeature.Add(feature, descr);
                                    }
                                    else
                                    {
                                        Trace.WriteLine("Fail to get description from  MSI " + this.PathTo + "For Feature " + feature + err.ToString(CultureInfo.InvariantCulture), TraceEventType.Information.ToString());
                                    }
                                    string Title = rec.GetString(4);
                                    if (Title != null)
                                    {
                                        this.TitleOfFeature.Add(feature, Title);
                                    }
                                    else
                                    {
                                        Trace.WriteLine("Fail to get Title from  MSI " + this.PathTo + "For Feature " + feature + err.ToString(CultureInfo.InvariantCulture), TraceEventType.Information.ToString());
                                    }
                                    // Every fetched feature is recorded here, whatever its
                                    // attributes, description or title.
                                    this.AllFeatures.Add(feature);

                                    // Each record is disposed of before the next Fetch; Fetch
                                    // returning null ends the loop.
                                    rec.Dispose();
                                    rec = view.Fetch();
                                }

                                // Sizing reuses the open db and the finished AllFeatures list, so
                                // it runs after the fetch loop and before the disposals.
                                MsiFeatureSizes mfs = new MsiFeatureSizes(this, this.AllFeatures, db);
                                if (doingModify)
                                {
                                    mfs.SetModifyFeatureSizes();
                                }
                                else
                                {
                                    mfs.SetFeatureSizesFreshInstall();
                                }

                                view.Dispose();
                                idb.Dispose();
                                db.Dispose();
                            }
                        }
                        else
                        {
                            Trace.WriteLine("Falied to open  MSI DB " + this.PathTo + " returned " + err.ToString(CultureInfo.InvariantCulture), TraceEventType.Information.ToString());
                        }

                    }
                    // end lock Locking
                }
                catch (Exception e)
                {
                    // The message is traced at warning level and the method returns normally.
                    Trace.WriteLine("Exception error while SetRequiredFeaturesAndCosts" + e.Message, TraceEventType.Warning.ToString());
                }
                finally
                {
                    // Releases the mutex taken by WaitOne on both the normal and the exception
                    // path.
                    installMutex.ReleaseMutex();
                    installMutex.Close();
                }
            }
        }

        /// <summary>
        /// Shared by all instances, so the lock above serializes package reads across the whole
        /// process.
        /// </summary>
        private static object Locking = new object();

        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public InstallState IsInstalled()
        {
            // Asks Windows Installer for the product's state by product code each time; nothing is
            // cached.
            InstallState currentstate = Installer.QueryProductState(this.MSIProductGuid);
            
            return currentstate;
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        public InstallState IsFeatureInstalled(string featureName)
        {
            // Uses this package's product code; the static overload below takes the code as an
            // argument.
            return Installer.QueryFeatureState(MSIProductGuid, featureName);
        }

        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public static InstallState IsFeatureInstalled(string msiProductGuid, string  featureName)
        {
            return WW.MSI.Installer.QueryFeatureState(msiProductGuid, featureName);
        }

    }


    /// <summary>
    /// Records one installed product's code, version, name, language and the product code that
    /// upgrades it; enumerating the object yields the feature names gathered by
    /// BuildInstalledFeatureList.
    /// </summary>
    [Serializable]
    public class AnInstalledProduct:IEnumerable
    {
        public AnInstalledProduct(string installedProductCode, string installedVersion, string installedName, string upgradingGuid, string installedLanguage)
        {
            m_InstalledProductGuid = installedProductCode;
            m_InstalledProductVersion = installedVersion;
            m_InstalledProductName = installedName;
            m_UpgradingProductCode = upgradingGuid;
            m_InstalledLanguage = installedLanguage;
        }

        private string m_InstalledProductGuid;
        private string m_InstalledProductVersion;

        private string m_InstalledProductName;
        private string m_UpgradingProductCode;
        private string m_InstalledLanguage;

        /// <summary>
        /// Public property for the Installed Version
        /// </summary>
        public string IPVersion
        {
            get
            {
                return m_InstalledProductVersion;
            }
        }

        /// <summary>
        /// Public property for the Installed Language
        /// </summary>
        public string InstalledLanguage
        {
            get
            {
                return m_InstalledLanguage;
            }
        }

        /// <summary>
        /// Public property for the Installed Product Code
        /// </summary>
        public string IPGuid
        {
            get
            {
                return m_InstalledProductGuid;
            }
        }


        /// <summary>
        /// Public property for the Installed Product Name
        /// </summary>
        public string IPName
        {
            get
            {
                return m_InstalledProductName;
            }
        }

        /// <summary>
        /// Gets the product code that will define the upgrade.
        /// </summary>
        public string UpgradingProductCode
        {
            get
            {
                return m_UpgradingProductCode;
            }
        }

        /// <summary>
        /// Joins the gathered names with commas in the order they were added; "A" then "B" gives
        /// "A,B", and an empty list gives "".
        /// </summary>
        public string FeatureList
        {
            get
            {
                if (InstalledFeatures.Count <= 0)
                {
                    return "";
                }
                StringBuilder sb = new StringBuilder();
                foreach (string s in InstalledFeatures)
                {
                    sb.Append(s + ",");
                }
                //Lets get rid of the unwanted appending comma here at the end.
                sb.Remove(sb.Length - 1, 1);

                return sb.ToString();
            }
        }

        /// <summary>
        /// Starts empty and is filled only by BuildInstalledFeatureList.
        /// </summary>
        List<string> InstalledFeatures = new List<string>();

        private void AddInstalledFeature(string featurename)
        {
            this.InstalledFeatures.Add(featurename);
        }

        /// <summary>
        /// Enumerates the product's features by index from 0 and keeps those whose state is
        /// Default, Local or Source; names are appended to the existing list, which is not cleared
        /// first.
        /// </summary>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public void BuildInstalledFeatureList()
        {
            StringBuilder featurebuf = new StringBuilder(50);
            StringBuilder parentbuf = new StringBuilder(50);

            // Stops at the first non-zero result or after 1,000 indexes, whichever comes first.
            for (int iIndex = 0; iIndex < 1000; iIndex++)
            {
                // featurebuf receives the feature name; parentbuf is filled but not read here.
                int msires = WW.MSI.Installer.EnumerateFeatures(m_InstalledProductGuid, iIndex, featurebuf, parentbuf);

                if (msires != 0)
                {
                    // invalid ordinal isn't an error... just stop
                    break;
                }
                string featurename = featurebuf.ToString();

                InstallState featureState = WW.MSI.Installer.QueryFeatureState(m_InstalledProductGuid, featurename);

                // Any other state, such as Absent, is skipped.
                if (featureState == InstallState.Default ||
                    featureState == InstallState.Local ||
                    featureState == InstallState.Source)
                {
                    AddInstalledFeature(featurename);
                }
            }
        }
        /// <summary>
        /// Explicit implementation, so enumeration goes through IEnumerable and yields the names in
        /// the order they were added.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return InstalledFeatures.GetEnumerator();
        }

    }
    /// <summary>
    /// Holds a set of option flags plus the string values that go with InstallGuideName and
    /// ArpIcon.
    /// </summary>
    [Serializable]
    public class CInstallOptions
    {
        /// <summary>
        /// Each member is a distinct bit, so options combine with |; All has the value of
        /// RemoveFilesAtUninstall alone, so Contains(Options.All) tests just that bit.
        /// </summary>
        [Flags]
        public enum Options { RemoveFilesAtUninstall = 0x01, InstallGuideButton = 0x02, InstallGuideName = 0x04, SingleMsiTransaction = 0x8, ArpIcon = 0x010, InstallMsiHiddenFeatures= 0x020,
            All = RemoveFilesAtUninstall};

        Options TheOptions;

        string NameOfInstallGuide;
        string ArpIconProgramName;
        public string GuideName
        {
            get
            {
                return NameOfInstallGuide;
            }
        }

        public string ArpIconProgram
        {
            get
            {
                return ArpIconProgramName;
            } 
        }

        /// <summary>
        /// Always turns on optionName's bits; the string is kept only when optionName is exactly
        /// InstallGuideName or ArpIcon, so InstallGuideName | ArpIcon sets both bits but stores no
        /// string.
        /// </summary>
        public void SetStringOption(Options optionName, string optionValue)
        {
            TheOptions |= optionName;
            switch (optionName)
            {
                case Options.InstallGuideName:
                    {
                        NameOfInstallGuide = optionValue;
                        break;
                    }
                case Options.ArpIcon:
                    {
                        ArpIconProgramName = optionValue;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// true ORs the bits in and false clears them; options of 0x03 become 0x01 after
        /// SetOption(InstallGuideButton, false).
        /// </summary>
        public void SetOption(Options name, bool value)
        {
           
            if (value)  // This is to te on the bits
            {
                TheOptions |= name;
            }
            else        // This is to turn off the bits
            {
                TheOptions &= ~name;
            }
        }

        /// <summary>
        /// True only when every bit in what is set: with options of 0x03, Contains(0x01 | 0x02) is
        /// true and Contains(0x01 | 0x04) is false, and an empty value always yields true.
        /// </summary>
        public bool Contains(Options what)
        {
            if ((what & TheOptions) == what)
            {
                return true;
            }
            return false;
        }
            
    }
}
