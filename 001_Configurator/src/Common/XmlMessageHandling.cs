/*
 * Turns an XML status message into a MessageObject. ProductName and Feature are looked up as
 * elements of the document's first node, by exact name. The children of Feature are matched by
 * lower-cased name, so their case does not matter, and unknown children are skipped.
 */
using System;
using System.Xml;

namespace Configurator.Common
{
    public class XmlMessageHandling
    {
        #region Constants

        const string XML_ROOT_Product = "Product";
        const string XML_ProductName = "ProductName";
        const string XML_Feature = "Feature";
        const string XML_FeatureName = "featurename";
        const string XML_UserName = "username";
        const string XML_LongMessage = "longmessage";
        const string XML_Time = "time";
        const string XML_ShortMessage = "shortmessage";
        const string XML_Action = "action";
        const string XML_MessageType = "messagetype";

        #endregion Constants

        public static MessageObject ParseXML(string message)
        {
            DateTime time;
            MessageObject mo = new MessageObject();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            xmldoc.LoadXml(message);

            XmlNode node = xmldoc.FirstChild;

            // The indexer returns null for an absent element, so a message without ProductName or
            // Feature throws NullReferenceException out of this method.
            mo.ProductName = node[XML_ProductName].InnerText;

            XmlNode featureNode = node[XML_Feature];

            for (int i = 0; i < featureNode.ChildNodes.Count; i++)
            {
                string nodeName = featureNode.ChildNodes[i].Name;
                string nodeValue = featureNode.ChildNodes[i].InnerText;

                // Only these child names are lower-cased, which is why these constants are
                // lower-case while XML_ProductName and XML_Feature keep their capitals.
                switch (nodeName.ToLower())
                {
                    case XML_FeatureName:
                        mo.FeatureName = nodeValue;
                        break;
                    case XML_UserName:
                        mo.UserName = nodeValue;
                        break;
                    case XML_LongMessage:
                        mo.LongMessage = nodeValue;
                        break;
                    case XML_Time:
                        IFormatProvider format = new System.Globalization.CultureInfo("en-US", true);
                        // The value must be exactly fourteen digits in the order year, month, day,
                        // hour (0-23), minute, second; any other form throws FormatException and
                        // the whole parse fails.
                        time = DateTime.ParseExact(nodeValue, "yyyyMMddHHmmss", format);
                        mo.Time = time;
                        break;
                    case XML_ShortMessage:
                        mo.ShortMessage = nodeValue;
                        break;
                    case XML_Action:
                        mo.Action = nodeValue;
                        break;
                    case XML_MessageType:
                        mo.MessageType = nodeValue;
                        break;
                }
            }

            return mo;
        }

    }
}
