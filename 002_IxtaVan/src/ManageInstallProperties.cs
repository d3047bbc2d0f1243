/*
 * Keeps this instance's own table of install property names and string values.
 * StoreInstallProperty writes to it, and GotProperty, GetInstallProperty and PropertyNames read
 * it. The explicit ISIWWInstallInterface members pass straight through to those readers, so
 * outside callers holding only the interface see the same data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Com.Selvavan.WallWatcher.InstallerIf;

namespace IxtaVan
{
    // Classes to handle software properties created during the execution of this service

    [Serializable] //Needed to export this class to dotnet machine 
    public class ManageInstallProperties : ISIWWInstallInterface
    {
        //Internal vars
        private Hashtable SharedState;
        //Also create another hashtable for storing additional prop - we are going to add this info to the infocollection as well.
        private Hashtable InstallProperties = null;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecurityCritical]
        public ManageInstallProperties(Hashtable _state) 
        {
            SharedState = _state;
            InstallProperties = new Hashtable();
        }

        /// <summary>
        /// The return value tells an update from an insert, not success or failure. Overwriting an
        /// existing name gives true, and adding a new name gives false. Names are compared with
        /// Hashtable's default string equality, so "Path" and "path" are separate entries.
        /// </summary>
        public bool StoreInstallProperty(string propertyname, string propertyvalue)
        {
            if (InstallProperties.ContainsKey(propertyname))
            {
                Trace.WriteLine("Updating  install property " + propertyname + " value is " + propertyvalue, TraceEventType.Information.ToString());
                InstallProperties[propertyname] = propertyvalue;
                return true;
            }
            Trace.WriteLine("Storing  install property " + propertyname + " value is " + propertyvalue, TraceEventType.Information.ToString());
            InstallProperties.Add(propertyname, propertyvalue);
            return false;
        }

        public bool GotProperty(string propertyname)
        {
            return InstallProperties.ContainsKey(propertyname);
        }

        public string GetInstallProperty(string propertyname)
        {
            // A stored null value reads back the same as a missing name. Only GotProperty can tell
            // the two apart, because the key still exists.
            if (InstallProperties.ContainsKey(propertyname))
            {
                return (InstallProperties[propertyname] as string);
            }
            return null;
        }

        /// <summary>
        /// Names come out in Hashtable enumeration order, not insertion order. Callers must not
        /// rely on their position.
        /// </summary>
        private string[] PropertyNames()
        {
            List<string> Names = new List<string>();

            foreach (DictionaryEntry item in InstallProperties)
            {
                Names.Add(item.Key.ToString());
            }

            return Names.ToArray();
        }

        #region ISIWWInstallInterface Members

        /// <summary>
        /// These explicit members can only be called through an ISIWWInstallInterface reference.
        /// Code that holds the concrete class calls the public methods instead.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecurityCritical]
        string ISIWWInstallInterface.GetInstallAttribute(string AttributeName)
        {
            return GetInstallProperty(AttributeName);
        }

        [System.Security.SecurityCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        bool ISIWWInstallInterface.IsAttributeSet(string AttributeName)
        {
            return GotProperty(AttributeName);
        }

        [System.Security.SecurityCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        string[] ISIWWInstallInterface.EnumAttributes()
        {
            return PropertyNames();
        }

        #endregion
    }
}
