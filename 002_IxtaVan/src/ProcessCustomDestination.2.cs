/*
 * Works out custom install folders for an installer's features and MSI packages, using a shared
 * state hashtable. The constructor loads the feature list, MSI collection, newly-added-feature map
 * and custom GUID list from that table, copies each MSI's LocalDirectory onto its features, and
 * sets the single-MSI flag. SetCustomDestinationDetails then builds the list of features with a
 * CustomLocalDirectory under the main install folder. RemoveUnselectedFeatures prunes that list
 * during modify and writes both lists back to the state. UpdateLocationForFeatures pushes a chosen
 * location onto child features and MSI CustomPathDirectory values, and DisableCustomPaths flags
 * entries whose features or products Windows Installer already reports as installed.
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
        /// Shared state table. It is read by the constructor and by most methods;
        /// RemoveUnselectedFeatures and both UpdateLocationForFeatures overloads write results back
        /// into it.
        /// </summary>
        Hashtable props;
        /// <summary>
        /// MSI collection from LISTMSIS, walked with GetFirstMsi/GetNextMsi. Its entries are
        /// changed in place: UpdateInstallPathToCollection sets their CustomPathDirectory.
        /// </summary>
        MsiCollection m_ForInstall;
        /// <summary>
        /// Every feature node. Parent links are by name: a child's FeatureParent holds the parent's
        /// FeatureName.
        /// </summary>
        FeatureCollection feats;
        /// <summary>
        /// Product GUIDs that have a custom destination. It may be null from the state;
        /// AddToCollectionListWhenGuidExists creates it when it is first needed.
        /// </summary>
        List<string> m_customFormGuids;
        /// <summary>
        /// Features that have been given a CustomLocalDirectory. SetCustomDestinationDetails and
        /// DisableCustomPaths replace it with the list held in the state.
        /// </summary>
        public List<FeatureNode> m_customfeaturelocation;
        /// <summary>
        /// Used by findChildsForDummyParent so that Contains can detect a node that has already
        /// been collected.
        /// </summary>
        private FeatureNodeComparer comparer = new FeatureNodeComparer();
        /// <summary>
        /// Maps a product GUID to the names of features newly added to that MSI. It may be null;
        /// IsFeatureAddedNewly checks for that.
        /// </summary>
        SortedList<string, ArrayList> FeaturesAddedPerMsi;
        /// <summary>
        /// Replaced in the constructor by the same state entry as m_ForInstall. It is read only for
        /// the single-MSI check.
        /// </summary>
        private MsiCollection ListMsis = new MsiCollection();
        /// <summary>
        /// Static, so every instance shares it; this class only ever sets it to true. When true,
        /// custom directories use the base path without the MSI's LocalDirectory subfolder.
        /// </summary>
        private static bool m_IsSingleMSI;

        /// <summary>
        /// A null state loads nothing, and the single-MSI flag keeps its current value.
        /// </summary>
        public ProcessCustomDestination(System.Collections.Hashtable state)
        {
            props = state;
            if (props != null)
            {
                feats = props[StateConstants.LISTFEATURENODES] as FeatureCollection;
                m_ForInstall = props[StateConstants.LISTMSIS] as MsiCollection;
                FeaturesAddedPerMsi = props[StateConstants.FEATURESADDEDPERMSI] as SortedList<string, ArrayList>;
                m_customFormGuids = props[StateConstants.CUSTOMDESTINATIONFORMCUSTOMIDS] as List<string>;
                // Must run after feats and m_ForInstall are assigned, because it walks both.
                UpdateLocalDirecotryForFeatures();
                ListMsis = props[StateConstants.LISTMSIS] as MsiCollection;

                // Either count being 1 is enough. For example, MsiCount 3 with
                // MsiCountForDirectories 1 still sets the flag.
                if(ListMsis.MsiCountForDirectories == 1 || ListMsis.MsiCount == 1)
                {
                    m_IsSingleMSI = true;
                }
            }
        }

        /// <summary>
        /// For each feature, walks the MSIs in order and copies LocalDirectory from the first one
        /// whose product GUID matches case-insensitively. A feature with a null GUID, or with no
        /// matching MSI, keeps its current value. The cost is features × MSIs.
        /// </summary>
        private void UpdateLocalDirecotryForFeatures()
        {
            foreach (FeatureNode fn in feats)
            {
                var m = m_ForInstall.GetFirstMsi();
                while (m != null)
                {
                    if (fn.MSIProdGuid != null && fn.MSIProdGuid.ToUpperInvariant() == m.MSIProductGuid.ToUpperInvariant())
                    {
                        fn.LocalDirectory = m.LocalDirectory;
                        break;
                    }
                    else
                    {
                        m = m_ForInstall.GetNextMsi(m);
                    }
                }
            }

        }

        /// <summary>
        /// Reloads the custom list from the state, then handles each feature in turn. Unchecked
        /// features are taken out of both custom lists. Multiple-install features that pass
        /// IsMultipleInstallProcessRequired, are checked or untouched, and are not hidden in the UI
        /// get folders assigned for themselves and their children.
        /// </summary>
        public void SetCustomDestinationDetails()
        {
            m_customfeaturelocation = props[StateConstants.CUSTOMDESTINATIONFORMDETAILS] as List<FeatureNode>;
            foreach (FeatureNode fn in feats)
            {
                if (fn.SelectedState == FeatureNode.SelectedStates.NotCheckedForInstall)
                {
                    // Removal happens before the multiple-install test. An unchecked feature can
                    // still reach that branch, but the state test below stops it there.
                    RemoveFeatureAndGuidFromLists(fn);
                }

                if (fn.IsMultipleInstall && IsMultipleInstallProcessRequired(fn))
                {
                    System.Diagnostics.Trace.WriteLine("Feature " + fn.FeatureName + " having IsMultipleInstall to true", TraceEventType.Information.ToString());
                    System.Diagnostics.Trace.WriteLine("Feature " + fn.FeatureName + " has state " + fn.SelectedState, TraceEventType.Information.ToString());
                    if (fn.SelectedState == FeatureNode.SelectedStates.CheckedForInstall || fn.SelectedState == FeatureNode.SelectedStates.Untouched)
                    {
                        if (!fn.ContainsFeatureState(FeatureNode.FeatureStates.HiddenInUI))
                        {
                            CheckForActualFeaturesAndUpdateLocalDirectory(fn);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only when ISCORESW is present, is not "no" in any casing, and the feature
        /// has no parent. For example, "yes" on a root feature gives false, while "No" gives true.
        /// </summary>
        private bool IsMultipleInstallProcessRequired(FeatureNode fn)
        {
            bool isFeatureSupported = true;
            if ((props[StateConstants.ISCORESW] != null) && (string.Compare(props[StateConstants.ISCORESW].ToString(), "no", StringComparison.OrdinalIgnoreCase) != 0) && (fn.FeatureParent == null))
            {
                isFeatureSupported = false;
                System.Diagnostics.Trace.WriteLine("MultipleInstall can not be processed for " + fn.FeatureName + " as it is a root node ", TraceEventType.Information.ToString());
            }

            return isFeatureSupported;
        }

        /// <summary>
        /// Only runs in modify mode with a non-empty list. Unchecked entries are dropped. Selected
        /// entries are dropped too unless a sibling or child was newly added, so already installed
        /// parts keep their earlier folder.
        /// </summary>
        public void RemoveUnselectedFeatures()
        {
            List<FeatureNode> featureForRemoval = new List<FeatureNode>();

            if (Helper.DoingModify(props) &&  m_customfeaturelocation != null && m_customfeaturelocation.Count > 0)
            {
                // Matches are gathered first and removed after the loop, because
                // RemoveFeatureAndGuidFromLists calls RemoveAll on this same list. Changing the
                // list inside the foreach would throw.
                foreach (FeatureNode fn in m_customfeaturelocation)
                {
                   
                        if (fn.SelectedState == FeatureNode.SelectedStates.NotCheckedForInstall)
                        {
                            if (IsThisFeatureAlreadyExists(fn))
                            {
                                featureForRemoval.Add(fn);
                            }
                        }
                        else
                        {
                            if ((!CheckIfSiblingsOrChildsAddedNewly(fn) && IsThisFeatureAlreadyExists(fn)))
                            {
                                featureForRemoval.Add(fn);
                            }
                        }
                     

                }

                if (featureForRemoval.Count > 0)
                {
                    foreach (FeatureNode fn in featureForRemoval)
                    {
                        RemoveFeatureAndGuidFromLists(fn);
                    }
                }

            }
            // Written back in every case, including outside modify. The details entry may
            // therefore become null if no list was ever loaded or built.
            props[StateConstants.CUSTOMDESTINATIONFORMCUSTOMIDS] = m_customFormGuids;
            props[StateConstants.CUSTOMDESTINATIONFORMDETAILS] = m_customfeaturelocation;
        }

        /// <summary>
        /// For a feature with a product GUID, returns true when that GUID's added list names the
        /// feature, ignoring case. For a feature without a GUID, it looks for an added feature
        /// whose FeatureParent is this feature's name. The first match returns at once.
        /// </summary>
        private bool IsFeatureOrFeatureParentIsAddedNewly(FeatureNode fn)
        {
            bool result = false;

            foreach (string msiGuid in FeaturesAddedPerMsi.Keys)
            {
                if (string.Compare(fn.MSIProdGuid, msiGuid, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ArrayList list = FeaturesAddedPerMsi[msiGuid];
                    if (list != null && list.Count > 0)
                    {
                        foreach (string strFName in list)
                        {
                            if (string.Compare(fn.FeatureName, strFName, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                result = true;
                                return result;
                            }
                        }
                    }
                }
                else if (string.IsNullOrWhiteSpace(fn.MSIProdGuid))
                {
                    foreach (string key in FeaturesAddedPerMsi.Keys)
                    {
                        ArrayList msiList = FeaturesAddedPerMsi[msiGuid];

                        if (msiList != null && msiList.Count > 0)
                        {
                            foreach (string feature in msiList)
                            {
                                foreach (FeatureNode fNode in feats)
                                {
                                    if (string.Compare(fNode.FeatureName, feature, StringComparison.OrdinalIgnoreCase) == 0 && string.Compare(fn.FeatureName, fNode.FeatureParent, StringComparison.OrdinalIgnoreCase)==0)
                                    {
                                        result = true;
                                        return result;
                                    }       
                                }
                                
                            }
                        }


                    }

                }
            }

            return result;
        }


        /// <summary>
        /// Does nothing unless a listed entry has the same name, ignoring case. In that case it
        /// removes entries by title and removes the feature's GUID. It returns true whatever
        /// happens.
        /// </summary>
        private bool RemoveFeatureAndGuidFromLists(FeatureNode fn)
        {
            bool result = true;
            if(IsThisFeatureAlreadyExists(fn))
            {

                RemoveFeatureFromcustomfeatureList(fn);
                if (isThisMsiGuidPresentInCustomGuidList(fn))
                {
                    // RemoveAll also removes duplicate copies of the GUID. The comparison is exact
                    // case.
                    m_customFormGuids.RemoveAll(x => x == fn.MSIProdGuid);
                    System.Diagnostics.Trace.WriteLine("Removing the guid " + fn.MSIProdGuid + " from custom guids collection", TraceEventType.Information.ToString());
                }
  
            }
            return result;
        }

        /// <summary>
        /// Uses List.Contains with default string equality, so the GUID casing must match exactly.
        /// </summary>
        private bool isThisMsiGuidPresentInCustomGuidList(FeatureNode fn)
        {
            bool isThisGuidOrFNOrFNParentPresentInCollection = false;
            if (m_customFormGuids != null && fn.MSIProdGuid != null && m_customFormGuids.Contains(fn.MSIProdGuid))
            {
                System.Diagnostics.Trace.WriteLine("Feature " + fn.FeatureName + " with guid " + fn.MSIProdGuid + " present in the custom guids list ", TraceEventType.Information.ToString());
                isThisGuidOrFNOrFNParentPresentInCollection = true;
            }

            return isThisGuidOrFNOrFNParentPresentInCollection;

        }

        /// <summary>
        /// Removes every entry with the same FeatureTitle, compared with exact case. It reports
        /// true whenever the list was non-empty, even if nothing matched.
        /// </summary>
        private bool RemoveFeatureFromcustomfeatureList(FeatureNode fn)
        {
            bool isFeatureOrFeatureParentExists = false;

            if (m_customfeaturelocation != null && m_customfeaturelocation.Count > 0)
            {
                m_customfeaturelocation.RemoveAll(x => x.FeatureTitle == fn.FeatureTitle);
                System.Diagnostics.Trace.WriteLine("Removing the feature " + fn.FeatureName + " from custom feature collection", TraceEventType.Information.ToString());

                isFeatureOrFeatureParentExists = true;
            }

            return isFeatureOrFeatureParentExists;
        }

        /// <summary>
        /// Names are compared ignoring case, and null entries are skipped. A null argument gives
        /// false.
        /// </summary>
        public bool IsThisFeatureAlreadyExists(FeatureNode featureNode)
        {
            bool isFeatureExists = false;
            if (m_customfeaturelocation != null)
            {
                foreach (FeatureNode fn in m_customfeaturelocation)
                {
                    if (fn != null && featureNode != null && string.Compare(featureNode.FeatureName, fn.FeatureName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        System.Diagnostics.Trace.WriteLine("Feature " + fn.FeatureName + " already exists in the custom feature collection", TraceEventType.Information.ToString());
                        isFeatureExists = true;
                        break;
                    }
                }
            }
            return isFeatureExists;
        }

        /// <summary>
        /// A child is any feature whose FeatureParent equals this name with exact case. A feature
        /// with no children, or a null argument, gives true.
        /// </summary>
        public bool IsAllChildNodesHavingIsOverrideMultipleTrue(FeatureNode fn)
        {
            bool areAllChildsHavingIsOverrideMultipleTrue = true;
            if (fn != null)
            {
                foreach (FeatureNode fNode in feats)
                {
                    if (fNode != null && fNode.FeatureParent == fn.FeatureName)
                    {
                        if (!fNode.IsOverrideMultipleInstall)
                        {
                            areAllChildsHavingIsOverrideMultipleTrue = false;
                            break;
                        }
                    }
                }

                System.Diagnostics.Trace.WriteLine("All Childs for feature " + fn.FeatureName + " having Override multiple install is " + areAllChildsHavingIsOverrideMultipleTrue.ToString(), TraceEventType.Information.ToString());
            }

            return areAllChildsHavingIsOverrideMultipleTrue;
        }

        public void CheckForActualFeaturesAndUpdateLocalDirectory(FeatureNode fn)
        {
            if (fn != null)
            {
                AppendLocalDirectoryToFeatures(fn);
            }
        }

        /// <summary>
        /// The base path comes from MAININSTALLFOLDER, and the list is created if it is missing. If
        /// every direct child overrides, or there are no children, the feature itself is added only
        /// when it has a product GUID. Otherwise it is added whether or not it has one. Its
        /// children are processed in both cases.
        /// </summary>
        public void AppendLocalDirectoryToFeatures(FeatureNode fn)
        {
            var basepath = props[StateConstants.MAININSTALLFOLDER] as string;
            if (m_customfeaturelocation == null)
            {
                m_customfeaturelocation = new List<FeatureNode>();
            }

            if (fn != null)
            {
                bool areAllChildsHavingIsOvrIstallTrue = IsAllChildNodesHavingIsOverrideMultipleTrue(fn);

                if (!areAllChildsHavingIsOvrIstallTrue)
                {
                    AddToCollectionList(fn, basepath, false);
                    CheckForChildFeaturesForOverrideInstall(fn, basepath);
                }
                else
                {
                    if (areAllChildsHavingIsOvrIstallTrue)
                    {
                        AddToCollectionList(fn, basepath, true);
                        CheckForChildFeaturesForOverrideInstall(fn, basepath);
                    }
                }
            }
        }

        /// <summary>
        /// Visits direct children only, matched by exact name. Overriding children that are checked
        /// or untouched and visible get their own entry; hidden ones only get a directory;
        /// unchecked ones are removed. Non-overriding children get CustomLocalDirectory from the
        /// base path but are not listed.
        /// </summary>
        private void CheckForChildFeaturesForOverrideInstall(FeatureNode featureNode, string basepath)
        {
            if (featureNode != null)
            {
                foreach (FeatureNode fNode in feats)
                {
                    if (fNode != null && fNode.FeatureParent == featureNode.FeatureName)
                    {
                        if (fNode.IsOverrideMultipleInstall)
                        {
                            if (fNode.SelectedState == FeatureNode.SelectedStates.CheckedForInstall || fNode.SelectedState == FeatureNode.SelectedStates.Untouched)
                            {
                                if (!fNode.ContainsFeatureState(FeatureNode.FeatureStates.HiddenInUI))
                                {
                                    if (Helper.DoingModify(props))
                                    {
                                        ProcessChildFeaturesDuringModify(basepath, fNode);
                                    }
                                    else
                                    {
                                        ProcessFeaturesWhenStateCheckedForInstall(basepath, fNode);
                                    }
                                }
                                else
                                {
                                    ProcessFeaturesWhenStateCheckedForInstall(basepath, fNode, true);
                                }
                            }
                            else if (fNode.SelectedState == FeatureNode.SelectedStates.NotCheckedForInstall)
                            {
                                RemoveFeatureAndGuidFromLists(fNode);
                            }
                        }
                        else
                        {
                            UpdateCustomLocalDirectory(fNode, basepath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A child without a GUID is judged by all of its descendants. Otherwise it is judged by
        /// its siblings that share its GUID, which includes the child itself. Each newly added
        /// relative triggers processing. Later calls for the same child find it already listed, so
        /// no second entry is added.
        /// </summary>
        private void ProcessChildFeaturesDuringModify(string basepath, FeatureNode fNode)
        {

            if (string.IsNullOrWhiteSpace(fNode.MSIProdGuid))
            {

                List<FeatureNode> childs = new List<FeatureNode>();
                findChildsForDummyParent(fNode, childs);
                if (childs.Count > 0)
                {
                    foreach (FeatureNode cNode in childs)
                    {
                        if (IsFeatureAddedNewly(cNode))
                        {
                            ProcessFeaturesWhenStateCheckedForInstall(basepath, fNode);
                        }
                    }
                }
            }
            else
            {
                var siblings = findSiblings(fNode);

                if (siblings.Count > 0)
                {
                    foreach (FeatureNode sNode in siblings)
                    {
                        if (IsFeatureAddedNewly(sNode))
                        {
                            ProcessFeaturesWhenStateCheckedForInstall(basepath, fNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null GUID uses the name-based path, while any non-null GUID, even an empty one, takes
        /// the GUID path. With justupdatelocaldirectory set, only CustomLocalDirectory is computed
        /// and nothing is added to a list.
        /// </summary>
        private void ProcessFeaturesWhenStateCheckedForInstall(string basepath, FeatureNode fNode, bool justupdatelocaldirectory=false)
        {
            if (fNode.MSIProdGuid != null)
            {
                AddToCollectionListWhenGuidExists(fNode, basepath, justupdatelocaldirectory);
            }
            else
            {
                if (!IsThisFeatureAlreadyExists(fNode))
                {
                    System.Diagnostics.Trace.WriteLine("Adding feature " + fNode.FeatureName + " in custom feature collection", TraceEventType.Information.ToString());
                    UpdateCustomLocalDirectory(fNode, basepath);

                    if (!justupdatelocaldirectory)
                    {
                        m_customfeaturelocation.Add(fNode);
                    }
                }
            }
        }

        /// <summary>
        /// Skipped when the parent is already listed, unless this feature overrides. On
        /// modify, it is added only if related features were newly added, so already installed ones
        /// keep their old folders.
        /// </summary>
        private void AddToCollectionList(FeatureNode fn, string basepath, bool checkforguid)
        {
            // AppendLocalDirectoryToFeatures sets checkforguid when all children override. A
            // feature without a GUID is then skipped.
            if (checkforguid && fn != null && fn.MSIProdGuid == null)
                return;

            if (!CheckIfParentIsAlreadyAdded(fn) || fn.IsOverrideMultipleInstall)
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
        /// A feature without a GUID looks through all descendants found by
        /// findChildsForDummyParent. A feature with a GUID looks at its same-GUID siblings, itself
        /// included. It returns true at the first newly added one; a null argument gives false.
        /// </summary>
        private bool CheckIfSiblingsOrChildsAddedNewly(FeatureNode fn)
        {
            bool sibilingOrChildsAdded = false;
            if (fn != null)
            {
                if (string.IsNullOrWhiteSpace(fn.MSIProdGuid))
                {

                    List<FeatureNode> childs = new List<FeatureNode>();
                    findChildsForDummyParent(fn, childs);
                    if (childs.Count > 0)
                    {
                        foreach (FeatureNode cNode in childs)
                        {
                            if (IsFeatureAddedNewly(cNode))
                            {
                                sibilingOrChildsAdded = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    var siblings = findSiblings(fn);

                    if (siblings.Count > 0)
                    {
                        foreach (FeatureNode sNode in siblings)
                        {
                            if (IsFeatureAddedNewly(sNode))
                            {
                                sibilingOrChildsAdded = true;
                                break;
                            }
                        }
                    }
                }
            }

            return sibilingOrChildsAdded;
        }

        /// <summary>
        /// Example: with base C:\Apps, LocalDirectory Tools and several MSIs, the result is
        /// C:\Apps\Tools. With a single MSI or an empty LocalDirectory, it is C:\Apps. There is no
        /// duplicate check here; callers test IsThisFeatureAlreadyExists first.
        /// </summary>
        private void AddToCustomLocationList(FeatureNode fn, string basepath)
        {
            if (!string.IsNullOrEmpty(fn.LocalDirectory) && !m_IsSingleMSI)
            {
                fn.CustomLocalDirectory = Path.Combine(basepath, fn.LocalDirectory);
            }
            else
            {
                fn.CustomLocalDirectory = basepath;
            }
            System.Diagnostics.Trace.WriteLine("Adding feature " + fn.FeatureName + " in custom feature collection with local directory " + fn.CustomLocalDirectory, TraceEventType.Information.ToString());
            m_customfeaturelocation.Add(fn);

        }

        /// <summary>
        /// The first time a GUID appears, it is recorded and the feature is listed. If the GUID is
        /// already recorded, CheckForFeatureInCollectionAndAdd may replace the earlier entry. In
        /// update-only mode, the directory comes from the listed parent's CustomLocalDirectory when
        /// there is one, and from the base path otherwise.
        /// </summary>
        private void AddToCollectionListWhenGuidExists(FeatureNode fn, string basepath, bool justupdatelocaldirectory=false)
        {
            if (!justupdatelocaldirectory)
            {
                if (m_customFormGuids == null)
                {
                    m_customFormGuids = new List<string>();
                }

                // Case-sensitive Contains, so the same GUID in a different casing counts as new.
                if (!m_customFormGuids.Contains(fn.MSIProdGuid))
                {

                    m_customFormGuids.Add(fn.MSIProdGuid);
                    if (!IsThisFeatureAlreadyExists(fn))
                    {
                        UpdateCustomLocalDirectory(fn, basepath);

                        System.Diagnostics.Trace.WriteLine("Adding feature " + fn.FeatureName + " in custom feature collection", TraceEventType.Information.ToString());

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
                var parentPath = CheckforParentAlreadyExistsThenGetParentPath(fn);
                if (!string.IsNullOrEmpty(parentPath))
                {
                    UpdateCustomLocalDirectory(fn, parentPath);
                }
                else
                {
                    UpdateCustomLocalDirectory(fn, basepath);
                }
            }
        }

        /// <summary>
        /// Takes the first listed feature whose name equals this feature's parent with exact case.
        /// It returns null when there is no such feature or it has no directory.
        /// </summary>
        private string CheckforParentAlreadyExistsThenGetParentPath(FeatureNode fn)
        {
            string parentPath = null;
            var fNodes = from xNode in m_customfeaturelocation
                         where xNode.FeatureName == fn.FeatureParent
                         select xNode;
            var fNode = fNodes.FirstOrDefault();

            if (fNode != null && fNode.CustomLocalDirectory != null)
            {
                parentPath = fNode.CustomLocalDirectory;
            }

            return parentPath;
        }

        private void CheckForFeatureInCollectionAndAdd(FeatureNode fn, string basepath)
        {

            // Every branch that matches a GUID ends in break. The foreach therefore never resumes
            // after RemoveFeatureAndGuidFromLists has changed this list.
            foreach (FeatureNode fTempNode in m_customfeaturelocation)
            {
                if (fTempNode.MSIProdGuid != null)
                {
                    if (fn.MSIProdGuid == fTempNode.MSIProdGuid)
                    {
                        System.Diagnostics.Trace.WriteLine("Feature " + fn.FeatureName + " with guid " + fn.MSIProdGuid + " already present in the Custom form guids list", TraceEventType.Information.ToString());

                        // The earlier entry with the same GUID (exact case) is replaced only when
                        // its feature, found by title, is now unchecked. Otherwise the list is
                        // left as it is.
                        if (!CheckinFeatureCollection(fTempNode))
                        {
                            break;
                        }

                        // This removes the GUID from m_customFormGuids, so the Contains test below
                        // normally falls through and the new feature takes the freed slot.
                        RemoveFeatureAndGuidFromLists(fTempNode);

                        if (m_customFormGuids.Contains(fn.MSIProdGuid))
                            break;

                        m_customFormGuids.Add(fn.MSIProdGuid);
                        if (IsThisFeatureAlreadyExists(fn))
                            break;
                        System.Diagnostics.Trace.WriteLine("Adding feature " + fn.FeatureName + " in custom feature collection", TraceEventType.Information.ToString());
                        UpdateCustomLocalDirectory(fn, basepath);

                        m_customfeaturelocation.Add(fn);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Checks every feature without stopping early. It returns true if any feature with a
        /// matching title, ignoring case, is unchecked.
        /// </summary>
        private bool CheckinFeatureCollection(FeatureNode fTempNode)
        {
            bool isFeatureNeedsToBeRemoved = false;
            foreach (FeatureNode fNode in feats)
            {
                if (string.Compare(fTempNode.FeatureTitle, fNode.FeatureTitle, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (fNode.SelectedState == FeatureNode.SelectedStates.NotCheckedForInstall)
                    {
                        System.Diagnostics.Trace.WriteLine("Feature " + fNode.FeatureName + " with guid " + fNode.MSIProdGuid + " state has been changed to " + fNode.SelectedState, TraceEventType.Information.ToString());
                        isFeatureNeedsToBeRemoved = true;
                    }
                }
            }

            return isFeatureNeedsToBeRemoved;
        }

        /// <summary>
        /// Same rule as AddToCustomLocationList, but it does not add to any list. When
        /// LocalDirectory is set and there are several MSIs, basepath must not be null, because
        /// Path.Combine rejects null.
        /// </summary>
        private static void UpdateCustomLocalDirectory(FeatureNode fn, string basepath)
        {
            if (!string.IsNullOrEmpty(fn.LocalDirectory) && !m_IsSingleMSI)
            {
                System.Diagnostics.Trace.WriteLine("Appending the base " + basepath + " with local directory " + fn.LocalDirectory + " for the feature " + fn.FeatureName, TraceEventType.Information.ToString());
                fn.CustomLocalDirectory = Path.Combine(basepath, fn.LocalDirectory);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Adding base path " + basepath + " for the feature " + fn.FeatureName, TraceEventType.Information.ToString());
                fn.CustomLocalDirectory = basepath;
            }
        }

        /// <summary>
        /// Compares the listed FeatureName against this feature's FeatureParent, which is a name,
        /// with exact case.
        /// </summary>
        private bool CheckIfParentIsAlreadyAdded(FeatureNode fn)
        {
            bool isThisParentAlreadyExists = false;
            // The list must already exist; AppendLocalDirectoryToFeatures creates it before
            // AddToCollectionList runs.
            foreach (FeatureNode fNode in m_customfeaturelocation)
            {
                if (fNode.FeatureName == fn.FeatureParent)
                {
                    isThisParentAlreadyExists = true;
                    break;
                }
            }

            System.Diagnostics.Trace.WriteLine("checking for feature " + fn.FeatureName + " parent for already exists in custom feature collection: " + isThisParentAlreadyExists.ToString(), TraceEventType.Information.ToString());
            return isThisParentAlreadyExists;
        }

        /// <summary>
        /// Acts on every feature whose title matches, ignoring case, so several may be updated. A
        /// feature without a GUID passes the location to its children and takes it as its own
        /// CustomLocalDirectory. A feature with a GUID updates its MSI instead. The MSI collection
        /// is then stored back into the state.
        /// </summary>
        public void UpdateLocationForFeatures(string featureTitle, string location)
        {
            foreach (FeatureNode fnNode in feats)
            {
                if (string.Compare(featureTitle, fnNode.FeatureTitle, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (fnNode.MSIProdGuid == null)
                    {
                        UpdateLocationForChildFeatures(featureTitle, location);
                        UpdateCustomLocalDirectory(fnNode, location);
                    }
                    else
                    {
                        UpdateInstallPathToCollection(fnNode.MSIProdGuid, location);
                    }
                }
            }
            props[StateConstants.LISTMSIS] = m_ForInstall;
        }


        /// <summary>
        /// Matches on both name and parent, ignoring case. It acts only when the feature or a
        /// feature in its parent chain is multiple-install. Unlike the title overload, it does not
        /// set the feature's own CustomLocalDirectory.
        /// </summary>
        public void UpdateLocationForFeatures(string featureName, string featureParent, string location)
        {
            foreach (FeatureNode fnNode in feats)
            {
                if (string.Compare(featureName, fnNode.FeatureName, StringComparison.OrdinalIgnoreCase) == 0 && string.Compare(featureParent, fnNode.FeatureParent, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (fnNode.IsMultipleInstall || IsMultipleInstallSetTrue(featureParent))
                    {
                        if (fnNode.MSIProdGuid == null)
                        {
                            UpdateLocationForChildFeatures(fnNode.FeatureTitle, location);
                        }
                        else
                        {
                            UpdateInstallPathToCollection(fnNode.MSIProdGuid, location);
                        }
                    }
                }
            }
            props[StateConstants.LISTMSIS] = m_ForInstall;
        }

        /// <summary>
        /// Uses the first feature with this name and checks its parent chain first. Example: A
        /// (multiple) → B (not) → C. A query for C recurses to B and then to A, where A's true
        /// breaks out at each level, so C gives true. An unknown name gives false. Parent links
        /// must not form a cycle, or the recursion never ends.
        /// </summary>
        public bool IsMultipleInstallSetTrue(string featureName)
        {
            bool multipleinstallSetTrue = false;
            foreach (FeatureNode fnNode in feats)
            {
                if (string.Compare(featureName, fnNode.FeatureName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (fnNode.FeatureParent != null)
                    {
                        multipleinstallSetTrue = IsMultipleInstallSetTrue(fnNode.FeatureParent);
                        if (multipleinstallSetTrue)
                            break;
                    }
                    multipleinstallSetTrue = fnNode.IsMultipleInstall;
                    break;
                }

            }

            return multipleinstallSetTrue;
        }

        /// <summary>
        /// Updates direct children only. With an empty location, the children's directories stay as
        /// they are, but the MSI update below still runs with that empty location.
        /// </summary>
        public void UpdateLocationForChildFeatures(string featureName, string location)
        {
            foreach (FeatureNode fnNode in feats)
            {
                if (string.Compare(featureName, fnNode.FeatureParent, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (!string.IsNullOrEmpty(location))
                    {
                        if (!string.IsNullOrEmpty(fnNode.LocalDirectory) && !m_IsSingleMSI)
                        {
                            System.Diagnostics.Trace.WriteLine("Updating the feature " + fnNode.FeatureName + " custom local directory path with location " + location + " and local directory " + fnNode.LocalDirectory, TraceEventType.Information.ToString());
                            fnNode.CustomLocalDirectory = Path.Combine(location, fnNode.LocalDirectory);
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("Updating the feature " + fnNode.FeatureName + " custom local directory path with location " + location, TraceEventType.Information.ToString());
                            fnNode.CustomLocalDirectory = location;
                        }
                    }
                    if (fnNode.MSIProdGuid != null)
                    {
                        UpdateInstallPathToCollection(fnNode.MSIProdGuid, location);
                    }
                }
            }
        }

        /// <summary>
        /// Stops at the first MSI whose GUID matches, ignoring case. With no LocalDirectory,
        /// CustomPathDirectory becomes the location, even if it is empty. Otherwise D:\X plus Sub
        /// gives D:\X\Sub. An empty location leaves the value unchanged.
        /// </summary>
        public void UpdateInstallPathToCollection(string guid, string location)
        {
            if (m_ForInstall != null)
            {
                MsiForInstall msiNode = m_ForInstall.GetFirstMsi();
                while (msiNode != null)
                {
                    if (string.Compare(guid, msiNode.MSIProductGuid, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (string.IsNullOrEmpty(msiNode.LocalDirectory))
                        {
                            System.Diagnostics.Trace.WriteLine("Updating the MSI guid " + msiNode.MSIProductGuid + " custom local directory path " + location, TraceEventType.Information.ToString());
                            msiNode.CustomPathDirectory = location;
                        }
                        else if (!string.IsNullOrEmpty(location) && !string.IsNullOrEmpty(msiNode.LocalDirectory))
                        {
                            System.Diagnostics.Trace.WriteLine("Updating the MSI guid " + msiNode.MSIProductGuid + " custom local directory path with location " + location + " and local directory " + msiNode.LocalDirectory, TraceEventType.Information.ToString());
                            msiNode.CustomPathDirectory = Path.Combine(location, msiNode.LocalDirectory);
                        }
                        break;
                    }
                    else
                    {
                        msiNode = m_ForInstall.GetNextMsi(msiNode);
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the list from the state. For each entry, it disables the custom path if related
        /// features, or the product itself, are already installed. A missing or empty list returns
        /// early.
        /// </summary>
        public void DisableCustomPaths()
        {
            m_customfeaturelocation = props[StateConstants.CUSTOMDESTINATIONFORMDETAILS] as List<FeatureNode>;
            if (m_customfeaturelocation == null || m_customfeaturelocation.Count == 0)
                return;
            bool installedPreviosuly;
            foreach (FeatureNode fn in m_customfeaturelocation)
            {
                installedPreviosuly = CheckForPreviosulyInstalledFeatures(fn);

                if(!installedPreviosuly)
                {
                    installedPreviosuly = CheckIfMSIIsInstalled(fn);    
                }
                
                fn.IsCustomPathDisabled = installedPreviosuly;
            }
        }

        /// <summary>
        /// With a product GUID, the answer is whether Windows Installer reports that product as
        /// Default or Local. Children are checked in turn, and the first true result stops the
        /// search.
        /// </summary>
        private bool CheckIfMSIIsInstalled(FeatureNode customFeatureNode)
        {
            bool result = false;

            if (!string.IsNullOrWhiteSpace(customFeatureNode.MSIProdGuid))
            {
                result = IsProductInstalled(customFeatureNode.MSIProdGuid);
            }
            else
            {
                var childs = findChilds(customFeatureNode);
                foreach (FeatureNode node in childs)
                {
                    result = CheckIfMSIIsInstalled(node);

                    if(result)
                        break;
                }
                
            }

            return result;
        }

        /// <summary>
        /// A feature with a GUID checks its same-GUID siblings (itself included) and then its
        /// direct same-GUID children. A feature without a GUID checks all of its descendants. The
        /// first installed one ends the search.
        /// </summary>
        private bool CheckForPreviosulyInstalledFeatures(FeatureNode customFeatureNode)
        {
            bool result = false;

            if (!string.IsNullOrWhiteSpace(customFeatureNode.MSIProdGuid))
            {
                var siblings = findSiblings(customFeatureNode);
                if (siblings.Count > 0)
                {
                    foreach (FeatureNode sNode in siblings)
                    {
                        result = IsFeatureInstalledPreviously(sNode);
                        if (result)
                        {
                            break;
                        }
                    }
                }

                if (!result)
                {
                    var childs = findChilds(customFeatureNode);
                    if (childs.Count > 0)
                    {
                        foreach (FeatureNode cNode in childs)
                        {
                            result = IsFeatureInstalledPreviously(cNode);
                            if (result)
                            {
                                break;
                            }
                        }
                    }
                }

            }
            else
            {
                List<FeatureNode> childNodes = new List<FeatureNode>();
                findChildsForDummyParent(customFeatureNode, childNodes);
                
                if (childNodes.Count > 0)
                {
                    foreach (FeatureNode cNode in childNodes)
                    {
                        result = IsFeatureInstalledPreviously(cNode);
                        if (result)
                        {
                            break;
                        }
                    }
                }
                
            }

            return result;
        }

        /// <summary>
        /// Depth-first search that fills and returns the list passed in. Overriding children are
        /// included, but the search does not go below them. The comparer check stops a node from
        /// being added or searched twice, so repeated names cannot loop.
        /// </summary>
        public List<FeatureNode> findChildsForDummyParent(FeatureNode customFeatureNode, List<FeatureNode> childs)
        {
            if (customFeatureNode != null)
            {
                foreach (FeatureNode fNode in feats)
                {
                    if (!string.IsNullOrWhiteSpace(fNode.FeatureName) && !string.IsNullOrWhiteSpace(fNode.FeatureParent) &&
                        string.Compare(customFeatureNode.FeatureName, fNode.FeatureParent, StringComparison.OrdinalIgnoreCase) == 0
                        && !childs.Contains(fNode, comparer))
                    {
                        childs.Add(fNode);
                        if (!fNode.IsOverrideMultipleInstall)
                        {
                            findChildsForDummyParent(fNode, childs);
                        }

                    }
                }
            }
            return childs;
        }

        /// <summary>
        /// Returns direct children that share the parent's product GUID. It returns an empty list
        /// when the parent has no GUID.
        /// </summary>
        private List<FeatureNode> findChilds(FeatureNode customFeatureNode)
        {
            List<FeatureNode> result = new List<FeatureNode>();
            string guid = customFeatureNode.MSIProdGuid;
            foreach (FeatureNode fNode in feats)
            {
                if (!string.IsNullOrWhiteSpace(fNode.MSIProdGuid) && !string.IsNullOrWhiteSpace(guid) &&
                    string.Compare(fNode.MSIProdGuid, guid, StringComparison.OrdinalIgnoreCase) == 0 &&
                    string.Compare(fNode.FeatureParent, customFeatureNode.FeatureName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    result.Add(fNode);
                }
            }

            return result;
        }

        /// <summary>
        /// A feature without a GUID counts as installed if any of its descendants is. A feature
        /// with a GUID is checked directly.
        /// </summary>
        private bool IsFeatureInstalledPreviously(FeatureNode fNode)
        {
            bool res = false;

            if (fNode != null)
            {
                if (string.IsNullOrWhiteSpace(fNode.MSIProdGuid))
                {
                    List<FeatureNode> childs = new List<FeatureNode>();
                    childs = findChildsForDummyParent(fNode, childs);
                    foreach (FeatureNode cNode in childs)
                    {
                        if (CheckIfFeatureInstalled(cNode))
                        {
                            res = true;
                            break;
                        }
                    }

                }
                else
                {
                    res = CheckIfFeatureInstalled(fNode);
                }
            }

            return res;

        }

        /// <summary>
        /// If the feature's MSI is in the collection and its InstalledLocation is an existing
        /// directory, the feature counts as installed without any query. In every other case,
        /// Windows Installer's feature state decides.
        /// </summary>
        private bool CheckIfFeatureInstalled(FeatureNode fNode)
        {
            bool result = false;
            if(m_ForInstall.Contains(fNode.MSIProdGuid))
            {
                MsiForInstall m = m_ForInstall.GetMsiByGuid(fNode.MSIProdGuid);
                if(string.IsNullOrWhiteSpace(m.InstalledLocation))
                {
                    result = IsFeatureInstalled(fNode);
                }
                else if(Directory.Exists(m.InstalledLocation))
                {
                    result = true;
                }
                else
                {
                    result = IsFeatureInstalled(fNode);
                }
            }
            else
            {
                result = IsFeatureInstalled(fNode);
            }

            return result;
        }

        /// <summary>
        /// Only the Default and Local states count as installed; every other returned state gives
        /// false.
        /// </summary>
        static private bool IsFeatureInstalled(FeatureNode fNode)
        {
            bool result = false;
            var featureState = WW.MSI.Installer.QueryFeatureState(fNode.MSIProdGuid, fNode.FeatureName);
            if (featureState == InstallState.Default || featureState == InstallState.Local)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Same rule as IsFeatureInstalled, applied to the product's state.
        /// </summary>
        public bool IsProductInstalled(string prodGuid)
        {
            bool result = false;
            var productState = WW.MSI.Installer.QueryProductState(prodGuid);
            if (productState == InstallState.Default || productState == InstallState.Local)
            {
                result = true;
            }

            return result;

        }




        /// <summary>
        /// Matches the GUID key and the feature name, both ignoring case. A null map or a blank
        /// GUID gives false.
        /// </summary>
        private bool IsFeatureAddedNewly(FeatureNode fn)
        {
            bool result = false;
            if (FeaturesAddedPerMsi != null)
            {
                foreach (string msiGuid in FeaturesAddedPerMsi.Keys)
                {
                    if (!string.IsNullOrWhiteSpace(fn.MSIProdGuid) && string.Compare(fn.MSIProdGuid, msiGuid, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        ArrayList list = FeaturesAddedPerMsi[msiGuid];
                        if (list != null && list.Count > 0)
                        {
                            foreach (string strFName in list)
                            {
                                if (string.Compare(fn.FeatureName, strFName, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    result = true;
                                    return result;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The result includes the node itself. A blank parent gives an empty list. A blank GUID
        /// takes every feature under the same parent; otherwise only features with the same GUID
        /// are taken.
        /// </summary>
        private List<FeatureNode> findSiblings(FeatureNode customFeatureNode)
        {
            List<FeatureNode> result = new List<FeatureNode>();
            string parentName = customFeatureNode.FeatureParent;
            string guid = customFeatureNode.MSIProdGuid;
            foreach (FeatureNode fNode in feats)
            {
                if (!string.IsNullOrWhiteSpace(fNode.FeatureParent) && !string.IsNullOrWhiteSpace(parentName) &&
                    string.Compare(fNode.FeatureParent, parentName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (string.IsNullOrWhiteSpace(guid))
                    {
                        result.Add(fNode);
                    }
                    else if (!string.IsNullOrWhiteSpace(fNode.MSIProdGuid) && string.Compare(guid, fNode.MSIProdGuid, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        result.Add(fNode);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first feature whose name matches the child's FeatureParent, ignoring case,
        /// or null if there is none.
        /// </summary>
        private FeatureNode FindParent(FeatureNode Childnode)
        {
            FeatureNode fnNode = null;
            foreach (FeatureNode featureNode in feats)
            {
                if (string.Compare(featureNode.FeatureName, Childnode.FeatureParent, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    fnNode = featureNode;
                    break;
                }
            }

            return fnNode;
        }
    }
}
