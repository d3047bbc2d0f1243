using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Windows;
using SYTERELPluginInterfaces;
using NGConfigurator.View;
using System.IO;
using System.Xml;

namespace Configurator.Core
{
	public class ParseProductDependentXml
	{
		internal Hashtable dependentList;
		private string[] Prod_Dep_Xml;

		// constructor
		public ParseProductDependentXml()
		{
			dependentList = new Hashtable();
			// Collects product dependent xml file (config_ProductName.xml) and parse them
			CollectConfigXMLs();
		}


		/// <summary>
		/// Collects product dependent xml file (config_ProductName.xml) and parse them
		/// </summary>
		private void CollectConfigXMLs()
		{
			// The plug-in folder is the one holding the entry assembly's main module, not the
			// current working directory.
			string installRoot = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().GetLoadedModules()[0].FullyQualifiedName);
			// Despite the comment above, only files matching conf_*.xml are parsed; an empty
			// folder leaves the table empty.
			Prod_Dep_Xml = Directory.GetFiles(installRoot, "conf_*.xml");

			foreach (string dep_xml in Prod_Dep_Xml) {
				ParseXML(dep_xml);
			}
		}

		/// <summary>
		/// Parse XML
		/// </summary>
		private void ParseXML(string prod_xml)
		{

			XmlDocument xd = new XmlDocument();
			// Turning off the resolver stops the document from loading external entities or DTDs.
			xd.XmlResolver = null;
			xd.Load(prod_xml);

			// Only the first Products element is read, and each of its child nodes must carry both
			// name and DependentPlugins; a missing attribute throws.
			XmlNode prod_xmlnode = xd.SelectSingleNode("//Products");
			if (prod_xmlnode != null) {
				XmlNodeList nd = prod_xmlnode.ChildNodes;

				foreach (XmlNode node in nd) {
					XmlAttributeCollection xAttColl = node.Attributes;
					string key = xAttColl.GetNamedItem("name").Value.ToString();
					string conflictList = xAttColl.GetNamedItem("DependentPlugins").Value.ToString();
					// A product named again, in this file or a later one, overwrites the earlier
					// entry, so the last file read wins.
					dependentList[key] = conflictList;
				}
			}
		}

