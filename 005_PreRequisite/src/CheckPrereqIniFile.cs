using System.Runtime.InteropServices;
using PreRequisite.Common;
using System.Diagnostics;
using System;
using System.Security;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Reflection;
using System.Text;

namespace PreRequisite
{
    /// <summary>
    /// Common methods and structure used for Pre-requistes check
    /// </summary>
    public class CheckPrereqIniFile
    {
        /// <summary>
        /// Common Css variables
        /// </summary>
        private const string IniFile = "prerequisites.ini";
        private const string m_strFeatureAttibute = "DependentFeatures";
        private bool bMaintMode = false;
        private string FilePath;
        private string[] Sections;

        /// <summary>
        /// Structure for each prerequisite containing prerequisite information,status etc
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PREREQINFO
        {
            /// <summary>
            /// This size field is never set here, so it stays zero when the struct is passed to the
            /// native call.
            /// </summary>
            private int cbsz;

            /// <summary>
            /// returns 0 if the prereq has not met it's min req.  1 if it has.
            /// </summary>
            public int MetLastRequirement;
            /// <summary>
            /// returns 0 if the prereq has not exceeded it's min req but still less than the max req
            /// 1 if it has exceeded the max req;2 if it is between the pre req and max req can be 
            /// </summary>
            public int ExceedRequirement;
            public int CanInstall;
            private int Spare3;
            /// <summary>
            /// returns 1 if the prereq has an alternate requirement that can be used in lieu of it
            /// </summary>
            public int GotAlternate;
            private int OSProductType;
            private int spare2;
            /// <summary>
            /// returns 0 for a positive Prerequisite and 1 for negative, relevant only for Dynamic prerequisites.
            /// All Static prereqs are by default negative.
            /// </summary>
            public int Type;
            /// <summary>
            /// returns 0 if the prereq is not critical and 1 if it is critical for the platform to be installed on 
            /// </summary>
            public int MinRequired;
            private int RebootStatus;

            /// <summary>
            /// Stores the name of Prerequisite
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string Name;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            private string SpareType;

            /// <summary>
            /// The command line that should be used to install the prerequisite
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string InstallCmd;
            /// <summary>
            /// A command line used for silent installation. In the absence
            /// of a value, this will be set to the same value as FileName
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string SilentInstallCmd;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string CommandMsi;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string SilentCommandMsi;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string InstallMsi;
            /// <summary>
            /// Informational text describing the prerequisite.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 300)]
            public string Comment;
            /// <summary>
            /// Specifies the variable name of the alternate for the prerequisite and is used 
            /// by the Product Installation Manager to Specify an ALT PREREQ sectio
            /// specifying an alternate pre-requisite which can substitute for this pre-requisite
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public string Alternate;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public string Version;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            private string RValue;
            /// <summary>
            /// This message will be displayed to the user
            /// only if the minimum requirement for the prerequisite is met.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public string MetMsg;
            /// <summary>
            /// This message will be displayed to the user if the prerequisite
            /// version is greater than the one specified in the ini file.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 300)]
            public string XtraInfo;
            /// <summary>
            /// Specifies the URL to a Web site where the user may access more information 
            /// related to this pre-requisite
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 300)]
            public string InfoURL;
            /// <summary>
            /// Specifies whether this pre-requisite is categorized as standard by setting to 
            /// 'standard' or custom by setting the Value to 'custom''.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30)]
            public string PreReqType;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            private string Spare;

            /// <summary>
            /// Specifies the program filename/folder path/drive letter for the installation
            /// program for this pre-requisite on the installation CD.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string InstallfromCD;

            /// <summary>
            ///  Specifies the product volume label of the installation CD to use when taking 
            ///  the program filename location from the CD for this pre-requisite.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string CDVolumeLabel;
            /// <summary>
            /// Specifies the ID number for the pre-requisite according to the 
            /// Microsoft convention for Windows Installer packages.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string ProductCode;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string InstallFileName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public string MinVer;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public string MaxVer;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string CmdArgs;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string UpgradeCode;
            /// <summary>
            /// Contains all the referenced iniFiles separated by ";"
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string ReferencedIniFiles;
            /// <summary>
            /// Prerequisites section name in the ini file
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string Section;
            /// <summary>
            /// Iif if prereqs are referenced from non guid directory then this stores the path for the 
            /// Referenced prereqs
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string ReferencedIniPath;
            /// <summary>
            /// Relative path of the referenced dependency in Guid directory
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string mRelPath;
            /// <summary>
            /// This is usually relative to a variable like 
            /// [IASCAB], [AppEngRuntime], [InFProd] etc. that points to a directory 
            /// under which needed files are located.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string ExeRelativePath;

