using System;

namespace IxtaVan
{
    /// <summary>
    /// Class used for serailization/Deserialization of the MSI class.
    /// </summary>
    [Serializable]
    public class MsiToSerialize
    {
        /// <summary>
        /// Binary serialization stores these private fields by name, so renaming one stops earlier
        /// data from being read; XmlSerializer uses the public property names instead.
        /// </summary>
        private string Msi_GUID;
        private string Feature_Comment;
        /// <summary>
        /// Held as long, so costs beyond the int range are kept intact.
        /// </summary>
        private long Feature_Cost;
        private bool Feature_Required;

        private string Feature_Name;
        private string Feature_Title;

        /// <summary>
        /// Property to Get/Set Msi GUID
        /// </summary>
        public string MSIGuid
        {
            get { return this.Msi_GUID; }
            set { this.Msi_GUID = value; }
        }

        /// <summary>
        /// Property to Get/Set MSI Feature Name
        /// </summary>
        public string MSIFeatureName
        {
            get { return this.Feature_Name; }
            set { this.Feature_Name = value; }
        }

        /// <summary>
        /// Property to Get/Set MSI Feature Tile
        /// </summary>
        public string MSIFeatureTitle
        {
            get { return this.Feature_Title; }
            set { this.Feature_Title = value; }
        }

        /// <summary>
        /// Property to Get/Set Feature Comment
        /// </summary>
        public string MSIFeatureComment
        {
            get { return this.Feature_Comment; }
            set { this.Feature_Comment = value; }
        }

        /// <summary>
        /// Property to Get/Set Cost of Feature
        /// </summary>
        public long MSIFeatureCost
        {
            get { return this.Feature_Cost; }
            set { this.Feature_Cost = value; }
        }

        /// <summary>
        /// Property to Get/Set if Feature is Required
        /// </summary>
        public bool MSIFeatureRequired
        {
            get { return this.Feature_Required; }
            set { this.Feature_Required = value; }
        }
    }
}
