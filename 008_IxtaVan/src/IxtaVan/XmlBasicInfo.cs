using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;    // for generic data structure
using IxtaVan.Core_BL;           // for sql related info read from setup.xml file
using IxtaVan.ViewModels;        // for viewmodels
using IxtaVan.Models;            // for model files


namespace IxtaVan
{
    /// <summary>
    /// Manage all the basis detail of the installer by reading the setup.xml file
    /// </summary>
    [Serializable]
    public class XmlBasicInfo
    {
        #region "Variable Declaration"
        /// <summary>
        /// Holds the setup XML document that the constructor takes from the state under
        /// XMLDOCUMENT. AddXmlPath appends to it and MakePreInstallFeaturesList looks up its DVDS
        /// section, so both need the constructor to have run first.
        /// </summary>
        private XmlDocument xdoc;
        /// <summary>
        /// Guid of each product that MakeMsi has turned into an MSI entry, in the order built.
        /// MakeFeatureReferenceEntry checks this list, so a product reached through several feature
        /// references is read only once. The list is stored under LISTMSIPRODUCTGUIDS.
        /// </summary>
        private List<string> ProductCodes = new List<string>();
        /// <summary>
        /// Quick pick features built by MakeQPickFeaturesList. Each build replaces the whole
        /// collection rather than adding to it, and the last one built is stored under
        /// LISTQUICKPICKNODES.
        /// </summary>
        private FeatureCollection QPicks = new FeatureCollection();
        /// <summary>
        /// Stored under PRODUCTQUICKPICKNODES by AssignValuesToStateConstants together with the
        /// other quick pick collection.
        /// </summary>
        private FeatureCollection ProductQuickPicks = new FeatureCollection();
        /// <summary>
        /// Feature nodes read from the features section, from feature groups and from referenced
        /// setup files, in the order they were added. Quick picks, install features and the final
        /// prerequisite pass all read it. It is stored by reference under LISTFEATURENODES, so
        /// later changes to its nodes are visible through the state.
        /// </summary>
        private FeatureCollection Feats = new FeatureCollection();
        /// <summary>
        /// MSI entries in the order their products were met. Once the products section is read,
        /// msBrandInfo.ReadMSIBrandInfo receives the whole collection, and it is stored under
        /// LISTMSIS.
        /// </summary>
        private MsiCollection ListMsis = new MsiCollection();
        /// <summary>
        /// The constructor replaces this empty table with the caller's hashtable, so every read and
        /// write through InstallState reaches the caller's state. StateConstants keys name each
        /// entry.
        /// </summary>
        private System.Collections.Hashtable InstallState = new System.Collections.Hashtable();
        /// <summary>
        /// Static, so every instance in the process shares it, and a value found once is reused by
        /// later constructions. GetXmlandINILocationDuringModify fills it from the main product's
        /// ARP entry only while it is still blank.
        /// </summary>
        private static String sAlternateMediaPath = string.Empty;

        /// <summary>
        /// Folder of the file named by XMLFILE, assigned as the last step of GetProductDetails.
        /// Every path built from it later, for references, prerequisite ini files and quick pick
        /// files, relies on that step having run before.
        /// </summary>
        private string ActualInstallFolder;
        /// <summary>
        /// Created in the constructor from the state. MakeMsiList gives it the full MSI list once
        /// the products section has been read.
        /// </summary>
        private MSIBrandingInfo msBrandInfo;
        /// <summary>
        /// True when the state says a modify is running. It is passed to every CheckPrereqIniFile
        /// built by the allow-for checks, and it is tested before looking up the component product
        /// name.
        /// </summary>
        private bool bModifyMode;
        /// <summary>
        /// Running count of MSIs built, shared by MakeMsiList and GetProductReferenceInfo. MakeMsi
        /// receives the current value and gives the new MSI that value plus one, and the caller
        /// then advances the field. So the first MSI gets order 1 and the second gets order 2.
        /// </summary>
        private int orderfound;
        /// <summary>
        /// Product guid mapped to the path of the referenced setup file that supplied it. It is
        /// filled only for references read from their normal location, not from DVD_CD_SUPPORT, and
        /// it is stored under COMPONENTARPENTRYXMLFILES.
        /// </summary>
        private SortedList<String, String> ComponentARPEnties = new SortedList<string, string>();
        /// <summary>
        /// MSI guid mapped to the id or guid of the product whose setup file declared it. Each add
        /// is guarded by ContainsKey, so the first owner recorded for a guid is kept and later ones
        /// are dropped quietly.
        /// </summary>
        private SortedList<String, String> ComponentMSIGuids = new SortedList<string, string>();
        /// <summary>
        /// Holds the same guid-to-owner pairs as ComponentMSIGuids. It is filled in the same
        /// places, with its own duplicate check, and stored separately under REPAIRMSIGUIDS.
        /// </summary>
        private Dictionary<String, String> repairComponentMSIGuids = new Dictionary<string, string>();
        /// <summary>
        /// Lowercased relative location of a reference that was found only in DVD_CD_SUPPORT,
        /// mapped to its upgrade id followed by any old upgrade ids, separated by commas. Stored
        /// under UNAVAILABLE_UPGRADEIDS only when it holds entries.
        /// </summary>
        private SortedList<String, String> LocationAndUnAvaiableUpgradeIdList = new SortedList<string, string>();
        /// <summary>
        /// Upgrade id of such a DVD_CD_SUPPORT reference mapped to its displayversion attribute.
        /// Stored under UNAVAILABLE_UPGRADEIDS_VERSIONS only when it holds entries.
        /// </summary>
        private SortedList<String, String> UnAvaiableUpgradeIdAndDisplayVersionList = new SortedList<string, string>();
        /// <summary>
        /// Product name mapped to its LocalizedLanguages. It stays null until MakeLanguageList
        /// meets at least one language node.
        /// </summary>
        private SortedDictionary<String, LocalizedLanguages> LocalizedLangs;
        /// <summary>
        /// Braced product guid mapped to a map of language name to owner guid. It stays null until
        /// some language node carries an owner guid.
        /// </summary>
        private SortedDictionary<string, SortedDictionary<string, string>> LocalizedProdGuidVsLanguagesDict;

        /// <summary>
        /// Static localization helper shared by all instances. processingFeatureRef asks it first
        /// for its message texts, and falls back to the state's LocalizedStrings only when it
        /// returns an empty text.
        /// </summary>
        private static LocalizationSupport support = LocalizationSupport.GetLocalizationSupportInstance();
        /// <summary>
        /// Uppercased product guid mapped to the feature node that named it, for features read from
        /// DVD_CD_SUPPORT. The first feature recorded for a guid is kept.
        /// </summary>
        private SortedList<string, FeatureNode> UnAvailableProductGuids = new SortedList<string, FeatureNode>();
        #endregion

        #region "Local fucntions used for read MSI per product"
        /// <summary>
        /// Get Product Information from MSI file
        /// </summary>
        /// <param name="XMLDoc">xml file</param>
        /// <param name="ProductGuid">product guid</param>
        /// <param name="sLocation">location of msi file</param>
        private void GetProductReferenceInfo(System.Xml.XmlDocument XMLDoc, string ProductGuid, string sLocation)
        {
            //this function parses the XML file for this particular display name and returns the 
            //corresponding msi path

            MsiForInstall MsiToInstall = null;
            try
            {
                // The query searches the document for the first product under mainproduct/products
                // whose guid attribute matches exactly, so case and braces must agree with the
                // value passed in.
                String strssel = "//mainproduct/products/product[@guid='" + ProductGuid + "']";
                // When nothing matches, this is null, and MakeMsi then throws on its attributes.
                // The catch below logs that, no MSI is added, and orderfound is not advanced.
                System.Xml.XmlNode prodnode = XMLDoc.SelectSingleNode(strssel);

                // Logged before the lookup result is used, so a trace entry appears even for a
                // guid that turns out to be missing.
                Trace.WriteLine(String.Format("Fetching product information for {0}component ", ProductGuid), System.Diagnostics.TraceEventType.Information.ToString());
                // MakeMsi records the guid in ProductCodes and gives the MSI order orderfound plus
                // one. sLocation becomes the folder prefix of its msipath.
                MsiToInstall = MakeMsi(prodnode, orderfound, sLocation);
                // AddOne on the shared list, so MSIs reached through references sit among those
                // declared inline, in the order they were met.
                ListMsis.AddOne(MsiToInstall);
                // Advanced only after a successful add, so a failed lookup leaves no gap in the
                // numbering.
                ++orderfound;
            }
            catch (Exception e)
            {
                //missing guid
                Trace.WriteLine(String.Format("Not able to read the Product information for {0}", ProductGuid), System.Diagnostics.TraceEventType.Warning.ToString());
                // Failures stay inside this method. MakeProductReferenceEntry and
                // MakeFeatureReferenceEntry therefore carry on and still record the guid in their
                // maps.
                Trace.WriteLine(e.StackTrace, System.Diagnostics.TraceEventType.Error.ToString());
            }
        }
        #endregion

