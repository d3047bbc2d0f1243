namespace IxtaVan
{

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;
    using System.Security.Permissions;
    using System.Text;
    using QUAVIRA.MSI;
    using System.Security;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;

    /// <summary>
    /// This class is used by the bootstrapper or bootstrapper helper to hold the data on a single MSI file that is used to install some component.</summary>
    [DataContract]
    public class MsiForInstall
    {
        #region Private Methods
        /// <summary>
        /// This lock is static, so it covers every instance in the process. The named mutex in
        /// SetRequiredFeaturesAndCosts covers other processes.
        /// </summary>
        private static object Locking = new object();

        /// <summary>
        /// The Hashtable is used as a set: key and value are both the feature name, and a name
        /// already present is ignored.
        /// </summary>
        private void AddFeature(string featureName)
        {
            if (this.AddLocal.ContainsKey(featureName))
            {
                return;
            }

            this.AddLocal.Add(featureName, featureName);
        }
        #endregion

        #region Get / Set Methods

        /// <summary>This key holds the reference path of the MSI at the time of saving it in the History
        /// </summary>
        [DataMemberAttribute]
        public string msiTransformName;

        /// <summary>This key holds the Installation path of Primary MSI. </summary>
        [DataMemberAttribute]
        public string PrimaryInstallDir
        {
            get
            {
                return this.primaryinstalldir;
            }
            // The only assignment is in the constructor. A value written here, including one set
            // by deserialization, is dropped.
            set
            {
                // Empty setter to satisfy NoPropertySetter Rule

            }
        }

        /// <summary>
        /// Installed Path of MSI
        /// </summary>
        [DataMemberAttribute]
        public string InstalledLocation
        {
            get
            {
                return this.installed_location;
            }
            set
            {

                this.installed_location = value;

            }

        }

        /// <summary>Is this MSI the target for an upgrade</summary>
        [DataMemberAttribute]
        public bool IsAnUpgradeTarget
        {
            get
            {
                return this.upgrade_target;
            }
            set
            {

                this.upgrade_target = value;
            }
        }
        /// <summary>Is this MSI the locator MSI that has correct install path</summary>
        public bool IsTheUpgradeInstalledLocationMarker
        {
            get
            {
                return this.upgradelocator_msi;
            }
            // Writes are dropped, but the backing field is itself a data member, so the flag still
            // survives serialization.
            set
            {
                // Empty setter to satisfy NoPropertySetter Rule

            }
        }

        [DataMemberAttribute]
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

        /// <summary>Is this MSI an independent component</summary>
        [DataMemberAttribute]
        public bool IsIndependentComponent
        {
            get
            {
                return this.isIndependentComponent;
            }
            set
            {
                this.isIndependentComponent = value;
            }
        }

	    [DataMemberAttribute]
        public string refPathTo;
                [DataMemberAttribute]
        public string Tru64Bit
        {
            get
            {
                return this.tru64Bit;
            }
            set
            {
                this.tru64Bit = value;
            }
        }

        [DataMemberAttribute]
        public string NoRepair
        {
            get
            {
                return this.norepair;
            }
            set
            {
                this.norepair = value;
            }
        }

       
        [DataMemberAttribute]
        public string InstallDirProperty
        {
            get { return this.InstallDir; }
            // Writes are dropped. The value comes from the private InstallDir field, which is
            // serialized on its own.
            set
            {
                // Empty setter to satisfy NoPropertySetter Rule

            }
        }


        /// <summary>Whether this is an Auxiliary MSI or not</summary>
        /// <value >True if it is Auxiliary else False</value>
        public bool AuxiliaryMsi
        {
            get
            {
                return this.auxiliarymsi;
            }
        }

        /// <summary>This hold the bool flag that represents if migration of features is required. This is set when the setup is not run for this MSI </summary>
        [DataMemberAttribute]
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

        [DataMemberAttribute]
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

        /// <summary>
        /// Read-only. Only the constructor sets it.
        /// </summary>
        public string MsiCommandString
        {
            get
            {
                return this.MsiCmd;
            }

        }


        /// <summary>
        /// On unless turned off.
        /// </summary>
        private bool checkForUpgrade = true;

        [DataMemberAttribute]
        public bool CheckForUpgrade
        {
            get
            {
                return this.checkForUpgrade;
            }
            set
            {
                this.checkForUpgrade = value;
            }
        }

        [DataMemberAttribute]
        public string UpgradeableVersion
        {
            set
            {
                this.upgradeableversion = value;
            }
            get
            {
                return this.upgradeableversion;
            }

        }

        [DataMemberAttribute]
        public string InstallCommandLine
        {
            get
            {
                return this.CommandLine;
            }
            set
            {
                this.CommandLine = value;
            }
        }

        [DataMemberAttribute]
        public string alternatemediapath;
        /// <summary>Shall we check for a new path when doing modify MSI</summary>
        [DataMemberAttribute]
        public bool checkfornewpath;

        [DataMemberAttribute]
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
        [DataMemberAttribute]
        public bool IsReqToSetMSIPropertiesDuringRemove
        {
            get
            {
                return this.bReqMSIPropertiesinRemove;
            }
            set
            {
                this.bReqMSIPropertiesinRemove = value;
            }
        }
        [DataMemberAttribute]
        public string MSIInstallProperties
        {
            get
            {
                return this.msiinstallproperties;
            }
            set
            {
                this.msiinstallproperties = value;
            }
        }

        [DataMemberAttribute]
        public bool SetInstallDir
        {
            get
            {
                return this.setinstalldir;
            }
            set
            {
                this.setinstalldir = value;
            }
        }

        [DataMemberAttribute]
        public string MSIPropertyValues
        {
            get
            {
                return this.msipropertyvalues;
            }
            set
            {
                this.msipropertyvalues = value;
            }
        }
        #endregion

        #region Constructor

        /// <summary>Constructor for the MsiForInstall</summary>
        /// <param name ="guid">GUID of the product inside the Msi</param>
        /// <param name="path">The physical path to the Msi</param>
        /// <param name="installDirectory">Install Directory property name in the MSI</param>
        /// <param name="localDirectory">The local dircetory / cache for the MSI</param>
        /// <param name="msiCommand">The MSI command line to be used</param>
        public MsiForInstall(string guid, string path, string installDirectory, string localDirectory, string msiCommand, int Order, string referencePathTo, bool auxiliary, string primaryInstallDirectory, bool upgradeLocator)
        {

            // Every feature table is created here. The parameterless constructor leaves them null,
            // so the feature methods need an object built by this constructor or filled by
            // deserialization.
            this.MSIProductGuid = guid;
            this.InstallDir = installDirectory;
            this.PathTo = path;
            this.local_directory = localDirectory;
            this.MsiCmd = msiCommand;
            this.order = Order;
            this.auxiliarymsi = auxiliary;
            this.primaryinstalldir = primaryInstallDirectory;
            this.upgradelocator_msi = upgradeLocator;
            this.AllFeatures = new List<string>();
            this.AddLocal = new Hashtable();
            this.FeatureCosts = new Hashtable();
            this.CommentForFeature = new Hashtable();
            this.TitleOfFeature = new Hashtable();
            this.UpgradeFeatures = new Hashtable();
            this.refPathTo = referencePathTo;
        }
        
        /// <summary>
        /// Default constructor needed for Serialization.
        /// </summary>
        public MsiForInstall()
        {
        }



        #endregion

        #region Public Methods
        /// <summary>This method stores the feature name in the UpgradeFeatures hashtable</summary>
        /// <param name="featureName">This takes featureName as an argument, if the featureName exists in the upgrade table then it ignores. 
        /// Else it is added to the upgradeFeature list</param>
        public void AddUpgradeFeature(string featureName)
        {
            // Duplicates are ignored, so each feature appears once in GetUpgradeFeatureList.
            if (this.UpgradeFeatures.ContainsKey(featureName))
            {
                return;
            }

            this.UpgradeFeatures.Add(featureName, featureName);
        }

        /// <summary>This collects all the upgrade features that already exists in the UpgradeFeature Hashtable and concatenates it with a "," symbol
        /// </summary>
        /// <returns >This function returns a string that contains all the Features</returns>
        public string GetUpgradeFeatureList()
        {

            // Returns null, not an empty string, when no feature was added.
            if (this.UpgradeFeatures.Count == 0)
            {
                return null;
            }

            StringBuilder statement = new StringBuilder();
            foreach (DictionaryEntry de in this.UpgradeFeatures)
            {
                statement.Append(de.Value);
                statement.Append(",");
            }

            // Drops the trailing comma, so A and B give "A,B". The order follows Hashtable
            // enumeration, not the order in which features were added.
            if (statement.Length > 0)
            { statement.Remove(statement.Length - 1, 1); }
            return statement.ToString();
        }
        /// <summary>This gets the Title of the selected Feature
        /// </summary>
        /// <returns >The title of the feature, or an empty string</returns>
        public string GetTitleOfFeature(string featureName)
        {
            // A missing name and a feature whose title was null both give an empty string.
            if (this.TitleOfFeature.ContainsKey(featureName))
            {
                return this.TitleOfFeature[featureName] as string;
            }

            return "";

        }


        /// <summary>This gets the Comment of the selected Feature
        /// </summary>
        /// <returns >The description of the feature, or an empty string</returns>
        public string GetCommentForFeature(string featureName)
        {
            if (this.CommentForFeature.ContainsKey(featureName))
            {
                return this.CommentForFeature[featureName] as string;
            }

            return "";
        }

        /// <summary>This method collects all the features that will be installed by Windows Installer.
        /// The features are collected by iterating through the AddLocal Hashtable</summary>
        /// <returns >string array that contains all the features that needs to be installed</returns>
        public string[] GetAddLocal()
        {
            // Returns null, not an empty array, when no feature is marked. The names do not come
            // back in the order they were added.
            if (this.AddLocal.Count == 0)
            {
                return null;
            }

            List<string> list = new List<string>();
            foreach (DictionaryEntry de in this.AddLocal)
            {
                list.Add(de.Value.ToString());
            }

            return list.ToArray();
        }
        /// <summary>For each feature in an MSI, checks whether it may not be set to absent and collects titles, descriptions and sizes</summary>
        /// <param name="doingModify">if doing modify then we need to check on the modify setups database</param>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public void SetRequiredFeaturesAndCosts(bool doingModify)
        {
            // This is the Windows Installer Feature attribute bit that stops the user from setting
            // a feature to absent.
            const int uiDisallowAbsent = 16;

            IntPtr retl = IntPtr.Zero;
            // Suppresses all installer UI, so opening the package shows nothing to the user.
            QUAVIRA.MSI.Installer.SetInternalUI(QUAVIRA.MSI.UILevel.None, retl);


            string original_save_path = string.Empty;
            string original_path = string.Empty;
            // The first copy keeps the recorded path so it can be put back after reading.
            original_save_path = original_path = this.PathTo;
            bool replacedorigianlpath = false;


            // The alternate path is tried only when modifying, the recorded package is gone, path
            // checking is on and an alternate media root is set. Path.Combine of D:\Media and
            // Setup\a.msi gives D:\Media\Setup\a.msi, and a rooted refPathTo is used as it is.
            if (doingModify && !File.Exists(original_path) && this.checkfornewpath && !string.IsNullOrEmpty(this.alternatemediapath))
            {
                original_path = Path.Combine(this.alternatemediapath, this.refPathTo);
                // PathTo is switched so the package opened below and the trace messages both use
                // the new file.
                this.PathTo = original_path;
                replacedorigianlpath = true;
            }

            QUAVIRA.MSI.Package msiPackage = new QUAVIRA.MSI.Package(this.PathTo);
            Database database = null;
            Database database_active = null;
            // Windows Installer holds this global mutex while it runs an install, so waiting on it
            // keeps this read from overlapping with an install in another process.
            using (Mutex m = new Mutex(false, @"Global\_MSIExecute"))
            {
                try
                {
                    // Blocks with no timeout until the mutex is free.
                    m.WaitOne();

                    lock (Locking)
                    {
                        int retryCount = 0;
                        database = msiPackage.Open(out retryCount);

                        System.Diagnostics.Trace.WriteLine("Opening MSI " + this.PathTo + " returned " + retryCount.ToString(CultureInfo.InvariantCulture)
                            , System.Diagnostics.TraceEventType.Information.ToString());

                        if (database != null)
                        {
                            QUAVIRA.MSI.Session session = new QUAVIRA.MSI.Session(database.Handle);

                            database_active = session.ActiveDatabase;

                            if (database_active != null)
                            {
                                QUAVIRA.MSI.View features_view = database_active.OpenView("Select `Feature`,`Attributes`, `Description`, `Title` FROM `Feature`");
                                features_view.Execute();
                                QUAVIRA.MSI.Record features = features_view.Fetch();

                                while (features != null)
                                {
                                    int attributes = features.GetInteger(2);
                                    string featureName = features.GetString(1);
                                    // Keeps only the one bit. Attributes of 24 give 16, so the
                                    // feature is added; 8 gives 0, so it is not.
                                    attributes &= uiDisallowAbsent;
                                    if (attributes == uiDisallowAbsent)
                                    {
                                        System.Diagnostics.Trace.WriteLine("Adding Feature " + featureName + " for MSI " + this.PathTo
                                            , System.Diagnostics.TraceEventType.Information.ToString());

                                        this.AddFeature(featureName);
                                    }

                                    string description = features.GetString(3);
                                    if (description != null)
                                    {
                                        // Feature is the primary key of the Feature table, so no
                                        // name repeats within one pass and Add does not meet a
                                        // duplicate. A null description leaves the name out, and
                                        // GetCommentForFeature then returns an empty string.
                                        this.CommentForFeature.Add(featureName, description);
                                    }
                                    else
                                    {
                                        System.Diagnostics.Trace.WriteLine("Fail to get description from  MSI " + this.PathTo + "For Feature " + featureName + retryCount.ToString(CultureInfo.InvariantCulture)
                                        , System.Diagnostics.TraceEventType.Information.ToString());


                                    }

                                    string title = features.GetString(4);
                                    if (title != null)
                                    {
                                        this.TitleOfFeature.Add(featureName, title);
                                    }
                                    else
                                    {
                                        System.Diagnostics.Trace.WriteLine("Fail to get Title from  MSI " + this.PathTo + "For Feature " + featureName + retryCount.ToString(CultureInfo.InvariantCulture)
                                        , System.Diagnostics.TraceEventType.Information.ToString());


                                    }
                                    //add to  allfeatures
                                    this.AllFeatures.Add(featureName);
                                    // Each record is disposed before the next fetch. Fetch returns
                                    // null after the last row, which ends the loop.
                                    features.Dispose();
                                    features = features_view.Fetch();
                                }

                                // This must come after the loop, because the loop fills
                                // AllFeatures. Sizes are read through the database opened from the
                                // package, not through the session's active one.
                                MsiFeatureSizes featureSizes = new MsiFeatureSizes(this, this.AllFeatures, database);

                                if (doingModify)
                                {
                                    featureSizes.SetModifyFeatureSizes();
                                }
                                else
                                {
                                    featureSizes.SetFeatureSizesFreshInstall();
                                }

                                features_view.Dispose();

                                //IndependentComponent is the property that we are reading
                                QUAVIRA.MSI.View viewforip = database_active.OpenView("Select `Value` FROM `Property` WHERE `Property` = 'IndependentComponent'");
                                viewforip.Execute();
                                QUAVIRA.MSI.Record recordip = viewforip.Fetch();
                                while (recordip != null)
                                {
                                    string value = recordip.GetString(1);

                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        // This is an exact, case-sensitive match: only "true" sets
                                        // the flag, and nothing here sets it back to false.
                                        if (string.Compare(value, "true") == 0)
                                        {
                                            System.Diagnostics.Trace.WriteLine("Got IndependentComponent property to true from  MSI " + this.PathTo + "For product guid  " + this.MSIProductGuid + retryCount.ToString(CultureInfo.InvariantCulture),
                                            System.Diagnostics.TraceEventType.Information.ToString());
                                            this.isIndependentComponent = true;
                                        }

                                    }
                                    recordip.Dispose();
                                    recordip = viewforip.Fetch();
                                }

                                viewforip.Dispose();


                                database_active.Dispose();
                                database.Dispose();
                            }

                        }
                        else
                        {
                            // The package could not be opened, so nothing is read and the tables
                            // keep their earlier contents.
                            System.Diagnostics.Trace.WriteLine("Falied to open  MSI DB " + this.PathTo + " returned " + retryCount.ToString(CultureInfo.InvariantCulture)
                            , System.Diagnostics.TraceEventType.Information.ToString());

                        }

                    }
                }
                catch (Exception e)
                {
                    // Any failure is logged as a warning and swallowed. Features read before the
                    // failure stay in the tables, and the path is still restored below.
                    System.Diagnostics.Trace.WriteLine("Exception error while SetRequiredFeaturesAndCosts" + e.Message
                        , System.Diagnostics.TraceEventType.Warning.ToString());
                }
                finally
                {
                    // Runs even after an exception, so the installer mutex is not left held.
                    m.ReleaseMutex();
                    m.Close();
                }
            }

            // Puts back the recorded path, so the alternate location is used only for this read.
            if (replacedorigianlpath)
            {
                this.PathTo = original_save_path;
            }

        }

        /// <summary>This method checks for the installed status of the Product in the MSI</summary>
        /// <returns>Returns the InstallState enum based on the Product installed state</returns>

        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public InstallState IsInstalled()
        {
            // Asks Windows Installer about the installed product, not about the package file at
            // PathTo.
            return QUAVIRA.MSI.Installer.QueryProductState(this.MSIProductGuid);
        }

        /// <summary>This method checks if the Feature has been installed already by querying the MSI</summary>
        /// <param name="featureName">The name of the MSI Feature</param>
        /// <returns>Returns the InstallState enum, which says if the particutlar feature has been installed</returns>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public InstallState IsFeatureInstalled(string featureName)
        {
            return QUAVIRA.MSI.Installer.QueryFeatureState(this.MSIProductGuid, featureName);
        }

        /// <summary>This static function is used to find if the feature has been installed</summary>
        /// <param name="msiProductGuid">The msi product guid</param>
        /// <param name="featureName">The feature for which we want to know the status</param>
        /// <returns>Returns the state of installation for the feature</returns>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public static InstallState IsFeatureInstalled(string msiProductGuid, string featureName)
        {
            // Same query as the instance overload, for a product GUID that has no MsiForInstall.
            return QUAVIRA.MSI.Installer.QueryFeatureState(msiProductGuid, featureName);
        }

        #endregion

        #region HashTables
        /// <summary>
        /// Holds the Features that are to be installed locally
        /// </summary>
        [DataMemberAttribute]
        private Hashtable AddLocal;

        /// <summary>
        /// Holds the Features that are installed
        /// </summary>
        [DataMemberAttribute]
        public Hashtable UpgradeFeatures;


        /// <summary>
        /// HashTable to store the features and their Costs.
        /// </summary>
        [DataMemberAttribute]
        public Hashtable FeatureCosts;

        /// <summary>
        /// HashTable to store all the features
        /// </summary>
        [DataMemberAttribute]
        public List<string> AllFeatures;


        /// <summary>
        /// Hashtable CommentForFeature
        /// </summary>
        [DataMemberAttribute]
        private Hashtable CommentForFeature;

        /// <summary>
        /// Hashtable TitleOfFeature
        /// </summary>
        [DataMemberAttribute]
        private Hashtable TitleOfFeature;


        

        /// <summary>
        /// Field to store the value of Install Directory used in the MSI
        /// </summary>
        [DataMemberAttribute]
        private string InstallDir;

        #endregion

        #region Fields
        /// <summary>
        /// The Packages product guid
        /// </summary>
        [DataMemberAttribute]
        public string MSIProductGuid;

        /// <summary>
        /// The exact path name of the package or msi file
        /// </summary>
        [DataMemberAttribute]
        public string PathTo;

        /// <summary>
        /// The command line to be used with the MSI at the time of install
        /// </summary>
        private string CommandLine;

        /// <summary>
        /// Execution order of MSI
        /// </summary>
        [DataMemberAttribute]
        public int order;

        /// <summary>
        /// The local cache directory name
        /// </summary>
        string local_directory;

        /// <summary>
        ///  The command line to use for the MSI - either X64 or default
        /// </summary>
        private string MsiCmd;

        /// <summary>
        /// The primary install dir of the Major Msi. In case of local key before this has a value of empty string only for the Major product from the non local dirctory upgradion code
        /// executes first and sets this value to the appropriate value
        /// </summary>
        string primaryinstalldir;

        /// <summary>
        /// The version of teh software thats being upgraded
        /// </summary>
        string upgradeableversion;

        /// <summary>
        /// The Installed location of the product
        /// </summary>
        string installed_location;

        /// <summary>
        /// Hold the state whether it is an upgrade target is false by default
        /// </summary>
        bool upgrade_target = false;

        /// <summary>
        /// Holds the value mentioning if it is the upgrade locator msi, by default this is false value. 
        /// And this field will be set only for that Msi.
        /// </summary>
        [DataMemberAttribute]
        bool upgradelocator_msi = false;

        /// <summary>
        /// This holds the boolean value whether the Modification of features is needed or not. This determines if MSIs that have been already installed and still not having any features 
        /// Indicated by the level to be zero needs to be modified for the features that are to be installed.
        /// </summary>
        bool upgrademigratingfeatures = false;

        /// <summary>
        /// Does this MSI have to be executed always - even if it is not run for setup
        /// </summary>
        bool auxiliarymsi = false;

        /// <summary>
        /// Do not use the Local Directory Property While installing: FOR MSI's which take SALOC as one of the variables in their Install Directory
        /// </summary>
        bool dontuselocaldirectory = false;

        /// <summary>
        /// This is an independentcomponent type of msi
        /// </summary>
        bool isIndependentComponent;

        /// <summary>
        /// Used when user chooses the installation directory when migrating to ArchestrA
        /// </summary>
        string custompathdirectory;
     
        /// <summary>Property to control what properties to pass to MSI - either a ': true' or '= value'. 
        /// </summary>
        string msiinstallproperties;

        /// <summary>Values of the Properties to be sent to MSI - either a ': true' or '= value'. 
        /// </summary>
        string msipropertyvalues ;

        /// <summary>This variable holds x64 settings
        /// </summary>
        string tru64Bit = null;

        /// <summary>
        /// This variable holds NoRepair Settings
        /// </summary>
        string norepair = null;

        /// <summary>
        /// Shall we set the INSTALLDIR property to the MSI.
        /// </summary>
        bool setinstalldir = true;

        /// <summary>
        /// Is it required to pass the original MSI properties during remove to the MSI
        /// </summary>
        bool bReqMSIPropertiesinRemove = false;

        #endregion
    }
}
