using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using MSI = WW.MSI;

namespace IxtaVan
{
    /// <summary>
    /// Class to do a maintenance mode modification of an installed product.
    /// </summary>
    public class DoModify
    {
        private Hashtable props;

        private const int ERROR_UNKNOWN_PRODUCT = 1605;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DoModify"/> class.
        /// </summary>
        /// <param name="_state">The state of hashtable.</param>
        public DoModify(Hashtable  _state)
        {
            // The shared wizard state is held by reference, so every write below is seen by later
            // steps that read the same table.
            props = _state;
            // The unboxing cast throws if INSTALLACTION is missing or not a boxed int, so the
            // wizard must set it before this step is built.
            if ((int)props[StateConstants.INSTALLACTION] != (int)StateConstants.InstallActions.DoingModify)
            {
                // Any action other than Modify marks this form to be skipped; nothing here clears
                // the flag again.
                props[StateConstants.SKIPTHISFORM] = (int)1;
            }
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Method called by wizard to do the install mode modification
        /// </summary>
        /// <returns>downlevel logic this is true or null to indicate error</returns>
        /// <Returns><c>Nullable Boolean</c></Returns>
        [System.Security.SecuritySafeCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public Boolean? ObjectCall()
        {
            //since we know the products we need to do changes in we will use all the indications which features
            // are going to be added and removed and per product to figure out which products are to be changed
            // and build a msi change for them
            SortedList<string, ArrayList> featuresadded = props[StateConstants.FEATURESADDEDPERMSI] as SortedList<string, ArrayList>;
            // Either list may be absent; a null list is skipped below instead of failing.
            SortedList<string, ArrayList> featuresremoved = props[StateConstants.FEATURESREMOVEDPERMSI] as SortedList<string, ArrayList>;
            // One MsiChange per product GUID, shared by the added and removed passes so a product
            // with both kinds of change gets a single entry.
            Dictionary<string, MsiChange> prodchanges = new Dictionary<string, MsiChange>();

            // No null check here, so LISTMSIS must hold an MsiCollection or the loop below throws
            // on the first call.
            MsiCollection listofmsis = props[StateConstants.LISTMSIS] as MsiCollection;

            //we use the basic installer UI without a cancel button
            MSI.Installer.SetInternalUI(MSI.InstallUILevel.Basic | MSI.InstallUILevel.HideCancel, IntPtr.Zero);
            
            // Walking every MSI and matching GUIDs means a product code with no MSI in the
            // collection never gets a change built for it.
            MsiForInstall mfi = listofmsis.GetFirstMsi();
            while (mfi != null)
            {
                if (featuresadded != null)
                {
                    foreach (KeyValuePair<string, ArrayList> p in featuresadded)
                    {
                        string prodguid = p.Key;
                        ArrayList feaures = p.Value;

                        // This is a substring match on the MSI's product GUID string, not an
                        // equality test.
                        if (mfi.MSIProductGuid.Contains(prodguid))
                        {
                            // a feature added belong to this msiproduct so add it  
                            foreach (object o in feaures)
                            {
                                // An entry that is not a string becomes null and is still passed
                                // to ToAdd.
                                string feature = o as string;
                                Trace.WriteLine("Adding " + feature + " to product " + prodguid, TraceEventType.Information.ToString());
                                // Create the change lazily so products with no matching features
                                // never appear in the result.
                                if (!prodchanges.ContainsKey(prodguid))
                                {
                                    prodchanges.Add(prodguid, new MsiChange(prodguid));
                                }
                                prodchanges[prodguid].ToAdd(feature);
                            }

                        }
                    }
                }

                if (featuresremoved != null)
                {
                    foreach (KeyValuePair<string, ArrayList> p in featuresremoved)
                    {
                        string prodguid = p.Key;
                        ArrayList features = p.Value;

                        // The same substring match as the added pass, so removals land on the same
                        // MsiChange as any additions for that product.
                        if (mfi.MSIProductGuid.Contains(prodguid))
                        {
                            // a feature removed belongs to this msiproduct so remove it  
                            foreach (object o in features)
                            {
                                string feature = o as string;
                                Trace.WriteLine("Removing " + feature + " from product " + prodguid, TraceEventType.Information.ToString());
                                if (!prodchanges.ContainsKey(prodguid))
                                {
                                    prodchanges.Add(prodguid, new MsiChange(prodguid));
                                }
                                prodchanges[prodguid].ToRemove(feature);
                            }
                        }
                    }
                }

                // PRODUCTCHANGES is stored only when something changed; with no changes the key
                // keeps whatever an earlier step left there.
                if (prodchanges.Count > 0)
                {
                    // The same dictionary is stored again on each pass, so the final entry holds
                    // changes for every matched product.
                    props[StateConstants.PRODUCTCHANGES] = prodchanges;
                }

                mfi = listofmsis.GetNextMsi(mfi);
            }

            // Always reports success; this method has no path that returns null.
            return true;
        }

        /// <summary>
        /// Handle silent install mode.
        /// </summary>
        /// <returns>downlevel logic this is true or null to indicate error</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecuritySafeCritical]
        public Boolean? SilentCall()
        {
            // Silent mode builds the same change list, since nothing here shows UI beyond the
            // installer's basic UI level.
            return (ObjectCall());
        }
        #endregion
    }
}
