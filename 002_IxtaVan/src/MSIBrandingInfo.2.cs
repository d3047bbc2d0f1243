/*
 * Collects MSI branding data for the setup. It finds a branding XML file relative to the setup XML
 * and parses it with BrandXMLReader. It then stores a transform name on each matching
 * MsiForInstall in the supplied collection and publishes the combined table rows in the shared
 * state under LISTMSIBRANDINFO. In a bundling setup (ISCORESW present and not "no"), the top-level
 * branding file is instead read as a list of products. The branding file in each referenced
 * product folder is parsed and its rows are appended. GetBrandingMSIPath supplies the relative
 * file name used at every location.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Diagnostics.CodeAnalysis;


namespace IxtaVan
{
#pragma warning disable 1591
  public class MSIBrandingInfo
  {
    /// <summary>
    /// Shared state table; it is read for the install action, setup XML path and branding path, and
    /// it receives the result.
    /// </summary>
    private Hashtable props;
    private List<MsiTableData> msiTableData;
    public MSIBrandingInfo(Hashtable _props)
    {
      props = _props;
    }

    public void ReadMSIBrandInfo(MsiCollection MSIList)
    {
      // Unboxed directly, so the state must hold an int under INSTALLACTION.
      int InstallAction = (int)props[StateConstants.INSTALLACTION];
      
      String xmlFilePath = Path.GetDirectoryName(props[StateConstants.XMLFILE] as String);
      String brandXMLPath = Path.Combine(xmlFilePath, GetBrandingMSIPath());

      // The top-level branding file must exist even in the bundling case; without it nothing is
      // stored in the state.
      if (!File.Exists(brandXMLPath))
      {
        Trace.WriteLine("MSIBrandingInfo: Branding XML file doesn't exists: " + brandXMLPath, System.Diagnostics.TraceEventType.Error.ToString());
        return;
      }

      //Checking if bundling scenario or not
      if (props[StateConstants.ISCORESW] != null && props[StateConstants.ISCORESW].ToString().ToLower() != "no")
      {
        //Loading the xml file
        XmlDocument xmlDoc = new XmlDocument();
        try
        {
          xmlDoc.Load(brandXMLPath);
        }
        catch (Exception ex)
        {
          Trace.WriteLine("MSIBrandingInfo: Failed to open XmlDocument " + brandXMLPath + " " + ex.Message, System.Diagnostics.TraceEventType.Warning.ToString());
          return; //returning since Xml doc can't be opened
        }

        //Get to root register
        XmlNode productsNode = xmlDoc.SelectSingleNode("Products");
        if (productsNode != null)
        {
          XmlNodeList productNodeList = productsNode.ChildNodes;
          // Holds the last path read so the same file is not parsed twice in a row; only
          // consecutive repeats are skipped.
          string previousPath = ""; //this has been done since in IdServices, this file is added for every product though it is same
          foreach (XmlNode node in productNodeList)
          {

            string rootPath = xmlFilePath;

            // With InstallAction 1, the product folder is found under the parent of the setup XML
            // directory, using the ownerguid attribute; otherwise it is found under the setup XML
            // directory, using the location attribute. Example: setup XML in D:\Kit\Setup with
            // location "ProdA" gives D:\Kit\Setup\ProdA plus the branding relative path. A child
            // that is not productref reuses the previous brandXMLPath.
            if (node.Name.ToLower() == "productref")
            {
              XmlNode productRefNode = null;
              if (InstallAction == 1)
              {
                rootPath = Path.GetDirectoryName(rootPath);
                productRefNode = node.Attributes.GetNamedItem("ownerguid");
              }
              else
               productRefNode = node.Attributes.GetNamedItem("location");

              if (productRefNode != null)
              {
                rootPath = Path.Combine(rootPath, productRefNode.Value); 
              }

              brandXMLPath = Path.Combine(rootPath, GetBrandingMSIPath());
            }
     
            if (previousPath == brandXMLPath)
              continue;
            List<MsiTableData> tempMsiTableData = ReadBrandXML(brandXMLPath, MSIList);
            previousPath = brandXMLPath;

            //store the data into msiInfo
            if (msiTableData == null)
              msiTableData = tempMsiTableData;
            else
            {
              foreach(MsiTableData msidata in tempMsiTableData)
                msiTableData.Add(msidata);
            }
          }
        }
        else
        {
          Trace.WriteLine("Incorrect branding XML file " + Path.GetFileName(brandXMLPath) + " is supplied ", System.Diagnostics.TraceEventType.Warning.ToString());         
        }
      }
      else
      {
        msiTableData = ReadBrandXML(brandXMLPath, MSIList);
      }

      // Set only when some branding data was read; otherwise any existing LISTMSIBRANDINFO entry
      // is left as it is.
      if (msiTableData != null && msiTableData != null)
      {
        props[StateConstants.LISTMSIBRANDINFO] = msiTableData;
      }
    }

    /// <summary>
    /// Parses one branding file and sets msiTransformName on each MSI in MSIList whose product GUID
    /// has an entry in that file, then returns that file's table rows.
    /// </summary>
    private List<MsiTableData> ReadBrandXML(String brandXMLPath, MsiCollection MSIList)
    {
      BrandXMLReader brandXMLReader = new BrandXMLReader(brandXMLPath);
      brandXMLReader.ParseXML();
      foreach (MsiForInstall msi in MSIList)
      {
        MsiProductInfo msiProductInfo = brandXMLReader.GetMsiProductInfo(msi.MSIProductGuid);
        if (msiProductInfo != null)
        {
          if ((msi.MSIProductGuid == msiProductInfo.ProductGuid))
              msi.msiTransformName = msiProductInfo.TransformName;
        }
      }
      return brandXMLReader.GetMsiTableData();
    }

    /// <summary>
    /// Returns a path relative to the setup XML directory. That is the configured MSIBRANDING_PATH
    /// if the file exists there; otherwise it is the default External\Branding\MSIBrandingInfo.xml,
    /// whose existence is not tested here.
    /// </summary>
    private string GetBrandingMSIPath()
    {
      string brandingXMLPath = String.Empty;

      brandingXMLPath = props[StateConstants.MSIBRANDING_PATH] as string;
      String xmlPath = Path.GetDirectoryName(props[StateConstants.XMLFILE] as String);

      // Existence is tested against the setup XML directory, even when the caller later combines
      // the result with a product folder.
      if (!string.IsNullOrEmpty(brandingXMLPath) && File.Exists(Path.Combine(xmlPath, brandingXMLPath)))
      {
        Trace.WriteLine("branding MSI Path is " + brandingXMLPath, System.Diagnostics.TraceEventType.Information.ToString());
        return brandingXMLPath;
      }

      Trace.WriteLine("branding MSI Path is " + @"External\Branding\MSIBrandingInfo.xml", System.Diagnostics.TraceEventType.Information.ToString());
      return brandingXMLPath = @"External\Branding\MSIBrandingInfo.xml";
    }
  }

  /// <summary>
  /// One row of branding data, as returned in the list from BrandXMLReader.GetMsiTableData.
  /// </summary>
  public class MsiTableData
  {
    public string TableName;
    public string IdentifierColumn;
    public string IdentifierColumnVal;
    public string ChangeColumn;
    public string OldValue;
    public string NewValue;
    public string ProductGuid;
    public string QueryType;
  }

  
  /// <summary>
  /// Product entry returned by BrandXMLReader.GetMsiProductInfo; only ProductGuid and TransformName
  /// are used in this file.
  /// </summary>
  public class MsiProductInfo
  {
    public string ProductName;
    public string ProductGuid;
    public string MsiFileName;
    public string TransformName;
  }
#pragma warning restore 1591
}
