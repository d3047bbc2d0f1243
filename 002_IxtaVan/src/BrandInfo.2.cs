/*
 * Loads a branding XML file into two lookup tables and replaces placeholder strings with values
 * from them. The constructor puts the setup folder in front of a fixed relative path. ParseXML,
 * run through Initialize, fills m_BrandDetails with the first attribute of each top-level element.
 * It fills m_BrandingMapDetails from three named sections through ProcessBandingInfoTags.
 * GetBrandNeutralInfo parses the file again before each lookup and replaces a "$var" placeholder
 * through NewBrandInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Diagnostics;

namespace IxtaVan
{
    public class BrandInfo
    {
        #region Class Vars
        /// <summary>
        /// Relative path that the constructor appends to the setup folder.
        /// </summary>
        string xmlFileName = @"\External\Branding\BrandInfo.xml";
        /// <summary>
        /// Maps each element name to the first attribute value of that direct child of the root;
        /// the first occurrence of a name wins.
        /// </summary>
        Dictionary<string, string> m_BrandDetails = new Dictionary<string, string>();
        /// <summary>
        /// Maps an id to its combined location and name path, taken from the bitmaps, licensefiles
        /// and msibrandings sections. All three sections share it, so an id seen in an earlier
        /// section is not replaced by a later one.
        /// </summary>
        public Dictionary<string, string> m_BrandingMapDetails = new Dictionary<string, string>();
        #endregion

        #region Constructors
        public BrandInfo(string setupXmlFile)
        {
            // Joined by plain concatenation, so "C:\Setup" becomes
            // "C:\Setup\External\Branding\BrandInfo.xml"; the field's leading backslash supplies
            // the separator.
            xmlFileName = setupXmlFile + xmlFileName;
        }
        #endregion

        #region Initialize
        public void Initialize()
        {
            ParseXML();
        }
        #endregion

        #region Process functions
        public void ParseXML()
        {
            // A missing file leaves both maps as they were and writes no trace.
            if (!File.Exists(this.xmlFileName))
            {
                return;
            }
            using (FileStream fsXmlFile = new FileStream(this.xmlFileName, FileMode.Open, FileAccess.Read))
            {
                XmlReader microReader = new XmlTextReader(fsXmlFile);
                XmlDocument microXml = new XmlDocument();
                try
                {
                    microXml.Load(microReader);
                    // Index 1 skips the first top-level node, such as an XML declaration, so the
                    // root element must come second.
                    XmlNode nodes = microXml.ChildNodes[1];

                    foreach (XmlNode child in nodes.ChildNodes)
                    {
                        XmlAttributeCollection xac = child.Attributes;
                        // Only children with a non-empty first attribute are kept. Later
                        // duplicates of an element name are ignored, so repeated parses leave
                        // existing values in place.
                        if ((xac != null) && (xac.Count > 0) && (xac[0] != null) && (!string.IsNullOrEmpty(xac[0].Value)) && (!m_BrandDetails.ContainsKey(child.Name)))
                        {
                            m_BrandDetails.Add(child.Name, xac[0].Value);
                        }
                    }
                    // These sections are found by name under the Branding_info element, not by
                    // position.
                    ProcessBandingInfoTags(microXml, "bitmaps");
                    ProcessBandingInfoTags(microXml, "licensefiles");
                    ProcessBandingInfoTags(microXml, "msibrandings");
                }
                catch (System.Exception exception)
                {
                    // Any load or parse error is traced as a warning; entries added before the
                    // error stay in the maps.
                    System.Diagnostics.Trace.WriteLine("BrandInfo Failed to parseXML file: " + this.xmlFileName + "error occurred " + exception.Message + exception.StackTrace, TraceEventType.Warning.ToString());
                }
                finally
                {
                    if (microReader != null)
                    {
                        microReader.Close();
                    }
                    if (fsXmlFile != null)
                    {
                        fsXmlFile.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored value or an empty string. A missing key and an empty value give the
        /// same empty result and both write an error trace.
        /// </summary>
        public string NewBrandInfo(string value)
        {
            string info = string.Empty;
            if (m_BrandDetails.ContainsKey(value))
            {
                info = m_BrandDetails[value];
            }

            if (string.IsNullOrEmpty(info))
            {
                Trace.WriteLine("The brand details for - " + value + "are empty", TraceEventType.Error.ToString());
            }
            return info;
        }

        public string GetBrandNeutralInfo(string brandInfo)
        {
            // Parses the file again on each call; because each add is guarded by a key check,
            // values from the first successful parse are kept.
            Initialize();
            System.Diagnostics.Trace.WriteLine("Brand File name  ===== " + xmlFileName);
            System.Diagnostics.Trace.WriteLine("Retrieving Brand information for .... " + brandInfo);
            // The "$var" match ignores case. For example, "$VAR.ProductName" splits on '.' into
            // ["$VAR", "ProductName"] and the second part is looked up, so any text after a second
            // dot is dropped. Strings without the marker come back unchanged.
            if (brandInfo.ToLower().ToString().Contains("$var"))
            {
                string[] temp = brandInfo.Split(new char[] { '.' });
                brandInfo = NewBrandInfo(temp[1]);
            }
            return brandInfo;
        }

        public void ProcessBandingInfoTags(XmlDocument xdoc, string selectingNode)
        {
            XmlNode root = xdoc.SelectSingleNode("Branding_info");
            XmlNode pictures = root.SelectSingleNode(selectingNode);
            if (pictures != null)
            {
                XmlNodeList pictureNodeList = pictures.ChildNodes;
                string key = string.Empty;
                foreach (XmlNode pictureNode in pictureNodeList)
                {
                    // Only element nodes count, so comments and text inside the section are
                    // skipped.
                    if (pictureNode.NodeType == XmlNodeType.Element)
                    {
                        XmlAttributeCollection attributes = pictureNode.Attributes;
                        XmlNode idAttr = attributes.GetNamedItem("id");
                        XmlNode locAttr = attributes.GetNamedItem("location");
                        XmlNode nmAttr = attributes.GetNamedItem("name");
                        string fileName = string.Empty; 
                        string fileLocation = string.Empty; ;
                        string imageId = string.Empty;
                        if (idAttr != null) { imageId = idAttr.Value; }
                        if (nmAttr != null) {fileName = nmAttr.Value;}
                        if (locAttr != null) {fileLocation = locAttr.Value; }
                        // All three attributes must be present and non-empty. For example,
                        // location "images" and name "logo.bmp" store "images\logo.bmp" under the
                        // given id.
                        if ((!string.IsNullOrEmpty(imageId)) && (!string.IsNullOrEmpty(fileName)) && (!string.IsNullOrEmpty(fileLocation)))
                        {
                             key = Path.Combine(fileLocation, fileName);
                            if (!m_BrandingMapDetails.ContainsKey(imageId))
                            {
                                // GetFullPath resolves a relative location against the current
                                // directory for the trace only; the stored value stays as
                                // combined.
                                Trace.WriteLine("Branding details added in the map with id " + imageId + "with image file path " + Path.GetFullPath(key));
                                m_BrandingMapDetails.Add(imageId, key);
                            }
                        }
                    }
                }
            }
            else 
            {
                // A missing section is only traced, and the remaining sections are still
                // processed.
                Trace.WriteLine(selectingNode + " tag in brandinfo xml is null");
            }
        }
        #endregion
    }
}
