/*
 * Works out per-feature disk costs for an MSI package and adds them to the FeatureCosts collection
 * of the MsiForInstall passed in. Both methods open a Session on the stored database handle, run
 * the costing actions CostInitialize, FileCost and CostFinalize, and set install level 5000 before
 * asking for costs. SetFeatureSizesFreshInstall prices installing each listed feature locally.
 * SetModifyFeatureSizes flips each feature's installed state in the session and prices that
 * change. Installer errors are only traced and never stop the sequence, so a failed step still
 * leads on to the cost queries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security;
using QUAVIRA.MSI;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace IxtaVan
{
    class MsiFeatureSizes
    {
        /// <summary>
        /// Shared with the caller: both methods add results to mfi.FeatureCosts, and the modify
        /// path reads installed states through mfi.
        /// </summary>
        MsiForInstall mfi;
        /// <summary>
        /// Features to price, stored by reference as passed in and walked in list order.
        /// </summary>
        List<String> FeatureNames;
        Database dba;

        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public MsiFeatureSizes(MsiForInstall _mfi, List<String> _featurenames, Database _dba)
        {
            mfi = _mfi;
            FeatureNames = _featurenames;
            dba = _dba;
        }

        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public void SetFeatureSizesFreshInstall()
        {
            // Each call builds its own Session on the same handle, so the two methods do not share
            // session state.
            Session s = new Session(dba.Handle);

            // The costing actions run in this order (initialize, file costing, finalize) before
            // any cost is read; a non-zero result is traced and the next step runs anyway.
            int err = s.DoAction("CostInitialize");
            if (err != 0)
                Trace.WriteLine("DoAction CostInitialize returned " + err.ToString(CultureInfo.InvariantCulture), TraceEventType.Information.ToString());
            err = s.DoAction("FileCost");
            if (err != 0)
                Trace.WriteLine("DoAction FileCost returned " + err.ToString(CultureInfo.InvariantCulture), TraceEventType.Information.ToString());
            err = s.DoAction("CostFinalize");
            if (err != 0)
                Trace.WriteLine("DoAction CostFinalize returned " + err.ToString(CultureInfo.InvariantCulture), TraceEventType.Information.ToString());
            err = s.SetInstallLevel(5000);
            if (err != 0)
                 Trace.WriteLine("SetInstallLevel returned " + err.ToString(CultureInfo.InvariantCulture), TraceEventType.Information.ToString());
            // Runs after the install level is set, so the costs read below come after validation
            // of that selection.
            err = s.DoAction("InstallValidate");
            if (err != 0)
                Trace.WriteLine("DoAction InstallValidate returned " + err.ToString(CultureInfo.InvariantCulture), TraceEventType.Information.ToString());
            foreach (string strFeatureName in FeatureNames)
            {
                // costTree: local only
                long cost = s.FeatureCost(strFeatureName, CostTree.SelectedOnly, InstallState.Local);
                // cost is returned in 512 byte blocks
                cost = cost * 512;
                // For example, 2048 blocks become 1,048,576 bytes; the byte figure is what goes
                // into FeatureCosts.
                Trace.WriteLine("Adding fresh install feature cost " + cost.ToString(CultureInfo.InvariantCulture) + " for feature " + (string)strFeatureName, TraceEventType.Information.ToString());
                mfi.FeatureCosts.Add(strFeatureName, cost);
            }
        }

        /// Function to set feature sizes for those features being touched in the modify case
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public int SetModifyFeatureSizes()
        {
            Session s = new Session(dba.Handle);
            // Remembers each feature's state before the flip, keyed by name; only the first
            // occurrence of a repeated name is recorded.
            Hashtable htOriginalState = new Hashtable();

            int err = s.DoAction("CostInitialize");
            if (err != 0)
                Trace.WriteLine("Modify DoAction CostInitialize returned " + err.ToString(CultureInfo.InvariantCulture), TraceEventType.Information.ToString());
            err = s.DoAction("FileCost");
            if (err != 0)
                Trace.WriteLine("Modify DoAction FileCost returned " + err.ToString(CultureInfo.InvariantCulture), TraceEventType.Information.ToString());
            err = s.DoAction("CostFinalize");
            if (err != 0)
                Trace.WriteLine("Modify DoAction CostFinalize returned " + err.ToString(CultureInfo.InvariantCulture), TraceEventType.Information.ToString());
            err = s.SetInstallLevel(5000);
            if (err != 0)
                Trace.WriteLine("SetInstallLevel returned " + err.ToString(CultureInfo.InvariantCulture), TraceEventType.Information.ToString());

            // Flips every listed feature in this session only (Local to Absent, Absent to Local)
            // so one validation pass covers the whole change; any other state is left as it is and
            // only logged.
            foreach (string strFeatureName in FeatureNames)
            {
                InstallState currentState;
                currentState = mfi.IsFeatureInstalled(strFeatureName);

                // flip the state
                if (currentState == InstallState.Local)
                {
                    err = s.SetFeatureState(strFeatureName, InstallState.Absent);
                    if (err != 0)
                        Trace.WriteLine("Modify SetFeatureState absent for " + strFeatureName + "  returned " + err.ToString(CultureInfo.InvariantCulture), TraceEventType.Information.ToString());
                    else
                        Trace.WriteLine("Feature state for " + strFeatureName + " is set to absent", TraceEventType.Information.ToString());
                }
                else if (currentState == InstallState.Absent)
                {
                    err = s.SetFeatureState(strFeatureName, InstallState.Local);
                    if (err != 0)
                        Trace.WriteLine("Modify SetFeatureState local for " + strFeatureName + "  returned " + err.ToString(CultureInfo.InvariantCulture), TraceEventType.Information.ToString());
                    else
                        Trace.WriteLine("Feature state for " + strFeatureName + " set to local", TraceEventType.Information.ToString());
                }
                else
                {
                    Trace.WriteLine("Features state for " + strFeatureName + " is unexpectedly " + currentState.ToString(), TraceEventType.Information.ToString());
                }
                if (!htOriginalState.Contains(strFeatureName))
                {
                    htOriginalState.Add(strFeatureName, currentState);
                }
            }
            // Validated once, after all the flips, so each cost below is taken against the
            // combined new selection rather than one feature at a time.
            err = s.DoAction("InstallValidate");
            if (err != 0)
                Trace.WriteLine("Modify DoAction InstallValidate returned " + err.ToString(CultureInfo.InvariantCulture), TraceEventType.Information.ToString());
            // Hashtable order is unspecified, so features are priced in no fixed order; results
            // are stored by name, so the order does not change what ends up in FeatureCosts.
            foreach (DictionaryEntry entry in htOriginalState)
            {
                string featureName = entry.Key as string;
                InstallState originalState = (InstallState)entry.Value;

                // pick a state that'll test to a /reduction/ in cost
                InstallState testState = InstallState.Local;
                // An originally Local feature is tested as Absent; Absent and any unexpected state
                // are tested as Local.
                if (originalState == InstallState.Local)
                {
                    testState = InstallState.Absent;
                }

                // costTree: local only
                long cost = s.FeatureCost(featureName, CostTree.SelectedOnly, testState);
                // cost is returned in 512 byte blocks
                cost = Math.Abs(cost) * 512;
                // Math.Abs keeps the stored figure non-negative whatever sign the installer
                // returns; for example, -100 blocks is stored as 51,200 bytes.
                Trace.WriteLine("Adding modify feature cost " + cost.ToString(CultureInfo.InvariantCulture) + " for feature " + featureName + " current state is " + originalState.ToString() + " and test status was " + testState.ToString(), TraceEventType.Information.ToString());
                // A name already present in FeatureCosts keeps its earlier value.
                if (!mfi.FeatureCosts.Contains(featureName))
                {
                    mfi.FeatureCosts.Add(featureName, cost);
                }
            }
            // Always 0; failures show only in the trace.
            return 0;
        }
    }
}
