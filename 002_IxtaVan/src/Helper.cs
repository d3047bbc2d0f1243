/*
 * Answers questions about the setup state Hashtable. Five predicates each compare the
 * InstallActions value stored under StateConstants.INSTALLACTION with one enum member, and
 * SilentRunning unboxes the bool stored under StateConstants.SILENTINSTALL, so callers never cast
 * state entries themselves.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.Win32;

namespace IxtaVan
{
    /// <summary>
    /// Utility functions
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// Each predicate throws ArgumentNullException on a null table. An absent key yields null,
        /// and unboxing that null throws NullReferenceException, so the action must be stored
        /// before any predicate runs. For any one state, at most one predicate returns true.
        /// </summary>
        public static bool DoingInstall(Hashtable state)
        {
            if (state == null) { throw (new ArgumentNullException("state")); }
            return ((StateConstants.InstallActions)state[StateConstants.INSTALLACTION] == StateConstants.InstallActions.DoingInstall);
        }
        public static bool DoingUnInstall(Hashtable state)
        {
            if (state == null) { throw (new ArgumentNullException("state")); }
            return ((StateConstants.InstallActions)state[StateConstants.INSTALLACTION] == StateConstants.InstallActions.DoingUninstall);
        }
        public static bool DoingRepair(Hashtable state)
        {
            if (state == null) { throw (new ArgumentNullException("state")); }
            return ((StateConstants.InstallActions)state[StateConstants.INSTALLACTION] == StateConstants.InstallActions.DoingRepair);
        }
        public static bool DoingModify(Hashtable state)
        {
            if (state == null) { throw (new ArgumentNullException("state")); }
            return ((StateConstants.InstallActions)state[StateConstants.INSTALLACTION] == StateConstants.InstallActions.DoingModify);
        }
        public static bool DoingUpgrade(Hashtable state)
        {
            if (state == null) { throw (new ArgumentNullException("state")); }
            return ((StateConstants.InstallActions)state[StateConstants.INSTALLACTION] == StateConstants.InstallActions.DoingUpgrade);
        }

        /// <summary>
        /// The entry must be a boxed bool. An absent key throws NullReferenceException, and a
        /// string such as "true" throws InvalidCastException.
        /// </summary>
        public static bool SilentRunning(Hashtable state)
        {
            if (state == null) { throw (new ArgumentNullException("state")); }
            return (bool)state[StateConstants.SILENTINSTALL];
        }
        public static string INSTALLFILESFOLDERNAME = @"InstallFiles";
    }
}
