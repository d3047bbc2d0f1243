namespace IxtaVan
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using WW.MSI;
    using WW.MSI.Interop;

    /// <summary>
    /// The code to remove the installed objects
    /// </summary>
    public class Uninstall
    {
        private Hashtable MyState;

        /// <summary>
        /// Initializes a new instance of the Uninstall class.
        /// </summary>
        /// <param name="_state">The objects which will be used in the installation</param>
        public Uninstall(Hashtable _state)
        {
            // Marks the form to be skipped when the run is not an uninstall; the state table is
            // shared, so later steps see this flag.
            this.MyState = _state;
            if (!Helper.DoingUnInstall(this.MyState))
            {
                this.MyState[StateConstants.SKIPTHISFORM] = 1;
            }
        }

        /// <summary>
        /// This main function for the uninstall module
        /// </summary>
        /// <returns>
        /// true - dialog was shown and user pressed next
        /// false - dialog was shown and user pressed back
        /// </returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecuritySafeCritical]
        public bool? ObjectCall()
        {
            // This step has no window, so its progress object reports to no worker.
            NextGen.ForProgress sendDp = new NextGen.ForProgress(null, 1);

            List<string> msiGuids = this.MyState[StateConstants.LISTMSIPRODUCTGUIDS] as List<string>;
            CollectFeatureData collectFeatureData = this.MyState[StateConstants.FEATUREDATACOLLECTOR] as CollectFeatureData;
            // Feature data collection must finish before uninstalling, because removal works from
            // the feature and MSI lists it fills in.
            if (collectFeatureData.NeedToWait)
            {
                collectFeatureData.EndCollectingMsiFeatureData();
            }

            UninstallMsiFiles uninstall = new UninstallMsiFiles(this.MyState);
            int msires = uninstall.Uninstall(msiGuids, sendDp);

            // 1602 is the Windows Installer code for a cancelled run; it is reported as false and
            // no ARP files are removed.
            if (msires == 1602)
            {
                return false;
            }

            // SILENTINSTALL must hold a boxed bool; a missing or differently typed value throws
            // here.
            if ((bool)this.MyState[StateConstants.SILENTINSTALL] == true)
            {
                ArpFileCopyList removefiles = new ArpFileCopyList(this.MyState);
                System.Diagnostics.Trace.WriteLine("Silent Uninstall remove ARP Files in Uninstall", Enum.GetName(typeof(System.Diagnostics.TraceEventType), System.Diagnostics.TraceEventType.Information));
                removefiles.DeleteCurrentFiles();
            }

            return true;
        }

        /// <summary>
        /// Returns the raw Windows Installer result, or 0 without uninstalling anything when the
        /// GUID list or progress object is null.
        /// </summary>
        internal int StartUninstall(NextGen.ForProgress sendDp)
        {
            List<string> msiGuids = this.MyState[StateConstants.LISTMSIPRODUCTGUIDS] as List<string>;
            CollectFeatureData collectFeatureData = this.MyState[StateConstants.FEATUREDATACOLLECTOR] as CollectFeatureData;

            if (collectFeatureData.NeedToWait)
            {
                collectFeatureData.EndCollectingMsiFeatureData();
            }

            UninstallMsiFiles uninstall = new UninstallMsiFiles(this.MyState);
            if (msiGuids != null && sendDp != null)
            {
                int msires = uninstall.Uninstall(msiGuids, sendDp);

                if (msires == 1602)
                {
                    return msires;
                }

                if ((bool)this.MyState[StateConstants.SILENTINSTALL] == true)
                {
                    ArpFileCopyList removefiles = new ArpFileCopyList(this.MyState);
                    System.Diagnostics.Trace.WriteLine("Silent Uninstall remove ARP Files in Uninstall", Enum.GetName(typeof(System.Diagnostics.TraceEventType), System.Diagnostics.TraceEventType.Information));
                    removefiles.DeleteCurrentFiles();
                }

                return msires;
            }

            System.Diagnostics.Trace.WriteLine("MsiGuids is null or ForProgress object is null", Enum.GetName(typeof(System.Diagnostics.TraceEventType), System.Diagnostics.TraceEventType.Error));
            return 0;
        }

        /// <summary>
        /// This function is used to call the uninstall operation 
        /// when the installer is running in the silent mode
        /// </summary>
        /// <returns>
        /// true - dialog was shown and user pressed next
        /// false - dialog was shown and user pressed back
        /// </returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecuritySafeCritical]
        public bool? SilentCall()
        {
            return this.ObjectCall();
        }
    }
}
