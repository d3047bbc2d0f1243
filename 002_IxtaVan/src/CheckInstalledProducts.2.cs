using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Security;
using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;

namespace IxtaVan
{
  /// <summary>
  /// Gets information on what, if any, products are already installed based on checking MSI product guids.
  /// Generates a class AnInstalledProduct for each product found and adds it to the AlreadyInstalled list
  /// Also checks if any MSIs in the setup are upgrading products on the user's machine and add to the list
  /// WillBeUpgraded
  /// </summary>
#pragma warning disable 1591
  public class CheckInstalledProducts
  {
    private Hashtable State;
    private LocalizedStrings lss;
    private List<String> ProductCodes;
    private List<AnInstalledProduct> AlreadyInstalled = new List<AnInstalledProduct>();
    // List of products already installed that will be upgraded by an MSI in the setup
    private List<AnInstalledProduct> WillBeUpgraded = new List<AnInstalledProduct>();

    // keeps track of ProductCodes of products that will be upgraded
    private Hashtable ProductCodesThatWillBeUpgraded = new Hashtable();

    private int msidbUpgradeAttributesOnlyDetect = 2;
    private int msidbUpgradeAttributesVersionMinInclusive = 256;

    /// <summary>
    /// Returns the result of checking the ProductCodes from the xml and opening msi's to see what products are 
    /// already installed on user's machine and what products will be upgraded by msi's in the setup
    /// </summary>
    public enum UpgradeType { None, AllMsis, SomeMsis, Error };

    public CheckInstalledProducts(Hashtable _state)
    {
      State = _state;
      // Both lookups use "as", so a missing or wrong-typed state entry leaves the field null and
      // fails later on use.
      ProductCodes = State[StateConstants.LISTMSIPRODUCTGUIDS] as List<String>;
      lss = State[StateConstants.LOCALIZECLASS] as LocalizedStrings;
    }
    #region Run Methods
    /// <summary>
    /// Checks for what products are already installed based on checking MSI guids in the ProductCodes list
    /// </summary>
    [SuppressMessage("Microsoft.Security", "CA2122 oNotIndirectlyExposeMethodsWithLinkDemands",
      Justification = "Reviewed")]
    [SecurityCritical]
   public bool CheckForInstalledProducts()
    {
      // Returns true only when every listed product code was found installed; with an empty list
      // it returns true.
      foreach (String s in ProductCodes)
        ProductIsInstalled(s);
      return (ProductCodes.Count == AlreadyInstalled.Count);
    }
    /// <summary>
    /// Returns true if one of more already installed products is found 
    /// </summary>
    public bool SomeAlreadyInstalled
    {
      get
      {
        return AlreadyInstalled.Count > 0;
      }
    }

    /// <summary>
    /// Builds a string of all products that have been identified as installed
    /// </summary>
    public String InstalledList
    {
      get
      {
        StringBuilder sb = new StringBuilder();
        foreach (AnInstalledProduct p in AlreadyInstalled)
          sb.AppendLine(p.IPName + " " + p.IPVersion);
        return sb.ToString();
      }
    }

    /// <summary>
    /// Builds a string of all products that will be upgraded
    /// </summary>
    public String UpgradedList
    {
      get
      {
        // Keyed by product guid, so a product reached through several upgrade rows or packages is
        // listed once.
        Hashtable h = new Hashtable();
        foreach (AnInstalledProduct p1 in WillBeUpgraded)
        {
          if (!h.Contains(p1.IPGuid))
            h[p1.IPGuid] = p1;
        }
        StringBuilder sb = new StringBuilder();
        foreach (String s in h.Keys)
        {
          AnInstalledProduct p = h[s] as AnInstalledProduct;
          sb.AppendLine(p.IPName + " " + p.IPVersion);
        }
        return sb.ToString();
      }
    }

