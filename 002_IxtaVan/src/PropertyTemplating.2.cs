using System;
using System.Collections;

namespace IxtaVan
{
    /// <summary>
    /// Used for property templated formatted strings
    /// We accept template strings in propeties such as ipropcmd along with properties
    /// Each % operator is replaced in string.format
    /// This allows us to compose strings on the fly.
    /// </summary>
    public class PropertyTemplating
    {
        //Properties        
        
        public enum PropertyType
        {
            InstallProperties,
            UserProperties,
            None
        };

        //Internal vars
        private Hashtable SharedState;

        //These are for the properties we are able to use
        delegate string GetPropertyValue(string propname);
        GetPropertyValue getit;

        delegate bool GotProperty(string propname);
        GotProperty checkit;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [System.Security.SecuritySafeCritical]
        public PropertyTemplating(Hashtable _state, PropertyType _ptyp)
        {
            SharedState = _state;
            // Any type other than InstallProperties falls back to the user property manager. A
            // missing manager throws a NullReferenceException when the delegate is bound.
            if (_ptyp == PropertyType.InstallProperties)
            {
                var myManageInstall = SharedState[StateConstants.INSTALLPROPERTYMANAGER] as ManageInstallProperties;
                getit = new GetPropertyValue(myManageInstall.GetInstallProperty);
                checkit = new GotProperty(myManageInstall.GotProperty);
            }
            else
            {
                var myManageUser = SharedState[StateConstants.USERPROPERTYMANAGER] as ManageUserProperties;
                getit = new GetPropertyValue(myManageUser.GetUserProperty);
                checkit = new GotProperty(myManageUser.GotProperty);
            }
        }

        //template is like this "/i {0}",@"my new \qq.msi"
        //We pick up the arguments and substitute
        public string ResolveString(string _inputstring, string currentXMLFolder)
        {
            if (_inputstring == null)
            {
                return null;
            }
            //format looks like thus "{0} with {1}","Property_XYZ",""

            //Right Trim spaces it
            string newstring = _inputstring.Trim();

            //Now Find Arguments and break them up - put them back in a string later
            string[] temp1 = newstring.Split('!');
            string temp1format = temp1[0]; //First part is format      
            string temp1args = temp1[1].Trim(); //second part is 

            string[] temp2 = temp1args.Split(',');
            string[] temp3 = new string[temp2.Length];

            int i = 0;

            foreach (string inp in temp2)
            {   
                string inp1 = inp.Trim();
                if (checkit(inp1)) //if poppropmanager the checks must fail 
                {
                    temp3[i] = getit(inp1);
                }
                else //No properties found in property Manager - sort of ignore the error!! hack 1.4
                {
                    // An unknown property becomes an empty string, so the template still formats
                    // without an error.
                    temp3[i] = string.Empty; 
                }

                // These two names take the caller's folder whenever one is given, even if the
                // property exists.
                if (inp1 == "Install.CurrentXmlFolder" || inp1 == "Install.OriginalXmlFolder")
                {
                    if (currentXMLFolder != null)
                    {
                        temp3[i] = currentXMLFolder ;
                    }
                }

                i++;
            }

            // A placeholder index at or past the number of arguments makes String.Format throw a
            // FormatException.
            string res = String.Format(temp1format, temp3);

            return res;
        }

        /// <summary>
        /// Given a string and a list of properties- substitute them using string.format
        /// </summary>
        private string SubstituteProperties(string _template, string[] _propertylist)
        {
            //OBSERVATION: Its important to alias the actual property names - 
            //string.format is an undelimited ordered list of elements. So, the correspondence between
            //Sections in a template and properties is quite crucial!
            String[] values = new string[_propertylist.Length];
            string ret = String.Format(_template, values);

            return ret;
        }
    }
}