        #region "Local fuction used for read Feature node per product"
        /// <summary>
        /// This function will get feature information from another whole setup.xml file
        /// </summary>
        /// <param name="xDoc">xml file</param>
        /// <param name="ownerGuid">owner guid</param>
        /// <param name="refFeatName">feature reference name</param>
        /// <param name="DefaultDesc">default description</param>
        /// <param name="refFeatureParent">reference feature parent</param>
        /// <param name="ProductGuid">product guid</param>
        /// <param name="bDVD_CD_Support">path possible in dvd_cd_support</param>
        /// <returns>feature node</returns>
        [System.Security.SecurityCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122 oNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private FeatureNode GetFeatureReferenceInfo(System.Xml.XmlDocument xDoc, string ownerGuid, string refFeatName, string DefaultDesc, string refFeatureParent, ref string ProductGuid, bool bDVD_CD_Support = false)
        {
            // Stays null unless every step below succeeds.
            FeatureNode retNode = null;
            try
            {
                // Referenced features are looked up by id, not by name. The target file must
                // therefore hold an id-based feature under mainproduct/features, whose id, guid
                // and defaultdesc GetXmlAttributes then reads.
                String strssel = "//mainproduct/features/feature[@id='" + refFeatName + "']";
                // Null when the id is not present in the referenced file; the next call then
                // throws and the catch below returns null.
                System.Xml.XmlNode prodnode = xDoc.SelectSingleNode(strssel);
                // No product guid is passed, so GetXmlAttributes does not add this feature's MSI
                // guid to the component maps. MakeFeatureReferenceEntry records it itself when it
                // reads the product.
                retNode = GetFeatureNode(prodnode, null, bDVD_CD_Support);
                // The owner guid comes from the referring featureref, not from the referenced
                // file.
                retNode.OwnerGuid = ownerGuid;
                // The ref parameter is overwritten only when the built node carries a product
                // guid. Otherwise the caller's null survives, and the caller then skips reading a
                // product.
                if (retNode.MSIProdGuid != null)
                {
                    ProductGuid = retNode.MSIProdGuid;
                }
                // The parent comes from the referring featureref and replaces any parent read from
                // the target file.
                retNode.FeatureParent = refFeatureParent;
                // A non-empty default description from the reference replaces the title built from
                // the target file. An empty one leaves that title alone.
                if (!string.IsNullOrEmpty(DefaultDesc))
                {
                    retNode.FeatureTitle = DefaultDesc;
                }
                // Assigned even when DefaultDesc is null or empty, so the referring node's value
                // always replaces the one GetFeatureNode read from the target file.
                retNode.FeatureDefaultDesc = DefaultDesc;
                return retNode;
            }
            catch (Exception e)
            {
                // Any failure, including a missing target node, is logged here and null is
                // returned below. processingFeatureRef then skips the reference.
                Trace.WriteLine(String.Format("Not able to read the Feature information for {0}", refFeatName), System.Diagnostics.TraceEventType.Warning.ToString());
                Trace.WriteLine(e.StackTrace, System.Diagnostics.TraceEventType.Error.ToString());

            }

            // Reached only after the catch has run.
            return null;
        }
        #endregion

        #region "Local function to get Features reference info"
        /// <summary>
        /// This function will check if any feature reference has been defined.
        /// </summary>
        /// <param name="xmlRefNode">xml file node </param>
        /// <param name="refName">reference name</param>
        /// <returns>feature reference node</returns>
        private System.Xml.XmlNode GroupReturnRefNode(System.Xml.XmlNode xmlRefNode, ref string refName, ref Boolean bSectionFound)
        {
            // Entry trace only; the work starts after the null check.
            Trace.WriteLine("Entered in GroupRetrunRefNode", System.Diagnostics.TraceEventType.Information.ToString());
            System.Xml.XmlNode retNode = null;
            // A null node is rejected before the try, so this ArgumentNullException reaches the
            // caller instead of being logged.
            if (xmlRefNode == null)
            {
                throw new ArgumentNullException("xmlRefNode");
            }

            try
            {
                // Each child of the group is tested in turn. A child whose chooseby value wins
                // against some map replaces any earlier winner, so with several winners the last
                // one in document order is returned.
                foreach (XmlNode node in xmlRefNode)
                {
                    string nodeName = node.Name;
                    // The lowered name is not used for the choice; the decision rests only on
                    // chooseby and the maps.
                    nodeName = nodeName.ToLower();
                    // The map list comes from the state, where GetPrerequisiteDetails stored it
                    // before the constructor walked the setup sections.
                    List<PrerequisitesMap> mapCollection = InstallState[StateConstants.PREREQUISITESMAP] as List<PrerequisitesMap>;
                    XmlAttributeCollection refAtts = node.Attributes;
                    // A child without chooseby passes null to GetReferenceWinner. A child without
                    // id yields a null reference name, which later lets a featureref keep its own
                    // name attribute.
                    XmlNode chooseBy = refAtts.GetNamedItem("chooseby");
                    System.Xml.XmlNode IDValue = refAtts.GetNamedItem("id");
                    String sChooseByValue = null;
                    String sNameValue = null;
                    if (chooseBy != null)
                    {
                        sChooseByValue = chooseBy.Value;
                    }

                    if (IDValue != null)
                    {
                        sNameValue = IDValue.Value;
                    }
                    Trace.WriteLine("Checking the " + sNameValue + " Reference in the Feature group Section", System.Diagnostics.TraceEventType.Information.ToString());
                    // Each map is asked in list order. bSectionFound is passed by reference to
                    // each call, so the caller learns whether a map recognised a section even when
                    // no child wins.
                    foreach (PrerequisitesMap map in mapCollection)
                    {
                        // GetReferenceWinner also receives the whole state, so its answer can
                        // depend on what earlier steps stored there.
                        if (map.GetReferenceWinner(sChooseByValue, ref bSectionFound, InstallState) == true)
                        {
                            // The reference name and the node come from the same child, so
                            // MakeFeaturesList can process that child under its id.
                            refName = sNameValue;
                            retNode = node;
                            // Leaves only the map loop. The next child is still tested and can
                            // replace this winner.
                            break;
                        }
                    }
                }

                Trace.WriteLine("Exited from GroupRetrunRefNode...", System.Diagnostics.TraceEventType.Information.ToString());
                // Null when no child won.
                return retNode;
            }
            catch (Exception e)
            {
                // Any exception is logged and null is returned. refName and bSectionFound keep
                // whatever values they held when the exception happened.
                Trace.WriteLine("Unable to read feature group from xml file" + e.StackTrace, System.Diagnostics.TraceEventType.Warning.ToString());
            }

            return null;
        }
        #endregion

        #region "Local functions for making MSI"
        /// <summary>
        /// Create an instance of MsiForInstall from an xmlNode.
        /// </summary>
        /// <param name="ProductNode">Xml node with msi info</param>
        /// <param name="orderfound">number of the order in the products section that was creating this msiforinstall</param>
        /// <param name="sLocation">Place to be concatenated in front of MSI path</param>
        private MsiForInstall MakeMsi(XmlNode ProductNode, int orderfound, String sLocation)
        {
            // Every optional attribute starts as null or at its default, so an attribute missing
            // from the product node passes that default to MsiForInstall.
            string productguidval, installpath, installdir = null, localdir = null, msicmd = null, primaryinstallDir = null, upgradeLocator = null, msiInstallProperties = null, productmsipath;
            bool auxVal = false, upgradeLocatorBool = false, setinstalldir = true, checkforupgrade = true;
            string mspropertyvalues = null;
            string tru64bitvalue = null, norepairvalue = null;
            bool setMSIPropertiesInRemove = false;
            // Attribute names are looked up exactly as written; GetNamedItem does not ignore case.
            XmlAttributeCollection prodAtts = ProductNode.Attributes;
            XmlNode tempAtt = prodAtts.GetNamedItem("guid");
            // guid and msipath are required. If either is missing, an exception is thrown here.
            // GetProductReferenceInfo logs it, while MakeMsiList lets it leave the constructor.
            productguidval = tempAtt.Value;
            // The guid is recorded before any path work, so ProductCodes holds it even if a later
            // step throws.
            ProductCodes.Add(productguidval);

            tempAtt = prodAtts.GetNamedItem("msipath");
            // MSI paths are rooted at the setup folder unless a minimum GUI run names its own
            // setup path.
            string dataDir = ActualInstallFolder;
            // The cast requires the state to hold a bool under MINGUI.
            if ((Boolean)InstallState[StateConstants.MINGUI] == true)
            {
                if (InstallState.ContainsKey(StateConstants.MINGUISETUPPATH) == true)
                {
                    // A missing, empty or non-string MINGUISETUPPATH falls back to the setup
                    // folder.
                    dataDir = InstallState[StateConstants.MINGUISETUPPATH] as string;
                    if (string.IsNullOrEmpty(dataDir))
                    {
                        dataDir = ActualInstallFolder;
                    }
                }
            }
            // msipath keeps the relative form that MsiForInstall receives separately from the full
            // path.
            string msipath = tempAtt.Value;
            // With a location, msipath is taken relative to the referenced setup file's folder.
            // Example: sLocation "Comp", msipath "a.msi" and dataDir "C:\Media" give msipath
            // "Comp\a.msi" and productmsipath "C:\Media\Comp\a.msi".
            if (sLocation != null)
            {
                // Concatenate (and fully qualify along the way)
                msipath = Path.Combine(sLocation, tempAtt.Value);
                productmsipath = Path.Combine(dataDir, msipath);
                // GetFullPath resolves ".." segments. For example, "Comp\..\Shared\a.msi" under
                // "C:\Media" becomes "C:\Media\Shared\a.msi".
                productmsipath = Path.GetFullPath(productmsipath);
            }
            else
            {
                // Without a location, the msipath attribute is kept unchanged and only the full
                // path is qualified against dataDir.
                productmsipath = Path.Combine(dataDir, tempAtt.Value);
                productmsipath = Path.GetFullPath(productmsipath);
            }
            tempAtt = prodAtts.GetNamedItem("installdir");
            if (tempAtt != null)
            {
                installdir = tempAtt.Value;
            }
            // The localdirectory attribute is a path separated by the platform's directory
            // separator.
            tempAtt = prodAtts.GetNamedItem("localdirectory");
            if (tempAtt != null)
            {
                localdir = tempAtt.Value;
                // BrandInfo is built for the setup folder, whatever dataDir was chosen above.
                BrandInfo bbrandinfo = new BrandInfo(this.ActualInstallFolder);
                string[] localdirstrings = new string[50];
                localdirstrings = localdir.Split(Path.DirectorySeparatorChar);
                // Only the first segment goes through GetBrandNeutralInfo; the others are joined
                // back unchanged. Example: "X\Tools\Bin" becomes the brand-neutral form of "X"
                // followed by "\Tools\Bin".
                string sdirstring = bbrandinfo.GetBrandNeutralInfo(localdirstrings[0]);
                localdirstrings[0] = sdirstring;
                localdir = localdirstrings[0];
                // Starts at 1 because segment 0 has already been replaced.
                for (int i = 1; i < localdirstrings.Length; i++)
                {
                    localdir += Path.DirectorySeparatorChar + localdirstrings[i];
                }
            }
            tempAtt = prodAtts.GetNamedItem("msicmd");
            if (tempAtt != null)
            {
                msicmd = tempAtt.Value;
            }
            tempAtt = prodAtts.GetNamedItem("primaryinstalldir");
            if (tempAtt != null)
            {
                primaryinstallDir = tempAtt.Value;
            }
            tempAtt = prodAtts.GetNamedItem("auxiliary");
            // ToLower makes the comparison ignore case, so "True" counts. Any other value, or a
            // missing attribute, leaves false.
            if (tempAtt != null && tempAtt.Value.ToLower() == "true")
            {
                auxVal = true;
            }
            tempAtt = prodAtts.GetNamedItem("upgradelocator");
            // Same rule as auxiliary: only "true" in any case switches the upgrade locator on.
            if (tempAtt != null && tempAtt.Value.ToLower() == "true")
            {
                upgradeLocatorBool = true;
            }
            tempAtt = prodAtts.GetNamedItem("msiproperties");
            if (tempAtt != null)
            {
                msiInstallProperties = tempAtt.Value;
            }
            tempAtt = prodAtts.GetNamedItem("setinstalldir");
            // setinstalldir and checkforupgrade default to true. Only the value "false", in any
            // case, turns either one off.
            if (tempAtt != null && tempAtt.Value != null && tempAtt.Value.ToLower() == "false")
            {
                setinstalldir = false;
            }
            tempAtt = prodAtts.GetNamedItem("checkforupgrade");
            if (tempAtt != null && tempAtt.Value != null && tempAtt.Value.ToLower() == "false")
            {
                checkforupgrade = false;
            }
            tempAtt = prodAtts.GetNamedItem("msipropertyvalues");
            if (tempAtt != null)
            {
                mspropertyvalues = tempAtt.Value;
            }
            tempAtt = prodAtts.GetNamedItem("tru64bit");
            if (tempAtt != null)
            {
                tru64bitvalue = tempAtt.Value;
            }
            tempAtt = prodAtts.GetNamedItem("norepair");
            if (tempAtt != null)
            {
                norepairvalue = tempAtt.Value;
            }
            tempAtt = prodAtts.GetNamedItem("setmsipropertiesinmodifyremove");
            if (tempAtt != null)
            {
                // Unlike the other flags, this one is compared with case, so only lowercase "true"
                // sets it.
                if (tempAtt.Value == "true")
                {
                    setMSIPropertiesInRemove = true;
                }
            }

            // ++orderfound increments the parameter copy, not the field. The MSI order is
            // therefore one more than the value passed in, and callers advance the field
            // themselves.
            return new IxtaVan.MsiForInstall(productguidval, productmsipath, installdir, localdir, msicmd,
                                                 ++orderfound, msipath, auxVal, primaryinstallDir,
                                                 upgradeLocatorBool)
            {
                MSIInstallProperties = msiInstallProperties,
                SetInstallDir = setinstalldir,
                CheckForUpgrade = checkforupgrade,
                MSIPropertyValues = mspropertyvalues,
                Tru64Bit = tru64bitvalue,
                NoRepair = norepairvalue,
                IsReqToSetMSIPropertiesDuringRemove = setMSIPropertiesInRemove
            };

        }
        #endregion

        #region "local functions for making media product reference entry"
        /// <summary>
        /// This function will read from another xml file
        /// </summary>
        /// <param name="xmlReference">path of xml file</param>
        /// <param name="productGuid">product guid</param>
        /// <param name="location">location of xml file</param>
        private void MakeProductReferenceEntry(string xmlReference, string productGuid, string location)
        {
            String refCompProdName = null;
            try
            {
                // A missing file is only logged; no MSI or map entry is made for it.
                if (File.Exists(xmlReference) == true)
                {
                    System.Xml.XmlDocument refXmlDoc = new System.Xml.XmlDocument();
                    refXmlDoc.Load(xmlReference);
                    // The referenced file's mainproduct id becomes the owner recorded for the
                    // product guid.
                    refCompProdName = refXmlDoc.SelectSingleNode("mainproduct").Attributes.GetNamedItem("id").Value;
                    // Failures inside this call are logged there, so the maps below are still
                    // filled for the guid.
                    GetProductReferenceInfo(refXmlDoc, productGuid, location);
                    // First owner wins; a guid already mapped keeps its earlier value.
                    if (ComponentMSIGuids.ContainsKey(productGuid) == false)
                    {
                        ComponentMSIGuids.Add(productGuid, refCompProdName);
                    }
                    if (repairComponentMSIGuids.ContainsKey(productGuid) == false)
                    {
                        repairComponentMSIGuids.Add(productGuid, refCompProdName);
                    }
                }
                else
                {
                    Trace.WriteLine(String.Format("Reference File {0} does not exist", xmlReference), System.Diagnostics.TraceEventType.Information.ToString());
                }
            }
            catch (Exception e)
            {
                // Load and parse errors end up here, as does a referenced file without mainproduct
                // or id. Nothing is recorded for such a file.
                Trace.WriteLine(String.Format("Unable to open Reference File {0}", (xmlReference)) + e.StackTrace, System.Diagnostics.TraceEventType.Error.ToString());
            }
        }
        #endregion

        #region "local functions for making MSI list"
        /// <summary>
        /// This function will reads the product node.
        /// </summary>
        /// <param name="ProductNodes"> product node list</param>
        private void MakeMsiList(System.Xml.XmlNodeList ProductNodes)
        {
            //this function reads the products node from the xml file, reads all the products and is going to 
            //populate the List<MsiForInstall> structure with the required data
            foreach (XmlNode prodNode in ProductNodes)
            {
                // Node names are compared in lower case, so "ProductRef" and "productref" both
                // match. Other node kinds, such as comments, match no branch and are skipped.
                if (prodNode.Name.ToLower() == "productrefgroup")
                {
                    string sReferenceName = null;
                    XmlNode refNode = null;
                    Boolean bSectionFound = false;
                    // The winning child of the group is handled as a productref, whatever its
                    // element name.
                    refNode = GroupReturnRefNode(prodNode, ref sReferenceName, ref bSectionFound);
                    if (refNode != null)
                    {
                        // When no child wins, the group contributes nothing.
                        this.processProductReferenceEntry(refNode);
                    }
                }
                else if (prodNode.Name.ToLower() == "productref")
                {
                    // Its guid, location and ownerguid attributes decide which file and product
                    // are read.
                    this.processProductReferenceEntry(prodNode);
                }
                else if (prodNode.Name.ToLower() == "product")
                {
                    // Inline products get no location prefix. A MakeMsi failure here is not caught
                    // in this method.
                    MsiForInstall MsiToInstall = this.MakeMsi(prodNode, orderfound, null);
                    ListMsis.AddOne(MsiToInstall);
                    ++orderfound;
                }
            }
            // Branding is read once, after every product of the section is in. The list may also
            // hold MSIs added earlier through feature references.
            msBrandInfo.ReadMSIBrandInfo(ListMsis);
        }

        /// <summary>
        /// This function reads the productref attributes
        /// </summary>
        /// <param name="xmsi">xml node</param>
        private void processProductReferenceEntry(System.Xml.XmlNode xmsi)
        {
            // The guid, location and ownerguid attributes are optional here. A missing one passes
            // null on to path building and to the product lookup.
            XmlAttributeCollection MsiAtts = xmsi.Attributes;
            XmlNode tempAtt = MsiAtts.GetNamedItem("guid");
            string sGuid = null;
            if (tempAtt != null)
            {
                sGuid = tempAtt.Value;
            }
            tempAtt = MsiAtts.GetNamedItem("location");
            string sLocation = null;
            if (tempAtt != null)
            {
                sLocation = tempAtt.Value;
            }
            tempAtt = MsiAtts.GetNamedItem("ownerguid");
            string sOwnerGuid = null;
            if (tempAtt != null)
            {
                sOwnerGuid = tempAtt.Value;
            }

            //appending the Setup.xml here
            string xmlReference;
            // For modify and uninstall, the reference is read from the owner product's cached
            // folder beside the main one. Example: ActualInstallFolder "C:\Cache\{M}" and
            // ownerguid "{O}" give "C:\Cache\{O}\Setup.xml".
            if (Helper.DoingModify(this.InstallState) == true || Helper.DoingUnInstall(this.InstallState) == true)
            {
                xmlReference = Path.Combine(Path.GetDirectoryName(ActualInstallFolder), sOwnerGuid);
                xmlReference = Path.Combine(xmlReference, "Setup.xml");
            }
            else
            {
                // For install, the location attribute is the path of the referenced setup file,
                // relative to the setup folder.
                xmlReference = (Path.Combine(ActualInstallFolder, sLocation));
            }
            // The location is cut to its folder, for example from "Comp\Setup.xml" to "Comp".
            // MakeMsi then puts that folder in front of the msipath, in every run mode.
            sLocation = Path.GetDirectoryName(sLocation);
            this.MakeProductReferenceEntry(xmlReference, sGuid, sLocation);
        }
        #endregion

        #region "local functions for QuickPick problems"
        /// <summary>
        /// This function reads feature allow states
        /// </summary>
        /// <param name="FeatAtts">feature node attribute</param>
        /// <param name="nf">FeatureNode</param>
        [System.Security.SecurityCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122 oNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private void CheckQPAllowFor(System.Xml.XmlAttributeCollection FeatAtts, FeatureNode nf)
        {
            // Allow-for rules for quick picks, which also weigh minimum-requirement and
            // future-install results.
            string disallowFor = null;
            XmlNode tempAtt = FeatAtts.GetNamedItem("disallowreason");
            if (tempAtt != null)
            {
                disallowFor = tempAtt.Value;
            }
            // Assigned even when the attribute is absent, so a quick pick without disallowreason
            // ends up with a null reason.
            nf.FeatureDisallowReason = disallowFor;
            tempAtt = FeatAtts.GetNamedItem("disallowfor");
            if (tempAtt != null)
            {
                // Each attribute gets its own CheckPrereqIniFile built from the setup folder and
                // the modify flag. A negative CheckSection result leaves the quick pick untouched
                // for that attribute.
                CheckPrereqIniFile xpre = new CheckPrereqIniFile(ActualInstallFolder, this.bModifyMode);
                if (xpre.CheckSection(tempAtt.Value) >= 0)
                {
                    // Disallowed when any prerequisite of the section is met. Failing that, it is
                    // still disallowed when the section is a minimum requirement that
                    // CanInstallinFuture reports as installable later.
                    if (xpre.MeetsAnyPrereqForQP)
                    {
                        nf.AddFeatureState(FeatureNode.FeatureStates.DisallowedPrereq);
                    }
                    else if (xpre.IsMinReqPrereq && xpre.CanInstallinFuture)
                    {
                        nf.AddFeatureState(FeatureNode.FeatureStates.DisallowedPrereq);
                    }
                }
            }
            tempAtt = FeatAtts.GetNamedItem("allowonlyfor");
            if (tempAtt != null)
            {
                CheckPrereqIniFile xpre = new CheckPrereqIniFile(ActualInstallFolder, this.bModifyMode);
                // Considered only when the section is found and none of its prerequisites is met.
                if (xpre.CheckSection(tempAtt.Value) >= 0 && !xpre.MeetsAnyPrereqForQP)
                {
                    // This return leaves the whole method, so the allowonlyforall attribute is not
                    // checked for this quick pick.
                    if (!xpre.IsMinReqPrereq || xpre.CanInstallinFuture)
                    {
                        return;
                    }
                    // Reached only for a minimum-requirement section that cannot be installed
                    // later.
                    nf.AddFeatureState(FeatureNode.FeatureStates.DisallowedPrereq);
                }
            }
            tempAtt = FeatAtts.GetNamedItem("allowonlyforall");
            if (tempAtt != null)
            {
                CheckPrereqIniFile xpre = new CheckPrereqIniFile(ActualInstallFolder, this.bModifyMode);
                // Same pattern as allowonlyfor, but using MeetsAllPrereqForQP, so one unmet
                // prerequisite is enough to enter.
                if (xpre.CheckSection(tempAtt.Value) >= 0 && !xpre.MeetsAllPrereqForQP)
                {
                    if (!xpre.IsMinReqPrereq || xpre.CanInstallinFuture)
                    {
                        return;
                    }
                    nf.AddFeatureState(FeatureNode.FeatureStates.DisallowedPrereq);
                }
            }
        }

        /// <summary>
        /// This function check for quickpick features
        /// </summary>
        /// <param name="QPickNodes">list of xml node of quickpick</param>
        /// <param name="Feats">FeatureCollection</param>
        /// <returns>quickpick feature collection</returns>
        [System.Security.SecurityCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122 oNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private FeatureCollection MakeQPickFeaturesList(System.Xml.XmlNodeList QPickNodes, FeatureCollection Feats)
        {
            // Each quick pick node is added first, followed right away by copies of its member
            // features in featurelist order.
            FeatureCollection retqps = new FeatureCollection();
            foreach (System.Xml.XmlNode QPNode in QPickNodes)
            {
                string name = null;
                bool IsProductQp = false;
                string[] featList = null;
                string sSelectedLists = null;
                string sDescription = null;
                string sQPickItem = null;
                System.Xml.XmlAttributeCollection QpickAtts = null;
                // Comment nodes are skipped. Other non-element nodes match neither name, keep null
                // attributes and are ignored by the check further down.
                if (QPNode.NodeType != System.Xml.XmlNodeType.Comment)
                {
                    if (QPNode.Name.ToLower() == "quickpick")
                    {
                        // An inline quickpick supplies its own attributes.
                        QpickAtts = QPNode.Attributes;
                    }
                    else if (QPNode.Name.ToLower() == "quickpickref")
                    {
                        // The quickpickref's own attributes are the starting point. They are kept
                        // if no quick pick in the referenced file matches.
                        QpickAtts = QPNode.Attributes;
                        System.Xml.XmlNode tmpAtt = QpickAtts.GetNamedItem("location");
                        // Plain string concatenation, so the location must begin with a path
                        // separator. Example: "C:\Media" and "\QP\Setup.xml" give
                        // "C:\Media\QP\Setup.xml".
                        string sLocation = ActualInstallFolder + tmpAtt.Value;
                        // The ID attribute names the quick pick to take from the loaded file;
                        // GetNamedItem matches "ID" with case.
                        System.Xml.XmlNode tmpAtt1 = QpickAtts.GetNamedItem("ID");
                        XmlDocument xQuickPick = new XmlDocument();
                        TraceEventType TracingType;
                        try
                        {
                            // Any load failure caught below returns null for the whole list,
                            // dropping the quick picks already collected. The constructor then
                            // stores that null under LISTQUICKPICKNODES.
                            xQuickPick.Load(sLocation);
                        }
                        catch (NullReferenceException e)
                        {
                            // Each handler below logs the message and returns null in the same
                            // way; they differ only in the exception type they catch.
                            string erroMessage = "Setup Xml error " + e.Message;
                            TracingType = TraceEventType.Error;
                            Trace.WriteLine(erroMessage, TracingType.ToString());
                            return null;
                        }
                        catch (XmlException e)
                        {
                            string erroMessage = "Setup Xml error " + e.Message;
                            TracingType = TraceEventType.Error;
                            Trace.WriteLine(erroMessage, TracingType.ToString());
                            return null;
                        }
                        catch (ArgumentNullException e)
                        {
                            string erroMessage = "Setup Xml error " + e.Message;
                            TracingType = TraceEventType.Error;
                            Trace.WriteLine(erroMessage, TracingType.ToString());
                            return null;
                        }
                        catch (ArgumentException e)
                        {
                            string erroMessage = "Setup Xml error " + e.Message;
                            TracingType = TraceEventType.Error;
                            Trace.WriteLine(erroMessage, TracingType.ToString());
                            return null;
                        }
                        catch (PathTooLongException e)
                        {
                            string erroMessage = "Setup Xml error " + e.Message;
                            TracingType = TraceEventType.Error;
                            Trace.WriteLine(erroMessage, TracingType.ToString());
                            return null;
                        }
                        catch (System.IO.DirectoryNotFoundException e)
                        {
                            string erroMessage = "Setup Xml error " + e.Message;
                            TracingType = TraceEventType.Error;
                            Trace.WriteLine(erroMessage, TracingType.ToString());
                            return null;
                        }
                        catch (System.IO.FileNotFoundException e)
                        {
                            string erroMessage = "Setup Xml error " + e.Message;
                            TracingType = TraceEventType.Error;
                            Trace.WriteLine(erroMessage, TracingType.ToString());
                            return null;
                        }
                        catch (System.IO.IOException e)
                        {
                            string erroMessage = "Setup Xml error " + e.Message;
                            TracingType = TraceEventType.Error;
                            Trace.WriteLine(erroMessage, TracingType.ToString());
                            return null;
                        }
                        catch (UnauthorizedAccessException e)
                        {
                            string erroMessage = "Setup Xml error " + e.Message;
                            TracingType = TraceEventType.Error;
                            Trace.WriteLine(erroMessage, TracingType.ToString());
                            return null;
                        }
                        catch (NotSupportedException e)
                        {
                            string erroMessage = "Setup Xml error " + e.Message;
                            TracingType = TraceEventType.Error;
                            Trace.WriteLine(erroMessage, TracingType.ToString());
                            return null;
                        }
                        catch (System.Security.SecurityException e)
                        {
                            string erroMessage = "Setup Xml error " + e.Message;
                            TracingType = TraceEventType.Error;
                            Trace.WriteLine(erroMessage, TracingType.ToString());
                            return null;
                        }

                        // Each quickpick element anywhere in the loaded file is compared. The last
                        // one whose name matches ID, ignoring case, supplies the attributes.
                        foreach (System.Xml.XmlNode _quickpick in xQuickPick.GetElementsByTagName("quickpick"))
                        {
                            System.Xml.XmlAttributeCollection quickpickAtts = _quickpick.Attributes;
                            System.Xml.XmlNode tmpAtt2 = quickpickAtts.GetNamedItem("name");
                            // The compare is ordinal and ignores case, so "Basic" and "BASIC"
                            // match.
                            if (string.Compare(tmpAtt1.Value, tmpAtt2.Value, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                QpickAtts = quickpickAtts;
                            }
                        }
                    }
                    // Null only for nodes that are neither quickpick nor quickpickref.
                    if (QpickAtts != null)
                    {
                        XmlNode tempAttNode = QpickAtts.GetNamedItem("name");
                        if (tempAttNode != null)
                        {
                            name = tempAttNode.Value;
                        }
                        tempAttNode = QpickAtts.GetNamedItem("description");
                        if (tempAttNode != null)
                        {
                            sDescription = tempAttNode.Value;
                        }
                        tempAttNode = QpickAtts.GetNamedItem("isproductqp");
                        // isproductqp counts only when it equals "true", ignoring case.
                        if (tempAttNode != null && string.Compare(tempAttNode.Value, "true", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            IsProductQp = true;
                        }
                        tempAttNode = QpickAtts.GetNamedItem("selectedlists");
                        if (tempAttNode != null)
                        {
                            sSelectedLists = tempAttNode.Value;
                        }
                        tempAttNode = QpickAtts.GetNamedItem("quickpickitem");
                        if (tempAttNode != null)
                        {
                            sQPickItem = tempAttNode.Value;
                        }
                        // The quick pick itself becomes a feature node that carries only its name
                        // and description, before its member features are copied after it.
                        FeatureNode modularQuickPick = new FeatureNode(name, null, null, null, sDescription, null, false, false, true,
                                                                        null);
                        modularQuickPick.IsProductQP = IsProductQp;
                        if (string.IsNullOrEmpty(sSelectedLists) == false)
                        {
                            modularQuickPick.SelectedLists = sSelectedLists;
                        }
                        if (string.IsNullOrEmpty(sQPickItem) == false)
                        {
                            modularQuickPick.QuickPickItem = sQPickItem;
                        }
                        // The quick pick's own allow-for checks use CheckQPAllowFor, not the
                        // feature check.
                        this.CheckQPAllowFor(QpickAtts, modularQuickPick);
                        // When both selectedlists and quickpickitem are set,
                        // AddFeatureSameFeatureName is used; otherwise AddFeature is used. The
                        // member copies below follow the same rule.
                        if (string.IsNullOrEmpty(sSelectedLists) == false && string.IsNullOrEmpty(sQPickItem) == false)
                        {
                            retqps.AddFeatureSameFeatureName(modularQuickPick);
                        }
                        else
                        {
                            retqps.AddFeature(modularQuickPick);
                        }
                        tempAttNode = QpickAtts.GetNamedItem("featurelist");
                        if (tempAttNode != null)
                        {
                            // The list is split on commas without trimming, so " B" in "A, B"
                            // matches no feature name.
                            featList = tempAttNode.Value.Split(',');
                        }
                        // Names in optionalRequired are copied only while they are enabled; names
                        // not listed there are copied regardless. Example: with
                        // optionalRequired="X", a disabled X is skipped, an enabled X is copied,
                        // and Y is always copied.
                        XmlNode mandatoryList = QpickAtts.GetNamedItem("optionalRequired");
                        List<string> featureFromList = null;
                        if (mandatoryList != null)
                        {
                            featureFromList = new List<string>(mandatoryList.Value.Split(','));
                        }
                        foreach (string fname in featList)
                        {
                            if (Feats != null)
                            {
                                foreach (FeatureNode f in Feats)
                                {
                                    // A feature matches when its name or its parent equals the
                                    // entry, so naming a parent brings in all of that parent's
                                    // children.
                                    if (f.FeatureParent == fname || f.FeatureName == fname)
                                    {
                                        if (featureFromList == null || featureFromList.Contains(f.FeatureName) == false || f.IsEnabled)
                                        {
                                            // The copy goes into the quick pick list, and the
                                            // original stays in Feats.
                                            FeatureNode retNode = ((ICloneable)f).Clone() as FeatureNode;
                                            // The original also gets this quick pick as its
                                            // QPParent. After all quick picks are read, it holds
                                            // the last one that included it.
                                            retNode.QPParent = f.QPParent = name;
                                            retNode.SelectedLists = sSelectedLists;
                                            retNode.QuickPickItem = sQPickItem;
                                            // QPParent was just set to the quick pick name, so
                                            // this runs whenever that name is not null and appends
                                            // ",name" to the copy's QPParentList.
                                            if (f.QPParent != null)
                                            {
                                                retNode.QPParentList.Append(",");
                                                retNode.QPParentList.Append(f.QPParent);
                                            }
                                            if (string.IsNullOrEmpty(sSelectedLists) == false && string.IsNullOrEmpty(sQPickItem) == false)
                                            {
                                                retqps.AddFeatureSameFeatureName(retNode);
                                            }
                                            else
                                            {
                                                retqps.AddFeature(retNode);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Holds quick pick nodes and their copied features mixed in one collection, in the
            // order added.
            return retqps;
        }
        #endregion

        #region "Block to get feature reference"

        /// <summary>
        /// This function will read featrureref attribute from its own setup.xml
        /// </summary>
        /// <param name="ReferenceXmlFileLocation">xml file location</param>
        /// <param name="FeatureName">feature name attribute</param>
        /// <param name="optionType">option type</param>
        /// <returns>featurereference list node</returns>
        private System.Xml.XmlNodeList GetFeatureReferenceList(string ReferenceXmlFileLocation, String FeatureName, String optionType)
        {
            try
            {
                System.Xml.XmlNodeList nList = null;
                // A missing file gives null rather than an empty list, and callers skip null.
                if (File.Exists(ReferenceXmlFileLocation) == true)
                {
                    // Example: optionType "installfeatures" and FeatureName "Core" give
                    // "//mainproduct/installfeatures/feature[@name='Core']". When nothing matches,
                    // an empty list is returned.
                    String strssel = "//mainproduct/" + optionType + "/feature[@name='" + FeatureName + "']";
                    System.Xml.XmlDocument refXmlDoc = new System.Xml.XmlDocument();
                    // Each call loads the file again; nothing is cached between references to the
                    // same file.
                    refXmlDoc.Load(ReferenceXmlFileLocation);
                    nList = refXmlDoc.SelectNodes(strssel);
                }
                return nList;
            }
            catch (NullReferenceException e)
            {
                // Each listed exception is only logged, and null is returned below. Exception
                // types not listed here leave the method.
                Trace.WriteLine(e.StackTrace, System.Diagnostics.TraceEventType.Error.ToString());
            }
            catch (System.Xml.XmlException e)
            {
                Trace.WriteLine(e.StackTrace, System.Diagnostics.TraceEventType.Error.ToString());
            }
            catch (System.ArgumentNullException e)
            {
                Trace.WriteLine(e.StackTrace, System.Diagnostics.TraceEventType.Error.ToString());
            }
            catch (System.ArgumentException e)
            {
                Trace.WriteLine(e.StackTrace, System.Diagnostics.TraceEventType.Error.ToString());
            }
            catch (System.IO.PathTooLongException e)
            {
                Trace.WriteLine(e.StackTrace, System.Diagnostics.TraceEventType.Error.ToString());
            }
            catch (System.IO.DirectoryNotFoundException e)
            {
                Trace.WriteLine(e.StackTrace, System.Diagnostics.TraceEventType.Error.ToString());
            }
            catch (System.IO.FileNotFoundException e)
            {
                Trace.WriteLine(e.StackTrace, System.Diagnostics.TraceEventType.Error.ToString());
            }
            catch (System.IO.IOException e)
            {
                Trace.WriteLine(e.StackTrace, System.Diagnostics.TraceEventType.Error.ToString());
            }
            catch (System.UnauthorizedAccessException e)
            {
                Trace.WriteLine(e.StackTrace, System.Diagnostics.TraceEventType.Error.ToString());
            }
            catch (System.NotSupportedException e)
            {
                Trace.WriteLine(e.StackTrace, System.Diagnostics.TraceEventType.Error.ToString());
            }
            catch (System.Xml.XPath.XPathException e)
            {
                Trace.WriteLine(e.StackTrace, System.Diagnostics.TraceEventType.Error.ToString());
            }
            return null;
        }

        /// <summary>
        /// This function reads feature reference from its own setup.xml
        /// </summary>
        /// <param name="ReferenceXmlFileLocation">xml file location</param>
        /// <param name="ownerGuid">owner guid</param>
        /// <param name="FeatureName">feature name</param>
        /// <param name="FeatureDefaultDesc">default description of the feature</param>
        /// <param name="FeatureParent">parent feature name</param>
        /// <param name="sLocation">location of xml file</param>
        /// <param name="bDvd_Cd_Support">path possible in dvd_cd_support</param>
        /// <returns>feature node</returns>
        [System.Security.SecurityCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122 oNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private FeatureNode MakeFeatureReferenceEntry(string ReferenceXmlFileLocation, string ownerGuid, string FeatureName,
                                                      String FeatureDefaultDesc, string FeatureParent, String sLocation, bool bDvd_Cd_Support = false)
        {
            //this function parses for a particular feature from the product node and creates a featurenode type object
            //Return Values: feature node with the values in corresponding tag for a particular Feature
            FeatureNode nfeat = null;

            try
            {
                // A missing file returns null without recording anything.
                if (File.Exists(ReferenceXmlFileLocation) == true)
                {
                    System.Xml.XmlDocument refXmlDoc = new System.Xml.XmlDocument();
                    refXmlDoc.Load(ReferenceXmlFileLocation);
                    // mainproduct and its id attribute are required. The id is recorded as the
                    // owner of any product read from this file.
                    XmlAttributeCollection xMainProduct = refXmlDoc.SelectSingleNode("mainproduct").Attributes;
                    string refCompProdName = xMainProduct.GetNamedItem("id").Value;
                    string ProductGuid = null;
                    Trace.WriteLine(String.Format("Fetching feature information for {0} from {1}", FeatureName, ReferenceXmlFileLocation), TraceEventType.Information.ToString());
                    // We are passing ProductGuid here to retrieve owner guid of compononet before write at ARP entry
                    nfeat = GetFeatureReferenceInfo(refXmlDoc, ownerGuid, FeatureName, FeatureDefaultDesc, FeatureParent, ref ProductGuid, bDvd_Cd_Support);
                    // When GetFeatureReferenceInfo returned null, this access throws, and the
                    // catch below returns null for the whole reference. Features from
                    // DVD_CD_SUPPORT are disabled.
                    nfeat.IsEnabled = !bDvd_Cd_Support;
                    // For a normally located reference, the product is read once per guid, because
                    // ProductCodes holds each guid MakeMsi has built.
                    if (ProductGuid != null && bDvd_Cd_Support == false)
                    {
                        if (ProductCodes.Contains(ProductGuid) == false)
                        {
                            Trace.WriteLine(String.Format("Fetching product information for {0} from {1}", ProductGuid, ReferenceXmlFileLocation), TraceEventType.Information.ToString());
                            // sLocation is the folder part of the reference location, so the
                            // product's MSI path is prefixed with it.
                            GetProductReferenceInfo(refXmlDoc, ProductGuid, sLocation);
                            // The ARP file path and both owner entries are added only the first
                            // time the guid is seen here. A guid already in ComponentARPEnties
                            // adds nothing to the owner maps.
                            if (ComponentARPEnties.ContainsKey(ProductGuid) == false)
                            {
                                ComponentARPEnties.Add(ProductGuid, ReferenceXmlFileLocation);
                                if (ComponentMSIGuids.ContainsKey(ProductGuid) == false)
                                {
                                    ComponentMSIGuids.Add(ProductGuid, refCompProdName);
                                }
                                if (repairComponentMSIGuids.ContainsKey(ProductGuid) == false)
                                {
                                    repairComponentMSIGuids.Add(ProductGuid, refCompProdName);
                                }
                            }
                        }
                    }
                    // This need to be done only when we are get onl common feature one from CD/DVD
                    // Then will search for the product in its own setup, because the product having common feature
                    // can be in installed in the product owner end
                    else if (ProductGuid != null && bDvd_Cd_Support == true)
                    {
                        // For support-folder references, the upgrade ids are recorded once per
                        // lowercased location, so several features from one file add one entry.
                        if (LocationAndUnAvaiableUpgradeIdList.ContainsKey(sLocation.ToLower()) == false)
                        {
                            // Getting the upgradeid,Display Version and oldupgradeids for unavailable
                            // Because, if need to show the component product name in SMP is 
                            // forntend has to map this UpgradeId svith SMP
                            // for same we need to register it in Constructor
                            String Values = refXmlDoc.SelectSingleNode("mainproduct").Attributes.GetNamedItem("upgradeid").Value;
                            string DispValue = refXmlDoc.SelectSingleNode("mainproduct").Attributes.GetNamedItem("displayversion").Value;
                            string OldUpgValues = string.Empty;
                            // A second location with the same upgrade id makes this Add throw, and
                            // the catch then returns null for the feature.
                            UnAvaiableUpgradeIdAndDisplayVersionList.Add(Values, DispValue);
                            XmlNode oldValuesNode = refXmlDoc.SelectSingleNode("mainproduct").Attributes.GetNamedItem("oldupgradeids");
                            if (oldValuesNode != null)
                            {
                                OldUpgValues = oldValuesNode.Value;
                            }
                            // Example: upgradeid "{U1}" with oldupgradeids "{U0},{U2}" gives
                            // "{U1},{U0},{U2}".
                            if (!string.IsNullOrWhiteSpace(OldUpgValues))
                            {
                                Values += ",";
                                Values += OldUpgValues;
                            }
                            if (!string.IsNullOrWhiteSpace(Values))
                            {
                                LocationAndUnAvaiableUpgradeIdList.Add(sLocation.ToLower(), Values);
                            }
                        }
                        // Keyed in upper case, so "{abc}" and "{ABC}" count as one product. The
                        // first feature recorded for it is kept.
                        if (string.IsNullOrEmpty(ProductGuid) == false && !UnAvailableProductGuids.ContainsKey(ProductGuid.ToUpper()))
                        {
                            Trace.WriteLine("Feature " + nfeat.FeatureName + " with guid " + ProductGuid + " is added in UnAvailableProductGuids", TraceEventType.Information.ToString());
                            UnAvailableProductGuids.Add(ProductGuid.ToUpper(), nfeat);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a feature missing from the referenced file, is logged and
                // turned into null, which processingFeatureRef skips.
                Trace.WriteLine(String.Format("Unable to open Reference File {0}", (ReferenceXmlFileLocation)) + e.StackTrace, System.Diagnostics.TraceEventType.Warning.ToString());
                return null;
            }

            return nfeat;
        }
        /// <summary>
        /// This function reads the feature attribute.
        /// </summary> 
        /// <param name="featNode">Xml Node</param>
        /// <returns>feature node</returns>
        [System.Security.SecurityCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122 oNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private FeatureNode GetFeatureNode(System.Xml.XmlNode featNode, String productGuid = null, bool bDVD_CD_Support = false)
        {
            //this function reads the feature tag and will fill the featurenode type object with the corresponding values
            //Return Values: featurenode structure giving details about that particular Feature
            string name = null;
            string title = null;
            string prereq = null;
            string MSIGuid = null;
            string description = null;
            string parent = null;
            string configParent = null;
            string OwnerGuid = null;
            bool IsMultipleInstall = false;
            bool IsOverrideMultipleInstall = false;
            string DefaultDesc = null;
            String DisplayVersion = null;
            bool UseSiblingPath = true;
            bool IsIndependentComponent = false;
            bool enableIConModify = false;

            XmlAttributeCollection FeatAtts = featNode.Attributes;
            // GetXmlAttributes handles both feature forms. Named features give a name and a
            // description; id-based ones give an id, a guid and a default description.
            this.GetXmlAttributes(productGuid, ref name, ref title, ref prereq, ref MSIGuid, ref description, FeatAtts, ref DefaultDesc, bDVD_CD_Support);

            XmlNode tempAttNode = FeatAtts.GetNamedItem("parent");
            if (tempAttNode != null)
            {
                parent = tempAttNode.Value;
            }

            // Without configparent, the parent is used, so the two are equal unless the file sets
            // both.
            tempAttNode = FeatAtts.GetNamedItem("configparent");
            if (tempAttNode != null)
            {
                configParent = tempAttNode.Value;
            }
            else
            {
                configParent = parent;
            }


            tempAttNode = FeatAtts.GetNamedItem("displayversion");
            if (tempAttNode != null)
            {
                DisplayVersion = tempAttNode.Value;
                // Logged only when the attribute exists; otherwise DisplayVersion stays null.
                Trace.WriteLine("Got display version as " + DisplayVersion + " for feature " + name, TraceEventType.Information.ToString());
            }

            // Only "true", in any case, sets these flags. Any other value leaves the default of
            // false.
            tempAttNode = FeatAtts.GetNamedItem("IsMultipleInstall");
            if (tempAttNode != null && string.Compare(tempAttNode.Value.ToLower(), "true", StringComparison.OrdinalIgnoreCase) == 0)
            {
                IsMultipleInstall = true;
            }

            tempAttNode = FeatAtts.GetNamedItem("IsOverrideMultipleInstall");
            if (tempAttNode != null && string.Compare(tempAttNode.Value.ToLower(), "true", StringComparison.OrdinalIgnoreCase) == 0)
            {
                IsOverrideMultipleInstall = true;
            }

            // UseSiblingPath defaults to true, and only "false", in any case, clears it.
            tempAttNode = FeatAtts.GetNamedItem("UseSiblingPath");
            if (tempAttNode != null && string.Compare(tempAttNode.Value.ToLower(), "false", StringComparison.OrdinalIgnoreCase) == 0)
            {
                UseSiblingPath = false;
            }

            tempAttNode = FeatAtts.GetNamedItem("independentcomponent");
            if (tempAttNode != null && string.Compare(tempAttNode.Value.ToLower(), "true", StringComparison.OrdinalIgnoreCase) == 0)
            {
                IsIndependentComponent = true;
            }

            string displaytitle = string.Empty;
            XmlNode tempDisplayTitleValue = FeatAtts.GetNamedItem("displaytitle");
            if (tempDisplayTitleValue != null)
            {
                displaytitle = tempDisplayTitleValue.Value;
            }


            FeatureNode retNode = null;
            // IsIndependentComponent is the last argument. The null before it is passed the same
            // way as for quick pick nodes.
            retNode = new FeatureNode(name, parent, prereq, MSIGuid, description, configParent,
                                      IsMultipleInstall, IsOverrideMultipleInstall, UseSiblingPath, null,
                                      IsIndependentComponent);
            // An empty title keeps whatever the constructor set.
            if (string.IsNullOrEmpty(title) == false)
            {
                retNode.FeatureTitle = title;
            }

            // Set only for id-based features, where GetXmlAttributes read defaultdesc.
            if (string.IsNullOrEmpty(DefaultDesc) == false)
            {
                retNode.FeatureDefaultDesc = DefaultDesc;
            }

            // An empty displaytitle keeps the constructor's value.
            if (!string.IsNullOrEmpty(displaytitle))
            {
                retNode.displaytitle = displaytitle;
            }

            // Assigned even when null.
            retNode.DisplayVersion = DisplayVersion;
            // Checking allowfor for this feature
            this.CheckFeatureAllowFor(FeatAtts, retNode);
            // Get the preinstall features, This is for boot loader feature of the x64
            XmlNode preInstall = FeatAtts.GetNamedItem("preinstallfeatures");
            if (preInstall != null)
            {
                // Stored as the raw attribute text.
                retNode.preinstallfeatures = preInstall.Value;
            }


            XmlNode myUpgradeId = FeatAtts.GetNamedItem("upgradeid");
            if (myUpgradeId != null)
            {
                // Left at the constructor's value when the attribute is absent.
                retNode.UpgradeId = myUpgradeId.Value;
            }

            XmlNode enableIConInModify = FeatAtts.GetNamedItem("enableiconmodify");
            // Only "true" in any case switches enableIConModify on; a missing attribute gives
            // false.
            if (enableIConInModify != null && string.Compare(enableIConInModify.Value.ToLower(), "true", StringComparison.OrdinalIgnoreCase) == 0)
            {
                enableIConModify = true;
            }
            retNode.enableIConModify = enableIConModify;

            bool overridedefaultdesc = false;
            XmlNode overridetodefaultdesc = FeatAtts.GetNamedItem("overridetodefaultdesc");
            string displayValue = string.Empty;
            // Only "true" in any case sets overridetodefaultdesc; a missing attribute gives false.
            if (overridetodefaultdesc != null && string.Compare(overridetodefaultdesc.Value.ToLower(), "true", StringComparison.OrdinalIgnoreCase) == 0)
            {
                overridedefaultdesc = true;
            }
            retNode.overridetodefaultdesc = overridedefaultdesc;

            // We get the disableindisallowprereq here
            // This flag is related to disallowfor and allowonlyfor attribute of the feature node
            // When this one is set, feature dialog box should not check for disablefor or allowonlyfor condition, in spite of this, 
            // MSI Installer has the feature info and will use while setting permission for component attributed to this feature.
            // Feature using this will have both disalloeonlyfor and this feature set in Setup.xml and will have respective Prerequsites.ini section

            XmlNode disableindisallowprereq = FeatAtts.GetNamedItem("disableindisallowprereq");
            // Only "true" in any case makes disableinDisallowPrereq true; a missing attribute
            // leaves it false.
            string displayValue1 = null;
            bool IsValidPrereq = false;
            if (disableindisallowprereq != null)
            {
                displayValue1 = disableindisallowprereq.Value;
                Trace.WriteLine("Got disable option  for feature " + retNode.FeatureName + " as " + displayValue1, System.Diagnostics.TraceEventType.Information.ToString());
                if (string.Compare(displayValue1.ToLower(), "true", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    IsValidPrereq = true;
                }
            }
            retNode.disableinDisallowPrereq = IsValidPrereq;
            return retNode;
        }

        /// <summary>
        /// Get all the xml Attributes for Feature
        /// </summary>
        /// <param name="productGuid">product guid</param>
        /// <param name="fname">feature name</param>
        /// <param name="ftitle">feature title</param>
        /// <param name="prereq">prereq based on which this feature is going to habe allow or disallow attribute</param>
        /// <param name="MSIGuid">product guid with which msi file is associated</param>
        /// <param name="description">description of the feature</param>
        /// <param name="FeatAtts">xml attributes</param>
        /// <param name="defaultdesc">default description of the feature</param>
        /// <param name="bDVD_CD_Support">mentions if feature is from external folder</param>
        private void GetXmlAttributes(string productGuid, ref string fname, ref string ftitle, ref string prereq,
                                      ref string MSIGuid, ref string description, XmlAttributeCollection FeatAtts,
                                      ref string defaultdesc, bool bDVD_CD_Support = false)
        {
            //This function reads in the attributes of a node in feature tag 
            //Inputs: feature node, and the featurenode structure object which has to be populated
            //Return Values: void
            XmlNode tempAttNode = FeatAtts.GetNamedItem("prereq");
            // An absent prereq gives an empty string, not null.
            if (tempAttNode != null)
            {
                prereq = tempAttNode.Value;
            }
            else
            {
                prereq = "";
            }

            // Whether name exists decides which of the two forms below is read.
            tempAttNode = FeatAtts.GetNamedItem("name");
            if (tempAttNode != null)
            {
                fname = tempAttNode.Value;
            }

            //If the feature has msiproductguid attribute...
            // Otherways we get this only from the productsection
            // We do not have to write by using regsvr32 the dll or ocx file comming from 
            // other instance, thus will check for the tag name is name of msi as ReferenceXmlFile
            // In the ReferenceXmlFile name and tag name of tne feature  must be sane
            if (tempAttNode == null)
            {
                // A feature without a name is id-based. Its id becomes the name and its guid the
                // MSI guid, and both of those attributes must be present.
                tempAttNode = FeatAtts.GetNamedItem("defaultdesc");
                if (tempAttNode != null)
                {
                    // defaultdesc supplies both the title and the default description.
                    ftitle = tempAttNode.Value;
                    defaultdesc = tempAttNode.Value;
                }
                XmlNode MsiProductTitle = FeatAtts.GetNamedItem("title");
                // The title attribute replaces the title only for DVD_CD_SUPPORT features.
                if (MsiProductTitle != null && bDVD_CD_Support == true)
                {
                    ftitle = MsiProductTitle.Value;
                }
                fname = FeatAtts.GetNamedItem("id").Value;
                MSIGuid = FeatAtts.GetNamedItem("guid").Value;
                // The MSI guid is recorded only for features not taken from DVD_CD_SUPPORT, and
                // only when a product guid was given. MakeFeaturesList passes the main product id
                // for inline features.
                if (ComponentMSIGuids.ContainsKey(MSIGuid) == false && bDVD_CD_Support == false)
                {
                    if (string.IsNullOrEmpty(productGuid) == false)
                    {
                        ComponentMSIGuids.Add(MSIGuid, productGuid);
                    }
                    // Nested inside the ComponentMSIGuids check, so a guid already known there is
                    // not added here either.
                    if (repairComponentMSIGuids.ContainsKey(MSIGuid) == false && string.IsNullOrEmpty(productGuid) == false)
                    {
                        repairComponentMSIGuids.Add(MSIGuid, productGuid);
                    }
                }
            }
            else
            {
                // description is read only for named features.
                tempAttNode = FeatAtts.GetNamedItem("description");
                if (tempAttNode != null)
                {
                    description = tempAttNode.Value;
                }
            }
        }

        /// <summary>
        /// Read feature allow states.
        /// </summary>
        /// <param name="FeatAtts">attribute</param>
        /// <param name="nf">feature node</param>
        [System.Security.SecurityCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122 oNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private void CheckFeatureAllowFor(System.Xml.XmlAttributeCollection FeatAtts, FeatureNode nf)
        {
            //This function reads in the allow for data for each feature tag 
            //Inputs: featurenode structure, feature name and featureatts which has the allow for value
            //Return Values: void

            string disallowFor = null;
            // Each of the three attributes is tested independently and each can add
            // DisallowedPrereq. Unlike the quick pick check, no minimum-requirement or
            // future-install results are consulted.
            XmlNode tempAttNode = FeatAtts.GetNamedItem("disallowfor");
            if (tempAttNode != null)
            {
                // Each attribute builds its own CheckPrereqIniFile from the setup folder and the
                // modify flag.
                CheckPrereqIniFile iniFile = new CheckPrereqIniFile(ActualInstallFolder, this.bModifyMode);
                // A negative result from CheckSection leaves the feature untouched for that
                // attribute.
                if (iniFile.CheckSection(tempAttNode.Value) >= 0)
                {
                    if (iniFile.MeetsAnyPrereq)
                    {
                        // The reason is picked up only when a disallow actually happens.
                        tempAttNode = FeatAtts.GetNamedItem("disallowreason");
                        if (tempAttNode != null)
                        {
                            disallowFor = tempAttNode.Value;
                        }
                        nf.AddFeatureState(FeatureNode.FeatureStates.DisallowedPrereq);
                    }
                }
            }

            tempAttNode = FeatAtts.GetNamedItem("allowonlyfor");
            if (tempAttNode != null)
            {
                CheckPrereqIniFile iniFile = new CheckPrereqIniFile(ActualInstallFolder, this.bModifyMode);
                // Disallowed when the section is found and none of its prerequisites is met.
                if (iniFile.CheckSection(tempAttNode.Value) >= 0 && !iniFile.MeetsAnyPrereq)
                {
                    tempAttNode = FeatAtts.GetNamedItem("disallowreason");
                    if (tempAttNode != null)
                    {
                        disallowFor = tempAttNode.Value;
                    }
                    nf.AddFeatureState(FeatureNode.FeatureStates.DisallowedPrereq);
                }
            }

            tempAttNode = FeatAtts.GetNamedItem("allowonlyforall");
            if (tempAttNode != null)
            {
                CheckPrereqIniFile iniFile = new CheckPrereqIniFile(ActualInstallFolder, this.bModifyMode);
                // Disallowed when any single prerequisite is not met. This case records no reason
                // of its own.
                if (iniFile.CheckSection(tempAttNode.Value) >= 0 && !iniFile.MeetsAllPrereq)
                {
                    nf.AddFeatureState(FeatureNode.FeatureStates.DisallowedPrereq);
                }
            }

            // The existing reason is left alone when none was picked up here. When both
            // disallowfor and allowonlyfor fire, the same attribute is read twice.
            if (disallowFor != null)
            {
                nf.FeatureDisallowReason = disallowFor;
            }
        }

        /// <summary>
        /// This function will process the feature group reference
        /// </summary>
        /// <param name="FeatureNodes">node list of features</param>
        [System.Security.SecurityCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122 oNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private void MakeFeaturesList(System.Xml.XmlNodeList FeatureNodes, String productGuid = null)
        {
            //this function reads the feature node and will fill the featurenode type object with the corresponding values
            //this also reads all the featurerefs to get the feature info for a particular feature.
            // Return Values: list of featurenode structure containing all the feature detail for all the features defined in the setup.xml

            foreach (System.Xml.XmlNode featNode in FeatureNodes)
            {
                // Inline features get the main product id, so their MSI guids are recorded against
                // it.
                if (featNode.Name.ToLower() == "feature")
                {
                    FeatureNode f = this.GetFeatureNode(featNode, productGuid);
                    // Added straight to the shared collection in document order.
                    Feats.AddFeature(f);
                }

                // Both productref and feature group work in same way
                // The pattern is to find the winner based on the chooseby and have mimum IDL check that ID should be accepted and 
                // fulfill minROuIReq will be winner
                // If id is accepted but do not fullfill MInRoUIReq, then this reference is not going to be addedin Setup.xml, rest of the 
                // reference remain same as per the winner criteria
                // If for a section chooseby is "id", heach of ider will have as many number of product and all those product are going to be 
                // added and no any other section is going to be checked which comes in that id
                else if (featNode.Name.ToLower() == "featuregroup")
                {
                    XmlNode refNode = null;
                    string sReferenceName = null;
                    Boolean bSectionFound = false;
                    // Picks the group child whose chooseby wins, with its id as the reference
                    // name.
                    refNode = GroupReturnRefNode(featNode, ref sReferenceName, ref bSectionFound);
                    //if reference has been defined for the feature group xml node then featureref tag is processed
                    //currently only single featureref tag is taken from the featuregroup tag
                    if (refNode != null)
                    {
                        // An inline feature chosen from a group is built without a product guid,
                        // so its MSI guid is not recorded.
                        if (refNode.Name.ToLower() == "feature")
                        {
                            FeatureNode f = this.GetFeatureNode(refNode);
                            Feats.AddFeature(f);
                        }
                        else if (refNode.Name.ToLower() == "featureref")
                        {
                            // The winner's id replaces the featureref's own name attribute.
                            this.processingFeatureRef(refNode, sReferenceName);
                        }
                    }
                    else if (bSectionFound == false)// There is no ref mentioned 
                    {
                        // Used only when no winner was found and no map recognised any section.
                        // When a section was recognised but nothing won, the group adds nothing.
                        ProcessFeatureGroupWhenProductNotFound(featNode);

                    }

                }
                else if (featNode.Name.ToLower() == "featureref")
                {
                    // A bare featureref keeps its own name attribute.
                    this.processingFeatureRef(featNode, null);
                }
            }
        }

        /// <summary>
        /// Process the feature reference when root product is not found in the products section
        /// </summary>
        /// <param name="xf">featurefroup node</param>
        private void ProcessFeatureGroupWhenProductNotFound(System.Xml.XmlNode xf)
        {
            // feature group section has featureref nodes, each of which can be found from MSI, which is going to give ID
            // lets say we do not find the only ID available in the <Products> section, what is going to happend
            // In the <feature Group> section we do not expect all the featureref to be give same ID
            // Thus, we are going to process the first featureref with its ID value and ignore all other featureref nodes
            XmlNode currNode = null;
            string referenceValue = null;
            // Only the first child node is looked at, whatever its kind.
            foreach (System.Xml.XmlNode featRefNode in xf)
            {
                XmlNode IDAttribute = featRefNode.Attributes.GetNamedItem("id");
                if (IDAttribute != null)
                {
                    // The id stays null when the first child has none, and the featureref then
                    // keeps its own name.
                    referenceValue = IDAttribute.Value;
                }
                currNode = featRefNode;
                break;// it will quit from the fon loop     
            }
            if (currNode != null)
            {
                // If the first child is not a featureref, nothing is added.
                if (currNode.Name.ToLower() == "featureref")
                {
                    this.processingFeatureRef(currNode, referenceValue);
                }
            }

        }

        /// <summary>
        /// Do the feature reference processing stuff
        /// </summary>
        /// <param name="xf">feature reference node</param>
        /// <param name="FeatureRefName">feature reference name</param>
        private void processingFeatureRef(System.Xml.XmlNode xf, String FeatureRefName)
        {
            // Feature references are followed only for a core-software main product.
            // IsCoreSoftware must be present and not "no" in any case; otherwise the message below
            // is shown and the process exits.
            if (InstallState[StateConstants.ISCORESW] != null &&
                InstallState[StateConstants.ISCORESW].ToString().ToLower() != "no")
            {
                XmlAttributeCollection FeatAtts = xf.Attributes;
                string featurename = null;
                string featureParent = null;
                string slocation = null;
                string sOwnerGuid = null;
                string strDefaultDesc = null;
                string strPrereq = null;
                string strDisallowReason = null;
                bool IsMultipleInstall = false;
                bool IsOverrideMultipleInstall = false;
                string title = null;
                string File_Location = null;
                string IniFile_Location = null;
                bool IsIndependentComponent = false;
                bool UseSibilingPath = true;
                string displaytitle = string.Empty;
                // A non-null FeatureRefName from a group replaces the name attribute.
                GetXmlAttributesForFeatureRef(FeatureRefName, FeatAtts, out featurename, out featureParent, out slocation,
                                              out sOwnerGuid, out strDefaultDesc, out strPrereq, out strDisallowReason,
                                              out IsMultipleInstall, out IsOverrideMultipleInstall, out title,
                                              out IsIndependentComponent, out UseSibilingPath, out displaytitle);
                // Becomes true when the referenced file is taken from a support folder. The
                // feature is then disabled, and different maps are filled.
                bool bDvd_Cd_Support = false;
                if (Helper.DoingModify(this.InstallState) == true || Helper.DoingUnInstall(this.InstallState) == true)
                {
                    string ProductXmlLocation = ActualInstallFolder;
                    ProductXmlLocation = Path.GetDirectoryName(ProductXmlLocation);
                    // Example: ActualInstallFolder "C:\Cache\{M}" and ownerguid "{O}" give
                    // "C:\Cache\{O}".
                    File_Location = Path.Combine(ProductXmlLocation, sOwnerGuid);
                    string propGuid = InstallState[StateConstants.MAINPRODUCTGUID] as string;
                    // Checking this because might we get only MSI as Setup.xml is not present in the product owner end
                    // In this case, we get the component info from the External folder DVD_CD_Support
                    if (!File.Exists(Path.Combine(File_Location, "Setup.xml")) && !string.IsNullOrEmpty(propGuid))
                    {
                        IniFile_Location = GetXmlandINILocationDuringModify(slocation, ref File_Location, ref bDvd_Cd_Support, ProductXmlLocation, propGuid);
                    }
                    else
                    {

                        // Otherwise the owner's Setup.xml and its Prerequisites.ini are both taken
                        // from the owner's cached folder.
                        IniFile_Location = File_Location;
                        IniFile_Location = Path.Combine(IniFile_Location, "Prerequisites.ini");
                        File_Location = Path.Combine(File_Location, "Setup.xml");
                    }
                }
                else
                {
                    // For install, the location is relative to the setup folder.
                    File_Location = (Path.Combine(ActualInstallFolder, slocation));
                    // we do not get the compoent from the reference file send in dvd_cd_support
                    // Here in setup.exe the component should be found from ARP entry, from the internet 
                    // may be mapi URL or from the CD/DVD which will be detected by media detection code. while the setup is sent
                    // from a embedded CD/DVD ID requirement, we search for a answer file and will get the path of the component areadly embedded
                    IniFile_Location = Path.Combine(Path.GetDirectoryName(File_Location), "Prerequisites.ini");
                    // The ini path was taken from the primary location just above, so it stays
                    // there even when the file itself is then taken from DVD_CD_SUPPORT.
                    if (!File.Exists(File_Location))
                    {
                        File_Location = Path.Combine(Path.Combine(ActualInstallFolder, StateConstants.DVD_CD_SUPPORT), slocation);
                        bDvd_Cd_Support = true;
                    }
                }

                // GetFullPath resolves relative segments, so the existence checks and the ARP path
                // use a full path.
                File_Location = Path.GetFullPath(File_Location);
                // The folder part of the location, for example "Comp" from "Comp\Setup.xml",
                // becomes the MSI path prefix and the RelativePath.
                slocation = Path.GetDirectoryName(slocation);
                // This returns null when the file is missing, does not hold the feature or cannot
                // be read. In that case the reference is skipped.
                FeatureNode currFeat = this.MakeFeatureReferenceEntry(File_Location, sOwnerGuid, featurename, strDefaultDesc,
                                                                      featureParent, slocation, bDvd_Cd_Support);
                if (currFeat == null)
                {
                    Trace.WriteLine(String.Format("Feature reference {0} could not be read from {1}", featurename, File_Location), TraceEventType.Warning.ToString());
                    return;
                }
                // Prerequisite, ini path and relative path are set only when the reference has a
                // non-empty prereq.
                if (strPrereq != null && strPrereq != string.Empty)
                {
                    currFeat.Prerequisite = strPrereq;
                    currFeat.IniFilePath = IniFile_Location; // this is the restored location, may be from restoredfiles folder or may be form the same folder
                    currFeat.RelativePath = slocation; // this is the relative path
                }
                //if new allow for attributes are set, rewrite old values, and validate.
                if (FeatAtts.GetNamedItem("allowonlyfor") != null ||
                    FeatAtts.GetNamedItem("disallowfor") != null ||
                    FeatAtts.GetNamedItem("allowonlyforall") != null)
                {
                    // When the reference carries its own allow-for attributes, the states from the
                    // referenced file are cleared and checked again from the reference's
                    // attributes.
                    currFeat.RemoveFeatureState();
                    this.CheckFeatureAllowFor(FeatAtts, currFeat);
                    if (!string.IsNullOrEmpty(strDisallowReason))
                    {
                        // The reference's reason replaces the one CheckFeatureAllowFor may have
                        // set.
                        currFeat.FeatureDisallowReason = strDisallowReason;
                    }
                }
                // These four always come from the reference. When it lacks the attributes, the
                // defaults replace the referenced file's values.
                currFeat.IsMultipleInstall = IsMultipleInstall;
                currFeat.IsOverrideMultipleInstall = IsOverrideMultipleInstall;
                currFeat.UseSiblingPath = UseSibilingPath;
                currFeat.IsIndependentComponent = IsIndependentComponent;
                // The reference's title is used only for a feature from a support folder.
                if (title != null && bDvd_Cd_Support)
                {
                    currFeat.FeatureTitle = title;
                }
                // A non-empty displaytitle from the reference replaces the referenced file's
                // value.
                if (!string.IsNullOrEmpty(displaytitle))
                {
                    currFeat.displaytitle = displaytitle;
                }

                bool overridedefaultdesc = false;
                XmlNode overridetodefaultdesc = FeatAtts.GetNamedItem("overridetodefaultdesc");
                string displayValue = string.Empty;
                if (overridetodefaultdesc != null && string.Compare(overridetodefaultdesc.Value.ToLower(), "true", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    overridedefaultdesc = true;
                }
                // Always replaced; false when the reference lacks the attribute.
                currFeat.overridetodefaultdesc = overridedefaultdesc;

                // Getting the Display Version
                XmlNode displayversion = FeatAtts.GetNamedItem("displayversion");
                string displayVersionValue = null;
                if (displayversion != null)
                {
                    displayVersionValue = displayversion.Value;
                }
                // Set only when non-empty, so otherwise the referenced file's own display version
                // stays.
                if (!string.IsNullOrEmpty(displayVersionValue))
                {
                    Trace.WriteLine("Got display version  for feature " + currFeat.FeatureName + " as " + displayVersionValue, TraceEventType.Information.ToString());
                    currFeat.DisplayVersion = displayVersionValue;
                }

                // Getting the upgradeid
                XmlNode upgradeids = FeatAtts.GetNamedItem("upgradeid");
                string upgradeidsValue = null;
                if (upgradeids != null)
                {
                    upgradeidsValue = upgradeids.Value;
                }
                // Same rule as the display version: an empty or missing upgradeid keeps the
                // referenced file's value.
                if (!string.IsNullOrEmpty(upgradeidsValue))
                {
                    Trace.WriteLine("Got upgrade id  for feature " + currFeat.FeatureName + " as " + upgradeidsValue, TraceEventType.Information.ToString());
                    currFeat.UpgradeId = upgradeidsValue;
                }

                // We get the disableindisallowprereq here
                // This flag is related to disallowfor and allowonlyfor attribute of the feature node
                // When this one is set, feature dialog box should not check for disablefor or allowonlyfor condition, in spite of this, 
                // MSI Installer has the feature info and will use while setting permission for component attributed to this feature.
                // Feature using this will have both disalloeonlyfor and this feature set in Setup.xml and will have respective Prerequsites.ini section

                XmlNode disableindisallowprereq = FeatAtts.GetNamedItem("disableindisallowprereq");
                string myIndisallowprereq = null;
                bool IsValidPrereq = false;
                if (disableindisallowprereq != null)
                {
                    myIndisallowprereq = disableindisallowprereq.Value;
                    Trace.WriteLine("Got disable option  for feature " + currFeat.FeatureName + " as " + myIndisallowprereq, System.Diagnostics.TraceEventType.Information.ToString());
                    if (string.Compare(myIndisallowprereq.ToLower(), "true", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        IsValidPrereq = true;
                    }
                }
                // Always overwritten, so a reference without the attribute clears a true value
                // read from the referenced file.
                currFeat.disableinDisallowPrereq = IsValidPrereq;

                // Added after all overrides, so Feats holds the final values.
                Feats.AddFeature(currFeat);
            }
            else
            {
                LocalizedStrings Myls = InstallState[StateConstants.LOCALIZECLASS] as LocalizedStrings;
                // The text comes from the static support object first, and from the state's
                // LocalizedStrings only when that is empty.
                string sMyMessage = support.GetLocalizedString("NotCoreSoftwareProduct");
                string sMyText = support.GetLocalizedString("SIFramework");
                if (string.IsNullOrEmpty(sMyMessage))
                {
                    sMyMessage = Myls.GetLocalizedTextFor("NotCoreSoftwareProduct");
                }

                if (string.IsNullOrEmpty(sMyText))
                {
                    sMyText = Myls.GetLocalizedTextFor("SIFramework");
                }
                ViewModels.DisplayMessageBox.Show(sMyMessage, sMyText, ViewModels.DisplayMessageBoxButton.OK);
                // Exit code 0 ends the whole process at once; nothing after this runs.
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// Chooses the file and ini locations for a reference whose owner Setup.xml is missing. It
        /// returns the ini path and updates the file path and support flag through the ref
        /// parameters.
        /// </summary>
        private string GetXmlandINILocationDuringModify(string slocation, ref string xmlFileLocation, ref bool bDvd_Cd_Support, string MasterXmlFileLocation, string MainProductGuid)
        {

            string returnString;
            // Only modify tries the alternate media; uninstall goes straight to the support
            // folder.
            if (Helper.DoingModify(InstallState))
            {
                // The ARP lookup runs only while the static path is blank, so later references
                // reuse the first result.
                if (string.IsNullOrWhiteSpace(sAlternateMediaPath))
                {
                    Trace.WriteLine("sAlternateMediaPath is empty so getting the altername media path from registry", TraceEventType.Information.ToString());
                    // Reads ALTERNATE_INSTALL_MEDIA_PATH from the main product's ARP entry.
                    string buildPath = ArpEntries.GetInstallFolder(MainProductGuid, StateConstants.ALTERNATE_INSTALL_MEDIA_PATH);
                    if (!string.IsNullOrWhiteSpace(buildPath))
                    {
                        sAlternateMediaPath = buildPath;
                        // Also placed in the state under the same constant.
                        InstallState[StateConstants.ALTERNATE_INSTALL_MEDIA_PATH] = sAlternateMediaPath;
                        Trace.WriteLine("sAlternateMediaPath media path is " + sAlternateMediaPath, TraceEventType.Information.ToString());
                    }
                    else
                    {
                        Trace.WriteLine("sAlternateMediaPath media path is empty", TraceEventType.Information.ToString());
                    }
                }
                string alternatePath = Path.Combine(sAlternateMediaPath, slocation);
                if (!string.IsNullOrWhiteSpace(alternatePath) && File.Exists(alternatePath))
                {
                    // A file found on the alternate media leaves the support flag false, so the
                    // feature stays enabled and its product is read normally.
                    xmlFileLocation = alternatePath;
                    returnString = Path.Combine(Path.GetDirectoryName(xmlFileLocation), "Prerequisites.ini");
                }
                else
                {
                    returnString = SetXmlAndIniFileLocationsToSopportFolder(slocation, ref xmlFileLocation, ref bDvd_Cd_Support, MasterXmlFileLocation, MainProductGuid);
                }
               
            }
            else
            {
                 returnString = SetXmlAndIniFileLocationsToSopportFolder(slocation, ref xmlFileLocation, ref bDvd_Cd_Support, MasterXmlFileLocation, MainProductGuid);
            }
            // While doing the any operation in the external existing compoent, this flag is expected to be set, 
            // but will be set only when we found comonent from the external common DVD CD_Support
            // This need to be for the modify case in the product owner end.
            string component = string.Empty;
            if (InstallState[StateConstants.COMPONENTPRODUCTGUID] != null)
            {
                component = InstallState[StateConstants.COMPONENTPRODUCTGUID].ToString();
            }
            // The maintenance read-MSI details are written when no component guid is known. They
            // are also written when the component is the main product itself, the file was not
            // taken from a support folder, and an alternate media path exists.
            if (string.IsNullOrEmpty(component) || ((component == InstallState[StateConstants.MAINPRODUCTGUID].ToString()) && (bDvd_Cd_Support == false) && (!string.IsNullOrEmpty(sAlternateMediaPath))))
            {
                Trace.WriteLine("Setting Registry entry for read msi in maintenance mode", TraceEventType.Information.ToString());
                ArpEntries myarpentries = new ArpEntries(InstallState);
                myarpentries.SetReadMSIInMaintModeDetails(MainProductGuid);
            }
            // Carries the ini path chosen by the branch above.
            return returnString;
        }

        private static string SetXmlAndIniFileLocationsToSopportFolder(string slocation, ref string xmlFileLocation, ref bool bDvd_Cd_Support, string MasterXmlFileLocation, string MainProductGuid)
        {
            string returnString;
            // Example: "C:\Cache", "{M}" and "Comp\Setup.xml" give "C:\Cache\{M}\" +
            // DVD_CD_SUPPORT + "\Comp\Setup.xml", with Prerequisites.ini in the same folder.
            xmlFileLocation = Path.Combine(MasterXmlFileLocation, MainProductGuid);
            xmlFileLocation = Path.Combine(xmlFileLocation, StateConstants.DVD_CD_SUPPORT);
            xmlFileLocation = Path.Combine(xmlFileLocation, slocation);
            string temp1 = Path.GetDirectoryName(xmlFileLocation);
            // GetDirectoryName returns null only for a root path. An empty ini path is then
            // returned and the flag is left unchanged.
            if (temp1 != null)
            {
                returnString = Path.Combine(temp1, "Prerequisites.ini");
                bDvd_Cd_Support = true;
            }
            else
            {
                return string.Empty;
            }
            return returnString;
        }

        /// <summary>
        /// Get all the xml Attributes for Feature reference
        /// </summary>
        /// <param name="FeatureRefName">name of the feature</param>
        /// <param name="FeatAtts">xml attribute collection</param>
        /// <param name="featurename">name of the feature</param>
        /// <param name="featureParent">parent name of the feature</param>
        /// <param name="slocation">location of setup.xml</param>
        /// <param name="sOwnerGuid">guid of the product</param>
        /// <param name="strDefaultDesc">default description of the feature</param>
        /// <param name="strPrereq">prerequisite attribute of the feature</param>
        /// <param name="strDisallowReason">attribute to get disalloeonlyfor or alloeonlyfor attribute</param>
        /// <param name="IsMultipleInstall">is this feature multiple instalation</param>
        /// <param name="IsOverrideMultipleInstall">override multiple install property of the feature in setup.xml</param>
        /// <param name="title">feature title as mentioned in setup.xml</param>
        /// <param name="IsIndependentComponent">This feature will be included in patching only if it has some feature reference or the feature is independent component in other setup.xml</param>
        /// <param name="useSibilingPath">use sibiling path or not</param>
        /// <param name="displaytitle">title of the feature while displaying</param>
        private static void GetXmlAttributesForFeatureRef(string FeatureRefName, XmlAttributeCollection FeatAtts,
                                                          out string featurename, out string featureParent, out string slocation,
                                                          out string sOwnerGuid, out string strDefaultDesc, out string strPrereq,
                                                          out string strDisallowReason, out bool IsMultipleInstall,
                                                          out bool IsOverrideMultipleInstall, out string title,
                                                          out bool IsIndependentComponent, out bool useSibilingPath, out string displaytitle)
        {
            //This function will read the xml attributes for a particular featureref node
            //Inputs: xml attributes, featurereference name, and output variables for locations name ownerguid parent name of the feature
            //        and the variable to check whether feature is of msi multiple install type or not
            //Output Values: void

            XmlNode tempAttNode = FeatAtts.GetNamedItem("name");
            // Every out parameter is given a value before the method returns, as the language
            // requires; a missing attribute gives null or the default.
            featurename = null;
            if (tempAttNode != null)
            {
                featurename = tempAttNode.Value;
            }
            // A group winner's id takes precedence over the name attribute.
            if (FeatureRefName != null)
            {
                featurename = FeatureRefName;
            }

            tempAttNode = FeatAtts.GetNamedItem("parent");
            featureParent = null;
            if (tempAttNode != null)
            {
                featureParent = tempAttNode.Value;
            }

            tempAttNode = FeatAtts.GetNamedItem("location");
            slocation = null;
            if (tempAttNode != null)
            {
                slocation = tempAttNode.Value;
            }

            tempAttNode = FeatAtts.GetNamedItem("ownerguid");
            sOwnerGuid = null;
            if (tempAttNode != null)
            {
                sOwnerGuid = tempAttNode.Value;
            }

            tempAttNode = FeatAtts.GetNamedItem("defaultdesc");
            strDefaultDesc = null;
            if (tempAttNode != null)
            {
                strDefaultDesc = tempAttNode.Value;
            }

            tempAttNode = FeatAtts.GetNamedItem("prereq");
            strPrereq = null;
            if (tempAttNode != null)
            {
                strPrereq = tempAttNode.Value;
            }

            tempAttNode = FeatAtts.GetNamedItem("disallowreason");
            strDisallowReason = null;
            if (tempAttNode != null)
            {
                strDisallowReason = tempAttNode.Value;
            }

            tempAttNode = FeatAtts.GetNamedItem("UseSiblingPath");
            // Defaults to true; only "false", in any case, clears it.
            useSibilingPath = true;
            if (tempAttNode != null && string.Compare(tempAttNode.Value.ToLower(), "false", StringComparison.OrdinalIgnoreCase) == 0)
            {
                useSibilingPath = false;
            }

            tempAttNode = FeatAtts.GetNamedItem("IsMultipleInstall");
            // Only "true" in any case sets it. Any other value, or a missing attribute, leaves
            // false.
            IsMultipleInstall = false;
            if (tempAttNode != null)
            {
                if (string.Compare(tempAttNode.Value.ToLower(), "true", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    IsMultipleInstall = true;
                }
                else if (string.CompareOrdinal(tempAttNode.Value.ToLower(), "false") == 0)
                {
                    IsMultipleInstall = false;
                }
            }

            tempAttNode = FeatAtts.GetNamedItem("IsOverrideMultipleInstall");
            IsOverrideMultipleInstall = false;
            if (tempAttNode != null)
            {
                if (string.Compare(tempAttNode.Value.ToLower(), "true", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    IsOverrideMultipleInstall = true;
                }
                else if (string.Compare(tempAttNode.Value.ToLower(), "false", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    IsOverrideMultipleInstall = false;
                }
            }

            tempAttNode = FeatAtts.GetNamedItem("independentcomponent");
            IsIndependentComponent = false;
            // Only "true" in any case marks the feature as an independent component.
            if (tempAttNode != null && string.Compare(tempAttNode.Value.ToLower(), "true", StringComparison.OrdinalIgnoreCase) == 0)
            {
                IsIndependentComponent = true;
            }

            tempAttNode = FeatAtts.GetNamedItem("title");
            title = null;
            if (tempAttNode != null)
            {
                title = tempAttNode.Value;
            }

            tempAttNode = FeatAtts.GetNamedItem("displaytitle");
            // An absent displaytitle gives null, replacing the empty string the caller started
            // with.
            displaytitle = null;
            if (tempAttNode != null)
            {
                displaytitle = tempAttNode.Value;
            }
        }

        /// <summary>
        /// This function read language details from the xml file
        /// </summary>
        /// <param name="LanguageNodes">list of xml nodes</param>
        /// <param name="sProdGuid">product guid</param>
        /// <param name="sProdName">product name</param>
        private void MakeLanguageList(XmlNodeList LanguageNodes, string sProdGuid, string sProdName)
        {
            //this function reads the Language node from the xml file, populates Language dictionary
            SortedDictionary<string, String> localizedLanguages = null;
            // Both dictionaries are created only on the first language node, so a section without
            // languages leaves them null.
            SortedDictionary<string, String> RelativePathDict = null;
            // Language name to owner guid, for this section only.
            SortedDictionary<string, string> OwnerGuidAndLanguageDict = new SortedDictionary<string, string>();
            // Language name to display name, passed into LocalizedLanguages.
            SortedDictionary<string, string> localizedLanguageToDisplayNameMap = new SortedDictionary<string, string>();

            foreach (XmlNode MyLanguageNode in LanguageNodes)
            {
                // Only elements named language in any case are read; comments and other nodes are
                // skipped.
                if (MyLanguageNode.Name.ToLower() == "language")
                {
                    //Accessing all the attributes within a language node
                    XmlAttributeCollection LanAtts = MyLanguageNode.Attributes;
                    // Name and Comment are matched with case by GetNamedItem, so lowercase
                    // spellings are not read.
                    XmlNode tempLanAtt = LanAtts.GetNamedItem("Name");
                    string sLanguageName = null;
                    if (tempLanAtt != null)
                    {
                        sLanguageName = tempLanAtt.Value;
                    }
                    tempLanAtt = LanAtts.GetNamedItem("Comment");
                    string sComment = null;
                    if (tempLanAtt != null)
                    {
                        sComment = tempLanAtt.Value;
                    }
                    tempLanAtt = LanAtts.GetNamedItem("location");
                    string sLocation = null;
                    if (tempLanAtt != null)
                    {
                        sLocation = tempLanAtt.Value;
                    }
                    string ownerGuid = string.Empty;
                    // The owner guid attribute name is taken from StateConstants.OWNERGUID.
                    XmlNode tempLanAtt1 = LanAtts.GetNamedItem(StateConstants.OWNERGUID);
                    if (tempLanAtt1 != null)
                    {
                        ownerGuid = tempLanAtt1.Value;
                    }

                    if (localizedLanguages == null)
                    {
                        localizedLanguages = new SortedDictionary<string, string>();
                    }

                    if (RelativePathDict == null)
                    {
                        RelativePathDict = new SortedDictionary<string, string>();
                    }

                    // Add throws on a repeated language name, and that exception leaves the
                    // constructor.
                    localizedLanguages.Add(sLanguageName, sComment);
                    RelativePathDict.Add(sLanguageName, sLocation);

                    //Reading Language name to show  in UI for maintaining Localized-SMP.
                    string languageDisplayName = null;
                    tempLanAtt1 = LanAtts.GetNamedItem(StateConstants.LANGUAGE_DISPLAYNAME);
                    if (tempLanAtt1 != null)
                    {
                        languageDisplayName = tempLanAtt1.Value;
                    }
                    //
                    //Mapping language Name to State-Constant[LANGUAGE_DISPLAYNAME] for check sum.
                    if (!string.IsNullOrWhiteSpace(sLanguageName) && !string.IsNullOrWhiteSpace(languageDisplayName))
                    {
                        // Both values must be non-blank, and the first display name for a language
                        // is kept.
                        if (!localizedLanguageToDisplayNameMap.ContainsKey(sLanguageName))
                            localizedLanguageToDisplayNameMap.Add(sLanguageName, languageDisplayName);
                    }
                    //
                    //Mapping language to corresponding product's owner guid via State-Constant[LANGUAGE_DISPLAYNAME] 
                    //for getting ARP version during modify.
                    if (!string.IsNullOrWhiteSpace(sLanguageName) && !string.IsNullOrWhiteSpace(ownerGuid) && !OwnerGuidAndLanguageDict.ContainsKey(sLanguageName))
                    {
                        // Only non-blank pairs are kept, with the first owner guid per language.
                        OwnerGuidAndLanguageDict.Add(sLanguageName, ownerGuid);
                    }
                    //
                }
            }

            if (localizedLanguages != null && RelativePathDict != null)
            {
                if (LocalizedLangs == null)
                {
                    LocalizedLangs = new SortedDictionary<string, LocalizedLanguages>();
                }
                // One entry per product name. A second section with the same ProductName makes Add
                // throw.
                LocalizedLangs.Add(sProdName, new LocalizedLanguages(sProdGuid, RelativePathDict, localizedLanguages, localizedLanguageToDisplayNameMap));
            }

            if (OwnerGuidAndLanguageDict.Count > 0)
            {
                if (LocalizedProdGuidVsLanguagesDict == null)
                {
                    LocalizedProdGuidVsLanguagesDict = new SortedDictionary<string, SortedDictionary<string, string>>();
                }

                // A guid without a leading brace is wrapped; for example, "ABC" becomes "{ABC}",
                // so keys match the braced form.
                if (sProdGuid.StartsWith("{", StringComparison.OrdinalIgnoreCase) == false)
                {
                    sProdGuid = "{" + sProdGuid + "}";
                }

                if (LocalizedProdGuidVsLanguagesDict.ContainsKey(sProdGuid) == false)
                {
                    // The first map stored for a product guid is kept.
                    LocalizedProdGuidVsLanguagesDict.Add(sProdGuid, OwnerGuidAndLanguageDict);
                }
            }
        }

        /// <summary>
        /// This function is used to read the minguiresponsefile node.
        /// </summary>
        /// <param name="minguiResponsefileValue">xml node list of mingui response file</param>
        /// <returns>collection of response file</returns>
        private Dictionary<String, String> ReadMinGuiResponseFileValue(System.Xml.XmlNodeList minguiResponsefileValue)
        {
            if (minguiResponsefileValue == null)
            {
                // Rejects a null list before anything is read.
                throw new ArgumentNullException("minguiResponsefileValue");
            }
            //this method reads the attributes with the minguiresponsefilevalue tag.
            Dictionary<string, string> xresponse = new Dictionary<string, string>();
            foreach (System.Xml.XmlNode minguiresponse in minguiResponsefileValue)
            {
                string minguiresponsename = null;
                string minguiresponsevalue = null;
                // Only minguiresponsefilevalue elements are read. A repeated name makes Add throw.
                if (minguiresponse.Name.ToLower() == "minguiresponsefilevalue")
                {
                    //reading the attributes - currently the name and the value subtags are going to be read here
                    XmlAttributeCollection minguivaluesAtts = minguiresponse.Attributes;
                    if (minguivaluesAtts != null)
                    {
                        XmlNode tempAtt = minguivaluesAtts.GetNamedItem("name");
                        if (tempAtt != null)
                        {
                            minguiresponsename = tempAtt.Value;
                        }
                        tempAtt = minguivaluesAtts.GetNamedItem("value");
                        if (tempAtt != null)
                        {
                            minguiresponsevalue = tempAtt.Value;
                        }
                    }
                    // A node without name or value still adds an entry with null in its place.
                    xresponse.Add(minguiresponsename, minguiresponsevalue);
                }
            }
            return xresponse;
        }

        /// <summary>
        /// This function is used to read the preinstallfeatures node.
        /// </summary>
        /// <param name="preInstallFeatureNodeList">xml node list of pre install features</param>
        /// <returns>list of preinstall feature node</returns>
        private List<PreInstallFeatureNode> MakePreInstallFeaturesList(System.Xml.XmlNodeList preInstallFeatureNodeList)
        {
            if (preInstallFeatureNodeList == null)
            {
                // Rejects a null list before anything is read.
                throw new ArgumentNullException("preInstallFeatureNodeList");
            }
            List<PreInstallFeatureNode> preInstallFeatureList = new List<PreInstallFeatureNode>();
            //this method reads the attributes within the prereqinstallfeature tag
            foreach (System.Xml.XmlNode preinst in preInstallFeatureNodeList)
            {
                string preinstallname = null;
                string featurelist = null;
                string DVD = null;
                string productid = null;
                // Only preinstallfeature elements count, matched in any case.
                if (preinst.Name.ToLower() == "preinstallfeature")
                {
                    //reading the attributes - name, featurelist, DVD and productid attributes
                    XmlAttributeCollection instlatts = preinst.Attributes;
                    if (instlatts != null)
                    {
                        XmlNode tempAtt = instlatts.GetNamedItem("name");
                        if (tempAtt != null)
                        {
                            preinstallname = tempAtt.Value;
                        }
                        tempAtt = instlatts.GetNamedItem("featurelist");
                        if (tempAtt != null)
                        {
                            featurelist = tempAtt.Value;
                        }
                        tempAtt = instlatts.GetNamedItem("DVD");
                        if (tempAtt != null)
                        {
                            DVD = tempAtt.Value;
                        }
                        tempAtt = instlatts.GetNamedItem("productid");
                        if (tempAtt != null)
                        {
                            productid = tempAtt.Value;
                        }
                        // Missing attributes reach the constructor as null.
                        PreInstallFeatureNode preFeature = new PreInstallFeatureNode(preinstallname, featurelist, DVD, productid);
                        // each instlfeature can have one child node or no childnode
                        foreach (System.Xml.XmlNode xmldvd in xdoc.SelectSingleNode("mainproduct/DVDS").ChildNodes)
                        {
                            if (xmldvd != null)
                            {
                                XmlNode instDVD = xmldvd.Attributes.GetNamedItem("name");
                                if (instDVD != null && instDVD.Value == DVD)
                                {
                                    preFeature.SetDVDInfo(xmldvd);
                                    break;
                                }
                            }
                        }
                        // Added whether or not a DVD matched.
                        preInstallFeatureList.Add(preFeature);
                    }
                }
            }
            return preInstallFeatureList;
        }
        #endregion

        #region "Block refering to new XML doc object"

        /// <summary>
        /// This is used for internal use only, and this is used to add the Setup.xml path where speific Toolkit media is present
        /// </summary>
        /// <param name="path">path where toolkit media is present</param>
        public void AddXmlPath(string path)
        {
            XmlNode xmainnode;
            // Each call appends one more xmlinstallfolder element under mainproduct, with the path
            // as its text. Only the document in memory changes.
            xmainnode = xdoc.SelectSingleNode("mainproduct");
            XmlElement pathNode = xdoc.CreateElement("xmlinstallfolder");
            pathNode.InnerText = path;
            xmainnode.AppendChild(pathNode);
        }
        #endregion

        #region "Block involved in processing new nodes in xml - Setup.xml"
        /// <summary>
        /// This function reads the defaultinstallloaction section
        /// </summary>
        private DefaultInstallLocationDetails ProcessInstallLocation(XmlNode xinstalllocation)
        {
            XmlAttributeCollection installLocationAtts = xinstalllocation.Attributes;
            DefaultInstallLocationDetails defInstLoc = new DefaultInstallLocationDetails();
            // With no attributes, the defaults of a fresh DefaultInstallLocationDetails are
            // returned.
            if (installLocationAtts == null)
            {
                return defInstLoc;
            }
            foreach (XmlAttribute xAtt in installLocationAtts)
            {
                // Attribute names are lowercased, so matching ignores case. Values are trimmed,
                // and empty values become null.
                string strName = xAtt.Name.ToLower().Trim();
                string strValue = null;
                string strTempValue = null;
                if (!string.IsNullOrEmpty(xAtt.Value))
                {
                    strValue = xAtt.Value.Trim();
                }
                if (strValue != null)
                {
                    strTempValue = strValue.Trim();
                }
                switch (strName.ToLower())
                {
                    case "systemdrive":
                        Boolean OSdriveValue = false;
                        // Values are not lowercased here, so only the exact text "true" sets
                        // either boolean.
                        OSdriveValue = (strTempValue == "true") ? true : false;
                        defInstLoc.CheckforOSDrive = OSdriveValue;
                        break;
                    case "specialfolder":
                        defInstLoc.SpecialFolder = strTempValue;
                        break;
                    case "location":
                        defInstLoc.Location = strTempValue;
                        break;
                    case "oldmsiguid":
                        defInstLoc.OldMsiGuid = strTempValue;
                        break;
                    case "componentguid":
                        defInstLoc.ComponetProductGuid = strTempValue;
                        break;
                    case "expandenvironmentvariable":
                        Boolean bValue = false;
                        bValue = (strTempValue == "true") ? true : false;
                        defInstLoc.ExpandEnvironmentVariable = bValue;
                        // Attributes not listed above are ignored.
                        break;
                }
            }
            return defInstLoc;
        }

        /// <summary>
        /// This function reads the replacefiles section
        /// </summary>
        private List<ReplaceFilesDetails> ProcessReplaceFiles(XmlNodeList xreplacefiles)
        {
            List<ReplaceFilesDetails> replaceFileCollection = new List<ReplaceFilesDetails>();
            if (xreplacefiles == null)
            {
                // A null list gives an empty result rather than an exception.
                return replaceFileCollection;
            }
            //this function reads the destinationownerguid and the sourceownerguid attributes
            //it is going to populate the ReplaceFilesDetails structure object with the above details
            if (xreplacefiles != null)
            {
                foreach (XmlNode xNode in xreplacefiles)
                {
                    if (xNode.NodeType == XmlNodeType.Element)
                    {
                        // Only replacefile elements are read. A missing attribute leaves its field
                        // at the default.
                        if (xNode.Name.ToLower() == "replacefile")
                        {
                            ReplaceFilesDetails repFileDetail = new ReplaceFilesDetails();
                            XmlAttributeCollection repFileAtts = xNode.Attributes;
                            XmlNode tempAtt = repFileAtts.GetNamedItem("name");

                            if (tempAtt != null)
                            {
                                repFileDetail.Name = tempAtt.Value;
                            }

                            XmlNode tempFileName = xNode.Attributes.GetNamedItem("filename");

                            if (tempFileName != null)
                            {
                                repFileDetail.FileName = tempFileName.Value;
                            }

                            tempAtt = repFileAtts.GetNamedItem("destinationownerguid");

                            if (tempAtt != null)
                            {
                                repFileDetail.DestOwnerGuid = tempAtt.Value;
                            }

                            tempAtt = repFileAtts.GetNamedItem("sourceownerguid");

                            if (tempAtt != null)
                            {
                                repFileDetail.SourceOwnerGuid = tempAtt.Value;
                            }

                            tempAtt = repFileAtts.GetNamedItem("minversion");

                            if (tempAtt != null)
                            {
                                repFileDetail.MinVer = tempAtt.Value;
                            }

                            tempAtt = repFileAtts.GetNamedItem("maxversion");

                            if (tempAtt != null)
                            {
                                repFileDetail.MaxVer = tempAtt.Value;
                            }

                            tempAtt = repFileAtts.GetNamedItem("filelist");

                            if (tempAtt != null)
                            {
                                repFileDetail.FileList = tempAtt.Value;
                            }

                            // Added even when every attribute is missing.
                            replaceFileCollection.Add(repFileDetail);
                        }
                    }
                }
            }
            return replaceFileCollection;
        }

        /// <summary>
        /// This function reads the options section and populates the installedos attributes
        /// </summary>
        /// <param name="xopts">xml node</param>
        /// <param name="MyOpts">install options</param>
        private void ProcessOptions(System.Xml.XmlNode xopts, CInstallOptions MyOpts)
        {
            //this function reads the attributes for the options node
            //Inputs: options node, and the CInstallOptions type option object which has to be populated
            //Notes: Removeatuninstall contains flags for removing all the icons associated with installation
            //       Installguide is the flag for putting the installation guide icon on the Start->Programs menu.
            //Return Values: void;
            XmlAttributeCollection OptsAtts = xopts.Attributes;
            // BrowseButton starts as "true" whenever an options section exists, and only
            // allowcustompath changes it.
            MyOpts.SetStringOption(CInstallOptions.Options.BrowseButton, "true");
            if (OptsAtts == null)
            {
                return;
            }
            foreach (XmlAttribute xAtt in OptsAtts)
            {
                // Attribute names are lowercased, so "RemoveAtUninstall" matches too.
                string strName = xAtt.Name.ToLower().Trim();
                string strValue = null;
                string strTempValue = null;
                if (!string.IsNullOrEmpty(xAtt.Value))
                {
                    strValue = xAtt.Value.Trim();
                }
                if (strValue != null)
                {
                    // Boolean options compare this lowercased copy, so "TRUE" counts. String
                    // options receive the trimmed value in its original case.
                    strTempValue = strValue.ToLower().Trim();
                }
                // Attribute names not listed below are ignored.
                switch (strName.ToLower())
                {
                    case "removeatuninstall":
                        Boolean bValue = false;
                        bValue = (strTempValue == "true") ? true : false;
                        MyOpts.SetOption(CInstallOptions.Options.RemoveFilesAtUninstall, bValue);
                        break;
                    case "singlemsitransaction":
                        Boolean sValue = false;
                        sValue = (strTempValue == "true") ? true : false;
                        MyOpts.SetOption(CInstallOptions.Options.SingleMsiTransaction, sValue);
                        break;
                    case "installguide":
                        Boolean iValue = false;
                        iValue = (strTempValue == "true") ? true : false;
                        MyOpts.SetOption(CInstallOptions.Options.InstallGuideButton, iValue);
                        break;
                    case "installguidename":
                        MyOpts.SetStringOption(CInstallOptions.Options.InstallGuideName, strValue);
                        break;
                    case "arpicon":
                        MyOpts.SetStringOption(CInstallOptions.Options.ArpIcon, strValue);
                        break;
                    case "installmsihiddenfeatures":
                        Boolean hValue = false;
                        hValue = (strTempValue == "true") ? true : false;
                        MyOpts.SetOption(CInstallOptions.Options.InstallMsiHiddenFeatures, hValue);
                        break;
                    case "allowcustompath":
                        MyOpts.SetStringOption(CInstallOptions.Options.BrowseButton, strValue);
                        break;
                    case "installprereqswithproducts":
                        MyOpts.SetStringOption(CInstallOptions.Options.Readytoinstallprereqandprod, strValue);
                        break;
                    case "supportlocalization":
                        MyOpts.SetStringOption(CInstallOptions.Options.Supportlocalization, strValue);
                        break;
                    case "supportinstallandupgrade":
                        MyOpts.SetStringInstallUpgradeOption(strValue);
                        break;
                    case "dontshowupgradedlg":
                        MyOpts.SetStringDontShowUpgradeDlgOption(strValue);
                        break;
                    case "dontshowhiddenproductsinupgradedlg":
                        MyOpts.SetStringDontShowHiddenProductsInUpgradeDlgOption(strValue);
                        break;
                    case "custompathlength":
                        // The text is handed over unparsed; CInstallOptions decides how it is
                        // read.
                        MyOpts.SetIntCustomPathLenghtOption(strValue);
                        break;
                    case "showfileinusedlg":
                        MyOpts.SetFileInUseDlgOption(strValue);
                        break;
                    case "hidefileinusedlgwithtime":
                        MyOpts.SetHideFileInUseDlgWithTimeOption(strValue);
                        break;
                    case "hidefileinusedlgtime":
                        MyOpts.SetHideFileInUseDlgTimeOption(strValue);
                        break;
                    case "viewreadme":
                        MyOpts.SetViewReadMeButtonOption(strValue);
                        break;
                    case "featureformnextenable":
                        MyOpts.SetFeatureFromNextButtonOption(strValue);
                        break;
                    case "hidefeatureforminstalldetails":
                        MyOpts.SetFeatureFromInstallLocationOption(strValue);
                        break;
                    case "hideqpverifyforminstalldetails":
                        MyOpts.SetQPVerifyFromInstallLocationOption(strValue);
                        break;
                    case "customrolemutualexclusive":
                        MyOpts.SetCustomQPMutualExclusive(strValue);
                        break;
                    case "checkprereqforinstallingfeatures":
                        MyOpts.SetCheckPrereqForInstallingFeatures(strValue);
                        break;
                    case "dochangeevenpathexists":
                        MyOpts.SetDoChangesEvenPathExists(strValue);
                        break;
                    case "checkforfeaturescyclic":
                        MyOpts.SetFeatureCyclic(strValue);
                        break;
                    case "dontshowupgradedlginmodify":
                        MyOpts.SetModifyUpgradeDlgOff(strValue);
                        break;
                    case "enablecybersecurity":
                        MyOpts.SetEnableCyberSecurity(strValue);
                        break;
                    case "enablemodifyradiobutton":
                        MyOpts.SetEnableModifyRadioButton(strValue);
                        break;
                    case "createmainregistrywhenonlyhiddeninstalled":
                            MyOpts.CreateMainRegistryWhenOnlyHiddenInstalled(strValue);
                        break;
                    case "enablenextforhiddenfeatures":
                            MyOpts.EnabelNextButtonForHiddenFeatures(strValue);
                        break;
                    case "optionalfeatureupgrade":
                            MyOpts.OptionalFeatureUpgrade(strValue);
                        break;
                    case "removemsiwhenhigherversioninstalled":
                            MyOpts.OptionalRemoveMSIWhenHigherVersionInstalled(strValue);
                        break;
                    case "showmsgforindcompinmixedmode":
                            MyOpts.OptionalDisplayMsgWhenIndCompMixedMode(strValue);
                        break;
                    case "dontupgradeproduct":
                        MyOpts.DonotUpgradeProduct(strValue);
                        break;
                    case "stopdisplayingreinstallmodedialog":
                        MyOpts.StopDisplayingReInstallModeDialog(strValue);
                        break;
                }
            }
        }

        /// <summary>
        /// This function will get process language code 
        /// </summary>
        /// <param name="xLangCodes">language code nodes</param>
        private Dictionary<String, String> ProcessLanguageCodes(XmlNodeList xLangCodes)
        {
            Dictionary<String, String> retDict = new Dictionary<string, string>();
            // Only element nodes are read; comments and text nodes are skipped.
            foreach (XmlNode xNode in xLangCodes)
            {
                if (xNode != null && xNode.NodeType == XmlNodeType.Element)
                {
                    XmlAttributeCollection xAtts = xNode.Attributes;
                    string sLangValue = null;
                    string sLangCode = null;
                    foreach (XmlAttribute xAtt in xAtts)
                    {
                        // Attribute names are matched in any case; other attributes are ignored.
                        switch (xAtt.Name.ToLower())
                        {
                            case "code":
                                sLangCode = xAtt.Value;
                                break;
                            case "value":
                                sLangValue = xAtt.Value;
                                break;
                        }
                    }
                    // A missing code gives a null key and a repeated code duplicates a key, and
                    // either makes Add throw.
                    retDict.Add(sLangCode, sLangValue);
                }
            }
            return retDict;
        }

        /// <summary>
        /// This function will process the required featres which is used by satellite project only
        /// Based on the required features, satellite project can able skip one page while not reqiored for user to see the required features
        /// if there is just one feature listed which is used for registration key
        /// </summary>
        /// <param name="xReqFeats">required feature nodes</param>
        private String ProcessRequiredFeatues(XmlNodeList xReqFeats)
        {
            StringBuilder sb = new StringBuilder();
            foreach (XmlNode xNode in xReqFeats)
            {
                if (xNode != null)
                {
                    String sNodeName = xNode.Name;
                    XmlAttributeCollection xAtts = xNode.Attributes;
                    string sFeatureName = null;
                    string sFeatureGuid = null;
                    foreach (XmlAttribute xAtt in xAtts)
                    {
                        switch (xAtt.Name.ToLower())
                        {
                            case "name":
                                sFeatureName = xAtt.Value;
                                break;
                            case "guid":
                                sFeatureGuid = xAtt.Value;
                                break;
                        }
                    }
                    // Only nodes with both name and guid contribute. Example: two nodes A/{G1} and
                    // B/{G2} give "A.{G1},B.{G2}," with a trailing comma. With no such nodes, the
                    // result is an empty string, never null.
                    if (sFeatureName != null && sFeatureGuid != null)
                    {
                        sb.Append(sFeatureName);
                        sb.Append('.');
                        sb.Append(sFeatureGuid);
                        sb.Append(',');
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// This function will process the features which need to be installes in advance
        /// </summary>
        /// <param name="featNode">xml node</param>
        /// <param name="feats">FeatureCollection</param>
        private void ProcessInstallFeatures(XmlNode featNode, FeatureCollection feats)
        {
            //this function reads the features to be installed
            if (featNode != null)
            {
                // Only the named feature already present in the collection is changed; nothing new
                // is created here.
                XmlAttributeCollection FeatAtts = featNode.Attributes;
                String name = null;
                String guid = null;
                bool required = false;
                // Features start checked by default; only the unchecked token changes that.
                bool bChecked = true;
                bool hidden = false;
                String strDependents = null;
                Boolean bNoUnCheck = false;
                foreach (XmlAttribute xAtt in FeatAtts)
                {
                    String strAttName = xAtt.Name.ToLower();
                    switch (strAttName.ToLower())
                    {
                        case "name":
                            name = xAtt.Value;
                            break;
                        case "guid":
                            guid = xAtt.Value;
                            break;
                        case "state":
                            // The state value is lowercased and split on commas without trimming.
                            // "required,hidden" sets both, while "required, hidden" sets only
                            // required. Unknown tokens are ignored.
                            string[] sStateValues = xAtt.Value.ToLower().Split(',');
                            foreach (String xAttValue in sStateValues)
                            {
                                //we are interested in required and unchecked state. if attribute is removed then attribute is recognized as optional
                                if (xAttValue == "required")
                                {
                                    required = true;
                                }
                                if (xAttValue == "unchecked")
                                {
                                    bChecked = false;
                                }
                                if (xAttValue == "hidden")
                                {
                                    hidden = true;
                                }
                                if (xAttValue == "nouncheck")
                                {
                                    bNoUnCheck = true;
                                }
                            }
                            break;
                        case "requires":
                            strDependents = xAtt.Value;
                            break;
                    }
                }
                // A node without name is logged and skipped.
                if (name == null)
                {
                    string strSetupXmlError = "Feature name null in Install section " + featNode.InnerText;
                    TraceEventType Tracingtype = TraceEventType.Information;
                    Trace.WriteLine(strSetupXmlError, Tracingtype.ToString());
                    return;
                }

                // Looked up by name and guid. A feature not in the collection is ignored.
                FeatureNode retNode = (FeatureNode)feats[name, guid];
                if (retNode != null)
                {
                    if (required == true)
                    {
                        retNode.AddFeatureState(FeatureNode.FeatureStates.UserRequiredForInstall);
                    }

                    if (hidden == true)
                    {
                        retNode.AddFeatureState(FeatureNode.FeatureStates.HiddenInUI);
                    }

                    if (bNoUnCheck == true)
                    {
                        retNode.AddFeatureState(FeatureNode.FeatureStates.DisallowToUncheck);
                    }

                    if (strDependents != null)
                    {
                        // Dependents are passed on as the raw requires text.
                        retNode.AddDependentInstallFeatures(strDependents);
                    }

                    if (bChecked == false)
                    {
                        // Without the unchecked token, the node's default check state is not
                        // touched here.
                        retNode.FeatureDefaultCheckState = FeatureNode.DefaultCheckState.NotCheckedByDefault;
                    }
                }
            }
        }

        private void ProcessInstallFeatures(System.Xml.XmlNodeList featnode, FeatureCollection feats)
        {
            //this function reads the features to be installed including the separate feature sections
            foreach (System.Xml.XmlNode ftNode in featnode)
            {
                // Only element nodes are read.
                if (ftNode.NodeType == System.Xml.XmlNodeType.Element)
                {
                    string tmpName = ftNode.Name;
                    string featurelocation = null;
                    string featurename = null;
                    if (string.Equals(tmpName.ToLower(), "featureref", StringComparison.OrdinalIgnoreCase))
                    {
                        XmlAttributeCollection FeatAtts = ftNode.Attributes;
                        XmlNode tempAtt = FeatAtts.GetNamedItem("name");
                        if (tempAtt != null)
                        {
                            featurename = tempAtt.Value;
                        }
                        XmlNode locationAtt = FeatAtts.GetNamedItem("location");
                        XmlNode tempAtt1 = FeatAtts.GetNamedItem("ownerguid");
                        // For install, the location is relative to the setup folder, with a
                        // fallback to DVD_CD_SUPPORT when the file is missing.
                        if (Helper.DoingInstall(InstallState) == true)
                        {
                            if (locationAtt != null)
                            {
                                featurelocation = locationAtt.Value;
                                featurelocation = Path.Combine(this.ActualInstallFolder, featurelocation);
                                featurelocation = Path.GetFullPath(featurelocation);
                                if (File.Exists(featurelocation) == false)
                                {
                                    featurelocation = Path.Combine(Path.Combine(ActualInstallFolder, StateConstants.DVD_CD_SUPPORT), locationAtt.Value);
                                }
                            }
                        }
                        else if (Helper.DoingModify(this.InstallState) == true) // for the modify we need to match the owner guid attribute from the setup.xml
                        {
                            // Modify reads the owner's cached Setup.xml and needs the ownerguid
                            // attribute.
                            if (tempAtt1 != null)
                            {

                                string ProductXmlLocation = ActualInstallFolder;
                                ProductXmlLocation = Path.GetDirectoryName(ProductXmlLocation);
                                featurelocation = Path.Combine(ProductXmlLocation, tempAtt1.Value);
                                featurelocation = Path.Combine(featurelocation, "Setup.xml");
                                string propGuid = InstallState[StateConstants.MAINPRODUCTGUID] as string;

                                // When the owner's file is missing, the main product's support
                                // folder is tried with the location attribute.
                                if (!File.Exists(featurelocation) && !string.IsNullOrEmpty(propGuid))
                                {
                                    featurelocation = Path.Combine(ProductXmlLocation, propGuid);
                                    featurelocation = Path.Combine(featurelocation, StateConstants.DVD_CD_SUPPORT);
                                    featurelocation = Path.Combine(featurelocation, locationAtt.Value);
                                }


                            }
                        }
                        // For uninstall, or when an attribute is missing, the location stays null
                        // and ProcessInstallFeatureRef does nothing.
                        ProcessInstallFeatureRef(featurename, featurelocation);
                    }
                    else
                    {
                        // Other elements are read directly as install features.
                        this.ProcessInstallFeatures(ftNode, feats);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the referenced installfeatures
        /// </summary>
        /// <param name="featurename">name of the feature</param>
        /// <param name="installFeaturelocation">location of the feature</param>
        private void ProcessInstallFeatureRef(String featurename, String installFeaturelocation)
        {
            //this function gets the xml nodelist for install features from an alternate install location
            //input: String featurename (which has reference)
            //       String installFeaturelocation (where the reference is going to be stored)
            if (installFeaturelocation != null && featurename != null)
            {
                // Reads installfeatures/feature elements with that name from the referenced file.
                // They always change the shared Feats collection.
                System.Xml.XmlNodeList installfeaturelist = (System.Xml.XmlNodeList)(this.GetFeatureReferenceList(installFeaturelocation, featurename, "installfeatures"));
                if (installfeaturelist != null)
                {
                    foreach (XmlNode installfeature in installfeaturelist)
                    {
                        this.ProcessInstallFeatures(installfeature, Feats);
                    }
                }
            }
        }

        /// <summary>
        /// This function reads the upgraderequiredfeatures
        /// </summary>
        /// <param name="xNode">xml node for upgrade feature</param>
        /// <returns>upgrade rule</returns>
        private UpgradeRule ProcessUpgradeFeatures(System.Xml.XmlNode xNode)
        {
            if (xNode == null)
            {
                // Rejects a null node before anything is read.
                throw new ArgumentNullException("xNode");
            }

            //this function gets the xml attributes from an upgrade feature
            //it populates the upgraderule type object with the attribute details
            UpgradeRule retUp = null;
            if (xNode != null)
            {
                XmlAttributeCollection featureatts = xNode.Attributes;
                string name = null;
                string productGuid = null;
                string UpgradedTo = null, NewMinorVersion = null;

                foreach (XmlAttribute xatt in featureatts)
                {
                    switch (xatt.Name.ToLower())
                    {
                        case "name":
                            name = xatt.Value;
                            break;
                        case "productguid": // this is for satellite project only, we do not have any more to include
                            productGuid = xatt.Value;
                            break;
                        case "upgradeto":
                            // Example: "5.2" gives UpgradedTo "5" and NewMinorVersion "2"; any
                            // parts after the second are ignored.
                            string[] values = xatt.Value.Split('.');
                            UpgradedTo = values[0];
                            NewMinorVersion = values[1];
                            break;
                    }
                }
                // A missing name returns null, which the list overload adds as a null entry.
                if (name == null)
                {
                    Trace.WriteLine("Feature name null in upgrade section " + xNode.InnerText, System.Diagnostics.TraceEventType.Information.ToString());
                }
                else
                {
                    retUp = new UpgradeRule(name, productGuid, UpgradedTo, NewMinorVersion);
                }
            }
            return retUp;
        }

        /// <summary>
        /// Reads the prerequisitesswitches section
        /// </summary>
        /// <param name="xNodes">nodelist of prerequisitesswitches</param>
        /// <returns>nodelist dictionary</returns>
        private Dictionary<String, String> ProcessPrerequisiteSwitches(XmlNodeList xNodes)
        {
            if (xNodes == null)
            {
                throw new ArgumentNullException("xNodes");
            }

            Dictionary<String, String> switches = new Dictionary<String, String>();
            // The builder is cleared for each element, so each value holds only that element's
            // attributes. Example: <a x="1"/> followed by <b y="2"/> gives a =
            // "x.1," and b = "y.2,". Two elements with the same name make Add throw.
            StringBuilder sb = new StringBuilder();
            foreach (XmlNode xNode in xNodes)
            {
                // Only element nodes become switches; comments and text are skipped.
                if (xNode.NodeType == XmlNodeType.Element)
                {
                    string switchName = xNode.Name;
                    sb.Clear();
                    foreach (XmlAttribute xAtt in xNode.Attributes)
                    {
                        sb.Append(xAtt.Name);
                        sb.Append('.');
                        sb.Append(xAtt.Value);
                        sb.Append(',');
                    }
                    switches.Add(switchName, sb.ToString());
                }
            }
            return switches;
        }

        /// <summary>
        /// This function reads the prerequisitesmap section
        /// </summary>
        /// <param name="xmlFileFolder">path of the setup.xml</param>
        /// <param name="xNodes">xml node</param>
        /// <returns>list of PrerequisitesMap</returns>
        private List<PrerequisitesMap> ProcessPrerequisites(string xmlFileFolder, XmlNodeList xNodes)
        {
            //this function gets the prereq section within the setup.xml file and populates the 
            if (xNodes == null)
            {
                // Rejects a null list before anything is read.
                throw new ArgumentNullException("xNodes");
            }
            List<PrerequisitesMap> prereqMap = new List<PrerequisitesMap>();
            bool bSilent = false;
            if (InstallState[StateConstants.SILENTINSTALL] != null)
            {
                // The silent flag is checked only when SILENTINSTALL is in the state; otherwise it
                // stays false.
                bSilent = Helper.SilentRunning(InstallState);
            }
            foreach (XmlNode xNode in xNodes)
            {
                if (xNode.NodeType == XmlNodeType.Element)
                {
                    XmlAttributeCollection PreqAtts = xNode.Attributes;
                    System.Xml.XmlNode localattrib = PreqAtts.GetNamedItem("section");
                    string strAllowOrDisAlllow = null;
                    string sSection = null;
                    string sOwnerGuid = null;
                    Boolean localizedPrereq = false;
                    // The element name itself is stored as the allow-or-disallow kind.
                    strAllowOrDisAlllow = xNode.Name;
                    if (localattrib != null)
                    {
                        sSection = localattrib.Value;
                    }
                    System.Xml.XmlNode OwnerGuidAtt = PreqAtts.GetNamedItem("ownerguid");
                    if (OwnerGuidAtt != null)
                    {
                        sOwnerGuid = OwnerGuidAtt.Value;
                    }

                    // Reading the localized prereq attribute
                    System.Xml.XmlNode localizedPrereqAtt = PreqAtts.GetNamedItem("IsLocalizedPrereq");
                    if (localizedPrereqAtt != null)
                    {
                        if (string.Compare(localizedPrereqAtt.Value.ToLower(), "true", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            localizedPrereq = true;
                        }
                    }

                    // Next we create IniFile_Location for read the prereq.ini, Initiallay, the default Prereq.ini pf the Seperate product is treated
                    // Later on, As we have prereq.attribute of the prereqmap section, we use this attribute and use this prereq ini file
                    System.Xml.XmlNode location = PreqAtts.GetNamedItem("location");
                    string prereqLocation = null;
                    string ineFileLocation = null;
                    if (location != null)
                    {
                        prereqLocation = location.Value;
                    }
                    // The ini location depends on the run type. It starts as null and may come
                    // back null.
                    ineFileLocation = UpdateIniFileLocation(bSilent, sOwnerGuid, prereqLocation, ineFileLocation);

                    PrerequisitesMap map = new PrerequisitesMap(strAllowOrDisAlllow, sSection, sOwnerGuid, prereqLocation,
                                                                ineFileLocation, localizedPrereq
                        );
                    // One map per element, in document order, which is the order
                    // GroupReturnRefNode later asks them.
                    prereqMap.Add(map);
                }
            }
            return prereqMap;
        }

        private string UpdateIniFileLocation(bool silentCall, string OwnerGuid, string PrereqLocation, string IniFileLocation)
        {
            // Install and interactive uninstall use the location attribute relative to the setup
            // folder, where "." means the setup folder itself. Example: "C:\Media" with "Comp"
            // gives "C:\Media\Comp\Prerequisites.ini", and with "." gives
            // "C:\Media\Prerequisites.ini".
            if (Helper.DoingInstall(InstallState) || (Helper.DoingUnInstall(InstallState) && (!silentCall)))
            {
                if (PrereqLocation != null)
                {
                    IniFileLocation = ActualInstallFolder;
                    if (PrereqLocation.CompareTo(".") != 0)
                    {
                        IniFileLocation = Path.Combine(this.ActualInstallFolder, PrereqLocation);
                    }
                    IniFileLocation = Path.Combine(IniFileLocation, "Prerequisites.ini");
                    IniFileLocation = Path.GetFullPath(IniFileLocation);
                }
            }
            else if (Helper.DoingModify(InstallState) || (Helper.DoingUnInstall(InstallState) && silentCall))
            {
                // Modify and silent uninstall use the owner's cached folder beside the main one;
                // for example, "C:\Cache\{O}\Prerequisites.ini".
                if (OwnerGuid != null)
                {
                    IniFileLocation = Path.Combine(Path.GetDirectoryName(ActualInstallFolder), OwnerGuid);
                    IniFileLocation = Path.Combine(IniFileLocation, "Prerequisites.ini");
                }
            }

            // Returned unchanged, which here means null, when the needed attribute is missing or
            // no branch applies.
            return IniFileLocation;
        }

        /// <summary>
        /// This method will read a list of user selection from the xml file and will push it to state 
        /// </summary>
        /// <param name="xNodes">xml node list</param>
        private Hashtable ProcessUserSelections(XmlNodeList xNodes)
        {
            if (xNodes == null)
            {
                // Rejects a null list before anything is read.
                throw new ArgumentNullException("xNodes");
            }

            Hashtable userSelections = new Hashtable();
            foreach (XmlNode child in xNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    XmlAttributeCollection PreqAtts = child.Attributes;
                    System.Xml.XmlNode localName = PreqAtts.GetNamedItem("name");
                    System.Xml.XmlNode localdesc = PreqAtts.GetNamedItem("description");
                    string sLocalName = null;
                    string sLocaldesc = null;
                    if (localName != null)
                    {
                        sLocalName = localName.Value;
                    }

                    if (localdesc != null)
                    {
                        sLocaldesc = localdesc.Value;
                    }
                    // The first description for a name is kept; later elements with the same name
                    // are ignored.
                    if (!userSelections.ContainsKey(sLocalName))
                    {
                        userSelections.Add(sLocalName, sLocaldesc);
                    }
                }
            }
            return userSelections;
        }

        /// <summary>
        /// This function will process the list of quickpick
        /// </summary>
        /// <param name="xNodes">xml node list of quickpicklist</param>
        /// <returns>list of QPGroups</returns>
        private List<QPGroups> ProcessQPGroups(XmlNodeList xNodes)
        {
            if (xNodes == null)
            {
                // Rejects a null list before anything is read.
                throw new ArgumentNullException("xNodes");
            }
            //this function will process the product.qpgroups section from the setup.xml
            //it is populated in a list of QPGroups structure
            List<QPGroups> retList = new List<QPGroups>();
            foreach (XmlNode child in xNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    ArrayList retVal = new ArrayList();
                    XmlAttributeCollection childAtts = child.Attributes;
                    XmlNode IDatt = childAtts.GetNamedItem("name");
                    XmlNode temp = childAtts.GetNamedItem("list");
                    XmlNode desc = childAtts.GetNamedItem("description");
                    XmlNode qpickitem = childAtts.GetNamedItem("quickpickitem");
                    string[] retStrings = null;
                    string myListName = null;
                    string mydesc = null;
                    string sQpkItem = null;
                    if (IDatt != null)
                    {
                        myListName = IDatt.Value;
                    }
                    if (temp != null)
                    {
                        // Split on commas without trimming. A missing list gives an empty
                        // ArrayList.
                        retStrings = temp.Value.Split(',');
                    }

                    if (desc != null)
                    {
                        mydesc = desc.Value;
                    }

                    if (qpickitem != null)
                    {
                        sQpkItem = qpickitem.Value;
                    }

                    if (retStrings != null)
                    {
                        foreach (string thisString in retStrings)
                        {
                            retVal.Add(thisString);
                        }
                    }
                    QPGroups t = new QPGroups(myListName, retVal, mydesc, sQpkItem);
                    retList.Add(t);
                }
            }
            return retList;
        }

        /// <summary>
        /// This function will process the list of quickpick
        /// </summary>
        /// <param name="xNodes">xml node list of quickpicklist</param>
        /// <returns>list of QuickPickDetails structure</returns>
        private List<QuickPickDetails> ProcessQuickPickDetails(XmlNodeList xNodes)
        {
            if (xNodes == null)
            {
                // Rejects a null list before anything is read.
                throw new ArgumentNullException("xNodes");
            }
            //this function will process the quickpicks section from the setup.xml
            //it is populated in a list of QuickPickDetails structure
            List<QuickPickDetails> retList = new List<QuickPickDetails>();
            foreach (XmlNode child in xNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    ArrayList retVal = new ArrayList();
                    XmlAttributeCollection childAtts = child.Attributes;
                    XmlNode IDatt = childAtts.GetNamedItem("name");
                    XmlNode temp = childAtts.GetNamedItem("featurelist");
                    XmlNode desc = childAtts.GetNamedItem("description");
                    XmlNode isprodQp = childAtts.GetNamedItem("isproductqp");
                    XmlNode selListName = childAtts.GetNamedItem("selectedlists");
                    string[] retStrings = null;
                    string sQuickPickName = null;
                    string strDescription = null;
                    string sIsProductQp = null;
                    string sSelList = null;
                    if (IDatt != null)
                    {
                        sQuickPickName = IDatt.Value;
                    }
                    if (temp != null)
                    {
                        // Split on commas without trimming, as in MakeQPickFeaturesList.
                        retStrings = temp.Value.Split(',');
                    }
                    if (desc != null)
                    {
                        strDescription = desc.Value;
                    }
                    if (isprodQp != null)
                    {
                        // isproductqp is kept as text here, unlike MakeQPickFeaturesList, which
                        // turns it into a bool.
                        sIsProductQp = isprodQp.Value;
                    }
                    if (selListName != null)
                    {
                        sSelList = selListName.Value;
                    }
                    if (retStrings != null)
                    {
                        foreach (string thisString in retStrings)
                        {
                            retVal.Add(thisString);
                        }
                    }
                    QuickPickDetails t = new QuickPickDetails(sQuickPickName, retVal, strDescription, sIsProductQp, sSelList);
                    retList.Add(t);
                }
            }
            return retList;
        }

        /// <summary>
        /// This function reads the upgraderequiredfeatures section.
        /// </summary>
        /// <param name="xmlNodes">xml node featurereference</param>
        /// <returns>list upgraderule structure</returns>
        private List<UpgradeRule> ProcessUpgradeFeatures(System.Xml.XmlNodeList xmlNodes)
        {
            //this function reads the requirements for upgrade of a msi with this technology
            //input: XML document node list with the upgrade package's needed features
            //Return Values: List<UpgradeRule>

            List<UpgradeRule> returnList = new List<UpgradeRule>();
            // A null list gives an empty result.
            if (xmlNodes != null)
            {
                foreach (XmlNode xNode in xmlNodes)
                {
                    if (xNode.NodeType == XmlNodeType.Element)
                    {
                        string tmpName = xNode.Name;
                        string featurelocation = null;
                        string featurename = null;
                        // A featureref's path is resolved as for install features. Its
                        // "upgradefeatures" elements with that name are then read from the
                        // referenced file.
                        if (tmpName.ToLower() == "featureref")
                        {
                            //if the product reference is there, then we have to read the <product></product> section
                            //from a different setup.xml
                            XmlAttributeCollection FeatAtts = xNode.Attributes;
                            XmlNode tempAtt = FeatAtts.GetNamedItem("name");
                            if (tempAtt != null)
                            {
                                featurename = tempAtt.Value;
                            }
                            XmlNode locationAtt = FeatAtts.GetNamedItem("location");
                            XmlNode OwnerAtt = FeatAtts.GetNamedItem("ownerguid");
                            if (Helper.DoingInstall(InstallState) == true)
                            {
                                if (locationAtt != null)
                                {
                                    featurelocation = locationAtt.Value;
                                    featurelocation = Path.Combine(ActualInstallFolder, featurelocation);
                                    featurelocation = Path.GetFullPath(featurelocation);
                                    if (File.Exists(featurelocation) == false)
                                    {
                                        featurelocation = Path.Combine(Path.Combine(ActualInstallFolder, StateConstants.DVD_CD_SUPPORT), locationAtt.Value);
                                    }
                                }
                            }
                            else if (Helper.DoingModify(this.InstallState) == true)
                            {
                                // for the modify we need to match the owner guid attribute from the setup.xml
                                if (OwnerAtt != null)
                                {
                                    string ProductXmlLocation = ActualInstallFolder;
                                    ProductXmlLocation = Path.GetDirectoryName(ProductXmlLocation);
                                    featurelocation = Path.Combine(ProductXmlLocation, OwnerAtt.Value);
                                    featurelocation = Path.Combine(featurelocation, "Setup.xml");
                                    string propGuid = InstallState[StateConstants.MAINPRODUCTGUID] as string;
                                    if (!File.Exists(featurelocation) && !string.IsNullOrEmpty(propGuid))
                                    {
                                        featurelocation = Path.Combine(ProductXmlLocation, propGuid);
                                        featurelocation = Path.Combine(featurelocation, StateConstants.DVD_CD_SUPPORT);
                                        featurelocation = Path.Combine(featurelocation, locationAtt.Value);
                                    }
                                }
                            }
                            // For uninstall, or when attributes are missing, the location stays
                            // null and nothing is added.
                            if (featurelocation != null && featurename != null)
                            {
                                //get full list of remaining product prereqs
                                System.Xml.XmlNodeList upgradeReqFeats = (System.Xml.XmlNodeList)(this.GetFeatureReferenceList(featurelocation, featurename, "upgradefeatures"));

                                if (upgradeReqFeats != null)
                                {
                                    foreach (XmlNode upReqFeat in upgradeReqFeats)
                                    {
                                        // Each matched element becomes one rule, or a null entry
                                        // when it has no name.
                                        returnList.Add(this.ProcessUpgradeFeatures(upReqFeat));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Other elements are parsed directly; a nameless one adds a null
                            // entry.
                            returnList.Add(this.ProcessUpgradeFeatures(xNode));
                        }
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// This function reads the system resources required by the Core satelite product
        /// </summary>
        /// <param name="xmlNodes">Xml nodes of the localizationsupport resourecs tag</param>
        private List<ConfiguratorResource> ProcessConfiguratorResources(XmlNodeList xmlNodes)
        {
            List<ConfiguratorResource> confurationResourceList = new List<ConfiguratorResource>();
            if (xmlNodes != null)
            {
                foreach (XmlNode xNode in xmlNodes)
                {
                    if (xNode.NodeType == XmlNodeType.Element)
                    {
                        string tmpName = xNode.Name;
                        string resourceName = null;
                        string resourceSource = null;
                        string resourceDestination = null;
                        string resourceSpecialFolder = null;
                        // Only resource elements are read. Missing attributes stay null in the
                        // resource.
                        if (tmpName.ToLower() == "resource")
                        {
                            XmlAttributeCollection FeatAtts = xNode.Attributes;
                            XmlNode tempAtt = FeatAtts.GetNamedItem("name");
                            if (tempAtt != null)
                            {
                                resourceName = tempAtt.Value;
                            }
                            XmlNode tempAtt1 = FeatAtts.GetNamedItem("source");
                            if (tempAtt1 != null)
                            {
                                resourceSource = tempAtt1.Value;
                            }
                            XmlNode tempAtt2 = FeatAtts.GetNamedItem("destination");
                            if (tempAtt2 != null)
                            {
                                resourceDestination = tempAtt2.Value;
                            }
                            XmlNode tempAtt3 = FeatAtts.GetNamedItem("specialfolder");
                            if (tempAtt3 != null)
                            {
                                resourceSpecialFolder = tempAtt3.Value;
                            }
                            ConfiguratorResource resu = new ConfiguratorResource(resourceName, resourceSource, resourceSpecialFolder, resourceDestination);
                            confurationResourceList.Add(resu);
                        }
                    }
                }
            }
            return confurationResourceList;
        }

        /// <summary>
        /// This function reads the independent components as  mentioned in the setup.xml
        /// </summary>
        /// <param name="xmlNodes">xml nodes</param>
        private List<IndependentComponent> ProcessIndependentComponent(XmlNodeList xmlNodes)
        {
            List<IndependentComponent> independetComponentList = new List<IndependentComponent>();
            if (xmlNodes != null)
            {
                foreach (XmlNode xNode in xmlNodes)
                {
                    if (xNode.NodeType == XmlNodeType.Element)
                    {
                        string tmpName = xNode.Name;
                        string independentName = null;
                        string independentGuid = null;
                        string independentAssembly = null;
                        // Only independentcomponent elements are read. Missing attributes stay
                        // null in the entry.
                        if (tmpName.ToLower() == "independentcomponent")
                        {
                            XmlAttributeCollection FeatAtts = xNode.Attributes;
                            XmlNode tempAtt = FeatAtts.GetNamedItem("name");
                            if (tempAtt != null)
                            {
                                independentName = tempAtt.Value;
                            }
                            XmlNode tempAtt1 = FeatAtts.GetNamedItem("guid");
                            if (tempAtt1 != null)
                            {
                                independentGuid = tempAtt1.Value;
                            }
                            XmlNode tempAtt2 = FeatAtts.GetNamedItem("assembly");
                            if (tempAtt2 != null)
                            {
                                independentAssembly = tempAtt2.Value;
                            }
                            IndependentComponent resu = new IndependentComponent(independentName, independentGuid, independentAssembly);
                            independetComponentList.Add(resu);
                        }
                    }
                }
            }
            return independetComponentList;
        }

        /// <summary>
        /// This function gets the component Product Name From setup.xml
        /// </summary>
        /// <param name="xmlFilePath">This path is the path for addsetup Xml file in add/remove program</param>
        /// <param name="componentGuild">msi guid</param>
        /// <returns>product neutral name</returns>
        private String GetComponentProductName(string xmlFilePath, string componentGuild)
        {
            String prodName = null;

            // Example: the constructor passes "C:\Cache\{M}" and component "{C}", which gives
            // "C:\Cache\{C}\Setup.xml".
            string prodSetupXmlFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(xmlFilePath), componentGuild, "Setup.xml");
            // BrandInfo is built for the component's own folder, so its branding decides the
            // neutral name.
            BrandInfo brandServices = new BrandInfo(System.IO.Path.GetDirectoryName(prodSetupXmlFile));
            Trace.WriteLine("loding xml file " + prodSetupXmlFile, TraceEventType.Information.ToString());
            XmlDocument xDoc = new XmlDocument();

            try
            {
                xDoc.Load(prodSetupXmlFile);
                prodName = xDoc.SelectSingleNode("mainproduct").Attributes.GetNamedItem("name").Value;
                if (prodName != null)
                {
                    // The stored name is the brand-neutral form.
                    prodName = brandServices.GetBrandNeutralInfo(prodName);
                }
            }
            catch (Exception e)
            {
                // A failed load or a missing name attribute is logged, and null is returned.
                Trace.WriteLine("Exception Caught while loding xml file " + prodSetupXmlFile, TraceEventType.Warning.ToString());
                Trace.WriteLine("Exception Message is " + e.Message, TraceEventType.Warning.ToString());
            }
            return prodName;
        }

        #endregion
        /// <summary>
        /// This function checks all controlled features to see if they are missing prereqs
        /// </summary>
        /// <param name="MyState">state object</param>
        private void CheckControlledFeaturesForMissingPrereqs(Hashtable MyState)
        {
            FeatureCollection Checked = MyState[StateConstants.LISTFEATURENODES] as FeatureCollection;
            // This is one pass in collection order. A follower disallowed here passes the state on
            // to its own followers only if the loop reaches it afterwards. Only followers marked
            // HiddenInUI are affected.
            foreach (FeatureNode feat in Checked)
            {
                if (feat.ContainsFeatureState(FeatureNode.FeatureStates.DisallowedPrereq))
                {
                    //add to disallowed collection
                    Hashtable nextList = feat.InstallFeaturesThatFollowThisOne;
                    if ((nextList != null) && nextList.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder(feat.FeatureName);
                        sb.Append("." + feat.MSIProdGuid);
                        foreach (DictionaryEntry de in nextList)
                        {
                            // The follower name is the hashtable value and is looked up by name in
                            // the same collection.
                            string featName = de.Value.ToString();
                            FeatureNode nextFeat = Checked[featName];
                            //have to check this one, because this might have been already added with a state of
                            // required, which should potentially overwrite the not needed
                            if ((nextFeat != null) && nextFeat.ContainsFeatureState(FeatureNode.FeatureStates.HiddenInUI) &&
                                (!CheckAnyUiFeatureRequiresThisFeatureWhichDoesnotHaveDisallow(nextFeat)))
                            {
                                string msg = nextFeat.FeatureName + " being disallowed because missing prereq for leader " + feat.FeatureName;
                                TraceEventType seType = TraceEventType.Information;
                                Trace.WriteLine(msg, seType.ToString());
                                // DisallowedPrereq is added on top of the follower's other states.
                                nextFeat.AddFeatureState(FeatureNode.FeatureStates.DisallowedPrereq);
                            }
                        }
                    }
                }
            }
        }


        private bool CheckAnyUiFeatureRequiresThisFeatureWhichDoesnotHaveDisallow(FeatureNode fnode)
        {

            // Returns true as soon as some feature in Feats lists a follower whose name equals
            // fnode's, and that listing feature is not marked DisallowedPrereq. Feats
            // is the same collection stored as LISTFEATURENODES.
            bool bfundDependency = false;
            string msg = "Inside CheckAnyUIFeatureRequiresThisFeatureWhichDoesnotHaveDisallow ";
            TraceEventType seType = TraceEventType.Information;
            Trace.WriteLine(msg, seType.ToString());
            foreach (FeatureNode f in Feats)
            {
                // Only features that list followers can show a dependency.
                if (f.InstallFeaturesThatFollowThisOne.Count > 0)
                {
                    foreach (string featurename in f.InstallFeaturesThatFollowThisOne.Values)
                    {
                        FeatureNode temp = Feats[featurename];
                        if (temp != null)
                        {
                            // An ordinal comparison, so names must match exactly, including case.
                            if (string.CompareOrdinal(temp.FeatureName, fnode.FeatureName) == 0)
                            {
                                // if the disallowprerequsites flag is set for any feature
                                // Do not disallow the featute required by this feature
                                if (!f.ContainsFeatureState(FeatureNode.FeatureStates.DisallowedPrereq))
                                {
                                    string msgval = "feature " + fnode.FeatureName + " is required by " + f.FeatureName + " which doesn't have disallow prereq";
                                    seType = TraceEventType.Information;
                                    Trace.WriteLine(msgval, seType.ToString());
                                    msgval = "So Not Setting DisallowedPrereq for this feature";
                                    seType = TraceEventType.Information;
                                    Trace.WriteLine(msgval, seType.ToString());
                                    bfundDependency = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (bfundDependency)
                    {
                        break;
                    }
                }
            }
            msg = "Outof CheckAnyUIFeatureRequiresThisFeatureWhichDoesnotHaveDisallow ";
            seType = TraceEventType.Information;
            Trace.WriteLine(msg, seType.ToString());
            return bfundDependency;

        }

        #region "Constructor and setup.xml section processing"
        /// <summary>
        /// Reads the setup.xml document held in the state and fills the state with its details
        /// </summary>
        /// <param name="state">state object</param>
        [System.Security.SecurityCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122 oNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public XmlBasicInfo(Hashtable state)
        {
            string prodName = null;
            string prodGuid = null;
            string upgradeGuid = null;
            string oldProductGuid = null;
            bool gotEvents = false;
            bool gotInstallEvents = false;
            bool qpLoadFailed = false;
            string licenseFilePath = null;
            string msiBrandingFilePath = null;
            // A null state is rejected before any field changes.
            if (state == null)
            {
                throw new ArgumentNullException("state");
            }
            InstallState = state;
            // The document must already be in the state; it is not loaded here.
            xdoc = state[StateConstants.XMLDOCUMENT] as XmlDocument;
            string brandFolder = Path.GetDirectoryName(InstallState[StateConstants.XMLFILE] as string);
            string brandInfoPath = Path.Combine(brandFolder, StateConstants.BRANDINFO_XMLPATH);
            // During modify, when brand info is not beside the setup file and the state names a
            // media path, the media folder is used if it holds the brand info.
            if (Helper.DoingModify(InstallState) && !File.Exists(brandInfoPath) && state.Contains(StateConstants.MEDIA_PATH))
            {
                string mediaPath = state[StateConstants.MEDIA_PATH] as string;
                brandInfoPath = Path.Combine(mediaPath, StateConstants.BRANDINFO_XMLPATH);
                if (File.Exists(brandInfoPath))
                {
                    brandFolder = mediaPath;
                }
            }
            BrandInfo xmlBrandInfo = new BrandInfo(brandFolder);
            // mainproduct with a name attribute is required; without them, the constructor throws
            // here.
            XmlNode xname = xdoc.SelectSingleNode("mainproduct");
            XmlAttributeCollection xatts = xname.Attributes;
            prodName = xatts.GetNamedItem("name").Value;
            // Read before any allow-for check, because each CheckPrereqIniFile receives it.
            bModifyMode = Helper.DoingModify(state);
            msBrandInfo = new MSIBrandingInfo(InstallState);
            // GetProductDetails also sets ActualInstallFolder, which every later path depends on.
            GetProductDetails(state, ref prodName, ref prodGuid, ref upgradeGuid, ref oldProductGuid, ref licenseFilePath, ref msiBrandingFilePath, xmlBrandInfo, xatts);
            List<PreInstallFeatureNode> preInstFeats = null;
            Dictionary<string, string> minGuiValues = null;
            // The prerequisite map is stored before the walk, because GroupReturnRefNode reads it
            // from the state.
            GetPrerequisiteDetails(state, xname);
            // Walks the main node's children in document order; features, products, quick picks
            // and languages are read there.
            ProcessSetupXMLSections(prodGuid, ref gotEvents, ref gotInstallEvents, ref qpLoadFailed, xname, ref preInstFeats, ref minGuiValues);
            if (LocalizedLangs != null)
            {
                // Stored after the walk, which is when MakeLanguageList has filled it.
                state[StateConstants.LOCALIZEDLANGUAGES] = LocalizedLangs;
            }
            if (LocalizedProdGuidVsLanguagesDict != null)
            {
                state[StateConstants.LANGUAGE_OWNERGUID_DICTIONARY] = LocalizedProdGuidVsLanguagesDict;
            }
            if (xname.SelectSingleNode(HelpFileNode.HELPFILENODENAME) != null)
            {
                // The help file section is read only when present.
                HelpFileNode.ProcessHelpFileSection(xname.SelectSingleNode(HelpFileNode.HELPFILENODENAME));
            }
            // quickpicks read before the features were available are read again here
            if (qpLoadFailed && Feats != null)
            {
                XmlNode xquickpicks = xname.SelectSingleNode("quickpicks");
                // The flag is set only when a quickpicks section exists and Feats was empty when
                // it was read, during install or modify.
                QPicks = MakeQPickFeaturesList(xquickpicks.ChildNodes, Feats);
                qpLoadFailed = false;
            }
            XmlNode xqpdetails = xname.SelectSingleNode("quickpicks");
            if (xqpdetails != null)
            {
                // Read whenever the section exists, whatever the run mode.
                List<QuickPickDetails> quickPickDetails = ProcessQuickPickDetails(xqpdetails.ChildNodes);
                if (quickPickDetails != null)
                {
                    state[StateConstants.QUICKPICKDETAILS] = quickPickDetails;
                }
            }
            XmlNode xinstallfeatures = xname.SelectSingleNode("installfeatures");
            if (xinstallfeatures != null)
            {
                XmlNodeList installFeatureNodes = xinstallfeatures.ChildNodes;
                // Runs after the walk, so install feature states apply to every feature, including
                // those from references.
                ProcessInstallFeatures(installFeatureNodes, Feats);
            }
            ProcessRoleSelections(state, xname);
            XmlNode xqpgroups = xname.SelectSingleNode("productqpgroups");
            if (xqpgroups != null)
            {
                XmlNodeList qpGroupNodes = xqpgroups.ChildNodes;
                List<QPGroups> qpGroups = ProcessQPGroups(qpGroupNodes);
                if (qpGroups != null)
                {
                    state[StateConstants.QPGROUPS] = qpGroups;
                }
            }
            XmlNode xsqlversions = xname.SelectSingleNode("SqlVersions");
            if (xsqlversions != null)
            {
                XmlNodeList sqlNodes = xsqlversions.ChildNodes;
                // The main node is passed so the sqloptional attribute can be read.
                List<SQLAnalysisDetails> sqlDetails = ProcessSQLAnalysisSection(sqlNodes, xname);
                if (sqlDetails != null)
                {
                    state[StateConstants.SQLVERSIONS] = sqlDetails;
                }
                XmlAttributeCollection sqlAtts = xsqlversions.Attributes;
                if (sqlAtts != null)
                {
                    XmlNode sqlAtt = sqlAtts.GetNamedItem("nosqldetectmsg");
                    if (sqlAtt != null)
                    {
                        state[StateConstants.NO_SQL_PRESENT_IN_SYSTEM] = sqlAtt.Value;
                    }
                    sqlAtt = sqlAtts.GetNamedItem("unsupportedsqldetectmsg");
                    if (sqlAtt != null)
                    {
                        state[StateConstants.OLD_UNSUPPORTED_SQL_IN_SYSTEM] = sqlAtt.Value;
                    }
                    sqlAtt = sqlAtts.GetNamedItem("futuresqldetectmsg");
                    if (sqlAtt != null)
                    {
                        state[StateConstants.FUTURE_SQL_PRESENT_IN_SYSTEM] = sqlAtt.Value;
                    }
                    sqlAtt = sqlAtts.GetNamedItem("updateinstructiontext");
                    if (sqlAtt != null)
                    {
                        state[StateConstants.UPDATE_SQL_OPTIONAL_INSTRUCTION_TEXT] = sqlAtt.Value;
                    }
                    else
                    {
                        // Defaults to "true" when the section has attributes but not this one.
                        state[StateConstants.UPDATE_SQL_OPTIONAL_INSTRUCTION_TEXT] = "true";
                    }
                }
            }
            XmlNode xunupgraded = xname.SelectSingleNode("unupgradedproducts");
            if (xunupgraded != null)
            {
                XmlNodeList unUpgradedNodes = xunupgraded.ChildNodes;
                List<UnUpgradeProductDetails> unUpgradedProducts = ProcessUnUpgradedProductSection(unUpgradedNodes);
                if (unUpgradedProducts != null)
                {
                    state[StateConstants.UNUPGRADEDPRODUCTS] = unUpgradedProducts;
                }
            }
            XmlNode xindependentproducts = xname.SelectSingleNode("makeindependentproducts");
            if (xindependentproducts != null)
            {
                XmlNodeList independentNodes = xindependentproducts.ChildNodes;
                List<MakeProductsAsIndependentDetails> independentProducts = ReadMakeIndependentProductDetails(independentNodes);
                if (independentProducts != null)
                {
                    state[StateConstants.MAKEINDEPENDENTPRODUCTS] = independentProducts;
                }
            }
            XmlNode xrequiredfeatures = xname.SelectSingleNode("requiredfeatures");
            if (xrequiredfeatures != null)
            {
                // The state must hold a ManageUserProperties under USERPROPERTYMANAGER.
                ManageUserProperties userProperties = state[StateConstants.USERPROPERTYMANAGER] as ManageUserProperties;
                string requiredFeatures = ProcessRequiredFeatues(xrequiredfeatures.ChildNodes);
                if (requiredFeatures != null)
                {
                    // ProcessRequiredFeatues returns an empty string rather than null, so the
                    // property is stored even when no feature qualifies.
                    userProperties.StoreUserProperty("User.RequiredFeatureList", requiredFeatures);
                }
            }
            XmlNode xlicensefiles = xname.SelectSingleNode(StateConstants.LICENSEFILES);
            if (xlicensefiles != null)
            {
                // GetEulaInfo stores a list even when no entry qualifies.
                GetEulaInfo(state, xlicensefiles);
            }
            XmlNode xgraphiccontent = xname.SelectSingleNode("graphiccontent");
            if (xgraphiccontent != null)
            {
                GetGraphicsInfo(state, xgraphiccontent);
            }
            ProcessLanguageCodeSection(state, xname);
            XmlNode xupgradefeatures = xname.SelectSingleNode("upgradefeatures");
            if (xupgradefeatures != null)
            {
                XmlNodeList upgradeNodes = xupgradefeatures.ChildNodes;
                // upgradefeatures and upgraderequiredfeatures are parsed the same way and stored
                // under different keys.
                List<UpgradeRule> upgradeRules = ProcessUpgradeFeatures(upgradeNodes);
                if (upgradeRules != null)
                {
                    state[StateConstants.UPGRADERULES] = upgradeRules;
                }
            }
            XmlNode xupgraderequired = xname.SelectSingleNode("upgraderequiredfeatures");
            if (xupgraderequired != null)
            {
                XmlNodeList upgradeRequiredNodes = xupgraderequired.ChildNodes;
                List<UpgradeRule> explicitUpgradeRules = ProcessUpgradeFeatures(upgradeRequiredNodes);
                if (explicitUpgradeRules != null)
                {
                    state[StateConstants.EXPLICITUPGRADERULES] = explicitUpgradeRules;
                }
            }
            XmlNode xconfigurator = xname.SelectSingleNode("localizationsupport/resources/configurator");
            if (xconfigurator != null)
            {
                XmlNodeList resourceNodes = xconfigurator.ChildNodes;
                List<ConfiguratorResource> resources = ProcessConfiguratorResources(resourceNodes);
                if (resources != null)
                {
                    state[StateConstants.CONFIGURATORRESOURCES] = resources;
                }
            }
            XmlNode xindependentcomponents = xname.SelectSingleNode("independentcomponents");
            if (xindependentcomponents != null)
            {
                XmlNodeList componentNodes = xindependentcomponents.ChildNodes;
                List<IndependentComponent> components = ProcessIndependentComponent(componentNodes);
                if (components != null)
                {
                    state[StateConstants.INDEPENDENTCOMPONENTREFERENCE] = components;
                }
            }
            XmlNode xinstalllocation = xname.SelectSingleNode("defaultinstalllocation");
            if (xinstalllocation != null)
            {
                // Never null, because ProcessInstallLocation always returns an object.
                DefaultInstallLocationDetails installLocation = ProcessInstallLocation(xinstalllocation);
                if (installLocation != null)
                {
                    state[StateConstants.DEFAULTINSTALLLOCATION] = installLocation;
                }
            }
            XmlNode xreplacefiles = xname.SelectSingleNode("replacefiles");
            if (xreplacefiles != null)
            {
                XmlNodeList replaceNodes = xreplacefiles.ChildNodes;
                // Never null, because ProcessReplaceFiles always returns a list.
                List<ReplaceFilesDetails> replaceFiles = ProcessReplaceFiles(replaceNodes);
                if (replaceFiles != null)
                {
                    state[StateConstants.REPLACEFILES] = replaceFiles;
                }
            }
            // Stores options, flags and the collected collections, including Feats under
            // LISTFEATURENODES.
            AssignValuesToStateConstants(state, gotEvents, gotInstallEvents, xname, preInstFeats, minGuiValues);
            // This has to run last. It needs the HiddenInUI states that ProcessInstallFeatures
            // sets and the DisallowedPrereq states from every allow-for check. It also reads the
            // LISTFEATURENODES entry, which AssignValuesToStateConstants stores just above.
            CheckControlledFeaturesForMissingPrereqs(state);
        }

        /// <summary>
        /// Reads the languagecodes section
        /// </summary>
        /// <param name="_state">state object</param>
        /// <param name="xname">main product node</param>
        private void ProcessLanguageCodeSection(Hashtable _state, XmlNode xname)
        {
            // Codes are stored only when the section exists.
            XmlNode xlangcodes = xname.SelectSingleNode("languagecodes");
            if (xlangcodes != null)
            {
                Dictionary<string, string> langCodes = ProcessLanguageCodes(xlangcodes.ChildNodes);
                if (langCodes != null)
                {
                    _state[StateConstants.LANGUAGECODES] = langCodes;
                }
            }
        }

        /// <summary>
        /// Reads the productroleselections section
        /// </summary>
        /// <param name="_state">state object</param>
        /// <param name="xname">main product node</param>
        private void ProcessRoleSelections(Hashtable _state, XmlNode xname)
        {
            // Selections are stored only when the section exists.
            XmlNode xroles = xname.SelectSingleNode("productroleselections");
            if (xroles != null)
            {
                XmlNodeList roleNodes = xroles.ChildNodes;
                Hashtable userSelections = ProcessUserSelections(roleNodes);
                if (userSelections != null)
                {
                    _state[StateConstants.USERSELECTIONS] = userSelections;
                }
            }
        }

        /// <summary>
        /// Pushes the collected details to the state object
        /// </summary>
        private void AssignValuesToStateConstants(Hashtable _state, bool GotEvents, bool GotInstallEvents, XmlNode xname, List<PreInstallFeatureNode> preInstFeats, Dictionary<string, string> minGuiValues)
        {
            // Stored before being filled; it is the same object, so the values set by
            // ProcessOptions are visible through the state.
            CInstallOptions options = new CInstallOptions();
            _state[StateConstants.OPTIONS] = options;
            XmlNode xoptions = xname.SelectSingleNode("options");
            if (xoptions != null)
            {
                // Without an options section, the options keep the defaults of a fresh
                // CInstallOptions.
                ProcessOptions(xoptions, options);
            }
            // Stored as 0 or 1 rather than as bools.
            _state[StateConstants.FOUNDEVENTS] = 0;
            _state[StateConstants.FOUNDINSTALLEVENTS] = 0;
            if (GotEvents)
            {
                _state[StateConstants.FOUNDEVENTS] = 1;
            }
            if (GotInstallEvents)
            {
                _state[StateConstants.FOUNDINSTALLEVENTS] = 1;
            }
            // Stored by reference, so the changes CheckControlledFeaturesForMissingPrereqs makes
            // afterwards are visible through the state.
            _state[StateConstants.LISTFEATURENODES] = Feats;
            _state[StateConstants.CUSTOMINSTALLATIONCHECK] = "check";
            ProcessFeatures(_state, xname);
            ProcessQuickpicks(_state, xname);
            if (preInstFeats != null)
            {
                _state[StateConstants.LISTPREINSTALLFEATURES] = preInstFeats;
            }
            if (minGuiValues != null)
            {
                _state[StateConstants.LISTMINGUIVALUES] = minGuiValues;
            }
            if (ComponentARPEnties != null)
            {
                _state[StateConstants.COMPONENTARPENTRYXMLFILES] = ComponentARPEnties;
            }
            if (ComponentMSIGuids != null)
            {
                _state[StateConstants.COMPONENTMSIGUIDS] = ComponentMSIGuids;
            }
            if (repairComponentMSIGuids != null)
            {
                _state[StateConstants.REPAIRMSIGUIDS] = repairComponentMSIGuids;
            }
            // Stored as is, which is null when a referenced quick pick file failed to load.
            _state[StateConstants.LISTQUICKPICKNODES] = QPicks;
            _state[StateConstants.PRODUCTQUICKPICKNODES] = ProductQuickPicks;
            _state[StateConstants.LISTMSIS] = ListMsis;
            _state[StateConstants.LISTMSIPRODUCTGUIDS] = ProductCodes;
            // These three are stored only when they hold entries.
            if (LocationAndUnAvaiableUpgradeIdList.Count > 0)
            {
                _state[StateConstants.UNAVAILABLE_UPGRADEIDS] = LocationAndUnAvaiableUpgradeIdList;
            }
            if (UnAvaiableUpgradeIdAndDisplayVersionList.Count > 0)
            {
                _state[StateConstants.UNAVAILABLE_UPGRADEIDS_VERSIONS] = UnAvaiableUpgradeIdAndDisplayVersionList;
            }
            if (UnAvailableProductGuids.Count > 0)
            {
                _state[StateConstants.UNAVAILABLE_PRODUCTGUIDS] = UnAvailableProductGuids;
            }
        }

        /// <summary>
        /// Reads the selection mode of the quickpicks section
        /// </summary>
        private static void ProcessQuickpicks(Hashtable _state, XmlNode xname)
        {
            XmlNode xquickpicks = xname.SelectSingleNode("quickpicks");
            if (xquickpicks != null)
            {
                XmlAttributeCollection qpAtts = xquickpicks.Attributes;
                if (qpAtts != null)
                {
                    // The multi-select value is stored as text, unchanged.
                    XmlNode selectMode = qpAtts.GetNamedItem("multi-select");
                    if (selectMode != null)
                    {
                        _state[StateConstants.QPSELECTMODE] = selectMode.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the removerequired attribute of the features section
        /// </summary>
        private static void ProcessFeatures(Hashtable _state, XmlNode xname)
        {
            XmlNode xfeatures = xname.SelectSingleNode("features");
            if (xfeatures != null)
            {
                XmlAttributeCollection featAtts = xfeatures.Attributes;
                if (featAtts != null)
                {
                    // The removerequired value is stored as text, unchanged.
                    XmlNode removeRequired = featAtts.GetNamedItem("removerequired");
                    if (removeRequired != null)
                    {
                        _state[StateConstants.REQUIREMSIREMOVE] = removeRequired.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Processes the child sections of the main product node in document order
        /// </summary>
        private void ProcessSetupXMLSections(string ProdGuid, ref bool GotEvents, ref bool GotInstallEvents, ref bool QPLoadFailed, XmlNode xname, ref List<PreInstallFeatureNode> preInstFeats, ref Dictionary<string, string> minGuiValues)
        {
            // Children are handled in document order, with names compared ignoring case. A
            // features section before products lets feature references read products first. A
            // quickpicks section before any feature sets the retry flag.
            foreach (XmlNode xn in xname.ChildNodes)
            {
                if (string.Compare(xn.Name, "features", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    XmlNodeList featureNodes = xn.ChildNodes;
                    // The main product id is passed so inline features record their MSI guids
                    // against it.
                    MakeFeaturesList(featureNodes, ProdGuid);
                }
                else if (string.Compare(xn.Name, "preinstallfeatures", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    XmlNodeList preInstallNodes = xn.ChildNodes;
                    // A second preinstallfeatures section replaces the first result.
                    preInstFeats = MakePreInstallFeaturesList(preInstallNodes);
                }
                else if (string.Compare(xn.Name, "minguiresponsefilevalues", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    XmlNodeList minGuiNodes = xn.ChildNodes;
                    // A second minguiresponsefilevalues section replaces the first result.
                    minGuiValues = ReadMinGuiResponseFileValue(minGuiNodes);
                }
                else if (string.Compare(xn.Name, "quickpicks", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    QPLoadFailed = ProcessQuickPicksSection(QPLoadFailed, xn);
                }
                else if (string.Compare(xn.Name, "products", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    XmlNodeList productNodes = xn.ChildNodes;
                    MakeMsiList(productNodes);
                }
                else if (string.Compare(xn.Name, "events", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    ProcessEvents(ref GotEvents, ref GotInstallEvents, xn);
                }
                else if (string.Compare(xn.Name, "localizedlanaguages", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // The section name is compared with the spelling "localizedlanaguages"; a
                    // section spelled otherwise is ignored.
                    XmlAttributeCollection langAtts = xn.Attributes;
                    XmlNode prodGuidAtt = langAtts.GetNamedItem("ProductGuid");
                    string sProdGuid = null;
                    if (prodGuidAtt != null)
                    {
                        sProdGuid = prodGuidAtt.Value;
                    }
                    XmlNode prodNameAtt = langAtts.GetNamedItem("ProductName");
                    string sProdName = null;
                    if (prodNameAtt != null)
                    {
                        sProdName = prodNameAtt.Value;
                    }
                    XmlNodeList languageNodes = xn.ChildNodes;
                    // A missing ProductGuid or ProductName reaches MakeLanguageList as null.
                    MakeLanguageList(languageNodes, sProdGuid, sProdName);
                }
            }
        }

        /// <summary>
        /// Marks that events are present and whether an install event is present
        /// </summary>
        private static void ProcessEvents(ref bool GotEvents, ref bool GotInstallEvents, XmlNode xn)
        {
            // Set as soon as an events section exists, even an empty one.
            GotEvents = true;
            foreach (XmlNode eventNode in xn.ChildNodes)
            {
                if (eventNode.NodeType == XmlNodeType.Element)
                {
                    XmlAttributeCollection eventAtts = eventNode.Attributes;
                    if (eventAtts != null)
                    {
                        XmlAttribute nameAtt = eventAtts["name"];
                        if (nameAtt != null)
                        {
                            string eventName = nameAtt.Value;
                            // Only the name "install", in any case, counts. The first one found
                            // ends the scan.
                            if (eventName != null && eventName.ToLower() == "install")
                            {
                                GotInstallEvents = true;
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the quickpicks when the features are already known, otherwise flags them for later
        /// </summary>
        private bool ProcessQuickPicksSection(bool QPLoadFailed, XmlNode xn)
        {
            // Uninstall neither builds quick picks nor sets the retry flag.
            if (Helper.DoingInstall(InstallState) || Helper.DoingModify(InstallState))
            {
                // Quick picks copy existing features, so they are built only when some feature is
                // already known.
                if (Feats != null && Feats.Count > 0)
                {
                    XmlNodeList qpNodes = xn.ChildNodes;
                    QPicks = MakeQPickFeaturesList(qpNodes, Feats);
                }
                else
                {
                    // The constructor builds them again after the walk.
                    QPLoadFailed = true;
                }
            }
            return QPLoadFailed;
        }

        /// <summary>
        /// Reads the prerequisitesmap and prerequiseteswitch sections
        /// </summary>
        private void GetPrerequisiteDetails(Hashtable _state, XmlNode xname)
        {
            // The map is stored only when the section exists.
            XmlNode xprereqmap = xname.SelectSingleNode("prerequisitesmap");
            if (xprereqmap != null)
            {
                XmlNodeList prereqNodes = xprereqmap.ChildNodes;
                List<PrerequisitesMap> prereqMap = ProcessPrerequisites(ActualInstallFolder, prereqNodes);
                if (prereqMap != null)
                {
                    _state[StateConstants.PREREQUISITESMAP] = prereqMap;
                }
            }
            if (LocalizedLangs != null)
            {
                _state[StateConstants.LOCALIZEDLANGUAGES] = LocalizedLangs;
            }
            // Switches are stored only when the section exists.
            XmlNode xprereqswitch = xname.SelectSingleNode("prerequisiteswitch");
            if (xprereqswitch != null)
            {
                XmlNodeList switchNodes = xprereqswitch.ChildNodes;
                Dictionary<string, string> switches = ProcessPrerequisiteSwitches(switchNodes);
                if (switches != null)
                {
                    _state[StateConstants.SWITCHPREQISITES] = switches;
                }
            }
        }

        /// <summary>
        /// Reads the attributes of the main product node
        /// </summary>
        private void GetProductDetails(Hashtable _state, ref string ProdName, ref string ProdGuid, ref string UpgradeGuid, ref string OldProductGuid, ref string licenseFilePath, ref string msiBrandingFilePath, BrandInfo xmlBrandInfo, XmlAttributeCollection xatts)
        {
            // id and upgradeid are required on mainproduct.
            ProdGuid = xatts.GetNamedItem("id").Value;
            UpgradeGuid = xatts.GetNamedItem("upgradeid").Value;
            // oldproductguid is stored under two keys.
            if (xatts["oldproductguid"] != null)
            {
                OldProductGuid = xatts.GetNamedItem("oldproductguid").Value;
                _state[StateConstants.OLDPRODUCTGUID] = OldProductGuid;
                _state[StateConstants.OLDMAINPRODUCTID] = OldProductGuid;
            }
            _state[StateConstants.MAINPRODUCTGUID] = ProdGuid;
            _state[StateConstants.MAINUPGRADEGUID] = UpgradeGuid;
            ReportErrors reportErrors = new ReportErrors(_state);
            if (reportErrors != null)
            {
                reportErrors.AddTraceErr();
            }
            // Runs only for install or upgrade.
            CopyExternalFolderToCache(_state);
            // The product name becomes its brand-neutral form before it is stored.
            GetBrandingInfo(_state, ref ProdName, ref licenseFilePath, ref msiBrandingFilePath, xmlBrandInfo);
            _state[StateConstants.MAINPRODUCTNAME] = ProdName;
            _state[StateConstants.REPORTERRORS] = reportErrors;
            Trace.WriteLine("Starting trace for forms loading...", TraceEventType.Information.ToString());
            Trace.WriteLine("Main guid = " + _state[StateConstants.MAINPRODUCTGUID]?.ToString() + " Upgrade guid = " + _state[StateConstants.MAINUPGRADEGUID]?.ToString(), TraceEventType.Information.ToString());
            if (xatts["publisher"] != null)
            {
                // Each optional attribute passes through GetBrandNeutralInfo before it is stored.
                _state[StateConstants.PUBLISHER] = xmlBrandInfo.GetBrandNeutralInfo(xatts.GetNamedItem("publisher").Value);
            }
            if (xatts["buildversion"] != null)
            {
                _state[StateConstants.BUILDVERSION] = xmlBrandInfo.GetBrandNeutralInfo(xatts.GetNamedItem("buildversion").Value);
            }
            if (xatts["displayversion"] != null)
            {
                _state[StateConstants.DISPLAYVERSION] = xmlBrandInfo.GetBrandNeutralInfo(xatts.GetNamedItem("displayversion").Value);
            }
            if (xatts["helplink"] != null)
            {
                _state[StateConstants.HELPLINK] = xmlBrandInfo.GetBrandNeutralInfo(xatts.GetNamedItem("helplink").Value);
            }
            if (xatts["CDVolumeLabel"] != null)
            {
                _state[StateConstants.COREPRODUCTVOLUMELABEL] = xmlBrandInfo.GetBrandNeutralInfo(xatts.GetNamedItem("CDVolumeLabel").Value);
            }
            if (xatts["CustomInstallFolder"] != null)
            {
                _state[StateConstants.CUSTOMINSTALFOLDER] = xmlBrandInfo.GetBrandNeutralInfo(xatts.GetNamedItem("CustomInstallFolder").Value);
            }
            _state[StateConstants.MARKINSTALLEDFEATURES] = 0;
            if (xatts["IsCoreSoftware"] != null)
            {
                // ISCORESW is set only when the attribute exists. processingFeatureRef needs it,
                // so without IsCoreSoftware any featureref shows the message and ends the process.
                _state[StateConstants.ISCORESW] = xatts.GetNamedItem("IsCoreSoftware").Value;
                if (xatts["ARPEntry"] != null)
                {
                    string arpEntry = xatts.GetNamedItem("ARPEntry").Value;
                    _state[StateConstants.ARPENTRY] = arpEntry;
                }
                // The component product name is looked up only in modify mode, and only when a
                // component guid is known.
                if (bModifyMode && _state[StateConstants.COMPONENTPRODUCTGUID] != null)
                {
                    _state[StateConstants.COMPONENTPRODUCTNAME] = GetComponentProductName(Path.GetDirectoryName(_state[StateConstants.XMLFILE] as string), _state[StateConstants.COMPONENTPRODUCTGUID].ToString());
                }
            }
            if (xatts["MaintMode"] != null)
            {
                _state[StateConstants.MAINTMODE] = xatts.GetNamedItem("MaintMode").Value;
            }
            else
            {
                // MaintMode defaults to "yes".
                _state[StateConstants.MAINTMODE] = "yes";
            }
            if (xatts["stealing"] != null)
            {
                _state[StateConstants.STEALING] = xatts.GetNamedItem("stealing").Value;
            }
            else
            {
                // stealing defaults to "yes".
                _state[StateConstants.STEALING] = "yes";
            }
            GetCheckForUpgradeAttribute(_state, xatts);
            // Set last; every later method that builds paths needs it.
            ActualInstallFolder = Path.GetDirectoryName(_state[StateConstants.XMLFILE] as string);
        }

        /// <summary>
        /// Reads the checkforupgrades attribute, default is on
        /// </summary>
        private static void GetCheckForUpgradeAttribute(Hashtable _state, XmlAttributeCollection xatts)
        {
            if (xatts["checkforupgrades"] != null)
            {
                string checkForUpgrades = xatts.GetNamedItem("checkforupgrades").Value;
                // "off" in any case is stored as written, for example "OFF". Any other value, or a
                // missing attribute, stores "on".
                if (string.Compare(checkForUpgrades, "off", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    _state[StateConstants.CHECKFORUPGRADES] = checkForUpgrades;
                    return;
                }
                _state[StateConstants.CHECKFORUPGRADES] = "on";
                return;
            }
            _state[StateConstants.CHECKFORUPGRADES] = "on";
        }

        /// <summary>
        /// Copies the external folder to the cache folder when the brand info is not there yet
        /// </summary>
        private static void CopyExternalFolderToCache(Hashtable _state)
        {
            if (Helper.DoingInstall(_state) || Helper.DoingUpgrade(_state))
            {
                string installInfoDir = _state[StateConstants.INSTALLINFODIR] as string;
                // The external folder is copied into INSTALLINFODIR only while the brand info file
                // is missing there.
                if (!File.Exists(Path.Combine(installInfoDir, StateConstants.BRANDINFO_XMLPATH)))
                {
                    Trace.WriteLine("Brandinfo.xml is not found in the cache folder", TraceEventType.Information.ToString());
                    string sourceFolder = Path.Combine(Path.GetDirectoryName(_state[StateConstants.XMLFILE] as string), StateConstants.EXTERNAL_FOLDER);
                    string targetFolder = Path.Combine(installInfoDir, StateConstants.EXTERNAL_FOLDER);
                    CopyDirectory.Copy(sourceFolder, targetFolder);
                }
            }
        }

        /// <summary>
        /// Reads the brand neutral product name and the branding file paths
        /// </summary>
        private static void GetBrandingInfo(Hashtable _state, ref string prodName, ref string licenseFilePath, ref string msiBrandingFilePath, BrandInfo xmlBrandInfo)
        {
            if (prodName != null)
            {
                prodName = xmlBrandInfo.GetBrandNeutralInfo(prodName);
                // TryGetValue sets the out value to null when the key is missing, and the state
                // entry is then skipped.
                xmlBrandInfo.m_BrandingMapDetails.TryGetValue("licenseagreement", out licenseFilePath);
                if (licenseFilePath != null)
                {
                    _state[StateConstants.LICENSEFILE_PATH] = licenseFilePath;
                }
                xmlBrandInfo.m_BrandingMapDetails.TryGetValue("msibrandinginfo", out msiBrandingFilePath);
                if (msiBrandingFilePath != null)
                {
                    _state[StateConstants.MSIBRANDING_PATH] = msiBrandingFilePath;
                }
                // The branding map is also placed in a static field of CommonUtil.
                CommonUtil.m_BrandingMapDetails = xmlBrandInfo.m_BrandingMapDetails;
            }
        }

        /// <summary>
        /// Reads the graphiccontent section
        /// </summary>
        private static void GetGraphicsInfo(Hashtable _state, XmlNode xGraphicContent)
        {
            XmlNode firstNode = null;
            XmlAttributeCollection graphicAtts = null;
            XmlNode cycleTime = null;
            XmlNode loopImages = null;
            XmlNode showAllImages = null;
            // Only the first child is read. If that child is a comment or text, nothing is stored.
            firstNode = xGraphicContent.ChildNodes[0];
            if (firstNode != null)
            {
                graphicAtts = firstNode.Attributes;
            }
            if (graphicAtts != null)
            {
                cycleTime = graphicAtts.GetNamedItem("cycletime");
                loopImages = graphicAtts.GetNamedItem("loopimages");
                showAllImages = graphicAtts.GetNamedItem("showallimages");
            }
            if (cycleTime != null)
            {
                _state[StateConstants.CYCLETIME] = cycleTime.Value;
            }
            if (loopImages != null)
            {
                _state[StateConstants.LOOPIMAGES] = loopImages.Value;
            }
            if (showAllImages != null)
            {
                _state[StateConstants.SHOWALLIMAGES] = showAllImages.Value;
            }
        }

        /// <summary>
        /// Reads the license files section
        /// </summary>
        private void GetEulaInfo(Hashtable _state, XmlNode xLicenseFiles)
        {
            XmlNodeList licenseNodes = xLicenseFiles.ChildNodes;
            List<EULAInfo> eulaList = new List<EULAInfo>();
            foreach (XmlNode licenseNode in licenseNodes)
            {
                if (licenseNode != null && licenseNode.NodeType == XmlNodeType.Element)
                {
                    string sOwnerGuid = null;
                    string sDisplayName = null;
                    string sFileName = null;
                    string sFeatureList = null;
                    string sFeatureParentList = null;
                    bool bAllFeatures = false;
                    XmlAttributeCollection licenseAtts = licenseNode.Attributes;
                    XmlNode ownerGuidAtt = licenseAtts.GetNamedItem("ownerguid");
                    XmlNode displayNameAtt = licenseAtts.GetNamedItem("displayname");
                    XmlNode fileNameAtt = licenseAtts.GetNamedItem("filename");
                    XmlNode featureListAtt = licenseAtts.GetNamedItem("featurelist");
                    XmlNode featureParentListAtt = licenseAtts.GetNamedItem("featureparentlist");
                    if (ownerGuidAtt != null)
                    {
                        sOwnerGuid = ownerGuidAtt.Value;
                    }
                    if (displayNameAtt != null)
                    {
                        sDisplayName = displayNameAtt.Value;
                    }
                    if (fileNameAtt != null)
                    {
                        sFileName = fileNameAtt.Value;
                    }
                    // featurelist takes precedence; featureparentlist is read only when
                    // featurelist is absent.
                    if (featureListAtt != null)
                    {
                        sFeatureList = featureListAtt.Value;
                    }
                    else if (featureParentListAtt != null)
                    {
                        sFeatureParentList = featureParentListAtt.Value;
                    }
                    // With neither list, the license applies to all features.
                    if (sFeatureList == null && sFeatureParentList == null)
                    {
                        bAllFeatures = true;
                    }
                    // Entries without an owner guid, display name or file name are dropped.
                    if (!string.IsNullOrEmpty(sOwnerGuid) && !string.IsNullOrEmpty(sDisplayName) && !string.IsNullOrEmpty(sFileName))
                    {
                        eulaList.Add(new EULAInfo(sOwnerGuid, sDisplayName, sFileName, sFeatureList, sFeatureParentList, bAllFeatures));
                    }
                }
            }
            // Stored even when the list is empty.
            _state[StateConstants.EULAINFO] = eulaList;
        }

        /// <summary>
        /// Reads the SqlVersions section
        /// </summary>
        /// <param name="xNodes">sql version nodes</param>
        /// <param name="xName">main product node</param>
        /// <returns>list of sql analysis details</returns>
        public List<SQLAnalysisDetails> ProcessSQLAnalysisSection(XmlNodeList xNodes, XmlNode xName = null)
        {
            if (xNodes == null)
            {
                throw new ArgumentNullException("xNodes");
            }
            List<SQLAnalysisDetails> sqlList = new List<SQLAnalysisDetails>();
            bool bSqlOptional = false;
            // sqloptional is read from the SqlVersions node of xName and applied to every entry.
            // Without xName, it stays false.
            XmlNode xsqlversions = xName != null ? xName.SelectSingleNode("SqlVersions") : null;
            if (xsqlversions != null)
            {
                XmlAttributeCollection sqlAtts = xsqlversions.Attributes;
                if (sqlAtts != null)
                {
                    XmlNode sqlOptional = sqlAtts.GetNamedItem("sqloptional");
                    if (sqlOptional != null && string.Compare(sqlOptional.Value.ToLower(), "true", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        bSqlOptional = true;
                    }
                }
            }
            foreach (XmlNode xNode in xNodes)
            {
                if (xNode.NodeType == XmlNodeType.Element)
                {
                    XmlAttributeCollection sqlNodeAtts = xNode.Attributes;
                    XmlNode sectionAtt = sqlNodeAtts.GetNamedItem("section");
                    string sName = null;
                    string sSection = null;
                    XmlNode nameAtt = sqlNodeAtts.GetNamedItem("name");
                    if (nameAtt != null)
                    {
                        sName = nameAtt.Value;
                    }
                    if (sectionAtt != null)
                    {
                        sSection = sectionAtt.Value;
                    }
                    XmlNode locationAtt = sqlNodeAtts.GetNamedItem("location");
                    string sLocation = null;
                    if (locationAtt != null)
                    {
                        sLocation = locationAtt.Value;
                    }
                    // Nameless entries are skipped.
                    if (!string.IsNullOrEmpty(sName))
                    {
                        SQLAnalysisDetails sqlDetail = new SQLAnalysisDetails(sName, sLocation, sSection);
                        sqlDetail.SqlOptional = bSqlOptional;
                        sqlList.Add(sqlDetail);
                    }
                }
            }
            return sqlList;
        }

        /// <summary>
        /// Reads the unupgradedproducts section
        /// </summary>
        private List<UnUpgradeProductDetails> ProcessUnUpgradedProductSection(XmlNodeList xNodes)
        {
            if (xNodes == null)
            {
                throw new ArgumentNullException("xNodes");
            }
            List<UnUpgradeProductDetails> productList = new List<UnUpgradeProductDetails>();
            foreach (XmlNode xNode in xNodes)
            {
                if (xNode.NodeType == XmlNodeType.Element)
                {
                    XmlAttributeCollection productAtts = xNode.Attributes;
                    XmlNode oldMainProductAtt = productAtts.GetNamedItem("oldmainproductid");
                    string sName = null;
                    string sOldMainProductId = null;
                    XmlNode nameAtt = productAtts.GetNamedItem("name");
                    if (nameAtt != null)
                    {
                        sName = nameAtt.Value;
                    }
                    if (oldMainProductAtt != null)
                    {
                        sOldMainProductId = oldMainProductAtt.Value;
                    }
                    XmlNode oldOwnerAtt = productAtts.GetNamedItem("oldproductownerguid");
                    string sOldOwnerGuid = null;
                    if (oldOwnerAtt != null)
                    {
                        sOldOwnerGuid = oldOwnerAtt.Value;
                    }
                    XmlNode versionAtt = productAtts.GetNamedItem("version");
                    string sVersion = null;
                    if (versionAtt != null)
                    {
                        sVersion = versionAtt.Value;
                    }
                    // Nameless entries are skipped.
                    if (!string.IsNullOrEmpty(sName))
                    {
                        UnUpgradeProductDetails productDetail = new UnUpgradeProductDetails(sName, sOldMainProductId, sOldOwnerGuid, sVersion);
                        productList.Add(productDetail);
                    }
                }
            }
            return productList;
        }

        /// <summary>
        /// Reads the makeindependentproducts section
        /// </summary>
        private List<MakeProductsAsIndependentDetails> ReadMakeIndependentProductDetails(XmlNodeList xNodes)
        {
            if (xNodes == null)
            {
                throw new ArgumentNullException("xNodes");
            }
            List<MakeProductsAsIndependentDetails> productList = new List<MakeProductsAsIndependentDetails>();
            foreach (XmlNode xNode in xNodes)
            {
                if (xNode.NodeType == XmlNodeType.Element)
                {
                    XmlAttributeCollection productAtts = xNode.Attributes;
                    XmlNode oldMainProductAtt = productAtts.GetNamedItem("oldmainproductid");
                    string sName = null;
                    string sOldMainProductId = null;
                    XmlNode nameAtt = productAtts.GetNamedItem("name");
                    if (nameAtt != null)
                    {
                        sName = nameAtt.Value;
                    }
                    if (oldMainProductAtt != null)
                    {
                        sOldMainProductId = oldMainProductAtt.Value;
                    }
                    XmlNode oldOwnerAtt = productAtts.GetNamedItem("oldproductownerguid");
                    string sOldOwnerGuid = null;
                    if (oldOwnerAtt != null)
                    {
                        sOldOwnerGuid = oldOwnerAtt.Value;
                    }
                    XmlNode versionAtt = productAtts.GetNamedItem("version");
                    string sVersion = null;
                    if (versionAtt != null)
                    {
                        sVersion = versionAtt.Value;
                    }
                    XmlNode productGuidAtt = productAtts.GetNamedItem("productguid");
                    string sProductGuid = null;
                    if (productGuidAtt != null)
                    {
                        sProductGuid = productGuidAtt.Value;
                    }
                    // Nameless entries are skipped; other missing attributes reach the entry as
                    // null.
                    if (!string.IsNullOrEmpty(sName))
                    {
                        MakeProductsAsIndependentDetails productDetail = new MakeProductsAsIndependentDetails(sName, sOldMainProductId, sOldOwnerGuid, sVersion, sProductGuid);
                        productList.Add(productDetail);
                    }
                }
            }
            return productList;
        }
        #endregion
    }
}
