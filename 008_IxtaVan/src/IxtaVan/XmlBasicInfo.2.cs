/*
 * Builds the installer's in-memory model of a product from its setup XML and from the reference
 * XML files that document points to, then writes the results into the shared installation-state
 * Hashtable it is given. The constructor first records product details and the prerequisite maps.
 * It then walks the children of mainproduct in document order: products and productrefs become
 * MsiForInstall entries, features and featurerefs become FeatureNode entries, and quickpick
 * elements become cloned feature sets. Reference files are found under the setup folder during
 * install, or under owner-guid folders beside the cached setup folder during modify and uninstall,
 * with a support-folder fallback. Later steps rely on earlier ones: ActualInstallFolder and the
 * prerequisite maps must exist before sections are parsed, and the feature list must be in state
 * before follower features are disallowed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Xml;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Text;

namespace IxtaVan
{
	#region XmlBasicInfo

    /// <summary>
    /// XmlBasicInfo
    /// This class represents the basic configuration for the product.
    /// </summary>
	[Serializable()]
    public class XmlBasicInfo
	{
        /// <summary>
        /// The list of product codes associated with this product.
        /// </summary>
        List<string> ProductCodes = new List<string>();
        /// <summary>
        /// Receives the collection built by MakeQPickFeaturesList; each run of that method replaces
        /// it rather than merging. The constructor publishes it under LISTQUICKPICKNODES, and
        /// ProductQuickPicks on the next line under PRODUCTQUICKPICKNODES.
        /// </summary>
        FeatureCollection QPicks = new FeatureCollection();
        FeatureCollection ProductQuickPicks = new FeatureCollection();
        /// <summary>
        /// Master feature list shared by the feature builders. MakeFeaturesList and
        /// processingFeatureRef add to it, MakeQPickFeaturesList clones from it, and the
        /// install-feature pass marks states on its nodes. It is created here, so it is never null.
        /// </summary>
        FeatureCollection Feats = new FeatureCollection();
        /// <summary>
        /// Every MsiForInstall made by MakeMsi is appended here, in the order that products,
        /// product references and feature-supplied products are met.
        /// </summary>
        MsiCollection ListMsis = new MsiCollection();
        
        /// <summary>
        /// A dictionary containing all installation run time variables.
        /// </summary>
		Hashtable InstallState = new Hashtable();

		/// <summary>The XmlDocument that stores all the installation configuration information.</summary>
		private System.Xml.XmlDocument xdoc;

		/// <summary>
		/// Maps a product guid to the path of the reference XML file that first supplied it. It is
		/// filled only when a featureref pulls in a product not yet in ProductCodes, and it is
		/// published as COMPONENTARPENTRYXMLFILES.
		/// </summary>
		private SortedList<string, string> ComponentARPEnties = new SortedList<string, string>();
		/// <summary>
		/// Maps an MSI or product guid to an owner guid: the reference file's mainproduct id for
		/// referenced products, or the main product id for local id-style features. The first
		/// mapping recorded for a key is kept; later ones are skipped.
		/// </summary>
		private SortedList<string, string> ComponentMSIGuids = new SortedList<string, string>();
        /// <summary>
        /// For reference files found only in the support folder, maps the feature's relative
        /// location to its upgrade id, followed by a comma and any oldupgradeids. It is published
        /// to state only when it is non-empty.
        /// </summary>
        private SortedList<string, string> LocationAndUnAvaiableUpgradeIdList = new SortedList<string, string>();
        /// <summary>
        /// Maps each support-folder reference file's upgradeid to its displayversion. Entries are
        /// added with Add, so a second file with the same upgradeid throws inside
        /// MakeFeatureReferenceEntry, and that feature comes back null.
        /// </summary>
        private SortedList<string, string> UnAvaiableUpgradeIdAndDisplayVersionList = new SortedList<string, string>();

		/// <summary>
		/// Directory that holds the setup XML file named by XMLFILE in state. It stays null until
		/// the end of GetProductDetails, so every helper that combines paths with it must run after
		/// that call.
		/// </summary>
		private string ActualInstallFolder = null;

        /// <summary>
        /// Created in the constructor before the sections are parsed, because MakeMsiList calls
        /// ReadMSIBrandInfo on it as soon as the products section is done.
        /// </summary>
        private MSIBrandingInfo msBrandInfo = null;

        /// <summary>
        /// Copied from Helper.DoingModify in the constructor. It is passed to every
        /// CheckPrereqIniFile built by the allow and disallow checks, and it decides whether
        /// GetProductDetails looks up the component product name.
        /// </summary>
        private bool bModifyMode;

        /// <summary>
        /// Running product counter. Each new MsiForInstall gets this value plus one as its order,
        /// and the field is incremented afterwards, so the first MSI gets order 1 and the second
        /// gets 2. Local products and referenced products share the sequence.
        /// </summary>
        private int orderfound;

        /// <summary>
        /// Keyed by product name. Each value holds the product guid and the language-to-location
        /// and language-to-comment maps read from one localized-languages section. It stays null
        /// while no such section has language elements.
        /// </summary>
        private SortedDictionary<string, LocalizedLanguages> LocalizedLangs = null;

        /// <summary>
        /// Keyed by product guid in braces; each value maps a language name to its owner guid. It
        /// stays null until a language with a non-blank owner guid is read.
        /// </summary>
        private SortedDictionary<string, SortedDictionary<string, string>> LocalizedProdGuidVsLanguagesDict = null;

        #region Methods for gathering required information from reference master xml file

        /// <summary>
        /// Finds the product element with the given guid in a reference document, turns it into an
        /// MsiForInstall with sLocation as the msipath prefix, and appends it to ListMsis. When no
        /// product matches, MakeMsi fails on the null node and the catch only traces. The product
        /// is then left out and orderfound is not advanced.
        /// </summary>
        private void GetProductReferenceInfo(XmlDocument XMLDoc, string ProductGuid, string sLocation)
        {
            MsiForInstall nm = null;
            try
            {
                // The guid is placed between single quotes, so the match is an exact,
                // case-sensitive comparison against the guid attribute.
                string XPathName = "//mainproduct/products/product[@guid='" + ProductGuid + "']";
                XmlNode xProduct = XMLDoc.SelectSingleNode(XPathName);
                Trace.WriteLine(string.Format("Fetching product information for {0}component ", ProductGuid), TraceEventType.Information.ToString());
                // orderfound is passed by value; MakeMsi uses orderfound + 1 as the order, and the
                // field is bumped only after the MSI is added, so the next product continues the
                // sequence.
                nm = MakeMsi(xProduct, orderfound, sLocation);
                ListMsis.AddOne(nm);
                orderfound++;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Not able to read the Product information for {0}", ProductGuid), TraceEventType.Warning.ToString());
                Trace.WriteLine(ex.StackTrace, TraceEventType.Error.ToString());
            }
        }
        /// <summary>
        /// Retrieves the feature Reference nodefrom Reference Xml file.
        /// </summary>
        /// <remarks>This fuction retrvies the feature node from the reference master xml file and create a feature node. Based on the productGuid and FeatureName this methods identifies the feature node in reference xml file.
        /// In few situations, this method also gets the productGuid if primary attribute is set to true.</remarks>
        /// <param name="xDoc">XmlDocument.</param>
        /// <param name="ownerGuid">Product guid.</param>
        /// <param name="refFeatName">Feature Name</param>
        /// <param name="refFeatureParent">Feature Name.</param>
        /// <param name="DefaultDesc">Default Description</param>
        /// <param name="ProductGuid">Product Guid.</param>
        /// <param name="bDVD_CD_Support">Bool value indicating whether this DVD/CD Support</param>
        /// <returns>FeatureNode</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122 oNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecurityCritical]
        private FeatureNode GetFeatureReferenceInfo(XmlDocument xDoc, string ownerGuid, string refFeatName, string DefaultDesc, string refFeatureParent, ref string ProductGuid, bool bDVD_CD_Support = false)
        {
            FeatureNode nf = null;
            try
            {
                // Selects by the id attribute. If nothing matches, GetFeatureNode receives null
                // and throws, and the catch turns that into a null return.
                string XPathName = "//mainproduct/features/feature[@id='" + refFeatName + "']";
                XmlNode xFeature = xDoc.SelectSingleNode(XPathName);
                // A null product guid means GetXmlAttributes records no ComponentMSIGuids entry
                // for this feature here; MakeFeatureReferenceEntry records the product's owner
                // mapping itself.
                nf = GetFeatureNode(xFeature, null, bDVD_CD_Support);
                nf.OwnerGuid = ownerGuid;
                // A non-null MSIProdGuid on the built node is handed back through the ref
                // parameter, so the caller can pull in the matching product element from the same
                // document.
                if ((nf.MSIProdGuid != null))
                {
                    ProductGuid = nf.MSIProdGuid;
                }
                // The parent comes from the featureref element in the main document and replaces
                // any parent read from the reference file's feature.
                nf.FeatureParent = refFeatureParent;
                // A non-empty defaultdesc from the featureref replaces the title read from the
                // reference file; a null or empty value keeps that title.
                if (!string.IsNullOrEmpty(DefaultDesc))
                {
                    nf.FeatureTitle = DefaultDesc;
                }
                return nf;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Not able to read the Feature information for {0}", refFeatName), TraceEventType.Warning.ToString());
                Trace.WriteLine(ex.StackTrace, TraceEventType.Error.ToString());
                return null;
            }
        }

        /// <summary>
        /// Chooses one child of a group element by asking every prerequisite map in state whether
        /// the child's chooseby value wins. It returns the chosen child, and that child's id
        /// through refName, or null when no child wins or anything throws. bSectionFound is handed
        /// to each GetReferenceWinner call, which may set it. MakeFeaturesList uses a false value
        /// to fall back to the group's first child.
        /// </summary>
        public XmlNode GroupReturnRefNode(XmlNode xmlRefNode, ref string refName, ref bool bSectionFound)
        {
            Trace.WriteLine("Entered in GroupRetrunRefNode");
            XmlNode productRef = null;
            // A null argument throws before the try block, so it reaches the caller instead of
            // being logged.
            if ((xmlRefNode == null))
            {
                throw new System.ArgumentNullException("xmlRefNode");
            }
            try
            {
                // Every child is tested even after a winner is found, because the break below
                // leaves only the inner loop. When several children win, the last one in document
                // order is returned.
                foreach (XmlNode xn in xmlRefNode)
                {
                    // The map list must already be in state under PREREQUISITESMAP; the
                    // constructor stores it before sections are parsed. If the list is missing,
                    // the inner foreach throws and the method returns null.
                    List<PrerequisitesMap> PreReqMaps = InstallState[StateConstants.PREREQUISITESMAP] as List<PrerequisitesMap>;
                    XmlAttributeCollection xatts = xn.Attributes;
                    // A child without chooseby or id passes null for that value. Comment and text
                    // children have no attribute collection, so they make the whole call return
                    // null through the catch.
                    XmlNode hAttr = xatts.GetNamedItem("chooseby");
                    XmlNode xname = xatts.GetNamedItem("id");
                    string groupName = null;
                    string GroupType = null;
                    if ((hAttr != null))
                    {
                        GroupType = hAttr.Value;
                    }
                    if ((xname != null))
                    {
                        groupName = xname.Value;
                    }
                    Trace.WriteLine(("Checking the "
                                    + (groupName + " Reference in the Feature group Section")), TraceEventType.Information.ToString());
                    foreach (PrerequisitesMap pMap in PreReqMaps)
                    {
                        // GetReferenceWinner receives the shared state and the caller's
                        // bSectionFound flag, so one map's result can set the flag for the rest of
                        // the scan.
                        bool reftem = pMap.GetReferenceWinner(GroupType, ref bSectionFound, InstallState);
                        if (reftem)
                        {
                            refName = groupName;
                            productRef = xn;
                            break;
                        }
                    }
                }
                Trace.WriteLine("Exited from GroupRetrunRefNode...", TraceEventType.Information.ToString());
                return productRef;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(("Unable to read feature group from xml file" + ex.StackTrace), TraceEventType.Warning.ToString());
                return null;
            }
        }

        /// <summary>
        /// Reads one product element into an MsiForInstall: the guid, the resolved msipath, the
        /// install and local directories, the command line, the primary install dir and two
        /// true/false flags. The guid is also appended to ProductCodes, which
        /// MakeFeatureReferenceEntry checks so that the same product is not pulled in twice. The
        /// order given to the MsiForInstall is the orderfound argument plus one; the parameter
        /// shadows the field, so the field itself is not changed here.
        /// </summary>
        private MsiForInstall MakeMsi(XmlNode ProductNode, int orderfound, string sLocation)
        {
            string ProductGuid = null;
            string MSIPath = null;
            string InstallDir = null;
            string LocalDir = null;
            string msiCmdLine = null;
            string PrimaryInstallDir = null;
            bool IsAuxiliaryProduct = false;
            bool IsUpgradeLocatorMSI = false;
            XmlAttributeCollection xatts = ProductNode.Attributes;
            XmlNode xname = xatts.GetNamedItem("guid");
            // guid and msipath are required. A missing one throws; GetProductReferenceInfo catches
            // and logs that, while from MakeMsiList the exception propagates out of the
            // constructor.
            ProductGuid = xname.Value.ToString();
            this.ProductCodes.Add(ProductGuid);
            xname = xatts.GetNamedItem("msipath");
            string ProductExecPath = this.ActualInstallFolder;
            // MINGUI must hold a bool in state; the unboxing cast throws if the entry is missing
            // or holds another type.
            bool bminGUI = (bool)this.InstallState[StateConstants.MINGUI];
            // When MINGUI is true, a non-empty MINGUISETUPPATH replaces the setup folder as the
            // base for the MSI path. An empty or non-string value falls back to
            // ActualInstallFolder.
            if ((bminGUI && InstallState.ContainsKey(StateConstants.MINGUISETUPPATH)))
            {
                ProductExecPath = this.InstallState[StateConstants.MINGUISETUPPATH] as string;
                if (string.IsNullOrEmpty(ProductExecPath))
                {
                    ProductExecPath = this.ActualInstallFolder;
                }
            }
            string absoluteFilePath = xname.Value;
            // With a location, msipath is taken relative to it: location Comp, msipath x.msi and
            // base C:\Setup give absoluteFilePath Comp\x.msi and MSIPath C:\Setup\Comp\x.msi.
            // Without a location, absoluteFilePath stays the raw msipath value.
            if ((sLocation != null))
            {
                absoluteFilePath = System.IO.Path.Combine(sLocation, xname.Value);
                MSIPath = System.IO.Path.Combine(ProductExecPath, absoluteFilePath);
                // GetFullPath collapses . and .. segments, so ..\Other\x.msi under C:\Setup\Main
                // becomes C:\Setup\Other\x.msi.
                MSIPath = System.IO.Path.GetFullPath(MSIPath);
            }
            else
            {
                MSIPath = System.IO.Path.Combine(ProductExecPath, xname.Value);
                MSIPath = System.IO.Path.GetFullPath(MSIPath);
            }
            xname = xatts.GetNamedItem("installdir");
            if ((xname != null))
            {
                InstallDir = xname.Value.ToString();
            }
            // Only the first segment of localdirectory is passed through GetBrandNeutralInfo,
            // using branding from the setup folder. The remaining segments are rejoined unchanged
            // with the platform separator, so A\B\C becomes whatever is returned for A, followed
            // by \B\C.
            xname = xatts.GetNamedItem("localdirectory");
            if ((xname != null))
            {
                LocalDir = xname.Value.ToString();
                BrandInfo brdInfo = new BrandInfo(this.ActualInstallFolder);
                string[] locDir = LocalDir.Split(Path.DirectorySeparatorChar);
                string dirName = brdInfo.GetBrandNeutralInfo(locDir[0]);
                locDir[0] = dirName;
                LocalDir = locDir[0];
                for (int count = 1; (count < locDir.Length); count++)
                {
                    LocalDir = (LocalDir 
                                + (Path.DirectorySeparatorChar + locDir[count]));
                }
            }
            xname = xatts.GetNamedItem("msicmd");
            if ((xname != null))
            {
                msiCmdLine = xname.Value;
            }
            xname = xatts.GetNamedItem("primaryinstalldir");
            if ((xname != null))
            {
                PrimaryInstallDir = xname.Value.ToString();
            }
            // auxiliary and upgradelocator become true only for the value true in any letter case;
            // any other value, or a missing attribute, leaves them false.
            xname = xatts.GetNamedItem("auxiliary");
            if (((xname != null) 
            && (xname.Value.ToString().ToLower() == "true")))
            {
                IsAuxiliaryProduct = true;
            }
            xname = xatts.GetNamedItem("upgradelocator");
            if (((xname != null) 
            && (xname.Value.ToString().ToLower() == "true")))
            {
                IsUpgradeLocatorMSI = true;
            }
            // The assignment inside the argument list changes only the local parameter, so the
            // MsiForInstall receives orderfound + 1.
            return new MsiForInstall(ProductGuid, MSIPath, InstallDir, LocalDir, msiCmdLine, (orderfound = (orderfound + 1)), absoluteFilePath, IsAuxiliaryProduct, PrimaryInstallDir, IsUpgradeLocatorMSI);
        }
        
        /// <summary>
        /// Loads a product's reference XML and adds the product with the given guid to ListMsis. It
        /// then maps that guid to the reference file's mainproduct id in ComponentMSIGuids, unless
        /// the guid is already mapped. A missing file is only traced, and load or parse failures
        /// are caught and traced, so in both cases the product is skipped.
        /// </summary>
        private void MakeProductReferenceEntry(string xmlReference, string productGuid, string location)
        {
            try
            {
                if (System.IO.File.Exists(xmlReference))
                {
                    XmlDocument xdoc = new XmlDocument();
                    // A null resolver stops the loader from fetching external entities or DTDs
                    // that the file references.
                    xdoc.XmlResolver = null;
                    xdoc.Load(xmlReference);
                    XmlNode xmProduct = xdoc.SelectSingleNode("mainproduct");
                    XmlAttributeCollection xatts = xmProduct.Attributes;
                    // mainproduct and its id attribute are required; without them the catch below
                    // logs the failure and the product is not added.
                    string sProdOwnerGuid = xatts.GetNamedItem("id").Value.ToString();
                    this.GetProductReferenceInfo(xdoc, productGuid, location);
                    // Only the first owner guid recorded for a product guid is kept.
                    if ((this.ComponentMSIGuids.ContainsKey(productGuid) == false))
                    {
                        this.ComponentMSIGuids.Add(productGuid, sProdOwnerGuid);
                    }
                }
                else
                {
                    Trace.WriteLine(string.Format("Reference File {0} does not exists", xmlReference), System.Diagnostics.TraceEventType.Information.ToString());
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Unable to open Reference File {0}", xmlReference) + ex.StackTrace, System.Diagnostics.TraceEventType.Error.ToString());
            }
        }
        
        #endregion

        #region Methods for building Master list of all Resources

        /// <summary>
        /// Creates the product/reference information based on this information.
        /// </summary>
        /// <param name="ProductNodes">List of product nodes.</param>
        /// <seealso cref="MsiForInstall"/>
        /// <seealso cref="GroupReturnRefNode"/>
        private void MakeMsiList(XmlNodeList ProductNodes) {
            // Handles three child kinds of the products section in document order. Names are
            // compared in lower case, and any other node, including comments, is ignored.
            foreach (XmlNode xn in ProductNodes) {
                string nodeName = xn.Name.ToLower();
                // A productrefgroup adds at most one referenced product: the child chosen by
                // GroupReturnRefNode, or nothing when no child wins.
                if (nodeName == "productrefgroup") {
                    string refName = null;
                    XmlNode productRef = null;
                    bool bSectionFound = false;
                    productRef = this.GroupReturnRefNode(xn, ref refName, ref bSectionFound);
                    if ((productRef != null)) {
                        this.processProductReferenceEntry(productRef);
                    }
                }
                else if (nodeName == "productref") {
                    this.processProductReferenceEntry(xn);
                }
                else if (nodeName == "product") {
                    // A local product resolves its msipath against the setup folder with no
                    // location prefix.
                    MsiForInstall nm = this.MakeMsi(xn, this.orderfound, null);
                    this.ListMsis.AddOne(nm);
                    this.orderfound++;
                }
            }
            // Branding is read for the MSIs collected up to this point; products that feature
            // references add later are appended to the list after this call.
            msBrandInfo.ReadMSIBrandInfo(ListMsis);
        }
        
        /// <summary>
        /// Resolves the reference XML for a productref element and passes that element's folder on
        /// as the MSI location prefix. During install the file is location under
        /// ActualInstallFolder. During modify or uninstall it is Setup.xml in the ownerguid folder
        /// beside the cached setup folder, so C:\Cache\Main gives C:\Cache\{owner}\Setup.xml.
        /// </summary>
        private void processProductReferenceEntry(XmlNode xmsi) {
            XmlAttributeCollection xatts = xmsi.Attributes;
            XmlNode xname = xatts.GetNamedItem("guid");
            string ProductGuid = null;
            if ((xname != null)) {
                ProductGuid = xname.Value;
            }
            XmlNode xlocation = xatts.GetNamedItem("location");
            string LocationPath = null;
            if ((xlocation != null)) {
                LocationPath = xlocation.Value;
            }
            XmlNode xName = xatts.GetNamedItem("ownerguid");
            string sOwnerGuid = null;
            if ((xName != null)) {
                sOwnerGuid = xName.Value;
            }
            string xmlReferenceFilePath;
            if ((Helper.DoingModify(this.InstallState) || Helper.DoingUnInstall(this.InstallState))) {
                string LowerDirectory = this.ActualInstallFolder;
                LowerDirectory = Path.GetDirectoryName(LowerDirectory);
                xmlReferenceFilePath = Path.Combine(LowerDirectory, sOwnerGuid);
                xmlReferenceFilePath = Path.Combine(xmlReferenceFilePath, "Setup.xml");
            }
            else
            {
                xmlReferenceFilePath = Path.Combine(this.ActualInstallFolder, LocationPath);
            }
            LocationPath = Path.GetDirectoryName(LocationPath);
            MakeProductReferenceEntry(xmlReferenceFilePath, ProductGuid, LocationPath);
        }

        /// <summary>
        /// Checks Prerequisites to see if quickpick allows for install per the "allowfor"
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122 oNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecurityCritical]
        private void CheckQPAllowFor(XmlAttributeCollection FeatAtts, FeatureNode nf)
        {
            string sDRReason = null;
            XmlNode xDisallowReason = FeatAtts.GetNamedItem("disallowreason");
            if (xDisallowReason != null)
            {
                sDRReason = xDisallowReason.Value.ToString();
            }
            // disallowreason is copied onto the node before any check runs, so a missing attribute
            // resets the reason to null even when the node stays allowed.
            nf.FeatureDisallowReason = sDRReason;
            // disallowfor disables the node when CheckSection returns zero or more and either any
            // prerequisite is met, or IsMinReqPrereq and CanInstallinFuture are both true. A
            // negative CheckSection result leaves the node unchanged.
            XmlNode xdisallowFor = FeatAtts.GetNamedItem("disallowfor");
            if (xdisallowFor != null)
            {
                // Each attribute gets its own CheckPrereqIniFile reader over the setup folder,
                // built with the current modify flag.
                CheckPrereqIniFile ipfile = new CheckPrereqIniFile(this.ActualInstallFolder, bModifyMode);
                int iret = ipfile.CheckSection(xdisallowFor.Value.ToString());
                if ((iret >= 0))
                {
                    bool bIsPrereqMeeting = ipfile.MeetsAnyPrereqForQP;
                    if (bIsPrereqMeeting)
                    {
                        nf.AddFeatureState(FeatureNode.FeatureStates.Disallowed);
                    }
                    else if (ipfile.IsMinReqPrereq && ipfile.CanInstallinFuture)
                    {
                        nf.AddFeatureState(FeatureNode.FeatureStates.Disallowed);
                    }
                }
            }
            // allowonlyfor disables the node only when no prerequisite is met, IsMinReqPrereq is
            // true and CanInstallinFuture is false. In the other not-met cases the return ends the
            // whole method, so an allowonlyforall attribute on the same element is then never
            // checked.
            XmlNode xAllowFor = FeatAtts.GetNamedItem("allowonlyfor");
            if (xAllowFor != null)
            {
                CheckPrereqIniFile ipfile = new CheckPrereqIniFile(this.ActualInstallFolder, bModifyMode);
                int iret = ipfile.CheckSection(xAllowFor.Value.ToString());
                if ((iret >= 0))
                {
                    bool bIsPrereqMeeting = ipfile.MeetsAnyPrereqForQP;
                    if (!bIsPrereqMeeting)
                    {
                        if (!ipfile.IsMinReqPrereq || ipfile.CanInstallinFuture)
                        {
                            return;
                        }
                        nf.AddFeatureState(FeatureNode.FeatureStates.Disallowed);
                    }
                }
            }
            // allowonlyforall uses MeetsAllPrereqForQP: with two prerequisites of which one is
            // met, allowonlyfor would pass but this check fails. Even then, the node is disabled
            // only when IsMinReqPrereq is true and CanInstallinFuture is false.
            XmlNode xAllowForAll = FeatAtts.GetNamedItem("allowonlyforall");
            if (xAllowForAll != null)
            {
                CheckPrereqIniFile ipfile = new CheckPrereqIniFile(this.ActualInstallFolder, bModifyMode);
                int iret = ipfile.CheckSection(xAllowForAll.Value.ToString());
                if ((iret >= 0))
                {
                    bool bIsPrereqMeeting = ipfile.MeetsAllPrereqForQP;
                    if (!bIsPrereqMeeting)
                    {
                        if (!ipfile.IsMinReqPrereq || ipfile.CanInstallinFuture)
                        {
                            return;
                        }
                        nf.AddFeatureState(FeatureNode.FeatureStates.Disallowed);
                    }

                }
            }

        }

        #endregion

        #region Methods for getting features

        /// <summary>
        /// Process the Quick Pick features.
        /// </summary>
        /// <param name="QPickNodes">The quickpick xmlnodes.</param>
        /// <param name="Feats">The Features previously created.</param>
        /// <remarks>
        /// Up to this point, Features were able to be built by walking the Componets in the MSI's for their dependencies.
        /// With Quick Pick overrides, we cannot walk features this way and must create them on the fly.  Therefore QuickPicks cannot be created until features
        /// are created.
        /// </remarks>
        /// <seealso cref="FeatureCollection"/>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122 oNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecurityCritical]
        private FeatureCollection MakeQPickFeaturesList(XmlNodeList QPickNodes, FeatureCollection Feats)
        {
            // Create the features for each of the quick pickds
            FeatureCollection qpFeatColl = new FeatureCollection();
            // Each quickpick yields one root node plus one clone of every matching feature from
            // Feats. Comment nodes are skipped, and elements with any other name add nothing.
            foreach (XmlNode xn in QPickNodes)
            {
                string quickPickName = null;
                bool IsProductQP = false;
                string[] FeatureNames = null;
                string QPDesc = null;
                string IsProductQPValue = null;
                string featurelist = null;
                XmlAttributeCollection QPAtts = null;
                if (xn.NodeType != XmlNodeType.Comment)
                {
                    if (xn.Name.ToLower() == "quickpick")
                    {
                        QPAtts = xn.Attributes;
                    }
                    else if (xn.Name.ToLower() == "quickpickref")
                    {
                        // For a quickpickref, the element's own attributes are used unless a
                        // quickpick in the referenced file has a name equal to its ID attribute.
                        QPAtts = xn.Attributes;
                        XmlNode QPLocation = QPAtts.GetNamedItem("location");
                        // The location is appended to the folder with no separator added, so it
                        // must start with one: C:\Setup plus \QP\picks.xml gives
                        // C:\Setup\QP\picks.xml.
                        string SqLocation = ActualInstallFolder + QPLocation.Value;
                        XmlNode FeatureID = QPAtts.GetNamedItem("ID");
                        XmlDocument QPA = new XmlDocument();
                        QPA.XmlResolver = null;
                        // Any load failure abandons the whole collection and returns null,
                        // discarding quickpicks already built. The constructor then stores that
                        // null in state.
                        try
                        {
                            QPA.Load(SqLocation);
                        }
                        catch (NullReferenceException nrex)
                        {
                            string sExceptionMsg = "Setup Xml error " + nrex.Message;
                            Trace.WriteLine(sExceptionMsg, TraceEventType.Error.ToString());
                            return null;
                        }
                        catch (XmlException xex)
                        {
                            string sExceptionMsg = "Setup Xml error " + xex.Message;
                            Trace.WriteLine(sExceptionMsg, TraceEventType.Error.ToString());
                            return null;
                        }
                        catch (ArgumentNullException anex)
                        {
                            string sExceptionMsg = "Setup Xml error " + anex.Message;
                            Trace.WriteLine(sExceptionMsg, TraceEventType.Error.ToString());
                            return null;
                        }
                        catch (ArgumentException argex)
                        {
                            string sExceptionMsg = "Setup Xml error " + argex.Message;
                            Trace.WriteLine(sExceptionMsg, TraceEventType.Error.ToString());
                            return null;
                        }
                        catch (System.IO.PathTooLongException ptlex)
                        {
                            string sExceptionMsg = "Setup Xml error " + ptlex.Message;
                            Trace.WriteLine(sExceptionMsg, TraceEventType.Error.ToString());
                            return null;
                        }
                        catch (System.IO.DirectoryNotFoundException dnfex)
                        {
                            string sExceptionMsg = "Setup Xml error " + dnfex.Message;
                            Trace.WriteLine(sExceptionMsg, TraceEventType.Error.ToString());
                            return null;
                        }
                        catch (System.IO.FileNotFoundException fnfex)
                        {
                            string sExceptionMsg = "Setup Xml error " + fnfex.Message;
                            Trace.WriteLine(sExceptionMsg, TraceEventType.Error.ToString());
                            return null;
                        }
                        catch (System.IO.IOException ioex)
                        {
                            string sExceptionMsg = "Setup Xml error " + ioex.Message;
                            Trace.WriteLine(sExceptionMsg, TraceEventType.Error.ToString());
                            return null;
                        }
                        catch (System.UnauthorizedAccessException uaex)
                        {
                            string sExceptionMsg = "Setup Xml error " + uaex.Message;
                            Trace.WriteLine(sExceptionMsg, TraceEventType.Error.ToString());
                            return null;
                        }
                        catch (System.NotSupportedException nsex)
                        {
                            string sExceptionMsg = "Setup Xml error " + nsex.Message;
                            Trace.WriteLine(sExceptionMsg, TraceEventType.Error.ToString());
                            return null;
                        }
                        catch (System.Security.SecurityException secex)
                        {
                            string sExceptionMsg = "Setup Xml error " + secex.Message;
                            Trace.WriteLine(sExceptionMsg, TraceEventType.Error.ToString());
                            return null;
                        }
                        // loading the quickpickref file to QPA
                        XmlNodeList QPNodes = QPA.GetElementsByTagName("quickpick");
                        // Every quickpick in the referenced file is compared, so when several
                        // share the name the last one supplies the attributes. The ref needs an ID
                        // attribute and each quickpick in the file needs a name, because both
                        // values are read without a null check.
                        foreach (XmlNode QP in QPNodes)
                        {
                            XmlAttributeCollection QPAttributes = QP.Attributes;
                            XmlNode FeatureName = QPAttributes.GetNamedItem("name");
                            if ((FeatureID.Value.CompareTo(FeatureName.Value) == 0))
                            {
                                QPAtts = QPAttributes;
                            }
                        }
                    }
                    if ((QPAtts != null))
                    {
                        XmlNode xname = QPAtts.GetNamedItem("name");
                        if ((xname != null))
                        {
                            quickPickName = xname.Value;
                        }
                        XmlNode xDescription = QPAtts.GetNamedItem("description");
                        if ((xDescription != null))
                        {
                            QPDesc = xDescription.Value;
                        }
                        XmlNode xProductQP = QPAtts.GetNamedItem("isproductqp");
                        if ((xProductQP != null))
                        {
                            IsProductQPValue = xProductQP.Value;
                            // isproductqp is matched case-sensitively: only the exact value true
                            // sets the flag.
                            if ((IsProductQPValue.CompareTo("true") == 0))
                            {
                                IsProductQP = true;
                            }
                        }
                        // The root node carries only the name and description; its allow and
                        // disallow state is then set from the same attributes.
                        FeatureNode nf = new FeatureNode(quickPickName, null, null, null, QPDesc, null, false, false, null);
                        nf.IsProductQP = IsProductQP;
                        CheckQPAllowFor(QPAtts, nf);
                        // The root is added before its cloned features, so it comes first in the
                        // returned collection.
                        qpFeatColl.AddFeature(nf);
                        XmlNode xfeaturelist = QPAtts.GetNamedItem("featurelist");
                        if ((xfeaturelist != null))
                        {
                            featurelist = xfeaturelist.Value;
                            // featurelist is split on commas with no trimming, so A, B yields A
                            // and a space-prefixed B that matches no feature. The attribute must
                            // be present, because FeatureNames is iterated below.
                            FeatureNames = System.Text.RegularExpressions.Regex.Split(featurelist, ",");
                        }

                        // Features named in optionalRequired are left out of this quickpick only
                        // when they are also not enabled; enabled ones are included as usual.
                        XmlNode optionalRequiredNode = QPAtts.GetNamedItem("optionalRequired");
                        List<string> optionalRequiredList = null;
                        if(optionalRequiredNode != null)
                        {
                            string optionalRequired = optionalRequiredNode.Value;
                            string[] optionalRequiredArray = optionalRequired.Split(new char[] { ',' });
                            optionalRequiredList = new List<string>(optionalRequiredArray);
                        }

                        // A listed name matches features whose FeatureParent or FeatureName equals
                        // it. Naming a parent therefore pulls in the parent itself and all of its
                        // direct children.
                        foreach (string fn in FeatureNames)
                        {
                            if (Feats != null)
                            {
                                foreach (FeatureNode nf2 in Feats)
                                {
                                    if ((nf2.FeatureParent == fn)
                                    || (nf2.FeatureName == fn))
                                    {
                                        if(optionalRequiredList != null && optionalRequiredList.Contains(nf2.FeatureName) && !nf2.IsEnabled)
                                        {
                                            continue;
                                        }

                                        // The quick pick trumps what if in the feature.
                                        ICloneable Tmp = nf2;
                                        // The clone goes into the quickpick collection while the
                                        // original stays in Feats, so changes to the clone do not
                                        // touch the master list.
                                        FeatureNode nf3 = Tmp.Clone() as FeatureNode;
                                        nf3.QPParent = quickPickName;
                                        // The original feature in Feats is tagged too, so a
                                        // feature matched by several quickpicks ends up with the
                                        // last quickpick's name there.
                                        nf2.QPParent = quickPickName;
                                        // QPParent was just set, so for a named quickpick the
                                        // clone's QPParentList gets a comma and that name
                                        // appended.
                                        if(nf2.QPParent != null)
                                        {
                                            nf3.QPParentList.Append(",");
                                            nf3.QPParentList.Append(nf2.QPParent);
                                        }
                                        qpFeatColl.AddFeature(nf3);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return qpFeatColl;
        }
        
        /// <summary>
        /// Retrieve that part of the xml from a Feature Reference XML file that we need to make the features.
        /// </summary>
        /// <param name="ReferenceXmlFileLocation">The xmlfile to use containing the feature description</param>
        /// <param name="FeatureName"></param>
        /// <returns>XmlNodeList</returns>
        private XmlNodeList GetFeatureReferenceList(string ReferenceXmlFileLocation, string FeatureName, string optionType)
        {
            try
            {
                // Returns the feature elements with the given name under the optionType section of
                // a reference file; the callers here pass installfeatures or upgradefeatures. A
                // missing file gives null without logging, and each listed exception is traced and
                // also yields null.
                XmlNodeList xFeatReferenceList = null;
                if (System.IO.File.Exists(ReferenceXmlFileLocation) == true)
                {
                    // For optionType installfeatures and name Core, the query is
                    // //mainproduct/installfeatures/feature[@name='Core'].
                    string XPathName = "//mainproduct/" + optionType + "/feature[@name='" + FeatureName + "']";
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.XmlResolver = null;
                    xDoc.Load(ReferenceXmlFileLocation);
                    xFeatReferenceList = xDoc.SelectNodes(XPathName);
                }
                return xFeatReferenceList;
            }
            catch (NullReferenceException xmlNullex)
            {
                Trace.WriteLine(xmlNullex.StackTrace, TraceEventType.Error.ToString());
            }
            catch (XmlException Xmlex)
            {
                Trace.WriteLine(Xmlex.StackTrace, TraceEventType.Error.ToString());
            }
            catch (ArgumentNullException argNullex)
            {
                Trace.WriteLine(argNullex.StackTrace, TraceEventType.Error.ToString());
            }
            catch (ArgumentException argex)
            {
                Trace.WriteLine(argex.StackTrace, TraceEventType.Error.ToString());
            }
            catch (System.IO.PathTooLongException ptlex)
            {
                Trace.WriteLine(ptlex.StackTrace, TraceEventType.Error.ToString());
            }
            catch (System.IO.DirectoryNotFoundException dnfex)
            {
                Trace.WriteLine(dnfex.StackTrace, TraceEventType.Error.ToString());
            }
            catch (System.IO.FileNotFoundException fnfex)
            {
                Trace.WriteLine(fnfex.StackTrace, TraceEventType.Error.ToString());
            }
            catch (System.IO.IOException ioex)
            {
                Trace.WriteLine(ioex.StackTrace, TraceEventType.Error.ToString());
            }
            catch (System.UnauthorizedAccessException uaex)
            {
                Trace.WriteLine(uaex.StackTrace, TraceEventType.Error.ToString());
            }
            catch (System.NotSupportedException nsex)
            {
                Trace.WriteLine(nsex.StackTrace, TraceEventType.Error.ToString());
            }
            catch (System.Xml.XPath.XPathException Xpathex)
            {
                Trace.WriteLine(Xpathex.StackTrace, TraceEventType.Error.ToString());
            }
            return null;
        }

       /// <summary>
        /// Retrieves the Feature references from the reference feature files.
        /// </summary>
        /// <param name="ReferenceXmlFileLocation"></param>
        /// <param name="ownerGuid">Product Guid.</param>
        /// <param name="FeatureName">Feature Attribute from FeatureRef XmlNode.</param>
        /// <param name="FeatureDefaultDesc">Default Description from FeatureRef XmlNode.</param>
        /// <param name="sLocation"></param>
        /// <param name="bDvd_Cd_Support">bool value indicating whether this is DVD/DC support or not.</param>
        /// <returns></returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122 oNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecurityCritical]
        private FeatureNode MakeFeatureReferenceEntry(string ReferenceXmlFileLocation, string ownerGuid, string FeatureName, string FeatureDefaultDesc, string FeatureParent, string sLocation, bool bDvd_Cd_Support = false)
        {
            FeatureNode nf = null;

            try
            {
                // A missing file leaves nf null, and the method returns null without tracing.
                if (System.IO.File.Exists(ReferenceXmlFileLocation) == true)
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.XmlResolver = null;
                    xDoc.Load(ReferenceXmlFileLocation);
                    XmlNode xmProduct = xDoc.SelectSingleNode("mainproduct");
                    XmlAttributeCollection xatts = xmProduct.Attributes;
                    XmlNode xname = xatts.GetNamedItem("id");
                    // The reference file's mainproduct id becomes the owner guid recorded for any
                    // product that the file supplies.
                    string sProdOwnerGuid = xname.Value.ToString();
                    string ProductGuid = null;
                    Trace.WriteLine(string.Format("Fetching feature information for {0} from {1}", FeatureName, ReferenceXmlFileLocation), TraceEventType.Information.ToString());
                    nf = GetFeatureReferenceInfo(xDoc, ownerGuid, FeatureName, FeatureDefaultDesc, FeatureParent, ref ProductGuid, bDVD_CD_Support: bDvd_Cd_Support);
                    // Features read from the support folder start disabled; all others start
                    // enabled.
                    if (bDvd_Cd_Support)
                    {
                        nf.IsEnabled = false;
                    }
                    else
                    {
                        nf.IsEnabled = true;
                    }
                    // Outside the support folder, a product guid carried by the feature pulls in
                    // that product once. ProductCodes is filled by MakeMsi, so a second feature
                    // pointing at the same product skips this block.
                    if (ProductGuid != null && !bDvd_Cd_Support)
                    {
                        if (!ProductCodes.Contains(ProductGuid))
                        {
                            Trace.WriteLine(string.Format("Fetching product information for {0} from {1}", ProductGuid, ReferenceXmlFileLocation), TraceEventType.Information.ToString());
                            GetProductReferenceInfo(xDoc, ProductGuid, sLocation);
                            // The ARP entry maps the product to the reference file path. The
                            // owner-guid mapping is added only together with a new ARP entry, and
                            // only if it is not already there.
                            if (!ComponentARPEnties.ContainsKey(ProductGuid))
                            {
                                ComponentARPEnties.Add(ProductGuid, ReferenceXmlFileLocation);
                                if (!ComponentMSIGuids.ContainsKey(ProductGuid))
                                {
                                    ComponentMSIGuids.Add(ProductGuid, sProdOwnerGuid);
                                }
                            }
                        }
                    }
                    else if (ProductGuid != null)
                    {
                        // Each support-folder location is recorded once. upgradeid and
                        // displayversion are required on mainproduct, and a non-blank
                        // oldupgradeids is appended: upgradeid U1 with oldupgradeids U0 stores
                        // U1,U0 for that location.
                        if (!LocationAndUnAvaiableUpgradeIdList.ContainsKey(sLocation) && bDvd_Cd_Support)
                        {
                            string sUpgradeId = xatts.GetNamedItem("upgradeid").Value.ToString();
                            string sDisplayVersion = xatts.GetNamedItem("displayversion").Value.ToString();
                            string sOldUpgradeIds = string.Empty;
                            // Add throws for an upgradeid that is already recorded, and the catch
                            // below turns that into a null feature.
                            UnAvaiableUpgradeIdAndDisplayVersionList.Add(sUpgradeId, sDisplayVersion);
                            XmlNode oldUpgradIdsNode = xatts.GetNamedItem("oldupgradeids");
                            if (oldUpgradIdsNode != null)
                            {
                                sOldUpgradeIds = oldUpgradIdsNode.Value.ToString();
                            }
                            if (!string.IsNullOrWhiteSpace(sOldUpgradeIds))
                            {
                                sUpgradeId += ",";
                                sUpgradeId += sOldUpgradeIds;
                            }
                            if (!string.IsNullOrWhiteSpace(sUpgradeId))
                            {
                                LocationAndUnAvaiableUpgradeIdList.Add(sLocation, sUpgradeId);
                            }
                        }
                                     
                    }
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine(String.Format("Unable to open Reference File {0}", ReferenceXmlFileLocation) + ex.StackTrace, System.Diagnostics.TraceEventType.Warning.ToString());
                return null;
            }
            return nf;
        }

        /// <summary>
        /// This method gets the technical implementation of the Feature.
        /// </summary>
        /// <param name="featNode">the XmlNode to use</param>
        /// <param name="productGuid">The product guid, if any</param>
        /// <returns>FeatureNode</returns>
        /// <seealso cref="FeatureNode"/>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122 oNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecurityCritical]
        private FeatureNode GetFeatureNode(XmlNode featNode, string productGuid = null, bool bDVD_CD_Support = false)
        {
            string FName = null;
            string FTitle = null;
            string FParent = null;
            string FConfigParent = null;
            string FPrereq = null;
            string FDesc = null;
            string MSIGUID = null;
            bool bIsMultipleInstall = false;
            bool bIsOverrideMultipleInstall = false;
            XmlAttributeCollection FeatAtts = featNode.Attributes;
            // Name, title, prereq, MSI guid and description come from GetXmlAttributes, which also
            // records the guid in ComponentMSIGuids for id-style features.
            GetXmlAttributes(productGuid, ref FName, ref FTitle, ref FPrereq, ref MSIGUID, ref FDesc, FeatAtts, bDVD_CD_Support);
            XmlNode Parent = FeatAtts.GetNamedItem("parent");
            if ((Parent != null))
            {
                FParent = Parent.Value;
            }
            // configparent defaults to parent, so a feature with parent P and no configparent gets
            // P for both values.
            XmlNode ConfigParent = FeatAtts.GetNamedItem("configparent");
            if ((ConfigParent != null))
            {
                FConfigParent = ConfigParent.Value;
            }
            else
            {
                // If no ConfigParent, than ConfigParent = Parent
                FConfigParent = FParent;
            }
            // The attribute name must match exactly, while its value is compared in lower case.
            // Values other than true or false leave the flag false.
            XmlNode xIsMultipleinstall = FeatAtts.GetNamedItem("IsMultipleInstall");
            if (xIsMultipleinstall != null)
            {
                if (string.Compare(xIsMultipleinstall.Value.ToLower(), "true") == 0)
                {
                    bIsMultipleInstall = true;
                }
                else if (string.Compare(xIsMultipleinstall.Value.ToLower(), "false") == 0)
                {
                    bIsMultipleInstall = false;
                }
            }
            XmlNode xIsOverrideMultipleinstall = FeatAtts.GetNamedItem("IsOverrideMultipleInstall");
            if (xIsOverrideMultipleinstall != null)
            {
                if (string.Compare(xIsOverrideMultipleinstall.Value.ToLower(), "true") == 0)
                {
                    bIsOverrideMultipleInstall = true;
                }
                else if (string.Compare(xIsOverrideMultipleinstall.Value.ToLower(), "false") == 0)
                {
                    bIsOverrideMultipleInstall = false;
                }
            }
            // Create the Feature node and store it.
            FeatureNode nf = null;
            nf = new FeatureNode(FName, FParent, FPrereq, MSIGUID, FDesc, FConfigParent, bIsMultipleInstall, bIsOverrideMultipleInstall, null);
            if (!string.IsNullOrEmpty(FTitle))
            {
                nf.FeatureTitle = FTitle; //to overwrite standard title (MSI) by optional title
            }
            // Allow and disallow states are applied once the node exists; processingFeatureRef may
            // later clear them and recompute them from the featureref's own attributes.
            CheckFeatureAllowFor(FeatAtts, nf);
            XmlNode xpreinstallfeaturepresent = FeatAtts.GetNamedItem("preinstallfeatures");
            if (xpreinstallfeaturepresent != null)
            {
                nf.preinstallfeatures = xpreinstallfeaturepresent.Value.ToString();
            }
            return nf;
        }

        /// <summary>
        /// Fills the feature fields from one of two element layouts. With a name attribute, only
        /// description is read besides name and prereq. Without one, id and guid are required, and
        /// the title comes from defaultdesc, replaced by title only when the support flag is set.
        /// The guid is mapped to productGuid in ComponentMSIGuids when the support flag is off, a
        /// product guid is given and the guid is not yet mapped. A missing prereq gives an empty
        /// string rather than null.
        /// </summary>
        private void GetXmlAttributes(string productGuid, ref string fname, ref string ftitle, ref string prereq, ref string MSIGuid, ref string description, XmlAttributeCollection FeatAtts, bool bDVD_CD_Support = false)
        {
            XmlNode xprereq = FeatAtts.GetNamedItem("prereq");
            if (xprereq != null)
            {
                prereq=xprereq.Value;
            }
            else
            {
                prereq = "";
            }
            XmlNode name = FeatAtts.GetNamedItem("name");
            if ((name != null))
            {
                fname = name.Value;
            }
            if ((name == null)) //if no default names are specified
            {               
                XmlNode defaultdesc = FeatAtts.GetNamedItem("defaultdesc");
                if ((defaultdesc != null))
                {
                    ftitle = defaultdesc.Value;
                }
                XmlNode titleDesc = FeatAtts.GetNamedItem("title"); //if title is defined
                if ((titleDesc != null))
                {
                    if (bDVD_CD_Support)
                    {
                        ftitle = titleDesc.Value;
                    }
                }
                fname = FeatAtts.GetNamedItem("id").Value;
                MSIGuid = FeatAtts.GetNamedItem("guid").Value.ToString();
                if (!ComponentMSIGuids.ContainsKey(MSIGuid) && !bDVD_CD_Support && !string.IsNullOrEmpty(productGuid))
                {
                    ComponentMSIGuids.Add(MSIGuid, productGuid);
                }
            }
            else  //if a name is specified
            {
                XmlNode xname = FeatAtts.GetNamedItem("description");
                if ((xname != null))
                {
                    description = xname.Value.ToString();
                }
            }

        }

        /// <summary>
        /// This method stores the FeatureStates for a feature to "not allow" for reasons
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122 oNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecurityCritical]
        private void CheckFeatureAllowFor(XmlAttributeCollection FeatAtts, FeatureNode nf)
        {
            string sDRReason = null;
            // Unlike CheckQPAllowFor, a reason is recorded only when disallowfor or allowonlyfor
            // actually disables the node, and only if disallowreason is present. Otherwise the
            // node keeps whatever reason it already had.
            XmlNode xdisallowFor = FeatAtts.GetNamedItem("disallowfor");
            if (xdisallowFor != null)
            {
                CheckPrereqIniFile ipfile = new CheckPrereqIniFile(this.ActualInstallFolder, bModifyMode);
                int iret = ipfile.CheckSection(xdisallowFor.Value.ToString());
                if ((iret >= 0))
                {
                    // disallowfor disables the feature when CheckSection returns zero or more and
                    // any prerequisite in that section is met.
                    bool bIsPrereqMeeting = ipfile.MeetsAnyPrereq;
                    if (bIsPrereqMeeting)
                    {
                        XmlNode xDisallowReason = FeatAtts.GetNamedItem("disallowreason");
                        if (xDisallowReason != null)
                        {
                            sDRReason = xDisallowReason.Value.ToString();
                        }
                        nf.AddFeatureState(FeatureNode.FeatureStates.Disallowed);
                    }
                }
            }
            XmlNode xAllowFor = FeatAtts.GetNamedItem("allowonlyfor");
            if (xAllowFor != null)
            {
                CheckPrereqIniFile ipfile = new CheckPrereqIniFile(this.ActualInstallFolder, bModifyMode);
                int iret = ipfile.CheckSection(xAllowFor.Value.ToString());
                if ((iret >= 0))
                {
                    // allowonlyfor disables the feature when CheckSection returns zero or more and
                    // none of the section's prerequisites is met.
                    bool bIsPrereqMeeting = ipfile.MeetsAnyPrereq;
                    if (!bIsPrereqMeeting)
                    {
                        XmlNode xDisallowReason = FeatAtts.GetNamedItem("disallowreason");
                        if (xDisallowReason != null)
                        {
                            sDRReason = xDisallowReason.Value.ToString();
                        }
                        nf.AddFeatureState(FeatureNode.FeatureStates.Disallowed);
                    }
                }
            }
            XmlNode xAllowForAll = FeatAtts.GetNamedItem("allowonlyforall");
            if (xAllowForAll != null)
            {
                CheckPrereqIniFile ipfile = new CheckPrereqIniFile(this.ActualInstallFolder, bModifyMode);
                int iret = ipfile.CheckSection(xAllowForAll.Value.ToString());
                if ((iret >= 0))
                {
                    // allowonlyforall disables the feature unless every prerequisite is met; this
                    // branch never records a reason.
                    bool bIsPrereqMeeting = ipfile.MeetsAllPrereq;
                    if (!bIsPrereqMeeting)
                    {
                        nf.AddFeatureState(FeatureNode.FeatureStates.Disallowed);
                    }
                }
            }
            if (sDRReason != null)
            {
                nf.FeatureDisallowReason = sDRReason;
            }
        }

        /// <summary>
        /// Walks the XmlDocument for report elements.  Creates a list of features.
        /// </summary>
        /// <param name="FeatureNodes">The nodes to process.</param>
        /// <remarks>Sets the internal variable that the caller can use.</remarks>
        /// <seealso cref="FeatureCollection" />
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122 oNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecurityCritical]
        private void MakeFeaturesList(XmlNodeList FeatureNodes, string productGuid = null)
        {
            // Each child of the features section is tested against all three names. productGuid
            // goes only to plain feature elements, so only their guids are mapped to the main
            // product in ComponentMSIGuids.
            foreach (XmlNode xn in FeatureNodes)
            {
                if ((xn.Name.ToLower() == "feature"))
                {
                    // This is a feature that is not dependent on another feature, it is a "root"
                    // feature.
                    FeatureNode nf = GetFeatureNode(xn, productGuid);
                    Feats.AddFeature(nf);
                }
                // grouping.
                if ((xn.Name.ToLower() == "featuregroup"))
                {
                    string refName = null;
                    bool bSectionFound = false;
                    XmlNode featColl = null;
                    // A featuregroup adds its winning child. A feature element is built directly,
                    // and a featureref is resolved with the winning child's id replacing its name
                    // attribute.
                    featColl = GroupReturnRefNode(xn, ref refName, ref bSectionFound);
                    if ((featColl != null))
                    {
                        if ((featColl.Name.ToLower() == "feature"))
                        {
                            FeatureNode pfeat = GetFeatureNode(featColl);
                            Feats.AddFeature(pfeat);
                        }
                        else if ((featColl.Name.ToLower() == "featureref"))
                        {
                            processingFeatureRef(featColl, refName);
                        }
                    }
                    else if (bSectionFound == false)
                    {
                        // When no child wins and GroupReturnRefNode left bSectionFound false, the
                        // group's first child is used if it is a featureref. When the flag was
                        // set, the group adds nothing.
                        ProcessFeatureGroupWhenProductNotFound(xn);
                    }
                }
                if ((xn.Name.ToLower() == "featureref"))
                {
                    processingFeatureRef(xn, null);
                }
            }
        }

        /// <summary>
        /// This method processes the Feature group if product referenece is not found.
        /// </summary>
        /// <param name="xf">Feature Reference Xml Node</param>
        private void ProcessFeatureGroupWhenProductNotFound(XmlNode xf)
        {
            XmlNode featureRef = null;
            string RefName = null;
            // Only the first child is examined, and its id overrides the name. A comment or text
            // node in that position has no attribute collection and throws here.
            foreach (XmlNode xn in xf)
            {
                XmlAttributeCollection xatts = xn.Attributes;
                XmlNode xname = xatts.GetNamedItem("id");
                if ((xname != null))
                {
                    RefName = xname.Value;
                }
                featureRef = xn;
                break;
            }
            if ((featureRef != null) && (featureRef.Name.ToLower() == "featureref"))
            {
                processingFeatureRef(featureRef, RefName);
            }
        }

        /// <summary>
        /// This method processes a feature reference node and adds the referenced feature.
        /// </summary>
        /// <param name="xf">Feature Reference Xml Node</param>
        /// <param name="FeatureRefName">Feature name overriding the name attribute, if any.</param>
        private void processingFeatureRef(XmlNode xf, string FeatureRefName)
        {
            // Feature references are honoured only when IsCoreSoftware on mainproduct was stored
            // with a value other than no, in any case. Otherwise a localized message is shown and
            // the process exits with code 0, ending the whole setup.
            if (InstallState[StateConstants.ISCORESW] != null && InstallState[StateConstants.ISCORESW].ToString().ToLower() != "no")
            {
                XmlAttributeCollection FeatAtts = xf.Attributes;
                string featurename;
                string featureParent;
                string slocation;
                string sOwnerGuid;
                string strDefaultDesc;
                string strPrereq;
                string strDisallowReason;
                bool IsMultipleInstall;
                bool IsOverrideMultipleInstall;
                string title;
                // A non-null FeatureRefName, the id of a group's chosen child, replaces the name
                // attribute.
                GetXmlAttributesForFeatureRef(FeatureRefName, FeatAtts, out featurename, out featureParent, out slocation, out sOwnerGuid, out strDefaultDesc, out strPrereq, out strDisallowReason, out IsMultipleInstall, out IsOverrideMultipleInstall, out title);
                bool bDvd_Cd_Support = false;
                string xmlFileLocation;
                string PrerequisitesFilepath;
                // During modify or uninstall, the reference is looked for as Setup.xml in the
                // ownerguid folder beside the cached setup folder. If that file is missing and a
                // main product guid is known, the media folder or the support folder is tried
                // instead.
                if (Helper.DoingModify(InstallState) || Helper.DoingUnInstall(InstallState))
                {
                    string MasterXmlFileLocation = this.ActualInstallFolder;
                    MasterXmlFileLocation = Path.GetDirectoryName(MasterXmlFileLocation);
                    xmlFileLocation = Path.Combine(MasterXmlFileLocation, sOwnerGuid);
                    string MainProductGuid = this.InstallState[StateConstants.MAINPRODUCTGUID] as string;
                    string SetupXmlPath = Path.Combine(xmlFileLocation, "Setup.xml");
                    if (!File.Exists(SetupXmlPath) && !string.IsNullOrEmpty(MainProductGuid))
                    {
                        PrerequisitesFilepath = GetXmlandINILocationDuringModify(slocation, ref xmlFileLocation, ref bDvd_Cd_Support, MasterXmlFileLocation, MainProductGuid);
                    }
                    else
                    {
                        PrerequisitesFilepath = xmlFileLocation;
                        PrerequisitesFilepath = Path.Combine(PrerequisitesFilepath, "Prerequisites.ini");
                        xmlFileLocation = Path.Combine(xmlFileLocation, "Setup.xml");
                    }
                }
                else
                {
                    // During install, the reference file is location under the setup folder, with
                    // Prerequisites.ini beside it. If the file is absent, the same location under
                    // the DVD_CD_SUPPORT folder is used and the support flag is set. The ini path
                    // is fixed before that fallback, so it still points at the setup-folder
                    // location.
                    xmlFileLocation = Path.Combine(this.ActualInstallFolder, slocation);
                    string XmlDirectory = Path.GetDirectoryName(xmlFileLocation);
                    PrerequisitesFilepath = Path.Combine(XmlDirectory, "Prerequisites.ini");
                    string SupportPath = null;
                    if (!File.Exists(xmlFileLocation))
                    {
                        SupportPath = Path.Combine(this.ActualInstallFolder, StateConstants.DVD_CD_SUPPORT);
                        SupportPath = Path.Combine(SupportPath, slocation);
                        xmlFileLocation = SupportPath;
                        bDvd_Cd_Support = true;
                    }
                }
                xmlFileLocation = Path.GetFullPath(xmlFileLocation);
                // From here on, slocation is only the directory of the reference file
                // (Comp\Setup.xml becomes Comp). It serves as the MSI prefix and as the feature's
                // RelativePath.
                slocation = Path.GetDirectoryName(slocation);
                FeatureNode nf = MakeFeatureReferenceEntry(xmlFileLocation, sOwnerGuid, featurename, strDefaultDesc, featureParent, slocation, bDvd_Cd_Support);
                // A null feature from MakeFeatureReferenceEntry is skipped and not added to the
                // feature list.
                if (nf == null)
                {
                    return;
                }
                // Only a non-empty prereq on the featureref sets the prerequisite and its ini file
                // location; otherwise the values from the reference file stay.
                if (!string.IsNullOrEmpty(strPrereq))
                {
                    nf.Prerequisite = strPrereq;
                    nf.IniFilePath = PrerequisitesFilepath;
                    nf.RelativePath = slocation;
                }
                // If the featureref carries any allow or disallow attribute, the states computed
                // from the reference file are dropped and recomputed from the featureref's
                // attributes. A non-empty disallowreason on the featureref then takes precedence.
                if (FeatAtts.GetNamedItem("allowonlyfor") != null || FeatAtts.GetNamedItem("disallowfor") != null || FeatAtts.GetNamedItem("allowonlyforall") != null)
                {
                    nf.RemoveFeatureState();
                    CheckFeatureAllowFor(FeatAtts, nf);
                    if (!string.IsNullOrEmpty(strDisallowReason))
                    {
                        nf.FeatureDisallowReason = strDisallowReason;
                    }
                }
                // The multiple-install flags always come from the featureref, defaulting to false,
                // and replace whatever the reference file's feature set.
                nf.IsMultipleInstall = IsMultipleInstall;
                nf.IsOverrideMultipleInstall = IsOverrideMultipleInstall;
                // A title on the featureref is applied only when the support flag is set.
                if (title != null)
                {
                    if (bDvd_Cd_Support)
                    {
                        nf.FeatureTitle = title;
                    }
                }
                Feats.AddFeature(nf);
            }
            else
            {
                LocalizedStrings localizedStrings = InstallState[StateConstants.LOCALIZECLASS] as LocalizedStrings;
                string sMessage = localizedStrings.GetLocalizedTextFor("NotCoreSoftwareProduct");
                IxtaVan.ViewModels.DisplayMessageBox.Show(sMessage, localizedStrings.GetLocalizedTextFor("SIFramework"), IxtaVan.ViewModels.DisplayMessageBoxButton.OK);
                // Environment.Exit ends the process here, so nothing after this call runs.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// This method process the Xml and Prerequisites.ini file location in Modify mode.
        /// </summary>
        /// <param name="slocation">XmlFile Location</param>
        /// <param name="xmlFileLocation">Actual XmlFileLocation</param>
        /// <param name="bDvd_Cd_Support">bool value indicating whether it is a DVD/CD or not</param>
        /// <param name="MasterXmlFileLocation">Master Xml File Location</param>
        /// <param name="MainProductGuid">Main Product Guid</param>
        /// <returns></returns>
        private string GetXmlandINILocationDuringModify(string slocation, ref string xmlFileLocation, ref bool bDvd_Cd_Support, string MasterXmlFileLocation, string MainProductGuid)
        {
            string PrerequisitesFilepath;
            // During modify, the alternate media path is looked up once from the main product's
            // ARP entry and cached both in the static field and in state. If slocation exists
            // under that path, that file and the Prerequisites.ini beside it are used; otherwise
            // the support folder is used.
            if (Helper.DoingModify(InstallState))
            {
                string sMediaPath;
                if (string.IsNullOrWhiteSpace(sAlternateMediaPath))
                {
                    sMediaPath = ArpEntries.GetInstallFolder(MainProductGuid, StateConstants.ALTERNATE_INSTALL_MEDIA_PATH);
                    if (!string.IsNullOrWhiteSpace(sMediaPath))
                    {
                        sAlternateMediaPath = sMediaPath;
                        InstallState[StateConstants.ALTERNATE_INSTALL_MEDIA_PATH] = sAlternateMediaPath;
                    }
                }
                string sMediaPath_SlocationXmlPath = Path.Combine(sAlternateMediaPath, slocation);
                if (!string.IsNullOrWhiteSpace(sMediaPath_SlocationXmlPath) && File.Exists(sMediaPath_SlocationXmlPath))
                {
                    xmlFileLocation = sMediaPath_SlocationXmlPath;
                    string XmlPathAlternate = Path.GetDirectoryName(xmlFileLocation);
                    PrerequisitesFilepath = Path.Combine(XmlPathAlternate, "Prerequisites.ini");
                }
                else
                {
                    PrerequisitesFilepath = SetXmlAndINIFileLocationsToSopportFolder(slocation, ref xmlFileLocation, ref bDvd_Cd_Support, MasterXmlFileLocation, MainProductGuid);
                }
            }
            else
            {
                // Outside modify, which here means uninstall, the support folder is always used.
                PrerequisitesFilepath = SetXmlAndINIFileLocationsToSopportFolder(slocation, ref xmlFileLocation, ref bDvd_Cd_Support, MasterXmlFileLocation, MainProductGuid);
            }
            return PrerequisitesFilepath;
        }

        private static string SetXmlAndINIFileLocationsToSopportFolder(string slocation, ref string xmlFileLocation, ref bool bDvd_Cd_Support, string MasterXmlFileLocation, string MainProductGuid)
        {
            // Builds the support-folder path under the main product's cached folder: C:\Cache with
            // main guid {M} and location Comp\Setup.xml gives C:\Cache\{M}, then DVD_CD_SUPPORT,
            // then Comp\Setup.xml. Prerequisites.ini is expected in that same directory, and the
            // support flag is set for the caller.
            xmlFileLocation = Path.Combine(MasterXmlFileLocation, MainProductGuid);
            xmlFileLocation = Path.Combine(xmlFileLocation, StateConstants.DVD_CD_SUPPORT);
            xmlFileLocation = Path.Combine(xmlFileLocation,  slocation);
            string PrerequisitesFilepath;
            string SupportPath = Path.GetDirectoryName(xmlFileLocation);
            PrerequisitesFilepath = Path.Combine(SupportPath, "Prerequisites.ini");
            bDvd_Cd_Support = true;
            return PrerequisitesFilepath;
        }

        /// <summary>
        /// This method retrives the attributes from the feature Reference xml file.
        /// </summary>
        /// <param name="FeatureRefName"></param>
        /// <param name="FeatAtts">Featurefeatures Attributes</param>
        /// <param name="featurename">Feature Name</param>
        /// <param name="featureParent">Feature Parent</param>
        private static void GetXmlAttributesForFeatureRef(string FeatureRefName, XmlAttributeCollection FeatAtts, out string featurename, out string featureParent, out string slocation, out string sOwnerGuid, out string strDefaultDesc, out string strPrereq, out string strDisallowReason, out bool IsMultipleInstall, out bool IsOverrideMultipleInstall, out string title)
        {
            // Every out value defaults to null or false, and only attributes present on the
            // element replace those defaults.
            XmlNode name = FeatAtts.GetNamedItem("name");
            featurename = null;
            if ((name != null))
            {
                featurename = name.Value;
            }
            // FeatureRefName, when given, overrides the name attribute.
            if (FeatureRefName != null)
            {
                featurename = FeatureRefName;
            }
            XmlNode parent = FeatAtts.GetNamedItem("parent");
            featureParent = null;
            if ((parent != null))
            {
                featureParent = parent.Value;
            }
            XmlNode location = FeatAtts.GetNamedItem("location");
            slocation = null;
            if ((location != null))
            {
                slocation = location.Value;
            }
            XmlNode xguid = FeatAtts.GetNamedItem("ownerguid");
            sOwnerGuid = null;
            if (xguid != null)
            {
                sOwnerGuid = xguid.Value;
            }
            XmlNode xDefaultDesc = FeatAtts.GetNamedItem("defaultdesc");
            strDefaultDesc = null;
            if (xDefaultDesc != null)
            {
                strDefaultDesc = xDefaultDesc.Value;
            }
            XmlNode prereq = FeatAtts.GetNamedItem("prereq");
            strPrereq = null;
            if (prereq != null)
            {
                strPrereq = prereq.Value;
            }
            XmlNode DisallowReason = FeatAtts.GetNamedItem("disallowreason");
            strDisallowReason = null;
            if (DisallowReason != null)
            {
                strDisallowReason = DisallowReason.Value;
            }
            // Flag values are compared in lower case; anything other than true or false keeps
            // false.
            XmlNode xIsMultipleinstall = FeatAtts.GetNamedItem("IsMultipleInstall");
            IsMultipleInstall = false;
            if (xIsMultipleinstall != null)
            {
                if (string.Compare(xIsMultipleinstall.Value.ToLower(), "true") == 0)
                {
                    IsMultipleInstall = true;
                }
                else if (string.Compare(xIsMultipleinstall.Value.ToLower(), "false") == 0)
                {
                    IsMultipleInstall = false;
                }
            }
            XmlNode xIsOverrideMultipleinstall = FeatAtts.GetNamedItem("IsOverrideMultipleInstall");
            IsOverrideMultipleInstall = false;
            if (xIsOverrideMultipleinstall != null)
            {
                if (string.Compare(xIsOverrideMultipleinstall.Value.ToLower(), "true") == 0)
                {
                    IsOverrideMultipleInstall = true;
                }
                else if (string.Compare(xIsOverrideMultipleinstall.Value.ToLower(), "false") == 0)
                {
                    IsOverrideMultipleInstall = false;
                }
            }
            XmlNode Title = FeatAtts.GetNamedItem("title");
            title = null;
            if (Title != null)
            {
                title = Title.Value;
            }
        }
        #endregion


        /// <summary>
        /// This methods gets the language list the product is localized to. 
        /// </summary>
        /// <param name="LanguageNodes">Constains product guid and product name as the dictionary key</param>
        private void MakeLanguageList(XmlNodeList LanguageNodes, string sProdGuid, string sProdName)
        {
            SortedDictionary<string, string> sortedLC = null;
            SortedDictionary<string, string> sortedFN = null;
            SortedDictionary<string, string> LangOwnerGuidSortedList = new SortedDictionary<string, string>();

            // Only language elements are read. Each one contributes its Name as the key, plus its
            // Comment, its location and the attribute named by StateConstants.OWNERGUID.
            foreach (XmlNode xn in LanguageNodes)
            {
                if (xn.Name.ToLower() == "language")
                {
                    //First get the list of all the attributes that have been specified within this element.
                    XmlAttributeCollection xatts = xn.Attributes;

                    //now get the Language Code values if any.
                    XmlNode xname = xatts.GetNamedItem("Name");
                    string langname = null;
                    if (xname != null)
                    {
                        langname = xname.Value;
                    }

                    //Now get the value in the fields.
                    XmlNode xComment = xatts.GetNamedItem("Comment");
                    string strCom = null;
                    if (xComment != null)
                    {
                        strCom = xComment.Value;
                    }

                    //Now get the location of the resources
                    XmlNode xloc = xatts.GetNamedItem("location");
                    string sFeatureLoc = null;
                    if (xloc != null)
                    {
                        sFeatureLoc = xloc.Value;
                    }
                    string OwnerGuid = string.Empty;
                    XmlNode xowner = xatts.GetNamedItem(StateConstants.OWNERGUID);
                    if (xowner != null)
                    {
                        OwnerGuid = xowner.Value;
                    }
                    if (sortedLC == null)
                    {
                        sortedLC = new SortedDictionary<string, string>();
                    }
                    if (sortedFN == null)
                    {
                        sortedFN = new SortedDictionary<string, string>();
                    }
  
                    // Add throws for a repeated or missing Name, and the exception is not caught
                    // here, so it ends construction.
                    sortedLC.Add(langname, strCom);
                    sortedFN.Add(langname, sFeatureLoc);
                    // Only the first non-blank owner guid for each language is kept.
                    if (!string.IsNullOrWhiteSpace(langname) && !string.IsNullOrWhiteSpace(OwnerGuid))
                    {
                        if (!LangOwnerGuidSortedList.ContainsKey(langname))
                        {
                            LangOwnerGuidSortedList.Add(langname, OwnerGuid);
                        }
                    }
                }
            }
            // Both maps are created together on the first language element, so they are null
            // exactly when the section had none. The product name must be new to LocalizedLangs,
            // because Add throws on a repeat.
            if (sortedLC != null && sortedFN != null)
            {
                if (LocalizedLangs == null)
                {
                    LocalizedLangs = new SortedDictionary<string, LocalizedLanguages>();
                }
                LocalizedLangs.Add(sProdName, new LocalizedLanguages(sProdGuid, sortedFN, sortedLC));
            }
            if (LangOwnerGuidSortedList.Count > 0)
            {
                if (LocalizedProdGuidVsLanguagesDict == null)
                {
                    LocalizedProdGuidVsLanguagesDict = new SortedDictionary<string, SortedDictionary<string, string>>();
                }
                // Guids are stored with braces: ABC becomes {ABC}, while {ABC} is used as given. A
                // later section with the same guid is ignored.
                if (!sProdGuid.StartsWith("{", StringComparison.OrdinalIgnoreCase))
                {
                    sProdGuid = "{" + sProdGuid + "}";
                }
                if (!LocalizedProdGuidVsLanguagesDict.ContainsKey(sProdGuid))
                {
                    LocalizedProdGuidVsLanguagesDict.Add(sProdGuid, LangOwnerGuidSortedList);
                }
            }
        }

        /// <summary>
        /// This method takes the Nodes that are listed to be installed irrespective to the user input.
        /// </summary>
        /// <param name="preInstallFeatureNodeList">XmlNode that are to be installed even tough the user is not selecting them.</param>
        /// <returns></returns>
        public List<PreInstallFeatureNode> MakePreInstallFeaturesList(XmlNodeList preInstallFeatureNodeList)
        {
            if (preInstallFeatureNodeList == null)
            {
                throw new ArgumentNullException("preInstallFeatureNodeList");
            }
            
            List<PreInstallFeatureNode> listPreInstallFeatures = new List<PreInstallFeatureNode>();
            foreach (XmlNode preFeatList in preInstallFeatureNodeList)
            {
                string fname = null;
                string FeatureList = null;
                string DVD = null;
                string productID = null;
                // Only preinstallfeature elements that have attributes produce entries. Each
                // records name, featurelist, DVD and productid, and any of these may be null.
                if ((preFeatList.Name.ToLower() == "preinstallfeature"))
                {
                    XmlAttributeCollection prefeatatts = preFeatList.Attributes;
                    if ((prefeatatts != null))
                    {
                        XmlNode FeatName = prefeatatts.GetNamedItem("name");
                        if ((FeatName != null))
                        {
                            fname = FeatName.Value.ToString();
                        }
                        XmlNode featureList = prefeatatts.GetNamedItem("featurelist");
                        if ((featureList != null))
                        {
                            FeatureList = featureList.Value.ToString();
                        }
                        XmlNode dvdName = prefeatatts.GetNamedItem("DVD");
                        if ((dvdName != null))
                        {
                            DVD = dvdName.Value.ToString();
                        }
                        XmlNode prodID = prefeatatts.GetNamedItem("productid");
                        if ((prodID != null))
                        {
                            productID = prodID.Value.ToString();
                        }
                        PreInstallFeatureNode p = new PreInstallFeatureNode(fname, FeatureList, DVD, productID);
                        // The main document must contain mainproduct/DVDS. The first child whose
                        // name attribute equals the DVD value, compared case-sensitively, supplies
                        // the DVD details; without a match, none are set.
                        XmlNode xDVDS = this.xdoc.SelectSingleNode("mainproduct/DVDS");
                        XmlNodeList xDVDList = xDVDS.ChildNodes;
                        foreach (XmlNode xdvd in xDVDList)
                        {
                            if ((xdvd != null))
                            {
                                XmlAttributeCollection DVDAtts = xdvd.Attributes;
                                XmlNode DVDName = DVDAtts.GetNamedItem("name");
                                if ((DVDName != null) && (DVDName.Value.ToString() == DVD))
                                {
                                    p.SetDVDInfo(xdvd);
                                    break;
                                }
                            }
                        }
                        listPreInstallFeatures.Add(p);
                    }
                }
            }
            return listPreInstallFeatures;
        }
        /// <summary>
        /// this method is used to add the path to the xml location path.
        /// </summary>
        /// <param name="path">Xml File Directory</param>
        public void AddXmlPath(string path)
        {
            // Each call appends another xmlinstallfolder element to mainproduct in the shared
            // document; earlier ones are not replaced.
            XmlNode root = this.xdoc.SelectSingleNode("mainproduct");
            XmlElement xpath = xdoc.CreateElement("xmlinstallfolder");
            xpath.InnerText = path;
            root.AppendChild(xpath);
        }

        /// <summary>
        /// Processes the MSI level command line options.
        /// </summary>
        /// <param name="xopts">The XmlNode containing the MSI level Command Line arguments.</param>
        /// <param name="MyOpts">The CInstallOptions to set the Install level options as specifed.</param>
        private void ProcessOptions(XmlNode xopts, CInstallOptions MyOpts)
        {
            // A node without attributes leaves every option at its CInstallOptions default.
            XmlAttributeCollection xatts = xopts.Attributes;
            if ((xatts == null))
            {
                return;
            }
            foreach (XmlAttribute attribute in xatts)
            {
                // Attribute names are matched in lower case. Boolean options are true only for the
                // value true in any case, and unknown names are ignored.
                string AttName = attribute.Name.ToLower().Trim();
                string AttValue = attribute.Value.Trim();
                string AttValueLow = AttValue.ToLower().Trim();
                switch(AttName.ToLower())
                {
                    case "removeatuninstall":
                        {
                            // This option tells the installer to remove this product after done installing a dependant product.
                            bool bRemove = false;
                            if (AttValueLow == "true")
                            {
                                bRemove = true;
                            }
                            MyOpts.SetOption(CInstallOptions.Options.RemoveAfterDependantInstall, bRemove);
                            break;
                        }
                    case "singlemsitransaction":
                        {
                            // Indicates whether or not to use single transaction or a transact for every msi/msp installed.
                            bool bSingleMsiTransaction = false;
                            bSingleMsiTransaction = (AttValueLow == "true");

                            MyOpts.SetOption(CInstallOptions.Options.SingleMsiTransaction, bSingleMsiTransaction);
                            break;
                        }
                    case "installguide":
                        {
                            bool bInstallString = false;
                            bInstallString = (AttValueLow == "true");
                            MyOpts.SetOption(CInstallOptions.Options.InstallGuide, bInstallString);
                            break;
                        }
                    case "installguidename":
                        {
                            // String options keep the trimmed value in its original case.
                            MyOpts.SetStringOption(CInstallOptions.Options.GuidName, AttValue);
                            break;
                        }
                    case "arpicon":
                        {
                            MyOpts.SetStringOption(CInstallOptions.Options.ARPIcon, AttValue);
                            break;
                        }
                    case "installmsihiddenfeatures":
                        {
                            bool bInstallMsiHiddenFeatures = false;
                            bInstallMsiHiddenFeatures = (AttValueLow == "true");
                            MyOpts.SetOption(CInstallOptions.Options.InstallMsiHiddenFeatures, bInstallMsiHiddenFeatures);
                            break;
                        }
                }
            }
            return;
        }

        /// <summary>
        /// Processes optional Language code overrides.
        /// </summary>
        /// <param name="xLangCodes">The XmlNodelist containing the various language codes and values</param>
        /// <returns>A Hashtable containing the language codes</returns>
        private Dictionary<string, string> ProcessLanguageCodes(XmlNodeList xLangCodes)
        {
            Dictionary<String, String> lc = new Dictionary<string, string>();
            foreach (XmlNode xn in xLangCodes)
            {
                // Each element yields one pair from its code and value attributes. A missing code
                // gives a null key and a repeated code gives a duplicate, and Dictionary.Add
                // throws for both.
                if ((xn != null && xn.NodeType == XmlNodeType.Element))
                {
                    XmlAttributeCollection attrs = xn.Attributes;
                    String langValue = null;
                    String langCode = null;
                    foreach (XmlAttribute attr in attrs)
                    {
                        switch (attr.Name.ToLower())
                        {
                            case "code":
                                langCode = attr.Value;
                                break;
                            case "value":
                                langValue = attr.Value;
                                break;
                        }
                    }
                    lc.Add(langCode, langValue);
                }
            }
            return lc;
        }

        /// <summary>
        /// Processes optional Required Features selections.
        /// </summary>
        /// <param name="xReqFeats">The XmlNodelist containing the features and whether they are required or not.</param>
        /// <returns>The List required features</returns>
        private string ProcessRequiredFeatues(XmlNodeList xReqFeats)
        {
            StringBuilder RequiredFeatureList = new StringBuilder();
            foreach (XmlNode xn in xReqFeats)
            {
                if (xn != null)
                {
                    XmlAttributeCollection attrs = xn.Attributes;
                    String strName = null;
                    String strGUID = null;
                    foreach (XmlAttribute attr in attrs)
                    {
                        switch (attr.Name.ToLower())
                        {
                            case "name":
                                strName = attr.Value;
                                break;
                            case "guid":
                                strGUID = attr.Value;
                                break;
                        }
                    }
                    // An entry needs both name and guid and is written as name.guid followed by a
                    // comma: A/G1 and B/G2 give A.G1,B.G2, with a trailing comma. With no entries
                    // the result is an empty string, not null.
                    if (strName != null && strGUID != null)
                    {
                        RequiredFeatureList.Append(strName);
                        RequiredFeatureList.Append(".");
                        RequiredFeatureList.Append(strGUID);
                        RequiredFeatureList.Append(",");
                    }
                }
            }

            return RequiredFeatureList.ToString();
        }

        /// <summary>
        /// Processes the Install Features node.
        /// </summary>
        /// <param name="featNode">The XmlNode containing the Install Features.</param>
        /// <param name="feats">The full list of features.</param>
        /// <seealso cref="FeatureNode"/>
        private void ProcessInstallFeatures(XmlNode featNode, FeatureCollection feats)
        {
            //Process a <Features> node
            if ((featNode != null))
            {
                XmlAttributeCollection xatts = featNode.Attributes;
                string fname = null;
                string fGUID = null;
                bool bRequired = false;
                bool bDefaultUnChecked = true;
                bool bHidden = false;
                string strRequires = null; // additional features requireds if specified.
                // The recognised attributes are name, guid, state and requires. state is a comma
                // list whose parts must match exactly after lowercasing, so required,hidden works,
                // but required, hidden misses hidden because of the space.
                foreach (XmlAttribute attribute in xatts)
                {
                    switch (attribute.Name.ToLower())
                    {
                        case "name":
                            fname = attribute.Value;
                            break;
                        case "guid":
                            fGUID = attribute.Value;
                            break;
                        case "state":
                            string[] vals = attribute.Value.ToLower().Split(new char[] { ',' });
                            foreach (string str in vals)
                            {
                                if (str == "required")
                                    bRequired = true;
                                // unchecked clears bDefaultUnChecked, and that later sets the
                                // feature's default check state to UnChecked.
                                if (str == "unchecked")
                                    bDefaultUnChecked = false;
                                if (str == "hidden")
                                    bHidden = true;
                            }
                            break;
                        case "requires":
                            strRequires = attribute.Value;
                            break;
                    }
                }
                if (fname == null)
                {
                    Trace.WriteLine("Feature name null in Install section " + featNode.InnerText, TraceEventType.Information.ToString());
                    return;
                }
                // Search for any feature with this name.
                FeatureNode nf2 = feats[fname, fGUID];
                if (nf2 != null)
                {
                    if (bRequired)
                    {
                        nf2.AddFeatureState(FeatureNode.FeatureStates.Required);
                     }
                    if (bHidden)
                    {
                        nf2.AddFeatureState(FeatureNode.FeatureStates.Hidden);
                    }
                    // requires is passed on unchanged for the feature to record as its dependent
                    // install features.
                    if (strRequires != null)
                    {
                        nf2.AddDependentInstallFeatures(strRequires);
                    }
                    if (bDefaultUnChecked == false)
                    {
                        nf2.FeatureDefaultCheckState = FeatureNode.DefaultCheckState.UnChecked;
                    }
                }
            }
        }
        private void ProcessInstallFeatures(XmlNodeList featnode, FeatureCollection feats)
        {
            // Non-element children are skipped. Plain elements are applied directly, while
            // featureref elements are first resolved to a reference file and then its
            // installfeatures entries are applied.
            foreach (XmlNode xnode in featnode)
            {
                if (xnode.NodeType == XmlNodeType.Element)
                {
                    string nodeName = xnode.Name;
                    string FeatureName = null;
                    string ReferenceXmlLocation = null;
                    if (nodeName.ToLower().ToString() == "featureref")
                    {
                        XmlAttributeCollection xatts = xnode.Attributes;
                        XmlNode Name = xatts.GetNamedItem("name");
                        if ((Name != null))
                        {
                            FeatureName = Name.Value;
                        }
                        XmlNode xLocation = xatts.GetNamedItem("location");
                        XmlNode xOwnerGuid = xatts.GetNamedItem("ownerguid");
                        // During install, the reference file is location under the setup folder,
                        // falling back to the same location under DVD_CD_SUPPORT when absent.
                        // During modify it is Setup.xml in the ownerguid folder beside the cached
                        // setup folder, falling back to the support folder of the main product. In
                        // any other case the path stays null and the reference is skipped.
                        if (Helper.DoingInstall(InstallState))
                        {
                            if (xLocation != null)
                            {
                                ReferenceXmlLocation = xLocation.Value;
                                ReferenceXmlLocation = Path.Combine(this.ActualInstallFolder, ReferenceXmlLocation);
                                ReferenceXmlLocation = Path.GetFullPath(ReferenceXmlLocation);
                                string SupportPath = null;
                                if (!File.Exists(ReferenceXmlLocation))
                                {
                                    SupportPath = Path.Combine(this.ActualInstallFolder, StateConstants.DVD_CD_SUPPORT);
                                    SupportPath = Path.Combine(SupportPath, xLocation.Value);
                                    ReferenceXmlLocation = SupportPath;
                                }
                            }
                        }
                        else if (Helper.DoingModify(InstallState) && xOwnerGuid != null)
                        {
                            string XmlPath = this.ActualInstallFolder;
                            XmlPath = Path.GetDirectoryName(XmlPath);
                            ReferenceXmlLocation = Path.Combine(XmlPath, xOwnerGuid.Value);
                            ReferenceXmlLocation = Path.Combine(ReferenceXmlLocation, "Setup.xml");
                            string MainProductGuid = this.InstallState[StateConstants.MAINPRODUCTGUID] as string;
                            if (!File.Exists(ReferenceXmlLocation) && !string.IsNullOrEmpty(MainProductGuid))
                            {
                                ReferenceXmlLocation = Path.Combine(XmlPath, MainProductGuid);
                                ReferenceXmlLocation = Path.Combine(ReferenceXmlLocation, StateConstants.DVD_CD_SUPPORT);
                                ReferenceXmlLocation = Path.Combine(ReferenceXmlLocation, xLocation.Value);
                            }
                        }
                        ProcessInstallFeatureRef(FeatureName, ReferenceXmlLocation);
                    }
                    else
                    {
                        ProcessInstallFeatures(xnode, feats);
                    }
                }
            }
        }

        private void ProcessInstallFeatureRef(string featurename, string installFeaturelocation)
        {
            // Both a location and a name are needed. The matching installfeatures entries are
            // applied to the Feats field.
            if ((installFeaturelocation != null) && (featurename != null))
            {
                XmlNodeList InstallFeaturelist = GetFeatureReferenceList(installFeaturelocation, featurename, "installfeatures");
                if (InstallFeaturelist != null)
                {
                    foreach (XmlNode fname in InstallFeaturelist)
                    {
                        ProcessInstallFeatures(fname, Feats);
                    }
                }
            }
        }

        /// <summary>
        /// Processes the Upgrade Features node.
        /// </summary>
        /// <param name="xNode">The XmlNode containing the Upgrade Features.</param>
        /// <returns>
        /// The upgrade rule, or null if the feature name is missing.
        /// </returns>
        /// <seealso cref="FeatureNode"/>
        public UpgradeRule ProcessUpgradeFeatures(XmlNode xNode)
        {
            if (xNode == null)
            {
                throw new ArgumentNullException("xNode");
            }
            XmlAttributeCollection xatts = null;
            if ((xNode != null))
            {
                xatts = xNode.Attributes;

                string fname = null;
                string prodGUID = null;
                string upGUID = null;
                string upFeature = null;
                // The recognised attributes are name, productguid and upgradeto, with names
                // matched in lower case.
                foreach (XmlAttribute attribute in xatts)
                {
                    switch (attribute.Name.ToLower())
                    {
                        case "name":
                            fname = attribute.Value;
                            break;
                        case "productguid":
                            prodGUID = attribute.Value;
                            break;
                        case "upgradeto":
                            string sUpgradeTo = attribute.Value;
                            // upgradeto must contain a dot: G1.FeatA gives upgrade guid G1 and
                            // feature FeatA, and any further dot-separated parts are ignored.
                            string[] vals = sUpgradeTo.Split(new char[] { '.' });
                            upGUID = vals[0];
                            upFeature = vals[1];
                            break;
                    }
                }
                // Without a name the element yields null, and the list overload adds that null to
                // its result.
                if (fname == null)
                {
                    Trace.WriteLine("Feature name null in upgrade section " + xNode.InnerText, TraceEventType.Information.ToString());
                    return null;
                }
                // Add the object to the set.
                return new UpgradeRule(fname, prodGUID, upGUID, upFeature);
            }
            return null;
        }

        /// <summary>
        /// Processes the Prerequisite switches.
        /// </summary>
        /// <param name="xNodes">The XmlNode containing the switches.</param>
        /// <returns>
        /// A Hashtable containing all the Prerequisite switches.
        /// </returns>
        public Dictionary<string, string> ProcessPrerequisiteSwitches(XmlNodeList xNodes)
        {
            if (xNodes == null)
            {
                throw new ArgumentNullException("xNodes");
            }

            Dictionary<string, string> PrereqSwitches = new Dictionary<string, string>();
            // The builder is cleared for each switch element, so each entry holds only its own
            // attributes.
            StringBuilder sbSwitch = new StringBuilder();

            // Entries are keyed by element name, so a second element with the same name makes Add
            // throw.
            foreach (XmlNode xn in xNodes)
            {
                if ((xn.NodeType == XmlNodeType.Element))
                {
                    string strNodename = xn.Name;
                    sbSwitch.Clear();
                    XmlAttributeCollection xatts = xn.Attributes;

                    // Attributes are joined as name.value followed by a comma, in document order:
                    // an element sw with a=1 and b=2 gives a.1,b.2, under the key sw.
                    foreach (XmlAttribute kvp in xatts)
                    {
                        sbSwitch.Append(kvp.Name);
                        sbSwitch.Append(".");
                        sbSwitch.Append(kvp.Value);
                        sbSwitch.Append(",");
                    }

                    PrereqSwitches.Add(strNodename, sbSwitch.ToString());
                }
            }
            return PrereqSwitches;        
        }

        /// <summary>
        /// Processes the Prerequisites nodes.
        /// </summary>
        /// <param name="xNodes">The XmlNode containing the prereqs.</param>
        /// <returns>
        /// The list of prerequisite maps.
        /// </returns>
        public List<PrerequisitesMap> ProcessPrerequisites(string xmlFileFolder, XmlNodeList xNodes)
        {
            if (xNodes == null)
            {
                throw new ArgumentNullException("xNodes");
            }
            List<PrerequisitesMap> pMaps = new List<PrerequisitesMap>();
            bool bSilent = false;
            // Silent mode is checked only when SILENTINSTALL is present; otherwise the call is
            // treated as non-silent.
            if (InstallState[StateConstants.SILENTINSTALL] != null)
            {
                bSilent = Helper.SilentRunning(InstallState);
            }
            foreach (XmlNode xn in xNodes)
            {
                if ((xn.NodeType == XmlNodeType.Element))
                {
                    XmlAttributeCollection xatts = xn.Attributes;
                    XmlNode xsection = xatts.GetNamedItem("section");

                    string reference = null;
                    string sec = null;
                    string OwnerGuid = null;
                    bool IsLocalizedPrereq = false;
                    // The element name itself is the map's reference. section, ownerguid, location
                    // and IsLocalizedPrereq (true in any case) are all optional.
                    reference = xn.Name;
                    if ((xsection != null))
                    {
                        sec = xsection.Value;
                    }
                    XmlNode xOwnerGuid = xatts.GetNamedItem("ownerguid");
                    if ((xOwnerGuid != null))
                    {
                        OwnerGuid = xOwnerGuid.Value;
                    }
                    XmlNode xLocaliedPreReq = xatts.GetNamedItem("IsLocalizedPrereq");
                    if (xLocaliedPreReq != null && xLocaliedPreReq.Value.ToString().ToLower().CompareTo("true") == 0)
                    {
                        IsLocalizedPrereq = true;
                    }

                    //load the Prerequisites.ini for update case
                    string PrereqLocation = null;
                    string IniFileLocation = null;

                    XmlNode xlocation = xatts.GetNamedItem("location");
                    if ((xlocation != null))
                    {
                        PrereqLocation = xlocation.Value;
                    }
                    // IniFileLocation starts as null and is filled according to the install mode;
                    // in modes that neither branch covers, it stays null.
                    IniFileLocation = UpdateIniFileLocation(bSilent, OwnerGuid, PrereqLocation, IniFileLocation);

                    PrerequisitesMap pMap = new PrerequisitesMap(reference, sec, OwnerGuid, PrereqLocation, IniFileLocation, IsLocalizedPrereq);
                    pMaps.Add(pMap);
                }
            }
            return pMaps;
        }

        private string UpdateIniFileLocation(bool silentCall, string OwnerGuid, string PrereqLocation, string IniFileLocation)
        {
            // Install and interactive uninstall read Prerequisites.ini from location under the
            // setup folder: location . gives C:\Setup\Prerequisites.ini, and location Comp gives
            // C:\Setup\Comp\Prerequisites.ini. A null location leaves the value unchanged.
            if (Helper.DoingInstall(InstallState) || (Helper.DoingUnInstall(InstallState) && !silentCall))
            {
                //During MSI setup, OwnerGuid is reserved for MSPs only.Hence it is set to null.
                if (PrereqLocation != null)
                {
                    IniFileLocation = this.ActualInstallFolder;
                    if (PrereqLocation.CompareTo(".") != 0)
                    {
                        IniFileLocation = Path.Combine(this.ActualInstallFolder, PrereqLocation);
                    }
                    IniFileLocation = Path.Combine(IniFileLocation, "Prerequisites.ini");
                    IniFileLocation = Path.GetFullPath(IniFileLocation);
                }
            }
            else if (Helper.DoingModify(InstallState) || (Helper.DoingUnInstall(InstallState) && silentCall != false))
            {
                //During Modify, MSI Prereq in setup.xml will have the OwnerGuid.But the Prerequisites.ini during is in the support folder.
                if (OwnerGuid != null)
                {
                    // Modify and silent uninstall read it from the ownerguid folder beside the
                    // setup folder: C:\Cache\Main with owner {O} gives
                    // C:\Cache\{O}\Prerequisites.ini. Without an owner guid the value is
                    // unchanged.
                    string LowerDirectory = Path.GetDirectoryName(this.ActualInstallFolder);
                    IniFileLocation = Path.Combine(LowerDirectory, OwnerGuid);
                    IniFileLocation = Path.Combine(IniFileLocation, "Prerequisites.ini");
                }
            }
            return IniFileLocation;
        }

        /// <summary>
        /// Processes the User Selections node.
        /// </summary>
        /// <param name="xNodes">The XmlNode containing the user selections.</param>
        /// <returns>
        /// A Hashtable containing the user selections.
        /// </returns>
        public Hashtable ProcessUserSelections(XmlNodeList xNodes)
        {
            if (xNodes == null)
            {
                throw new ArgumentNullException("xNodes");
            }

            Hashtable htUserSelections = new Hashtable();

            foreach (XmlNode xn in xNodes)
            {
                if ((xn.NodeType == XmlNodeType.Element))
                {
                    XmlAttributeCollection xatts = xn.Attributes;
                    // Maps each element's name to its description; the first element with a given
                    // name wins and later ones are skipped. An element without a name makes
                    // ContainsKey throw on the null key.
                    XmlNode role = xatts.GetNamedItem("name");
                    XmlNode desc = xatts.GetNamedItem("description");

                    string roleName = null;
                    string roleDesc = null;

                    if ((role != null))
                    {
                        roleName = role.Value;
                    }
                    if ((desc != null))
                    {
                        roleDesc = desc.Value;
                    }

                    // Add the news selection
                    if (!htUserSelections.ContainsKey(roleName))
                    {
                        htUserSelections.Add(roleName, roleDesc);
                    }
                }
            }
            return htUserSelections;
        }

        public List<QPGroups> ProcessQPGroups(XmlNodeList xNodes)
        {
            if (xNodes == null)
                throw new ArgumentNullException("xNodes");

            List<QPGroups> QPGroupsList = new List<QPGroups>();
            
            foreach (XmlNode xn in xNodes)
            {
                // Each element becomes one group with its name, its description and the
                // comma-split list entries, untrimmed. A missing list gives an empty feature list,
                // and a missing name or description passes null.
                if ((xn.NodeType == XmlNodeType.Element))
                {
                    ArrayList GroupFeatures = new ArrayList();
                    XmlAttributeCollection xatts = xn.Attributes;
                    XmlNode groupname = xatts.GetNamedItem("name");
                    XmlNode featurelist = xatts.GetNamedItem("list");
                    XmlNode groupdesc = xatts.GetNamedItem("description");

                    string[] QPFeats = null;
                    string GroupName = null;
                    string GroupDesc = null;

                    if ((groupname != null))
                    {
                        GroupName = groupname.Value;
                    }
                    if ((featurelist != null))
                    {
                        QPFeats = featurelist.Value.Split(new char[] { ',' });
                    }
                    if ((groupdesc != null))
                    {
                        GroupDesc = groupdesc.Value;
                    }

                    if (QPFeats != null)
                    {
                        foreach (string feat in QPFeats)
                        {
                            GroupFeatures.Add(feat);
                        }
                    }

                    QPGroups QPGroup = new QPGroups(GroupName, GroupFeatures, GroupDesc);
                    QPGroupsList.Add(QPGroup);
                }
            }
            return QPGroupsList;
        }

        /// <summary>
        /// Processes the Upgrade Features node and store the features states for each feature that is to be upgraded specified in reference master xml file.
        /// </summary>
        /// <param name="xmlNodes">XmlNodes.</param>
        /// <returns>List of upgrade rules.</returns>
        public List<UpgradeRule> ProcessUpgradeFeatures(XmlNodeList xmlNodes)
        {
            // Returns an empty list for null input. featureref elements are resolved to a
            // reference file the same way as in the install-features pass, and each
            // upgradefeatures entry for that name becomes a rule; other elements become rules
            // directly.
            List<UpgradeRule> fr = new List<UpgradeRule>();
            if (xmlNodes != null)
            {
                foreach (XmlNode xn in xmlNodes)
                {
                    if ((xn.NodeType == XmlNodeType.Element))
                    {
                        string nodeName = xn.Name;
                        string FeatureName = null;
                        string ReferenceXmlLocation = null;
                        if (nodeName.ToLower() == "featureref")
                        {
                            XmlAttributeCollection xatts = xn.Attributes;
                            XmlNode Name = xatts.GetNamedItem("name");
                            if ((Name != null))
                            {
                                FeatureName = Name.Value;
                            }
                            XmlNode xLocation = xatts.GetNamedItem("location");
                            XmlNode xOwnerGuid = xatts.GetNamedItem("ownerguid");
                            if (Helper.DoingInstall(InstallState))
                            {
                                if (xLocation != null)
                                {
                                    ReferenceXmlLocation = xLocation.Value;
                                    ReferenceXmlLocation = Path.Combine(this.ActualInstallFolder, ReferenceXmlLocation);
                                    ReferenceXmlLocation = Path.GetFullPath(ReferenceXmlLocation);
                                    string SupportPath = null;
                                    if (!File.Exists(ReferenceXmlLocation))
                                    {
                                        SupportPath = Path.Combine(this.ActualInstallFolder, StateConstants.DVD_CD_SUPPORT);
                                        SupportPath = Path.Combine(SupportPath, xLocation.Value);
                                        ReferenceXmlLocation = SupportPath;
                                    }
                                }
                            }
                            else if (Helper.DoingModify(InstallState) && xOwnerGuid != null)
                            {
                                string XmlPath = this.ActualInstallFolder;
                                XmlPath = Path.GetDirectoryName(XmlPath);
                                ReferenceXmlLocation = Path.Combine(XmlPath, xOwnerGuid.Value);
                                ReferenceXmlLocation = Path.Combine(ReferenceXmlLocation, "Setup.xml");
                                string MainProductGuid = this.InstallState[StateConstants.MAINPRODUCTGUID] as string;
                                if (!File.Exists(ReferenceXmlLocation) && !string.IsNullOrEmpty(MainProductGuid))
                                {
                                    ReferenceXmlLocation = Path.Combine(XmlPath, MainProductGuid);
                                    ReferenceXmlLocation = Path.Combine(ReferenceXmlLocation, StateConstants.DVD_CD_SUPPORT);
                                    ReferenceXmlLocation = Path.Combine(ReferenceXmlLocation, xLocation.Value);
                                }
                            }
                            // loading the featurereference file to FR
                            if (ReferenceXmlLocation != null)
                            {
                                if (FeatureName != null)
                                {
                                    // An unreadable or missing reference file yields null here,
                                    // and that featureref then adds no rules.
                                    XmlNodeList UpgradeFeaturelist = GetFeatureReferenceList(ReferenceXmlLocation, FeatureName, "upgradefeatures");
                                    if (UpgradeFeaturelist != null)
                                    {
                                        foreach (XmlNode fname in UpgradeFeaturelist)
                                        {
                                            fr.Add(ProcessUpgradeFeatures(fname));
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            fr.Add(ProcessUpgradeFeatures(xn));
                        }
                    }
                }
            }
            return fr;
        }

        /// <summary>
        /// This method gets the brand neutral product name of a component from its Setup.xml file.
        /// </summary>
        /// <param name="xmlFilePath">Path whose parent directory holds the component folders.</param>
        /// <param name="componentGuild">The component guid.</param>
        public string GetComponentProductName(string xmlFilePath, string componentGuild)
        {
            string ProdName = null;

            // Moves one directory up from the given path. The constructor passes C:\Cache\Main, so
            // for component guid {C} the file read is C:\Cache\{C}\Setup.xml, and branding for the
            // name comes from that component folder.
            string XmlPath = xmlFilePath;
            XmlPath = Path.GetDirectoryName(XmlPath);
            string sMasterFileLocation = Path.Combine(XmlPath, componentGuild, "Setup.xml");
            BrandInfo xmlBrandInfo = new BrandInfo(Path.GetDirectoryName(sMasterFileLocation));
            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            // The file, mainproduct and its name attribute are required. Errors are not caught
            // here and reach the caller.
            xdoc.Load(sMasterFileLocation);
            XmlNode xname = xdoc.SelectSingleNode("mainproduct");
            XmlAttributeCollection xatts = xname.Attributes;
            XmlNode xNameValue = xatts.GetNamedItem("name");
            ProdName = xNameValue.Value;
            if (ProdName != null)
            {
                ProdName = xmlBrandInfo.GetBrandNeutralInfo(ProdName);
            }
            return ProdName;
        }

        /// <summary>
        /// This helper function disallows any feature/MSI that is not being installed because of a missing Prereq 
        /// for a feature that requires this one.
        /// </summary>
        /// <seealso cref="FeatureNode"/>
        private void CheckControlledFeaturesForMissingPrereqs(Hashtable MyState)
        {
            // Reads the feature list back from state, so this must run after
            // AssignValuesToStateConstants has stored it.
            FeatureCollection featuresCollection = MyState[StateConstants.LISTFEATURENODES] as FeatureCollection;
            foreach (FeatureNode root in featuresCollection)
            {
                // If the prereq fails, walk looking
                // for any child features that are marked in "followers"
                if (root.ContainsFeatureState(FeatureNode.FeatureStates.Disallowed))
                {
                    // Each value in a disallowed feature's follower table is a feature name looked
                    // up in the collection. Only hidden followers are disallowed; visible ones
                    // keep their state. A follower disallowed here passes the effect on to its own
                    // followers only if it comes later in the collection than its leader.
                    Hashtable followees = root.InstallFeaturesThatFollowThisOne;
                    if ((followees != null && followees.Count > 0))
                    {
                        foreach (DictionaryEntry KeyVal in followees)
                        {
                            string key = KeyVal.Value.ToString();
                            FeatureNode nf3 = featuresCollection[key];
                            if (nf3 != null && nf3.ContainsFeatureState(FeatureNode.FeatureStates.Hidden))
                            {
                                Trace.WriteLine(nf3.FeatureName + " being disallowed because missing prereq for leader  " + root.FeatureName, TraceEventType.Information.ToString());
                                nf3.AddFeatureState(FeatureNode.FeatureStates.Disallowed);
                            }
                        }
                    }
                }
            }
        }

        #region ConstructorCode

        /// <summary>
        /// Constructor
        /// Given an XmlDocumnet, builds the product details.
        /// </summary>
        /// <param name="state">A hashtable containing the global installation state.</param>
        /// <seealso cref="MakeFeaturesList"/>
        /// <seealso cref="FeatureNode"/>
        /// <seealso cref="MsiForInstall"/>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122 oNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecurityCritical]
        public XmlBasicInfo(Hashtable state)
        {
            string ProdName = null;
            string ProdGuid = null;
            string UpgradeGuid = null;
            string OldProductGuid = null;
            string licenseFilePath = null;
            string msiBrandingFilePath = null;
            bool GotEvents = false;
            bool GotInstallEvents = false;
            bool QPLoadFailed = false;
            if (state == null)
            {
                throw new System.ArgumentNullException("state");
            }

            // The caller's Hashtable is kept and written to throughout, so every result lands in
            // the same shared state.
            InstallState = state;

            // XMLDOCUMENT must already hold the parsed setup document, and XMLFILE its path.
            xdoc = state[StateConstants.XMLDOCUMENT] as System.Xml.XmlDocument;
            string BrandingXmlFilePath = Path.GetDirectoryName(InstallState[StateConstants.XMLFILE] as string);
            string brandinfoXmlFilePath = Path.Combine(BrandingXmlFilePath, StateConstants.BRANDINFO_XMLPATH);
            // During modify, branding is read from MEDIA_PATH when the brand-info file is missing
            // beside the setup file but present under the media path.
            if(Helper.DoingModify(InstallState) && !File.Exists(brandinfoXmlFilePath) && state.Contains(StateConstants.MEDIA_PATH))
            {
                string BrandingXmlPathMediaPath = state[StateConstants.MEDIA_PATH] as string;
                brandinfoXmlFilePath = Path.Combine(BrandingXmlPathMediaPath, StateConstants.BRANDINFO_XMLPATH);
                if(File.Exists(brandinfoXmlFilePath))
                {
                    BrandingXmlFilePath = BrandingXmlPathMediaPath;
                }
            }
            BrandInfo xmlBrandInfo = new BrandInfo(BrandingXmlFilePath);
            XmlNode xname = xdoc.SelectSingleNode("mainproduct");
            XmlAttributeCollection xatts = xname.Attributes;
            // mainproduct and its name attribute are required.
            ProdName = xatts.GetNamedItem("name").Value;
            // Set before GetProductDetails, which uses it to decide whether to look up the
            // component product name.
            bModifyMode = Helper.DoingModify(state);
            msBrandInfo = new MSIBrandingInfo(InstallState);
            // GetProductDetails must run first: it stores the main product guid and sets
            // ActualInstallFolder, which every later path calculation uses.
            GetProductDetails(state, ref ProdName, ref ProdGuid, ref UpgradeGuid, ref OldProductGuid, ref licenseFilePath, ref msiBrandingFilePath, xmlBrandInfo, xatts);
            List<PreInstallFeatureNode> preInstFeats = null;
            // The prerequisite maps are stored before the sections are parsed, because group
            // elements choose their child through them.
            GetPrerequisiteDetails(state, xname);
            // Walks the mainproduct children in document order, so sections depend on each other's
            // position. A quickpicks section met before features is only flagged here and is
            // retried below.
            ProcessSetupXMLSections(ProdGuid, ref GotEvents, ref GotInstallEvents, ref QPLoadFailed, xname, ref preInstFeats);
            if (LocalizedLangs != null)
            {
                state[StateConstants.LOCALIZEDLANGUAGES] = LocalizedLangs;
            }
            if(LocalizedProdGuidVsLanguagesDict != null)
            {
                state[StateConstants.LANGUAGE_OWNERGUID_DICTIONARY] = LocalizedProdGuidVsLanguagesDict;
            }
            XmlNode xHelpFileNode = xname.SelectSingleNode(HelpFileNode.HELPFILENODENAME);
            if (xHelpFileNode != null)
            {
                HelpFileNode.ProcessHelpFileSection(xname.SelectSingleNode(HelpFileNode.HELPFILENODENAME));
            }
            // Retries the flagged quickpicks once all features are known. Feats is never null
            // here, so any flagged quickpicks section is rebuilt.
            if ((QPLoadFailed && (Feats != null)))
            {
                XmlNode xqpNode = xname.SelectSingleNode("quickpicks");
                QPicks = MakeQPickFeaturesList(xqpNode.ChildNodes, Feats);
                QPLoadFailed = false;
            }
           
            // installfeatures is applied after all features exist, marking required, hidden and
            // unchecked states on them.
            XmlNode xinstallfeatures = xname.SelectSingleNode("installfeatures");
            if (xinstallfeatures != null)
            {
                XmlNodeList installfeaturenodes = xinstallfeatures.ChildNodes;
                ProcessInstallFeatures(installfeaturenodes, Feats);
            }
            ProcessRoleSelections(state, xname);
            XmlNode xproductqpgroup = xname.SelectSingleNode("productqpgroups");
            if(xproductqpgroup != null)
            {
                XmlNodeList qpgroupnodes = xproductqpgroup.ChildNodes;
                List<QPGroups> qpGroups = ProcessQPGroups(qpgroupnodes);
                if (qpGroups != null)
                {
                    state[StateConstants.QPGROUPS] = qpGroups;
                }
            }
            XmlNode xsqlversions = xname.SelectSingleNode("SqlVersions");
            if (xsqlversions != null)
            {
                XmlNodeList SqlSections = xsqlversions.ChildNodes;
                List<IxtaVan.Core_BL.SQLAnalysisDetails> lstSQLAnalysisSections = ProcessSQLAnalysisSection(SqlSections);
                if (lstSQLAnalysisSections != null)
                {
                    state[StateConstants.SQLVERSIONS] = lstSQLAnalysisSections;
                }
            }
            //Implemented logic for Required Features
            XmlNode xrequiredfeatures = xname.SelectSingleNode("requiredfeatures");
            if (xrequiredfeatures != null)
            {
                XmlNodeList reqfeats = xrequiredfeatures.ChildNodes;
                ManageUserProperties UserProps = state[StateConstants.USERPROPERTYMANAGER] as ManageUserProperties;
                string reqfeatlist = ProcessRequiredFeatues(reqfeats);
                // ProcessRequiredFeatues returns an empty string rather than null, so the user
                // property is stored whenever the section exists. USERPROPERTYMANAGER must then be
                // in state.
                if (reqfeatlist != null)
                {
                    UserProps.StoreUserProperty("User.RequiredFeatureList", reqfeatlist);
                }
            }
            XmlNode xLicenseFiles = xname.SelectSingleNode(StateConstants.LICENSEFILES);
            if (xLicenseFiles != null)
            {
                GetEulaInfo(state, xLicenseFiles);
            }
            XmlNode xGraphicContent = xname.SelectSingleNode("graphiccontent");
            if (xGraphicContent != null)
            {
                GetGraphicsInfo(state, xGraphicContent);
            }
            // process language codes
            ProcessLanguageCodeSection(state, xname);
            
            // upgradefeatures and upgraderequiredfeatures are parsed the same way and stored under
            // UPGRADERULES and EXPLICITUPGRADERULES respectively.
            XmlNode xfeaturerefnode = xname.SelectSingleNode("upgradefeatures");
            if (xfeaturerefnode != null)
            {
                XmlNodeList featurerefnodes = xfeaturerefnode.ChildNodes;
                //evalutes the upgradefeatures and store the features states of the features that needs to be upgraded.
                List<UpgradeRule> fRule = ProcessUpgradeFeatures(featurerefnodes);
                if (fRule != null)
                {
                    state[StateConstants.UPGRADERULES] = fRule;
                }
            }
            XmlNode xupgradefeaturerefnode = xname.SelectSingleNode("upgraderequiredfeatures");
            if (xupgradefeaturerefnode != null)
            {
                XmlNodeList refnodes = xupgradefeaturerefnode.ChildNodes;
                //evalutes the upgradefeatures and store the features states of the features that needs to be upgraded.
                List<UpgradeRule> fRule = ProcessUpgradeFeatures(refnodes);
                if (fRule != null)
                {
                    state[StateConstants.EXPLICITUPGRADERULES] = fRule;
                }
            }
            // Publishes the collected lists and flags. CheckControlledFeaturesForMissingPrereqs
            // then reads the feature list back from state, so it must come after.
            AssignValuesToStateConstants(state, GotEvents, GotInstallEvents, xname, preInstFeats);
            CheckControlledFeaturesForMissingPrereqs(state);
        }

        private void ProcessLanguageCodeSection(Hashtable _state, XmlNode xname)
        {
            // Stores the code-to-value map under LANGUAGECODES when a languagecodes element
            // exists; duplicate codes throw from ProcessLanguageCodes.
            XmlNode xlanguagecodes = xname.SelectSingleNode("languagecodes");
            if (xlanguagecodes != null)
            {
                //walk the languages specified
                Dictionary<String, String> lc = ProcessLanguageCodes(xlanguagecodes.ChildNodes);
                if (lc != null)
                {
                    _state[StateConstants.LANGUAGECODES] = lc;
                }
            }
        }

        private void ProcessRoleSelections(Hashtable _state, XmlNode xname)
        {
            // Stores the name-to-description map under USERSELECTIONS only when a
            // productroleselections element exists; otherwise the state entry is left as it was.
            XmlNode xuserroles = xname.SelectSingleNode("productroleselections");
            if (xuserroles != null)
            {
                //walk the roles specified
                XmlNodeList nodeuserroles = xuserroles.ChildNodes;
                System.Collections.Hashtable htUserSels = ProcessUserSelections(nodeuserroles);
                if (htUserSels != null)
                {
                    _state[StateConstants.USERSELECTIONS] = htUserSels;
                }
            }
           
        }

        private void AssignValuesToStateConstants(Hashtable _state, bool GotEvents, bool GotInstallEvents, XmlNode xname, List<PreInstallFeatureNode> preInstFeats)
        {
            // A new options object replaces any earlier one in state and then receives values from
            // the options element, if there is one.
            CInstallOptions InstallOptions = new CInstallOptions();
            _state[StateConstants.OPTIONS] = InstallOptions;
            XmlNode xoptions = xname.SelectSingleNode("options");
            if ((xoptions != null))
            {
                this.ProcessOptions(xoptions, InstallOptions);
            }
            // The event flags are stored as the integers 1 or 0 rather than as booleans.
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
            // The feature list is stored by reference, so later changes to it, such as those made
            // by CheckControlledFeaturesForMissingPrereqs, are visible through state.
            _state[StateConstants.LISTFEATURENODES] = Feats;
            _state[StateConstants.CUSTOMINSTALLATIONCHECK] = "check";

            ProcessFeatures(_state, xname);

            ProcessQuickpicks(_state, xname);
            if ((preInstFeats != null))
            {
                _state[StateConstants.LISTPREINSTALLFEATURES] = preInstFeats;
            }
            if ((ComponentARPEnties != null))
            {
                _state[StateConstants.COMPONENTARPENTRYXMLFILES] = ComponentARPEnties;
            }
            if ((ComponentMSIGuids != null))
            {
                _state[StateConstants.COMPONENTMSIGUIDS] = ComponentMSIGuids;
            }
            // QPicks is null here if a quickpickref file failed to load.
            _state[StateConstants.LISTQUICKPICKNODES] = QPicks;
            _state[StateConstants.PRODUCTQUICKPICKNODES] = ProductQuickPicks;
            _state[StateConstants.LISTMSIS] = ListMsis;
            _state[StateConstants.LISTMSIPRODUCTGUIDS] = this.ProductCodes;
            if (this.LocationAndUnAvaiableUpgradeIdList.Count > 0)
            {
                _state[StateConstants.UNAVAILABLE_UPGRADEIDS] = this.LocationAndUnAvaiableUpgradeIdList;
            }
            if (UnAvaiableUpgradeIdAndDisplayVersionList.Count > 0)
            {
                _state[StateConstants.UNAVAILABLE_UPGRADEIDS_VERSIONS] = this.UnAvaiableUpgradeIdAndDisplayVersionList;
            }
        }

        private static void ProcessQuickpicks(Hashtable _state, XmlNode xname)
        {
            // The multi-select attribute value is stored unchanged under QPSELECTMODE; nothing is
            // stored when the attribute is absent.
            XmlNode xquickpickelement = xname.SelectSingleNode("quickpicks");
            if ((xquickpickelement != null))
            {
                XmlAttributeCollection xQPatts = xquickpickelement.Attributes;
                if ((xQPatts != null))
                {
                    XmlNode xSingleSelectQpMode = xQPatts.GetNamedItem("multi-select");
                    if ((xSingleSelectQpMode != null))
                    {
                        _state[StateConstants.QPSELECTMODE] = xSingleSelectQpMode.Value;
                    }
                }
            }
        }

        private static void ProcessFeatures(Hashtable _state, XmlNode xname)
        {
            // removerequired on the features element is stored unchanged under REQUIREMSIREMOVE;
            // nothing is stored when it is absent.
            XmlNode xfeaturesnode = xname.SelectSingleNode("features");
            if ((xfeaturesnode != null))
            {
                XmlAttributeCollection xFeatureatts = xfeaturesnode.Attributes;
                if ((xFeatureatts != null))
                {
                    XmlNode removerequired = xFeatureatts.GetNamedItem("removerequired");
                    if ((removerequired != null))
                    {
                        _state[StateConstants.REQUIREMSIREMOVE] = removerequired.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Extracts sections used inside setup.xml.
        /// example products,features etc.
        /// </summary>
        /// <param name="xname">This argument is to pas the Mainproduct element</param>
        /// <param name="ProdGuid">Product Guid.</param>
        /// <param name="GotEvents"></param>
        /// <param name="GotInstallEvents"></param>
        /// <param name="QPLoadFailed"></param>
        /// <param name="preInstFeats"></param>
        private void ProcessSetupXMLSections(string ProdGuid, ref bool GotEvents, ref bool GotInstallEvents, ref bool QPLoadFailed, XmlNode xname, ref List<PreInstallFeatureNode> preInstFeats)
        {
            // Create all the required Features and the quickpicks
            foreach (XmlNode xn in xname.ChildNodes)
            {
                // Names are compared ignoring case. A section that appears twice is processed
                // twice, and for preinstallfeatures the later list replaces the earlier one.
                if ((String.Compare(xn.Name.ToString(), "features", true) == 0))
                {
                    XmlNodeList FeatureNodes = xn.ChildNodes;
                    // Plain features receive the main product guid, so their MSI guids are mapped
                    // to it.
                    this.MakeFeaturesList(FeatureNodes, ProdGuid.ToString());
                }
                else if ((String.Compare(xn.Name.ToString(), "preinstallfeatures", true) == 0))
                {
                    XmlNodeList preInstallFeatures = xn.ChildNodes;
                    preInstFeats = this.MakePreInstallFeaturesList(preInstallFeatures);
                }
                else if ((String.Compare(xn.Name.ToString(), "quickpicks", true) == 0))
                {
                    QPLoadFailed = ProcessQuickPicksSection(QPLoadFailed, xn);

                }
                else if ((String.Compare(xn.Name.ToString(), "products", true) == 0))
                {
                    XmlNodeList Productlist = xn.ChildNodes;
                    this.MakeMsiList(Productlist);
                }
                else if ((String.Compare(xn.Name.ToString(), StateConstants.EVENTS, true) == 0))
                {
                    //FOUNDEVENTS--"Set to 1 if Events node found in XML, 0 if not."
                    ProcessEvents(ref GotEvents, ref GotInstallEvents, xn);
                }
                else if ((string.Compare(xn.Name.ToString(), "localizedlanaguages", true) == 0))
                {
                    XmlAttributeCollection xatts = xn.Attributes;
                    // ProductGuid and the attribute named by StateConstants.NAME identify the
                    // product for this section's language elements; either may be null.
                    XmlNode xname2 = xatts.GetNamedItem("ProductGuid");
                    string prodGuid = null;
                    if (xname2 != null)
                    {
                        prodGuid = xname2.Value;
                    }
                    XmlNode xNameProduct = xatts.GetNamedItem(StateConstants.NAME);
                    string prodName = null;
                    if (xNameProduct != null)
                    {
                        prodName = xNameProduct.Value;
                    }
                    XmlNodeList LanguageList = xn.ChildNodes;
                    this.MakeLanguageList(LanguageList, prodGuid, prodName);
                }
            }
        }

        private static void ProcessEvents(ref bool GotEvents, ref bool GotInstallEvents, XmlNode xn)
        {
            // Any events element sets GotEvents, even one with no children. GotInstallEvents needs
            // an element child whose name attribute is install in any case, and the scan stops at
            // the first such child.
            GotEvents = true;
            foreach (XmlNode node in xn.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                XmlAttributeCollection xatts = node.Attributes;
                if ((xatts == null))
                {
                    continue;
                }
                // Search for an attribute containing Install.
                XmlAttribute evtype = xatts["name"];
                if ((evtype == null))
                {
                    continue;
                }
                string value = evtype.Value;
                if ((value == null))
                {
                    continue;
                }
                if ((value.ToLower() == "install"))
                {
                    GotInstallEvents = true;
                    break;
                }
            }
        }


        private bool ProcessQuickPicksSection(bool QPLoadFailed, XmlNode xn)
        {
            // Quickpicks are built only during install or modify. If no features exist yet, the
            // returned flag asks the constructor to retry after all sections; in other modes the
            // incoming flag is returned unchanged.
            if ((Helper.DoingInstall(InstallState) || Helper.DoingModify(InstallState)))
            {
                if ((Feats != null) && Feats.Count > 0)
                {
                    XmlNodeList QuickPicklist = xn.ChildNodes;
                    QPicks = MakeQPickFeaturesList(QuickPicklist, Feats);
                }
                else
                {
                    QPLoadFailed = true;
                }
            }

            return QPLoadFailed;
        }

        private void GetPrerequisiteDetails(Hashtable _state, XmlNode xname)
        {
            // The maps stored here are read back by GroupReturnRefNode when group elements are
            // resolved.
            XmlNode xprerequisitemaps = xname.SelectSingleNode("prerequisitesmap");
            if (xprerequisitemaps != null)
            {
                XmlNodeList prereqmaps = xprerequisitemaps.ChildNodes;
                List<PrerequisitesMap> pMaps = ProcessPrerequisites(this.ActualInstallFolder, prereqmaps);
                if (pMaps != null)
                {
                    _state[StateConstants.PREREQUISITESMAP] = pMaps;
                }
            }
            if (LocalizedLangs != null)
            {
                _state[StateConstants.LOCALIZEDLANGUAGES] = LocalizedLangs;
            }
            // prerequiteswitch children become a map from element name to attribute string, stored
            // under SWITCHPREQISITES.
            XmlNode xswitchprereqisites = xname.SelectSingleNode("prerequisiteswitch");
            if (xswitchprereqisites != null)
            {
                XmlNodeList switchPrereqs = xswitchprereqisites.ChildNodes;
                Dictionary<string, string> PrereqSwitches = ProcessPrerequisiteSwitches(switchPrereqs);
                if (PrereqSwitches != null)
                {
                    _state[StateConstants.SWITCHPREQISITES] = PrereqSwitches;
                }
            }
        }

        private void GetProductDetails(Hashtable _state, ref string ProdName, ref string ProdGuid, ref string UpgradeGuid, ref string OldProductGuid, ref string licenseFilePath, ref string msiBrandingFilePath, BrandInfo xmlBrandInfo, XmlAttributeCollection xatts)
        {

            // id and upgradeid are required on mainproduct; a missing one throws out of the
            // constructor.
            ProdGuid = xatts.GetNamedItem("id").Value;
            UpgradeGuid = xatts.GetNamedItem("upgradeid").Value;
            if (xatts["oldproductguid"] != null)
            {
                // oldproductguid is stored under both OLDPRODUCTGUID and OLDMAINPRODUCTID.
                OldProductGuid = xatts.GetNamedItem("oldproductguid").Value;
                _state[StateConstants.OLDPRODUCTGUID] = OldProductGuid;
                _state[StateConstants.OLDMAINPRODUCTID] = OldProductGuid;
            }
            _state[StateConstants.MAINPRODUCTGUID] = ProdGuid;
            _state[StateConstants.MAINUPGRADEGUID] = UpgradeGuid;
            ReportErrors errHldr = new ReportErrors(_state);
            if ((errHldr != null))
                errHldr.AddTraceErr();
            // The external folder is copied into the cache before GetBrandingInfo runs and before
            // the error reporter is stored in state.
            CopyExternalFolderToCache(_state);
            GetBrandingInfo(_state, ref ProdName, ref licenseFilePath, ref msiBrandingFilePath, xmlBrandInfo);
            _state[StateConstants.MAINPRODUCTNAME] = ProdName;
            _state[StateConstants.REPORTERRORS] = errHldr;
            Trace.WriteLine("Starting trace for forms loading...", TraceEventType.Information.ToString());
            Trace.WriteLine(("Main guid = "
                            + (_state[StateConstants.MAINPRODUCTGUID] + (" Upgrade guid = " + _state[StateConstants.MAINUPGRADEGUID]))), TraceEventType.Information.ToString());
            // Each optional display attribute is passed through GetBrandNeutralInfo before it is
            // stored; absent attributes leave their state entries untouched.
            if (xatts["publisher"] != null)
            {
                _state[StateConstants.PUBLISHER] = xmlBrandInfo.GetBrandNeutralInfo(xatts.GetNamedItem("publisher").Value.ToString());
            }
            if (xatts["buildversion"] != null)
            {
                _state[StateConstants.BUILDVERSION] = xmlBrandInfo.GetBrandNeutralInfo(xatts.GetNamedItem("buildversion").Value.ToString());
            }
            if (xatts["displayversion"] != null)
            {
                _state[StateConstants.DISPLAYVERSION] = xmlBrandInfo.GetBrandNeutralInfo(xatts.GetNamedItem("displayversion").Value.ToString());
            }
            if (xatts["helplink"] != null)
            {
                _state[StateConstants.HELPLINK] = xmlBrandInfo.GetBrandNeutralInfo(xatts.GetNamedItem("helplink").Value.ToString());
            }
            if (xatts["CDVolumeLabel"] != null)
            {
                _state[StateConstants.COREPRODUCTVOLUMELABEL] = xmlBrandInfo.GetBrandNeutralInfo(xatts.GetNamedItem("CDVolumeLabel").Value.ToString());
            }
            if (xatts["CustomInstallFolder"] != null)
            {
                _state[StateConstants.CUSTOMINSTALFOLDER] = xmlBrandInfo.GetBrandNeutralInfo(xatts.GetNamedItem("CustomInstallFolder").Value.ToString());
            }
            // MARKINSTALLEDFEATURES is reset to 0 on every construction.
            _state[StateConstants.MARKINSTALLEDFEATURES] = 0;
            if (xatts["IsCoreSoftware"] != null)
            {
                // IsCoreSoftware is stored as written; processingFeatureRef later exits the
                // process when it is missing or no.
                string strisCoreSWStatus = xatts.GetNamedItem("IsCoreSoftware").Value.ToString();
                _state[StateConstants.ISCORESW] = strisCoreSWStatus;
                if (xatts["ARPEntry"] != null)
                {
                    string arpEntry = xatts.GetNamedItem("ARPEntry").Value.ToString();
                    _state[StateConstants.ARPENTRY] = arpEntry;
                }
                // In modify mode, when a component product guid is in state, the component's
                // brand-neutral name is read from its own Setup.xml one folder level up.
                if (bModifyMode && _state[StateConstants.COMPONENTPRODUCTGUID] != null)
                {
                    _state[StateConstants.COMPONENTPRODUCTNAME] = GetComponentProductName(Path.GetDirectoryName(_state[StateConstants.XMLFILE] as string), _state[StateConstants.COMPONENTPRODUCTGUID].ToString());
                }
            }
            if (xatts["MaintMode"] != null)
            {
                // MaintMode and stealing are stored as written when present, and each defaults to
                // yes when absent.
                string maintMode = xatts.GetNamedItem("MaintMode").Value.ToString();
                _state[StateConstants.MAINTMODE] = maintMode;

            }
            else
            {
                _state[StateConstants.MAINTMODE] = "yes";
            }
            //"stealing-Default value is yes, to disable stealing use no"
            if (xatts["stealing"] != null)
            {
                string stealing = xatts.GetNamedItem("stealing").Value.ToString();
                _state[StateConstants.STEALING] = stealing;
            }
            else
            {
                _state[StateConstants.STEALING] = "yes";
            }
            GetCheckForUpgradeAttribute(_state, xatts);
            // Set last; every method that builds paths from ActualInstallFolder depends on this
            // line having run.
            this.ActualInstallFolder = Path.GetDirectoryName(_state[StateConstants.XMLFILE] as string);
        }

        private static void GetCheckForUpgradeAttribute(Hashtable _state, XmlAttributeCollection xatts)
        {
            //"checkforupgrades-Default value is yes, to disable upgrade check use no"
            if (xatts["checkforupgrades"] != null)
            {
                // Only off, in any case, is kept, and it is stored as written, so OFF stays OFF.
                // Any other value, or a missing attribute, becomes on.
                string sCFU = xatts.GetNamedItem("checkforupgrades").Value.ToString();
                if (string.Compare(sCFU, "off", StringComparison.InvariantCultureIgnoreCase) == 0)
                {

                    _state[StateConstants.CHECKFORUPGRADES] = sCFU;
                }
                else
                {
                    _state[StateConstants.CHECKFORUPGRADES] = "on";
                }
            }
            else
            {
                _state[StateConstants.CHECKFORUPGRADES] = "on";
            }
        }

        private static void CopyExternalFolderToCache(Hashtable _state)
        {
            // During install or upgrade, if the brand-info file is missing from INSTALLINFODIR,
            // the EXTERNAL_FOLDER beside the setup XML is copied into INSTALLINFODIR. When the
            // file is already there, nothing is copied.
            if ((Helper.DoingInstall(_state) || Helper.DoingUpgrade(_state)))
            {
                string XMlFileDirectory = _state[StateConstants.INSTALLINFODIR] as string;
                string sBrandInfoXmlFile = Path.Combine(XMlFileDirectory, StateConstants.BRANDINFO_XMLPATH);
                if (!File.Exists(sBrandInfoXmlFile))
                {
                    Trace.WriteLine("Brandinfo.xml is not found in the cache folder", TraceEventType.Information.ToString());
                    string DefaultInstallDir = Path.GetDirectoryName(_state[StateConstants.XMLFILE] as string);
                    string sExternalFolderPath = Path.Combine(DefaultInstallDir, StateConstants.EXTERNAL_FOLDER);
                    string sTargetFolderPath = Path.Combine(XMlFileDirectory, StateConstants.EXTERNAL_FOLDER);
                    CopyDirectory.Copy(sExternalFolderPath, sTargetFolderPath);
                }
            }
        }

        private static void GetBrandingInfo(Hashtable _state, ref string ProdName, ref string licenseFilePath, ref string msiBrandingFilePath, BrandInfo xmlBrandInfo)
        {

            // Runs only when there is a product name. The name is made brand-neutral, the
            // licenseagreement and msibrandinginfo paths are stored if the branding map has them,
            // and the map is shared through the static CommonUtil field.
            if ((ProdName != null))
            {
                ProdName = xmlBrandInfo.GetBrandNeutralInfo(ProdName);
                xmlBrandInfo.m_BrandingMapDetails.TryGetValue("licenseagreement", out licenseFilePath);
                if ((licenseFilePath != null))
                {
                    _state[StateConstants.LICENSEFILE_PATH] = licenseFilePath;
                }
                xmlBrandInfo.m_BrandingMapDetails.TryGetValue("msibrandinginfo", out msiBrandingFilePath);
                if ((msiBrandingFilePath != null))
                {
                    _state[StateConstants.MSIBRANDING_PATH] = msiBrandingFilePath;
                }
                CommonUtil.m_BrandingMapDetails = xmlBrandInfo.m_BrandingMapDetails;
            }
        }

        private static void GetGraphicsInfo(Hashtable _state, XmlNode xGraphicContent)
        {
            XmlNode xGraphicsContentNode = null;
            XmlAttributeCollection xGraphicsContentNodeAttributes = null;
            XmlNode cycletime = null;
            XmlNode loopImages = null;
            XmlNode showAllImages = null;
            // Only the first child of graphiccontent is read. If it is a comment or text node it
            // has no attributes, and an empty element makes ChildNodes[0] return null; in both
            // cases nothing is stored.
            xGraphicsContentNode = xGraphicContent.ChildNodes[0];
            if ((xGraphicsContentNode != null))
            {
                xGraphicsContentNodeAttributes = xGraphicsContentNode.Attributes;
            }
            if ((xGraphicsContentNodeAttributes != null))
            {
                cycletime = xGraphicsContentNodeAttributes.GetNamedItem("cycletime");
                loopImages = xGraphicsContentNodeAttributes.GetNamedItem("loopimages");
                showAllImages = xGraphicsContentNodeAttributes.GetNamedItem("showallimages");
            }
            if ((cycletime != null))
            {
                _state[StateConstants.CYCLETIME] = cycletime.Value;
            }
            if ((loopImages != null))
            {
                _state[StateConstants.LOOPIMAGES] = loopImages.Value;
            }
            if ((showAllImages != null))
            {
                _state[StateConstants.SHOWALLIMAGES] = showAllImages.Value;
            }
        }

        private void GetEulaInfo(Hashtable _state, XmlNode xLicenseFiles)
        {
            XmlNodeList xLicensefilenode = xLicenseFiles.ChildNodes;
            List<EULAInfo> eulaInfoList = new List<EULAInfo>();
            foreach (XmlNode xmln in xLicensefilenode)
            {
                if (xmln != null && xmln.NodeType == XmlNodeType.Element)
                {
                    string ownerguid = null;
                    string display_name = null;
                    string filename = null;
                    string FeatureList = null;
                    string FeatureParentList = null;
                    bool bOptionalFeaturesOnly = false;

                    XmlAttributeCollection xatts=xmln.Attributes;
                    XmlNode productOwnerguid = xatts.GetNamedItem("ownerguid");
                    XmlNode displayname = xatts.GetNamedItem("displayname");
                    XmlNode Filename = xatts.GetNamedItem("filename");
                    XmlNode featurelist = xatts.GetNamedItem("featurelist");
                    XmlNode featureparentlist = xatts.GetNamedItem("featureparentlist");

                    if (productOwnerguid != null)
                    {
                        ownerguid = productOwnerguid.Value;
                    }
                    if (displayname != null)
                    {
                        display_name = displayname.Value;
                    }
                    if (Filename != null)
                    {
                        filename = Filename.Value;
                    }
                    // featurelist takes precedence: featureparentlist is read only when
                    // featurelist is absent, and with neither present bOptionalFeaturesOnly is
                    // set.
                    if (featurelist != null)
                    {
                        FeatureList = featurelist.Value;
                    }
                    else if (featureparentlist != null)
                    {
                        FeatureParentList = featureparentlist.Value;
                    }

                    if (FeatureList == null && FeatureParentList == null)
                    {
                        bOptionalFeaturesOnly = true;
                    }

                    // Entries missing ownerguid, displayname or filename are dropped. The list is
                    // stored in state even when it is empty.
                    if (!string.IsNullOrEmpty(ownerguid) && !string.IsNullOrEmpty(display_name) && !string.IsNullOrEmpty(filename))
                    {
                        eulaInfoList.Add(new EULAInfo(ownerguid, display_name, filename, FeatureList, FeatureParentList, bOptionalFeaturesOnly));
                    }
                }
            }
            _state[StateConstants.EULAINFO] = eulaInfoList;
        }

        /// <summary>
        /// This method processes the SQL analysis Section defined in Setup.xml only for full and component products.
        /// </summary>
        /// <param name="xNodes"></param>
        /// <returns></returns>
        public List<IxtaVan.Core_BL.SQLAnalysisDetails> ProcessSQLAnalysisSection(XmlNodeList xNodes)
        {
            if (xNodes == null)
            {
                throw new ArgumentNullException("xNodes");
            }

            List<IxtaVan.Core_BL.SQLAnalysisDetails> lstSQLAnalysisDetails = new List<IxtaVan.Core_BL.SQLAnalysisDetails>();

            foreach (XmlNode xn in xNodes)
            {
                if ((xn.NodeType == XmlNodeType.Element))
                {
                    XmlAttributeCollection xatts = xn.Attributes;
                    XmlNode xsection = xatts.GetNamedItem("section");

                    string ComponentName = null;
                    string Section = null;

                    XmlNode xName = xatts.GetNamedItem("name");
                    if ((xName != null))
                    {
                        ComponentName = xName.Value;
                    }

                    if ((xsection != null))
                    {
                        Section = xsection.Value;
                    }

                    XmlNode xlocation = xatts.GetNamedItem("location");
                    string sLocation = null;
                    if ((xlocation != null))
                    {
                        sLocation = xlocation.Value;
                    }

                    // Elements without a non-empty name are skipped; location and section may be
                    // null.
                    if (!string.IsNullOrEmpty(ComponentName))
                    {
                        IxtaVan.Core_BL.SQLAnalysisDetails SqlAnalysis = new IxtaVan.Core_BL.SQLAnalysisDetails(ComponentName, sLocation, Section);
                        lstSQLAnalysisDetails.Add(SqlAnalysis);
                    }
                }
            }
            return lstSQLAnalysisDetails;
        }

        #endregion ConstructorCode

        /// <summary>
        /// Static, so the alternate media path found by one instance is reused by every later
        /// instance in the process. It starts empty and is filled only during modify.
        /// </summary>
        private static string sAlternateMediaPath = string.Empty;
	}
	#endregion
}
