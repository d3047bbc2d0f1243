/*
 * Reads a program's product code and component code from a setup XML document, finding the element
 * named by the friendly name under mainproduct/programs. Reading ValidEntry runs the lookup and
 * stores the codes; ComponentCode and ProductCode stay null until a read of ValidEntry has
 * returned true.
 */
using System.Xml;

namespace IxtaVan
{
    class ProgramInXml
    {
        XmlDocument SetupXml;
        string FriendlyName;
        string XmlProdCode;
        string XmlCompCode;


        public ProgramInXml(XmlDocument _setup, string _friendlyname)
        {
            SetupXml = _setup;
            FriendlyName = _friendlyname;
        }
        private bool GetEntry()
        {

            // The friendly name becomes an XPath step, so it has to be a valid element name.
            string SearchForPath = "mainproduct/programs/" + FriendlyName;

            XmlNode myNode = SetupXml.SelectSingleNode(SearchForPath);
            // Returns without clearing codes stored by an earlier successful lookup.
            if (myNode == null)
                return false;

            // Both attributes must be present; a missing one makes the indexer return null and
            // reading Value throws.
            string prodcode = myNode.Attributes["productcode"].Value;
            string compcode = myNode.Attributes["componentcode"].Value;

            this.XmlProdCode = prodcode;
            this.XmlCompCode = compcode;


            return true;
        }
        public bool ValidEntry
        {
            get
            {
                return GetEntry();
            }
        }

        public string ComponentCode
        {

            get
            {
                return this.XmlCompCode;
            }
        }

        public string ProductCode
        {
            get
            {
                return this.XmlProdCode;
            }
        }
    }
}
