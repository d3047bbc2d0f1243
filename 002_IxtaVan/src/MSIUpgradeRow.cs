/*
 * Holds one row of an MSI Upgrade table and decides whether an installed product version falls
 * inside that row's version range. It honours the row's attribute bits for detect-only, inclusive
 * bounds and feature migration.
 */
using System;

namespace IxtaVan
{
  /// <summary>
  /// Represents a row in an MSI's upgrade table
  /// </summary>
#pragma warning disable 1591
  public class MsiUpgradeRow
  {
    private String UpgradeCode;
    private String VersionMin;
    private String VersionMax;
    private int Atts;
    private char[] periods;
    /// <summary>
    /// Public and static, so it is shared by every row. This class only ever sets it to true, when
    /// an installed version equals VersionMin or VersionMax, and CheckInstalledProducts reads it.
    /// </summary>
    public static bool bSameVersion;

    public String UpgradeCodeGuid
    {
      get
      {
        return UpgradeCode;
      }
    }

    public int Attrs
    {
      get
      {
        return Atts;
      }
    }

    public override String ToString()
    {
      String s = "Upgrade table entry: " + UpgradeCode + " VMin:" + VersionMin + " Vmax:" + VersionMax + " Atts:" + Atts.ToString();
      return s;
    }

    private int msidbUpgradeAttributesMigrateFeatures = 1;
    private int msidbUpgradeAttributesOnlyDetect = 2;
    private int msidbUpgradeAttributesVersionMinInclusive = 256;
    private int msidbUpgradeAttributesVersionMaxInclusive = 512;

    public MsiUpgradeRow(String _upgradecode, String _versionmin, String _versionmax, int _atts)
    {
      UpgradeCode = _upgradecode;
      VersionMin = _versionmin;
      VersionMax = _versionmax;
      if (String.IsNullOrEmpty(VersionMax))
      {
        System.Diagnostics.Trace.WriteLine("VersionMax is null or empty", System.Diagnostics.TraceEventType.Information.ToString());
        // An empty VersionMax means no upper bound, so a large version is used as the ceiling.
        VersionMax = "99999.9999.9999";
      }
      
      Atts = _atts;
      periods = new char[] {'.'};
    }

    public bool WillMigrateFeatures
    {
      get
      {
        return (Atts & msidbUpgradeAttributesMigrateFeatures) > 0;
      }
    }

    /// <summary>
    /// Determines if this upgrade row applies to the specified version of a product
    /// </summary>
    /// <param name="InstalledVersion">The version of the product on the user's machine</param>
    public int WillUpgradeVersion(String InstalledVersion)
    {
      // Returns -1 when the version is out of range or the row is detect-only, 1 when it is in
      // range, and 3 when it is in range and MigrateFeatures is set. Example: Atts 257
      // (MigrateFeatures plus VersionMinInclusive), VersionMin 1.0, no VersionMax and installed
      // 1.0. The minimum comparison gives 0, which passes through the inclusive bit. The installed
      // version is below 99999.9999.9999, so the result is 3.
      if ((Atts & msidbUpgradeAttributesOnlyDetect) > 0)
        return -1;
      CompareVersionStrings c = new CompareVersionStrings(InstalledVersion, VersionMin,3);
      int i = c.Comparison();
      if (i == 0)
        bSameVersion = true;
      // Installed Version < Msi minimum version
      if (i == -1)
        return -1;
      if ((i == 1) || ((i == 0) && ((Atts & msidbUpgradeAttributesVersionMinInclusive) > 0)))
      {
        CompareVersionStrings h = new CompareVersionStrings(InstalledVersion, VersionMax,3);
        i = h.Comparison();
        if (i == 0)
          bSameVersion = true;
        // Installed Version > Msi maximum version
        if (i > 1)
          return -1;
        if ((i == -1) || ((i == 0) && ((Atts & msidbUpgradeAttributesVersionMaxInclusive) > 0)))
        {
          if (WillMigrateFeatures)
            return 3;
          return 1;
        }
      }
      return -1;
    }
  }
#pragma warning restore 1591
}
