/*
 * Fills an MsiForInstall's FeatureCosts table with a size for each named feature, using a Windows
 * Installer session opened on the given database handle. Both entry points first run the costing
 * actions CostInitialize, FileCost and CostFinalize, set the install level, and run
 * InstallValidate before reading any cost. The fresh-install path prices every feature as a local
 * install. The modify path first flips each feature from its installed state to the opposite one
 * and then prices that change. Installer failures are only traced, so every step still runs, and
 * results go straight into the table owned by the MsiForInstall.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WW.MSI;
using System.Security.Permissions;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Diagnostics;

namespace IxtaVan
{
    internal class MsiFeatureSizes
    {
        /// <summary>
        /// Owner whose FeatureCosts table receives every size and whose product code is used to
        /// look up installed feature states in the modify path.
        /// </summary>
        MsiForInstall mfi;
        /// <summary>
        /// Features to price; each name is added to FeatureCosts as its own key.
        /// </summary>
        List<string> FeatureNames;
        /// <summary>
        /// Open package database; only its handle is used, to start a new session in each method.
        /// </summary>
        Database dba;

        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public MsiFeatureSizes(MsiForInstall _mfi, List<string> _featurenames, Database _dba)
        {
            this.mfi = _mfi;
            FeatureNames = _featurenames;
            dba = _dba;
        }
        
        /// <summary>
        /// Prices each feature in FeatureNames as a local install and stores the size in the
        /// owner's FeatureCosts; nothing is returned, so failures show only in the trace.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        public void SetFeatureSizesFreshInstall()
        {
            // Each call builds its own session from the database handle, so the two methods share
            // no session state.
            Session sess = new Session(dba.Handle);


            // The three costing actions run in this order; a non-zero result is traced and the
            // sequence carries on.
            int res = sess.DoAction("CostInitialize");
            if (res != 0)
            {
                Trace.WriteLine("DoAction CostInitialize returned " + res.ToString(System.Globalization.CultureInfo.InvariantCulture), TraceEventType.Information.ToString());
            }

            res = sess.DoAction("FileCost");
            if (res != 0)
            {
                Trace.WriteLine("DoAction FileCost returned " + res.ToString(System.Globalization.CultureInfo.InvariantCulture), TraceEventType.Information.ToString());

            }

            res = sess.DoAction("CostFinalize");
            if (res != 0)
            {
                Trace.WriteLine("DoAction CostFinalize returned " + res.ToString(System.Globalization.CultureInfo.InvariantCulture), TraceEventType.Information.ToString());

            }


            // The install level is set to 5000 before InstallValidate runs, so validation sees
            // that level.
            res = sess.SetInstallLevel(5000);
            if (res != 0)
            {
                Trace.WriteLine("SetInstallLevel returned " + res.ToString(System.Globalization.CultureInfo.InvariantCulture), TraceEventType.Information.ToString());

            }

            res = sess.DoAction("InstallValidate");
            if ( res != 0)
            {
                Trace.WriteLine("DoAction InstallValidate returned " + res.ToString(System.Globalization.CultureInfo.InvariantCulture), TraceEventType.Information.ToString());

            }

            
            // Each feature is priced with CostTree.CHILDREN for a Local target state.
            foreach(string feature in FeatureNames)
            {
                long size = sess.FeatureCost(feature, CostTree.CHILDREN, InstallState.Local);
                
                // Scales the reported cost by 512; a reported 2,048 is stored as 1,048,576.
                size *= 512;
               
                Trace.WriteLine("Adding fresh install feature cost " + size.ToString(System.Globalization.CultureInfo.InvariantCulture) + " for feature " + feature, TraceEventType.Information.ToString());

                // Hashtable.Add throws on a key already present, so an owner whose FeatureCosts
                // already holds this feature makes this call throw.
                mfi.FeatureCosts.Add(feature, size);

            }

        }

        /// <summary>
        /// Prices the change each feature would undergo if toggled from its installed state and
        /// writes the sizes into the owner's FeatureCosts; it always returns 0, so failures show
        /// only in the trace.
        /// </summary>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public int SetModifyFeatureSizes()
        {
            Session sess = new Session(dba.Handle);

            // Keeps each feature's installed state from the first loop so the second loop, which
            // runs after InstallValidate, can ask for the cost of the opposite state.
            Hashtable featurestate = new Hashtable();
            int res = sess.DoAction("CostInitialize");
            if (res != 0)
            {
                Trace.WriteLine("Modify DoAction CostInitialize returned " + res.ToString(System.Globalization.CultureInfo.InvariantCulture), TraceEventType.Information.ToString());
            }

            res = sess.DoAction("FileCost");
            if (res != 0)
            {
                Trace.WriteLine("Modify DoAction FileCost returned " + res.ToString(System.Globalization.CultureInfo.InvariantCulture), TraceEventType.Information.ToString());

            }

            res = sess.DoAction("CostFinalize");
            if (res != 0)
            {
                Trace.WriteLine("Modify DoAction CostFinalize returned " + res.ToString(System.Globalization.CultureInfo.InvariantCulture), TraceEventType.Information.ToString());

            }


            res = sess.SetInstallLevel(5000);
            if (res != 0)
            {
                Trace.WriteLine("SetInstallLevel returned " + res.ToString(System.Globalization.CultureInfo.InvariantCulture), TraceEventType.Information.ToString());

            }


            // Requested states are set here, before InstallValidate runs further down, and costs
            // are read only after it.
            foreach (string feature in FeatureNames)
            {
                // Reads the feature's state on the machine through the owner's product code, not
                // the state inside this session.
                InstallState currentstate = mfi.IsFeatureInstalled(feature);
                if (currentstate == InstallState.Local)
                {
                    // SetFeatureState the Feature to Absent state first -- to have the cost of to be removed stuff.
                    res = sess.SetFeatureState(feature, InstallState.Absent);
                    if (res != 0)
                    {
                        Trace.WriteLine("Modify SetFeatureState absent for " + feature + "  returned " + res.ToString(System.Globalization.CultureInfo.InvariantCulture), TraceEventType.Information.ToString());
                    }
                    else
                    {
                        Trace.WriteLine("Feature state for " + feature + " is set to absent", TraceEventType.Information.ToString());
                    }
                }
                else if (currentstate == InstallState.Absent)
                {
                    // SetFeatureState the Feature to Local to have he cost of to be added state.
                    res = sess.SetFeatureState(feature, InstallState.Local);
                    if (res != 0)
                    {
                        Trace.WriteLine("Modify SetFeatureState local for " + feature + "  returned " + res.ToString(System.Globalization.CultureInfo.InvariantCulture), TraceEventType.Information.ToString());
                    }
                    else
                    {
                        Trace.WriteLine("Feature state for " + feature + " set to local", TraceEventType.Information.ToString());
                    }
                }
                else
                {
                    // Any other state leaves the session untouched, but it is still recorded and
                    // later priced against Local.
                    Trace.WriteLine("Features state for " + feature + " is unexpectedly " + currentstate.ToString(), TraceEventType.Information.ToString());
                }

                // A duplicate name in FeatureNames makes this Add throw.
                featurestate.Add(feature, currentstate);
            }

            res = sess.DoAction("InstallValidate");
            if (res != 0)
            {
                Trace.WriteLine("Modify DoAction InstallValidate returned " + res.ToString(System.Globalization.CultureInfo.InvariantCulture), TraceEventType.Information.ToString());

            }

            // Hashtable enumeration order is unspecified, so features are priced in no particular
            // order.
            foreach (DictionaryEntry de in featurestate)
            {
                string feature = de.Key as string;
                InstallState currentstate = (InstallState)de.Value;
                // The target is the opposite of the recorded state: Local becomes Absent, and
                // every other state becomes Local.
                InstallState settingTo = InstallState.Local;
                if (currentstate == InstallState.Local)
                {
                    settingTo = InstallState.Absent;
                }

                long size = sess.FeatureCost(feature, CostTree.CHILDREN, settingTo);

                // Math.Abs keeps stored sizes non-negative whichever way the change goes; a cost
                // of -40 is stored as 20,480.
                size = Math.Abs(size) * 512;
                Trace.WriteLine("Adding modify feature cost " + size.ToString(System.Globalization.CultureInfo.InvariantCulture) + " for feature " + feature + " current state is " +
                    currentstate.ToString() + " and test status was " + settingTo.ToString(), TraceEventType.Information.ToString());

                mfi.FeatureCosts.Add(feature, size);
            }

            return 0;
        }
    }
}
