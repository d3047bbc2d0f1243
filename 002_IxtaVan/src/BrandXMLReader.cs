/*
 * Reads a setup XML file that describes MSI products and the table edits to apply to each.
 * ParseXML walks four levels: products under the document's second top-level node, then merge
 * nodes, then tables, then change entries. It reads attributes by position rather than by name.
 * Products go into one list, and every change goes into a flat list tagged with its table name and
 * owning product GUID. Callers get the changes through GetMsiTableData and match them back to
 * products with GetMsiProductInfo. Both lists are only appended to, so a second ParseXML call adds
 * the same items again.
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
        private string strXmlSetupFile;
        List<MsiTableData> m_msiTableElementsList = new List<MsiTableData>();
        List<MsiProductInfo> m_msiProductList = new List<MsiProductInfo>();

        public BrandXMLReader(string strXmlSetupFile)
        {
            this.strXmlSetupFile = strXmlSetupFile;
        }

        /// <summary>
        /// Returns the live list, not a copy; it is empty until ParseXML has run.
        /// </summary>
        public List<MsiTableData> GetMsiTableData()
        {
            return m_msiTableElementsList; 
        }

        public MsiProductInfo GetMsiProductInfo(string msiProductGuid)
        {
            MsiProductInfo msiProdInfo = null;
            // Linear search with an exact, case-sensitive comparison; returns the first product
            // with that GUID, or null.
            foreach (MsiProductInfo productInfo in m_msiProductList)
            {
                if (productInfo.ProductGuid == msiProductGuid)
                {
                    msiProdInfo = productInfo;
                    break;
                }
            }

            return msiProdInfo;
        }

        public void ParseXML()
        {
            if (!File.Exists(strXmlSetupFile))
                return;
            using (FileStream stmSchemaFile = new FileStream(strXmlSetupFile, FileMode.Open, FileAccess.Read))
            {
                XmlReader xmlRdr = new XmlTextReader(stmSchemaFile) { XmlResolver = null };
                XmlDocument xdoc = new XmlDocument();
                try
                {
                    xdoc.Load(xmlRdr);
                    // Comments are skipped only at product level; every other node must carry the
                    // attributes read below.
                    foreach (XmlNode currentMergeInstallation in xdoc.ChildNodes[1].ChildNodes)
                    {

                        if (currentMergeInstallation.NodeType != XmlNodeType.Comment)
                        {
                            XmlAttributeCollection mergeinstallationAttributes = currentMergeInstallation.Attributes;
                            MsiProductInfo msiproduct = new MsiProductInfo();
                            // Attribute order is fixed: 0 name, 1 GUID, 2 MSI file, 3 transform. A
                            // node with fewer than four attributes throws and ends the parse in
                            // the catch below, keeping the products already read.
                            msiproduct.ProductName = mergeinstallationAttributes[0].Value;
                            msiproduct.ProductGuid = mergeinstallationAttributes[1].Value;
                            msiproduct.MsiFileName = mergeinstallationAttributes[2].Value;
                            string mst = mergeinstallationAttributes[3].Value;
                            // The transform goes under the user's temp folder: "brand.mst" with a
                            // temp folder of "C:\Temp\" becomes "C:\Temp\brand.mst". Path.Combine
                            // keeps an absolute name as given.
                            string ids = System.IO.Path.GetTempPath();
                            ids = System.IO.Path.Combine(ids, mst);
                            msiproduct.TransformName = ids;
                            // The product is added before its changes are read, so a failure among
                            // the changes leaves it listed with only part of them.
                            m_msiProductList.Add(msiproduct);


                            foreach (var currentMsimerge in currentMergeInstallation.ChildNodes)
                            {

                                // Each child of a merge node is a table whose first attribute is
                                // its name.
                                foreach (XmlNode currentPropertyTable in ((XmlNode)currentMsimerge).ChildNodes)
                                {
                                    //Get the TableName from XML
                                    string tableName = currentPropertyTable.Attributes[0].Value;

                                    //Go through the change instructions in the table
                                    foreach (XmlNode currentChange in currentPropertyTable.ChildNodes)
                                    {
                                        MsiTableData propertytabledata = new MsiTableData();
                                        // Positions 0 to 4 are required: identifier column, its
                                        // value, column to change, old value, new value.
                                        propertytabledata.IdentifierColumn = currentChange.Attributes[0].Value;
                                        propertytabledata.IdentifierColumnVal = currentChange.Attributes[1].Value;
                                        propertytabledata.ChangeColumn = currentChange.Attributes[2].Value;
                                        propertytabledata.OldValue = currentChange.Attributes[3].Value;
                                        propertytabledata.NewValue = currentChange.Attributes[4].Value;

                                        // A sixth attribute, when present, sets the query type;
                                        // otherwise the field keeps its default.
                                        if (currentChange.Attributes.Count > 5)
                                        {
                                            propertytabledata.QueryType = currentChange.Attributes[5].Value;
                                        }
                                        propertytabledata.TableName = tableName;
                                        // The GUID tag lets callers group the flat list back by
                                        // product.
                                        propertytabledata.ProductGuid = msiproduct.ProductGuid;
                                        m_msiTableElementsList.Add(propertytabledata);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("BrandXMLReader Failed to parseXML file: " + strXmlSetupFile +
                        " error occurred " + ex.Message + ex.StackTrace, TraceEventType.Warning.ToString());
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
    }
}
