using System;

namespace IxtaVan
{
    /// <summary>
    /// Upgrade rule is defined as a mapping of a feature name/productguid for an 
    /// installed product to a feature and/or product guid. If the product guids are different, 
    /// then it should not matter to the feautre names -- no conficts. We can also have 
    /// extra product mappings to have the same  name...
    /// 
    /// Upgrade rule could be for a change of the internal name of a feature, or for changing 
    /// the productIDs, or both.
    /// </summary>
    [Serializable]
    public class UpgradeRule
    {
        string OldInstalledProductGuid;
        string OldInstalledFeatureName;
        string FeatureNameInNewProduct;
        string NewProductGuid;

        /// <summary>
        /// Leaves every field null, so ContainsRule matches only a null feature name with a null
        /// product code.
        /// </summary>
        public UpgradeRule()
        {
        }

        public UpgradeRule(string _oldfeaturename, string _oldproductguid, string _newfeaturename, string _newproductguid)
        {
            OldInstalledFeatureName = _oldfeaturename;
            OldInstalledProductGuid = _oldproductguid;
            FeatureNameInNewProduct = _newfeaturename;
            NewProductGuid = _newproductguid;
        }

        public string InstalledProductGuid
        {
            get
            {
                return OldInstalledProductGuid;
            }
        }

        public string InstalledFeatureName
        {
            get
            {
                return OldInstalledFeatureName;
            }
        }

        public string NewFeatureNameToUse
        {
            get
            {
                return FeatureNameInNewProduct;
            }
        }

        public string NewProductGuidToUse
        {
            get
            {
                return NewProductGuid;
            }
        }

        /// <summary>
        /// A rule matches only when both the old feature name and the old product code are exactly
        /// equal, using an ordinal, case-sensitive comparison. A null on both sides counts as a
        /// match.
        /// </summary>
        public bool ContainsRule(string oldfeature, string oldproductguid)
        {
            if (oldfeature != OldInstalledFeatureName)
            {
                return false;
            }

           return oldproductguid == OldInstalledProductGuid;            
        }
    }
}