    /// <summary>
    /// Checks to see if an MSI will upgrade products on the user's machine. 
    /// </summary>
    [SecurityCritical]
    [SuppressMessage("Microsoft.Security", "CA2122 oNotIndirectlyExposeMethodsWithLinkDemands",
   Justification = "Reviewed")]
    public UpgradeType CheckForUpgrades()
    {
      // Anything other than "off" or "on", including a missing value, skips the scan and reports
      // AllMsis, because both counts are still 0.
      String s = State[StateConstants.CHECKFORUPGRADES] as String;
      String version = State[StateConstants.BUILDVERSION] as String;
      int CountMsisUpgraded = 0;
      int CountMsisForInstall = 0;
      // check this property in state.xml
     
      if (String.Compare(s, "off", StringComparison.InvariantCultureIgnoreCase) == 0)
      {
        // With upgrade checks off, a missing build version is still fatal.
        if (string.IsNullOrEmpty(version))
        {
          System.Diagnostics.Trace.WriteLine("build version is empty.", System.Diagnostics.TraceEventType.Error.ToString());
          ReportErrors err = State[StateConstants.REPORTERRORS] as ReportErrors;
          String ps = lss.GetLocalizedTextFor("InstallError");
          String pe = "Installation cannot proceed further. Exiting…";
          err.ReportAnError(ps, pe);
          return UpgradeType.Error;
        }
        else
        {
          System.Diagnostics.Trace.WriteLine("checkForUpgrade attribute is set to off so not checking for upgrades ", System.Diagnostics.TraceEventType.Information.ToString());
          return UpgradeType.None;
        }
      }

      if (String.Compare(s, "on", StringComparison.InvariantCultureIgnoreCase) == 0)
      {
        MsiCollection mc = State[StateConstants.LISTMSIS] as MsiCollection;
        MsiForInstall ms = mc.GetFirstMsi();

        ReadDataFromUpgradeTable(ref CountMsisUpgraded, ref CountMsisForInstall, mc, ref ms);

        // A count of 0 means no related product qualified; -1 means an error was already reported.
        if (CountMsisUpgraded == 0)
          return UpgradeType.None;

        if (CountMsisUpgraded == -1)
          return UpgradeType.Error;

        if (CountMsisUpgraded > 0)
          AddFeaturesbeingUpgraded(CountMsisUpgraded);
      }

      // The count is distinct packages that upgrade at least one installed product, so it is
      // compared directly with CountMsisForInstall.
      if (CountMsisUpgraded == CountMsisForInstall)
        return UpgradeType.AllMsis;
      else
        return UpgradeType.SomeMsis;
    }

    private void AddFeaturesbeingUpgraded(int CountMsisUpgraded)
    {
      System.Diagnostics.Trace.Write(CountMsisUpgraded.ToString() +  " Msis are to be upgraded with product codes:");
      StringBuilder sb = new StringBuilder();
      foreach (DictionaryEntry d in ProductCodesThatWillBeUpgraded)
      {
        sb.AppendFormat("{0},", d.Value);
        System.Diagnostics.Trace.Write(d.Value + " ");
      }
      System.Diagnostics.Trace.WriteLine(" ", System.Diagnostics.TraceEventType.Information.ToString());
      // Removes the trailing comma; callers only reach this with at least one product code stored,
      // so the string is not empty.
      sb.Remove(sb.Length - 1, 1);
      ManageInstallProperties mip = State[StateConstants.INSTALLPROPERTYMANAGER] as ManageInstallProperties;
      // Create an Install Property Install.UpgradeTargets and store the list of product guids in it
      mip.StoreInstallProperty("Install.UpgradeTargets", sb.ToString());
      State[StateConstants.PRODUCTSBEINGUPGRADED] = WillBeUpgraded;
      System.Diagnostics.Trace.WriteLine("Install.UpgradeTargets is " + sb.ToString(),
        System.Diagnostics.TraceEventType.Information.ToString());

    }

