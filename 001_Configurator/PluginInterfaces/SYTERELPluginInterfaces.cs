using System;
using System.Xml.Linq;

namespace SYTERELPluginInterfaces
{
    /// <summary>
    /// A configuration plug-in. The Configurator creates the class named in the registry, sets
    /// Host, reads the attributes "featurename", "status" and "versionstring", and calls
    /// LoadFeature for all plug-ins in parallel.
    /// </summary>
    public interface SYTERELFeature
    {
        SYTERELFeatureHost Host { set; }

        void LoadFeature();

        string GetAttribute(string name);
    }

    /// <summary>
    /// The Configurator side a plug-in asks: "featurestatus" (data1 product, data2 feature),
    /// "silent", "remove", "setconfigurebuttonenabled" (data1 true/false), "upgrading",
    /// "installaction".
    /// </summary>
    public interface SYTERELFeatureHost
    {
        string GetHostInfo(string request, string data1, string data2);
    }

    /// <summary>
    /// Orders a product's plug-ins; lower values come first, plug-ins without it take 0.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class pluginFeatureOrderAttribute : Attribute
    {
        public int Order { get; set; }
    }

    /// <summary>
    /// Builds the status message the Configurator shows and logs when it is traced with category
    /// "log": root Product with ProductName and Feature, whose children are featurename,
    /// username, longmessage, time (yyyyMMddHHmmss), shortmessage, action and messagetype.
    /// </summary>
    public class CreateMessage
    {
        private string product;
        private string feature;

        public CreateMessage(string product, string feature)
        {
            this.product = product;
            this.feature = feature;
        }

        public string CreateXmlMessage(string user, string stack, string time, string msg, string action, string type)
        {
            XElement message = new XElement("Product",
                new XElement("ProductName", product),
                new XElement("Feature",
                    new XElement("featurename", feature),
                    new XElement("username", user),
                    new XElement("longmessage", stack),
                    new XElement("time", time),
                    new XElement("shortmessage", msg),
                    new XElement("action", action),
                    new XElement("messagetype", type)));
            return message.ToString(SaveOptions.DisableFormatting);
        }
    }
}
