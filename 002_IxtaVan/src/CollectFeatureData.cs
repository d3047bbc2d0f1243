/*
 * Gathers MSI feature costs and feature details in two phases that callers must pair.
 * StartCollectingMsiFeatureData starts one asynchronous costing call per MSI in ListMsis; when
 * modifying, it first seeds costs from a cached size file and looks up cached package paths.
 * EndCollectingMsiFeatureData waits on those calls, then merges costs, titles, comments and
 * required-state flags into the FeatureCollection in the shared state. On install or upgrade it
 * writes CachedData.txt and msiToSerialize.xml, and on modify it reads that XML back.
 * StartCopyingFiles and EndCopyingFiles run the component file copy the same way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;


using System.Xml.Serialization;

using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;

using System.Runtime.InteropServices;
using System.Windows;

using System.Security;
using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;




namespace IxtaVan
{
  [DataContractAttribute]
  public class CollectFeatureData
  {
    /// <summary>
    /// Shared installer state: the constructor reads the feature list, MSI list and info directory
    /// from it, and EndCollectingMsiFeatureData writes the feature list back into it.
    /// </summary>
    Hashtable Props;
    MsiCollection ListMsis;
    FeatureCollection Feats;
    String XMLLocation;
    /// <summary>
    /// One entry per costing call started by StartCollectingMsiFeatureData;
    /// EndCollectingMsiFeatureData blocks on each through EndInvoke. The list is never cleared.
    /// </summary>
    readonly List<Async_SetFeatureCosts> GetFeatureCostList = new List<Async_SetFeatureCosts>();
    readonly List<Async_SetFeatureCosts> GetCopiedFile = new List<Async_SetFeatureCosts>();
    readonly string SerializeXML = "msiToSerialize.xml";
    /// <summary>
    /// Tells EndCollectingMsiFeatureData to block on the recorded calls; it is cleared once that
    /// wait finishes.
    /// </summary>
    public bool NeedToWait;
    public bool NeedToWaitTocopyFiles;

    /// <summary>
    /// INSTALLINFODIR must be a string in the state, since Path.Combine throws on null; the XML
    /// path becomes that directory plus msiToSerialize.xml.
    /// </summary>
    public CollectFeatureData(Hashtable _state)
    {
      Props = _state;
      Feats = Props[StateConstants.LISTFEATURENODES] as FeatureCollection;
      ListMsis = Props[StateConstants.LISTMSIS] as MsiCollection;
      XMLLocation = Props[StateConstants.INSTALLINFODIR] as String;
      XMLLocation = Path.Combine(XMLLocation, SerializeXML);
    }


    /// <summary>
    /// Builds CommonProgramFiles\InstallInfoDir\&lt;main product guid&gt;\CachedData.txt, the same
    /// path CacheFeatureSizes writes. It creates the directories even when only reading, and
    /// returns null when the file is absent.
    /// </summary>
    private FeatureSizeCollection GetCachedMsiSizes()
    {
      string installInfoBase = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), ReportErrors.InstallInfoDir);
      Directory.CreateDirectory(installInfoBase);
      string installInfoDir = Path.Combine(installInfoBase, (string)Props[StateConstants.MAINPRODUCTGUID]);
      Directory.CreateDirectory(installInfoDir);
      string fImOnTheList = "CachedData.txt";
      string fileNameOfSerializedCachedData = Path.Combine(installInfoDir, fImOnTheList);
      if (!File.Exists(fileNameOfSerializedCachedData))
      {
        Trace.WriteLine("Cached MSI features sizes not available at " + fileNameOfSerializedCachedData, TraceEventType.Warning.ToString());
        return null;
      }
      return FeatureSizeCollection.GetSizes(fileNameOfSerializedCachedData);
    }

    /// <summary>
    /// Cached entries whose product guid matches no MSI in ListMsis are skipped. FeatureCosts is a
    /// Hashtable, so Add throws if that feature already has a cost; the caller's catch then stops
    /// further work.
    /// </summary>
    private void SetFeatureSizesFromCached(FeatureSizeCollection fx)
    {
      foreach (OneFeatureSize ofs in fx.AllSizes)
      {
        MsiForInstall msiFi = ListMsis.GetMsiByGuid(ofs.ProductGuid);
        if (msiFi != null)
        {
          msiFi.FeatureCosts.Add(ofs.FeatureName, ofs.FeatureSize);
          Trace.WriteLine("Feature "+ofs.FeatureName+" has cached size "+ofs.FeatureSize.ToString(), TraceEventType.Information.ToString());
        }
      }
    }




    [SecuritySafeCritical]
    [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
    public bool StartCollectingMsiFeatureData()
    {
      if (ListMsis.CostingComplete)
      {
        return false;
      }
      bool doingModify = false;
      bool ReadMSIInMaintMode = false;
      try
      {

        if (Helper.DoingModify(Props) == true)
        {
          ArpEntries arpEntries = new ArpEntries(Props);
          String strGuid = Props[StateConstants.MAINPRODUCTGUID] as string;
          string ReadMSIInMaintModeDetails = arpEntries.GetReadMSIInMaintModeDetails(strGuid);
          // The ARP value must equal "true" exactly, since the comparison is case-sensitive;
          // "True" leaves maintenance-mode reading off.
          if (!string.IsNullOrEmpty(ReadMSIInMaintModeDetails) && string.Compare(ReadMSIInMaintModeDetails, "true", StringComparison.InvariantCulture) == 0)
          {
            ReadMSIInMaintMode = true;
          }
          //fastest way to get cost data is to look for cached msi data, this saves quite a good time when products are big, especially on speedy
          //drives.
          FeatureSizeCollection fsc = GetCachedMsiSizes();
          if (fsc != null)
          {
            SetFeatureSizesFromCached(fsc);
            // Set before the early return so EndCollectingMsiFeatureData still runs its wait step,
            // even though nothing may be pending.
            NeedToWait = true; 
            if (!ReadMSIInMaintMode)
            {
              Trace.WriteLine("No Registry entry found to read MSI in maintenance mode.So, returning back with out reading MIS's ", TraceEventType.Information.ToString());
              return true;
            }
            else
            {
              Trace.WriteLine("Found Registry entry to read MSI in maintenance mode so continuing reading MIS's ", TraceEventType.Information.ToString());
            } 
          }
          Trace.WriteLine("collecting cached MSI  names..", TraceEventType.Information.ToString());
          // Asks the installer for each product's locally cached package. On a nonzero error code
          // it logs and leaves PathTo as it was.
          MsiForInstall msiFI = ListMsis.GetFirstMsi();
          while (msiFI != null)
          {
            int errorCode = 0;

            string buffer=QUAVIRA.MSI.Installer.GetProductInfo(msiFI.MSIProductGuid, QUAVIRA.MSI.Installer.INSTALLPROPERTY_LOCALPACKAGE, ref errorCode);
            if (errorCode != 0)
            {
              Trace.WriteLine("Error " + errorCode + " getting cached package for " + msiFI.MSIProductGuid, TraceEventType.Information.ToString());
            }
            else
            {
              msiFI.PathTo = buffer;
            }
            msiFI = ListMsis.GetNextMsi(msiFI);
          }
        }


        //Now put collecting feature sizes onto a thread and record the resulting IAsyncResult object;
        MsiForInstall msi;
        Trace.WriteLine("Collecting feature data", TraceEventType.Information.ToString());

        msi = ListMsis.GetFirstMsi();
        while (msi != null)
        {
          Async_SetFeatureCosts af;
          // Wraps the MSI's SetRequiredFeaturesAndCosts; BeginInvoke runs it on a thread-pool
          // thread with the modify flag, and the IAsyncResult is kept for EndInvoke.
          af = new Async_SetFeatureCosts(msi.SetRequiredFeaturesAndCosts);
          Trace.WriteLine("Starting call for feature data for " + msi.MSIProductGuid, TraceEventType.Information.ToString());
          // Once set, doingModify stays true, so every MSI gets the same value.
          if (Helper.DoingModify(Props) == true)
            doingModify = true;

          af.iarsfc = af.SetFC.BeginInvoke(doingModify, null, null);
          GetFeatureCostList.Add(af);
          msi = ListMsis.GetNextMsi(msi);
        }
      }
      catch (Exception exc)
      {
        // An exception here stops any further calls from starting. Calls already started stay in
        // the list and are still awaited by the End method.
        Trace.WriteLine(" Stack trace is " + exc.StackTrace, TraceEventType.Warning.ToString());
      }
      NeedToWait = true;
      return true;
    }

    /// <summary>
    /// Runs CopyFiles asynchronously; its bool argument is not read by CopyFiles.
    /// </summary>
    public void StartCopyingFiles()
    {
      try
      {
        Async_SetFeatureCosts af;
        af = new Async_SetFeatureCosts(CopyFiles);
        af.iarsfc = af.SetFC.BeginInvoke(false, null, null);
        GetCopiedFile.Add(af);
      }
      catch (Exception exc)
      {
        Trace.WriteLine(" Stack trace is " + exc.StackTrace, TraceEventType.Warning.ToString());
      }
      NeedToWaitTocopyFiles = true;
    }

    /// <summary>
    /// Copies only when a component file list exists and this is an install, or when this is an
    /// upgrade. Each entry gets a fresh ArpFileCopyList that reads the entry's value, builds paths,
    /// stores itself under COPYFILES and copies. The lowercased key is used only for tracing.
    /// </summary>
    void CopyFiles(bool modify)
    {
      ArpFileCopyList arpList = null;
      if ((Props[StateConstants.COMPONENTARPENTRYFILESTOCOPY] != null && Helper.DoingInstall(Props)) || Helper.DoingUpgrade(Props))
      {
        SortedList<string, string> sortedList = Props[StateConstants.COMPONENTARPENTRYFILESTOCOPY] as SortedList<string, string>;
        // An empty list returns here without clearing NeedToWaitTocopyFiles.
        if (sortedList.Count <= 0)
          return;
        foreach (KeyValuePair<string, string> keyValuePair in sortedList)
        {
          string key = keyValuePair.Key.ToLower();
          arpList = new ArpFileCopyList(Props);
          Trace.WriteLine(string.Format("Copying ARP Files for component Guid {0}", (object)key), TraceEventType.Information.ToString());
          Hashtable componentArpFilesInfo = arpList.GetComponentARPFilesInfo(keyValuePair.Value.ToString());
          arpList.BuildPathList(componentArpFilesInfo);
          componentArpFilesInfo[StateConstants.COPYFILES] = arpList;
          arpList.CopyFiles(componentArpFilesInfo);
        }
      }
      // Clearing the flag once the copy is done means EndCopyingFiles skips its wait if it runs
      // after this point.
      NeedToWaitTocopyFiles = false;
    }

    /// <summary>
    /// Blocks on each recorded copy call. An exception from CopyFiles resurfaces at EndInvoke and
    /// is only logged. Always returns true and leaves the flag false.
    /// </summary>
    public bool EndCopyingFiles()
    {
      if (NeedToWaitTocopyFiles == true)
      {
        Trace.WriteLine("Waiting for copying to finish", System.Diagnostics.TraceEventType.Information.ToString());
        foreach (Async_SetFeatureCosts af in GetCopiedFile)
        {
          try
          {
            af.SetFC.EndInvoke(af.iarsfc);
          }
          catch (Exception exc)
          {
            Trace.WriteLine("Wait error " + exc.Message + " " + exc.StackTrace, TraceEventType.Information.ToString());
          }
        }
        Trace.WriteLine("Copying files finished " + DateTime.Now.ToString("HH:mm:ss"), TraceEventType.Information.ToString());
        NeedToWaitTocopyFiles = false;
      }
      NeedToWaitTocopyFiles = false;
      return true;
    }


    /// <summary>
    /// Flattens every MSI's FeatureCosts into (product guid, feature name, size) entries and writes
    /// them to the same CachedData.txt that GetCachedMsiSizes reads. A cost value that is not a
    /// boxed long throws InvalidCastException, which the caller catches.
    /// </summary>
    void CacheFeatureSizes()
    {
      string installInfoBase = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), ReportErrors.InstallInfoDir);
      Directory.CreateDirectory(installInfoBase);
      string installInfoDir = Path.Combine(installInfoBase, (string)Props[StateConstants.MAINPRODUCTGUID]);
      Directory.CreateDirectory(installInfoDir);

      string fImOnTheList = "CachedData.txt";
      string fileNameOfSerializedCachedData = Path.Combine(installInfoDir, fImOnTheList);

      FeatureSizeCollection fx = new FeatureSizeCollection();
      foreach (MsiForInstall msiFi in ListMsis)
      {
        foreach (DictionaryEntry de in msiFi.FeatureCosts)
        {
          string strFeatureName = de.Key.ToString();
          long lValue = (long)de.Value;
          fx.AddFeatureSize(msiFi.MSIProductGuid, strFeatureName, lValue);
        }
      }
      FeatureSizeCollection.SerializeData(fx, fileNameOfSerializedCachedData);
      Trace.WriteLine("Feature sizes cached", TraceEventType.Information.ToString());
    }


    /// <summary>
    /// Returns false if costing is already complete. Otherwise it waits, caches sizes, marks
    /// required features, writes the XML, fills in titles and costs (except on modify), restores
    /// saved data on modify, and then sets CostingComplete, so a second call returns false.
    /// </summary>
    public bool EndCollectingMsiFeatureData()
    {
      if (ListMsis.CostingComplete)
      {
        return false;
      }

      // Get the result.
      Feats = Props[StateConstants.LISTFEATURENODES] as FeatureCollection;

      if (NeedToWait)
      {
        Trace.WriteLine("Waiting for cost calls to finish", System.Diagnostics.TraceEventType.Information.ToString());
        foreach (Async_SetFeatureCosts af in GetFeatureCostList)
        {
          try
          {
            // EndInvoke blocks until that MSI's costing ends and rethrows its exception. Logging
            // the exception lets the wait continue for the remaining MSIs.
            af.SetFC.EndInvoke(af.iarsfc);
          }
          catch (Exception exc)
          {
            Trace.WriteLine("Wait error " + exc.Message + " " + exc.StackTrace, System.Diagnostics.TraceEventType.Information.ToString());
          }
        }
        Trace.WriteLine("Cost calls finished " + DateTime.Now.ToString("HH:mm:ss"), System.Diagnostics.TraceEventType.Information.ToString());
        NeedToWait = false;
      }

      // Sizes are cached only on paths other than modify and uninstall; a later modify reads them
      // back through GetCachedMsiSizes.
      if (Helper.DoingModify(Props) == true)
      {
        Trace.WriteLine("Doing modify - feature sizes do not need to be cached",TraceEventType.Information.ToString());
      }
      else if (Helper.DoingUnInstall(Props) == true)
      {
        Trace.WriteLine("Doing uninstall - feature sizes do not need to be cached", TraceEventType.Information.ToString());
      }
      else
      {
        try
        {
          CacheFeatureSizes();
        }
        catch (Exception exx)
        {
          Trace.WriteLine("CFS Exception - " + exx.Message + " Stack trace is " + exx.StackTrace, TraceEventType.Warning.ToString());
        }
      }


      List<MsiToSerialize> msiInfo = new List<MsiToSerialize>();

      foreach (MsiForInstall msiInFiList in ListMsis)
      {
        // Each feature returned by GetAddLocal is marked MsiRequiredForInstall. One missing from
        // Feats is added as a hidden node, so it is installed without showing in the UI.
        string[] strFeatureNames = msiInFiList.GetAddLocal();
          if (strFeatureNames != null)
          {
            foreach (String s in strFeatureNames)
            {
              FeatureNode fd = Feats[s, msiInFiList.MSIProductGuid];
              if (fd == null)
              {
                //need to copy some things from the feature node of the same prod guid...
                FeatureNode ff = new FeatureNode(s, null, null, msiInFiList.MSIProductGuid, null, null, false, false, true, null, false);
                ff.AddFeatureState(FeatureNode.FeatureStates.MsiRequiredForInstall);
                ff.AddFeatureState(FeatureNode.FeatureStates.HiddenInUI);
                Feats.AddFeature(ff);
              }
              else
              {
                fd.AddFeatureState(FeatureNode.FeatureStates.MsiRequiredForInstall);
              }
            }
          }

        //serialize features for future uninstalls
        if (Helper.DoingInstall(Props) || Helper.DoingUpgrade(Props))
        {
          // One record is written per feature in AllFeatures. MSIFeatureRequired becomes true only
          // when the name exactly matches an entry from GetAddLocal.
          List<string> listFeatures = msiInFiList.AllFeatures;
          string[] requiredFeatures = msiInFiList.GetAddLocal();
          foreach (string sMSIFeature in listFeatures)
          {
            MsiToSerialize msiToSerialize = new MsiToSerialize();
            msiToSerialize.MSIGuid = msiInFiList.MSIProductGuid;
            msiToSerialize.MSIFeatureName = sMSIFeature;
            msiToSerialize.MSIFeatureRequired = false;
            if (msiInFiList.IsIndependentComponent)
            {
              Trace.WriteLine("Setting msifeature to serialize independent component for guid " + msiInFiList.MSIProductGuid);
              msiToSerialize.MSIIndependentComponent = true;
            }

            if (requiredFeatures != null)
            {
              foreach (string feature in requiredFeatures)
              {
                if (feature == sMSIFeature)
                {
                  msiToSerialize.MSIFeatureRequired = true;
                }
              }
            }

            msiToSerialize.MSIFeatureTitle = msiInFiList.GetTitleOfFeature(sMSIFeature);
            msiToSerialize.MSIFeatureComment = msiInFiList.GetCommentForFeature(sMSIFeature);
            // With no cost entry, MSIFeatureCost keeps its default value.
            object oCost = msiInFiList.FeatureCosts[sMSIFeature];
            if (oCost != null)
            {
              msiToSerialize.MSIFeatureCost = (long)oCost;
            }
            msiInfo.Add(msiToSerialize);
          }
        }
      }

      //Do the serialization
      SerializeToXML(msiInfo);

      MsiForInstall msiFI;
      // Except on modify, each node with a product guid takes its comment, title and cost from its
      // MSI. The title chosen is displaytitle, then the MSI title, then the existing one. A node
      // without a guid and without a title gets its feature name.
      foreach (FeatureNode a in Feats)
      {
        string currentFeatureMsiGuid = a.MSIProdGuid;

        if (currentFeatureMsiGuid != null)
        {
          bool DoModify = false;
          DoModify = Helper.DoingModify(Props);
          if (DoModify == false)
          {
            msiFI = ListMsis.GetMsiByGuid(currentFeatureMsiGuid);
            if (msiFI != null)
            {
              // Overwritten even when the MSI returns an empty comment.
              a.FeatureComment = msiFI.GetCommentForFeature(a.FeatureName);
              string t = msiFI.GetTitleOfFeature(a.FeatureName);
              if (!string.IsNullOrEmpty(t))
              {
                a.FeatureTitle = t;
              }
              if (!string.IsNullOrEmpty(a.displaytitle))
              {
                a.FeatureTitle = a.displaytitle;
              }
              long fv = 0;
              Hashtable h = msiFI.FeatureCosts;
              if (h.ContainsKey(a.FeatureName))
              {
                fv = (long)h[a.FeatureName];
                a.Cost = fv;
              }
              if (a.InstallFeaturesThatFollowThisOne != null && a.InstallFeaturesThatFollowThisOne.Count > 0)
              {
                foreach (string sInstallFeature in a.InstallFeaturesThatFollowThisOne.Values)
                {
                  // This single-string indexer splits on '.', so these values must have the form
                  // "name.guid".
                  FeatureNode f2 = Feats[sInstallFeature];
                  if (f2 != null)
                  {
                    f2.AddFeatureState(FeatureNode.FeatureStates.RequiredByAnotherFeature);
                  }
                }
              }
            }
          }
        }
        else if (string.IsNullOrEmpty(a.FeatureTitle))
        {
          a.FeatureTitle = a.FeatureName;
        }
      }


      //fix the install order and required features lists for the features if modifying
      if (Helper.DoingModify(Props) == true)
      {
        // Null when msiToSerialize.xml does not exist, in which case nothing is restored.
        List<MsiToSerialize> savedMsiInfo = DeserializeFromXML();

        //fix the required for install features to be those deserialized rather than in memory
        if (savedMsiInfo != null && savedMsiInfo.Count > 0)
        {
          //fill in comments and title from serialization model...if they were serialized
          foreach (MsiToSerialize msi in savedMsiInfo)
          {
            // A required saved feature missing from Feats is added hidden. Any other saved entry
            // is matched by scanning every node, so the work grows with saved entries times nodes.
            if (Feats[msi.MSIFeatureName, msi.MSIGuid] == null && msi.MSIFeatureRequired)
            {
              //implants into the main features collection required msi features by checking the deserialized  the list and adding what's not there
              FeatureNode ff = new FeatureNode(msi.MSIFeatureName, null, null, msi.MSIGuid, null, null, false, false, true, null, false);
              ff.AddFeatureState(FeatureNode.FeatureStates.MsiRequiredForInstall);
              ff.AddFeatureState(FeatureNode.FeatureStates.HiddenInUI);
              Feats.AddFeature(ff);
            }
            else
            {
              // Matching is by feature name and product guid, and the node takes this entry's
              // comment, title and cost, even empty ones.
              foreach (FeatureNode fd in Feats)
              {
                if (fd.MSIProdGuid != null)
                {
                  //pick out the named features in the serialized msi 
                  if (fd.FeatureName == msi.MSIFeatureName && string.Equals(fd.MSIProdGuid, msi.MSIGuid, StringComparison.OrdinalIgnoreCase))
                  {
                    //set the required marker
                    fd.FeatureComment = msi.MSIFeatureComment;
                    fd.FeatureTitle = msi.MSIFeatureTitle;
                    fd.Cost = msi.MSIFeatureCost;
                    if (msi.MSIFeatureRequired == true)
                    {
                      {
                        fd.AddFeatureState(FeatureNode.FeatureStates.MsiRequiredForInstall);
                      }
                    }
                  }
                  //set the parent features for child features
                  if (fd.InstallFeaturesThatFollowThisOne.Count > 0)
                  {
                    foreach (string sInstallFeature in fd.InstallFeaturesThatFollowThisOne.Values)
                    {
                      FeatureNode f2 = Feats[sInstallFeature];
                      if (f2 != null)
                      {
                        f2.AddFeatureState(FeatureNode.FeatureStates.RequiredByAnotherFeature);
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
      Props[StateConstants.LISTFEATURENODES] = Feats;   // the call is async and may update this after we leave - need to put it back
      ListMsis.CostingComplete = true;    // do this again incase the async call updates it
      NeedToWait = false;
      return true;
    }

    /// <summary>
    /// StreamWriter replaces any existing file at XMLLocation.
    /// </summary>
    void SerializeToXML(List<MsiToSerialize> msiToSerialize)
    {
      if (msiToSerialize.Count == 0)
        return;
      XmlSerializer serializer = new XmlSerializer(typeof(List<MsiToSerialize>));
      using (TextWriter textWriter = new StreamWriter(XMLLocation))
      {
        serializer.Serialize(textWriter, msiToSerialize);
        textWriter.Close();
      }
    }

    /// <summary>
    /// Returns null when the file is missing; a malformed file makes Deserialize throw to the
    /// caller.
    /// </summary>
    List<MsiToSerialize> DeserializeFromXML()
    {
      XmlSerializer deserializer = new XmlSerializer(typeof(List<MsiToSerialize>));
      if (!File.Exists(XMLLocation))
        return null;
      using (TextReader textReader = new StreamReader(XMLLocation))
      {
        List<MsiToSerialize> fromXML = (List<MsiToSerialize>)deserializer.Deserialize(textReader);
        textReader.Close();
        return fromXML;
      }
    }

    /// <summary>
    /// Public access to the same saved per-feature data used on modify.
    /// </summary>
    public List<MsiToSerialize> GetDeserializeDataFromXML()
    {
      return DeserializeFromXML();
    }
  }
}