    public void ReadDataFromUpgradeTable(ref int CountMsisUpgraded, ref int CountMsisForInstall, MsiCollection mc, ref MsiForInstall ms)
    {
      
      ReportErrors err = State[StateConstants.REPORTERRORS] as ReportErrors;
      while (ms != null)
      {
        CountMsisForInstall++;

        // Each package found is counted before it is opened, so a package that throws is still
        // included in CountMsisForInstall.
        String path = System.IO.Path.GetFullPath(ms.PathTo);
        bool msCounted = false;
        try
        {
          using (QUAVIRA.MSI.Database msiDB = new QUAVIRA.MSI.Database(path, QUAVIRA.MSI.Database.OpenMode.ReadOnly))
          {
            using (QUAVIRA.MSI.View view = msiDB.OpenView("Select `UpgradeCode`, `VersionMin`, `VersionMax`, `Attributes` from `Upgrade`"))
            {
              List<MsiUpgradeRow> mura = new List<MsiUpgradeRow>();
              view.Execute();
              QUAVIRA.MSI.Record record = view.Fetch();
              while (record != null)
              {
                String upgcode = record.GetString(1);
                String vmin = record.GetString(2);
                // version min may be null and not have a value
                if (String.IsNullOrEmpty(vmin))
                  vmin = "0.0";
                String vmax = record.GetString(3);
                int attrs = record.GetInteger(4);
                record.Dispose();
                MsiUpgradeRow mur = new MsiUpgradeRow(upgcode, vmin, vmax, attrs);
                mura.Add(mur);
                System.Diagnostics.Trace.WriteLine("Product " + ms.MSIProductGuid + "'s upgrade " + mur.ToString(),
                  System.Diagnostics.TraceEventType.Information.ToString());
                record = view.Fetch();
              }

              foreach (MsiUpgradeRow m in mura)
              {
                int cnt = 0;
                while (true)
                {
                  // Enumerates products sharing this upgrade code by index until null is returned,
                  // which signals there are no more.
                  String relatedGuid = QUAVIRA.MSI.Installer.EnumRelatedProducts(m.UpgradeCodeGuid, cnt);
                  if (relatedGuid == null)
                    break;
                  int msierror = 0;
                  // Get the version number of the Msi to be upgraded - the version number is stored in the registry by the install engine
                  // using the MSI's version number or the version number resource passed by Breeze
                  String installedVersion = QUAVIRA.MSI.Installer.GetProductInfo(relatedGuid, QUAVIRA.MSI.Installer.INSTALLPROPERTY_VERSIONSTRING, ref msierror);
                  // Error 1605 means the product is not known to the installer, so the related
                  // product is skipped.
                  if (msierror != 1605)
                  {
                    // If this MSI is being upgraded then an existing version of it exists on the user's machine
                    String IName = QUAVIRA.MSI.Installer.GetProductInfo(relatedGuid, QUAVIRA.MSI.Installer.INSTALLPROPERTY_INSTALLEDPRODUCTNAME, ref msierror);
                    String ILoc = QUAVIRA.MSI.Installer.GetProductInfo(relatedGuid, QUAVIRA.MSI.Installer.INSTALLPROPERTY_INSTALLLOCATION, ref msierror);
                    String ILang = QUAVIRA.MSI.Installer.GetProductInfo(relatedGuid, QUAVIRA.MSI.Installer.INSTALLPROPERTY_LANGUAGE, ref msierror);
                    System.Diagnostics.Trace.WriteLine("Related products found " + IName + " " + installedVersion + " at " + ILoc, System.Diagnostics.TraceEventType.Information.ToString());
                    int willUpgrade = m.WillUpgradeVersion(installedVersion);
                    if (willUpgrade > 0)
                    // Installed Version >= Msi minimum version
                    {
                      if (!ProductCodesThatWillBeUpgraded.ContainsKey(relatedGuid))
                        ProductCodesThatWillBeUpgraded.Add(relatedGuid, relatedGuid);
                      ms.UpgradeableVersion = installedVersion;
                      ms.MigratingFeatureStates = willUpgrade == 3;
                      ms.InstalledLocation = ILoc; 
                      ms.IsAnUpgradeTarget = true;
                      AnInstalledProduct aip = new AnInstalledProduct(relatedGuid, installedVersion,
                        IName, ms.MSIProductGuid, ILang);
                      aip.BuildInstalledFeatureList();
                      System.Diagnostics.Trace.WriteLine(ms.MSIProductGuid + " will upgrade installed version " + installedVersion + " of " + IName 
                        + " for " + m.ToString(),
                        System.Diagnostics.TraceEventType.Information.ToString());
                      System.Diagnostics.Trace.WriteLine(IName + " " + installedVersion + " installed features are "
                        + aip.FeatureList + " and migrating feature states is " + willUpgrade.ToString(),
                        System.Diagnostics.TraceEventType.Information.ToString());
                        // Contains uses AnInstalledProduct equality; UpgradedList removes
                        // duplicates by guid in any case.
                        if (!WillBeUpgraded.Contains(aip))
                        WillBeUpgraded.Add(aip);
                      if (!msCounted)
                      {
                        CountMsisUpgraded++;
                        msCounted = true;
                      }
                    }
                    else
                    {
                      System.Diagnostics.Trace.WriteLine(ms.MSIProductGuid + " will not upgrade installed version " + installedVersion
                        + " for " + m.ToString(),
                        System.Diagnostics.TraceEventType.Information.ToString());
                      // Check if this installed version is higher
                      if (!MsiUpgradeRow.bSameVersion && ((m.Attrs & msidbUpgradeAttributesOnlyDetect) == 0) && ((m.Attrs & msidbUpgradeAttributesVersionMinInclusive) == 0))
                      {
                        String HigherVersion = lss.GetLocalizedTextFor("HigherVersionInstallError");
                        String ErrorString = "Higher version of some products are installed on the machine. Installation cannot proceed further. Exiting the setup.";
                        err.ReportAnError(HigherVersion, ErrorString);
                        // -1 tells CheckForUpgrades to return Error; the remaining packages are
                        // not scanned.
                        CountMsisUpgraded = -1;
                        return;
                      }
                    }
                  }
                  cnt++;
                }
              }
            }
            msiDB.Dispose();
            // The next package is fetched only after a successful read; the catch below breaks out
            // of the loop so it does not keep retrying the same package.
            ms = mc.GetNextMsi(ms);
          }
        }
        catch (Exception)
        {
          // Any exception while reading any package ends the whole scan and is reported as an
          // error.
          String ps = lss.GetLocalizedTextFor("InstallError");
          String pe = "Installation cannot proceed further. Exiting…";
          err.ReportAnError(ps, pe);
          CountMsisUpgraded = -1;
          break;
        }

      }
    }
    #endregion
    #region Private Methods
   
