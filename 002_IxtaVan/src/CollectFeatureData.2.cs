/*
 * Gathers per-feature disk costs for every MSI in the shared state and merges them, with feature
 * titles, comments and required flags, into the feature node collection.
 * StartCollectingMsiFeatureData either loads sizes from a cache file (when modifying) or starts
 * one asynchronous costing call per MSI; EndCollectingMsiFeatureData must follow, waiting on those
 * calls through NeedToWait and GetFeatureCostList. On a plain install the sizes are then written
 * to the cache under CommonProgramFiles, and on install or upgrade the feature details go to an
 * XML file that a later modify reads back. Once End sets ListMsis.CostingComplete, both methods
 * return false without doing anything.
 */
namespace IxtaVan
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Security;
    using System.Xml.Serialization;
    using WW.MSI;
    using System.Diagnostics;


    /// <summary>
    /// Collect feature costs, and also get package names for known packages
    /// </summary>
    [Serializable]
    public class CollectFeatureData
    {
        /// <summary>
        /// Set true by StartCollectingMsiFeatureData and cleared by EndCollectingMsiFeatureData
        /// after it has waited on the pending calls.
        /// </summary>
        public bool NeedToWait;
        private MsiCollection ListMsis;
        private FeatureCollection Feats;
        private Hashtable Props;
        /// <summary>
        /// Only the file name; the constructor joins it to the INSTALLINFODIR state value to form
        /// XMLLocation.
        /// </summary>
        private String SerializeXML = "msiToSerialize.xml";
        /// <summary>
        /// Holds one entry per MSI whose costing call was started, so End can call EndInvoke on
        /// each; it stays empty when cached sizes were used.
        /// </summary>
        private List<Async_SetFeatureCosts> GetFeatureCostList = new List<Async_SetFeatureCosts>();
        private String XMLLocation;

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectFeatureData"/> class. 
        /// </summary>
        /// <param name="_state">The state from which inforomation can be obtained</param>
        public CollectFeatureData(Hashtable _state)
        {
            Props = _state;
            Feats = Props[StateConstants.LISTFEATURENODES] as FeatureCollection;
            ListMsis = Props[StateConstants.LISTMSIS] as MsiCollection;
            XMLLocation = Props[StateConstants.INSTALLINFODIR] as String;
            // The path is fixed here, so SerializeToXML and DeserializeFromXML always use
            // INSTALLINFODIR\msiToSerialize.xml; Path.Combine throws if the state holds no string
            // for INSTALLINFODIR.
            XMLLocation = Path.Combine(XMLLocation, SerializeXML);
        }

        /// <summary>
        /// Builds CommonProgramFiles\InstallInfoDir\&lt;main product guid&gt;\CachedData.txt, the
        /// same path CacheFeatureSizes writes, creating the directories even when only reading, and
        /// returns null when the file is absent.
        /// </summary>
        private FeatureSizeCollection GetCachedMsiSizes()
        {
            String LocApplData = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            String LocalInstallInfoDir = Path.Combine(LocApplData, ReportErrors.InstallInfoDir);
            Directory.CreateDirectory(LocalInstallInfoDir);
            String LocalMainProductGuidDir = Path.Combine(LocalInstallInfoDir, (String)Props[StateConstants.MAINPRODUCTGUID]);
            Directory.CreateDirectory(LocalMainProductGuidDir);
            String f = "CachedData.txt";
            String fUNLF = Path.Combine(LocalMainProductGuidDir, f);
            if (!File.Exists(fUNLF))
            {
                Trace.WriteLine(@"Cached MSI features sizes not available at " + fUNLF, TraceEventType.Warning.ToString());
                return null;
            }

            FeatureSizeCollection MyFeatureCost;
            MyFeatureCost = FeatureSizeCollection.GetSizes(fUNLF);
            return MyFeatureCost;
        }

        /// <summary>
        /// Iterate through cached fc values, setting in required MSI feature node
        /// </summary>
        /// <param name="fx">The fx<see cref="FeatureSizeCollection"/></param>
        private void SetFeatureSizesFromCached(FeatureSizeCollection fx)
        {
            foreach (OneFeatureSize OFS in fx.AllSizes)
            {
                // Cached entries whose product guid matches no MSI in ListMsis are skipped.
                MsiForInstall Msit = ListMsis.GetMsiByGuid(OFS.ProductGuid);
                if (Msit != null)
                {
                    // FeatureCosts is a Hashtable, so Add throws on a feature name already
                    // present; the exception reaches the catch in StartCollectingMsiFeatureData,
                    // which then returns true with no costing calls started.
                    Msit.FeatureCosts.Add(OFS.FeatureName, OFS.FeatureSize);
                    Trace.WriteLine(@"Feature " + OFS.FeatureName + @" has cached size " + OFS.FeatureSize, TraceEventType.Information.ToString());
                }
            }
        }

        /// <summary>
        /// start up the async costing call
        /// </summary>
        /// <param name="MainGuid">The MainGuid<see cref="string"/></param>
        /// <returns>The <see cref="bool"/></returns>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public bool StartCollectingMsiFeatureData(String MainGuid)
        {
            // Returns false when costing already ran, so no calls are started and NeedToWait is
            // left unchanged.
            if (ListMsis.CostingComplete)
            {
                return false;
            }

            var bDoingModify = false;
            try
            {
                if (Helper.DoingModify(Props))
                {
                    // When the cache file exists on a modify, the sizes come from it and no
                    // asynchronous costing runs at all.
                    FeatureSizeCollection Fx = GetCachedMsiSizes();
                    if (Fx != null)
                    {
                        SetFeatureSizesFromCached(Fx);
                        NeedToWait = true;
                        return true;
                    }
                    Trace.WriteLine(@"collecting cached MSI  names..", TraceEventType.Information.ToString());
                    // With no cache, each MSI's PathTo is pointed at its locally cached package; a
                    // nonzero return code is logged and leaves PathTo as it was.
                    MsiForInstall m = ListMsis.GetFirstMsi();
                    while (m != null)
                    {
                        var iRetval = 0;
                        String sPkg = WW.MSI.Installer.GetProductInfo(m.MSIProductGuid, WW.MSI.Installer.INSTALLPROPERTY_LOCALPACKAGE, ref iRetval);
                        if (iRetval != 0)
                        {
                            Trace.WriteLine("Error " + iRetval + " getting cached package for " + m.MSIProductGuid,
                            TraceEventType.Information.ToString());
                        }
                        if (iRetval == 0)
                        {
                            m.PathTo = sPkg;
                        }

                        m = ListMsis.GetNextMsi(m);
                    }
                }

                Trace.WriteLine(@"Collecting feature data", TraceEventType.Information.ToString());
                MsiForInstall Msi = ListMsis.GetFirstMsi();
                while (Msi != null)
                {
                    // Each delegate wraps that MSI's SetRequiredFeaturesAndCosts; BeginInvoke
                    // below runs it on a thread-pool thread, so the MSIs are costed concurrently
                    // while this method returns.
                    var NewSFC = new Async_SetFeatureCosts(new Async_SetFeatureCosts.DelSetFeaturesAndCosts(Msi.SetRequiredFeaturesAndCosts));
                    Trace.WriteLine("Starting call for feature data for " + Msi.MSIProductGuid, TraceEventType.Information.ToString());
                    // Once set, bDoingModify stays true for the rest of the loop; the flag is
                    // passed as the single argument of each call.
                    if (Helper.DoingModify(Props))
                    {
                        bDoingModify = true;
                    }

                    NewSFC.iarsfc = NewSFC.SetFC.BeginInvoke(bDoingModify, null, null);
                    // The call is recorded only after BeginInvoke succeeds, so End waits only on
                    // calls that were actually started.
                    GetFeatureCostList.Add(NewSFC);
                    Msi = ListMsis.GetNextMsi(Msi);
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged; calls started before the failure stay in
                // GetFeatureCostList and are still awaited, and the method still returns true.
                Trace.WriteLine(@" Stack trace is " + ex.StackTrace, TraceEventType.Warning.ToString());
            }

            NeedToWait = true;
            return true;
        }

        /// <summary>
        /// Method to save %CommonProgramFiles%\InstallInfoDir\MainProductGuid\CachedData.txt
        /// </summary>
        public void CacheFeatureSizes()
        {
            // Same directory chain as GetCachedMsiSizes, so a later modify finds the file this
            // method writes.
            String LocApplData = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            String LocalInstallInfoDir = Path.Combine(LocApplData, ReportErrors.InstallInfoDir);
            Directory.CreateDirectory(LocalInstallInfoDir);
            String LocalMainProductGuidDir = Path.Combine(LocalInstallInfoDir, (String)Props[StateConstants.MAINPRODUCTGUID]);
            Directory.CreateDirectory(LocalMainProductGuidDir);
            String f = "CachedData.txt";
            String fUNLF = Path.Combine(LocalMainProductGuidDir, f);
            var fs = new FeatureSizeCollection();
            foreach (MsiForInstall msit in ListMsis)
            {
                Hashtable ht = msit.FeatureCosts;
                foreach (DictionaryEntry de in ht)
                {
                    String Feata = de.Key.ToString();
                    // The unboxing cast needs each cost stored as Int64; any other type throws
                    // InvalidCastException, which End catches and logs.
                    Int64 cost = (Int64)de.Value;
                    fs.AddFeatureSize(msit.MSIProductGuid, Feata, cost);
                }
            }

            FeatureSizeCollection.SerializeData(fs, fUNLF);
            Trace.WriteLine(@"Feature sizes cached", TraceEventType.Information.ToString());
        }

        /// <summary>
        /// wait for async call, then return results 
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        public bool EndCollectingMsiFeatureData()
        {
            if (ListMsis.CostingComplete)
            {
                return false;
            }

            // Re-reads the collection from the state so a replacement stored since construction is
            // the one updated and stored back.
            Feats = Props[StateConstants.LISTFEATURENODES] as FeatureCollection;
            if (NeedToWait)
            {
                Trace.WriteLine(@"Waiting for cost calls to finish", TraceEventType.Information.ToString());
                foreach (Async_SetFeatureCosts SFC in GetFeatureCostList)
                {
                    try
                    {
                        // EndInvoke blocks until that call finishes and rethrows its exception;
                        // catching per call keeps one failure from stopping the wait on the rest.
                        SFC.SetFC.EndInvoke(SFC.iarsfc);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(@"Wait error " + ex.Message + @" " + ex.StackTrace, TraceEventType.Information.ToString());
                    }
                }

                Trace.WriteLine(@"Cost calls finished " + DateTime.Now.ToString(@"HH:mm:ss"), TraceEventType.Information.ToString());
                NeedToWait = false;
            }

            // Sizes are cached only when neither modifying nor uninstalling; a failure while
            // writing is logged and does not stop the merge below.
            if (Helper.DoingModify(Props))
            {
                Trace.WriteLine(@"Doing modify - feature sizes do not need to be cached", TraceEventType.Information.ToString());
            }
            else
            if (Helper.DoingUnInstall(Props))
            {
                Trace.WriteLine(@"Doing uninstall - feature sizes do not need to be cached", TraceEventType.Information.ToString());
            }
            else
            {
                try
                {
                    CacheFeatureSizes();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(@"CFS Exception - " + ex.Message + @" Stack trace is " + ex.StackTrace, TraceEventType.Warning.ToString());
                }
            }

            var LOFfiltered = new List<MsiToSerialize>();
            foreach (MsiForInstall m in ListMsis)
            {
                // Every feature the MSI lists for local install gets the MsiRequiredForInstall
                // state; a feature with no node gets a new hidden node keyed by name and product
                // guid.
                String[] FeatureNameList = m.GetAddLocal();
                if (FeatureNameList != null)
                {
                    foreach (String a1 in FeatureNameList)
                    {
                        FeatureNode ExistingFeature = Feats[a1, m.MSIProductGuid];
                        if (ExistingFeature == null)
                        {
                            var NewFN = new FeatureNode(a1, null, null, m.MSIProductGuid, null, null, false, false, null);
                            NewFN.AddFeatureState(FeatureNode.FeatureStates.MsiRequiredForInstall);
                            NewFN.AddFeatureState(FeatureNode.FeatureStates.HiddenInUI);
                            Feats.AddFeature(NewFN);
                        }
                        else
                        {
                            ExistingFeature.AddFeatureState(FeatureNode.FeatureStates.MsiRequiredForInstall);
                        }
                    }
                }

                // On install or upgrade, one record per feature is built for the XML file.
                // Example: AllFeatures {A, B} with AddLocal {B} gives A not required and B
                // required, each carrying its title, comment and cost (cost left at its default
                // when FeatureCosts has no entry).
                if (Helper.DoingInstall(Props) || Helper.DoingUpgrade(Props))
                {
                    List<String> LOFs = m.AllFeatures;
                    String[] Required = m.GetAddLocal();
                    foreach (String s in LOFs)
                    {
                        var nx = new MsiToSerialize();
                        nx.MSIGuid = m.MSIProductGuid;
                        nx.MSIFeatureName = s;
                        nx.MSIFeatureRequired = false;
                        if (Required != null)
                        {
                            foreach (String s1 in Required)
                            {
                                if (s1 == s)
                                {
                                    nx.MSIFeatureRequired = true;
                                }
                            }
                        }

                        nx.MSIFeatureTitle = m.GetTitleOfFeature(s);
                        nx.MSIFeatureComment = m.GetCommentForFeature(s);
                        Object fCost = m.FeatureCosts[s];
                        if (fCost != null)
                        {
                            nx.MSIFeatureCost = (Int64)fCost;
                        }

                        LOFfiltered.Add(nx);
                    }
                }
            }

            // An empty list writes nothing, so any earlier XML file stays as it was.
            SerializeToXML(LOFfiltered);
            // When not modifying, nodes tied to an MSI take their comment, their title (only when
            // non-empty) and their cost from it; nodes without a product guid just get their name
            // as the title when it is empty.
            foreach (FeatureNode f in Feats)
            {
                String MSIProdGuid = f.MSIProdGuid;
                MsiForInstall Msi = null;
                if (MSIProdGuid != null)
                {
                    if (!Helper.DoingModify(Props))
                    {
                        Msi = ListMsis.GetMsiByGuid(MSIProdGuid);
                        if (Msi != null)
                        {
                            f.FeatureComment = Msi.GetCommentForFeature(f.FeatureName);
                            String sTitle = Msi.GetTitleOfFeature(f.FeatureName);
                            if (!string.IsNullOrEmpty(sTitle))
                            {
                                f.FeatureTitle = sTitle;
                            }

                            Int64 iCost = 0;
                            Hashtable ht = Msi.FeatureCosts;
                            if (ht.ContainsKey(f.FeatureName))
                            {
                                Object o = ht[f.FeatureName];
                                iCost = (Int64)o;
                                f.Cost = iCost;
                            }

                            // Follow-on features are looked up through the single-string indexer,
                            // which splits the value at '.' into feature name and product guid,
                            // and each one found is marked RequiredByAnotherFeature.
                            if (f.InstallFeaturesThatFollowThisOne.Count > 0)
                            {
                                foreach (String sVal in f.InstallFeaturesThatFollowThisOne.Values)
                                {
                                    FeatureNode fn = Feats[sVal];
                                    if (fn != null)
                                    {
                                        fn.AddFeatureState(FeatureNode.FeatureStates.RequiredByAnotherFeature);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(f.FeatureTitle))
                    {
                        f.FeatureTitle = f.FeatureName;
                    }
                }
            }

            // On a modify the costs, titles and comments saved during install are applied from the
            // XML file instead of from the MSIs, since the merge above skipped them.
            if (Helper.DoingModify(Props))
            {
                List<MsiToSerialize> lmts = DeserializeFromXML();
                if (lmts != null && lmts.Count > 0)
                {
                    foreach (MsiToSerialize mts in lmts)
                    {
                        // This lookup matches the dictionary key exactly, while the loop below
                        // compares the product guid ignoring case, so a node whose guid differs
                        // only in case is reached there.
                        FeatureNode ExistingFN = Feats[mts.MSIFeatureName, mts.MSIGuid];
                        // A required feature with no node gets a hidden one. Every other entry,
                        // including non-required entries with no node, goes to the loop below.
                        // That loop matches by feature name and product guid.
                        if (ExistingFN == null && mts.MSIFeatureRequired)
                        {
                            var NewFN = new FeatureNode(mts.MSIFeatureName, null, null, mts.MSIGuid, null, null, false, false, null);
                            NewFN.AddFeatureState(FeatureNode.FeatureStates.MsiRequiredForInstall);
                            NewFN.AddFeatureState(FeatureNode.FeatureStates.HiddenInUI);
                            Feats.AddFeature(NewFN);
                        }
                        else
                        {
                            // For each record this walks every node; the follow-on marking below
                            // runs for every node with a product guid, not just the matching one.
                            foreach (FeatureNode f in Feats)
                            {
                                if (f.MSIProdGuid != null)
                                {
                                    if (f.FeatureName == mts.MSIFeatureName && string.Equals(f.MSIProdGuid, mts.MSIGuid, StringComparison.OrdinalIgnoreCase))
                                    {
                                        f.FeatureComment = mts.MSIFeatureComment;
                                        f.FeatureTitle = mts.MSIFeatureTitle;
                                        f.Cost = mts.MSIFeatureCost;
                                        if (mts.MSIFeatureRequired)
                                        {
                                            f.AddFeatureState(FeatureNode.FeatureStates.MsiRequiredForInstall);
                                        }
                                    }

                                    if (f.InstallFeaturesThatFollowThisOne.Count > 0)
                                    {
                                        foreach (String sVal in f.InstallFeaturesThatFollowThisOne.Values)
                                        {
                                            FeatureNode fn = Feats[sVal];
                                            if (fn != null)
                                            {
                                                fn.AddFeatureState(FeatureNode.FeatureStates.RequiredByAnotherFeature);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Stores the updated collection back so later readers of the state see the merged
            // nodes.
            Props[StateConstants.LISTFEATURENODES] = Feats;

            // Marks costing done so any later Start or End returns false at once.
            ListMsis.CostingComplete = true;
            NeedToWait = false;
            return true;
        }

        /// <summary>
        /// The SerializeToXML
        /// </summary>
        /// <param name="msiToSerialize">The msiToSerialize<see cref="List{MsiToSerialize}"/></param>
        public void SerializeToXML(List<MsiToSerialize> msiToSerialize)
        {
            // Returns without touching the file when there is nothing to write.
            if (msiToSerialize.Count == 0)
            {
                return;
            }

            var ser = new XmlSerializer(typeof(List<MsiToSerialize>));
            // StreamWriter replaces any existing file at XMLLocation.
            using (TextWriter tw = new StreamWriter(XMLLocation))
            {
                ser.Serialize(tw, msiToSerialize);
                tw.Close();
            }
        }

        /// <summary>
        /// The DeserializeFromXML
        /// </summary>
        /// <returns>The <see cref="List{MsiToSerialize}"/></returns>
        public List<MsiToSerialize> DeserializeFromXML()
        {
            var ser = new XmlSerializer(typeof(List<MsiToSerialize>));
            // Returns null when no file was written; the caller in EndCollectingMsiFeatureData
            // checks for null and an empty list.
            if (!File.Exists(XMLLocation))
            {
                return null;
            }

            using (TextReader tr = new StreamReader(XMLLocation))
            {
                var mts = (List<MsiToSerialize>)ser.Deserialize(tr);
                tr.Close();
                return mts;
            }
        }
    }
}
