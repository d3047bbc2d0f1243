/*
 * Works out which installation prerequisites a setup run still needs, from two sources, and
 * exposes the result as tree-view items or as entries in the shared props hashtable. Construction
 * runs the whole pipeline in order. RequiredPrerequisitesMet walks the static prerequisites.ini
 * beside the setup XML and wraps each checked section in a PrerequisiteContainer, and
 * PopulatePrerequisiteDetails filters those into display models. ProcessDynamicPrerequisites reads
 * the comma-separated prerequisite names attached to selected features, resolves them through the
 * prerequisites map and any localized or switch variants, runs the checks and keeps the ones not
 * met. Fields such as strArchitectureSectionList and preqSect_Feature are shared between these
 * steps, so their call order matters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows.Controls;
using System.Xml;
using QUAVIRA.MSI;
using IxtaVan.Models;

namespace IxtaVan.Core_BL
{
    /// <summary>
    /// Instances do all their work in the constructor; afterwards callers read ProductSection,
    /// PrerequisiteContainerListNotMet and PreqsNotMet, or the props keys the constructor writes.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Prerequisities")]
    public class CollectStaticAndDynamicPrerequisities
    {
        #region Private Members
        /// <summary>
        /// Shared installer state, read for options, feature lists, paths and run mode, and written
        /// with the result lists when no tree view is built.
        /// </summary>
        private Hashtable props;
        
        private const string INSTALL_MEDIA_PATH = "MediaPath";
        /// <summary>
        /// Taken from props in the constructor; supplies the IsMet, IsNotMet and IsExceeded status
        /// texts for dynamic entries.
        /// </summary>
        private LocalizedStrings lss;
        /// <summary>
        /// Dynamic prerequisites that are not met and not excluded; these become the children added
        /// to the tree's prerequisites node after the static ones.
        /// </summary>
        private readonly List<PrerequisiteDetails> m_listOfPrereq = new List<PrerequisiteDetails>();
        /// <summary>
        /// Ordered, duplicate-free section names collected from all selected features; an
        /// Architecture section contributes its subsections instead of itself.
        /// </summary>
        private readonly List<string> dynamicPrereqSections = new List<string>();
        /// <summary>
        /// Checker for the dynamic ini sections, created anew on each ProcessDynamicPrerequisites
        /// call; BuildSectionPrerequisites and SetIniFilePath act on it.
        /// </summary>
        private CheckPrereqIniFile m_checkPreqs;
        /// <summary>
        /// Prerequisite names of the feature being traversed; CollectDynamicPrerequisitesForInstall
        /// sets it right before calling TraversePrerequisiteSections, which reads it instead of
        /// taking a parameter.
        /// </summary>
        private string[] strdynamicPrereqSections;
        /// <summary>
        /// Section name to PREREQINFO map, taken from the checker once every dynamic check has run.
        /// </summary>
        private Hashtable sect_prereq = new Hashtable();
        /// <summary>
        /// Subsections of the most recent Architecture section; BuildSectionPrerequisites replaces
        /// it, and AddSectionToDynamicPrepreSections and FeatureBasedPrerequisites then read it for
        /// that same section, so those calls must follow it.
        /// </summary>
        private List<string>
            strArchitectureSectionList = new List<string>(20);
        /// <summary>
        /// Section name to a comma-joined list of the titles of features needing it, such as "A,
        /// B".
        /// </summary>
        private Hashtable preqSect_Feature = new Hashtable();
        
        private const string Architecture = "Architecture";
        /// <summary>
        /// Install options from props; stays null when state is null or holds no CInstallOptions,
        /// which the localization checks allow for.
        /// </summary>
        private CInstallOptions MyOpts = null;
        /// <summary>
        /// Declared dynamic, so the GetString calls on the ResourceManager passed in are bound at
        /// run time.
        /// </summary>
        private dynamic resourceProperties;
        private System.Globalization.CultureInfo resourceCulture;
        private const string PrerequisitesIni = "prerequisites.ini";
        private const string IDS_RTIWPF_PREREQS_SECTION = "IDS_RTIWPF_PREREQS_SECTION";
        private const string IDS_RTIWPF_PRODUCTS_SECTION = "IDS_RTIWPF_PRODUCTS_SECTION";
        private const string IDS_PreReq_Feature_Instruction = "IDS_PreReq_Feature_Instruction";
        private const string IDS_REQS_NOT_MET = "IDS_REQS_NOT_MET";
        private const string IDS_NEGATIVE_REQS_NOT_MET = "IDS_NEGATIVE_REQS_NOT_MET";
        /// <summary>
        /// Dynamic prerequisites to install, filled by PopulatePreRequisitesList; in silent runs
        /// the constructor stores this list under PREREQUISITESFORINSTALL.
        /// </summary>
        IList<CheckPrereqIniFile.PREREQINFO> _preRequsitiesNotMet = new List<CheckPrereqIniFile.PREREQINFO>();
        /// <summary>
        /// Static prerequisites to display, rebuilt by each PopulatePrerequisiteDetails call and
        /// consulted so a dynamic entry with the same name is not listed twice.
        /// </summary>
        private IList<StaticPrerequisiteDetailModel> m_PrerequisiteDetailsList = new List<StaticPrerequisiteDetailModel>();
        private const string IDS_AUTOINSTALL = "IDS_AUTOINSTALL";
        private const string IDS_EXCEEDED_MAX_VER = "IDS_EXCEEDED_MAX_VER";
        private const string IDS_INSTALLED = "IDS_INSTALLED";
        private const string IDS_MANUAL_INSTALL = "IDS_MANUAL_INSTALL";
        private const string Prerequisites = "Prerequisites:";
        private const string Products = "Products:";
        private const string _feature = "Feature: ";
        private const string _comment = "Comment: ";
        private const string IDS_DYNAMIC_PREREQUISITES = "IDS_DYNAMIC_PREREQUISITES";
        private const string IDS_DYNAMIC_PRODUCTS = "IDS_DYNAMIC_PRODUCTS";
        private const string IDS_DYNAMIC_FEATURE = "IDS_DYNAMIC_FEATURE";
        private const string IDS_DYNAMIC_COMMENT = "IDS_DYNAMIC_COMMENT";

        /// <summary>
        /// Containers that passed the display filter in PopulatePrerequisiteDetails; stored under
        /// LIST_STATIC_PREREQUISITESCONTAINER when the results go to props.
        /// </summary>
        private IList<PrerequisiteContainer> _prerequisiteContainerListNotMet = new List<PrerequisiteContainer>();
        
        /// <summary>
        /// Overall result of the static check; reset to true at the start of
        /// RequiredPrerequisitesMet and cleared by GetMinRequiredPrerequistiesMet on any required
        /// miss.
        /// </summary>
        private bool m_bMetAllPrereqs = true;
        private bool m_bSilentInstall = false;
        private string m_sIniFileName = string.Empty;
        /// <summary>
        /// Accumulated text for required negative prerequisites that are present; the first entry
        /// gets a header from the section comment or the resource file.
        /// </summary>
        private string m_sNegativeMsg = string.Empty;
        /// <summary>
        /// Accumulated text for required positive prerequisites that are missing, each name on its
        /// own line under the IDS_REQS_NOT_MET header.
        /// </summary>
        private string m_sPositiveMsg = string.Empty;
        /// <summary>
        /// Highest OS version named along a failed required OS section chain; compared with the
        /// machine version by CheckSystemOperatingSystemSupport.
        /// </summary>
        private string m_sSupportedMaxVersion = string.Empty;
        /// <summary>
        /// Set by CheckOperatingSystemPrerequisites when the OS section failed; only then does
        /// IsOperatingSystemSupportedToContinue compare versions.
        /// </summary>
        private bool m_bOSNotMet = false;        
        private TreeViewItem productSection;
        #endregion
        #region Public Members

        /// <summary>
        /// Products node built by the tree-view constructor, or null when nothing was listed or no
        /// tree was built.
        /// </summary>
        public TreeViewItem ProductSection
        {
            get { return productSection; }
            set { productSection = value; }
        }

        /// <summary>
        /// Every static container produced by AddPrerequisiteInfo, met or not; the constructors
        /// create it before running any checks.
        /// </summary>
        public IList<PrerequisiteContainer> PrerequisiteContainerList { get; set; }
        public IList<PrerequisiteContainer> PrerequisiteContainerListNotMet
        {
            get
            {
                return _prerequisiteContainerListNotMet;
            }
            set { _prerequisiteContainerListNotMet = value; }
        }

        public IList<CheckPrereqIniFile.PREREQINFO> PreqsNotMet
        {
            get
            {
                return _preRequsitiesNotMet;
            }
            set { _preRequsitiesNotMet = value; }
        }

        #endregion Public Members

        /// <summary>
        /// Runs the static check, the static filter and the dynamic pass in that order, since
        /// PopulatePrerequisiteDetails reads PrerequisiteContainerList and
        /// PopulatePreRequisitesList skips names already in the static list. A call with three
        /// arguments binds to the other constructor, because C# prefers the overload that needs no
        /// default argument, so this one is reached only when a fourth argument is given.
        /// </summary>
        public CollectStaticAndDynamicPrerequisities(Hashtable state, System.Resources.ResourceManager resourceProperties, System.Globalization.CultureInfo resourceCulture, TreeView treeView = null)
        {
            props = state;
            this.resourceProperties = resourceProperties;
            this.resourceCulture = resourceCulture;
            // Without state, lss and MyOpts stay null.
            if (state != null)
            {
                lss = state[StateConstants.LOCALIZECLASS] as LocalizedStrings;
            }
            if (state != null)
            {
                MyOpts = state[StateConstants.OPTIONS] as CInstallOptions;
            }
            
            PrerequisiteContainerList = new List<PrerequisiteContainer>();

            // The bool result is not used here; the call matters for filling
            // PrerequisiteContainerList and the message fields.
            RequiredPrerequisitesMet();
            PopulatePrerequisiteDetails(false);
            ProcessDynamicPrerequisites();
            // With a tree and an interactive run the results go into the tree; in a silent run
            // they go into props. When treeView is null and the run is not silent, neither
            // happens. props[SILENTINSTALL] must hold a boxed bool, since the cast unboxes it.
            if (treeView != null && !(bool)props[StateConstants.SILENTINSTALL])
            {
                productSection = PopulateTreeviewWithPrerequisites(treeView);
            }
            else if ((bool)props[StateConstants.SILENTINSTALL])
            {
                props[StateConstants.PREREQUISITESFORINSTALL] = PreqsNotMet;
                props[StateConstants.LIST_STATIC_PREREQUISITESCONTAINER] = PrerequisiteContainerListNotMet;
            }
        }

        /// <summary>
        /// Used without a tree: runs the same three steps and always publishes both lists into
        /// props, silent or not.
        /// </summary>
        public CollectStaticAndDynamicPrerequisities(Hashtable state, System.Resources.ResourceManager resourceProperties, System.Globalization.CultureInfo resourceCulture)
        {
            props = state;
            this.resourceProperties = resourceProperties;
            this.resourceCulture = resourceCulture;
            if (state != null)
            {
                lss = state[StateConstants.LOCALIZECLASS] as LocalizedStrings;
            }
            if (state != null)
            {
                MyOpts = state[StateConstants.OPTIONS] as CInstallOptions;
            }

            PrerequisiteContainerList = new List<PrerequisiteContainer>();

            RequiredPrerequisitesMet();
            PopulatePrerequisiteDetails(false);
            ProcessDynamicPrerequisites();
            props[StateConstants.PREREQUISITESFORINSTALL] = PreqsNotMet;
            props[StateConstants.LIST_STATIC_PREREQUISITESCONTAINER] = PrerequisiteContainerListNotMet;
        }

        /// <summary>
        /// Builds the two root nodes only when there is at least one static or dynamic entry;
        /// otherwise it adds nothing and returns null. Header text is tried from
        /// LocalizationSupport first, then the ResourceManager or a fixed English label. The
        /// products node gets no children here; the caller reaches it through ProductSection.
        /// </summary>
        private TreeViewItem PopulateTreeviewWithPrerequisites(TreeView treeVew)
        {
            TreeViewItem productSectionItem = null;
            if (m_listOfPrereq.Count > 0 || m_PrerequisiteDetailsList.Count > 0)
            {

                string strPrereqSection = string.Empty;
                string strProductSection = string.Empty;
                string strPrerequisitesSection = string.Empty;
                string strProductsSection = string.Empty;

                if (MyOpts != null && MyOpts.SupportLocalization)
                {
                    strPrereqSection = SetCommentsLocalizationFromResourceFile(IDS_RTIWPF_PREREQS_SECTION, StateConstants.FORMLIB);
                    strProductSection = SetCommentsLocalizationFromResourceFile(IDS_RTIWPF_PRODUCTS_SECTION, StateConstants.FORMLIB);
                    strPrerequisitesSection = SetCommentsLocalizationFromResourceFile(IDS_DYNAMIC_PREREQUISITES, StateConstants.FORMLIB);
                    strProductsSection = SetCommentsLocalizationFromResourceFile(IDS_DYNAMIC_PRODUCTS, StateConstants.FORMLIB);
                }
                // Localization is off or gave nothing, so the resource entry becomes the node's
                // description.
                if (string.IsNullOrEmpty(strPrereqSection))
                {
                    strPrereqSection = resourceProperties.GetString(IDS_RTIWPF_PREREQS_SECTION, resourceCulture); ;
                }
                // Fixed labels back up the visible headers when no localized text exists.
                if (string.IsNullOrEmpty(strPrerequisitesSection))
                {
                    strPrerequisitesSection = Prerequisites;
                }
                if (string.IsNullOrEmpty(strProductsSection))
                {
                    strProductsSection = Products;
                }
               
                // Each root node is expanded and carries its description in Tag, while Header
                // holds the short label.
                var prerequisitesSection = new TreeViewItem {Header = strPrerequisitesSection, IsExpanded = true};
                AddItemToTreeView(treeVew, prerequisitesSection, strPrereqSection);
                // Static entries appear only in install and upgrade runs, matching
                // PopulatePrerequisiteDetails, which fills that list only in those runs; dynamic
                // entries follow them under the same node.
                if ((Helper.DoingInstall(props) || Helper.DoingUpgrade(props)))
                {
                    GetStaticPreReqSectionItems(prerequisitesSection);
                }
                GetPreRequistieSectionItems(prerequisitesSection);

                productSectionItem = new TreeViewItem {Header = strProductsSection, IsExpanded = true};

                // The products description is resolved after the prerequisites children are added,
                // with the same localized-then-resource fallback.
                if (string.IsNullOrEmpty(strProductSection))
                {
                    strProductSection = resourceProperties.GetString(IDS_RTIWPF_PRODUCTS_SECTION, resourceCulture);
                }
               AddItemToTreeView(treeVew, productSectionItem, strProductSection);
            }
            return productSectionItem;
        }

        /// <summary>
        /// Adds one child per dynamic prerequisite, with a Tag holding a StringBuilder of feature
        /// and comment lines. Example: features "F1, F2" and comment "C" give a newline, "Feature:
        /// F1, F2", a blank line, then "Comment: C"; without a comment the text ends after the
        /// feature names.
        /// </summary>
        private void GetPreRequistieSectionItems(TreeViewItem prereqSection)
        {
            if (m_listOfPrereq != null)
            {
                foreach (var fd in m_listOfPrereq)
                {
                    var item = new TreeViewItem {Header = fd.PrerequisiteName, IsExpanded = true};
                    string strFeature = string.Empty;
                    string strCommentHeader = string.Empty;
                    var tooltipString = new StringBuilder();
                    tooltipString.AppendLine();
                    // Both headers are chosen only inside this branch, so an entry with a comment
                    // but no feature names gets its comment appended with an empty header.
                    if (!string.IsNullOrEmpty(fd.prerequisiteFeatureName))
                    {
                        if (MyOpts != null && MyOpts.SupportLocalization)
                        {
                            strFeature = SetCommentsLocalizationFromResourceFile(IDS_DYNAMIC_FEATURE, StateConstants.FORMLIB);
                            strCommentHeader = SetCommentsLocalizationFromResourceFile(IDS_DYNAMIC_COMMENT, StateConstants.FORMLIB);
                        }
                        if (string.IsNullOrEmpty(strFeature))
                        {
                            strFeature = _feature;
                        }
                        if (string.IsNullOrEmpty(strCommentHeader))
                        {
                            strCommentHeader = _comment;
                        }
                        tooltipString.Append(strFeature);
                        // A following comment needs line breaks to set it apart; otherwise the
                        // feature list ends the text.
                        if (!string.IsNullOrEmpty(fd.prerequisiteComment))
                        {
                            tooltipString.AppendLine(fd.prerequisiteFeatureName);
                            tooltipString.AppendLine();
                        }
                        else
                        {
                            tooltipString.Append(fd.prerequisiteFeatureName);
                        }
                    }
                    if (!string.IsNullOrEmpty(fd.prerequisiteComment))
                    {
                        tooltipString.Append(strCommentHeader);
                        tooltipString.Append(fd.prerequisiteComment);
                    }
                    item.Tag = tooltipString;
                    prereqSection.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Adds one child per static prerequisite. Each named entry's Tag gets a heading, the
        /// feature-instruction text, a blank line, then the fixed "Comment: " label and the entry's
        /// comment when it has one.
        /// </summary>
        private void GetStaticPreReqSectionItems(TreeViewItem prereqSection)
        {
            if (m_PrerequisiteDetailsList != null)
            {
                foreach (var prereqDetail in m_PrerequisiteDetailsList)
                {
                    var item = new TreeViewItem {Header = prereqDetail.Name, IsExpanded = true};
                    var tooltipString = new StringBuilder();
                    tooltipString.AppendLine();



                    if (!string.IsNullOrEmpty(prereqDetail.Name))
                    {
                        String strPreReqFeatureInfo = string.Empty;
                        String strComment = string.Empty;
                        if (MyOpts != null && MyOpts.SupportLocalization)
                        {
                            strPreReqFeatureInfo = SetCommentsLocalizationFromResourceFile(IDS_PreReq_Feature_Instruction, StateConstants.FORMLIB);
                            strComment = SetCommentsLocalizationFromResourceFile(IDS_DYNAMIC_COMMENT, StateConstants.FORMLIB);
                        }
                        // With no localized heading the fixed "Feature: " label is used.
                        if (string.IsNullOrEmpty(strComment))
                        {
                            strComment = _feature;
                        }
                        tooltipString.Append(strComment);
                        // The instruction text falls back to the ResourceManager entry for the
                        // same ID.
                        if (string.IsNullOrEmpty(strPreReqFeatureInfo))
                        {
                            strPreReqFeatureInfo = resourceProperties.GetString(IDS_PreReq_Feature_Instruction, resourceCulture); ;
                        }
                        tooltipString.AppendLine(strPreReqFeatureInfo);
                        tooltipString.AppendLine();
                    }
                    if (!string.IsNullOrEmpty(prereqDetail.Comment))
                    {
                        tooltipString.Append(_comment);
                        tooltipString.Append(prereqDetail.Comment);
                    }
                    item.Tag = tooltipString;
                    prereqSection.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Tags the section node with a StringBuilder holding a newline and the description, and
        /// adds it at the tree's top level.
        /// </summary>
        private static void AddItemToTreeView(TreeView treeVew, TreeViewItem sectionTreeViewItem, string section)
        {
            var tooltipString = new StringBuilder();
            tooltipString.AppendLine();
            tooltipString.Append(section);
            sectionTreeViewItem.Tag = tooltipString;
            treeVew.Items.Add(sectionTreeViewItem);
        }                

        #region Handling Dynamic Pre requisities
        /// <summary>
        /// Rebuilds the dynamic list from scratch. The checker is rooted at the folder of the setup
        /// XML and told whether this is a modify run. sect_prereq is read only after
        /// CollectDynamicPrerequisitesForInstall has made every CheckSection call, and
        /// PopulatePreRequisitesList runs only when some section was collected, so with none the
        /// dynamic list stays empty.
        /// </summary>
        private void ProcessDynamicPrerequisites()
        {
            if (m_listOfPrereq != null)
                m_listOfPrereq.Clear();

            // Setup prereqs if there are any
            m_checkPreqs = new CheckPrereqIniFile(Path.GetDirectoryName(props[StateConstants.XMLFILE] as string),Helper.DoingModify(props));

            //  Dynamic checking for pre-requsites based on the setting in the XML
            CollectDynamicPrerequisitesForInstall();

            sect_prereq = m_checkPreqs.GetSectionPrereqMap();

            if (dynamicPrereqSections.Count > 0)
            {
                PopulatePreRequisitesList();
            }

        }

        //Populate the prequisite info for prequiste collected to be installed
        private void CollectDynamicPrerequisitesForInstall()
        {
            // props must hold a FeatureCollection under LISTFEATURENODES. A feature is considered
            // when checked for install or installed earlier, not hidden in the UI, and naming at
            // least one prerequisite.
            foreach (FeatureNode fn in props[StateConstants.LISTFEATURENODES] as FeatureCollection)
            {
                // Include this pre-requisites only if the user selected the feature for install
                if (fn.SelectedState == FeatureNode.SelectedStates.CheckedForInstall ||
                    fn.SelectedState == FeatureNode.SelectedStates.InstalledPreviously)
                {
                    if (fn.ContainsFeatureState(FeatureNode.FeatureStates.HiddenInUI)) continue;
                    //Search for "prerequisite" value in FeatureNode
                    if (String.IsNullOrEmpty(fn.Prerequisite)) continue;
                    // In modify runs with CheckPrereqForInstallingFeatures set, a feature the
                    // installer reports as already installed is skipped, so only features being
                    // added bring in prerequisites.
                    if (MyOpts.CheckPrereqForInstallingFeatures && Helper.DoingModify(props) &&
                        IsThisFeatureAlreadyInstalled(fn))
                    {
                        Trace.WriteLine("Not Checking this feature " + fn.FeatureName + " as it is already installed", TraceEventType.Information.ToString());
                        continue;
                    }
                    // The shared field must be set before the traversal, which reads it. Example:
                    // "PrA,PrB" gives the two names PrA and PrB.
                    strdynamicPrereqSections = fn.Prerequisite.Split(',');
                    if (strdynamicPrereqSections != null)
                    {
                        TraversePrerequisiteSections(fn);
                    }
                }
            }
            
        }

        /// <summary>
        /// Treats the Default and Local install states as installed; every other state returns
        /// false.
        /// </summary>
        private bool IsThisFeatureAlreadyInstalled(FeatureNode featureNode)
        {
            const bool isFeatureInstalled = false;
            // Check whether the feature is installed
            new ArpEntries(props);
            var installState = Installer.QueryFeatureState(featureNode.MSIProdGuid, featureNode.FeatureName);
            if (installState == InstallState.Default ||
                installState == InstallState.Local)
            {
                Trace.WriteLine("Feature " + featureNode.FeatureName + " is already installed ", TraceEventType.Information.ToString());
                return true;
            }
            return isFeatureInstalled;
        }
        /// <summary>
        /// Resolves each prerequisite name of the feature to an ini section and checks it. A name
        /// is first looked up in the prerequisites map, where the first match supplies the section
        /// name, localized flag, owner GUID and ini path; an unmatched name is used as the section
        /// name directly. Localized and switch lookups may then replace the section, and a null
        /// switch result drops the name.
        /// </summary>
        private void TraversePrerequisiteSections(FeatureNode fn)
        {
            var prerequisiteMap = props[StateConstants.PREREQUISITESMAP] as List<PrerequisitesMap>;
            // Core mode is on when ISCORESW is present and its text is anything other than "no" in
            // any case; it selects the branch taken in BuildSectionPrerequisites.
            var isCoreSw = ((props[StateConstants.ISCORESW] != null) && (Convert.ToString(props[StateConstants.ISCORESW]).ToLower() != "no"));
            foreach (string iniFileLocation in strdynamicPrereqSections)
            {
                string sectionFromXml = iniFileLocation;
                if (string.IsNullOrEmpty(sectionFromXml)) continue;
                string prereqName = null;
                bool isLocalizedPrereq = false;
                string prereqOwnerGuid = null;
                string prereqPrerequisitesiniFilePath = null;
                //Search for sectionName in Map and get corresponding Prerequisites Section name
                Trace.WriteLine("Prerequisite to search in Map: " + sectionFromXml, TraceEventType.Information.ToString());
                foreach (PrerequisitesMap prereqMap in prerequisiteMap)
                {
                    // Only the first map entry whose name matches, ignoring case, is used.
                    if (String.Compare(prereqMap.PrerequisiteName, sectionFromXml, StringComparison.OrdinalIgnoreCase) != 0) continue;
                    Trace.WriteLine("Prerequisite found. Prerequisite name = " + prereqMap.PrerequisiteSectionName, TraceEventType.Information.ToString());
                    prereqName = prereqMap.PrerequisiteName;
                    sectionFromXml = prereqMap.PrerequisiteSectionName;
                    isLocalizedPrereq = prereqMap.IsLocalizedPrereq;
                    prereqOwnerGuid = prereqMap.PrereqOwnerGuid;
                    prereqPrerequisitesiniFilePath = prereqMap.PrereqIniFilePath;
                    break;
                }
                // GetLocalizedPrereq may also point the feature at another ini file and relative
                // path; an empty result keeps the mapped section.
                if (isLocalizedPrereq)
                {
                    Trace.WriteLine("Localized Prerequisite found. Prerequisite name = " + prereqName, TraceEventType.Information.ToString());
                    //Check for Languages and get Localized Pre requisites if any
                    
                        var localizedPrereq = GetLocalizedPrereq(prereqOwnerGuid, prereqName, fn);
                        if (!string.IsNullOrEmpty(localizedPrereq))
                        {
                            sectionFromXml = localizedPrereq;
                        }
                    
                }
                // Any section whose name contains "switch" in any case is resolved through the
                // switch tables, which may return null and so skip the name below.
                if (sectionFromXml.ToLower().Contains("switch"))
                {
                    Trace.WriteLine("Searching switch pre-requisite: " + sectionFromXml, TraceEventType.Information.ToString());
                    sectionFromXml = GetSwitchPrerequisiteInformation(sectionFromXml, fn);
                }
                if (!string.IsNullOrEmpty(sectionFromXml))
                {
                    // Arguments bind by position: the raw name goes to the callee's sectionFromXml
                    // parameter, the resolved section to actualSection, and the mapped ini path to
                    // iniLocation.
                    var checkSectionVal = BuildSectionPrerequisites(fn, isCoreSw, iniFileLocation, sectionFromXml,
                                                                    isLocalizedPrereq, prereqPrerequisitesiniFilePath);
                    // The section is collected even when the check returned -1; only the feature
                    // mapping depends on that result.
                    AddSectionToDynamicPrepreSections(sectionFromXml);

                    //Get All features related to prerequisite and for later processing.
                    if(checkSectionVal!=-1)
                        FeatureBasedPrerequisites(fn, sectionFromXml);
                }
            }
        }

        /// <summary>
        /// Adds a resolved section to the ordered dynamic list once. For an Architecture section it
        /// adds the subsections from strArchitectureSectionList instead, skipping empty and
        /// repeated ones, so it must run right after BuildSectionPrerequisites set that list for
        /// the same section.
        /// </summary>
        private void AddSectionToDynamicPrepreSections(string actualSection)
        {
            if (dynamicPrereqSections.Contains(actualSection))
                return;
            if (actualSection.Contains(Architecture))
            {
                foreach (var architectureSection in strArchitectureSectionList)
                {
                    //Check whether section is repeatitive or not and also it is null or not
                    if (string.IsNullOrEmpty(architectureSection) || dynamicPrereqSections.Contains(architectureSection))
                        continue;
                    Trace.WriteLine(
                        " adding section when section contains Architecture" + architectureSection +
                        " in dynamicPrereqSections", TraceEventType.Information.ToString());
                    dynamicPrereqSections.Add(architectureSection);
                }
            }

            else
            {
                Trace.WriteLine(" adding section " + actualSection + " in dynamicPrereqSections", TraceEventType.Information.ToString());
                dynamicPrereqSections.Add(actualSection);
            }
        }
        
        /// <summary>
        /// Runs the ini checks for one section and returns the last CheckSection result, or 0 when
        /// no check ran. Architecture sections are expanded to subsections, read from the feature's
        /// ini when localized and from the default file otherwise, and each is checked with only
        /// the last result kept. In core mode a plain section is checked only in install, upgrade
        /// or modify runs. Example: subsections returning 1 then -1 give -1.
        /// </summary>
        private int BuildSectionPrerequisites(FeatureNode fn, Boolean isCoreSw, string sectionFromXml,
                                              string actualSection, bool isLocalizedPrereq, string iniLocation)
        {
            var checkSectionVal = 0;
            // Core mode also needs the feature's own ini path; without one the general branches
            // further down apply.
            if (isCoreSw && !string.IsNullOrEmpty(fn.IniFilePath))
            {
                // Localized Architecture sections list their subsections from the feature's own
                // ini file. Others look up the same section in the default file.
                if (actualSection.Contains(Architecture))
                {
                    if (isLocalizedPrereq)
                    {
                        strArchitectureSectionList = m_checkPreqs.GetAllSubSection(actualSection, fn.IniFilePath);
                        foreach (var architectureSection in strArchitectureSectionList)
                        {
                            if (string.IsNullOrEmpty(architectureSection))
                                continue;
                            // Subsections are listed in every run mode but checked only during
                            // install, upgrade or modify.
                            if ((Helper.DoingInstall(props) || Helper.DoingUpgrade(props) || Helper.DoingModify(props)))
                                checkSectionVal = m_checkPreqs.CheckSection(fn.IniFilePath, architectureSection,
                                                                            fn.RelativePath);
                        }
                    }
                    else
                    {
                        strArchitectureSectionList = m_checkPreqs.GetAllSubSection(actualSection);
                        foreach (var architectureSection in strArchitectureSectionList)
                        {
                            if (string.IsNullOrEmpty(architectureSection))
                                continue;
                            if ((Helper.DoingInstall(props) || Helper.DoingUpgrade(props) || Helper.DoingModify(props)))
                                checkSectionVal = m_checkPreqs.CheckSection(architectureSection);
                        }
                    }
                }
                else if ((Helper.DoingInstall(props) || Helper.DoingUpgrade(props) || Helper.DoingModify(props)))
                {
                    // Install and upgrade prefer the ini path from the map and fall back to the
                    // feature's ini path when it is empty or the file is missing; modify uses the
                    // single-argument CheckSection overload.
                    if (Helper.DoingInstall(props) || Helper.DoingUpgrade(props))
                    {
                        if (string.IsNullOrEmpty(iniLocation) || !File.Exists(iniLocation))
                        {
                            iniLocation = fn.IniFilePath;
                        }
                        checkSectionVal = m_checkPreqs.CheckSection(iniLocation, actualSection,
                                                                    fn.RelativePath);
                    }
                    else
                    {
                        SetIniFilePath(fn.IniFilePath);
                        checkSectionVal = m_checkPreqs.CheckSection(actualSection);
                    }
                }
            }
            else if (actualSection.Contains(Architecture))
            {
                if (isLocalizedPrereq)
                {
                    strArchitectureSectionList = m_checkPreqs.GetAllSubSection(actualSection, fn.IniFilePath);
                    foreach (var architectureSection in strArchitectureSectionList)
                    {
                        if (string.IsNullOrEmpty(architectureSection))
                            continue;
                        if ((Helper.DoingInstall(props) || Helper.DoingUpgrade(props) || Helper.DoingModify(props)))
                            checkSectionVal = m_checkPreqs.CheckSection(fn.IniFilePath, architectureSection,
                                                                        fn.RelativePath);
                    }
                }
                else
                {
                    strArchitectureSectionList = m_checkPreqs.GetAllSubSection(actualSection);
                    foreach (var architectureSection in strArchitectureSectionList)
                    {
                        if (string.IsNullOrEmpty(architectureSection))
                            continue;
                        if ((Helper.DoingInstall(props) || Helper.DoingUpgrade(props) || Helper.DoingModify(props)))
                            checkSectionVal = m_checkPreqs.CheckSection(architectureSection);
                    }
                }
            }
            else
            {
                // A plain section outside core mode is checked in every run mode; SetIniFilePath
                // first points the checker at the local prerequisites.ini when the feature has no
                // ini path.
                SetIniFilePath(fn.IniFilePath);
                checkSectionVal = m_checkPreqs.CheckSection(actualSection);
            }
            return checkSectionVal;
        }

        /// <summary>
        /// Records which features need a section, appending with ", ". Example: features titled A
        /// then B needing section S leave "A, B" under S. For an Architecture section not yet
        /// recorded, each subsection from strArchitectureSectionList receives the feature title
        /// instead, appended or newly set.
        /// </summary>
        private void FeatureBasedPrerequisites(FeatureNode fn, string actualSection)
        {
            //If section has already been added then add the feature name also
            if (preqSect_Feature.ContainsKey(actualSection))
            {
                var prereqFeatureList = preqSect_Feature[actualSection].ToString();
                prereqFeatureList = prereqFeatureList + ", " + fn.FeatureTitle;
                preqSect_Feature[actualSection] = prereqFeatureList;

            }
            else
            {
                if (actualSection.Contains(Architecture))
                {
                    foreach (var architectureSection in strArchitectureSectionList)
                    {
                        if (!string.IsNullOrEmpty(architectureSection) &&
                            preqSect_Feature.ContainsKey(architectureSection))
                        {
                            var prereqFeatureList = preqSect_Feature[architectureSection].ToString();
                            prereqFeatureList = prereqFeatureList + ", " + fn.FeatureTitle;
                            preqSect_Feature[architectureSection] = prereqFeatureList;
                        }
                        else
                        {
                            preqSect_Feature[architectureSection] = fn.FeatureTitle;
                        }
                    }
                }
                else
                {
                    preqSect_Feature[actualSection] = fn.FeatureTitle;
                }
            }
        }

        /// <summary>
        /// Acts only for an empty path, pointing the checker at prerequisites.ini in the
        /// INSTALLINFODIR folder; a non-empty path leaves the checker unchanged.
        /// </summary>
        private void SetIniFilePath(string iniFilePath)
        {
            if (string.IsNullOrEmpty(iniFilePath))
            {
                var localMachineIdentifiedMsiDir = props[StateConstants.INSTALLINFODIR] as string;
                var prereqFolder = Path.Combine(localMachineIdentifiedMsiDir, PrerequisitesIni);
                m_checkPreqs.SetGuidFolder(prereqFolder);
            }
        }
        #region Switch prerequisite management
        /// <summary>
        /// Maps a switch section to the section chosen by the Install.ChangeFeaturePrereq property,
        /// whose value has the form "productGuid.choice". Only a feature whose MSIProdGuid matches
        /// the first part gets a result: the switch section and the choice name a prerequisite,
        /// whose map entry supplies the returned section and the feature's new ini file and
        /// relative path. Every other case returns null.
        /// </summary>
        private string GetSwitchPrerequisiteInformation(string actualSection, FeatureNode featNode)
        {
            string sectionNParam = null;
            var prerequisiteMap = props[StateConstants.PREREQUISITESMAP] as List<PrerequisitesMap>;

            CInstallOptions cGalaxyOptions = null;
            cGalaxyOptions = props[StateConstants.OPTIONS] as CInstallOptions;

            // In a modify run that is ready to install, the property is recomputed from the
            // current feature selection before it is read.
            if (Helper.DoingModify(props) && cGalaxyOptions.ReadyToInstallPrereqandProd)
            {
                Trace.WriteLine("in GetSwitchPrerequisiteInformation modify", TraceEventType.Information.ToString());
                CheckingForPrerequisitesSwitch();
            }
            var prereqToInstall =
                (props[StateConstants.INSTALLPROPERTYMANAGER] as ManageInstallProperties).GetInstallProperty(
                    "Install.ChangeFeaturePrereq");
            Trace.WriteLine("ChangeFeature Prereq list contains" + prereqToInstall, TraceEventType.Information.ToString());
            if (!string.IsNullOrEmpty(prereqToInstall))
            {
                // Example: "P.default" splits into product "P" and choice "default".
                var changePrereq = prereqToInstall.Split('.');
                // The product part is compared ignoring case; any other product leaves the result
                // null.
                if (String.Compare(featNode.MSIProdGuid, changePrereq[0], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    var prereqNameToSearch = GetSwitchPrerequisiteName(actualSection, changePrereq[1]);
                    Trace.WriteLine("Checking the prerequisite map for : " + prereqNameToSearch, TraceEventType.Information.ToString());
                    foreach (var innerPrereqMap in prerequisiteMap)
                    {
                        if (String.Compare(innerPrereqMap.PrerequisiteName, prereqNameToSearch, StringComparison.OrdinalIgnoreCase) != 0)
                            continue;
                        var iniLocation = innerPrereqMap.PrereqIniFilePath;
                        sectionNParam = innerPrereqMap.PrerequisiteSectionName;
                        Trace.WriteLine("Found the prerequisite name " + prereqNameToSearch + " in the Prerequisite Map and the Section name: " + sectionNParam, TraceEventType.Information.ToString());
                        featNode.IniFilePath = iniLocation;
                        featNode.RelativePath = innerPrereqMap.PrereqLocation;
                        break;
                    }
                }
            }
            return sectionNParam;
        }

        /// <summary>
        /// Recomputes Install.ChangeFeaturePrereq from the features checked for install.
        /// isintouchDev is set when a visible checked feature belongs to a localized product and
        /// has the first name compared below; isGrRegistryChecked and galaxyGuid are set for a
        /// checked feature with the second name. The stored value is "&lt;galaxyGuid&gt;.default",
        /// or "&lt;galaxyGuid&gt;.Alternate1" in a modify run with both flags set and
        /// CUSTOMINSTALLATIONCHECK present.
        /// </summary>
        private void CheckingForPrerequisitesSwitch()
        {
            Trace.WriteLine("Checking For Prerequisites Switch", TraceEventType.Information.ToString());
            SortedDictionary<string, LocalizedLanguages> localizedLanguages = null;
            var featureNodeHashTable = props[StateConstants.LISTFEATURENODES] as FeatureCollection;
            if (props.Contains(StateConstants.LOCALIZEDLANGUAGES))
            {
                Trace.WriteLine("in StateConstants.LOCALIZEDLANGUAGES", TraceEventType.Information.ToString());
                localizedLanguages = props[StateConstants.LOCALIZEDLANGUAGES] as SortedDictionary<string, LocalizedLanguages>;
            }

            bool isGrRegistryChecked = false;
            bool isintouchDev = false;
            string galaxyGuid = null;
            foreach (FeatureNode featureNodes in featureNodeHashTable)
            {
                Trace.WriteLine("Checking For Prerequisites Switch for feature name" + featureNodes.FeatureName + " selected state " + featureNodes.SelectedState.ToString(), TraceEventType.Information.ToString());
                if (featureNodes.SelectedState == FeatureNode.SelectedStates.CheckedForInstall)
                {
                    Trace.WriteLine("Selected for Install: " + featureNodes.FeatureName);
                    // The inner loop stops at the first localized language whose product ID is
                    // contained in the feature's product GUID, whether or not the feature name
                    // matches.
                    if (!featureNodes.ContainsFeatureState(FeatureNode.FeatureStates.HiddenInUI) && localizedLanguages != null)
                    {
                        foreach (KeyValuePair<string, LocalizedLanguages> keyValuePair in localizedLanguages)
                        {
                            LocalizedLanguages lang = keyValuePair.Value;
                            if (featureNodes.MSIProdGuid != null && featureNodes.MSIProdGuid.Contains(lang.LocalizedProductID))
                            {
                                if (featureNodes.FeatureName.CompareTo("InTouchDevelopment") != 0)
                                    break;
                                isintouchDev = true;
                                Trace.WriteLine("InTouch Development is selected for Installation.");
                                break;
                            }
                        }
                    }
                    if (featureNodes.FeatureName.CompareTo("Galaxy_Repository") == 0)
                    {
                        Trace.WriteLine("Galaxy Repository is selected for Installation.");
                        isGrRegistryChecked = true;
                        galaxyGuid = featureNodes.MSIProdGuid;
                    }
                }
            }
            // Without CUSTOMINSTALLATIONCHECK the property is written only when
            // isGrRegistryChecked is set; with it the default value is always written, and a null
            // galaxyGuid yields ".default".
            if (!props.ContainsKey(StateConstants.CUSTOMINSTALLATIONCHECK))
            {
                Trace.WriteLine("Customized installation checked. Checking for GR feature selection");
                if (isGrRegistryChecked)
                {
                    Trace.WriteLine("GR Feature is selected. Now, SQL Standard will be asked for installation.");
                    (props[StateConstants.INSTALLPROPERTYMANAGER] as ManageInstallProperties).StoreInstallProperty("Install.ChangeFeaturePrereq", string.Format("{0}.default", galaxyGuid));
                }
            }
            else
            {
                Trace.WriteLine("Customized installation is not checked. Checking for which product roles selected.");
                var installPropertyManager = props[StateConstants.INSTALLPROPERTYMANAGER] as ManageInstallProperties;
                installPropertyManager.StoreInstallProperty("Install.ChangeFeaturePrereq", string.Format("{0}.default", galaxyGuid));
                if (Helper.DoingModify(props) && isGrRegistryChecked && isintouchDev)
                {
                    Trace.WriteLine("Maintenance mode. Both InTouch Development and GR features are selected. Switching to SQL Express.");
                    installPropertyManager.StoreInstallProperty("Install.ChangeFeaturePrereq", string.Format("{0}.Alternate1", galaxyGuid));
                }
            }
        }

        /// <summary>
        /// Finds the SWITCHPREQISITES entry for the switch section, ignoring case, and scans its
        /// comma-separated "choice.name" pairs for the given choice. Example: value
        /// "default.PrA,Alternate1.PrB" with choice "Alternate1" returns "PrB". Pairs without a dot
        /// are skipped, only the text between the first and second dot is returned, and null means
        /// no match.
        /// </summary>
        private string GetSwitchPrerequisiteName(string switchprereq, string prereq)
        {
            Trace.WriteLine("Checking all the Switch prerequisites ....", TraceEventType.Information.ToString());
            var switchPrerequisite = props[StateConstants.SWITCHPREQISITES] as Dictionary<string, string>;
                foreach (var keyValuePair in switchPrerequisite)
                {
                    var switchKey = keyValuePair.Key;
                    Trace.WriteLine("Checking the Switch prerequisites map for ." + switchprereq, TraceEventType.Information.ToString());
                    if (string.Compare(switchKey, switchprereq, StringComparison.OrdinalIgnoreCase) != 0) continue;
                    var switchValue = keyValuePair.Value;
                    Trace.WriteLine("Switch prerequisite map for prereq = " + prereq, TraceEventType.Information.ToString());
                    var prereqArray = switchValue.Split(',');
                    foreach (var prereqArrayValue in prereqArray)
                    {
                        if (string.IsNullOrEmpty(prereqArrayValue)) continue;
                        var prereqArrayValue1 = prereqArrayValue.Split('.');
                        if (prereqArrayValue1.Length <= 1 ||
                            string.Compare(prereq, prereqArrayValue1[0], StringComparison.OrdinalIgnoreCase) != 0)
                            continue;
                        Trace.WriteLine(
                            "Found matching switch prerequisite map." + prereqArrayValue1[0] + " and actual Prerequisite to search in prerequisite map = " + prereqArrayValue1[1], TraceEventType.Information.ToString());
                        return prereqArrayValue1[1];
                    }
                }
            Trace.WriteLine("No Switch prerequisite found for " + switchprereq + "  prereq " + prereq, TraceEventType.Information.ToString());
            return null;
        }
        #endregion

        /// <summary>
        /// Finds the localized section for a prerequisite once a language has been selected. The
        /// first localized language whose product ID is contained in the feature's MSIProdGuid
        /// yields an XPath such as "//mainproduct/prerequisitesmap/PrX/fr-FR"; the node's section
        /// attribute is returned, and its location attribute, resolved by GetPrereqIniFilePath,
        /// becomes the feature's ini path and relative path. Returns null when no language matches
        /// or no node exists.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SecurityCritical]
        private string GetLocalizedPrereq(string ownerGuid, string prereqName, FeatureNode fn)
        {
            string sectionName = null;
            string selectedLanguage = null;
            Trace.WriteLine("Retrieving Localized Prerequisite information for " + prereqName, TraceEventType.Information.ToString());
            if (props.ContainsKey(StateConstants.SELECTEDLOCALIZEDLANGUAGE))
            {
                var chosenLocalizedLanguages = props[StateConstants.LOCALIZEDLANGUAGES] as SortedDictionary<string, LocalizedLanguages>;
                    foreach (KeyValuePair<string, LocalizedLanguages> keyValuePair in chosenLocalizedLanguages)
                    {
                        LocalizedLanguages lang = keyValuePair.Value;
                        if (!fn.MSIProdGuid.Contains(lang.LocalizedProductID)) continue;
                        Trace.WriteLine("Selected Localized Product Guid = " + lang.LocalizedProductID, TraceEventType.Information.ToString());
                        var prereqString = new StringBuilder("//mainproduct/prerequisitesmap/");
                        prereqString.Append(prereqName);
                        prereqString.Append("/");
                        if (props.ContainsKey(StateConstants.SELECTEDLOCALIZEDLANGUAGE))
                        {
                            selectedLanguage = props[StateConstants.SELECTEDLOCALIZEDLANGUAGE].ToString();
                        }
                        Trace.WriteLine("Newly selected language = " + selectedLanguage, TraceEventType.Information.ToString());
                        prereqString.Append(selectedLanguage);
                        try
                        {
                            Trace.WriteLine("Reading PrerequisiteMap section to get the Localized prerequisite information.", TraceEventType.Information.ToString());
                            var doc = new XmlDocument();
                            var xmlFile = props[StateConstants.XMLFILE] as string;
                            // Falls back to the XML file in INSTALLINFODIR when the recorded setup
                            // file is not on disk.
                            if (!File.Exists(xmlFile))
                            {
                                xmlFile = Path.Combine(
                                    props[StateConstants.INSTALLINFODIR] as string,
                                    StateConstants.XMLFILENAME);
                            }
                            // The whole setup XML is loaded on each call that reaches this point.
                            doc.Load(xmlFile);
                            var localizedPrereq = doc.SelectSingleNode(prereqString.ToString());
                            if (localizedPrereq != null)
                            {
                                var localizedPrerequisites = localizedPrereq.Attributes;
                                if (localizedPrerequisites != null)
                                {
                                    sectionName = localizedPrerequisites.GetNamedItem("section").Value.ToString();
                                    string location = localizedPrerequisites.GetNamedItem("location").Value.ToString();
                                    Trace.WriteLine("Localized Prerequisite section name = " + sectionName, TraceEventType.Information.ToString());
                                    var iniPath = GetPrereqIniFilePath(location, ownerGuid);
                                    if (!string.IsNullOrEmpty(iniPath))
                                    {
                                        Trace.WriteLine("Localized Ini file path location = " + iniPath, TraceEventType.Information.ToString());
                                        fn.IniFilePath = iniPath;
                                        fn.RelativePath = location;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any load or attribute failure is only traced; a section name read
                            // before the failure is still returned.
                            Trace.WriteLine("PrerequisiteForm: Failed to read the Localized prerequisite information." + e.Message + e.StackTrace, TraceEventType.Warning.ToString());
                        }
                        // Only the first matching language is used, even when its lookup failed.
                        break;
                    }
            }
            return sectionName;
        }

        /// <summary>
        /// Builds the localized prerequisites.ini path. Install-type runs use &lt;setup XML
        /// folder&gt;\&lt;location&gt;\prerequisites.ini without checking it exists. Modify and
        /// uninstall runs start from the MediaPath recorded for the main product: the file under
        /// &lt;media&gt;\&lt;location&gt; if present, otherwise prerequisites.ini in an
        /// &lt;ownerguid&gt; folder beside the setup XML folder; with no recorded media path the
        /// result is null. Example: setup XML in root\Setup gives
        /// root\&lt;ownerguid&gt;\prerequisites.ini as that fallback.
        /// </summary>
        [SecurityCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private string GetPrereqIniFilePath(string location, string ownerguid)
        {
            var xmlFile = props[StateConstants.XMLFILE] as string;
            string tempIniPath = Path.GetDirectoryName(xmlFile);
            string prqIniFilePath = null;
            if (Helper.DoingModify(props) || Helper.DoingUnInstall(props))
            {
                var dir = ArpEntries.GetInstallFolder(props[StateConstants.MAINPRODUCTGUID] as string, INSTALL_MEDIA_PATH);
                if (!string.IsNullOrEmpty(dir))
                {
                    prqIniFilePath = Path.Combine(Path.Combine(dir, location), PrerequisitesIni);
                    {
                        if (File.Exists(prqIniFilePath))
                            return prqIniFilePath;
                        prqIniFilePath = Path.Combine(Path.Combine(Path.GetDirectoryName(tempIniPath), ownerguid),
                                                      PrerequisitesIni);
                        return prqIniFilePath;
                    }
                }
            }
            else
            {
                prqIniFilePath = Path.Combine(Path.Combine(tempIniPath, location), PrerequisitesIni);
            }
            return prqIniFilePath;
        }

        /// <summary>
        /// Rebuilds m_listOfPrereq and PreqsNotMet from the collected sections in collection order.
        /// A section is used when preqSect_Feature has a key equal to it ignoring case, and its
        /// PREREQINFO comes from sect_prereq by the exact name. Entries already in the static list
        /// or already met are skipped. Any exception stops the pass and is only traced, leaving
        /// whatever was added so far.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Reviewed")]
        private void PopulatePreRequisitesList()
        {
            try
            {
                m_listOfPrereq.Clear();
                PreqsNotMet.Clear();
                foreach (var dynamicSection in dynamicPrereqSections)
                {
                    foreach (var o in preqSect_Feature.Keys)
                    {
                        var section = o.ToString();
                        if (String.Compare(dynamicSection, section, StringComparison.OrdinalIgnoreCase) != 0) continue;
                        var pInfo = (CheckPrereqIniFile.PREREQINFO)sect_prereq[dynamicSection];
                        // Names are compared exactly, so a dynamic entry is dropped only when a
                        // static entry has the same name in the same case.
                        if ((from a in m_PrerequisiteDetailsList where a.Name == pInfo.Name select a).Any())
                        {
                            continue;
                        }
                        if (PrereqMet(pInfo))
                            continue;
                        PopulatePreRequisitesList(pInfo, preqSect_Feature[dynamicSection].ToString(), true);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception showing Prerequisites " + ex.Message, TraceEventType.Warning.ToString());
            }
        }

        /// <summary>
        /// Turns one PREREQINFO into a display entry and decides whether it must be installed.
        /// Status order: met and not bOnlyNotMet gives IsMet; exceeded with MinRequired 1 gives
        /// IsNotMet and is queued; exceeded otherwise gives IsExceeded; a negative type gives
        /// "Incompatible" and is queued; anything else gives IsNotMet and is queued unless
        /// CheckForSQLServerOptional excludes it. IsExceeded and excluded entries stay out of
        /// m_listOfPrereq.
        /// </summary>
        private void PopulatePreRequisitesList(CheckPrereqIniFile.PREREQINFO preq, string dependentFeature, bool bOnlyNotMet)
        {
            if (string.IsNullOrEmpty(preq.Section) && string.IsNullOrEmpty(preq.Name))
            {
                Trace.WriteLine("retrun with out adding section as prequisite Section and name is empty", TraceEventType.Information.ToString());
                return;
            }
            // Example: "A, B, " becomes "A, B,", then "A, B"; only one trailing comma is removed.
            dependentFeature = dependentFeature.Trim();
            if (dependentFeature.EndsWith(",", StringComparison.OrdinalIgnoreCase))
            {
                dependentFeature = dependentFeature.Remove(dependentFeature.LastIndexOf(','));
            }
            var preqrequisite = new PrerequisiteDetails {PrerequisiteName = preq.Name, prerequisiteFeatureName = dependentFeature};
            if (PrereqMet(preq) && !bOnlyNotMet)
            {
                preqrequisite.prerequisiteStatus = lss.GetLocalizedTextFor("IsMet");
            }
            else
            {
                if (preq.ExceedRequirement == 1)
                {
                    if (preq.MinRequired == 1)                        
                    {
                        preqrequisite.prerequisiteStatus = lss.GetLocalizedTextFor("IsNotMet");
                        PreqsNotMet.Add(preq);
                    }
                    else
                    {
                        preqrequisite.prerequisiteStatus = lss.GetLocalizedTextFor("IsExceeded");
                    }
                }
                else
                {
                    if (preq.Type == 1)
                    {
                        preqrequisite.prerequisiteStatus = "Incompatible";
                        PreqsNotMet.Add(preq);
                    }
                    else
                    {
                        preqrequisite.prerequisiteStatus = lss.GetLocalizedTextFor("IsNotMet");
                        if (!CheckForSQLServerOptional(preq.Section))
                        {
                            Trace.WriteLine("Section " + preq.Section + " is added in  PreqsNotMet", TraceEventType.Information.ToString());
                            PreqsNotMet.Add(preq);
                        }
                        else
                        {
                            Trace.WriteLine("Section " + preq.Section + " can be excluded so not added in  PreqsNotMet", TraceEventType.Information.ToString());
                        }
                    }
                }
            }
            // With localization on, a resource named after the first dot-separated token of the
            // section plus "Comment" overrides the ini comment; section "Redist.x64" gives
            // "RedistComment". The empty guid argument means the main product GUID names the
            // resource assembly.
            string strComment = string.Empty;
            if (MyOpts != null && MyOpts.SupportLocalization)
            {
                var strPrereqRedistSection = string.Empty;
                var strSectionSplit = preq.Section.Split('.');
                if (!string.IsNullOrEmpty(strSectionSplit[0]))
                {
                    strPrereqRedistSection = strSectionSplit[0];
                    strPrereqRedistSection += "Comment";
                    strComment = SetCommentsLocalizationFromResourceFile(strPrereqRedistSection, string.Empty);
                }
            }

            if(!string.IsNullOrEmpty(strComment))
            {
                preqrequisite.prerequisiteComment = strComment;
            }
            else
            {
                preqrequisite.prerequisiteComment = preq.Comment;
            }
            
            // The test compares status text, so an entry is dropped here only when its status
            // equals the localized IsExceeded string.
            if (String.Compare(preqrequisite.prerequisiteStatus, lss.GetLocalizedTextFor("IsExceeded"), StringComparison.OrdinalIgnoreCase) != 0)
            {
                if (!CheckForSQLServerOptional(preq.Section))
                {
                    Trace.WriteLine("Section " + preq.Section + " is added in  m_listOfPrereq", TraceEventType.Information.ToString());
                    //m_listOfPrereq is the collection variable holds all the prerequisites.
                    m_listOfPrereq.Add(preqrequisite);
                }
                else
                {
                    Trace.WriteLine("Section " + preq.Section + " can be excluded so not added in  m_listOfPrereq", TraceEventType.Information.ToString());
                }
            }
        }
        /// <summary>
        /// Looks up one string through the static LocalizationSupport. Closing the shared instance
        /// before and after makes each lookup start from the settings set here: resources come from
        /// a folder named after the main product GUID beside the running assembly, in the
        /// INSTALLLOCALIZEDLANGUAGE culture, and a non-empty guid replaces that GUID as the
        /// assembly name. Callers treat an empty or null result as missing and use their own
        /// fallback.
        /// </summary>
        private string SetCommentsLocalizationFromResourceFile(String resourceId, String guid)
        {
            var rootDir = props[StateConstants.INSTALLINFODIR];
            var productGuid = props[StateConstants.MAINPRODUCTGUID] as string;
            var assemblyName = productGuid;
            if (!string.IsNullOrEmpty(guid))
            {
                assemblyName = guid;
            }
            LocalizationSupport.CloseLocalizationInstance();
            LocalizationSupport.resourceFilePath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), productGuid);
            LocalizationSupport.Culture = props[StateConstants.INSTALLLOCALIZEDLANGUAGE] as string;
            LocalizationSupport.AssemblyName = assemblyName;
            var localizedString = LocalizationSupport.GetLocalizationSupportInstance().GetLocalizedString(resourceId);
            LocalizationSupport.CloseLocalizationInstance();
            return localizedString;
        }
        /// <summary>
        /// Returns true only when the section appears, ignoring case, in the SQLVERSIONS list and
        /// the SQLSERVERANALYSISOPTIONLSELECTED entry equals the string "true". Equals is object
        /// equality, so a boxed bool true or "True" does not count. A missing list or flag gives
        /// false.
        /// </summary>
        public bool CheckForSQLServerOptional(string sectionName)
        {
            bool isSqlServerOptionalExists = false;
            bool sqlfound = false;
            var sqlAnalysisList = props[StateConstants.SQLVERSIONS] as List<SQLAnalysisDetails>;
            if (sqlAnalysisList != null)
            {
                Trace.WriteLine("Checking for Section " + sectionName + " in SQL Section List ", TraceEventType.Information.ToString());
                if (sqlAnalysisList.Any(sqldetails => String.Compare(sqldetails.Section, sectionName, StringComparison.OrdinalIgnoreCase) == 0))
                {
                    sqlfound = true;
                    Trace.WriteLine("Section found in sqlAnalyisList. Actual Section is " + sectionName, TraceEventType.Information.ToString());
                }
            }
            if (sqlfound)
            {
                if (props[StateConstants.SQLSERVERANALYSISOPTIONLSELECTED] != null &&
                    props[StateConstants.SQLSERVERANALYSISOPTIONLSELECTED].Equals("true"))
                {
                    Trace.WriteLine("Section " + sectionName + " Can be excluded for installation because SQL Server Analysis Optional is added", TraceEventType.Information.ToString());
                    isSqlServerOptionalExists = true;
                }
                else
                {
                    Trace.WriteLine("Section " + sectionName + " is not excluded for installation because SQL Server Anlaysis Optional is not added", TraceEventType.Information.ToString());
                }
            }
            else

            {
                Trace.WriteLine("Section " + sectionName + " in not available in SQL Section List ", TraceEventType.Information.ToString());
            }

            return isSqlServerOptionalExists;
        }
        #endregion
        #region Static Prerequisites
        // Are the prerequsites met if not get the info for displaying in dialog
        private static bool PrereqMet(CheckPrereqIniFile.PREREQINFO p)
        {
            // Met means a positive prerequisite (Type 0) was found, or a negative one (Type 1) was
            // not; any other Type is never met.
            return (p.MetLastRequirement > 0 && p.Type == 0) || p.MetLastRequirement <= 0 && p.Type == 1;
        }
        /// <summary>
        /// Checks every top-level section of the static prerequisites.ini and returns whether all
        /// required ones passed. A missing file gives true; no readable section names, an
        /// unreadable section or a failing linked section give false, and in those cases later
        /// sections are not checked. Each checked section adds a container to
        /// PrerequisiteContainerList and may add text to the failure messages.
        /// </summary>
        public bool RequiredPrerequisitesMet()
        {
            UpdateIniFilePath();

            m_bMetAllPrereqs = true;

            // The buffer holds 32767 UTF-16 characters and is freed on every path before
            // returning.
            IntPtr pPrereqNamesBuffer =
                    Marshal.AllocCoTaskMem(32767 * sizeof(char));
            if (!File.Exists(m_sIniFileName))
            {
                Marshal.FreeCoTaskMem(pPrereqNamesBuffer);
                return m_bMetAllPrereqs;
            }
            // The Win32 call returns the count of characters copied, with names separated by null
            // characters; a zero count, which also covers a file with no sections, is reported as
            // failure.
            uint nCharCount = CheckPrereqIniFile.GetPrivateProfileSectionNames(pPrereqNamesBuffer, 32767, m_sIniFileName);
            if (nCharCount == 0)
            {
                Marshal.FreeCoTaskMem(pPrereqNamesBuffer);
                Trace.WriteLine("GetPrivateProfileSectionNames() - failed");
                return false;
            }

            String sNames = Marshal.PtrToStringUni(pPrereqNamesBuffer, (int)nCharCount);
            Marshal.FreeCoTaskMem(pPrereqNamesBuffer);

            // Splitting on '\0' leaves empty trailing tokens, which the whitespace test skips.
            String[] aSections = sNames.Split((char)0);

            foreach (String sPrereqSectionName in aSections)
            {
                if (string.IsNullOrWhiteSpace(sPrereqSectionName))
                {
                    continue;
                }

                String sSectionName = sPrereqSectionName;
                // A name without a dot is skipped, as is one whose second token matches
                // StateConstants.OS_TYPE, ALTERNATE, REFERENCE or SEPERATE ignoring case. Example:
                // "A" is skipped, and "A.B" is checked unless B is one of those values.
                String[] sTokens = sSectionName.Split('.');

                if (sTokens.Length <= 1 || (
                    string.Compare(sTokens[1], StateConstants.OS_TYPE, StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare(sTokens[1], StateConstants.ALTERNATE, StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare(sTokens[1], StateConstants.REFERENCE, StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare(sTokens[1], StateConstants.SEPERATE, StringComparison.OrdinalIgnoreCase) == 0))
                {
                    continue;
                }

                if (!GetPrerequisiteSection(sSectionName))
                    return false;
            }

            // The OS decision comes last and can turn a passing result into false, never a failure
            // into true.
            if (!IsOperatingSystemSupportedToContinue())
                return false;
            return m_bMetAllPrereqs;
        }

        /// <summary>
        /// Keeps the current path when that file exists; otherwise uses prerequisites.ini in the
        /// setup XML's folder. A null directory leaves the path unchanged.
        /// </summary>
        private void UpdateIniFilePath()
        {
            if (!File.Exists(m_sIniFileName))
            {
                string directory = Path.GetDirectoryName(props[StateConstants.XMLFILE] as string);
                if (directory != null)
                    m_sIniFileName = Path.Combine(directory, PrerequisitesIni);
            }
            Trace.Write("Ini file path =  " + m_sIniFileName, TraceEventType.Information.ToString());
        }

        /// <summary>
        /// Checks an OS section with the OS_TYPE check type, so a required failure records the
        /// highest listed version instead of message text. A failure sets m_bOSNotMet and sets
        /// m_bMetAllPrereqs back to true, leaving the OS outcome to
        /// IsOperatingSystemSupportedToContinue.
        /// </summary>
        private void CheckOperatingSystemPrerequisites(String sSectionName)
        {
            GetPrerequisiteSection(sSectionName, StateConstants.OS_TYPE);
            if (!m_bMetAllPrereqs)
            {
                m_bOSNotMet = true;
                m_bMetAllPrereqs = true;
                return;
            }
            m_bOSNotMet = false;
        }

        /// <summary>
        /// Reads one static section and follows its alternates until one is satisfied or none
        /// remain, then records the last section read. Example: A not met with alternate B, and B
        /// met, means B's data becomes the container and drives the requirement check. Returns
        /// false only when a section cannot be read or a linked section under a satisfied
        /// CHECK-type section fails.
        /// </summary>
        private bool GetPrerequisiteSection(String sSectionName, String sCheckType = null)
        {
            var sCurrentPrereqMsg = string.Empty;
            String pCheckType = sCheckType;

            String sOneSec = String.Empty;
            bool bMetPreqCondition = false;
            String sSectionNameNext = sSectionName;
            String sPreReqType = string.Empty;

            var lOsVersions = new List<string>();



            CheckPrereqIniFile.PREREQINFO prerequisiteInfo;
            prerequisiteInfo = new CheckPrereqIniFile.PREREQINFO();

            {
                // Each pass overwrites prerequisiteInfo, so after the loop it holds the last
                // section reached.
                while (true)
                {
                    // Get all prereq info
                    if (CheckPrereqIniFile.GetDynamicPrereqInfo(m_sIniFileName, sSectionNameNext, ref prerequisiteInfo) < 0)
                    {
                        // An unreadable section aborts the whole static pass through
                        // RequiredPrerequisitesMet.
                        return false;
                    }

                    sPreReqType = prerequisiteInfo.PreReqType;
                    // The message keeps the plain name, captured before a missing negative
                    // prerequisite gets the " does NOT exist" suffix that then appears in traces
                    // and in the container.
                    sCurrentPrereqMsg = string.Format("{0}", prerequisiteInfo.Name);
                    bMetPreqCondition = false;
                    if (prerequisiteInfo.Type == 1 && prerequisiteInfo.MetLastRequirement == 0)
                        prerequisiteInfo.Name += " does NOT exist";

                    sOneSec = prerequisiteInfo.Name + " " + prerequisiteInfo.Version + " ";
                    sOneSec += "  MinRequired={0}, CanInstall={1}";
                    sOneSec = String.Format(sOneSec, prerequisiteInfo.MinRequired, prerequisiteInfo.CanInstall);

                    // Only in an OS_TYPE check is each section's version collected for
                    // GetMaxVersion.
                    if (String.Compare(pCheckType, StateConstants.OS_TYPE, StringComparison.OrdinalIgnoreCase) == 0)
                        lOsVersions.Add(prerequisiteInfo.Version);

                    // Satisfied means a positive prerequisite is found, a negative one is absent,
                    // or the maximum version is exceeded; the chain stops here.
                    if ((prerequisiteInfo.MetLastRequirement > 0 && prerequisiteInfo.Type != 1) ||
                      ((prerequisiteInfo.MetLastRequirement <= 0) && prerequisiteInfo.Type == 1) ||
                      (prerequisiteInfo.ExceedRequirement > 0))
                    {
                        if (prerequisiteInfo.MetLastRequirement > 0)
                        {
                            sOneSec += " met prerequisite";
                        }
                        else
                        {
                            sOneSec += " Exceeded prerequisite";
                        }
                        Trace.WriteLine(sOneSec, TraceEventType.Information.ToString());
                        bMetPreqCondition = true;

                        // Linked sections are checked recursively before the chain stops; a
                        // failure among them is returned as false.
                        if (GetPrerequisiteList(sPreReqType, sSectionNameNext))
                            break;
                        return false;
                    }

                    // A negative prerequisite that is present is traced and still moves on to any
                    // alternate.
                    if (prerequisiteInfo.Type == 1)
                    {
                        sOneSec += " Negative prerequisite";
                        Trace.WriteLine(sOneSec, TraceEventType.Information.ToString());
                        bMetPreqCondition = true;
                    }

                    // With no alternate left, the failing section is the one recorded.
                    if (prerequisiteInfo.GotAlternate <= 0)
                    {
                        if (!bMetPreqCondition)
                        {
                            Trace.WriteLine(sOneSec, TraceEventType.Information.ToString());
                            bMetPreqCondition = true;
                        }
                        break;
                    }

                    sOneSec += " searching for alternate ";
                    sOneSec += prerequisiteInfo.Alternate;

                    if (!bMetPreqCondition)
                    {
                        Trace.WriteLine(sOneSec, TraceEventType.Information.ToString());
                        bMetPreqCondition = true;
                    }
                    // Continues with the alternate section on the next pass.
                    sSectionNameNext = prerequisiteInfo.Alternate;
                }
            }

            // The combined test reduces to the type differing from CHECK, so CHECK sections get no
            // container of their own.
            if ((string.Compare(sPreReqType, StateConstants.CHECK, StringComparison.OrdinalIgnoreCase) != 0 &&
                string.Compare(sPreReqType, StateConstants.OS_TYPE, StringComparison.OrdinalIgnoreCase) != 0) ||
                        (string.Compare(sPreReqType, StateConstants.CHECK, StringComparison.OrdinalIgnoreCase) != 0)
               )
            {
                AddPrerequisiteInfo(prerequisiteInfo);
            }
            //Check for requirement are met?
            GetMinRequiredPrerequistiesMet(prerequisiteInfo, pCheckType, sCurrentPrereqMsg, lOsVersions);
            return true;
        }

        /// <summary>
        /// Acts only for MinRequired 1. A missing positive prerequisite clears m_bMetAllPrereqs
        /// and, for non-OS checks, adds its name on a new line under the IDS_REQS_NOT_MET header;
        /// for OS checks it stores the highest version seen. A present negative prerequisite clears
        /// the flag and appends its name to m_sNegativeMsg, headed by the section comment when
        /// OverRideMsg is exactly "True" and a comment exists, else by IDS_NEGATIVE_REQS_NOT_MET.
        /// Example: misses A then B give header, newline, A, newline, B.
        /// </summary>
        private void GetMinRequiredPrerequistiesMet(CheckPrereqIniFile.PREREQINFO prerequisiteInfo, string pCheckType,
                                                    String sCurrentMsg, List<string> lOSVersions)
        {
            if (prerequisiteInfo.MinRequired == 1)
            {
                if (prerequisiteInfo.MetLastRequirement <= 0 &&
                    prerequisiteInfo.Type == 0)
                {
                    m_bMetAllPrereqs = false;
                    if (pCheckType != StateConstants.OS_TYPE)
                    {
                        if (string.IsNullOrWhiteSpace(m_sPositiveMsg))
                        {
                            m_sPositiveMsg = resourceProperties.GetString(IDS_REQS_NOT_MET, resourceCulture); ;
                        }
                        m_sPositiveMsg += Environment.NewLine;
                        m_sPositiveMsg += sCurrentMsg;
                    }
                    else
                    {
                        if (pCheckType == StateConstants.OS_TYPE &&
                            lOSVersions.Any())
                        {
                            m_sSupportedMaxVersion = GetMaxVersion(lOSVersions);
                        }
                    }
                }

                if (prerequisiteInfo.MetLastRequirement > 0 &&
                    prerequisiteInfo.Type == 1)
                {
                    m_bMetAllPrereqs = false;
                    if (string.IsNullOrWhiteSpace(m_sNegativeMsg))
                    {
                        if (!string.IsNullOrEmpty(prerequisiteInfo.OverRideMsg) &&
                            string.Compare(prerequisiteInfo.OverRideMsg, "True") == 0 &&
                            !string.IsNullOrEmpty(prerequisiteInfo.Comment))
                        {
                            m_sNegativeMsg = prerequisiteInfo.Comment + Environment.NewLine;
                        }
                        else
                        {
                            m_sNegativeMsg = resourceProperties.GetString(IDS_NEGATIVE_REQS_NOT_MET, resourceCulture); ;
                        }
                    }
                    m_sNegativeMsg += sCurrentMsg;
                }
            }
        }

        /// <summary>
        /// Only CHECK-type sections link to others: their comma-separated linked names are each
        /// checked with GetPrerequisiteSection, stopping at the first failure. A failed read or an
        /// empty list counts as success, and every other type returns true.
        /// </summary>
        private bool GetPrerequisiteList(String sPreRequisiteType, String sectionName)
        {
            if (string.Compare(sPreRequisiteType, StateConstants.CHECK, StringComparison.OrdinalIgnoreCase) == 0)
            {
                var sPrereqListStringBuffer = string.Empty;
                IntPtr ptPrereqListBuffer = Marshal.AllocCoTaskMem(2048);

                int buffer = 2048;
                // buffer goes in as 2048, the same number used for the allocation, and is passed
                // by ref so the call can change it; on a zero return that many characters are
                // read.
                if (GetLinkedPrerequisites(sectionName, ptPrereqListBuffer, ref buffer) == 0)
                {
                    string prereqListBuffer = Marshal.PtrToStringUni(ptPrereqListBuffer, buffer);
                    Marshal.FreeCoTaskMem(ptPrereqListBuffer);
                    sPrereqListStringBuffer = prereqListBuffer;
                }
                else
                {
                    Marshal.FreeCoTaskMem(ptPrereqListBuffer);
                    Trace.WriteLine("GetPrivateProfileSectionNames() - failed");
                }

                if (!string.IsNullOrWhiteSpace(sPrereqListStringBuffer))
                {
                    if (sPrereqListStringBuffer.Split(',').Any(t => !GetPrerequisiteSection(t)))
                        return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Reads the linked names from the same static ini file the section came from.
        /// </summary>
        private int GetLinkedPrerequisites(string sectionName, IntPtr pPrereqListBuffer, ref int buffer)
        {
            return CheckPrereqIniFile.GetLinkedPrerequisites(m_sIniFileName, sectionName, pPrereqListBuffer, ref buffer);
        }


        /// <summary>
        /// Wraps the section in a container whose status comes from the first test that holds:
        /// present gives IDS_INSTALLED for a positive and IDS_MANUAL_INSTALL for a negative
        /// prerequisite; then installable gives IDS_AUTOINSTALL, exceeded gives
        /// IDS_EXCEEDED_MAX_VER, an absent negative gives IDS_INSTALLED, and the rest
        /// IDS_MANUAL_INSTALL.
        /// </summary>
        private void AddPrerequisiteInfo(CheckPrereqIniFile.PREREQINFO prerequisiteInfo)
        {
            var saContainer = new PrerequisiteContainer { bDisplayAlwaysInDlg = 0, PrerequisiteInfo = prerequisiteInfo };

            if (prerequisiteInfo.MetLastRequirement > 0)
            {
                saContainer.Status = resourceProperties.GetString(prerequisiteInfo.Type == 0 ? IDS_INSTALLED : IDS_MANUAL_INSTALL, resourceCulture);
            }
            else if (prerequisiteInfo.CanInstall > 0)
            {
                saContainer.Status = resourceProperties.GetString(IDS_AUTOINSTALL, resourceCulture);
            }
            else if (prerequisiteInfo.ExceedRequirement > 0)
            {
                saContainer.Status = resourceProperties.GetString(IDS_EXCEEDED_MAX_VER, resourceCulture);
            }
            else if (prerequisiteInfo.MetLastRequirement == 0 && prerequisiteInfo.Type == 1)
            {
                saContainer.Status = resourceProperties.GetString(IDS_INSTALLED, resourceCulture);
            }
            else
            {
                saContainer.Status = resourceProperties.GetString(IDS_MANUAL_INSTALL, resourceCulture);
            }

            PrerequisiteContainerList.Add(saContainer);
        }

        /// <summary>
        /// Rebuilds the static display list, and outside install and upgrade runs only clears it.
        /// An entry is shown when isShowAllCheckBoxChecked is set, its container asks to be
        /// displayed always, or the plain filter passes; INIREFERENCES entries are never shown.
        /// Each shown entry also goes into PrerequisiteContainerListNotMet.
        /// </summary>
        public void PopulatePrerequisiteDetails(Boolean isShowAllCheckBoxChecked)
        {
            m_PrerequisiteDetailsList.Clear();
            if (Helper.DoingInstall(props) || Helper.DoingUpgrade(props))
            {
                foreach (PrerequisiteContainer pEntry in PrerequisiteContainerList)
                {
                    CheckPrereqIniFile.PREREQINFO prereqInfo = pEntry.PrerequisiteInfo;
                    String strPreReqType = prereqInfo.PreReqType;
                     bool bMetTotalRequirement;
                    // Total requirement: a positive found, or a negative whose MetLastRequirement
                    // is exactly 0.
                    if ((prereqInfo.MetLastRequirement > 0 && prereqInfo.Type == 0) ||
                        (prereqInfo.MetLastRequirement == 0 && prereqInfo.Type == 1))
                    {
                        bMetTotalRequirement = true;
                    }
                    else
                    {
                        bMetTotalRequirement = false;
                    }
                    // The last clause passes when met with MinRequired 2, or not met with any
                    // other MinRequired. Example: not met with MinRequired 1 is shown; met with
                    // MinRequired 1 is hidden.
                    if (isShowAllCheckBoxChecked || pEntry.bDisplayAlwaysInDlg != 0 ||
                        (!bMetTotalRequirement || prereqInfo.MinRequired == 2) && (bMetTotalRequirement || prereqInfo.MinRequired != 2))
                    {
                        if ((String.Compare(strPreReqType, "INIREFERENCES", StringComparison.OrdinalIgnoreCase) != 0))
                        {
                            String status = GetPrerequsitesStatus(ref prereqInfo, bMetTotalRequirement);
                            var pDetails = new StaticPrerequisiteDetailModel
                            {
                                Name = pEntry.PrerequisiteInfo.Name,
                                Status = status,
                                Comment = pEntry.PrerequisiteInfo.Comment,
                                Detail = pEntry.PrerequisiteInfo.XtraInfo,
                                AdditionalInformation = pEntry.PrerequisiteInfo.InfoURL,
                                ForceExit = pEntry.PrerequisiteInfo.ForceExit
                            };
                            // Same localized comment override as for dynamic entries: "<first
                            // section token>Comment" replaces the ini comment when found.
                            var strComment = string.Empty;
                            if (MyOpts != null && MyOpts.SupportLocalization)
                            {
                                var strPrereqRedistSection = string.Empty;
                                var strSectionSplit = prereqInfo.Section.Split('.');
                                if (!string.IsNullOrEmpty(strSectionSplit[0]))
                                {
                                    strPrereqRedistSection = strSectionSplit[0];
                                    strPrereqRedistSection += "Comment";
                                    strComment = SetCommentsLocalizationFromResourceFile(strPrereqRedistSection, string.Empty);
                                }
                            }

                            if (!string.IsNullOrEmpty(strComment))
                            {
                                pDetails.Comment = strComment;
                            }
                            m_PrerequisiteDetailsList.Add(pDetails);
                            PrerequisiteContainerListNotMet.Add(pEntry);
                        }
                    }
                }
            }
        }

        //Get Prerequisites Status from Prerequisites.ini
        private string GetPrerequsitesStatus(ref CheckPrereqIniFile.PREREQINFO prerequisiteInfo, bool bMetTotalRequirement)
        {
            string status;
            // Order matters: a miss with MinRequired 2 shows IDS_INSTALLED before any other test;
            // a met entry shows its MetMsg or IDS_INSTALLED; installable, exceeded and manual
            // follow.
            if (((!bMetTotalRequirement) && (prerequisiteInfo.MinRequired == 2)))
            {
                status = resourceProperties.GetString(IDS_INSTALLED, resourceCulture);
            }
            else if (bMetTotalRequirement)
            {
                status = string.IsNullOrWhiteSpace(prerequisiteInfo.MetMsg) ? resourceProperties.GetString(IDS_INSTALLED, resourceCulture) : prerequisiteInfo.MetMsg;
            }
            else if (prerequisiteInfo.CanInstall > 0)
            {
                status = resourceProperties.GetString(IDS_AUTOINSTALL, resourceCulture);
            }
            else if (prerequisiteInfo.ExceedRequirement > 0)
            {
                status = resourceProperties.GetString(IDS_EXCEEDED_MAX_VER, resourceCulture);
            }
            else
            {
                status = resourceProperties.GetString(IDS_MANUAL_INSTALL, resourceCulture);
            }
            return status;

        }
        #endregion
        #region OS Logic


        /// <summary>
        /// Returns the highest version in the list as text. A version without a dot gets ".0"
        /// because System.Version needs at least major and minor, so "10" becomes 10.0. Example:
        /// "6.1" and "10" give "10.0". Text that is not a valid version throws.
        /// </summary>
        private static string GetMaxVersion(List<string> osVersionsList)
        {

            var maxVer = new Version(0, 0);

            foreach (var ver in osVersionsList)
            {
                var strVer = ver;
                Trace.WriteLine("Supported Operating System versions" + ver, TraceEventType.Information.ToString());
                if (strVer.IndexOf('.') == -1)
                {
                    strVer += ".0";
                }
                var currentVer = new Version(strVer);
                if (maxVer.CompareTo(currentVer) < 0)
                    maxVer = currentVer;
            }
            return maxVer.ToString();
        }
        /// <summary>
        /// Returns true unless the OS section failed, the run is silent, and the machine version is
        /// below the highest supported one; in that case the run stops, while at or above it only a
        /// warning is traced.
        /// </summary>
        private bool IsOperatingSystemSupportedToContinue()
        {
            if (m_bOSNotMet)
            {
                var bOsSupported = CheckSystemOperatingSystemSupport();
                if (m_bSilentInstall)
                {
                    if (bOsSupported)
                    {
                        Trace.WriteLine("This Operating System is not supported.  Installation may not be successful and results are unknown.", TraceEventType.Information.ToString());
                    }
                    else
                    {
                        Trace.WriteLine("This Operating System is not supported.  Installation is stopped.", TraceEventType.Error.ToString());
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Compares Environment.OSVersion with m_sSupportedMaxVersion. Example: a machine at
        /// 10.0.19045 against 10.0 gives 1, so true; 6.1 against 10.0 gives -1, so false.
        /// </summary>
        private bool CheckSystemOperatingSystemSupport()
        {
            var osVersion = Environment.OSVersion;
            Trace.WriteLine("Maximum supported OS is - " + m_sSupportedMaxVersion, TraceEventType.Information.ToString());
            Trace.WriteLine("OS version of the machine" + osVersion.Version, TraceEventType.Information.ToString());

            var result = osVersion.Version.CompareTo(new Version(m_sSupportedMaxVersion));
            Trace.WriteLine(String.Format("result = {0}", result));
            //If the OS Version is greater than the Maximum Version Supported
            return result >= 0;
        }
        #endregion
    }
}
