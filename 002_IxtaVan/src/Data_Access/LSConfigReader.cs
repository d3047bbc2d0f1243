/*
 * Collects licensing product entries from up to two copies of an XML file named SELicensing.xml
 * into one in-memory list. The constructor picks the setup copy under an x86 subfolder, or under
 * x64 when the x86 file is absent. Initialize, or ParseXML directly, then reads that copy and,
 * only if it exists, also a copy under the user's local application data folder. Each child of the
 * products root element that has a non-empty name attribute becomes a LicensingProductDetails and
 * is appended unless the list already contains an equal entry. GetOLdProductList hands back the
 * accumulated list, which stays empty until parsing has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxtaVan.Core_BL;

using System.IO;
using System.Windows;
using System.Xml;
using System.Diagnostics;

namespace IxtaVan.Data_Access
{
    /// <summary>
    /// Instances keep state across calls: each ParseXML call appends to the same list, so calling
    /// Initialize twice re-reads both files and relies on the Contains check to avoid doubles.
    /// </summary>
    public class LSConfigReader 
    {
        //
        //reads old configuration xml
        //

        string xmlFileName = "SELicensing.xml";
        /// <summary>
        /// Set once by the constructor to the x86 or x64 candidate; it may point at a file that
        /// does not exist, which ParseXML checks before reading.
        /// </summary>
        string xmlFilePath = string.Empty;

        /// <summary>
        /// Shared accumulator filled by ReadXML from both files in read order: setup copy first,
        /// then the local application data copy.
        /// </summary>
        List<LicensingProductDetails> oldLSProductList = new List<LicensingProductDetails>();

        string appFolderPath = string.Empty;
        string tappFolderPath = string.Empty;

        /// <summary>
        /// constructor for LSConfigReader
        /// </summary>
        /// <param name="setupXmlFile"></param>
        public LSConfigReader(string setupXmlFile)
        {
            Trace.WriteLine("entering LSConfigReader", TraceEventType.Information.ToString());
            // For setupXmlFile D:\Setup this gives D:\Setup\x86 and then
            // D:\Setup\x86\SELicensing.xml.
            xmlFilePath = Path.Combine(setupXmlFile,"x86");

            xmlFilePath = Path.Combine(xmlFilePath, xmlFileName);
            Trace.WriteLine("The Path is" + xmlFilePath, TraceEventType.Information.ToString());

            // The x64 fallback is taken without checking that it exists; a missing file is handled
            // later in ParseXML, not here.
            if (!File.Exists(xmlFilePath))
            {
                Trace.WriteLine("The Path doesn't exists" + xmlFilePath, TraceEventType.Information.ToString());
                xmlFilePath = Path.Combine(setupXmlFile, "x64");

                xmlFilePath = Path.Combine(xmlFilePath, xmlFileName);
                Trace.WriteLine("The Path is" + xmlFilePath, TraceEventType.Information.ToString());

            }
        }



        /// <summary>
        /// Method to initialize  
        /// </summary>
        public void Initialize()
        {
            // Initialize adds nothing beyond ParseXML; either can be called to load the list.
            ParseXML();
        }

        /// <summary>
        /// To Parse XML file 
        /// </summary>
        public void ParseXML()
        {
            Trace.WriteLine("entering ParseXML()", TraceEventType.Information.ToString());
            Trace.WriteLine("XML file path " + xmlFilePath, TraceEventType.Information.ToString());

            // When the setup copy is missing the method returns before the local application data
            // copy is read, so that second file is only consulted when the first one exists.
            if (!File.Exists(xmlFilePath))
            {
                Trace.WriteLine("XML file path " + xmlFilePath + "doesn't exists", TraceEventType.Information.ToString());
                return;
            }
            string xmlLocation = xmlFilePath;
            Trace.WriteLine("reading the file " + xmlLocation, TraceEventType.Information.ToString());
            ReadXML(xmlLocation);
            // Builds <LocalApplicationData>\LicensingConfigFile\SELicensing.xml; it is read
            // second, so its entries follow the setup entries and any entry equal to one already
            // in the list is skipped.
            string pathName = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LicensingConfigFile"), xmlFileName);

            Trace.WriteLine("reading the config file " + pathName, TraceEventType.Information.ToString());
            ReadXML(pathName);
        }

        /// <summary>
        /// Read Data
        /// </summary>
        /// <param name="path"></param>
        private void ReadXML(string path)
        {
            // The outer catch covers failures opening the file, such as access denied or a sharing
            // violation; they are traced as warnings and the list keeps whatever it already held.
            try
            {
                if (File.Exists(path))
                {
                    using (FileStream fsXmlConfigFile = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        // open the xml file and read data
                        XmlReader reader = new XmlTextReader(fsXmlConfigFile) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                        XmlDocument doc = new XmlDocument();
                        // The resolver is cleared on the document as well as the reader so no
                        // external entities are fetched while loading; a document containing a DTD
                        // makes Load throw because the reader prohibits DTD processing, and the
                        // inner catch traces it.
                        doc.XmlResolver = null;
                        try
                        {
                            doc.Load(reader);

                            // SelectSingleNode("products") matches only a root element of that
                            // name; with any other root it returns null, the ChildNodes access
                            // throws, and the inner catch traces it, leaving the list unchanged.
                            XmlNodeList productsList = doc.SelectSingleNode("products").ChildNodes;
                            foreach (XmlNode productnode in productsList)
                            {
                                string name = string.Empty;
                                string productGuid = string.Empty;
                                string componentCode = string.Empty;
                                string version = string.Empty;
                                string osbit = string.Empty;
                                string location = string.Empty;
                                string targetFileMinVersion = string.Empty;
                                string targetFileMaxVersion = string.Empty;
                                string specialFolder = string.Empty;
                                string checkforosdrive = string.Empty;
                                string dependOnOS = string.Empty;
                                // Attributes is null for non-element children such as comments or
                                // whitespace text, so those nodes are skipped.
                                XmlAttributeCollection xAttributeCollection = productnode.Attributes;
                                if (xAttributeCollection == null)
                                    continue;


                                // A missing attribute leaves its value as string.Empty rather than
                                // null, so LicensingProductDetails receives non-null strings for
                                // all eleven arguments.
                                XmlNode xnodename = xAttributeCollection.GetNamedItem("name");
                                if (xnodename != null)
                                    name = xnodename.Value;

                                // Attribute names are matched exactly, so ProductGuid or Name
                                // written in a different case are not picked up.
                                XmlNode xnodeprodGuid = xAttributeCollection.GetNamedItem("productguid");
                                if (xnodeprodGuid != null)
                                    productGuid = xnodeprodGuid.Value;

                                XmlNode xnodecompCode = xAttributeCollection.GetNamedItem("componentcode");
                                if (xnodecompCode != null)
                                    componentCode = xnodecompCode.Value;

                                XmlNode xnodeversion = xAttributeCollection.GetNamedItem("version");
                                if (xnodeversion != null)
                                    version = xnodeversion.Value;


                                XmlNode xnodeosbit = xAttributeCollection.GetNamedItem("osbit");
                                if (xnodeosbit != null)
                                    osbit = xnodeosbit.Value;

                                XmlNode xnodelocation = xAttributeCollection.GetNamedItem("location");
                                if (xnodelocation != null)
                                    location = xnodelocation.Value;

                                XmlNode xnodetargetfileminver = xAttributeCollection.GetNamedItem("targetfileminversion");
                                if (xnodetargetfileminver != null)
                                    targetFileMinVersion = xnodetargetfileminver.Value;

                                XmlNode xnodetargetfilemaxver = xAttributeCollection.GetNamedItem("targetfilemaxversion");
                                if (xnodetargetfilemaxver != null)
                                    targetFileMaxVersion = xnodetargetfilemaxver.Value;

                                XmlNode xnodespecialfolder = xAttributeCollection.GetNamedItem("specialfolder");
                                if (xnodespecialfolder != null)
                                    specialFolder = xnodespecialfolder.Value;

                                XmlNode xnodecheckosdrive = xAttributeCollection.GetNamedItem("checkforosdrive");
                                if (xnodecheckosdrive != null)
                                    checkforosdrive = xnodecheckosdrive.Value;

                                //Added to check if the component is supported/not in the current Operating System
                                XmlNode xnodedependOnOS = xAttributeCollection.GetNamedItem("dependonos");
                                if (xnodedependOnOS != null)
                                    dependOnOS = xnodedependOnOS.Value;


                                // Entries without a name are dropped; every other attribute is
                                // optional.
                                if (!string.IsNullOrEmpty(name))
                                {
                                    LicensingProductDetails lsproductDetails = new LicensingProductDetails(name, productGuid, componentCode, version, osbit, location, targetFileMinVersion, targetFileMaxVersion, specialFolder, checkforosdrive, dependOnOS);
                                    // Whether two entries count as equal depends on how
                                    // LicensingProductDetails compares; products added before a
                                    // later exception in this loop stay in the list.
                                    if (!this.oldLSProductList.Contains(lsproductDetails))
                                    {
                                        this.oldLSProductList.Add(lsproductDetails);
                                    }
                                }
                            }




                        }
                        catch (Exception ex)
                        {
                            //to write trace messages with exception message & stacktrace
                            Trace.WriteLine("ConfigFile  Failed to parseXML file: " + xmlFileName + "error occurred " + ex.Message + ex.StackTrace, TraceEventType.Warning.ToString());

                        }
                        finally
                        {
                            if (reader != null)
                                reader.Close();

                            if (fsXmlConfigFile != null)
                                fsXmlConfigFile.Close();
                        }
                    }
                }
                else
                {
                    Trace.WriteLine("file path doesn't exists " + path, TraceEventType.Information.ToString());
                }
            }
            catch (Exception ex)
            {
                //to write trace messages with exception message & stacktrace
                Trace.WriteLine("ConfigFile  Failed to parseXML file1: " + xmlFileName + "error occurred " + ex.Message + ex.StackTrace, TraceEventType.Warning.ToString());

            }
        }

        /// <summary>
        /// Get Old Product List
        /// </summary>
        /// <returns></returns>
        public List<LicensingProductDetails> GetOLdProductList()
        {
            // Returns the live list, not a copy, so changes made by the caller are visible to this
            // reader and to later calls.
            if (oldLSProductList != null)
            {
                return oldLSProductList;
            }
            else
            {
                return new List<LicensingProductDetails>();
            }

        }
    }
}
