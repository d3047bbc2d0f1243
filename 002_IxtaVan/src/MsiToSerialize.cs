/*
 * A serializable record describing one feature of one MSI package: its product GUID, feature name,
 * title, comment, cost, whether the feature is required, and whether the package is an independent
 * component. Each value sits in a private field exposed through a public get/set property, and
 * only the properties carry [DataMember], so data contract serialization reads and writes the
 * values through those accessors.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;


namespace IxtaVan
{
    /// <summary>
    /// Under [DataContract], members without [DataMember] are skipped, so the private fields
    /// themselves are never serialized, and renaming a property changes the serialized member name.
    /// </summary>
    [DataContract]
    public class MsiToSerialize
    {
        string Msi_GUID;
        [DataMember]
        public string MSIGuid
        {
            get
            {
                return this.Msi_GUID;
            }
            set
            {
                this.Msi_GUID = value;
            }
        }

        string Feature_Name;
        [DataMember]
        public string MSIFeatureName
        {
            get
            {
                return this.Feature_Name;
            }
            set
            {
                this.Feature_Name = value;
            }
        }

        string Feature_Title;
        [DataMember]
        public string MSIFeatureTitle
        {
            get
            {
                return this.Feature_Title;
            }
            set
            {
                this.Feature_Title = value;
            }
        }
        
        string Feature_Comment;
        [DataMember]
        public string MSIFeatureComment
        {
            get
            {
                return this.Feature_Comment;
            }
            set
            {
                this.Feature_Comment = value;
            }
        }

        /// <summary>
        /// Stored as a 64-bit value with no range check, so negative or zero costs pass through
        /// unchanged.
        /// </summary>
        long Feature_Cost;
        [DataMember]
        public long MSIFeatureCost
        {
            get
            {
                return this.Feature_Cost;
            }
            set
            {
                this.Feature_Cost = value;
            }
        }

        /// <summary>
        /// False until set, so a deserialized record without this member reads as not required.
        /// </summary>
        bool Feature_Required;
        [DataMember]
        public bool MSIFeatureRequired
        {
            get
            {
                return this.Feature_Required;
            }
            set
            {
                this.Feature_Required = value;
            }
        }

        bool Independent_Component;
        [DataMember]
        public bool MSIIndependentComponent
        {
            get
            {
                return this.Independent_Component;
            }
            set
            {
                this.Independent_Component = value;
            }
        }

        /// <summary>Default constructor needed for serialization</summary>
        public MsiToSerialize() { }
    }
}
