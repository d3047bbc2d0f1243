/*
 * Reads a setup XML file into a list of product records and a flat list of table-change rows, each
 * row tagged with the GUID of the product it sits under. ParseXML must run before GetMsiTableData
 * or GetMsiProductInfo return anything. Both lists start empty and are never cleared, so each
 * parse appends to them. Every value is read by attribute position rather than by name, so the
 * order of attributes in the file matters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Diagnostics;

namespace IxtaVan
{
    public class BrandXMLReader
    {
        #region Class Vars
        string strXmlSetupFile;
        /// <summary>
        /// Holds the rows of every product in file order; GetMsiTableData hands out this same list
        /// object.
        /// </summary>
        List<MsiTableData> m_msiTableElementsList = new List<MsiTableData>();
        List<MsiProductInfo> m_msiProductList = new List<MsiProductInfo>();
        #endregion

        #region Constructors
        public BrandXMLReader(string strXmlSetupFile)
        {
            this.strXmlSetupFile = strXmlSetupFile;
        }
        #endregion

        #region Get Methods
        public List<MsiTableData> GetMsiTableData()
        {
            return m_msiTableElementsList;
        }

        /// <summary>
        /// Searches the list in order with exact, case-sensitive string comparison. It returns the
        /// first product with that GUID, or null when none matches or ParseXML has not run.
        /// </summary>
        public MsiProductInfo GetMsiProductInfo(string msiProductGuid)
        {
            MsiProductInfo finfo = null;
            foreach (MsiProductInfo info in m_msiProductList)
            {
                if (info.ProductGuid == msiProductGuid)
                {
                    finfo = info;
                    break;
                }
            }
            return finfo;
        }
        #endregion

        #region Process Functions
        public void ParseXML()
        {
            if (!File.Exists(this.strXmlSetupFile))
            {
                return;
            }
            using (FileStream fsXmlFile = new FileStream(this.strXmlSetupFile, FileMode.Open, FileAccess.Read))
            {
                XmlReader microReader = new XmlTextReader(fsXmlFile);
                XmlDocument microXml = new XmlDocument();
                try
                {
                    microXml.Load(microReader);
                    // The second top-level node is taken as the root; each non-comment child of it
                    // describes one product.
                    XmlNode nodes = microXml.ChildNodes[1];
                    XmlNodeList xnList = nodes.ChildNodes;
                    foreach (XmlNode xn in xnList)
                    {
                        if (xn.NodeType != XmlNodeType.Comment)
                        {
                            XmlAttributeCollection xac = xn.Attributes;
                            MsiProductInfo msiXml = new MsiProductInfo();
                            // Attribute positions 0 to 3 hold the product name, product GUID, MSI
                            // file name and transform file name; an element with fewer than four
                            // attributes throws and ends parsing.
                            msiXml.ProductName = xac[0].Value;
                            msiXml.ProductGuid = xac[1].Value;
                            msiXml.MsiFileName = xac[2].Value;
                            string transformFileName = xac[3].Value;
                            // The transform file name is placed in the user's temp folder, so
                            // "brand.mst" becomes the temp path joined with "brand.mst".
                            string tempPath = System.IO.Path.GetTempPath();
                            tempPath = System.IO.Path.Combine(tempPath, transformFileName);
                            msiXml.TransformName = tempPath;
                            // The product is added before its rows are read, so a failure while
                            // reading its rows still leaves it in the list.
                            m_msiProductList.Add(msiXml);
                            XmlNode node = xn;
                            foreach (XmlNode cnode in node.ChildNodes)
                            {
                                // Nesting is product, then a grouping level, then a table element
                                // whose first attribute names the table, then one child element
                                // per row.
                                foreach (XmlNode xnChild in cnode.ChildNodes)
                                {
                                    string tableName = xnChild.Attributes[0].Value;
                                    foreach (XmlNode actNode in xnChild.ChildNodes)
                                    {
                                        MsiTableData data = new MsiTableData();
                                        // Row attributes by position are the identifier column,
                                        // its value, the column to change, the old value and the
                                        // new value. An optional sixth gives the query type, which
                                        // stays unset when absent.
                                        data.IdentifierColumn = actNode.Attributes[0].Value;
                                        data.IdentifierColumnVal = actNode.Attributes[1].Value;
                                        data.ChangeColumn = actNode.Attributes[2].Value;
                                        data.OldValue = actNode.Attributes[3].Value;
                                        data.NewValue = actNode.Attributes[4].Value;
                                        if (actNode.Attributes.Count > 5)
                                        {
                                            data.QueryType = actNode.Attributes[5].Value;
                                        }
                                        data.TableName = tableName;
                                        data.ProductGuid = msiXml.ProductGuid;
                                        m_msiTableElementsList.Add(data);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Exception exception)
                {
                    // Errors are traced as a warning; products and rows parsed before the failure
                    // stay in the lists.
                    System.Diagnostics.Trace.WriteLine("BrandXMLReader Failed to parseXML file: " + this.strXmlSetupFile + " error occurred " + exception.Message + exception.StackTrace, TraceEventType.Warning.ToString());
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
        #endregion
    }
}
