/*
 * Maps an installed product's feature to the feature and product to use in the new product, and
 * answers whether a rule applies to a given old feature and product.
 */
using System.Runtime.Serialization;

namespace IxtaVan
{
    [DataContract]
    public class UpgradeRule
    {
        /// <summary>
        /// Setters discard their input, so these properties are read-only in effect; when
        /// deserialized, the values arrive through the private fields, which are data members as
        /// well.
        /// </summary>
        [DataMember]
        public string InstalledProductGuid
        {
            get
            {
                return OldInstalledProductGuid;
            }
            set
            {
            }
        }

        [DataMember]
        public string InstalledFeatureName
        {
            get
            {
                return OldInstalledFeatureName;
            }
            set
            {
            }
        }

        [DataMember]
        public string NewFeatureNameToUse
        {
            get
            {
                return FeatureNameInNewProduct;
            }
            set
            {
            }
        }

        [DataMember]
        public string NewProductGuidToUse
        {
            get
            {
                return NewProductGuid;
            }
            set
            {
            }
        }

        [DataMember]
        string OldInstalledProductGuid;
        [DataMember]
        string OldInstalledFeatureName;
        [DataMember]
        string FeatureNameInNewProduct;
        [DataMember]
        string NewProductGuid;

        public UpgradeRule() { }
        /// <summary>
        /// Argument order is old feature, old product, new feature, new product, which differs from
        /// the field order above.
        /// </summary>
        public UpgradeRule(string _oldfeaturename,
            string _oldproductguid,
            string _newfeaturename,
            string _newproductguid)
        {
            this.OldInstalledFeatureName = _oldfeaturename;
            this.OldInstalledProductGuid = _oldproductguid;
            this.FeatureNameInNewProduct = _newfeaturename;
            this.NewProductGuid = _newproductguid;
        }

        /// <summary>
        /// Exact, case-sensitive match on both old values: ("Core", "{A}") matches only a rule
        /// built with those two strings, and null matches only a null field.
        /// </summary>
        public bool ContainsRule(string oldfeature, string oldproductguid)
        {
            if (oldfeature != this.OldInstalledFeatureName)
            {
                return false;
            }
            if (oldproductguid != this.OldInstalledProductGuid)
            {
                return false;
            }
            return true;
        }
    }
}
