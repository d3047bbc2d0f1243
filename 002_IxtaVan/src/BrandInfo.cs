/*
 * Loads branding values from an XML file under the setup folder and resolves "$var" placeholders
 * against them. ParseXML fills two maps. The first maps each child element of the document's
 * second top-level node, by name, to its first attribute value. The second maps ids to a combined
 * location and file path, taken from three named sections. GetBrandNeutralInfo parses the file
 * again on every call before looking up a placeholder. Both maps keep the first value seen for a
 * key, so repeated parses only add keys not yet present. A missing file leaves both maps empty,
 * and a parse failure is logged while keeping whatever was read before it.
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
        /// <summary>
        /// Relative part that the constructor appends to the setup folder; after construction the
        /// field holds the full path.
        /// </summary>
        private string xmlFileName = @"\External\Branding\BrandInfo.xml";
        Dictionary<string, string> m_BrandDetails = new Dictionary<string, string>();
        public Dictionary<string, string> m_BrandingMapDetails = new Dictionary<string, string>();

        public BrandInfo(string setupXmlFile)
        {
            // Plain concatenation: the folder "C:\Setup" gives
            // "C:\Setup\External\Branding\BrandInfo.xml", which expects the folder without a
            // trailing separator.
            xmlFileName = setupXmlFile + xmlFileName;
        }

        public void Initialize()
        {
            ParseXML();
        }

        public void ParseXML()
        {
            if (!File.Exists(xmlFileName))
                return;
            using (FileStream stmSchemaFile = new FileStream(xmlFileName, FileMode.Open, FileAccess.Read))
            {
                XmlReader xmlRdr = new XmlTextReader(stmSchemaFile) { XmlResolver = null };
                XmlDocument xdoc = new XmlDocument();
                try
                {
                    xdoc.Load(xmlRdr);
                    // ChildNodes[1] is the second top-level node, which is the root element when
                    // an XML declaration comes first. Only the first attribute of each child is
                    // kept, and a name already in the map is skipped, so the earliest element
                    // wins.
                    foreach (XmlNode currentMainInfo in xdoc.ChildNodes[1].ChildNodes)
                    {
                        
                            XmlAttributeCollection mainInfoAttributes = currentMainInfo.Attributes;
                            if (mainInfoAttributes != null && mainInfoAttributes.Count > 0)
                                if (mainInfoAttributes[0] != null)
                                    if (!string.IsNullOrEmpty(mainInfoAttributes[0].Value))
                                        if (!m_BrandDetails.ContainsKey(currentMainInfo.Name))
                                            m_BrandDetails.Add(currentMainInfo.Name, mainInfoAttributes[0].Value);                            
                    }

                    // All three sections feed the one shared id map, so an id used in an earlier
                    // section blocks the same id in a later one.
                    ProcessBandingInfoTags(xdoc, "bitmaps");
                    ProcessBandingInfoTags(xdoc, "licensefiles");
                    ProcessBandingInfoTags(xdoc, "msibrandings");                
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("BrandInfo Failed to parseXML file: " + xmlFileName +
                        "error occurred " + ex.Message + ex.StackTrace, TraceEventType.Warning.ToString());
                }
                finally
                {
                    if (xmlRdr != null)
                        xmlRdr.Close();
                    if (stmSchemaFile != null)
                        stmSchemaFile.Close();
                }
            }

        }

        public string NewBrandInfo(string value)
        {
            string info = string.Empty;

            // Lookup is case-sensitive. A missing key yields an empty string plus an error trace;
            // the parser never stores empty values.
            if (m_BrandDetails.ContainsKey(value))
                info = m_BrandDetails[value];

            if (string.IsNullOrEmpty(info))
                Trace.WriteLine("The brand details for - " + value + "are empty", TraceEventType.Error.ToString());

            return info;
        }

        public string GetBrandNeutralInfo(string brandInfo)
        {
            // Parses again on each call; existing keys keep their first values.
            Initialize();

            Trace.WriteLine("Brand File name  ===== " + xmlFileName, TraceEventType.Information.ToString());
            Trace.WriteLine("Retrieving Brand information for .... " + brandInfo, TraceEventType.Information.ToString());

            // The marker test ignores case. For "$var.ProductName" the split gives ["$var",
            // "ProductName"], and the segment after the first dot is the lookup key, so a dot must
            // follow the marker. Text without the marker is returned unchanged.
            if (brandInfo.ToLower().ToString().Contains("$var"))
            {
                string[] split = brandInfo.Split('.');
                brandInfo = NewBrandInfo(split[1]);
            }

            return brandInfo;
        }

        public void ProcessBandingInfoTags(XmlDocument xdoc, string selectingNode)
        {
            // Requires the root element to be named Branding_info. Otherwise the first call yields
            // null and the chained call throws, which the catch in ParseXML logs.
            XmlNode bitmaps = xdoc.SelectSingleNode("Branding_info").SelectSingleNode(selectingNode);
            if (bitmaps != null)
            {
                XmlNodeList bitmapsList = bitmaps.ChildNodes;
                string filepath = string.Empty;

                foreach (XmlNode node in bitmapsList)
                {
                    // Skips comments and text; only elements with a non-empty id, name and
                    // location are mapped.
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        XmlAttributeCollection chNodeAttribs = node.Attributes;
                        XmlNode nameId = chNodeAttribs.GetNamedItem("id");
                        XmlNode dirId = chNodeAttribs.GetNamedItem("location");
                        XmlNode fName = chNodeAttribs.GetNamedItem("name");
                        string name = string.Empty;
                        string location = string.Empty;
                        string id = string.Empty;
                       
                        if (nameId != null)
                            id = nameId.Value;

                        if (fName != null)
                            name = fName.Value;

                        if (dirId != null)
                            location = dirId.Value;

                        if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(location))
                        {
                              // A location of "Images" and a name of "logo.bmp" give
                              // "Images\logo.bmp". The stored path stays relative; GetFullPath
                              // below resolves it against the current directory only for the log.
                              filepath = Path.Combine(location, name);
                              if (!m_BrandingMapDetails.ContainsKey(id))
                              {  
                                  Trace.WriteLine("Branding details added in the map with id " + id + "with image file path " + Path.GetFullPath(filepath), TraceEventType.Information.ToString());
                                  m_BrandingMapDetails.Add(id, filepath);
                              }

                        }
                    }
                }
            }
            else
                Trace.WriteLine( selectingNode + " tag in brandinfo xml is null" , TraceEventType.Information.ToString());

        }

    }
}
