namespace IxtaVan
{
    using System.Runtime.Serialization;

    /// <summary>
    /// EULAInfo class
    /// </summary>
    [DataContract]
    public class EULAInfo
    {
        /// <summary>
        /// The parameterless constructor leaves every string null and DefaultShowEULA false.
        /// </summary>
        public EULAInfo()
        {

        }

        /// <summary>
        /// EULAInfo constructor 
        /// </summary>
        /// <param name="ownerGuid">product guid</param>
        /// <param name="displayName">name to display in the tree</param>
        /// <param name="fileName">name of rtf file</param>
        /// <param name="featureList">list of associated features</param>
        /// <param name="featureParentList">list of associated feature parents</param>
        /// <param name="defaultShowEula">set to true if eula should display in base setup for
        /// basesetup only situation</param>
        public EULAInfo(string ownerGuid, string displayName, string fileName, string featureList, string featureParentList, bool defaultShowEula)
        {
            // Values are set only here. Every property is read-only, so an instance cannot change
            // after construction.
            ownerguid = ownerGuid;
            displayname = displayName;
            filename = fileName;
            featurelist = featureList;
            featureparentlist = featureParentList;
            defaultshoweula = defaultShowEula;
        }

        /// <summary>
        /// Each of these fields carries DataMember, so a DataContract serializer writes their values
        /// for this type.
        /// </summary>
        [DataMember] private string ownerguid;
        [DataMember] private string displayname;
        [DataMember] private string filename;
        [DataMember] private string featurelist;
        [DataMember] private string featureparentlist;
        [DataMember] private bool defaultshoweula;

        /// <summary>
        /// Gets display name
        /// </summary>
        public string DisplayName
        {
            get
            {
                return this.displayname;
            }
        }

        /// <summary>
        /// Gets name of file for use without path
        /// </summary>
        public string Filename
        {
            get
            {
                // This is the bare rtf file name, and the caller supplies the folder.
                return this.filename;
            }
        }

        /// <summary>
        /// Gets list of features that share the eula
        /// </summary>
        public string FeatureList
        {
            get
            {
                // This is a single string as given to the constructor, and it is not split here.
                return this.featurelist;
            }
        }

        /// <summary>
        /// Gets list of parent features that share the eula
        /// </summary>
        public string FeatureParentList
        {
            get
            {
                return this.featureparentlist;
            }
        }

        /// <summary>
        /// Gets DefaultShowEULA
        /// </summary>
        public bool DefaultShowEULA
        {
            get
            {
                return this.defaultshoweula;
            }
        }

        /// <summary>
        /// This is the product guid passed as the first constructor argument.
        /// </summary>
        public string OwnerGuid
        {
            get
            {
                return this.ownerguid;
            }
        }
    }
}