    /// <summary>
    /// Queries the install engine to see if a product with a certain product code is already installed
    /// </summary>
    /// <param name="guid">the product code to check against</param>
    [SuppressMessage("Microsoft.Security", "CA2122 oNotIndirectlyExposeMethodsWithLinkDemands",
    Justification = "Reviewed")]
    [SecurityCritical]
    private void ProductIsInstalled(string guid)
    {
      QUAVIRA.MSI.InstallState iState = QUAVIRA.MSI.Installer.QueryProductState(guid);
      // Only products installed for the default user or locally count; advertised or absent
      // products are not added.
      if ((iState == QUAVIRA.MSI.InstallState.Default) || (iState == QUAVIRA.MSI.InstallState.Local))
      {
        int msierror = 0;
        String productName = QUAVIRA.MSI.Installer.GetProductInfo(guid, QUAVIRA.MSI.Installer.INSTALLPROPERTY_INSTALLEDPRODUCTNAME, ref msierror);
        String version = QUAVIRA.MSI.Installer.GetProductInfo(guid, QUAVIRA.MSI.Installer.INSTALLPROPERTY_VERSIONSTRING, ref msierror);
        AlreadyInstalled.Add(new AnInstalledProduct(guid, version, productName, null, null));
        System.Diagnostics.Trace.WriteLine("mingui:Product " + productName + " " + version + " is found to be installed on this machine." + Environment.NewLine, System.Diagnostics.TraceEventType.Information.ToString());
      }
    }
    #endregion
  }
#pragma warning restore 1591
}
