/*
 * Holds four strings describing one resource, all set by the constructor; DataContract and
 * DataMember let a DataContractSerializer write and read each public field.
 */
using System.Runtime.Serialization;
namespace IxtaVan.Core_BL
{
    [DataContract]
    public class ConfiguratorResource
    {
        public ConfiguratorResource(string name, string source, string sepcialfolder, string destination)
        {
            this.name = name;
            this.source = source;
            this.sepcialfolder = sepcialfolder;
            this.destination = destination;
        }

        [DataMember] public string name;
        [DataMember] public string source;
        [DataMember] public string sepcialfolder;
        [DataMember] public string destination;
    }
}
