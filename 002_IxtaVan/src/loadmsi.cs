using System;
using System.Text; 

using System.Windows;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;

using System.Xml.Xsl;
using System.Runtime.Serialization.Json;
using System.Runtime.InteropServices;
using System.IO;
using System.Resources;
using System.Security;
using System.Linq;

 
namespace IxtaVan
{
	/// <summary>
	/// Class to get data from the product MSI.  
	/// </summary>
	public class CDMSIReader
	{
		/// <summary>
		/// Zero is the Windows Installer read-only open mode, so reading the package never changes
		/// it.
		/// </summary>
		const int MSIDBOPEN_READONLY = 0;
		string ProductCode = "Unknown";
		string ProductName = "Unknown";
		string ProductVersion = "Unknown";
		string UpgradeCode = "Unknown";
		string MSIFile = "";
		const string qProductCode = "SELECT `Value` FROM `Property` WHERE `Property`='ProductCode'";
		const string qProductName = "SELECT `Value` FROM `Property` WHERE `Property`='ProductName'";
		const string qVersion = "SELECT `Value` FROM `Property` WHERE `Property`='ProductVersion'";
		const string qUpgradeCode = "SELECT `Value` FROM `Property` WHERE `Property`='UpgradeCode'";
		[DllImport("msi.dll", SetLastError = true)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		public static extern int MsiOpenDatabase(string dbPath, Int32 persist, ref IntPtr dbHandle);
		[DllImport("msi.dll", SetLastError = true)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		public static extern int MsiDatabaseOpenView(
	  		IntPtr database, string query, out IntPtr view);
		[DllImport("msi.dll", SetLastError = true)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		public static extern int MsiViewExecute(IntPtr view, Int32 record);
		[DllImportAttribute("msi.dll", SetLastError = true)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		public static extern int MsiViewFetch(IntPtr view, out IntPtr record);
		[DllImport("msi.dll", SetLastError = true)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		public static extern int MsiRecordGetString(
			IntPtr record, uint field, StringBuilder valueBuf, ref uint valueBufSize);
		[DllImport("msi.dll", SetLastError = true)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		public static extern int MsiGetLastErrorRecord();
		[DllImport("msi.dll", CharSet = CharSet.Auto)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		static extern UInt32 MsiCloseHandle(IntPtr handle);
		/// <summary>
		/// The package is read once, here. Each property returns "Unknown" for any value that could
		/// not be read.
		/// </summary>
		[SecuritySafeCritical]
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
		public CDMSIReader(string MSIFileName)
		{
			MSIFile = MSIFileName;
			readMsi(MSIFile);
		}
		[SecuritySafeCritical]
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")] 
		private void readMsi(string fileName)
		{
			// Derives the package path from the setup program's path by swapping the ".exe" extension for ".msi",
			// e.g. C:\setup\Product.exe becomes C:\setup\Product.msi.
			string SearchFile = Path.GetExtension(fileName).Equals(".exe", StringComparison.OrdinalIgnoreCase) ? Path.ChangeExtension(fileName, "msi") : fileName;
			if (SearchFile.StartsWith(@"\"))
			{
				// A path starting with a backslash has each double backslash collapsed first, so
				// \\server\share\a.msi becomes \server\share\a.msi before the next step doubles
				// every backslash again.
				SearchFile = SearchFile.Replace(@"\\", @"\");
			}
			string DQSearchFile = SearchFile.Replace(@"\",@"\\");
			System.Diagnostics.Trace.WriteLine("In readMsi, msi file path is " + fileName, TraceEventType.Information.ToString()); 
			if (File.Exists(DQSearchFile))
			{
				IntPtr databaseHandle = IntPtr.Zero;
				IntPtr viewHandlep; 
				IntPtr viewHandleq;
				IntPtr viewHandlet;
				IntPtr viewHandleu;
				Int32 nRet1 = MsiOpenDatabase(DQSearchFile, MSIDBOPEN_READONLY, ref databaseHandle);
				if (nRet1 == 0)
				{
					Int32 nRetP = MsiDatabaseOpenView(databaseHandle, qProductCode, out viewHandlep);
					Int32 nRetQ = MsiDatabaseOpenView(databaseHandle, qProductName, out viewHandleq);
					Int32 nRetT = MsiDatabaseOpenView(databaseHandle, qVersion, out viewHandlet);
					Int32 nRetU = MsiDatabaseOpenView(databaseHandle, qUpgradeCode, out viewHandleu); 
									
					// All four views must open before any is executed. If any one fails, all four
					// values stay "Unknown".
					if (nRetP == 0 && nRetQ == 0 && nRetT == 0 && nRetU == 0)
					{
						Int32 nRetP1 = MsiViewExecute(viewHandlep, 0);
						nRetQ = MsiViewExecute(viewHandleq, 0);
						nRetT = MsiViewExecute(viewHandlet, 0);
						nRetU = MsiViewExecute(viewHandleu, 0);
						if (nRetP1 == 0 && nRetQ == 0 && nRetT == 0 && nRetU == 0)
						{
							IntPtr hRec;
							MsiViewFetch(viewHandlep, out hRec);
							IntPtr hRecq;
							MsiViewFetch(viewHandleq, out hRecq);
							IntPtr hRect;
							MsiViewFetch(viewHandlet, out hRect);
							IntPtr hRecu;
							MsiViewFetch(viewHandleu, out hRecu);
							if (nRet1 == 0)
							{
								StringBuilder sbProductCode = new StringBuilder(2048, 2048);
								StringBuilder sbProductName = new StringBuilder(2048, 2048);
								StringBuilder sbProductVersion = new StringBuilder(2048, 2048);
								StringBuilder sbUpgradeCode = new StringBuilder(2048, 2048);
								uint sizeSBProductCode = (uint)2048;
								uint sizeSBProductName = (uint)2048;
								uint sizeSBProductVersion = (uint)2048;
								uint sizeSBUpgradeCode = (uint)2048;
								// The size is passed in as the buffer capacity of 2048 characters
								// and updated by the call. A value that does not fit returns a
								// nonzero code, and that property keeps "Unknown".
								Int32 nRetx = MsiRecordGetString(hRec, 1, sbProductCode, ref sizeSBProductCode);
								nRetQ = MsiRecordGetString(hRecq, 1, sbProductName, ref sizeSBProductName);
								nRetT = MsiRecordGetString(hRect, 1, sbProductVersion, ref sizeSBProductVersion);
								nRetU = MsiRecordGetString(hRecu, 1, sbUpgradeCode, ref sizeSBUpgradeCode);
								if (nRetx == 0)
								{
									ProductCode = sbProductCode.ToString();
								}
								if (nRetQ == 0)
								{
									ProductName = sbProductName.ToString();
								}
								if (nRetT == 0) 
								{
									ProductVersion = sbProductVersion.ToString();
								}
								if (nRetU == 0)
								{
									UpgradeCode = sbUpgradeCode.ToString();
								} 
								MsiCloseHandle(viewHandlep);
								MsiCloseHandle(viewHandleq); 
								MsiCloseHandle(viewHandlet);
								MsiCloseHandle(viewHandleu);
								MsiCloseHandle(hRec);
								MsiCloseHandle(hRecq);
								MsiCloseHandle(hRect);
								MsiCloseHandle(hRecu);
							}
						}
					}
					MsiCloseHandle(databaseHandle); 
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("CDMSIReader Opening " + DQSearchFile + " returned error " + nRet1.ToString(),
								  TraceEventType.Information.ToString());
				}
			}else
			{  
				System.Diagnostics.Trace.WriteLine("CDMsiReader file" + DQSearchFile + " not available", 
					TraceEventType.Information.ToString());
  			}
		}
		public string CDProductCode { get { return ProductCode; } }
		public string CDProductName { get { return ProductName; } }
		public string CDVersion { get { return ProductVersion; } }
		public string CDUpgradeCode { get { return UpgradeCode; } }
	}

	/// <summary>
	/// Class to contain the upgrade table data so we can determine if installed version will call out the specified action.
	/// </summary>
	public class  MsiUpgradeRow
	{
		private string UpgradeCode;
		private string VersionMin;
		private string VersionMax;
		private int Atts;
		private char[] periods;
		/// <summary>
		/// Static, so one flag is shared by every row. Each call to WillUpgradeVersion resets it,
		/// and it becomes true when the installed version equals VersionMin or VersionMax.
		/// </summary>
		public static bool bSameVersion = false;
		public string UpgradeCodeGuid { get { return UpgradeCode; } }
		public int Attrs { get {return Atts;}}
		public override string ToString()
		{
			return "Upgrade table entry: " + UpgradeCode + " VMin:" + VersionMin 
				+ " Vmax:" + VersionMax + " Atts:" + Atts.ToString();
		}
		#region  properties
		private bool WillMigrateFeatures {get { return (Atts & msidbUpgradeAttributesMigrateFeatures) > 0; }}
		#endregion

		#region UpgradeRow bit defines
		/// <summary>
		/// Bit values of the Windows Installer Upgrade table Attributes column.
		/// </summary>
		private int msidbUpgradeAttributesMigrateFeatures = 0x0001;
		private int msidbUpgradeAttributesOnlyDetect = 0x002;
		private int msidbUpgradeAttributesVersionMinInclusive = 0x0100;
		private int msidbUpgradeAttributesVersionMaxInclusive = 0x0200;
		#endregion
		
		public MsiUpgradeRow(string _upgradecode, string _versionmin, string _versionmax, int _atts)
		{
			UpgradeCode = _upgradecode; 
			VersionMin = _versionmin; 
			VersionMax = _versionmax;
			//Add a huge VersionMax if the MSI has no VersionMax defined
			if (string.IsNullOrEmpty(VersionMax))
			{
				System.Diagnostics.Trace.WriteLine("VersionMax is null or empty", TraceEventType.Information.ToString());
				// Stands in for a missing upper bound. WillUpgradeVersion treats this value paired
				// with VersionMin "0.0" as a row that matches every version.
				VersionMax = "99999.9999.9999";
			}
			Atts = _atts;
			//For periods as delimiters
			periods = new char[] { '.' };

		}
				 
		/// <summary>
		/// Returns -1 when the row does not apply, 1 for an upgrade, or 3 for an upgrade whose row
		/// also migrates features. For example, with VersionMin 1.0, VersionMax 2.0 and Atts
		/// 0x0100, an installed 1.5 returns 1 if Comparison ranks it above 1.0 and below 2.0.
		/// </summary>
		public int WillUpgradeVersion(string InstalledVersion)
		{ 
			//The Installed version will fall within this version of Upgrade row if InstalledVersion > versionmin and installed version < versionmax
			//return true if installed version should be upgraded
			//There is one example of an upgrade table that returns version min as "0.0" and versionmax as "99999.9999.9999"
			//In this case return -1 because this upgrade row contains an action that would install stuff under any circumstance. 
			//DTUpgradeVersions list creation should detect this and return false for DoesUpgrade. 
			//Client (i.e. wix) should install the latest product when a version of false is returned.
			bSameVersion = false;
			if (VersionMin == "0.0" && VersionMax == "99999.9999.9999") return -1;
			// A detect-only row, or one with no attribute bits at all, never counts as an upgrade
			// here.
			if (((Atts & msidbUpgradeAttributesOnlyDetect) > 0) || Attrs == 0)
			{
				return -1;//Satisfies upgradeversioncollection criteria
			}
			
			CompareVersionStrings c = new CompareVersionStrings(InstalledVersion, VersionMin, 3);
			int retMin = c.Comparison();
			if (retMin == 0)
			{
				bSameVersion = true;
			}
			// Comparison is read as -1 for below, 0 for equal and 1 for above the bound.
			if (retMin == -1) return -1; //InstalledVersion is Less Than VersionMin, doesn't count
			// Equality with VersionMin counts only when the row sets the min-inclusive bit.
			if (retMin == 1 || (retMin == 0 && ((Atts & msidbUpgradeAttributesVersionMinInclusive) > 0)))
			{
				CompareVersionStrings d = new CompareVersionStrings(InstalledVersion, VersionMax, 3);
				int retMax = d.Comparison();
				if (retMax == 0)
				{
					bSameVersion = true;
				}
				if (retMax > 1) return -1;//InstalledVersion are above Max, doesn't count
				if (retMax == -1 || ((retMax == 0) && ((Atts & msidbUpgradeAttributesVersionMaxInclusive) > 0) && !bSameVersion))
				{
					//Ok, we found a case where we'll install this upgrade.
					if (WillMigrateFeatures) return 3;	 
					return 1;
				}
			}
			//possible scenarios so far:
			// InstalledVersion < VersionMin
			// InstalledVersion == VersionMin  and Attrs does not contain msidbUpgradeAttributesVersionMinInclusive
			// InstalledVersion > VersionMax
			// InstalledVersion == VersionMax and Attrs contains msidbUpgradeAttributesVersionMaxInclusive
			return -1;
		}
	}

}
