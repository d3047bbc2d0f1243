namespace IxtaVan
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using WW.MSI;

    /// <summary>
    /// Repairs the installed products of this setup (the repair choice of the Add/Remove Programs
    /// page). Built like UninstallMsiFiles.
    /// </summary>
    public class RepairMsiFiles
    {
        private Hashtable somedata;

        public RepairMsiFiles(Hashtable _props)
        {
            this.somedata = _props;
        }

        /// <summary>
        /// Reinstalls every listed product that is installed, except packages marked
        /// norepair="true". A restart need is kept in REBOOTREQUIRED, failures in MSIERRORS.
        /// </summary>
        /// <returns>true when the user cancelled the repair</returns>
        public bool Repair(List<string> MsiGuids)
        {
            MsiCollection msis = this.somedata[StateConstants.LISTMSIS] as MsiCollection;
            // Basic UI shows the installer's own progress; a silent run shows nothing.
            Installer.SetInternalUI(Helper.SilentRunning(this.somedata) ? InstallUILevel.None : InstallUILevel.Basic, IntPtr.Zero);
            foreach (string guid in MsiGuids)
            {
                MsiForInstall msi = msis == null ? null : msis.GetMsiByGuid(guid);
                if (msi != null && string.Compare(msi.NoRepair, "true", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    System.Diagnostics.Trace.WriteLine("Product - " + guid + " is marked norepair", Enum.GetName(typeof(System.Diagnostics.TraceEventType), System.Diagnostics.TraceEventType.Information));
                    continue;
                }
                InstallState state = Installer.QueryProductState(guid);
                if (state != InstallState.Default && state != InstallState.Local)
                {
                    System.Diagnostics.Trace.WriteLine("Product - " + guid + " is not installed to perform Repair", Enum.GetName(typeof(System.Diagnostics.TraceEventType), System.Diagnostics.TraceEventType.Information));
                    continue;
                }
                int msires = Installer.ConfigureProduct(guid, 0, InstallState.Default, "REINSTALL=ALL REINSTALLMODE=omus LAUNCHFROMEXE=True REBOOT=ReallySuppress");
                System.Diagnostics.Trace.WriteLine("Repair " + guid + " result " + msires, Enum.GetName(typeof(System.Diagnostics.TraceEventType), System.Diagnostics.TraceEventType.Information));
                if (msires == 1602)
                {
                    return true;
                }
                else if (msires == 3010)
                {
                    this.somedata[StateConstants.REBOOTREQUIRED] = "true";
                }
                else if (msires != 0)
                {
                    if (this.somedata[StateConstants.MSIERRORS] == null)
                    {
                        this.somedata[StateConstants.MSIERRORS] = new List<MsiResult>();
                    }
                    (this.somedata[StateConstants.MSIERRORS] as List<MsiResult>).Add(new MsiResult((uint)msires));
                }
            }

            return false;
        }
    }
}
