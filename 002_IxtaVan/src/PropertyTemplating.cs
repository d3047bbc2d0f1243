using System;

namespace IxtaVan
{
	/// <summary>
	/// This class resolves property references in format strings.
	/// </summary>
	public class PropertyTemplating
	{
		System.Collections.Hashtable SharedState;
		private delegate string GetPropertyValue(string propname);
		private delegate bool GotProperty(string propname);
		private GetPropertyValue getit;
		private GotProperty checkit;
		public enum PropertyType 
		{
			InstallProperties,
			UserProperties,
			None
		}

        [System.Security.SecuritySafeCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
		public PropertyTemplating(System.Collections.Hashtable _state, PropertyType _ptyp)
		{
			SharedState = _state;
			if (_ptyp == PropertyType.InstallProperties)
			{
				ManageInstallProperties p = SharedState[StateConstants.INSTALLPROPERTYMANAGER] as ManageInstallProperties;
				getit = new GetPropertyValue(p.GetInstallProperty);
				checkit = new GotProperty(p.GotProperty);
			}
			else
			{
			 ManageUserProperties p1= SharedState[StateConstants.USERPROPERTYMANAGER] as ManageUserProperties;
				getit = new GetPropertyValue(p1.GetUserProperty);
				checkit = new GotProperty(p1.GotProperty);
			}
		}

		/// <summary>
		/// Input is "template!name1,name2". For example, "{0}\\bin!Install.Dir" with Install.Dir
		/// set to C:\App gives C:\App\bin. Input without '!' throws at parts[1].
		/// </summary>
		public string ResolveString(string _inputstring, string currentXMLFolder) 
		{			
			if(_inputstring != null)
			{
				/* split the template from the comma separated property names */	
				string [] parts = _inputstring.Trim().Split('!');
				string template=parts[0];
				string [] plist = parts[1].Trim().Split(',');
				string [] values = new string[plist.Length];
                int i = 0;
				foreach (string aprop in plist)
				{
					/* call getproperty for that prop name and tag it onto the value parameter array */
					/* if the property is not set, then tage it with an empty string */
					string aRead = aprop.Trim();
					// Unset names give an empty string, so placeholder indexes stay aligned with
					// the name list.
					if(checkit(aRead)) 
					{
						values[i] = getit(aRead);
					}
					else
					{
						values[i] = string.Empty;
						
                    }
					// A non-null caller folder overrides any stored value for these two names.
					if (aRead == "Install.CurrentXmlFolder" || aRead == "Install.OriginalXmlFolder")
					{
						if (currentXMLFolder != null)
							values[i] = currentXMLFolder;	
					}

					i++;
				}
                
				/* now do the formatting */
				return string.Format(template, values);
			}
			return null;
		}

		 private string SubstituteProperties(string _template, string [] _propertylist)
		{
			string [] values = new string[_propertylist.Length];
			return string.Format(_template, values);
		}
	}
}
