/*
 * Holds name-value pairs entered by the user in a private hashtable. It exposes them through
 * public methods and, explicitly, through ISIWWUserInterface, whose three members forward to
 * StoreUserProperty, GetUserProperty and GotProperty. Storing a name again replaces its value.
 * Both stores and updates are written to Trace with the name and value. The property table starts
 * empty for each instance.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Security;

namespace IxtaVan
{
    /// <summary>
    /// Keeps the properties entered by the user during setup.
    /// </summary>
    [Serializable]
    public class ManageUserProperties : ISIWWUserInterface
    {
        Hashtable m_shared;
        /// <summary>
        /// Keys are property names and values are the strings given to StoreUserProperty; the
        /// default comparer makes names case-sensitive.
        /// </summary>
        Hashtable UserProperties;

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecurityCritical]
        public ManageUserProperties(Hashtable _state)
        {
            m_shared = _state;
            UserProperties = new Hashtable();
        }

        /// <summary>
        /// Stores the property; returns true if an existing value was updated.
        /// </summary>
        public bool StoreUserProperty(string propertyname, string propertyvalue)
        {
            // The existence check picks the return value and is needed because Hashtable.Add
            // throws ArgumentException on a key already present; storing "Dir" twice returns
            // false, then true, and keeps the second value.
            if (UserProperties.ContainsKey(propertyname))
            {
                Trace.WriteLine("Updating user property " + propertyname + " value is " + propertyvalue, TraceEventType.Information.ToString());
                UserProperties[propertyname] = propertyvalue;
                return true;
            }

            Trace.WriteLine("Storing user property " + propertyname + " value is " + propertyvalue, TraceEventType.Information.ToString());
            UserProperties.Add(propertyname, propertyvalue);
            return false;
        }

        public string GetUserProperty(string keyname)
        {
            // Yields null both for a name never stored and for one stored with a null value.
            return UserProperties[keyname] as string;
        }

        public bool GotProperty(string keyname)
        {
            return UserProperties.ContainsKey(keyname);
        }

        [SecurityCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        string ISIWWUserInterface.GetUserAttribute(string AttributeName)
        {
            return GetUserProperty(AttributeName);
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecurityCritical]
        bool ISIWWUserInterface.SetUserAttribute(string AttributeName, string AttributeValue)
        {
            return StoreUserProperty(AttributeName, AttributeValue);
        }

        [SecurityCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        bool ISIWWUserInterface.IsAttributeSet(string AttributeName)
        {
            return GotProperty(AttributeName);
        }
    }
}
