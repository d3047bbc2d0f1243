using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;

namespace IxtaVan
{
    /// <summary>
    /// Just to wrap the key and values of our hashtable so they can be serialized in XML
    /// </summary>
    [DataContract]
    [KnownType(typeof(FeatureCollection))]
    [KnownType(typeof(FeatureNode))]
    [KnownType(typeof(MsiCollection))]
    [KnownType(typeof(StateConstants.InstallActions))]
    [KnownType(typeof(List<string>))]
    [KnownType(typeof(SortedList<string, string>))]
    [KnownType(typeof(SortedList<string, ArrayList>))]
    [KnownType(typeof(ArrayList))]
    [KnownType(typeof(PreSpecifiedFeatures))]
    [KnownType(typeof(UpgradeRule))]
    [KnownType(typeof(List<UpgradeRule>))]
    [KnownType(typeof(List<AnInstalledProduct>))]
    [KnownType(typeof(MsiForInstall))]
    [KnownType(typeof(MsiChange))]
    [KnownType(typeof(Dictionary<string, MsiChange>))]
    public class CreateEntry
    {
        [DataMember]
        public object Key;
        [DataMember]
        public object Value;

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateEntry"/> class.
        /// </summary>
        public CreateEntry()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateEntry"/> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public CreateEntry(object key, object value)
        {
            Key = key;
            Value = value;
        }
    }
}
