namespace IxtaVan
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Security;
    using System.Text;
    using System.Diagnostics;
    using QUAVIRA.MSI.Interop;
    using System.Runtime.Serialization;

    /// <summary>
    /// This class has data members and methods related to the feature selection of the MSI
    /// </summary>
    [DataContract]
    public class MsiChange
    {
        #region Data Members
        /// <summary>
        /// This is the product code passed to ConfigureProduct.
        /// </summary>
        [DataMember]
        private string PGuid;

        /// <summary>
        /// Gets used to track any successful Add calls
        /// </summary>
        [DataMember]
        private bool GotAdd;

        /// <summary>
        /// Gets used to track any successful Remove calls
        /// </summary>
        [DataMember]
        private bool GotRemove;

        /// <summary>
        /// string for Add
        /// </summary>
        [DataMember]
        private StringBuilder AddLocals = new StringBuilder("ADDLOCAL=");

        /// <summary>
        /// string for Remove
        /// </summary>
        [DataMember]
        private StringBuilder Removes = new StringBuilder("REMOVE=");

        /// <summary>
        /// msi command line to execute
        /// </summary>
        [DataMember]
        private StringBuilder removecommandLine = new StringBuilder("");

        /// <summary>
        /// Gets or Sets command removing
        /// If command line to be removed represented by this property is removed
        /// and commandline is reset
        /// </summary>
        [DataMember]
        public StringBuilder RemoveCommandLine
        {
            get
            {
                return removecommandLine;
            }

            set
            {

                removecommandLine = value;
            }
        }

        [DataMember]
        /// <summary>
        /// Gets or Sets StringBuilder for Add Local
        /// </summary>
        public StringBuilder AddLocalstringBuilder
        {
            get
            {
                return AddLocals;
            }

            set
            {
            }
        }

        /// <summary>
        /// Gets or Sets StringBuilder w/ Remove local
        /// </summary>
        [DataMember]
        public StringBuilder RemoveLocalstringBuilder
        {
            get
            {
                return Removes;
            }

            set
            {
            }
        }

        [DataMember]
        /// <summary>
        /// Gets True if we did an add, False if not
        /// </summary>
        public bool gotAdd
        {
            get
            {
                return GotAdd;
            }

            set
            {
            }
        }

        [DataMember]
        /// <summary>
        /// Gets True if we did a remove, False if not
        /// </summary>
        public bool gotRemove
        {
            get
            {
                return GotRemove;
            }

            set
            {
            }
        }

        #endregion
        /// <summary>
        /// constructor MsiChange
        /// </summary>
        public MsiChange(string _guid)
        {
            // Both feature lists start empty, and DoChange adds only the parts that were
            // requested.
            PGuid = _guid;
        }

        /// <summary>
        /// Adds a feature
        /// </summary>
        public void ToAdd(string FeatureName)
        {
            // After ToAdd("A") and ToAdd("B") the buffer holds "ADDLOCAL=A,B,". GotAdd records
            // that at least one name follows the prefix.
            AddLocals.Append(FeatureName + ",");
            GotAdd = true;
        }
        /// <summary>
        /// Removes a feature
        /// </summary>
        public void ToRemove(string FeatureName)
        {
            Removes.Append(FeatureName + ",");
            GotRemove = true;
        }

        [DataMember]
        /// <summary>
        /// Gets bSetMSIProperties
        /// </summary>
        public bool IsMSIPropertiesRequiredToSet
        {
            get
            {
                return bSetMSIProperties;
            }
            set
            {
                bSetMSIProperties = value;
            }
        }
        [DataMember]
        private bool bSetMSIProperties;

        /// <summary>
        /// Adds and removes features based on what is set.
        /// </summary>
        /// <returns>MSI API result</returns>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public int DoChange()
        {
            // The leading and trailing spaces separate properties. REBOOT=ReallySuppress stops
            // Windows Installer from rebooting during the change.
            StringBuilder propertiesString = new StringBuilder(" REBOOT=ReallySuppress LAUNCHFROMEXE=True ");
            // The removal command line is used only when the flag is set and the text is
            // non-empty. It is appended verbatim, so it needs its own trailing space before
            // ADDLOCAL.
            if (bSetMSIProperties && RemoveCommandLine.Length > 0)
            {
                propertiesString.Append(RemoveCommandLine);
            }

            if (GotAdd)
            {
                // This drops the final comma, so "ADDLOCAL=A,B," becomes "ADDLOCAL=A,B".
                AddLocals.Remove(AddLocals.Length - 1, 1);
                propertiesString.Append(AddLocals?.ToString() + " ");
            }

            if (GotRemove)
            {
                Removes.Remove(Removes.Length - 1, 1);
                // REMOVE goes last, so it needs no trailing space. The full string then reads "
                // REBOOT=ReallySuppress LAUNCHFROMEXE=True ADDLOCAL=A,B REMOVE=C".
                propertiesString.Append(Removes);
            }

            Trace.WriteLine("Configuring " + PGuid + " with " + propertiesString.ToString(), TraceEventType.Information.ToString());
            // The Windows Installer result code is returned unchanged to the caller.
            return QUAVIRA.MSI.Installer.ConfigureProduct(PGuid, 0, QUAVIRA.MSI.InstallState.Default, propertiesString.ToString());
        }
    }
}
