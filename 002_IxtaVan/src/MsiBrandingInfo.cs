/*
 * Reads branding XML, sets each MSI's transform name and gathers the table edits into the shared
 * state. A core-software setup reads a Products file and resolves one branding file per child
 * node. Any other setup reads a single file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml ;
using System.IO;
using System.Diagnostics;

namespace IxtaVan
{
	/// <summary>
	/// Reads the MSI branding information for the installation.
	/// </summary>
	public class MSIBrandingInfo
	{
		private Hashtable props;
		private List<MsiTableData> msiTableData ;

		public MSIBrandingInfo(Hashtable _props)
		{

			props=_props;
		}

		public void ReadMSIBrandInfo(MsiCollection MSIList)
		{
			
			// The install action must be present as a boxed int, or the cast throws.
			int iAction = (int) props[StateConstants.INSTALLACTION];
			string dir = System.IO.Path.GetDirectoryName (props[StateConstants.XMLFILE] as string);
			string brandmsiSource = System.IO.Path.Combine (dir, GetBrandingMSIPath ());
			// A missing top-level file ends the call and leaves the stored branding list as it
			// was.
			if (!System.IO.File.Exists (brandmsiSource))
			{
				Trace.WriteLine ("MSIBrandingInfo: Branding XML file doesn't exists: " + brandmsiSource, TraceEventType.Error.ToString ());
				return;

			}

			// Any value except "no" (in any case) takes the multi-file branch. A missing value
			// falls through to the single-file read.
			if (props[StateConstants.ISCORESW] != null && props[StateConstants.ISCORESW].ToString().ToLower() != "no") {

				XmlDocument brandXMLdoc = new XmlDocument ();
				try{
					brandXMLdoc.Load (brandmsiSource);
				}
				catch (System.Exception e){
					Trace.WriteLine("MSIBrandingInfo: Failed to open XmlDocument " + brandmsiSource + " " + e.Message, TraceEventType.Warning.ToString());
					return;
				}

				XmlNode rootnode = brandXMLdoc.SelectSingleNode("Products");

				if (rootnode != null)
				{
					XmlNodeList products = rootnode.ChildNodes;
					// Holds the path read last, so a node that resolves to the same path as the
					// previous node is not read twice. Only back-to-back repeats are skipped.
					String curPath = "";
					foreach (XmlNode node in products)
					{
						string BrandXMLFilePath = dir;
						if (node.Name.ToLower() == "productref")
						{
							XmlNode productRefNode = null;
							//Install form tree, productref in core sw should have ownerguid attribute
							if (iAction == 1)
							{
								//Getting the complete parent path as we are going to get new path from ownerguild
								BrandXMLFilePath = Path.GetDirectoryName(BrandXMLFilePath);
								// For install action 1, the ownerguid value is taken relative to
								// the parent of the XML folder. For example, folder X\Setup with
								// ownerguid G gives X\G plus the branding path.
								productRefNode = node.Attributes.GetNamedItem("ownerguid");
							}
							else
							{
								productRefNode = node.Attributes.GetNamedItem("location");                               
							}
							// If the attribute is missing, the branding file is looked up in the
							// base folder itself.
							if (productRefNode != null)
							{
								//Get the complete path for the productref folder.
								BrandXMLFilePath = Path.Combine(BrandXMLFilePath, productRefNode.Value);
							}
							// A node other than productref keeps brandmsiSource from the previous
							// node, or the top-level file if none came before.
							brandmsiSource = Path.Combine(BrandXMLFilePath,GetBrandingMSIPath ());
						}
						
						if (curPath == brandmsiSource)
							continue;
						
						List<MsiTableData> msiTableDataTemp = ReadBrandXML (brandmsiSource, MSIList);
						curPath = brandmsiSource;
						// The first list read becomes the stored list, and later lists are
						// appended to it.
						if (msiTableData == null)
						{
							msiTableData = msiTableDataTemp;
						}
						else
						{
							foreach (MsiTableData mt in msiTableDataTemp)
							{
								msiTableData.Add (mt);
							}
						}
					}
				}
				else
				{
					Trace.WriteLine ("Incorrect branding XML file " + Path.GetFileName(brandmsiSource) + " is supplied ", TraceEventType.Warning.ToString ());
				}
			}
			else {
				msiTableData = ReadBrandXML (brandmsiSource,MSIList);
			}

			// State is updated only when some file was read. Otherwise any earlier list stays in
			// place.
			if (msiTableData != null && msiTableData != null)
			{
				props[StateConstants.LISTMSIBRANDINFO] = msiTableData;
			}
		}

		private List<MsiTableData> ReadBrandXML (String brandXMLPath, MsiCollection MSIList)
		{       

			// Parses the file, gives every MSI that has product info its transform name, and
			// returns that file's table edits.
			BrandXMLReader brandXML = new BrandXMLReader (brandXMLPath);
			brandXML.ParseXML ();
			foreach (MsiForInstall ms in MSIList)
			{
				MsiProductInfo prodInfo = brandXML.GetMsiProductInfo (ms.MSIProductGuid);
				if (prodInfo != null)
					if (ms.MSIProductGuid == prodInfo.ProductGuid)
						ms.msiTransformName = prodInfo.TransformName;
			}

			return brandXML.GetMsiTableData ();			
		}

		private string GetBrandingMSIPath()
		{
			string MSIPath = string.Empty;
			MSIPath = props[StateConstants.MSIBRANDING_PATH] as string;			
			string dir = System.IO.Path.GetDirectoryName (props[StateConstants.XMLFILE] as string);
			// The configured path is used only if it is set and the file exists under the XML
			// folder. Otherwise the fixed default path is used.
			if (!string.IsNullOrEmpty(MSIPath) && System.IO.File.Exists(Path.Combine( dir,MSIPath)))
			{
				Trace.WriteLine ("branding MSI Path is " + MSIPath, TraceEventType.Information.ToString ());
				return MSIPath;
			}
			else
			{
				Trace.WriteLine ("branding MSI Path is External\\Branding\\MSIBrandingInfo.xml", TraceEventType.Information.ToString ());
				return MSIPath = "External\\Branding\\MSIBrandingInfo.xml";
			}
		}
	}

	public class MsiTableData
	{
		public String TableName;
		public String IdentifierColumn;
		public String IdentifierColumnVal;
		public String ChangeColumn;
		public String OldValue;
		public String NewValue;
		public String ProductGuid;
		public String QueryType;
	};

	public class MsiProductInfo
	{
		public String ProductName;
		public String ProductGuid;
		public String MsiFileName;
		public String TransformName;
	};
}
