namespace IxtaVan
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Security;
    using System.Runtime.Serialization;
    using System.Text;
    using QUAVIRA.MSI;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>This class holds details about the installed products</summary>
    [DataContract]
    public class AnInstalledProduct : IEnumerable
    {
        #region Properties (1)

        /// <summary>Version of the product
        /// </summary>
        public string IPVersion
        {
            get { return this.m_InstalledProductVersion; }
        }

        public string InstalledLanguage
        {

            get
            {
                return this.m_InstalledLanguage;

            }

        }



        /// <summary>ID Guid of the product
        /// </summary>
        public string IPGuid
        {
            get
            {
                return this.m_InstalledProductGuid;
            }
        }

        /// <summary>Name of the product
        /// </summary>
        public string IPName
        {
            get { return this.m_InstalledProductName; }
        }


        /// <summary>UPgrading product code of the product
        /// </summary>
        public string UpgradingProductCode
        {
            get { return this.m_UpgradingProductCode; }
        }

        /// <summary>Storing a features list as a comma seperated string
        /// </summary>
        public string FeatureList
        {
            get
            {
                // Returns an empty string, not null, when no feature was found. This also keeps
                // the comma removal below from running on an empty builder.
                if (this.InstalledFeatures.Count <= 0)
                {
                    return "";
                }

                StringBuilder featuresAndGuid = new StringBuilder();
                //The GUID is no longer used because the GUID's throw a serialization error if one tries to use this
                //function with the windows installer service, also what is required inside the service is the actual 
                // feature names
                foreach (string feature in this.InstalledFeatures)
                {
                    featuresAndGuid.Append(feature + ",");
                }

                // Drops the last comma, so A and B give "A,B".
                featuresAndGuid.Remove(featuresAndGuid.Length - 1, 1);

                return featuresAndGuid.ToString();
            }
        }

        #endregion
        #region Fields (2)

        /// <summary>Holding the ID Guid of the product
        /// </summary>
        [DataMember]
        private string m_InstalledProductGuid;

        /// <summary>Holding the Version of the product
        /// </summary>
        [DataMember]
        private string m_InstalledProductVersion;

        /// <summary>Holding the name of the product
        /// </summary>
        [DataMember]
        private string m_InstalledProductName;

        /// <summary>Holding the upgrading product code of the product
        /// </summary>
        [DataMember]
        private string m_UpgradingProductCode;

        /// <summary>Installed LCID
        /// </summary>
        [DataMember]
        private string m_InstalledLanguage;

        #endregion


        /// <summary>Hold a List of the features installed.
        /// </summary>
        [DataMember]
        private List<string> InstalledFeatures = new List<string>();

        #region Constructors (1)

        /// <summary>Constructor for this class
        /// </summary>
        /// <param name="installedProductCode">GUID of the product </param>
        /// <param name="installedVersion">Version of the product that is installed</param>
        /// <param name="installedName">The name of the product installed</param>
        /// <param name="upgradingGuid">the upgrading guid of the product</param>
        public AnInstalledProduct(string installedProductCode, string installedVersion, string installedName, string upgradingGuid, string installedLanguage)
        {
            this.m_InstalledProductGuid = installedProductCode;
            this.m_InstalledProductVersion = installedVersion;
            this.m_InstalledProductName = installedName;
            this.m_UpgradingProductCode = upgradingGuid;
            // The language is kept as the string given, with no parsing.
            this.m_InstalledLanguage = installedLanguage;
        }


        #endregion
        #region Methods
        /// <summary>This method adds the installed features in a List that is contained within this class.
        /// </summary>
        /// <param name="featurename">The feature that is installed</param>
        private void AddInstalledFeature(string featurename)
        {
            // There is no duplicate check, so calling BuildInstalledFeatureList again appends the
            // same names again.
            this.InstalledFeatures.Add(featurename);
        }

        /// <summary>This method tries to find if the feature has been installed for the MSI in the List
        /// </summary>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public void BuildInstalledFeatureList()
        {
            //This method gets the Installed features for the product code
            StringBuilder cf1 = new StringBuilder(50);
            // Receives the parent feature name, which is not used. Windows Installer limits
            // feature names to 38 characters, so 50 is enough for either buffer.
            StringBuilder cf2 = new StringBuilder(50);

            // Indexes go up from 0. Any nonzero return ends the scan, and at most 1000 features
            // are looked at.
            for (int i = 0; i < 1000; i++)
            {
                int ret = QUAVIRA.MSI.Installer.EnumerateFeatures(this.m_InstalledProductGuid, i, cf1, cf2);
                if (ret != 0)
                {
                    break;
                }

                string feature = cf1.ToString();
                InstallState installState = QUAVIRA.MSI.Installer.QueryFeatureState(this.m_InstalledProductGuid, feature);
                // Source, Local and Default count as present. Any other state, such as absent, is
                // left out.
                if ((installState == InstallState.Source) || (installState == InstallState.Local) || (installState == InstallState.Default))
                {
                    this.AddInstalledFeature(feature);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Yields feature names in the order they were found.
            return ((IEnumerable)this.InstalledFeatures).GetEnumerator();

        }

        #endregion
    }
}