		/// <summary>
		/// Returns list of dependent plugin names
		/// </summary>
		public string GetDependentPlugins(string productName)
		{

			// Returns the raw DependentPlugins text, or null if the product never appeared in any
			// file.
			if (dependentList[productName] != null) {
				return dependentList[productName].ToString();
			} else {
				return null;
			}
		}
	}



	#region LoadFeatureCaller
	/// <summary>
	/// LoadFeatureCaller class for multi-thread
	/// </summary>
	class LoadFeatureCaller
	{
		private List<FeaturePluginCollection> pfp;
		private List<AsyncLoadFeature> las = new List<AsyncLoadFeature>();

		public LoadFeatureCaller(List<FeaturePluginCollection> _pfp)
		{
			pfp = _pfp;
			DoCalls();
		}

		private void DoCalls()
		{

			SYTERELPluginInterfaces.SYTERELFeature fi;

			foreach (FeaturePluginCollection fpc in pfp) {

				foreach (FeaturePlugin fp in fpc) {
					// Each plugin gets the whole product list so that it can ask for the status of
					// features in other products.
					fp.PluginList = pfp;
					// fi is null if the class object was never created or does not implement
					// SYTERELFeature; then the plugin is skipped and the loop goes on.
					fi = (fp.ClassObject as SYTERELPluginInterfaces.SYTERELFeature);
					if (fi == null) {
						Trace.WriteLine("No SYTERELFeature instance for " + fp.ProductName + " " + fp.NameOfMsiFeature);
						continue;
					}
					AsyncLoadFeature als = new AsyncLoadFeature(fi.LoadFeature, fp.ProductName, fp.NameOfMsiFeature);

					Trace.WriteLine("Calling LoadFeature for " + fp.ProductName + " " + fp.NameOfMsiFeature);
					try {
						// If BeginInvoke throws, iaclf stays unset but als is still added, so the
						// EndInvoke loop below reports that failure as well.
						als.iaclf = als.CallLoad.BeginInvoke(null, null);
					}
					catch (System.Exception ex) {
						Trace.WriteLine("Exception occurred in LoadFeatureCaller.Docalls " + ex.Message + "\n" + ex.StackTrace);
		                CreateMessage cm = new CreateMessage(als.m_ProductName, als.m_FeatureName);
						string msg = cm.CreateXmlMessage(Environment.UserName, ex.StackTrace, DateTime.Now.ToString("yyyyMMddHHmmss"), ex.Message, "LoadFeature", "Error");
						Trace.WriteLine(msg, "log");							
					}
					las.Add(als);
				}


			}

			// Every BeginInvoke is started before any EndInvoke, so the features load in parallel.
			// EndInvoke rethrows an exception raised inside LoadFeature, so each failure is
			// reported here one at a time.
			foreach (AsyncLoadFeature als in las) {

				try {
					als.CallLoad.EndInvoke(als.iaclf);
				}
				catch (System.Exception ex) {
                    CreateMessage cm = new CreateMessage(als.m_ProductName, als.m_FeatureName);
                    string msg = cm.CreateXmlMessage(Environment.UserName, ex.StackTrace, DateTime.Now.ToString("yyyyMMddHHmmss"), ex.Message, "LoadFeature", "Error");
                    Trace.WriteLine(msg, "log");
                    Configurator.ViewModel.DisplayMessageBoxForms.Show(ex.StackTrace, "LoadFeature " + ex.Message);
				}

			}

		}

	}

	#endregion


	#region FeaturePluginCollection
	/// <summary>
	/// FeaturePluginCollection Class.
	/// List of FeaturePlugin object
	/// </summary>
	public class FeaturePluginCollection : IEnumerable
	{
		public List<FeaturePlugin> m_FeaturePluginList = new List<FeaturePlugin>();
		public string m_Productname;

		//FeaturePluginCollection Constructor
		public FeaturePluginCollection(string Productname)
		{
			CustomLogger.LogTrace("Constructor FeaturePluginCollection Begin");
			m_Productname = Productname;
			CustomLogger.LogTrace("Constructor FeaturePluginCollection End");
		}

		//implements IEnumerable
		public IEnumerator GetEnumerator()
		{
			return (IEnumerator)m_FeaturePluginList.GetEnumerator();
		}

		/// <summary>
		/// FeaturePluginCollection Add
		/// FeaturePlugin object added sorted by order
		/// </summary>
		/// <param name=" fpi "> FeaturePlugin object </param>
		public void Add(FeaturePlugin fpi)
		{
			CustomLogger.LogTrace("Function Add Begin");
			//
			// add in In order by Order attribute
			//
			for (int fp = 0; fp < m_FeaturePluginList.Count; fp++) {

				if (fpi.PluginFeatureOrder < m_FeaturePluginList[fp].PluginFeatureOrder) {
					m_FeaturePluginList.Insert(fp, fpi);
					// Returning here skips the closing trace, so "Add End" is logged only when the
					// plugin is appended at the end.
					return;
				}
			}

			m_FeaturePluginList.Add(fpi);
			CustomLogger.LogTrace("Function Add End");
		}
	}
	#endregion


	#region FeaturePlugin
	/// <summary>
	/// FeaturePlugin DLL class
	/// Load Feature DLL and make implementations.
	/// </summary>
	public class FeaturePlugin : SYTERELFeatureHost
	{
		public const string IWWFEATURE_STATUS_ATTR = "status";
		public const string IWWFEATURE_FEATURENAME_ATTR = "featurename";
		public const string IWWFEATURE_VERSIONSTRING = "versionstring";

		SYTERELPluginInterfaces.SYTERELFeature SYTERELFeatureInstance;
		private int m_pluginFeatureOrder;
		private string m_friendlyName;
		private object m_classObject;
		private string m_MsiFeatureName;
		private string m_ProductName;
		private bool m_RunningSilent;
		private int m_threadingmodel;
		private bool m_Removing;
        private string installAction = null;
		private NGConfigurator.View.Configurator HostConfigForm = null;
        private CommandLineParser.UpgradeStatus MyUpgradeStatus;
		private Hashtable FeatureStringToFeatureStatus = new Hashtable();
		private List<FeaturePluginCollection> m_ProductPlugins = null;
		private List<string> m_DependentPluginNames = null;

		/// <summary>
		/// FeaturePlugin class Constructor
		/// </summary>
		/// <param name=" _rf "> RegisteredFeature </param>
		/// <param name=" _productname "> Product Name </param>
		/// <param name=" _silent "> Running silent </param>
		/// <param name=" _removing "> Executing Uninstall </param>
		/// <param name=" _dependecyList "> List of dependent plugin </param>
		/// <param name=" _upgradestatus "> Upgrade Status </param>
		public FeaturePlugin(Configurator.Model.RegisteredFeature _rf, string installaction, string _productname, bool _silent, bool _removing, List<string> _dependecyList, CommandLineParser.UpgradeStatus _upgradestatus)
		{

            CustomLogger.LogTrace("Constructor FeaturePlugin Begin");

            m_MsiFeatureName = _rf.m_szFeaturename;
            m_ProductName = _productname;
            m_threadingmodel = _rf.m_ThreadingModel;
            m_RunningSilent = _silent;
            m_Removing = _removing;

            MyUpgradeStatus = _upgradestatus;
            installAction = installaction;

            string sClassName = _rf.m_szClassname;

            try
            {

                Assembly asm = System.Reflection.Assembly.LoadFrom(_rf.m_szLocation);
                Type[] types = asm.GetExportedTypes();

                foreach (Type type in types)
                {
                    if (type.IsClass && type.Name == sClassName)
                    {				// Found the class
                        // Only the first matching class is created; if its constructor throws, the
                        // error is shown and m_classObject stays null, which the check further
                        // down handles.
                        if (m_classObject == null)
                        {
                            try
                            {
                                CustomLogger.LogTrace("Constructor FeaturePlugin: Ctor for class " + sClassName + " for " + _productname + " " + m_MsiFeatureName);
                                m_classObject = Activator.CreateInstance(type);		// call ctor for an instance of it
                            }
                            catch (System.Exception ex)
                            {
                                CreateMessage cm = new CreateMessage(m_ProductName, m_MsiFeatureName);
                                string msg = cm.CreateXmlMessage(Environment.UserName, ex.StackTrace, DateTime.Now.ToString("yyyyMMddHHmmss"), ex.Message, "Constructor", "Error");

                                CustomLogger.LogError("Constructor FeaturePlugin: " + msg);
                                Configurator.ViewModel.DisplayMessageBoxForms.Show(ex.StackTrace, "Constructor " + ex.Message);
                            }
                        }

                        foreach (object o in type.GetCustomAttributes(true))
                        {

                            if (o is pluginFeatureOrderAttribute)
                            {
                                pluginFeatureOrderAttribute pfoa = (pluginFeatureOrderAttribute)o;
                                // With no pluginFeatureOrder attribute the order stays 0, which
                                // sorts the plugin before any positive order.
                                m_pluginFeatureOrder = pfoa.Order;
                                break;
                            }
                        }

                        // Stops at the first exported class whose simple name matches, ignoring
                        // the namespace.
                        break;
                    }
                }

            }
            catch (System.Exception ex)
            {
                CustomLogger.LogError("Constructor FeaturePlugin: Exception occurred in FeaturePluginC'tor " + ex.Message + "\n" + ex.StackTrace);
            }

            if (m_classObject == null)
            {
                CustomLogger.LogTrace("Constructor FeaturePlugin : Could not find SYTERELFeature class implementation in assembly '" + _rf.m_szLocation + "'");
            }
            else
            {
                SYTERELFeatureInstance = (m_classObject as SYTERELPluginInterfaces.SYTERELFeature);

                if (SYTERELFeatureInstance != null)
                {
                    // Setting Host lets the plugin call GetHostInfo on this object.
                    SYTERELFeatureInstance.Host = this;				// So the plugin can call back
                    m_friendlyName = SYTERELFeatureInstance.GetAttribute(IWWFEATURE_FEATURENAME_ATTR);
                }

                // An empty or missing display name falls back to the class name.
                if (m_friendlyName == null || m_friendlyName == "")
                {
                    m_friendlyName = sClassName;
                }

                CustomLogger.LogTrace("Constructor FeaturePlugin: Product " + _productname + " MSI Feature " + m_MsiFeatureName + " has display name " + m_friendlyName);

                //create a map of feature plugin status enums and their string counterparts
                foreach (object statstring in Enum.GetValues(typeof(eFeatureStatus)))
                {
                    // The keys are lowercase enum names so that a status string from the plugin
                    // can be matched in any case.
                    FeatureStringToFeatureStatus.Add(Enum.GetName(typeof(eFeatureStatus), statstring).ToLower(), statstring);
                }
            }
            
            //dependency
            if (_dependecyList.Count > 0)
            {
                m_DependentPluginNames = new List<string>();
                foreach (string str in _dependecyList)
                {
                    m_DependentPluginNames.Add(str);
                }
            }

            CustomLogger.LogTrace("Constructor FeaturePlugin End");
		}

		/// <summary>
		/// Set Host Configurator Form object to plugin
		/// </summary>
		public System.Windows.Window SetHostingConfiguratorForm
		{
			set
			{
				HostConfigForm = value as NGConfigurator.View.Configurator;
			}
		}

		/// <summary>
		/// Set product plugin FeaturePluginConfiguration list
		/// </summary>
		public List<FeaturePluginCollection> PluginList
		{
			set
			{
				m_ProductPlugins = value;
			}
		}
		
		/// <summary>
		/// Mehtod to get dependent Plugin(FeaturePlugin) list.
		/// </summary>
		/// <returns> list of dependent plugin </returns>
		public List<string> NotConfgiuredDependecyPlugins()
		{
		
			CustomLogger.LogTrace("Function NotConfgiuredDependecyPlugins Begin");
			List<string> pluglist = new List<string>();
		
			if (m_DependentPluginNames != null)
			{
			    foreach(string str in m_DependentPluginNames)
			    {
			        // Each entry must look like "Product.Feature"; an entry without a dot makes
			        // featuresplit[1] throw IndexOutOfRangeException.
			        string[] featuresplit = str.Split('.');
			        string productname = featuresplit[0];
			        string featurename = featuresplit[1];
	
			        string productstatus = GetFeaturePluginStatus(productname, featurename);
					
					//dependent plugin already is not configured, added to list
					if(!String.IsNullOrEmpty(productstatus)) {
						if(productstatus.CompareTo("configured") != 0 && productstatus.CompareTo("disabled") != 0) {
						pluglist.Add(str);
						}
					}
			    }
			}
			
			
			CustomLogger.LogTrace("Function NotConfgiuredDependecyPlugins End");
			return(pluglist);
		}
		
		/// <summary>
		/// List of dependent plugin(MSI feature name)
		/// </summary>
		public List<string> DependentPlugins
		{
			get
			{
				return(m_DependentPluginNames);
			}
		}

		/// <summary>
		/// Plugin(Feature) order attribute in class
		/// </summary>
		public int PluginFeatureOrder
		{
			get
			{
				return m_pluginFeatureOrder;
			}
		}

		/// <summary>
		/// Is Executing Uninstall ?
		/// </summary>
		public bool Uninstalling
		{
			get
			{
				return m_Removing;
			}
		}

		/// <summary>
		/// Product Name
		/// </summary>
		public string ProductName
		{
			get
			{
				return m_ProductName;
			}
		}

		/// <summary>
		/// Plugin(Feature) name attribute in class
		/// </summary>
		public string FeatureNameForDisplay
		{
			get
			{
				return m_friendlyName;
			}
		}

		/// <summary>
		/// Plugin(Feature) name name attribute in class
		/// </summary>
		public string NameOfMsiFeature
		{
			get
			{
				return m_MsiFeatureName;
			}
		}

		/// <summary>
		/// Plugin(Feature) object instance
		/// </summary>
		public object ClassObject
		{
			get
			{
				return m_classObject;
			}
		}

		/// <summary>
		/// Is Single threading mode ?
		/// </summary>
		public bool SingleThreaded
		{
			get
			{
				// A threading model of 1 means single-threaded; any other value counts as not
				// single-threaded.
				return (m_threadingmodel == 1 ? true : false);
			}
		}

		/// <summary>
		/// Plugin(Feature) Status attribute in class
		/// </summary>
		public eFeatureStatus FeatureStatus
		{
			get
			{
				// Throws NullReferenceException if the plugin object did not implement
				// SYTERELFeature or returns a null status; an unmapped string gives unknown.
				string featurestatus = SYTERELFeatureInstance.GetAttribute(IWWFEATURE_STATUS_ATTR).ToLower();

				if (!FeatureStringToFeatureStatus.ContainsKey(featurestatus))
				{
					System.Diagnostics.Trace.WriteLine(featurestatus + " is not a valid status");
                    return (eFeatureStatus.unknown);
				}

				return ((eFeatureStatus)FeatureStringToFeatureStatus[featurestatus]);
			}
		}

		/// <summary>
		/// Get feature status attribute other or this plugin
		/// </summary>
		/// <param name=" product "> product name </param>
		/// <param name=" feature "> feature name </param>
		/// <returns> feature status </returns>
		private string GetExtFeatureStatus(string product, string feature)
		{
			CustomLogger.LogTrace("Function GetExtFeatureStatus Begin");

			// PluginList must have been set, which LoadFeatureCaller does, before any status
			// lookup; otherwise this throws.
			foreach (FeaturePluginCollection fpc in m_ProductPlugins)
			{
				if (fpc.m_Productname == product)
				{
					foreach (FeaturePlugin fp in fpc)
					{
						if (fp.NameOfMsiFeature == feature)
						{
							object c = fp.ClassObject;
							SYTERELPluginInterfaces.SYTERELFeature fi = (c as SYTERELPluginInterfaces.SYTERELFeature);

							// Returns the first match that implements the interface; the End trace
							// is logged only when nothing matched.
							if (fi != null)
							{
								return (fi.GetAttribute(IWWFEATURE_STATUS_ATTR));
							}
						}
					}

				}
			}

			CustomLogger.LogTrace("Function GetExtFeatureStatus End");
			return (null);
		}

		/// <summary>
		/// Method for get feature status attribute other or this plugin for GetFeaturePluginStatus_delegate
		/// </summary>
		/// <param name=" product "> product name </param>
		/// <param name=" feature "> feature name </param>
		public string GetFeaturePluginStatus(string product, string feature)
		{
			return (GetExtFeatureStatus(product, feature));
		}

		#region private method

		/// <summary>
		/// implements SYTERELFeatureHost interface
		/// </summary>
		/// <param name=" request "> request string from plugin </param>
		/// <param name=" data1 "> data1 string </param>
		/// <param name=" data2 "> data2 string </param>
		string SYTERELFeatureHost.GetHostInfo(string request, string data1, string data2)
		{
			string response = null;
	
			switch (request.ToLower())
			{
				case "featurestatus":
					return (GetExtFeatureStatus(data1, data2));
		
				case "silent":
					if (m_RunningSilent)
					{
						return("true");
					}
					return ("false");
		
				case "remove":
					if (m_Removing)     {
						return("true");
					}
					return("false");
		
				case "setconfigurebuttonenabled":
					if (HostConfigForm != null && (data1.ToLower() == "true"))
					{
						HostConfigForm.SetConfigureButton(true);
						break;
					}
				
					if (HostConfigForm != null && (data1.ToLower() == "false"))
					{
						HostConfigForm.SetConfigureButton(false);
						break;
					}
				
					break;
				
				case "upgrading":
					switch (MyUpgradeStatus)
					{
						case CommandLineParser.UpgradeStatus.Unknown:
							return("unknown");
					
						case CommandLineParser.UpgradeStatus.Upgrading:
							return("true");
					
						case CommandLineParser.UpgradeStatus.NotUpgrading:
							return("false");
					
						default:
							break;
					}
				
					break;

                case "installaction":
                    return (installAction);
				
				default:
					break;
			}
			
			return (response);
		}
		#endregion//end hothelper
	}

	#endregion

	#region MsiFeature
	/// <summary>
	/// MsiFeatureList Class
	/// Facade for msi feature list check.
	/// </summary>
	internal class MsiFeatureList
	{
		List<string> FeatList;
	
		/// <summary>
		/// MsiFeatureList Constructor
		/// </summary>
		/// <param name=" ProductGuid "> Product GUID </param>
		public MsiFeatureList(string ProductGuid)
		{
			CustomLogger.LogTrace("Constructor MsiFeatureList Begin");
			FeatList = new List<string>();
			// 39 characters is the buffer size given for each feature and parent name.
			StringBuilder sb = new StringBuilder(39);
			StringBuilder sb2 = new StringBuilder(39);
			int iFeatureStep = 0;
			MSI_h.FLAGS f = MSI_h.FLAGS.ERROR_SUCCESS;
	
			f = MSI_h.MsiEnumFeatures(ProductGuid, iFeatureStep, sb, sb2);
	
			// When the first call fails, for example with an unknown product, the list stays
			// empty.
			if (f.Equals(MSI_h.FLAGS.ERROR_SUCCESS))
			{
				FeatList.Add(sb.ToString().ToLower());
			}
			else
			{
				return;
			}
	
			// Any result other than success, including ERROR_NO_MORE_ITEMS, returns through the
			// else branch, so the End trace is never logged.
			while (f != MSI_h.FLAGS.ERROR_NO_MORE_ITEMS)
			{
				iFeatureStep++;
				f = MSI_h.MsiEnumFeatures(ProductGuid, iFeatureStep, sb, sb2);
	
				if (f.Equals(MSI_h.FLAGS.ERROR_SUCCESS))
				{
					FeatList.Add(sb.ToString().ToLower());
				}
				else	{
					return;
				}
			}
	
			CustomLogger.LogTrace("Constructor MsiFeatureList End");
		}
	
		/// <summary>
		/// Is product feature exist ?
		/// </summary>
		/// <param name=" Feature "> MSI feature name </param>
		/// <returns> Is exist product feature </returns>
		public bool ProductHasFeature(string Feature)
		{
			// The names are stored in lowercase, so this check ignores case.
			string f = Feature.ToLower();
			return(FeatList.Contains(f));
		}
	}
	#endregion

	/// <summary>
	/// MSI Header
	/// DLL Import MSI.DLL
	/// </summary>
	public class MSI_h
	{
		[DllImport("Msi.dll")]
		public static extern FLAGS MsiEnumFeatures (string szProduct, int iFeatureIndex, StringBuilder lpFeatureBuf, StringBuilder lpParentBuf);

		public enum FLAGS : uint
		{
			ERROR_BAD_CONFIGURATION = 1610,
			ERROR_INVALID_PARAMETER = 87,
			ERROR_NO_MORE_ITEMS = 259,
			ERROR_SUCCESS = 0,
			ERROR_UNKNOWN_PRODUCT = 1605,
		}
	}
}
