namespace IxtaVan
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Xml;
    using WW.MSI;
    using WW.MSI.Interop;
    using WW.MSI.Interop.Types;

    /// <summary>
    /// This class contains the uninstall Msi Files information
    /// </summary>
    public class UninstallMsiFiles
    {
        /// <summary>
        /// State Constants 
        /// </summary>
        private Hashtable somedata;

        /// <summary>
        /// Initializes a new instance of the UninstallMsiFiles class.
        /// </summary>
        /// <param name="_props">This is the state engine containing all the property values</param>
        public UninstallMsiFiles(Hashtable _props)
        {
            this.somedata = _props;
        }

        /// <summary>
        /// This method removes ARP entries and, if requested, the install GUID folder files
        /// </summary>
        /// <param name="compId">Component ID</param>
        /// <param name="upgradeGuid">UpgradeGUID</param>
        /// <param name="bDeleteAll">True if the install GUID folder files are to be deleted too</param>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecuritySafeCritical]
        internal void DeleteARPEntriesAndFiles(string compId, string upgradeGuid, bool bDeleteAll)
        {
            // Registry removal and folder deletion each have their own try block, so a failure in
            // one still lets the other run; failures are only traced.
            try
            {
                ////Remove ARP Entries in AddRemPrograms registry
                ArpEntries addRemProg = new ArpEntries(this.somedata);

                System.Diagnostics.Trace.WriteLine("Removing ARP registry entries for CompID:" + compId + " and UpgradeGUID:" + upgradeGuid, Enum.GetName(typeof(System.Diagnostics.TraceEventType), System.Diagnostics.TraceEventType.Information));
                // Entries are removed by component ID and by upgrade GUID.
                addRemProg.RemoveAddRemProgramsEntries(compId);
                addRemProg.RemoveWWInstallEntries(upgradeGuid);
            }
            catch (Exception err)
            {
                System.Diagnostics.Trace.WriteLine("Failed to remove ARP Entries for CompID: " + compId + " and UpgradeGUID:" + upgradeGuid + err.StackTrace, Enum.GetName(typeof(System.Diagnostics.TraceEventType), System.Diagnostics.TraceEventType.Warning));
            }

            ////Delete ARP Files in the Components folder
            try
            {
                // Only the last removal passes true here; per-component removals keep the shared
                // GUID folder files.
                if (bDeleteAll)
                {
                    ArpEntries addRemProg = new ArpEntries(this.somedata);
                    System.Diagnostics.Trace.Write("Deleting the install GUID folders", Enum.GetName(typeof(System.Diagnostics.TraceEventType), System.Diagnostics.TraceEventType.Information));
                    addRemProg.DeleteGuidFolderFiles();
                }
            }
            catch (Exception err)
            {
                System.Diagnostics.Trace.WriteLine("Unable to delete GUID folders" + err.StackTrace, Enum.GetName(typeof(System.Diagnostics.TraceEventType), System.Diagnostics.TraceEventType.Warning));
            }
        }

        /// <summary>
        /// This method returns the UpgradeId based on the Component ID provided
        /// </summary>
        /// <param name="compId">productcode of the component</param>
        /// <returns>Upgrade Id</returns>
        internal string GetUpgradeId(string compId)
        {
            // Stays empty when no file matches or no matching file has a mainproduct node.
            string upgId = "";
            SortedList<string, string> compArpFiles = this.somedata[StateConstants.COMPONENTARPENTRYXMLFILES] as SortedList<string, string>;
            foreach (KeyValuePair<string, string> kvp in compArpFiles)
            {
                string compArpFile = kvp.Value.ToString();
                // Plain, case-sensitive substring match on the file path, so several files can
                // match; the last one with a mainproduct node gives the result.
                if (compArpFile.Contains(compId))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // No external DTDs or entities are resolved while loading.
                    xmlDoc.XmlResolver = null;
                    try
                    {
                        xmlDoc.Load(compArpFile);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Failed to open Xml Document" + compArpFile + " " + ex.Message, Enum.GetName(typeof(System.Diagnostics.TraceEventType), System.Diagnostics.TraceEventType.Warning));
                        // A file that fails to load ends the search and returns whatever was found
                        // before it.
                        return upgId;
                    }

                    XmlNode productNode = xmlDoc.SelectSingleNode("mainproduct");
                    if (productNode != null)
                    {
                        XmlAttributeCollection attribCol = productNode.Attributes;
                        upgId = attribCol.GetNamedItem("upgradeid").Value.ToString();
                    }
                }
            }

            return upgId;
        }

        /// <summary>
        /// This function will delete all the component Msi products
        /// </summary>
        /// <param name="MsiGuids">Product Guid values</param>
        /// <param name="sendDp">This is the send progress bar object</param>
        /// <returns>Success or failure</returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecuritySafeCritical]
        private int DeleteAllComponentProducts(List<string> MsiGuids, NextGen.ForProgress sendDp)
        {
            // msires holds the most recent product's result. The first failure other than a
            // cancel is returned instead; e.g. results 1603 then 0 give 1603.
            int msires = 0;
            int firstFailure = 0;

            ////First do the component MSIs
            InstallState msiInstalled;

            foreach (string guid in MsiGuids)
            {
                msiInstalled = Installer.QueryProductState(guid);

                // Only products in the Default or Local state are removed; all others are skipped
                // and only traced.
                if (msiInstalled == InstallState.Default || msiInstalled == InstallState.Local)
                {
                    ////LAUNCH FROM EXE means hide the launchers at the end
                    InstallMsi instMsi = new InstallMsi(this.somedata);
                    Installer.UIHandlerDelegateRecord recDelegate = null;

                    // The delegates set up here are handed to native code and must stay reachable
                    // until ConfigureProduct returns.
                    this.SettingsToSendUninstallProgress(sendDp, instMsi, ref recDelegate);

                    // REBOOT=ReallySuppress keeps Windows Installer from restarting the machine; a
                    // needed restart comes back as 3010 instead.
                    msires = Installer.ConfigureProduct(guid, 0, InstallState.Absent, "LAUNCHFROMEXE=True WWSIMPLE=1 REBOOT=ReallySuppress");

                    // Keeps the callback delegates alive during the native call, so garbage
                    // collection cannot collect them while the installer still calls back.
                    GC.KeepAlive(instMsi.LocalSendProgress);
                    GC.KeepAlive(recDelegate);

                    System.Diagnostics.Trace.WriteLine("Uninstall " + guid + " result " + msires, Enum.GetName(typeof(System.Diagnostics.TraceEventType), System.Diagnostics.TraceEventType.Information));

                    // A cancel (1602) stops at once; remaining products and all component ARP
                    // entries are left in place.
                    if (msires == 1602)
                    {
                        return msires;
                    }
                    else if (msires == 3010)
                    {
                        // A 3010 result counts as success but records that a reboot is needed.
                        this.somedata[StateConstants.REBOOTREQUIRED] = "true";
                        System.Diagnostics.Trace.WriteLine("   Uninstall of " + guid + " requires reboot", Enum.GetName(typeof(System.Diagnostics.TraceEventType), System.Diagnostics.TraceEventType.Information));
                    }

                    if (msires != 0 && msires != 3010 && firstFailure == 0)
                    {
                        firstFailure = msires;
                    }

                    sendDp.IncrementFileCount();
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Product - " + guid + " is not installed to perform Uninstall", Enum.GetName(typeof(System.Diagnostics.TraceEventType), System.Diagnostics.TraceEventType.Information));
                }
            }

            // Fills the bar up to MaxFileCount so it completes even when products were skipped.
            while (sendDp.MaxFileCount > sendDp.FilesInstalledCount)
            {
                sendDp.IncrementFileCount();
            }

            //// Delete Component ARP entries and their files
            SortedList<string, string> compList = this.somedata[StateConstants.COMPONENTMSIGUIDS] as SortedList<string, string>;

            // Each component's ARP entries and GUID folder files are removed whatever the
            // per-product results were.
            if (compList != null)
            {
                foreach (KeyValuePair<string, string> kvp in compList)
                {
                    string delComponentId = kvp.Value;
                    string upgradeGuid = GetUpgradeId(delComponentId);
                    this.DeleteARPEntriesAndFiles(delComponentId, upgradeGuid, true);
                }
            }

            return firstFailure != 0 ? firstFailure : msires;
        }

        /// <summary>
        /// This function will set all the settings for the UI of the product uninstaller
        /// </summary>
        /// <param name="sendDp">This is the send progress bar object</param>
        /// <param name="instMsi">Used to process the status messages returned by an MSI engine operation</param> 
        /// <param name="RecordDelegate">The record delegate to install the Msi</param>
        private void SettingsToSendUninstallProgress(NextGen.ForProgress sendDp, InstallMsi instMsi, ref Installer.UIHandlerDelegateRecord RecordDelegate)
        {
            // Both UI values are passed to the installer unchanged; silent runs use a different
            // internal UI value.
            Int32 level = -1;

            instMsi.LocalSendProgress = new InstallMsi.SendProgress(sendDp.SendProg);

            RecordDelegate = new Installer.UIHandlerDelegateRecord(instMsi.UIHandlerRecord);
            Installer.SetExternalUIRecord(RecordDelegate, level, IntPtr.Zero, IntPtr.Zero);

            int msgType = 258;
            if (Helper.SilentRunning(this.somedata))
            {
                msgType = 2;
            }

            Installer.SetInternalUI(msgType, IntPtr.Zero);
        }

        /// <summary>
        /// Verify a Main Product is installed or not, Msi state is Default so can be checked just to see if bundle is installed
        /// </summary>
        /// <param name="MsiGuids">MSI Guids to be checked</param>
        /// <returns>true if one of the Main Product Id's are installed</returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecuritySafeCritical]
        private bool KeepMainProductEntries(List<string> MsiGuids)
        {
            // Only the Default state counts, so a main product in the Local state does not keep
            // the main entries.
            foreach (string guid in MsiGuids)
            {
                if (Installer.QueryProductState(guid) == InstallState.Default)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This function uninstalls all the msi files installed with this component
        /// </summary>
        /// <param name="MsiGuids">Product Guid values</param>
        /// <param name="sendDp">This is the send progress bar object</param>
        /// <returns>Success or failure</returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecuritySafeCritical]
        public int Uninstall(List<string> MsiGuids, NextGen.ForProgress sendDp)
        {
            int msires = 0;
            int firstFailure = 0;

            string compId = CollectValuesFromStatesList();

            // No component ID, or the main product's own ID, means the whole suite is removed; any
            // other ID removes just that component and its selected auxiliary packages.
            if (string.IsNullOrEmpty(compId) || compId.ToString() == this.somedata[StateConstants.MAINPRODUCTGUID].ToString())
            {
                // Uninstall Component, Localization, Themes and other MSIs
                msires = this.DeleteAllComponentProductsAndARPEntries(MsiGuids, msires, sendDp);

                // Delete Localization and Theme details
                this.DeleteLocalizationAndThemeDetailsFromRegistry();
            }
            else
            {
                // Optional MSI to Uninstall
                List<string> MsisToDelete = this.GetHiddenFeaturesToDelete(compId);

                SortedList<string, string> compList = this.somedata[StateConstants.COMPONENTMSIGUIDS] as SortedList<string, string>;

                // MaxFileCount is never below 1, so the progress bar has a nonzero range.
                if (MsisToDelete != null && MsisToDelete.Count > 0)
                {
                    sendDp.MaxFileCount = MsisToDelete.Count;
                }
                else
                {
                    sendDp.MaxFileCount = 1;
                }

                foreach (string delGuid in MsisToDelete)
                {
                    bool bProductExists = false;

                    // compList maps product ID to component ID, so one component can own several
                    // products; every one found in MsiGuids is removed.
                    foreach (KeyValuePair<string, string> kvp in compList)
                    {
                        bool bDeleteArpEntries = false;
                        string delComponentId = kvp.Value;
                        string delProductId = kvp.Key;

                        // IDs are compared without regard to case.
                        if (delGuid.ToLower().CompareTo(delComponentId.ToLower()) == 0)
                        {
                            // Delete all MSI Products associated with the compId
                            bProductExists = true;
                            foreach (string guid in MsiGuids)
                            {
                                if (guid.ToLower().CompareTo(delProductId.ToLower()) == 0)
                                {
                                    InstallMsi instMsi = new InstallMsi(this.somedata);
                                    Installer.UIHandlerDelegateRecord recDelegate = null;

                                    this.SettingsToSendUninstallProgress(sendDp, instMsi, ref recDelegate);
                                    msires = Installer.ConfigureProduct(guid, 0, InstallState.Absent, "LAUNCHFROMEXE=True WWSIMPLE=1 REBOOT=ReallySuppress");

                                    GC.KeepAlive(instMsi.LocalSendProgress);
                                    GC.KeepAlive(recDelegate);
                                    System.Diagnostics.Trace.WriteLine("Uninstall " + guid + " result " + msires, Enum.GetName(typeof(System.Diagnostics.TraceEventType), System.Diagnostics.TraceEventType.Information));

                                    if (msires == 1602)
                                    {
                                        // A cancel returns straight away, skipping the main ARP
                                        // cleanup and the conf file deletion.
                                        return msires;
                                    }

                                    ////preserve the reboot required status
                                    this.PreserveRebootRequiredStatusInStatesListIfRequired(msires, guid);

                                    if (msires == 0 || msires == 3010)
                                    {
                                        bDeleteArpEntries = true;
                                    }
                                    else if (firstFailure == 0)
                                    {
                                        firstFailure = msires;
                                    }
                                    sendDp.IncrementFileCount();
                                }
                            }
                        }

                        // Runs for every compList entry, but removes entries only when this
                        // entry's product was actually uninstalled.
                        this.DeleteArpEntriesAndFilesIfRequired(delGuid, bDeleteArpEntries);
                    }

                    // Entries that are not components, such as auxiliary packages, are matched
                    // directly against the product GUIDs.
                    if (!bProductExists)
                    {
                        // Delete MSI products and ARP entries not listed as components
                        bool bDeleteArpEntries = false;
                        foreach (string guid in MsiGuids)
                        {
                            if (guid.ToLower().CompareTo(delGuid.ToLower()) == 0)
                            {
                                InstallMsi instMsi = new InstallMsi(this.somedata);
                                Installer.UIHandlerDelegateRecord recDelegate = null;
                                this.SettingsToSendUninstallProgress(sendDp, instMsi, ref recDelegate);
                                msires = Installer.ConfigureProduct(guid, 0, InstallState.Absent, "LAUNCHFROMEXE=True WWSIMPLE=1 REBOOT=ReallySuppress");

                                System.Diagnostics.Trace.WriteLine("Uninstall " + guid + " result " + msires, Enum.GetName(typeof(System.Diagnostics.TraceEventType), System.Diagnostics.TraceEventType.Information));

                                GC.KeepAlive(instMsi.LocalSendProgress);
                                GC.KeepAlive(recDelegate);

                                if (msires == 1602)
                                {
                                    return msires;
                                }

                                ////preserve the reboot required status
                                this.PreserveRebootRequiredStatusInStatesListIfRequired(msires, guid);

                                if (msires == 0 || msires == 3010)
                                {
                                    bDeleteArpEntries = true;
                                }
                                else if (firstFailure == 0)
                                {
                                    firstFailure = msires;
                                }
                                sendDp.IncrementFileCount();
                            }
                        }

                        this.DeleteArpEntriesAndFilesIfRequired(delGuid, bDeleteArpEntries);
                    }
                }

                while (sendDp.MaxFileCount > sendDp.FilesInstalledCount)
                {
                    sendDp.IncrementFileCount();
                }

                // Main product entries, files and localization and theme details are removed only
                // when no main product is still installed.
                if (!this.KeepMainProductEntries(MsiGuids))
                {
                    this.DeleteARPEntriesAndFiles(this.somedata[StateConstants.MAINPRODUCTGUID].ToString(), this.somedata[StateConstants.MAINUPGRADEGUID].ToString(), true);

                    ////Delete Localization and Theme details
                    this.DeleteLocalizationAndThemeDetailsFromRegistry();
                }
            }

            ////Delete conf xml file
            this.DeleteConfXMLFilesDuringUninstall(MsiGuids);

            return firstFailure != 0 ? firstFailure : msires;
        }

        /// <summary>
        /// This method is used to delete the theme and localization details from the registry
        /// </summary>
        private void DeleteLocalizationAndThemeDetailsFromRegistry()
        {
            ArpEntries addRemProg = new ArpEntries(this.somedata);
            addRemProg.DeleteLocalizationDetails();
            addRemProg.DeleteThemeDetailsFromRegistry();
        }

        /// <summary>
        /// This method is used to delete the conf files during the uninstall phase
        /// </summary>
        /// <param name="MsiGuids">Product Guid values</param>
        private void DeleteConfXMLFilesDuringUninstall(List<string> MsiGuids)
        {
            // Only argument and file-system exceptions are caught and traced; any other exception
            // propagates to the caller.
            try
            {
                System.Diagnostics.Trace.WriteLine("Entering DeleteConfXMLFilesDuringUninstall method");
                if (this.KeepMainProductEntries(MsiGuids))
                {
                    return;
                }

                // A non-string value yields null, and then nothing is deleted.
                string mainProductID = this.somedata[StateConstants.MAINPRODUCTGUID] as string;
                if (mainProductID != null)
                {
                    // Example: main product ID {A} gives
                    // CommonProgramFiles\ArchestrA\conf_{A}.xml.
                    string xmlFileLocation = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "ArchestrA");
                    string fileWithID = "conf_" + mainProductID + ".xml";

                    xmlFileLocation = System.IO.Path.Combine(xmlFileLocation, fileWithID);

                    if (File.Exists(xmlFileLocation))
                    {
                        File.Delete(xmlFileLocation);
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("File Not Exists: " + xmlFileLocation);
                    }
                }
            }
            catch (ArgumentNullException ex)
            {
                System.Diagnostics.Trace.WriteLine("Error at DeleteConfXMLFilesDuringUninstall method: " + ex.Message);
            }
            catch (ArgumentException ex)
            {
                System.Diagnostics.Trace.WriteLine("Error at DeleteConfXMLFilesDuringUninstall method: " + ex.Message);
            }
            catch (DirectoryNotFoundException ex)
            {
                System.Diagnostics.Trace.WriteLine("Error at DeleteConfXMLFilesDuringUninstall method: " + ex.Message);
            }
            catch (PathTooLongException ex)
            {
                System.Diagnostics.Trace.WriteLine("Error at DeleteConfXMLFilesDuringUninstall method: " + ex.Message);
            }
            catch (IOException ex)
            {
                System.Diagnostics.Trace.WriteLine("Error at DeleteConfXMLFilesDuringUninstall method: " + ex.Message);
            }
            catch (NotSupportedException ex)
            {
                System.Diagnostics.Trace.WriteLine("Error at DeleteConfXMLFilesDuringUninstall method: " + ex.Message);
            }
            catch (UnauthorizedAccessException ex)
            {
                System.Diagnostics.Trace.WriteLine("Error at DeleteConfXMLFilesDuringUninstall method: " + ex.Message);
            }
        }

        /// <summary>
        /// This method is used to preserve the reboot status during the uninstall phase
        /// </summary>
        /// <param name="msires">Value of the action returned</param>
        /// <param name="guid">MsiGuid</param>
        private void PreserveRebootRequiredStatusInStatesListIfRequired(int msires, string guid)
        {
            if (msires == 3010)
            {
                this.somedata[StateConstants.REBOOTREQUIRED] = "true";
                System.Diagnostics.Trace.WriteLine("   Uninstall of " + guid + " requires reboot", Enum.GetName(typeof(System.Diagnostics.TraceEventType), System.Diagnostics.TraceEventType.Information));
            }
        }

        /// <summary>
        /// This method deletes the ARP entries and files for a specific component if required
        /// </summary>
        /// <param name="delComponentId">Component ID</param>
        /// <param name="bDeleteArpEntries">Indicates whether to delete ARP entries</param>
        private void DeleteArpEntriesAndFilesIfRequired(string delComponentId, bool bDeleteArpEntries)
        {
            if (bDeleteArpEntries)
            {
                ////Delete Component ARP entries, this is NOT last component to delete files will NOT be removed
                string upgradeGuid = this.GetUpgradeId(delComponentId);
                this.DeleteARPEntriesAndFiles(delComponentId, upgradeGuid, false);
            }
        }

        /// <summary>
        /// This method collects the required information from the states list
        /// </summary>
        /// <returns>Returns the product ID</returns>
        private string CollectValuesFromStatesList()
        {
            if (this.somedata[StateConstants.ISCORESW] != null)
            {
                this.somedata[StateConstants.ISCORESW].ToString().ToLower();
            }

            string compId = "";
            // Returns an empty string when no component product GUID is set, which selects the
            // whole-suite path.
            if (this.somedata[StateConstants.COMPONENTPRODUCTGUID] != null)
            {
                compId = this.somedata[StateConstants.COMPONENTPRODUCTGUID].ToString();
            }

            return compId;
        }

        /// <summary>
        /// Deletes all component products and deletes ARP entries
        /// </summary>
        /// <param name="MsiGuids">MsiGuids to be deleted</param>
        /// <param name="msires">Value of the action returned</param>
        /// <param name="sendDp">Used for sending progress</param>
        /// <returns>Status of the uninstallation depending on the MSI result code</returns>
        private int DeleteAllComponentProductsAndARPEntries(List<string> MsiGuids, int msires, NextGen.ForProgress sendDp)
        {
            // The incoming msires value is always overwritten.
            msires = this.DeleteAllComponentProducts(MsiGuids, sendDp);            
            // Main product ARP entries and files are removed only on 0 or 3010, so a failed or
            // cancelled uninstall leaves them listed.
            if (msires == 0 || msires == 3010)
            {
                ////If the MSI uninstall is success clean the ARP entries. Otherwise do not.                
                this.DeleteARPEntriesAndFiles(this.somedata[StateConstants.MAINPRODUCTGUID].ToString(), this.somedata[StateConstants.MAINUPGRADEGUID].ToString(), true);
            }

            return msires;
        }

        /// <summary>
        /// Collects the component and its selected auxiliary MSIs to be removed
        /// </summary>
        /// <param name="compId">Component ID</param>
        /// <returns>List of MSIs to be deleted</returns>
        private List<string> GetHiddenFeaturesToDelete(string compId)
        {
            List<string> MsisToDelete = new List<string>();
            // The component itself is always first in the list; duplicates are not removed.
            MsisToDelete.Add(compId);
            FeatureCollection featureCollection = this.somedata[StateConstants.LISTFEATURENODES] as FeatureCollection;
            
            foreach (FeatureNode thisNode in featureCollection)
            {
                if (compId == thisNode.OwnerGuid && thisNode.InstallFeaturesThatFollowThisOne.Count > 0)
                {
                    foreach (string featureId in thisNode.InstallFeaturesThatFollowThisOne.Values)
                    {
                        FeatureNode targetNode = featureCollection[featureId];  ////targetNode for auxiliary Msi
                        // Only auxiliary packages whose feature the user selected are added.
                        if (targetNode != null && targetNode.ContainsFeatureState(FeatureNode.FeatureStates.UserRequiredForInstall))
                        {
                            MsiCollection msis = this.somedata[StateConstants.LISTMSIS] as MsiCollection;
                            MsiForInstall msi = msis.GetFirstMsi();
                            while (msi != null)
                            {
                                // Every auxiliary MSI carrying the target node's product GUID is
                                // added.
                                if (msi.MSIProductGuid == targetNode.MSIProdGuid && msi.AuxiliaryMsi)
                                {
                                    MsisToDelete.Add(msi.MSIProductGuid); 
                                }

                                msi = msis.GetNextMsi(msi);
                            }
                        }
                    }
                }
            }

            return MsisToDelete;
        }
    }
}
