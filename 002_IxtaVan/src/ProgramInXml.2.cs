/*
 * Finds a named program in a setup XML document under mainproduct/programs and reads its product
 * and component code attributes. ValidEntry must be read before ComponentCode or ProductCode,
 * because only GetEntry fills them; until then both are null.
 */
using System.Xml;
using QUAVIRA.MSI;

namespace IxtaVan
{
    /// <summary>
    /// This class finds an exe in the patch.xml 
    /// </summary>
    class ProgramInXml
    {
        private XmlDocument SetupXml;
        private string FriendlyName;

        private string XmlProdCode;
        private string XmlCompCode;

        public ProgramInXml(XmlDocument _setup, string _friendlyname)
        {
            SetupXml = _setup;
            FriendlyName = _friendlyname;


        }

        private bool GetEntry()
        {
            // The name becomes an element name in the XPath, so "Tool" queries
            // mainproduct/programs/Tool; a matching element must carry both attributes.
            string xmlleaf = "mainproduct/programs/" + FriendlyName;
            XmlNode xprog = SetupXml.SelectSingleNode(xmlleaf);
            if (xprog == null) return false; // exit invalid command line
            string _xmlprodcode = xprog.Attributes["productcode"].Value;
            string _xmlcompcode = xprog.Attributes["componentcode"].Value;
            XmlProdCode = _xmlprodcode;
            XmlCompCode = _xmlcompcode;
            return true;
        }

        public bool ValidEntry
        {
            // Every read repeats the lookup and refreshes both codes.
            get { return GetEntry(); }
        }

        public string ComponentCode
        {
            get { return XmlCompCode; }
        }
        public string ProductCode
        {
            get { return XmlProdCode; }
        }


    }
}
