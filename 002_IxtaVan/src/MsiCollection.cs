namespace IxtaVan
{
    using System;
    using System.Collections;
    using Microsoft.Win32;
    using System.Runtime.Serialization;

    /// <summary>This class is meant to hold a collection of MSI's refered to Software downloader as packages</summary>
    [DataContractAttribute]
    public class MsiCollection : IEnumerable
    {
        /// <summary>
        /// contains list of msi products sorted in their executing order
        /// </summary>
        [DataMemberAttribute]
        private System.Collections.Hashtable MsiList;
        private string browsefolder;
        [DataMemberAttribute]
        public bool CostingComplete;

        private int msicount;

        [DataMemberAttribute]
        public string BrowseFolder
        {
            get
            {
                return this.browsefolder;
            }
            set
            {

                this.browsefolder = value;
            }
        }

        private int msiCountForDirectories;

        public MsiCollection()
        {
            // Keyed by product GUID. Hashtable enumeration order has nothing to do with insertion
            // or execution order, so anything that needs the sequence must go through order via
            // GetFirstMsi and GetNextMsi.
            this.MsiList = new Hashtable();
        }

        /// <summary>
        /// Adds a MSI to the list of MSI's to be processed. 
        /// </summary>
        /// <param name="msiForInstall">MsiForInstall to be added</param>
        public void AddOne(MsiForInstall msiForInstall)
        {

            if (msiForInstall == null)
            {
                throw new ArgumentNullException("msiForInstall");
            }

            // A package whose GUID is already present is ignored, and the first one added is kept.
            // A null GUID makes the Hashtable throw ArgumentNullException.
            if (!this.MsiList.ContainsKey(msiForInstall.MSIProductGuid))
            {
                this.MsiList.Add(msiForInstall.MSIProductGuid, msiForInstall);
            }
        }

        public MsiForInstall GetMsiByGuid(string msiGuid)
        {
            // Returns null when the GUID is not in the list.
            return this.MsiList[msiGuid] as MsiForInstall;
        }

        public int MsiCountForDirectories
        {
            get
            {
                int iCount = 0;
                foreach (DictionaryEntry de in this.MsiList)
                {
                    MsiForInstall oneMSI = de.Value as MsiForInstall;
                    if (oneMSI != null)
                    {
                        // Auxiliary packages are left out of this count, so it can be smaller than
                        // MsiCount.
                        if (!oneMSI.AuxiliaryMsi)
                        {
                            iCount++;
                        }
                    }
                }

                return iCount;
            }
            set
            {
                // Empty setter to satisfy NoPropertySetter Rule

            }
        }

        [DataMemberAttribute]
        public int MsiCount
        {
            get
            {
                return this.MsiList.Count;
            }
            // Any value written here, including one set by deserialization, is dropped. The count
            // always comes from the list itself.
            set
            {
                // Empty setter to satisfy NoPropertySetter Rule

            }
        }

        /// <summary>This method stores the installed locations of the individual products only, at present EAA and Archestra is supported. 
        /// The locations will be gathered from their registry key. If the Registry key does not exist then nothing will be returned by this method</summary>
        /// <returns>SortedList with key as the installed Msi's GUID and the installed Location</returns>
        public System.Collections.Generic.SortedList<string, string> StoreInstalledARPLocations()
        {

            System.Diagnostics.Trace.WriteLine("Storing the Installed locations for already installed products."
                    , System.Diagnostics.TraceEventType.Information.ToString());

            System.Collections.Generic.SortedList<string, string> list = new System.Collections.Generic.SortedList<string, string>();
            foreach (DictionaryEntry de in this.MsiList)
            {
                MsiForInstall msi = de.Value as MsiForInstall;
                if (msi != null && msi.IsTheUpgradeInstalledLocationMarker)
                {
                    System.Diagnostics.Trace.WriteLine("Installed Product = " + msi.MSIProductGuid + "is installed in " + msi.InstalledLocation
                        , System.Diagnostics.TraceEventType.Information.ToString());

                    // Marked packages with no location are logged but left out. Keys are the
                    // unique GUID keys of the list, so Add never meets a duplicate.
                    if (!string.IsNullOrEmpty(msi.InstalledLocation))
                        list.Add(msi.MSIProductGuid, msi.InstalledLocation);
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Upgrade Locator is not specified."
                    , System.Diagnostics.TraceEventType.Information.ToString());

                }
            }

            return list;
        }

        [DataMemberAttribute]
        public string UpgradeLocatorMsiPath
        {
            get
            {
                foreach (DictionaryEntry de in this.MsiList)
                {
                    MsiForInstall msi = de.Value as MsiForInstall;
                    // If more than one package is marked, Hashtable order decides which location
                    // is returned. Returns null when none is marked.
                    if (msi != null && msi.IsTheUpgradeInstalledLocationMarker)
                    {
                        return msi.InstalledLocation;
                    }
                }

                return null;
            }
            set
            {
                // Empty setter to satisfy NoPropertySetter Rule

            }
        }

        /// <summary>This method gets the First MSI from the Hashtable based on what is the execution order
        /// which has got the lowest number</summary>
        public MsiForInstall GetFirstMsi()
        {
            MsiForInstall firstMsi = null;
            foreach (DictionaryEntry de in this.MsiList)
            {
                MsiForInstall msi = de.Value as MsiForInstall;
                if (msi != null)
                {
                    if (firstMsi == null)
                    {
                        firstMsi = msi;
                    }
                    else
                    {
                        // The test is strict less-than, so on equal orders the package met first
                        // in Hashtable order stays. Returns null for an empty list.
                        if (msi.order < firstMsi.order)
                        {
                            firstMsi = msi;
                        }
                    }
                }
            }

            return firstMsi;
        }

        /// <summary>
        /// This get the next sequentially executed MSI.
        /// </summary>
        /// <param name="previous">Previous MsiForInstall in the MsiCollection</param>
        /// <returns>MsiForInstall that will be executed after the previous</returns>
        public MsiForInstall GetNextMsi(MsiForInstall previous)
        {
            if (previous == null)
            {
                throw new ArgumentNullException("previous");
            }

            SortedList sorted = new SortedList();
            foreach (DictionaryEntry de in this.MsiList)
            {
                MsiForInstall msi = de.Value as MsiForInstall;
                if (msi != null)
                {
                    // Orders must be distinct, because a repeated order makes SortedList.Add throw
                    // ArgumentException.
                    sorted.Add(msi.order, msi);
                }
            }

            int count = 0;
            foreach (DictionaryEntry de in sorted)
            {

                // Matches on the order value, not on the reference. Returns null when previous is
                // last or when its order is not in the list.
                if ((int)de.Key == previous.order)
                {
                    if (sorted.Count > count + 1)
                    {
                        return sorted.GetByIndex(count + 1) as MsiForInstall;
                    }
                }

                count++;
            }

            return null;
        }

        /// <summary>Preserve the List of MSI's to be processed in the registry for the benefit of Vista user's can supply this information to the service</summary>
        /// <returns>integer 1</returns>
        public int PreserveMsiList()
        {
            // Needs write access to HKEY_LOCAL_MACHINE. Values for packages no longer in the list
            // are left in place.
            RegistryKey reg = Registry.LocalMachine.CreateSubKey(@"Software\Archestra\SiMsiList");
            using (reg)
            {
                foreach (DictionaryEntry de in this.MsiList)
                {
                    MsiForInstall msi = de.Value as MsiForInstall;
                    if (msi != null)
                    {
                        // The value name is the product GUID and the data is the path and command
                        // line joined by " * ", for example C:\pkg\a.msi * /qn.
                        reg.SetValue(msi.MSIProductGuid, msi.PathTo + " * " + msi.InstallCommandLine);
                    }

                }
            }

            return 1;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Yields packages in Hashtable order, not in execution order.
            return this.MsiList.Values.GetEnumerator();

        }

        /// <summary>
        ///  Finds if the msi - guid is in list
        /// </summary>
        /// <param name="msiProdGuid">msi guid to search</param>
        /// <returns>true if found else false</returns>
        public bool Contains(string msiProdGuid)
        {
            return this.MsiList.ContainsKey(msiProdGuid);
        }




    }
}
