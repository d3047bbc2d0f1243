/*
 * Works out custom install folders for features and MSIs from the installer state table passed to
 * the constructor. The constructor reads the feature list, the MSI collection, the per-MSI lists
 * of newly added feature names and the custom GUID list, then copies each MSI's LocalDirectory
 * onto the features that share its product GUID. SetCustomDestinationDetails walks the selected
 * multi-install features and hands each to AppendLocalDirectoryToFeatures, which sets
 * CustomLocalDirectory from the main install folder and collects entries in
 * m_customfeaturelocation, recursing only as far as direct override children.
 * RemoveUnselectedFeatures then prunes that list and writes both lists back into the table, so it
 * must run after the list is built. The UpdateLocationFor methods push user-chosen paths onto
 * features and MSI objects, and the DisableCustomPaths methods reload the list from the table and
 * flag entries whose features or products are already installed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using WW.MSI;

namespace IxtaVan
{
    public class ProcessCustomDestination
    {
        /// <summary>
        /// Shared installer state table; the constructor reads from it and several public methods
        /// write lists back into it.
        /// </summary>
        Hashtable props;
        /// <summary>
        /// MSI collection from the LISTMSIS entry; walked with GetFirstMsi and GetNextMsi and
        /// updated in place when paths change.
        /// </summary>
        MsiCollection m_ForInstall;
        /// <summary>
        /// Every feature node known to the installer; the parent and child lookups below all scan
        /// this collection linearly.
        /// </summary>
        FeatureCollection feats;
        /// <summary>
        /// Product GUIDs already given a custom destination, so that later features of the same MSI
        /// are treated differently from the first. Lookups and removals use ordinal, case-sensitive
        /// string equality.
        /// </summary>
        List<String> m_customFormGuids;
        /// <summary>
        /// Features that carry a custom destination; it is created lazily in
        /// AppendLocalDirectoryToFeatures and replaced from the state table by
        /// SetCustomDestinationDetails and the DisableCustomPaths methods.
        /// </summary>
        public List<FeatureNode> m_customfeaturelocation;
        /// <summary>
        /// Maps an MSI product GUID to the names of features newly added to that MSI; only
        /// consulted during modify to decide whether an entry still needs a custom destination.
        /// </summary>
        private SortedList<string, ArrayList> FeaturesAddedPerMsi;
        /// <summary>
        /// Overwritten in the constructor with the same LISTMSIS entry as m_ForInstall; only used
        /// to decide m_IsSingleMSI.
        /// </summary>
        MsiCollection ListMsis = new MsiCollection();
        /// <summary>
        /// Passed to List.Contains in findChildsForDummyParent so that a node already gathered is
        /// not added twice.
        /// </summary>
        private FeatureNodeComparer comparer = new FeatureNodeComparer();
        /// <summary>
        /// Static, so once any instance sets it to true every instance sees it; the constructor
        /// only ever assigns true. When true, LocalDirectory is never appended and every feature
        /// gets the bare base path.
        /// </summary>
        private static bool m_IsSingleMSI = false;
        /// <summary>
        /// A null table skips all setup, leaving every list field null except ListMsis and
        /// comparer.
        /// </summary>
        public ProcessCustomDestination(Hashtable state)
        {
            props = state;
            if (props != null)
            {
                feats = props[StateConstants.LISTFEATURENODES] as FeatureCollection;
                m_ForInstall = props[StateConstants.LISTMSIS] as MsiCollection;
                FeaturesAddedPerMsi = props[StateConstants.FEATURESADDEDPERMSI] as SortedList<String, ArrayList>;
                m_customFormGuids = props[StateConstants.CUSTOMDESTINATIONFORMCUSTOMIDS] as List<String>;
                // Needs feats and m_ForInstall, which is why it follows the reads above; it must
                // run before any method that combines LocalDirectory into a path.
                UpdateLocalDirecotryForFeatures(); // Updates the local directory for features for assigning the MSI install location guid wise, to improve multi install
                ListMsis = props[StateConstants.LISTMSIS] as MsiCollection;
                // Either count being 1 is enough; for example two MSIs with only one of them
                // owning directories still counts as a single MSI.
                if (ListMsis.MsiCountForDirectories == 1 || ListMsis.MsiCount == 1)
                {
                    m_IsSingleMSI = true;
                }
            }
        }
        /// <summary>
        /// For each feature, walks the MSI chain until it finds the first MSI whose product GUID
        /// matches case-insensitively and copies that MSI's LocalDirectory onto the feature.
        /// Features with a null GUID, or with no matching MSI, keep whatever LocalDirectory they
        /// already had.
        /// </summary>
        private void UpdateLocalDirecotryForFeatures()
        {
            //Assign the MSI location guid wise, so that will lead in better multi installation
            foreach (FeatureNode feaNode in feats)
            {
                MsiForInstall msi = m_ForInstall.GetFirstMsi();
                while (msi != null)
                {
                    // Both sides are upper-cased with the invariant culture so GUID case
                    // differences do not matter; only the feature side is checked for null.
                    if (feaNode.MSIProdGuid != null && feaNode.MSIProdGuid.ToUpperInvariant() == msi.MSIProductGuid.ToUpperInvariant())
                    {
                        feaNode.LocalDirectory = msi.LocalDirectory;
                        break;
                    }
                    msi = m_ForInstall.GetNextMsi(msi);
                }
            }
        }
        /// <summary>
        /// To set custom destination details to collection. If custom destination already exists do not append.
        /// </summary>
        public void SetCustomDestinationDetails()
        {
            var values = props[StateConstants.FEATURESADDEDPERMSI];
            // Replaces any list built earlier on this instance with the one stored in the table,
            // which may be null until AppendLocalDirectoryToFeatures creates one.
            m_customfeaturelocation = props[StateConstants.CUSTOMDESTINATIONFORMDETAILS] as List<FeatureNode>;
            foreach (FeatureNode fn in feats)
            {
                // Deselected features lose their custom entry and GUID here; the state check
                // further down keeps them from being re-added in the same pass.
                if (fn.SelectedState == FeatureNode.SelectedStates.NotCheckedForInstall)
                {
                    RemoveFeatureAndGuidFromLists(fn);
                }
                // Only multi-install features that pass the root-node rule are processed; others
                // are left untouched by this loop.
                if (fn.IsMultipleInstall && IsMultipleInstallProcessRequired(fn))
                {
                    Trace.WriteLine("Feature " + fn.FeatureName + " having IsMultipleInstall to true", TraceEventType.Information.ToString());
                    Trace.WriteLine("Feature " + fn.FeatureName + " has state " + fn.SelectedState.ToString(), TraceEventType.Information.ToString());
                    // InstalledPreviously is treated like CheckedForInstall, so features already
                    // on the machine still get their destination computed.
                    if (fn.SelectedState == FeatureNode.SelectedStates.CheckedForInstall || fn.SelectedState == FeatureNode.SelectedStates.InstalledPreviously)
                    {
                        // Hidden features are skipped at this level; hidden override children are
                        // handled separately in CheckForChildFeaturesForOverrideInstall.
                        if (!fn.ContainsFeatureState(FeatureNode.FeatureStates.HiddenInUI))
                        {
                            CheckForActualFeaturesAndUpdateLocalDirectory(fn);
                        }
                    }

                }


            }
        }

        /// <summary>
        /// Returns false only when ISCORESW is present with a value other than "no" (ignoring case)
        /// and the feature has no parent. For example ISCORESW = "yes" with a root feature gives
        /// false, "No" gives true, and a missing entry gives true.
        /// </summary>
        private bool IsMultipleInstallProcessRequired(FeatureNode fn)
        {
            bool processMultiInstall = true;
            if ((props[StateConstants.ISCORESW] != null) && (String.Compare(props[StateConstants.ISCORESW].ToString(), "no", StringComparison.OrdinalIgnoreCase) != 0) && (fn.FeatureParent == null))
            {
                processMultiInstall = false;
                Trace.WriteLine("MultipleInstall can not be processed for " + fn.FeatureName + " as it is a root node ", TraceEventType.Information.ToString());
            }
            return processMultiInstall;
        }
        /// <summary>
        /// Acts only during modify with a non-empty custom list; in every case both lists are
        /// written back to the table at the end, including a list newly created during this
        /// instance's work.
        /// </summary>
        public void RemoveUnselectedFeatures()
        {
            // Removals are collected first because RemoveFeatureAndGuidFromLists calls RemoveAll
            // on m_customfeaturelocation, and changing that list inside the foreach below would
            // make the enumerator throw.
            List<FeatureNode> TobeRemovedNodes = new List<FeatureNode>();
            if (Helper.DoingModify(props) && m_customfeaturelocation != null && m_customfeaturelocation.Count > 0)
            {
                foreach (FeatureNode fn in m_customfeaturelocation)
                {
                    if (fn.SelectedState == FeatureNode.SelectedStates.NotCheckedForInstall)
                    {
                        // fn comes from the custom list itself, so this name match succeeds
                        // whenever fn is non-null.
                        if (IsThisFeatureAlreadyExists(fn))
                        {
                            TobeRemovedNodes.Add(fn);
                        }
                    }
                    else
                    {
                        // A still-selected entry is kept only when one of its siblings or
                        // descendants was newly added in this modify; otherwise its custom
                        // destination is dropped.
                        if (CheckIfSiblingsOrChildsAddedNewly(fn) == false)
                        {
                            if (IsThisFeatureAlreadyExists(fn))
                            {
                                TobeRemovedNodes.Add(fn);
                            }
                        }
                    }
                }
                if (TobeRemovedNodes.Count > 0)
                {
                    foreach (FeatureNode fn in TobeRemovedNodes)
                    {
                        RemoveFeatureAndGuidFromLists(fn);
                    }
                }
            }
            props[StateConstants.CUSTOMDESTINATIONFORMCUSTOMIDS] = m_customFormGuids;
            props[StateConstants.CUSTOMDESTINATIONFORMDETAILS] = m_customfeaturelocation;
        }

        private bool IsFeatureOrFeatureParentIsAddedNewly(FeatureNode fn)
        {
            bool isFeatureAddedNewly = false;
            foreach (String strGuid in FeaturesAddedPerMsi.Keys)
            {
                if (string.Compare(fn.MSIProdGuid, strGuid, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ArrayList featureNames = FeaturesAddedPerMsi[strGuid];
                    if (featureNames != null && featureNames.Count > 0)
                    {
                        foreach (string featureName in featureNames)
                        {
                            if (string.Compare(fn.FeatureName, featureName, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                isFeatureAddedNewly = true;
                                return isFeatureAddedNewly;
                            }
                        }
                    }
                }
                else if (string.IsNullOrWhiteSpace(fn.MSIProdGuid))
                {
                    foreach (String strOtherGuid in FeaturesAddedPerMsi.Keys)
                    {
                        ArrayList featureNames = FeaturesAddedPerMsi[strOtherGuid];
                        if (featureNames != null && featureNames.Count > 0)
                        {
                            foreach (string featureName in featureNames)
                            {
                                foreach (FeatureNode fEachNode in feats)
                                {
                                    if (string.Compare(fEachNode.FeatureName, featureName, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        if (string.Compare(fn.FeatureName, fEachNode.FeatureParent, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            isFeatureAddedNewly = true;
                                            return isFeatureAddedNewly;
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            return isFeatureAddedNewly;
        }

        /// <summary>
        /// Removes feature from UI if NotCheckedForInstall, removes custom location entry and removes guids
        /// </summary>
        private bool RemoveFeatureAndGuidFromLists(FeatureNode fn)
        {
            bool isRemoved = true;
            if (IsThisFeatureAlreadyExists(fn))
            {
                RemoveFeatureFromcustomfeatureList(fn);
                if (isThisMsiGuidPresentInCustomGuidList(fn))
                {
                    //Removing it from Custom Guid list 
                    m_customFormGuids.RemoveAll(x => x == fn.MSIProdGuid);
                    Trace.WriteLine("Removing the guid " + fn.MSIProdGuid + " from custom guids collection", TraceEventType.Information.ToString());
                }


            }
            return isRemoved;
        }

        /// <summary>
        /// False when the GUID list or the feature's GUID is null; List.Contains compares
        /// ordinally, so a GUID that differs only in letter case is not found.
        /// </summary>
        private bool isThisMsiGuidPresentInCustomGuidList(FeatureNode fn)
        {
            bool isFound = false;
            if (m_customFormGuids != null)
            {
                if (fn.MSIProdGuid != null)
                {
                    if (m_customFormGuids.Contains(fn.MSIProdGuid))
                    {
                        Trace.WriteLine("Feature " + fn.FeatureName + " with guid " + fn.MSIProdGuid + " present in the custom guids list ", TraceEventType.Information.ToString());
                        isFound = true;
                    }

                }
            }
            return isFound;
        }
        /// <summary>
        /// Remove Feature from CustomFeatureLocation List
        /// </summary>
        private bool RemoveFeatureFromcustomfeatureList(FeatureNode fn)
        {
            bool isRemovedfeature = false;
            if (m_customfeaturelocation != null && m_customfeaturelocation.Count > 0)
            {
                m_customfeaturelocation.RemoveAll(x => x.FeatureTitle == fn.FeatureTitle);
                Trace.WriteLine("Removing the feature " + fn.FeatureName + " from custom feature collection", TraceEventType.Information.ToString());
                isRemovedfeature = true;
            }
            return isRemovedfeature;
        }

        /// <summary>
        /// To check if this feature already exists or not.
        /// </summary>
        public bool IsThisFeatureAlreadyExists(FeatureNode featureNode)
        {
            bool isExists = false;
            if (m_customfeaturelocation != null)
            {
                foreach (FeatureNode fn in m_customfeaturelocation)
                {
                    if (fn != null && featureNode != null)
                    {
                        if (String.Compare(featureNode.FeatureName, fn.FeatureName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            Trace.WriteLine("Feature " + fn.FeatureName + " already exists in the custom feature collection", TraceEventType.Information.ToString());
                            isExists = true;
                            break;
                        }
                    }
                }
            }
            return isExists;
        }

        /// <summary>
        /// Looks only at direct children, found by exact FeatureParent equality. With no children,
        /// or a null fn, the result stays true; for example children A (override) and B (not
        /// override) give false at B.
        /// </summary>
        public bool IsAllChildNodesHavingIsOverrideMultipleTrue(FeatureNode fn)
        {
            bool isOverrideChildExists = true;
            if (fn != null)
            {
                foreach (FeatureNode each in feats)
                {
                    if (each != null)
                    {
                        if (each.FeatureParent == fn.FeatureName)
                        {
                            if (!each.IsOverrideMultipleInstall)
                            {
                                isOverrideChildExists = false;
                                break;
                            }
                        }
                    }
                }
                Trace.WriteLine("All Childs for feature " + fn.FeatureName + " having Override multiple install is " + isOverrideChildExists.ToString(), TraceEventType.Information.ToString());
            }
            return isOverrideChildExists;
        }
        public void CheckForActualFeaturesAndUpdateLocalDirectory(FeatureNode fn)
        {
            if (fn != null)
            {
                AppendLocalDirectoryToFeatures(fn);
            }
        }
        /// <summary>
        /// Appends the local directory to selected feature and adds it to any array or also iterates through the child feature
        /// </summary>
        public void AppendLocalDirectoryToFeatures(FeatureNode fn)
        {
            string basepath = props[StateConstants.MAININSTALLFOLDER] as String;
            // Creates the list on first use so that the Add calls and LINQ lookups further down
            // never run against null.
            if (m_customfeaturelocation == null)
            {
                m_customfeaturelocation = new List<FeatureNode>();
            }
            if (fn != null) //if fn is null, then no customization for that feature
            {
                bool isAllChildHavingOverrideMultipleTrue = IsAllChildNodesHavingIsOverrideMultipleTrue(fn);
              
                if (!isAllChildHavingOverrideMultipleTrue)
                {
                    AddToCollectionList(fn, basepath, false);
                    // handling child features, if we have to  override
                    CheckForChildFeaturesForOverrideInstall(fn, basepath);
                }
                else
                {
                    if (isAllChildHavingOverrideMultipleTrue)
                    {
                        AddToCollectionList(fn, basepath, true);
                        // handling child features, if we have to  override
                        CheckForChildFeaturesForOverrideInstall(fn, basepath);
                    }
                }

            }
        }
        /// <summary>
        /// To check for overriding by child features
        /// </summary>
        private void CheckForChildFeaturesForOverrideInstall(FeatureNode featureNode, string basepath)
        {
            if (featureNode != null)
            {


                foreach (FeatureNode fChildNode in feats)
                {
                    if (fChildNode != null)
                    {
                        if (fChildNode.FeatureParent == featureNode.FeatureName)
                        {
                            if (fChildNode.IsOverrideMultipleInstall) //Process for selected and not changed)
                            {
                                if (fChildNode.SelectedState == FeatureNode.SelectedStates.CheckedForInstall || fChildNode.SelectedState == FeatureNode.SelectedStates.InstalledPreviously)
                                {
                                    if (!fChildNode.ContainsFeatureState(FeatureNode.FeatureStates.HiddenInUI))
                                    {
                                        if (Helper.DoingModify(props))
                                        {
                                            ProcessChildFeaturesDuringModify(basepath, fChildNode);
                                        }
                                        else
                                        {
                                            ProcessFeaturesWhenStateCheckedForInstall(basepath, fChildNode);
                                        }
                                    }
                                    else
                                    {

                                        // Passing true sets the directory but never adds the
                                        // hidden child to the custom list or GUID list.
                                        ProcessFeaturesWhenStateCheckedForInstall(basepath, fChildNode, true);
                                    }
                                }
                                else
                                {
                                    if (fChildNode.SelectedState == FeatureNode.SelectedStates.NotCheckedForInstall)
                                    {
                                        RemoveFeatureAndGuidFromLists(fChildNode);
                                    }
                                }
                            }
                            else
                            {
                                UpdateCustomLocalDirectory(fChildNode, basepath);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In modify, a child is processed only when something beneath it was newly added. A node
        /// without a GUID checks all of its descendants, while a node with a GUID checks siblings
        /// sharing its parent and GUID, a set that includes the node itself. The call below can run
        /// once per match; repeat calls are stopped by the existence and GUID checks further down.
        /// </summary>
        private void ProcessChildFeaturesDuringModify(string basepath, FeatureNode fNode)
        {

            if (String.IsNullOrWhiteSpace(fNode.MSIProdGuid))
            {
                List<FeatureNode> childnodes = new List<FeatureNode>();
                findChildsForDummyParent(fNode, childnodes);
                if (childnodes.Count > 0)
                {
                    foreach (FeatureNode eachchildnode in childnodes)
                    {
                        if (IsFeatureAddedNewly(eachchildnode))
                        {
                            ProcessFeaturesWhenStateCheckedForInstall(basepath, fNode);
                        }
                    }
                }
            }
            else
            {
                List<FeatureNode> siblings = findSiblings(fNode);
                if (siblings.Count > 0)
                {
                    foreach (FeatureNode eachchildnode in siblings)
                    {
                        if (IsFeatureAddedNewly(eachchildnode))
                        {
                            ProcessFeaturesWhenStateCheckedForInstall(basepath, fNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only a null GUID counts as missing here, so an empty GUID string takes the GUID branch.
        /// Without a GUID the node is listed once, keyed by name; with justupdatelocaldirectory
        /// true it only gets its directory.
        /// </summary>
        private void ProcessFeaturesWhenStateCheckedForInstall(string basepath, FeatureNode fNode, bool justupdatelocaldirectory = false)
        {
            if (fNode.MSIProdGuid != null)
            {
                AddToCollectionListWhenGuidExists(fNode, basepath, justupdatelocaldirectory);
            }
            else
            {

                if (!IsThisFeatureAlreadyExists(fNode))
                {
                    Trace.WriteLine("Adding feature " + fNode.FeatureName + " in custom feature collection", TraceEventType.Information.ToString());
                    UpdateCustomLocalDirectory(fNode, basepath);
                    if (!justupdatelocaldirectory)
                    {
                        m_customfeaturelocation.Add(fNode);
                    }
                }
            }
        }

        /// <summary>
        /// With checkforguid set, a node without a GUID is skipped entirely. Otherwise a node is
        /// listed when its parent is not already listed or it overrides multiple install, it is not
        /// already present, and, during modify, a sibling or descendant was newly added.
        /// </summary>
        private void AddToCollectionList(FeatureNode fn, string basepath, bool checkforguid)
        {
            if (checkforguid)
            {
                if (fn != null)
                {
                    if (fn.MSIProdGuid == null)
                    {
                        return;
                    }
                }
            }
            if ((CheckIfParentIsAlreadyAdded(fn) == false) || fn.IsOverrideMultipleInstall)
            {
                if (!IsThisFeatureAlreadyExists(fn))
                {
                    if (Helper.DoingModify(props))
                    {
                        if (CheckIfSiblingsOrChildsAddedNewly(fn))
                        {
                            AddToCustomLocationList(fn, basepath);
                        }
                    }
                    else
                    {
                        AddToCustomLocationList(fn, basepath);
                    }
                }
            }
        }

        /// <summary>
        /// A null node gives false. A root node with a GUID has no siblings, since findSiblings
        /// needs a parent, so it also gives false. Descendants without a GUID never count, because
        /// IsFeatureAddedNewly needs a GUID.
        /// </summary>
        private bool CheckIfSiblingsOrChildsAddedNewly(FeatureNode fn)
        {
            bool isChildOrSiblingAddedNewly = false;
            if (fn != null)
            {
                if (String.IsNullOrWhiteSpace(fn.MSIProdGuid))
                {
                    List<FeatureNode> childnodes = new List<FeatureNode>();
                    findChildsForDummyParent(fn, childnodes);
                    if (childnodes.Count > 0)
                    {
                        foreach (FeatureNode eachchildnode in childnodes)
                        {
                            if (IsFeatureAddedNewly(eachchildnode))
                            {
                                isChildOrSiblingAddedNewly = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    List<FeatureNode> siblings = findSiblings(fn);
                    if (siblings.Count > 0)
                    {
                        foreach (FeatureNode eachsibling in siblings)
                        {
                            if (IsFeatureAddedNewly(eachsibling))
                            {
                                isChildOrSiblingAddedNewly = true;
                                break; ;
                            }
                        }
                    }
                }
            }
            return isChildOrSiblingAddedNewly;
        }

        /// <summary>
        /// Adds without a duplicate check, so callers test IsThisFeatureAlreadyExists first. For
        /// example a base of C:\Prog with LocalDirectory Sub gives C:\Prog\Sub across several MSIs
        /// but C:\Prog for a single MSI; a rooted LocalDirectory replaces the base, as Path.Combine
        /// does.
        /// </summary>
        private void AddToCustomLocationList(FeatureNode fn, string basepath)
        {
            if (!String.IsNullOrEmpty(fn.LocalDirectory) && !m_IsSingleMSI)
            {
                fn.CustomLocalDirectory = Path.Combine(basepath, fn.LocalDirectory);
            }
            else
            {
                fn.CustomLocalDirectory = basepath;
            }
            Trace.WriteLine("Adding feature " + fn.FeatureName + " in custom feature collection with local directory " + fn.CustomLocalDirectory, TraceEventType.Information.ToString());
            m_customfeaturelocation.Add(fn);
        }
        /// <summary>
        /// To add into collection list when we have guid
        /// </summary>
        private void AddToCollectionListWhenGuidExists(FeatureNode fn, string basepath, bool justupdatelocaldirectory = false)
        {
            if (!justupdatelocaldirectory)
            {
                if (m_customFormGuids == null)
                {
                    m_customFormGuids = new List<string>();
                }

                if (!m_customFormGuids.Contains(fn.MSIProdGuid))
                {
                    m_customFormGuids.Add(fn.MSIProdGuid);
                    // The GUID stays registered even when a feature of the same name is already
                    // listed and this one is not added.
                    if (!IsThisFeatureAlreadyExists(fn))
                    {
                        UpdateCustomLocalDirectory(fn, basepath);
                        Trace.WriteLine("Adding feature " + fn.FeatureName + " in custom feature collection" + TraceEventType.Information.ToString());
                        m_customfeaturelocation.Add(fn);
                    }
                }
                else
                {
                    CheckForFeatureInCollectionAndAdd(fn, basepath);
                }
            }
            else
            {
                // For example a listed parent at D:\X and a feature LocalDirectory of Y give
                // D:\X\Y, or just D:\X when there is a single MSI.
                string ParentPath = CheckforParentAlreadyExistsThenGetParentPath(fn);
                if (!string.IsNullOrEmpty(ParentPath))
                {
                    UpdateCustomLocalDirectory(fn, ParentPath);
                }
                else
                    UpdateCustomLocalDirectory(fn, basepath);
            }
        }

        /// <summary>
        /// Returns the CustomLocalDirectory of the first listed entry whose FeatureName equals
        /// fn.FeatureParent exactly, or null if there is none or it has no directory. It relies on
        /// the list already existing, as AppendLocalDirectoryToFeatures guarantees on the paths
        /// that reach here.
        /// </summary>
        private string CheckforParentAlreadyExistsThenGetParentPath(FeatureNode fn)
        {
            string strParentPath = null;
            FeatureNode fParent = (from xNode in m_customfeaturelocation
                                   where (xNode.FeatureName == fn.FeatureParent)
                                   select xNode).FirstOrDefault<FeatureNode>();
            if (fParent != null && fParent.CustomLocalDirectory != null)
            {
                strParentPath = fParent.CustomLocalDirectory;
            }
            return strParentPath;
        }

        /// <summary>
        /// Checks for the feature guid is present in the custom feature collection based on the collecitons features is in checked state or not.
        /// </summary>
        private void CheckForFeatureInCollectionAndAdd(FeatureNode fn, string basepath)
        {
            foreach (FeatureNode fTempNode in m_customfeaturelocation)
            {
                if (fTempNode.MSIProdGuid != null)
                {
                    if (fn.MSIProdGuid == fTempNode.MSIProdGuid)
                    {
                        Trace.WriteLine("Feature " + fn.FeatureName + " with guid " + fn.MSIProdGuid + " already present in the Custom form guids list", TraceEventType.Information.ToString());
                        if (CheckinFeatureCollection(fTempNode) == false)//If not checked for install, then remove this node
                        {
                            // The true/false meaning is reversed from the helper's name: false
                            // means the listed feature is still selected, so it keeps the slot.
                            break;
                        }
                        else
                        {
                            RemoveFeatureAndGuidFromLists(fTempNode);
                            if (m_customFormGuids.Contains(fn.MSIProdGuid) == false)
                            {
                                m_customFormGuids.Add(fn.MSIProdGuid);
                                if (!IsThisFeatureAlreadyExists(fn))
                                {
                                    Trace.WriteLine("Adding feature " + fn.FeatureName + " in custom feature collection" + TraceEventType.Information.ToString());
                                    UpdateCustomLocalDirectory(fn, basepath);
                                    m_customfeaturelocation.Add(fn);
                                }
                            }
                            // Leaving the loop is required here because the removal above changed
                            // the list being enumerated; continuing would make the foreach throw.
                            break;
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Returns true when any feature sharing the title (ignoring case) is NotCheckedForInstall,
        /// so true means deselected. It scans all features without stopping, so one deselected
        /// match is enough.
        /// </summary>
        private bool CheckinFeatureCollection(FeatureNode fTempNode)
        {
            bool isfeaturenodeselected = false;
            foreach (FeatureNode fn in feats)
            {
                if (String.Compare(fTempNode.FeatureTitle, fn.FeatureTitle, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (fn.SelectedState == FeatureNode.SelectedStates.NotCheckedForInstall)
                    {
                        Trace.WriteLine("Feature " + fn.FeatureName + " with guid " + fn.MSIProdGuid + " state has been changed to " + fn.SelectedState.ToString(), TraceEventType.Information.ToString());
                        isfeaturenodeselected = true;
                    }
                }
            }
            return isfeaturenodeselected;
        }



        /// <summary>
        /// Only sets CustomLocalDirectory and never touches the custom list; it uses the same path
        /// rule as AddToCustomLocationList, taking m_IsSingleMSI from the static field.
        /// </summary>
        private static void UpdateCustomLocalDirectory(FeatureNode fn, string basepath)
        {
            if (!String.IsNullOrEmpty(fn.LocalDirectory) && !m_IsSingleMSI)
            {
                Trace.WriteLine("Appending the base " + basepath + " with local directory " + fn.LocalDirectory + " for the feature " + fn.FeatureName, TraceEventType.Information.ToString());
                fn.CustomLocalDirectory = Path.Combine(basepath, fn.LocalDirectory);
            }
            else
            {
                Trace.WriteLine("Adding base path " + basepath + " for the feature " + fn.FeatureName, TraceEventType.Information.ToString());
                fn.CustomLocalDirectory = basepath;
            }
        }
        /// <summary>
        ///  Checks our parent is already there in Custom form Details
        /// </summary>
        private bool CheckIfParentIsAlreadyAdded(FeatureNode fn)
        {
            // Compares each listed entry's FeatureName with fn.FeatureParent, case-sensitive.
            bool isParentNodeAlreadyExists = false;

            foreach (FeatureNode fTempNode in m_customfeaturelocation)
            {
                if (fTempNode.FeatureName == fn.FeatureParent)
                {
                    isParentNodeAlreadyExists = true;
                    break;
                }
            }
            Trace.WriteLine("checking for feature " + fn.FeatureName + " parent for already exists in custom feature collection: " + isParentNodeAlreadyExists.ToString(), TraceEventType.Information.ToString());
            return isParentNodeAlreadyExists;
        }

        /// <summary>
        /// Acts on every feature whose title matches, ignoring case. A feature without a GUID
        /// passes the location to its direct children and their MSIs and gets its own directory by
        /// the usual rule. A feature with a GUID only updates its MSI's CustomPathDirectory. The
        /// mutated MSI collection is stored back under LISTMSIS.
        /// </summary>
        public void UpdateLocationForFeatures(string featureTitle, string location)
        {
            foreach (FeatureNode fn in feats)
            {
                if (String.Compare(featureTitle, fn.FeatureTitle, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (fn.MSIProdGuid == null)
                    {
                        UpdateLocationForChildFeatures(fn.FeatureName, location);
                        UpdateCustomLocalDirectory(fn, location);
                    }
                    else
                    {
                        UpdateInstallPathToCollection(fn.MSIProdGuid, location);
                    }
                }
            }
            props[StateConstants.LISTMSIS] = m_ForInstall;
        }

        /// <summary>
        /// Applies the location to MSIs exactly as given, with no LocalDirectory appended; a
        /// feature whose GUID is null matches only an MSI whose GUID is also null, since
        /// String.Compare treats two nulls as equal and null as less than any string.
        /// </summary>
        public void UpdateLocationForFeaturesNoClickHyperLink(string featureTitle, string location)
        {
            foreach (FeatureNode fn in feats)
            {
                   if (String.Compare(featureTitle, fn.FeatureTitle, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        UpdateInstallPathToCollectionNoClickHyperLink(fn.MSIProdGuid, location);
                    }                
                }
            props[StateConstants.LISTMSIS] = m_ForInstall;
        }
        /// <summary>
        /// Unlike UpdateInstallPathToCollection, it keeps scanning after a match and sets the path
        /// on every MSI whose GUID matches, ignoring case.
        /// </summary>
        public void UpdateInstallPathToCollectionNoClickHyperLink(string guid, string location)
        {
            if (m_ForInstall != null)
            {
                MsiForInstall msi = m_ForInstall.GetFirstMsi();
                while (msi != null)
                {
                    if (String.Compare(guid, msi.MSIProductGuid, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        Trace.WriteLine("Updating the MSI guid " + msi.MSIProductGuid + " custom local directory path " + location, TraceEventType.Information.ToString());
                        msi.CustomPathDirectory = location;
                    }
                    msi = m_ForInstall.GetNextMsi(msi);
                }
            }
        }

        /// <summary>
        /// Requires both the name and the parent to match, ignoring case, and the feature or some
        /// ancestor of the given parent to be multi-install. Unlike the title overload, a feature
        /// without a GUID updates only its children, not its own directory.
        /// </summary>
        public void UpdateLocationForFeatures(string featureName, string featureParent, string location)
        {

            foreach (FeatureNode fn in feats)
            {
                if (String.Compare(featureName, fn.FeatureName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (String.Compare(featureParent, fn.FeatureParent, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if ((fn.IsMultipleInstall == true) || (IsMultipleInstallSetTrue(featureParent) == true))
                        {
                            if (fn.MSIProdGuid == null)
                            {
                                UpdateLocationForChildFeatures(fn.FeatureName, location);
                            }
                            else
                            {
                                UpdateInstallPathToCollection(fn.MSIProdGuid, location);
                            }
                        }
                    }
                }
            }
            props[StateConstants.LISTMSIS] = m_ForInstall;
        }
        /// <summary>
        /// Walks up the parent chain, depth first, from the first feature with this name. For
        /// example with chain C under B under A and only A multi-install, the call for B recurses
        /// to A, which has no parent and returns true. An unknown name gives false.
        /// </summary>
        public bool IsMultipleInstallSetTrue(string featureName)
        {
            bool isMultipleSetForFeature = false;
            foreach (FeatureNode fn in feats)
            {
                if (String.Compare(featureName, fn.FeatureName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (fn.FeatureParent != null)
                    {
                        isMultipleSetForFeature = IsMultipleInstallSetTrue(fn.FeatureParent);
                        if (isMultipleSetForFeature == true)
                        {
                            return isMultipleSetForFeature;
                        }
                    }
                    isMultipleSetForFeature = fn.IsMultipleInstall;
                    break;
                }
            }
            return isMultipleSetForFeature;
        }
        /// <summary>
        /// Covers direct children only. An empty location leaves each child's CustomLocalDirectory
        /// unchanged but is still passed on for children with a GUID, where it clears the path of
        /// an MSI that has no LocalDirectory and leaves other MSIs as they are.
        /// </summary>
        public void UpdateLocationForChildFeatures(string featureName, string location)
        {
            foreach (FeatureNode fn in feats)
            {
                if (String.Compare(featureName, fn.FeatureParent, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (!String.IsNullOrEmpty(location))
                    {
                        if (!String.IsNullOrEmpty(fn.LocalDirectory) && !m_IsSingleMSI)
                        {
                            Trace.WriteLine("Updating the feature " + fn.FeatureName + " custom local directory path with location " + location + " and local directory " + fn.LocalDirectory, TraceEventType.Information.ToString());
                            fn.CustomLocalDirectory = Path.Combine(location, fn.LocalDirectory);
                        }
                        else
                        {
                            Trace.WriteLine("Updating the feature " + fn.FeatureName + " custom local directory path with location " + location, TraceEventType.Information.ToString());
                            fn.CustomLocalDirectory = location;
                        }
                    }
                    if (fn.MSIProdGuid != null)
                    {
                        UpdateInstallPathToCollection(fn.MSIProdGuid, location);
                    }

                }
            }
        }
        /// <summary>
        /// To Update Location for Msi in For install collection
        /// </summary>
        public void UpdateInstallPathToCollection(string guid, string location)
        {
            if (m_ForInstall != null)
            {
                MsiForInstall msi = m_ForInstall.GetFirstMsi();
                while (msi != null)
                {
                    if (String.Compare(guid, msi.MSIProductGuid, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (String.IsNullOrEmpty(msi.LocalDirectory))//If MSI does not have a local directory
                        {
                            Trace.WriteLine("Updating the MSI guid " + msi.MSIProductGuid + " custom local directory path " + location, TraceEventType.Information.ToString());
                            msi.CustomPathDirectory = location;
                        }
                        else if (!String.IsNullOrEmpty(location) && !String.IsNullOrEmpty(msi.LocalDirectory))
                        {
                            Trace.WriteLine("Updating the MSI guid " + msi.MSIProductGuid + " custom local directory path with location " + location + " and local directory " + msi.LocalDirectory, TraceEventType.Information.ToString());
                            msi.CustomPathDirectory = Path.Combine(location, msi.LocalDirectory);
                        }
                        break;
                    }
                    msi = m_ForInstall.GetNextMsi(msi);
                }
            }
        }

        /// <summary>
        /// Reloads the list from the table and sets IsCustomPathDisabled on every entry. The
        /// product-state query runs only when the feature check found nothing installed. A missing
        /// or empty list returns without any changes.
        /// </summary>
        public void DisableCustomPaths()
        {
            m_customfeaturelocation = props[StateConstants.CUSTOMDESTINATIONFORMDETAILS] as List<FeatureNode>;
            if (m_customfeaturelocation == null || m_customfeaturelocation.Count == 0)
            {
                return;
            }
            foreach (FeatureNode customFeatureNode in m_customfeaturelocation)
            {
                bool isDisabled = CheckForPreviosulyInstalledFeatures(customFeatureNode);
                if (isDisabled == false)
                {
                    isDisabled = CheckIfMSIIsInstalled(customFeatureNode);
                }
                customFeatureNode.IsCustomPathDisabled = isDisabled;
            }
        }



        /// <summary>
        /// During install or upgrade an entry's path is disabled exactly when the entry itself is
        /// not enabled; every entry's flag is overwritten, including ones set earlier.
        /// </summary>
        public void DisableCustomPathsInInstallAndUpgrade()
        {
            m_customfeaturelocation = props[StateConstants.CUSTOMDESTINATIONFORMDETAILS] as List<FeatureNode>;
            if (m_customfeaturelocation == null || m_customfeaturelocation.Count == 0)
            {
                return;
            }
            foreach (FeatureNode customFeatureNode in m_customfeaturelocation)
            {
                var isDisabled = false;
                if (!customFeatureNode.IsEnabled)
                {
                    isDisabled = true;

                }
                customFeatureNode.IsCustomPathDisabled = isDisabled;
            }
        }
        /// <summary>
        /// For a node with a GUID, the answer is whether Windows Installer reports that product as
        /// installed. Otherwise it recurses into the node's children and returns at the first
        /// installed one.
        /// </summary>
        private bool CheckIfMSIIsInstalled(FeatureNode customFeatureNode)
        {
            bool isDisabled = false;
            if (!String.IsNullOrWhiteSpace(customFeatureNode.MSIProdGuid))
            {
                isDisabled = IsProductInstalled(customFeatureNode.MSIProdGuid);
            }
            else
            {
                List<FeatureNode> childnodes = findChilds(customFeatureNode);
                foreach (FeatureNode child in childnodes)
                {
                    isDisabled = CheckIfMSIIsInstalled(child);
                    if (isDisabled)
                    {
                        return isDisabled;
                    }
                }
            }
            return isDisabled;
        }
        /// <summary>
        /// Checks if feature is installed or not
        /// </summary>
        private bool CheckForPreviosulyInstalledFeatures(FeatureNode customFeatureNode)
        {
            bool isDisabled = false;
            if (!String.IsNullOrWhiteSpace(customFeatureNode.MSIProdGuid))
            {
                List<FeatureNode> siblings = findSiblings(customFeatureNode);
                if (siblings.Count > 0)
                {
                    foreach (FeatureNode child in siblings)
                    {
                        if (IsFeatureInstalledPreviously(child))
                        {
                            isDisabled = true;
                            break;
                        }
                    }
                }
                if (!isDisabled)
                {
                    List<FeatureNode> childnodes = findChilds(customFeatureNode);
                    if (childnodes.Count > 0)
                    {
                        foreach (FeatureNode child in childnodes)
                        {
                            if (IsFeatureInstalledPreviously(child))
                            {
                                isDisabled = true;
                                break;
                            }
                        }
                    }

                }
            }
            else
            {
                List<FeatureNode> childnodes = new List<FeatureNode>();
                findChildsForDummyParent(customFeatureNode, childnodes);
                if (childnodes.Count > 0)
                {
                    foreach (FeatureNode child in childnodes)
                    {
                        if (IsFeatureInstalledPreviously(child))
                        {
                            isDisabled = true;
                            break;
                        }
                    }
                }
            }
            return isDisabled;
        }
        /// <summary>
        /// Recursively collects descendants into the caller's list and returns that same list.
        /// Nodes with a blank name or parent are skipped, and an override node is collected without
        /// its own subtree. For example in chain A, B, C, walking A gives B and C, or only B when B
        /// overrides.
        /// </summary>
        public List<FeatureNode> findChildsForDummyParent(FeatureNode customFeatureNode, List<FeatureNode> childs)
        {
            if (customFeatureNode != null)
            {
                foreach (FeatureNode fNode in feats)
                {
                    if (!String.IsNullOrWhiteSpace(fNode.FeatureName))
                    {
                        if (!String.IsNullOrWhiteSpace(fNode.FeatureParent))
                        {
                            if (String.Compare(customFeatureNode.FeatureName, fNode.FeatureParent, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                if (!childs.Contains(fNode, comparer))
                                {
                                    childs.Add(fNode);
                                    if (!fNode.IsOverrideMultipleInstall)
                                    {
                                        findChildsForDummyParent(fNode, childs);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return childs;
        }


        /// <summary>
        /// Returns only direct children that share this node's GUID, ignoring case; a node with a
        /// blank GUID gets an empty list.
        /// </summary>
        private List<FeatureNode> findChilds(FeatureNode customFeatureNode)
        {
            List<FeatureNode> childs = new List<FeatureNode>();
            string strGuid = customFeatureNode.MSIProdGuid;
            foreach (FeatureNode fNode in feats)
            {
                if (!String.IsNullOrWhiteSpace(fNode.MSIProdGuid))
                {
                    if (!String.IsNullOrWhiteSpace(strGuid))
                    {
                        if (String.Compare(fNode.MSIProdGuid, strGuid, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            if (String.Compare(fNode.FeatureParent, customFeatureNode.FeatureName, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                childs.Add(fNode);
                            }
                        }
                    }
                }
            }
            return childs;
        }

        /// <summary>
        /// A node without a GUID counts as installed when any of its descendants does; a node with
        /// a GUID is checked directly.
        /// </summary>
        private bool IsFeatureInstalledPreviously(FeatureNode fNode)
        {
            bool isInstalled = false;
            if (fNode != null)
            {
                if (String.IsNullOrWhiteSpace(fNode.MSIProdGuid))
                {
                    List<FeatureNode> childnodes = new List<FeatureNode>();
                    childnodes = findChildsForDummyParent(fNode, childnodes);
                    foreach (FeatureNode childnode in childnodes)
                    {
                        if (CheckIfFeatureInstalled(childnode))
                        {
                            isInstalled = true;
                            break;
                        }
                    }
                }
                else
                {
                    isInstalled = CheckIfFeatureInstalled(fNode);
                }
            }
            return isInstalled;

        }

        /// <summary>
        /// When the collection holds this GUID and its InstalledLocation names an existing
        /// directory, the feature counts as installed without asking Windows Installer. Otherwise,
        /// including a stale path that no longer exists, the recorded feature state decides.
        /// </summary>
        private bool CheckIfFeatureInstalled(FeatureNode fNode)
        {
            bool isfeatureInstalled = false;
            if (m_ForInstall.Contains(fNode.MSIProdGuid))
            {
                MsiForInstall msiToBeInstalled = m_ForInstall.GetMsiByGuid(fNode.MSIProdGuid);
                if (String.IsNullOrWhiteSpace(msiToBeInstalled.InstalledLocation))
                {
                    isfeatureInstalled = IsFeatureInstalled(fNode);
                }
                else
                {
                    if (Directory.Exists(msiToBeInstalled.InstalledLocation))
                    {
                        isfeatureInstalled = true;
                    }
                    else
                    {
                        isfeatureInstalled = IsFeatureInstalled(fNode);
                    }
                }
            }
            else
            {
                isfeatureInstalled = IsFeatureInstalled(fNode);
            }
            return isfeatureInstalled;
        }

        /// <summary>
        /// Only the Default or Local states count as installed; every other state returned for the
        /// product and feature pair is treated as not installed.
        /// </summary>
        private static bool IsFeatureInstalled(FeatureNode fNode)
        {
            bool isfeatureInstalled = false;
            InstallState iState = WW.MSI.Installer.QueryFeatureState(fNode.MSIProdGuid, fNode.FeatureName);
            if ((iState == InstallState.Default) || (iState == InstallState.Local))
            {
                isfeatureInstalled = true;
            }
            return isfeatureInstalled;
        }

        /// <summary>
        /// Same rule as IsFeatureInstalled, applied to the product as a whole; only Default or
        /// Local count.
        /// </summary>
        public bool IsProductInstalled(string prodGuid)
        {
            bool isInstalled = false;

            InstallState iState = WW.MSI.Installer.QueryProductState(prodGuid);
            if ((iState == InstallState.Default) || (iState == InstallState.Local))
            {
                isInstalled = true;
            }
            return isInstalled;
        }

        /// <summary>
        /// Looks up the feature's GUID among the table keys, ignoring case, and then its name in
        /// that key's list, also ignoring case. For example a key {G1} holding Core and Docs
        /// matches a feature with GUID {g1} named docs. A null table or a blank GUID gives false.
        /// </summary>
        private bool IsFeatureAddedNewly(FeatureNode fn)
        {
            bool isFeatureAddedNewly = false;
            if (FeaturesAddedPerMsi != null)
            {
                foreach (String strGuid in FeaturesAddedPerMsi.Keys)
                {
                    if (!String.IsNullOrWhiteSpace(fn.MSIProdGuid))
                    {
                        if (String.Compare(fn.MSIProdGuid, strGuid, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            ArrayList featureNames = FeaturesAddedPerMsi[strGuid];
                            if (featureNames != null && featureNames.Count > 0)
                            {
                                foreach (string featureName in featureNames)
                                {
                                    if (String.Compare(fn.FeatureName, featureName, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        isFeatureAddedNewly = true;
                                        return isFeatureAddedNewly;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return isFeatureAddedNewly;
        }

        /// <summary>
        /// Returns every node under the same parent, ignoring case. When the given node has a GUID,
        /// only nodes with that same GUID are kept. The result includes the node itself, and a node
        /// with a blank parent gets an empty list.
        /// </summary>
        private List<FeatureNode> findSiblings(FeatureNode customFeatureNode)
        {
            List<FeatureNode> siblings = new List<FeatureNode>();
            string strFeatureParent = customFeatureNode.FeatureParent;
            string strGuid = customFeatureNode.MSIProdGuid;
            foreach (FeatureNode fNode in feats)
            {
                if (!String.IsNullOrWhiteSpace(fNode.FeatureParent))
                {
                    if (!String.IsNullOrWhiteSpace(strFeatureParent))
                    {
                        if (String.Compare(fNode.FeatureParent, strFeatureParent, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            if (String.IsNullOrWhiteSpace(strGuid)) //To handle cases for dummy parents 
                            {
                                siblings.Add(fNode);
                            }
                            else
                            {
                                if (!String.IsNullOrWhiteSpace(fNode.MSIProdGuid))
                                {
                                    if (String.Compare(strGuid, fNode.MSIProdGuid, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        siblings.Add(fNode);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return siblings;
        }

        /// <summary>
        /// Finds the Parent Feature for GivenChild
        /// </summary>
        /// <param name="Childnode">Child Feature Node</param>
        /// <returns>Parent Node</returns>
        private FeatureNode FindParent(FeatureNode Childnode)
        {
            FeatureNode fParentNode = null;
            foreach (FeatureNode fn in feats)
            {
                if (String.Compare(fn.FeatureName, Childnode.FeatureParent, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    fParentNode = fn;
                    break;
                }
            }

            return fParentNode;
        }

    }
}
