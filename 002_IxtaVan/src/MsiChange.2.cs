/*
 * Collects feature names to add and to remove for one installed product, identified by the GUID
 * given to the constructor, and applies them in a single ConfigureProduct call. ToAdd and ToRemove
 * append "name," to the ADDLOCAL= and REMOVE= builders and set a flag; DoChange trims the trailing
 * comma from each flagged builder and joins them into one property string.
 */
using System;
using System.Text;
using System.Diagnostics;
using QUAVIRA.MSI;
using System.Security;
using System.Security.Permissions;

namespace IxtaVan
{
    [Serializable]
    public class MsiChange
    {
        private StringBuilder AddLocals = new StringBuilder("ADDLOCAL=");
        private StringBuilder Removes = new StringBuilder("REMOVE=");
        string PGuid;

       public StringBuilder AddLocalstringBuilder
        {
            get { return AddLocals; }
        }
        public StringBuilder RemoveLocalstringBuilder
        {
            get { return Removes; }
        }

        private bool GotAdd;
        private bool GotRemove;

        public bool gotAdd
        {
            get { return GotAdd; }
        }

        public bool gotRemove
        {
            get { return GotRemove; }
        }


        public MsiChange(string _guid)
        {
            PGuid = _guid;
        }

        public void ToAdd(string FeatureName)
        {
            AddLocals.Append(FeatureName+",");
            GotAdd = true;
        }

        public void ToRemove(string FeatureName)
        {
            Removes.Append(FeatureName + ",");
            GotRemove = true;
        }

        [SecuritySafeCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public int DoChange()
        {
            int status = 0;
            // The leading and trailing spaces separate properties; with adds A and B and remove C
            // the final string is " REBOOT=ReallySuppress LAUNCHFROMEXE=True ADDLOCAL=A,B
            // REMOVE=C".
            StringBuilder CmdLine = new StringBuilder(" REBOOT=ReallySuppress LAUNCHFROMEXE=True ");
            
            if(GotAdd)
            {
                // Drops the trailing comma left by ToAdd: "ADDLOCAL=A,B," becomes "ADDLOCAL=A,B".
                // This edits the stored builder itself, not a copy.
                AddLocals.Remove(AddLocals.Length - 1, 1);
                CmdLine.Append(AddLocals+" ");
            }

            if (GotRemove)
            {
                Removes.Remove(Removes.Length - 1, 1);
                CmdLine.Append(Removes);
            }

            Trace.WriteLine("Configuring "+PGuid+" with "+CmdLine.ToString(), TraceEventType.Information.ToString());

            // The status from ConfigureProduct is returned to the caller unchanged.
            status = QUAVIRA.MSI.Installer.ConfigureProduct(PGuid, 0, InstallState.Default, CmdLine.ToString());

            return status;
        }
    }
}
