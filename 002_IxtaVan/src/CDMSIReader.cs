/*
 * Reads four values (ProductCode, ProductName, ProductVersion, UpgradeCode) from the Property
 * table of an MSI package through the native msi.dll API and exposes them as read-only strings.
 * All the work happens once, in the constructor. readMsi adjusts the path, opens the database
 * read-only, opens and executes one view per property, fetches the row from each view and copies
 * column 1 into a buffer. Any value that cannot be read keeps its default of "Unknown", so callers
 * always get a string back, even when the file is missing or a query fails.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;
using System.Security;

namespace IxtaVan
{
#pragma warning disable 1591
  public class CDMSIReader
  {
    /// <summary>
    /// Passed as the persist argument of MsiOpenDatabase, where 0 opens the database read-only, so
    /// the package on disk is not changed.
    /// </summary>
    private const int MSIDBOPEN_READONLY = 0;
    /// <summary>
    /// Each query selects a single column, so field 1 of the fetched record holds the property
    /// value; a property absent from the table produces no row to fetch.
    /// </summary>
    private const string qProductCode  = "SELECT `Value` FROM `Property` WHERE `Property`='ProductCode'";
    private const string qProductName  = "SELECT `Value` FROM `Property` WHERE `Property`='ProductName'";
    private const string qVersion      = "SELECT `Value` FROM `Property` WHERE `Property`='ProductVersion'";
    private const string qUpgradeCode  = "SELECT `Value` FROM `Property` WHERE `Property`='UpgradeCode'";

    [DllImport("msi.dll", EntryPoint = "MsiOpenDatabase", SetLastError = true)]
    public static extern int MsiOpenDatabase(string dbPath, int persist, ref IntPtr dbHandle);

    [DllImport("msi.dll", EntryPoint = "MsiDatabaseOpenView", SetLastError = true)]
    public static extern int MsiDatabaseOpenView(IntPtr database, string query, out IntPtr view);

    [DllImport("msi.dll", EntryPoint = "MsiViewExecute", SetLastError = true)]
    public static extern int MsiViewExecute(IntPtr view, int record);

    [DllImport("msi.dll", EntryPoint = "MsiViewFetch", SetLastError = true)]
    public static extern int MsiViewFetch(IntPtr view, out IntPtr record);

    [DllImport("msi.dll", EntryPoint = "MsiRecordGetString", SetLastError = true)]
    public static extern int MsiRecordGetString(IntPtr record, uint field, System.Text.StringBuilder valueBuf, ref uint valueBufSize);

    [DllImport("msi.dll", EntryPoint = "MsiGetLastErrorRecord", SetLastError = true)]
    public static extern int MsiGetLastErrorRecord();

    [DllImport("msi.dll", EntryPoint = "MsiCloseHandle", CharSet = CharSet.Auto)]
    private static extern uint MsiCloseHandle(IntPtr handle);

    /// <summary>
    /// Defaults that the properties return whenever the matching read does not succeed.
    /// </summary>
    private string ProductCode = "Unknown";
    private string ProductName = "Unknown";
    private string ProductVersion = "Unknown";
    private string UpgradeCode = "Unknown";
    private string MSIFile = "";

    [SecuritySafeCritical]
    [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
      Justification = "Reviewed")]
    public CDMSIReader(string MSIFileName)
    {
      // The whole read happens here, so constructing the object does file and msi.dll I/O; the
      // properties afterwards only return the stored strings.
      MSIFile = MSIFileName;
      readMsi(MSIFile);
    }

    [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
      Justification = "Reviewed")]
    [SecuritySafeCritical]
    private void readMsi(string fileName)
    {
      // Only an ".exe" extension becomes ".msi"; folder names are left as they are.
      string MSIQuery = Path.GetExtension(fileName).Equals(".exe", StringComparison.OrdinalIgnoreCase) ? Path.ChangeExtension(fileName, "msi") : fileName;
      // Example: C:\Setup\app.exe has first become C:\Setup\app.msi, and the next line doubles
      // each separator, giving C:\\Setup\\app.msi, which is what File.Exists and MsiOpenDatabase
      // receive. A path starting with a backslash, such as \\srv\share\app.msi, first has each
      // double backslash collapsed to one, giving \srv\share\app.msi, before that doubling.
      if (MSIQuery.StartsWith("\\"))
        MSIQuery = MSIQuery.Replace(@"\\", @"\");
      string newPath = MSIQuery.Replace(@"\", @"\\");
      System.Diagnostics.Trace.WriteLine("In readMsi, msi file path is " + fileName, System.Diagnostics.TraceEventType.Information.ToString());
      // When the file is absent nothing is opened; the four values stay Unknown and only a trace
      // line is written.
      if (File.Exists(newPath))
      {
        IntPtr dbHandle = IntPtr.Zero;
        int retVal;
        retVal = MsiOpenDatabase(newPath, MSIDBOPEN_READONLY, ref dbHandle);
        // msi.dll functions return 0 (ERROR_SUCCESS) on success; any other code leaves every value
        // at its default and is only traced.
        if (retVal == 0)
        {
          IntPtr prodCodeQueryHandle;
          IntPtr prodNameQueryHandle;
          IntPtr prodVerQueryHandle;
          IntPtr upgradeCodeQueryHandle;

          int retValPC = MsiDatabaseOpenView(dbHandle, qProductCode, out prodCodeQueryHandle);
          int retValPN = MsiDatabaseOpenView(dbHandle, qProductName, out prodNameQueryHandle);
          int retValPV = MsiDatabaseOpenView(dbHandle, qVersion, out prodVerQueryHandle);
          int retValUC = MsiDatabaseOpenView(dbHandle, qUpgradeCode, out upgradeCodeQueryHandle);
          // All four views must open before any is executed, and all four must execute before any
          // row is fetched; one failure means none of the values is read.
          if (retValPC == 0 && retValPN == 0 && retValPV == 0 && retValUC == 0)
          {
            retValPC = MsiViewExecute(prodCodeQueryHandle, 0);
            retValPN = MsiViewExecute(prodNameQueryHandle, 0);
            retValPV = MsiViewExecute(prodVerQueryHandle, 0);
            retValUC = MsiViewExecute(upgradeCodeQueryHandle, 0);
            if (retValPC == 0 && retValPN == 0 && retValPV == 0 && retValUC == 0)
            {
              IntPtr prdCodeRecord;
              IntPtr prdNameRecord;
              IntPtr prdVerRecord;
              IntPtr upgCodeRecord;

              // One fetch per view, because Property is keyed by property name and each query can
              // match at most one row.
              MsiViewFetch(prodCodeQueryHandle, out prdCodeRecord);
              MsiViewFetch(prodNameQueryHandle, out prdNameRecord);
              MsiViewFetch(prodVerQueryHandle, out prdVerRecord);
              MsiViewFetch(upgradeCodeQueryHandle, out upgCodeRecord);

              // Create the value buffer.
              if (retVal == 0)
              {
                StringBuilder prodCodeValueBuf = new StringBuilder(2048, 2048);
                StringBuilder prodNameValueBuf = new StringBuilder(2048, 2048);
                StringBuilder prodVerValueBuf = new StringBuilder(2048, 2048);
                StringBuilder upgradeCodeValueBuf = new StringBuilder(2048, 2048);

                // The lengths go in as the buffer capacity in characters and come back as the
                // value's length. A value that does not fit makes MsiRecordGetString return a
                // non-zero code (ERROR_MORE_DATA), so that property stays Unknown and is not
                // truncated.
                uint PCLength = 2048;
                uint PNLength = 2048;
                uint PVLength = 2048;
                uint UCLength = 2048;
                retValPC = MsiRecordGetString(prdCodeRecord, 1, prodCodeValueBuf, ref PCLength);
                retValPN = MsiRecordGetString(prdNameRecord, 1, prodNameValueBuf, ref PNLength);
                retValPV = MsiRecordGetString(prdVerRecord, 1, prodVerValueBuf, ref PVLength);
                retValUC = MsiRecordGetString(upgCodeRecord, 1, upgradeCodeValueBuf, ref UCLength);

                if (retValPC == 0)
                  ProductCode = prodCodeValueBuf.ToString();
                if (retValPN == 0)
                  ProductName = prodNameValueBuf.ToString();
                if (retValPV == 0)
                  ProductVersion = prodVerValueBuf.ToString();
                if (retValUC == 0)
                  UpgradeCode = upgradeCodeValueBuf.ToString();

                // Views and records are released here; the database handle is closed afterwards,
                // outside this block.
                MsiCloseHandle(prodCodeQueryHandle);
                MsiCloseHandle(prodNameQueryHandle);
                MsiCloseHandle(prodVerQueryHandle);
                MsiCloseHandle(upgradeCodeQueryHandle);
                MsiCloseHandle(prdCodeRecord);
                MsiCloseHandle(prdNameRecord);
                MsiCloseHandle(prdVerRecord);
                MsiCloseHandle(upgCodeRecord);
              }
            }
          }
          MsiCloseHandle(dbHandle);
        }
        else
          System.Diagnostics.Trace.WriteLine("CDMSIReader Opening "  + newPath + " returned error " + retVal.ToString(), System.Diagnostics.TraceEventType.Information.ToString());
      }
      else
      {
        System.Diagnostics.Trace.WriteLine("CDMsiReader file" + newPath + " not available", System.Diagnostics.TraceEventType.Information.ToString());
        
      }
    }

    /// <summary>
    /// Values are fixed after construction; each getter returns either the string read from the
    /// package or Unknown.
    /// </summary>
    public string CDProductCode
    {
      get
      {
        return ProductCode;
      }
    }

    public string CDProductName
    {
      get
      {
        return ProductName;
      }
    }

    public string CDVersion
    {
      get
      {
        return ProductVersion;
      }
    }

    public string CDUpgradeCode
    {
      get
      {
        return UpgradeCode;
      }
    }
  }
#pragma warning restore 1591
}