            public int REBOOTSTATUS
            {
                get { return RebootStatus; }
                set { RebootStatus = value; }
            }
        };

        public enum eInstallType
        {
            ePositive = 0,
            eNegative
        }

        public enum eMinRequiredType
        {
            eNotRequired = 0,
            eRequired,
            eWarning
        }
        /// <summary>
        /// The declared order fixes the values from 0 to 3, which REBOOTSTATUS holds as an int.
        /// </summary>
        public enum eRebootStatus
        {
            eRebootImmediate,
            eRebootAfterPreReqs,
            eRebootAfterInstall,
            eRebootNotRequired
        }

        #region Internal Declarations
        /// <summary>
        /// Method to Get Prerequistre Info for DynamicPrerequiste  from Dotnet Dll from OCX
        /// </summary>
        [DllImport("prerequisitesdll.dll", CharSet = CharSet.Unicode)]
        public static extern int GetDynamicPrereqInfo(
                      string IniFileName,
                      string SectionName,
                      ref PREREQINFO pInfo);

        /// <summary>
        /// Method to Get Prerequistre Info from Dotnet Dll from OCX
        /// </summary>
        [DllImport("prerequisitesdll.dll", CharSet = CharSet.Unicode)]
        public static extern int GetPrereqInfo(
                      string IniFileName,
                      string SectionName,
                      ref PREREQINFO pInfo,
                      bool bSilentInstall,
                      SafeHandle hLogFile,
                      bool bMiantenanceMode);

        /// <summary>
        /// Method to Set installation State
        /// </summary>
        [DllImport("prerequisitesdll.dll", CharSet = CharSet.Unicode)]
        private static extern int SetInstallationState(bool bBool);

        [DllImport("prerequisitesdll.dll", CharSet = CharSet.Unicode)]
        public static extern int GetLinkedPrereqs(
                string IniFileName,
                string SectionName,
                IntPtr Prereqs,
                int PrereqsSize);

        [DllImport("prerequisitesdll.dll", CharSet = CharSet.Unicode)]
        public static extern int GetLinkedPrerequisites(string IniFileName, string SectionName, IntPtr Prereqs, ref int PrereqsSize);


        [DllImport("kernel32", CharSet=CharSet.Unicode)]
        public extern static uint GetPrivateProfileSectionNames(
         IntPtr lpszReturnBuffer, // return buffer
         uint nSize, // size of return buffer
         string lpFileName // initialization file
        );

        /// <summary>
        /// Method to Set Install State
        /// </summary>
        /// <param name="bBool"></param>
        /// <returns></returns>
        public int SetInstallationStatemethod(bool bBool)
        {
            return SetInstallationState(bBool);
        }

        /// <summary>
        /// Method to Set the Guid folder path
        /// </summary>
        /// <param name="guidFolder"></param>
        public void SetGuidFolder(string guidFolder)
        {
            GuidFolderPath = guidFolder;
        }
        #endregion
        #region Class member declarations

        private string GuidFolderPath = string.Empty;
        string setupXmlDir = "";
        public List<PREREQINFO> lpis=new List<PREREQINFO>();
        public Hashtable Section_Prereq;
        #endregion

        #region Class methods

        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, string lpReturnString, int nSize, string lpFilename);
        /// <summary>
        /// initialise
        /// </summary>
        /// <param name="xmlDir"></param>
        /// <param name="MaintMode"></param>
        [SecuritySafeCritical]
        public CheckPrereqIniFile(string xmlDir, bool MaintMode)
        {
            if (Assembly.GetEntryAssembly() != null)
            {
                // The entry assembly can be null when the code is hosted from unmanaged code, so
                // the path is only computed when one exists; in non-maintenance mode it is
                // overwritten below anyway.
                FilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().GetLoadedModules()[0].FullyQualifiedName), IniFile);
            }
            Section_Prereq = new Hashtable();
            setupXmlDir = xmlDir;
            bMaintMode = MaintMode;
            // The native library is told the maintenance state before any prerequisite query,
            // because every later GetDynamicPrereqInfo call runs with that state.
            SetInstallationStatemethod(bMaintMode);
            if (!MaintMode)
            {
                // Outside maintenance mode the INI next to setup.xml wins over the one beside the
                // executable; a trailing separator in xmlDir gives a doubled backslash, which
                // Windows path handling accepts.
                FilePath = setupXmlDir + "\\prerequisites.ini";
            }
        }

        public List<PREREQINFO> GetPreReqList()
        {
            return lpis;
        }

        public void ClearPreReqList()
        {
            lpis.Clear();
        }

        /// <summary>
        /// Method to Clear the Section to Prerequisite map
        /// </summary>
        public void ClearSectionPrereqMap()
        {
            Section_Prereq.Clear();
        }

        /// <summary>
        /// Method to Get the Section to Prerequisite map
        /// </summary>
        /// <returns></returns>
        public Hashtable GetSectionPrereqMap()
        {
            return Section_Prereq;
        }

        /// <summary>
        /// This function checks at least one pre-reqs is there for the product Qualification manager
        /// </summary>
        public bool MeetsAnyPrereqForQP
        {
            get
            {
                foreach (PREREQINFO pre in lpis)
                {
                    // Met means installed for a positive prerequisite and absent for a negative
                    // one; an empty list returns false.
                    if ((pre.MetLastRequirement > 0 && pre.Type == (int)eInstallType.ePositive ||
                         pre.MetLastRequirement <= 0 && pre.Type == (int)eInstallType.eNegative))
                    {
                        Trace.WriteLine("MeetsAnyPrereqForQP returned true", TraceEventType.Information.ToString());
                        return true;
                    }
                }
                Trace.WriteLine("MeetsAnyPrereqForQP returned false", TraceEventType.Information.ToString());
                return false;
            }
        }

        public bool MeetsAnyPrereq
        {
            get
            {
                foreach (PREREQINFO pre in lpis)
                {
                    if ((pre.MetLastRequirement > 0 && pre.Type == (int)eInstallType.ePositive ||
                         pre.MetLastRequirement <= 0 && pre.Type == (int)eInstallType.eNegative))
                    {
                        Trace.WriteLine("MeetsAnyPrereq returned true", TraceEventType.Information.ToString());
                        return true;
                    }
                }
                Trace.WriteLine("MeetsAnyPrereq returned false", TraceEventType.Information.ToString());
                return false;
            }
        }

        public bool CanInstallinFuture
        {
            get
            {
                foreach (PREREQINFO pre in lpis)
                {
                    // True as soon as any prerequisite has a non-empty install command, MSI
                    // command or CD source; an empty list returns false.
                    if (pre.SilentInstallCmd != null && pre.SilentInstallCmd != string.Empty ||
                        pre.InstallCmd != null && pre.InstallCmd != string.Empty ||
                        pre.SilentCommandMsi != null && pre.SilentCommandMsi != string.Empty ||
                        pre.CommandMsi != null && pre.CommandMsi != string.Empty ||
                        pre.InstallfromCD != null && pre.InstallfromCD != string.Empty)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsMinReqPrereq
        {
            get
            {
                foreach (PREREQINFO pre in lpis)
                {
                    if (pre.MinRequired > 0)
                    {
                        Trace.WriteLine("IsMinReqPrereq returned true", TraceEventType.Information.ToString());
                        return true;
                    }
                }
                Trace.WriteLine("IsMinReqPrereq returned false", TraceEventType.Information.ToString());
                return false;
            }
        }

        /// <summary>
        /// This function check if all the prereqs are there for the Qualification Manager
        /// </summary>
        public bool MeetsAllPrereqForQP
        {
            get
            {
                foreach (PREREQINFO pre in lpis)
                {
                    // This is the inverse of the any-check above; an empty list counts as all met
                    // and returns true.
                    if ((pre.MetLastRequirement <= 0 && pre.Type == (int)eInstallType.ePositive ||
                         pre.MetLastRequirement > 0 && pre.Type == (int)eInstallType.eNegative))
                    {
                        Trace.WriteLine("MeetsAllPrereqForQP returned false", TraceEventType.Information.ToString());
                        return false;
                    }
                }
                Trace.WriteLine("MeetsAllPrereqForQP returned true", TraceEventType.Information.ToString());
                return true;
            }
        }

        public bool MeetsAllPrereq
        {
            get
            {
                foreach (PREREQINFO pre in lpis)
                {
                    // Positive prerequisites marked eWarning do not block here even when unmet,
                    // unlike in MeetsAllPrereqForQP.
                    if ((pre.MetLastRequirement <= 0 && pre.Type == (int)eInstallType.ePositive && (pre.MinRequired != (int)eMinRequiredType.eWarning)
                          || pre.MetLastRequirement > 0 && pre.Type == (int)eInstallType.eNegative))
                    {
                        Trace.WriteLine("MeetsAllPrereq returned false", TraceEventType.Information.ToString());
                        return false;
                    }
                }
                Trace.WriteLine("MeetsAllPrereq returned true", TraceEventType.Information.ToString());
                return true;
            }
        }

        public int ExceedPrereq(int ix)
        {
            // An index past the end of the list returns -1.
            if (ix >= lpis.Count)
                return -1;
            PREREQINFO pre = lpis[ix];
            return pre.ExceedRequirement;

        }

        public string Version(int ix)
        {
            // An index past the end of the list returns null, as does an empty Version.
            if (ix >= lpis.Count)
                return null;
            PREREQINFO pre = lpis[ix];
            if (pre.Version.Length <= 0)
                return null;
            return pre.Version;
        }

        /// <summary>
        /// Method to Get Feature lists
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        [SecuritySafeCritical]
        public List<string> GetFeatureList(string section)
        {
            Trace.WriteLine("Entered in GetFeatureList..", TraceEventType.Information.ToString());
            List<string> featuresList = new List<string>();
            // The buffer is a fixed 1024-character string that the native call writes into; values
            // longer than 1023 characters are truncated.
            string finalstr = new string(' ', 1024);
            string sectionWthAtt = m_strFeatureAttibute;
            int len = 1;
            int i = 1;
            while (len > 0)
            {
                sectionWthAtt = m_strFeatureAttibute + i;
                // Keys are read as DependentFeatures1, DependentFeatures2 and so on until one is
                // missing or empty, so a gap in the numbering ends the list early. Example: keys
                // 1, 2 and 4 yield only the first two features.
                len = GetPrivateProfileString(section, sectionWthAtt, "", finalstr, 1024, FilePath);
                Trace.WriteLine("GetprivateProfileString for section " + section + " in File path " + FilePath + " and returned value is " + len, TraceEventType.Information.ToString());
                if (len == 0) return featuresList;
                string feature = finalstr.Substring(0, len).Trim();
                // The buffer keeps stale characters from earlier reads, so only the returned
                // length is used, and both spaces and NULs are trimmed before use.
                feature = feature.Trim('\0');
                featuresList.Add(feature);
                ++i;
            }
            Trace.WriteLine("Exiting GetFeatureList...", TraceEventType.Information.ToString());
            return featuresList;
        }

        /// <summary>
        /// Method to Check for each Prerequisite Info
        /// </summary>
        /// <param name="_section"></param>
        /// <returns></returns>
        [SecuritySafeCritical]
        public int CheckSection(string _section)
        {
            Trace.WriteLine("Entered in CheckSection for sections " + _section, TraceEventType.Information.ToString());
            int ret = 0;
            PREREQINFO pri;

            // Sections are comma separated; each one is queried in turn and the first failure
            // returns -1, leaving the entries added so far in lpis and Section_Prereq.
            Sections = _section.Split(',');

            foreach (string section in Sections)
            {
                try
                {
                    pri = new PREREQINFO();
                    string[] refValue = section.Split('.');
                    bool bIsRunProgram = false;
                    foreach (string j in refValue)
                    {
                        // A section whose dotted name contains a RUNPROGRAM part is always read
                        // from the INI beside setup.xml, not from FilePath or the GUID folder
                        // fallback.
                        if (j.CompareTo("RUNPROGRAM") == 0)
                            bIsRunProgram = true;
                    }
                    if (bIsRunProgram)
                    {
                        string filePath = setupXmlDir + "\\prerequisites.ini";
                        ret = GetDynamicPrereqInfo(filePath, section, ref pri);
                        Trace.WriteLine("Checking DynamicPrereqinfo when RunProgram for section " + section + " in path " + filePath + " and returned value is " + ret, TraceEventType.Information.ToString());
                    }
                    else
                    {
                        ret = GetDynamicPrereqInfo(GetPrerequistePath(FilePath), section, ref pri);
                        Trace.WriteLine("Checking DynamicPrereqinfo for section " + section + " in File path " + FilePath + " and returned value is " + ret, TraceEventType.Information.ToString());
                    }
                    // A native result of zero or less stops the whole batch, not only this
                    // section.
                    if (ret <= 0)
                        return -1;
                    // An unmet prerequisite with an alternate is replaced by following its chain
                    // of alternates until one is met, has no further alternate, or names a
                    // section already visited.
                    if (pri.GotAlternate > 0
                        && pri.MetLastRequirement <= 0) // try to check if the alternate prereqs are installed or not
                    {
                        string alternateSection = pri.Alternate;
                        PREREQINFO Alt_pri;
                        HashSet<string> visitedSections = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { section, pri.Alternate };
                        do
                        {
                            Alt_pri = new PREREQINFO();
                            // Alternates come from the referenced INI when the prerequisite names
                            // one that differs from FilePath; otherwise they come from the local
                            // file or the GUID folder fallback.
                            if (!string.IsNullOrEmpty(pri.ReferencedIniPath) && FilePath != pri.ReferencedIniPath)
                            {
                                ret = GetDynamicPrereqInfo(pri.ReferencedIniPath, alternateSection, ref Alt_pri);
                                Trace.WriteLine("Checking DynamicPrereqinfo for section " + alternateSection + " in ReferencedIniPath " + pri.ReferencedIniPath + " and returned value is " + ret);
                            }
                            else
                            {
                                ret = GetDynamicPrereqInfo(GetPrerequistePath(FilePath), alternateSection, ref Alt_pri);
                                Trace.WriteLine("Checking DynamicPrereqinfo for section " + alternateSection + " in File path " + FilePath + " and returned value is " + ret);
                            }
                            if (ret <= 0)
                            {
                                Alt_pri = pri;
                                break;
                            }
                            alternateSection = Alt_pri.Alternate;
                        }
                        while (Alt_pri.GotAlternate > 0 && Alt_pri.MetLastRequirement <= 0 && visitedSections.Add(alternateSection));

                        // Only the last alternate in the chain (or the original prerequisite when an
                        // alternate cannot be read) is recorded, and it is stored under
                        // the original section name, so callers see the substitute rather than the
                        // unmet prerequisite.
                        Section_Prereq[section] = Alt_pri;
                        lpis.Add(Alt_pri);
                    }
                    else
                    {
                        lpis.Add(pri);
                        Section_Prereq[section] = pri;
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Get Prereqinfo failed with " + e.Message, TraceEventType.Warning.ToString());
                    return -1;
                }
            }
            Trace.WriteLine("Exiting from CheckSection..", TraceEventType.Information.ToString());
            return 1;
        }

        /// <summary>
        /// Method to Check Prerequisite Info
        /// </summary>
        /// <param name="iniFilePath"></param>
        /// <param name="_section"></param>
        /// <param name="relPath"></param>
        /// <returns></returns>
        [SecuritySafeCritical]
        public int CheckSection(string iniFilePath, string _section, string relPath)
        {
            Trace.WriteLine("Entered in CheckSection for sections " + _section + " in FilePath " + iniFilePath + " with RelativePath " + relPath, TraceEventType.Information.ToString());

            int ret = 0;
            PREREQINFO pri;

            Sections = _section.Split(',');

            foreach (string section in Sections)
            {
                try
                {
                    pri = new PREREQINFO();
                    string[] refValue = section.Split('.');
                    bool bIsRunProgram = false;
                    foreach (string j in refValue)
                    {
                        if (j.CompareTo("RUNPROGRAM") == 0)
                            bIsRunProgram = true;
                    }
                    if (bIsRunProgram)
                    {
                        ret = GetDynamicPrereqInfo(iniFilePath, section, ref pri);
                        Trace.WriteLine("Checking DynamicPrereqInfo in Run program for section " + section + " in path " + iniFilePath + " and returned value is " + ret, TraceEventType.Information.ToString());
                    }
                    else
                    {
                        ret = GetDynamicPrereqInfo(GetPrerequistePath(iniFilePath), section, ref pri);
                        Trace.WriteLine("Checking DynamicPrereqInfo for section " + section + " in File path " + iniFilePath + " and returned value is " + ret, TraceEventType.Information.ToString());
                    }
                    if (ret <= 0)
                        return -1;
                    if (pri.GotAlternate > 0 && pri.MetLastRequirement <= 0) // try to check if the alternate prereqs are installed or not
                    {
                        string alternateSectionName = pri.Alternate;
                        PREREQINFO Alt_pri;
                        do
                        {
                            Alt_pri = new PREREQINFO();
                            if (!string.IsNullOrEmpty(pri.ReferencedIniPath) && iniFilePath != pri.ReferencedIniPath)
                            {
                                ret = GetDynamicPrereqInfo(pri.ReferencedIniPath, alternateSectionName, ref Alt_pri);
                                Trace.WriteLine("Checking DynamicPrereqInfo for section " + alternateSectionName + " in ReferencedInipath " + pri.ReferencedIniPath + " and returned value is " + ret, TraceEventType.Information.ToString());
                            }
                            else
                            {
                                ret = GetDynamicPrereqInfo(GetPrerequistePath(iniFilePath), alternateSectionName, ref Alt_pri);
                                Trace.WriteLine("Checking DynamicPrereqInfo for section " + alternateSectionName + " in File path " + iniFilePath + " and returned value is " + ret, TraceEventType.Information.ToString());
                            }

                            // Unlike the overload above, every alternate visited in the chain is
                            // added to lpis, not only the last one, and each is tagged with the
                            // calling INI path and relative path.
                            Alt_pri.mRelPath = relPath;
                            Alt_pri.ReferencedIniFiles = iniFilePath;

                            lpis.Add(Alt_pri);
                            alternateSectionName = Alt_pri.Alternate;
                        }
                        while (Alt_pri.GotAlternate > 0 && Alt_pri.MetLastRequirement <= 0);

                        Section_Prereq[section] = Alt_pri;
                    }
                    else
                    {
                        // relPath is copied only when non-empty, so an empty argument keeps
                        // whatever relative path the native call filled in.
                        if (relPath != null && relPath != string.Empty)
                            pri.mRelPath = relPath;
                        pri.ReferencedIniFiles = iniFilePath;
                        lpis.Add(pri);
                        Section_Prereq[section] = pri;
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Get Prereqinfo failed with " + e.Message, TraceEventType.Warning.ToString());
                    return -1;
                }

            }
            Trace.WriteLine("Exited from Checksection...", TraceEventType.Information.ToString());
            return 1;
        }

        /// <summary>
        /// Method to Check Prerequisite Info
        /// </summary>
        /// <param name="section"></param>
        /// <param name="preqInfo"></param>
        /// <returns></returns>
        [SecuritySafeCritical]
        public int CheckSection(string section, ref PREREQINFO preqInfo)
        {
            Trace.WriteLine("Entered in CheckSection for section " + section,TraceEventType.Information.ToString());

            int ret = 0;
            try
            {
                ret = GetDynamicPrereqInfo(GetPrerequistePath(FilePath), section, ref preqInfo);
                Trace.WriteLine("Checking DynamicPrereqInfo for section " + section + " in File path " + FilePath + " and returned value is " + ret, TraceEventType.Information.ToString());
                if (ret <= 0)
                    return -1;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Get Prereqinfo failed with " + e.Message, TraceEventType.Warning.ToString());
                return -1;
            }
            Trace.WriteLine("Exited from CheckSection...", TraceEventType.Information.ToString());
            return 1;
        }

        /// <summary>
        /// Method to Check Prerequisite Info
        /// </summary>
        /// <param name="iniFilePath"></param>
        /// <param name="section"></param>
        /// <param name="relPath"></param>
        /// <param name="preqInfo"></param>
        /// <returns></returns>
        [SecuritySafeCritical]
        public int CheckSection(string iniFilePath, string section, string relPath, ref PREREQINFO preqInfo)
        {
            Trace.WriteLine("Entered in CheckSection for section " + section + " in FilePath " + iniFilePath + " with RelativePath " + relPath, TraceEventType.Information.ToString());
            // An empty INI path falls back to the FilePath-based overload, and relPath is ignored
            // in that case.
            if (string.IsNullOrEmpty(iniFilePath))
                return CheckSection(section, ref preqInfo);
            
            int ret = 0;

            try
            {
                ret = GetDynamicPrereqInfo(iniFilePath, section, ref preqInfo);
                Trace.WriteLine("Checking DynamicPrereqinfo for section " + section + " in path " + iniFilePath + " and returned values is " + ret.ToString(), TraceEventType.Information.ToString());
                // The path and relPath are stamped even when the native call fails, so the
                // caller's struct is changed before -1 is returned.
                preqInfo.ReferencedIniFiles = iniFilePath;
                preqInfo.mRelPath = relPath;
                if (ret <= 0)
                    return -1;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Get Prereqinfo failed with " + ex.Message,TraceEventType.Warning.ToString());
                return -1;
            }
            Trace.WriteLine("Exited from CheckSection...", TraceEventType.Information.ToString());
            return 1;
        }

        /// <summary>
        /// Method to Get Prerequistre Path
        /// </summary>
        /// <param name="iniFilePath"></param>
        /// <returns></returns>
        public string GetPrerequistePath(string iniFilePath)
        {
            string actualpath = string.Empty;
            // A missing INI file silently redirects the query to the GUID folder path set by
            // SetGuidFolder; if that was never set, an empty path is passed to the native call.
            if (!File.Exists(iniFilePath))
            {
                actualpath = GuidFolderPath;
            }
            else
            {
                actualpath = iniFilePath;
            }
            return actualpath;
        }

        /// <summary>
        /// Method to Link Section to Prerequisite
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        [SecuritySafeCritical]
        public List<string> GetAllSubSection(string section)
        {
            Trace.WriteLine("Entered in GetAllSubSection for section " + section, TraceEventType.Information.ToString());
            List<string> ret = new List<string>();
            int len = 1;
            string finalstr = new string(' ', 1024);
            string featurestring = string.Empty;
            StringBuilder sectionString = new StringBuilder();
            if (WindowFunctions.Is64BitOperatingSystem())
                sectionString.Append("X64-");
            else
                sectionString.Append("X86-");

            // Sub-section keys are named X64-1 to X64-20, or X86-1 to X86-20 on a 32-bit OS, so at
            // most 20 are read and the first missing number ends the scan.
            for (int i = 1; i < 21; i++)
            {
                sectionString.Append(i);
                len = GetPrivateProfileString(section, sectionString.ToString(), "", finalstr, 1024, FilePath);
                Trace.WriteLine("GetprivateProfileString for section " + section + " in File path " + FilePath + " and returned value is " + len, TraceEventType.Information.ToString());

                if (len == 0)
                    return ret;

                featurestring = finalstr.Substring(0, len).Trim();
                ret.Add(featurestring);
                int indexLength = i.ToString().Length;
                // Only the digits just appended are removed, so the prefix stays for the next
                // number. Example: "X64-12" has 2 digits removed, giving "X64-", and 13 is
                // appended next.
                sectionString.Remove(sectionString.Length - indexLength, indexLength);
            }
            Trace.WriteLine("Exited from GetAllSubSection...", TraceEventType.Information.ToString());

            return ret;
        }

        /// <summary>
        /// Method to Get all the Subsection
        /// </summary>
        /// <param name="section"></param>
        /// <param name="iniFilePath"></param>
        /// <returns></returns>
        [SecuritySafeCritical]
        public List<string> GetAllSubSection(string section, string iniFilePath)
        {
            Trace.WriteLine("Entered in GetAllSubSection for Section " + section + " in File Path " + iniFilePath, TraceEventType.Information.ToString());
            List<string> ret = new List<string>();
            int len = 0;
            string finalstr = new string(' ', 1024);
            string featurestring = string.Empty;
            StringBuilder sectionString = new StringBuilder();
            if (WindowFunctions.Is64BitOperatingSystem())
                sectionString.Append("X64-");
            else
                sectionString.Append("X86-");

            for (int i = 1; i < 21; i++)
            {
                sectionString.Append(i);
                // With an empty path no read happens and len stays 0, so nothing is returned.
                if (iniFilePath != string.Empty)
                {
                    len = GetPrivateProfileString(section, sectionString.ToString(), "", finalstr, 1024, iniFilePath);
                    Trace.WriteLine("GetPrivateProfileString for section " + section + " in path " + iniFilePath + " and returned value is " + len, TraceEventType.Information.ToString());
                }
                if (len == 0)
                    return ret;

                featurestring = finalstr.Substring(0, len).Trim();
                ret.Add(featurestring);
                int indexLength = i.ToString().Length;
                sectionString.Remove(sectionString.Length - indexLength, indexLength);
            }
            Trace.WriteLine("Exited from GetAllSubSection...", TraceEventType.Information.ToString());
            return ret;
        }

        #endregion

    }
}
