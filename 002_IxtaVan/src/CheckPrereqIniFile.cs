/*
 * Gathers prerequisite records from an ini file through a native library and answers whole-set
 * questions about them. The constructor picks the ini path from the maintenance flag and passes
 * that flag to the native library. Each CheckSection call reads one or more sections through
 * GetDynamicPrereqInfo, and the multi-section overloads follow alternate chains. Those overloads
 * append the results to the shared list lpis and store them by section name in Section_Prereq. The
 * Meets*, CanInstallinFuture and IsMinReqPrereq properties then scan lpis. SetGuidFolder should
 * come before any CheckSection, because GetPrerequistePath falls back to that folder when the ini
 * file is missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace IxtaVan
{
    /// <summary>
    /// Holds the ini path, the fallback folder, the collected records and the section map for one
    /// run. Nothing here is synchronized, so a single caller is expected to drive it.
    /// </summary>
    public class CheckPrereqIniFile
    {
        /// <summary>
        /// Bare file name. The constructor and the RUNPROGRAM branch of CheckSection join it to a
        /// directory with a backslash.
        /// </summary>
        private const string IniFile = @"prerequisites.ini";

        ///Flagging whether we are running in MaintMode or in InstallMode 
        private bool bMaintMode = false;
        /// <summary>
        /// Key prefix only. GetFeatureList appends 1, 2, 3 and so on to form the actual key names.
        /// </summary>
        private const string m_strFeatureAttibute = "DependentFeatures";
        /// <summary>
        /// Returned by GetPrerequistePath when the requested ini file does not exist. It stays
        /// empty until SetGuidFolder is called.
        /// </summary>
        private string GuidFolderPath = string.Empty;
        /// <summary>
        /// Default ini path used by the overloads that take no path. It stays null in maintenance
        /// mode when there is no entry assembly.
        /// </summary>
        private string FilePath;
        /// <summary>
        /// Directory from the constructor. The RUNPROGRAM branch of the one-argument CheckSection
        /// reads the ini file from here directly, without the existence check.
        /// </summary>
        private string setupXmlDir = "";
        /// <summary>
        /// Replaced on every multi-section CheckSection call, so it holds only the comma-split
        /// parts of the most recent call.
        /// </summary>
        private string[] Sections;

        /// <summary>
        /// Compared with PREREQINFO.Type. A positive entry is satisfied when MetLastRequirement
        /// &gt; 0, and a negative entry is satisfied when it is &lt;= 0.
        /// </summary>
        public enum eInstallType
        {
            ePositive,           //=0
            eNegative            //=1
        }

        /// <summary>
        /// Compared with PREREQINFO.MinRequired. MeetsAllPrereq excuses an unmet eWarning entry,
        /// and IsMinReqPrereq counts both eRequired and eWarning because it tests &gt; 0.
        /// </summary>
        public enum eMinRequiredType
        {
            eNotRequired,        //=0
            eRequired,           //=1
            eWarning             //=2
        }

        #region Public Structure
        /// <summary>
        /// Public Structure Specific to provide the prerequiste information.
        /// The last variable sequence should not be changed as it is provided for some reserved fields in C++.
        ///
        /// </summary>
        /// <summary>   Supporting Up to 6 commands as it supports existence of MSXML</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PREREQINFO
        {                        //DO NOT CHANGE THE ORDER
            /// <summary>
            /// The struct goes by reference to the native reader, which fills it. With sequential
            /// layout, each field's place in this declaration sets its offset, private fields
            /// included. Inserting, removing or reordering any field therefore shifts every later
            /// field the native side writes.
            /// </summary>
            private int cbsz;    // DO NOT CHANGE THE ORDER
            /// <summary>
            /// Every check in this class reads this as met when &gt; 0 and not met when &lt;= 0.
            /// </summary>
            public int MetLastRequirement;
            public int ExceedRequirement;
            public int CanInstall;
            private int Spare3;
            /// <summary>
            /// A value &gt; 0 together with a section name in Alternate lets CheckSection follow
            /// the alternate chain.
            /// </summary>
            public int GotAlternate;
            /// <summary>
            /// A value &gt; 0 ends an alternate chain, and only 0 lets a chain start from the
            /// primary section.
            /// </summary>
            public int InstallRequire;
            private int OSProductType;
            private int spare2;
            /// <summary>
            /// Holds an eInstallType value: 0 for positive, 1 for negative.
            /// </summary>
            public int Type;
            /// <summary>
            /// Holds an eMinRequiredType value.
            /// </summary>
            public int MinRequired;
            private int RebootStatus;
            /// <summary>
            /// For ByValTStr, SizeConst counts characters including the terminating null. Name
            /// therefore carries at most 259 characters, and longer text is cut when marshaled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string Name;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            private string SpareType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string InstallCmd; //Command Exe
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string SilentInstallCmd;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string CommandMsi;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string SilentCommandMsi;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string InstallMsi;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string Comment;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public string Alternate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public string Version;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            private string RValue; //Used in RegCheck section
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public string MetMsg;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 300)]
            public string XtraInfo;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 300)]
            public string InfoURL;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30)]
            public string PreReqType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            private string Spare;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string InstallfromCD;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string CDVolumeLabel;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string ProductCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string InstallFileName;   //Install file Name from the installCmd path
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public string MinVer;  //Minimum Version of the Application
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public string MaxVer;  //Maximum Version of the Version of the Application
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string CmdArgs;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string UpgradeCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string ReferencedIniFiles;
            /// <summary>
            /// CheckSection tests this field of the last alternate reached for certain name
            /// fragments before recording it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string Section;
            /// <summary>
            /// When non-empty and different from the ini path in use, CheckSection reads every
            /// alternate of the chain from this file instead.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string ReferencedIniPath;
            /// <summary>
            /// Written by the CheckSection overloads that take relPath.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string mRelPath;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string ExeRelativePath;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public string ForceExit;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public string HideWindow;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
            public string OverRideMsg;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
            public string OverRideRunOnce;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string StatusMsg;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string InstallCmd1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public string ForceReboot;
            /// <summary>
            /// A property takes no storage, so placing it between fields does not move any
            /// marshaled offset. It exposes the private RebootStatus field.
            /// </summary>
            public int REBOOTSTATUS { get { return RebootStatus; } set { RebootStatus = value; } }
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string InstallCmd2;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string InstallCmd3;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string InstallCmd4;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string InstallCmd5;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string InstallCmd6;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string SilentInstallCmd1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string SilentInstallCmd2;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string SilentInstallCmd3;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string SilentInstallCmd4;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string SilentInstallCmd5;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string SilentInstallCmd6;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string CommandMsi1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string SilentCommandMsi1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string InstallMsi1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string CommandMsi2;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string SilentCommandMsi2;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string InstallMsi2;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string CommandMsi3;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string SilentCommandMsi3;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string InstallMsi3;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string CommandMsi4;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string SilentCommandMsi4;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string InstallMsi4;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string CommandMsi5;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string SilentCommandMsi5;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string InstallMsi5;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string CommandMsi6;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string SilentCommandMsi6;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string InstallMsi6;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string AddFoundVersionToName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string InstallFailureMsg;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string CheckRootPath;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string DisplayText;
        }

        /// <summary>
        /// Numbered 0 to 3 in declaration order, starting from the explicit 0.
        /// </summary>
        public enum eRebootStatus
        {
            eRebootImmediate = 0,
            eRebootAfterPreReqs,
            eRebootAfterInstall,
            eRebootNotRequired
        };
        #endregion Public Structure

        #region Function Declarations

        /// <summary>
        /// Fills pInfo from the named section of the given ini file. Every caller in this class
        /// treats a return value &lt;= 0 as failure.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories), DllImport("prerequisitesdll.dll", CharSet = CharSet.Unicode)]
        public static extern int GetDynamicPrereqInfo([In]string IniFileName, [In]string SectionName, ref PREREQINFO pInfo);

        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories), DllImport("prerequisitesdll.dll", CharSet = CharSet.Unicode)]
        public static extern int GetPrereqInfo(
                [In]string IniFileName, // Not NULL
                [In]string SectionName, // Not NULL
                ref PREREQINFO pInfo,
                [In] bool bSilentInstall, [In] SafeHandle hLogFile,
                [In] bool bMiantenanceMode);

        /// <summary>
        /// Called once, from the constructor, with the maintenance flag.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories), DllImport("prerequisitesdll.dll", CharSet = CharSet.Unicode)]
        private static extern int SetInstallationState([In]bool bBool);

        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories), DllImport("prerequisitesdll.dll", CharSet = CharSet.Unicode)]
        public static extern int GetLinkedPrereqs([In]string IniFileName, [In]string SectionName, IntPtr Prereqs, int PrereqsSize);

        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories), DllImport("prerequisitesdll.dll", CharSet = CharSet.Unicode)]
        public static extern int GetLinkedPrerequisites(string IniFileName, string SectionName, IntPtr Prereqs, ref int PrereqsSize);

        /// <summary>  Dll IMport for Getting Private Profie Section Names</summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32), DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern uint GetPrivateProfileSectionNames(IntPtr lpszReturnBuffer, uint nSize, string lpFileName);

        ///<summary>Dll Import for GetPrivateProfileString retrieves a string from the specified section in an initialization file.</summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32), DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetPrivateProfileString(
                        [In] string lpAppName,
                        [In] string lpKeyName,
                        [In] string lpDefault,
                        [In, Out] string lpReturnString,
                        [In] int nSize,
                        [In] string lpFilename
                        );
        #endregion Function Declarations

        #region Method

        /// <summary>
        /// Public pass-through that returns the native result unchanged.
        /// </summary>
        public int SetInstallationStatemethod(bool bBool)
        {
            return SetInstallationState(bBool);
        }

        #endregion

        /// <summary>   Used to Get the GUID folder path</summary>
        public void SetGuidFolder(string guidFolder)
        {
            // Must be set before CheckSection runs, or GetPrerequistePath falls back to an empty
            // path for missing ini files.
            GuidFolderPath = guidFolder;
        }

        /// <summary>   List to Store the PreReq Info Data</summary>
        public List<PREREQINFO> lpis = new List<PREREQINFO>();

        /// <summary>   HashTable to Store Section as Key and its PrereqInfo as values</summary>
        public Hashtable Section_Prereq;

        #region Constructor
#pragma warning disable SEC0002
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public CheckPrereqIniFile(string xmlDir, bool MaintMode)
        {
            // GetEntryAssembly can return null, for example when the process was not started from
            // a managed executable. In that case this default is skipped.
            if (Assembly.GetEntryAssembly() != null)
            {
                // Uses the folder of the entry assembly's first loaded module, so in maintenance
                // mode the ini file is expected beside the running executable.
                FilePath = System.IO.Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().GetLoadedModules()[0].FullyQualifiedName),
                                       IniFile);
            }

            // Created here, so the map exists before any CheckSection or GetSectionPrereqMap call.
            Section_Prereq = new Hashtable();
            setupXmlDir = xmlDir;
            bMaintMode = MaintMode;

            // Tells the native library the mode before any section is read, because later
            // GetDynamicPrereqInfo calls happen after this point.
            SetInstallationStatemethod(bMaintMode);

            // Install mode overrides the executable-folder default. Example: xmlDir "C:\setup"
            // gives "C:\setup\prerequisites.ini".
            if (!MaintMode)
            {
                FilePath = setupXmlDir + "\\" + IniFile;
            }
        }
#pragma warning restore SEC0002

        /// <summary>
        /// Returns the live list, not a copy, so changes the caller makes show up in every property
        /// below.
        /// </summary>
        public List<PREREQINFO> GetPreReqList()
        {
            return lpis;
        }

        /// <summary>
        /// CheckSection only appends, so without this call a second check adds duplicate entries
        /// and the Meets* results cover both runs.
        /// </summary>
        public void ClearPreReqList()
        {
            lpis.Clear();
        }

        /// <summary>
        /// Map entries are overwritten per section key, but a section from an earlier run stays
        /// until this call.
        /// </summary>
        public void ClearSectionPrereqMap()
        {
            Section_Prereq.Clear();
        }

        public Hashtable GetSectionPrereqMap()
        {
            return Section_Prereq;
        }

        /// <summary>
        /// True as soon as one entry is satisfied: a positive entry that is met, or a negative
        /// entry that is not met. An empty list gives false.
        /// </summary>
        public bool MeetsAnyPrereqForQP
        {
            get
            {
                foreach (PREREQINFO info in lpis)
                {
                    if (((info.MetLastRequirement > 0) && (info.Type == (int)eInstallType.ePositive)) ||
                        ((info.MetLastRequirement <= 0) && (info.Type == ((int)eInstallType.eNegative))))
                    {
                        System.Diagnostics.Trace.WriteLine("MeetsAnyPrereqForQP returned true",
                            System.Diagnostics.TraceEventType.Information.ToString());
                        return true;
                    }
                }

                System.Diagnostics.Trace.WriteLine("MeetsAnyPrereqForQP returned false",
                    System.Diagnostics.TraceEventType.Information.ToString());

                return false;
            }
        }

        /// <summary>
        /// Applies the same test as MeetsAnyPrereqForQP and differs only in its trace text.
        /// </summary>
        public bool MeetsAnyPrereq
        {
            get
            {
                foreach (PREREQINFO info in lpis)
                {
                    if (((info.MetLastRequirement > 0) && (info.Type == (int)eInstallType.ePositive)) ||
                        ((info.MetLastRequirement <= 0) && (info.Type == ((int)eInstallType.eNegative))))
                    {
                        System.Diagnostics.Trace.WriteLine("MeetsAnyPrereq returned true",
                            System.Diagnostics.TraceEventType.Information.ToString());
                        return true;
                    }
                }

                System.Diagnostics.Trace.WriteLine("MeetsAnyPrereq returned false",
                    System.Diagnostics.TraceEventType.Information.ToString());

                return false;
            }
        }

        /// <summary>
        /// Function Check If any of the prerequisites are installable from relative paths
        /// </summary>
        /// <returns>true if any of the prerequisites has  installable command defined</returns>
        public bool CanInstallinFuture
        {
            get
            {
                foreach (PREREQINFO info in lpis)
                {
                    // Looks only for a non-empty command or CD path. It does not check whether the
                    // entry is already met.
                    if (!String.IsNullOrEmpty(info.SilentInstallCmd)
                        || !String.IsNullOrEmpty(info.InstallCmd)
                        || !String.IsNullOrEmpty(info.SilentCommandMsi)
                        || !String.IsNullOrEmpty(info.CommandMsi)
                        || !String.IsNullOrEmpty(info.InstallfromCD))
                        return true;
                }
                // Also the result for an empty list.
                return false;
            }
        }

        //Description : To show the appropraite mesage for otions ,required and  warning when Preqreq info is not met.
        //Commit ID : e833239c5764208f0e0a8baec39f5c8ade32f87f
        public bool IsMinReqPrereq
        {
            // True if any entry has MinRequired > 0, so a single eWarning entry (2) is enough. An
            // empty list gives false.
            get
            {
                foreach (PREREQINFO info in lpis)
                {
                    if (info.MinRequired > 0)
                    {
                        System.Diagnostics.Trace.WriteLine("IsMinReqPrereq returned true",
                            System.Diagnostics.TraceEventType.Information.ToString());
                        return true;
                    }
                }

                System.Diagnostics.Trace.WriteLine("IsMinReqPrereq returned false",
                    System.Diagnostics.TraceEventType.Information.ToString());
                return false;
            }
        }

        /// <summary>
        /// False at the first unsatisfied entry: a positive one that is not met or a negative one
        /// that is met. An empty list gives true.
        /// </summary>
        public bool MeetsAllPrereqForQP
        {
            get
            {
                foreach (PREREQINFO info in lpis)
                {
                    if ((((info.MetLastRequirement <= 0) && (info.Type == (int)eInstallType.ePositive)) ||
                        ((info.MetLastRequirement > 0) && (info.Type == (int)eInstallType.eNegative))))
                    {
                        System.Diagnostics.Trace.WriteLine("MeetsAllPrereqForQP returned false",
                            System.Diagnostics.TraceEventType.Information.ToString());

                        return false;
                    }
                }
                System.Diagnostics.Trace.WriteLine("MeetsAllPrereqForQP returned true",
                    System.Diagnostics.TraceEventType.Information.ToString());
                return true;
            }
        }

        /// <summary>
        /// Function Checks If Any of the PreReq section Not been met
        /// </summary>
        /// <returns>True If all of the sections are met</returns>
        public bool MeetsAllPrereq
        {
            // Unlike MeetsAllPrereqForQP, an unmet positive entry with MinRequired 2 (eWarning)
            // does not fail the check. Example: entries (Type 0, Met 0, MinRequired 2) and (Type
            // 1, Met 0) return true here, but false in MeetsAllPrereqForQP.
            get
            {
                foreach (PREREQINFO info in lpis)
                {
                    if (((info.MetLastRequirement <= 0) && (info.Type == (int)eInstallType.ePositive) && (info.MinRequired != (int)eMinRequiredType.eWarning)) ||
                        ((info.MetLastRequirement > 0) && (info.Type == (int)eInstallType.eNegative)))
                    {
                        System.Diagnostics.Trace.WriteLine("MeetsAllPrereq returned false",
                            System.Diagnostics.TraceEventType.Information.ToString());
                        return false;
                    }
                }
                System.Diagnostics.Trace.WriteLine("MeetsAllPrereq returned true",
                    System.Diagnostics.TraceEventType.Information.ToString());
                return true;
            }
        }

        public int ExceedPrereq(int ix)
        {
            // Indices run from 0 to Count - 1. With three entries, index 3 returns -1, and a
            // negative index throws from List.
            if (ix >= lpis.Count) return -1;

            // The value comes from the native reader and is passed through without interpretation.
            return lpis[ix].ExceedRequirement;
        }

        /// <summary>
        /// Returns null either when ix is past the end or when the version text is empty. A
        /// negative index throws from List.
        /// </summary>
        public string Version(int ix)
        {
            if (ix >= lpis.Count) return null;
            if (lpis[ix].Version.Length <= 0) return null;

            return lpis[ix].Version;
        }

        #endregion

        #region Function

        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public List<string> GetFeatureList(string section)
        {
            // Reads DependentFeatures1, DependentFeatures2 and so on from FilePath, stopping at
            // the first key that yields nothing.
            System.Diagnostics.Trace.WriteLine("Entered in GetFeatureList..",
                        System.Diagnostics.TraceEventType.Information.ToString());

            List<string> strlist = new List<string>();
            // Pre-filled 1024-character string used as the output buffer. Its length matches the
            // nSize passed in the call.
            String strValue1 = new String(' ', 1024);
            String strFeaturePerAttb = m_strFeatureAttibute;
            // Starts at 1 only so the while test passes the first time. The loop actually ends
            // through the return below.
            int nSize = 1;
            int i = 1;
            while (nSize > 0)
            {
                // The first key read is DependentFeatures1. Each pass appends the counter to the
                // bare prefix.
                strFeaturePerAttb = m_strFeatureAttibute + i;

                // Returns the number of characters copied, excluding the terminator. A missing key
                // and a key with an empty value both return 0 through the "" default.
                nSize = GetPrivateProfileString(section, strFeaturePerAttb, "", strValue1, 1024, FilePath);
                System.Diagnostics.Trace.WriteLine("GetprivateProfileString for section " + section + 
                    " in File path " + FilePath + " and returned value is " + nSize.ToString(), 
                    System.Diagnostics.TraceEventType.Information.ToString());
                
                // The first gap ends the list. If DependentFeatures2 is absent, DependentFeatures3
                // is never read even if it exists.
                if (nSize == 0)
                    return strlist;

                // Keeps only the copied characters, then trims spaces. Example: a value " A " with
                // nSize 3 becomes "A".
                string strValue = strValue1.Substring(0, nSize).Trim();
                strlist.Add(strValue);
                ++i;
            }
            System.Diagnostics.Trace.WriteLine("Exiting GetFeatureList...",
                         System.Diagnostics.TraceEventType.Information.ToString());
            return strlist;
        }

        /// <summary>
        /// To check all required sections in prerequisite ini file for the given APPcode
        /// </summary>
        /// <param name="_section">section for which prereq info needs to be checked</param>
        /// <returns>returns 1 if prereq info for section is obtained successfully else returns -1</returns>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public int CheckSection(string _section)
        {
            // Processes a comma-separated list of sections in order, appending records to lpis and
            // Section_Prereq. It returns -1 on the first failure, and entries added for earlier
            // sections stay in place.
            int iRet = 0;
            System.Diagnostics.Trace.WriteLine("Entered in CheckSection for sections " + _section,
                        System.Diagnostics.TraceEventType.Information.ToString());
            // No trimming is done, so "A, B" produces a second section name " B" with a leading
            // space.
            this.Sections = _section.Split(',');

            PREREQINFO pInfo;
            foreach (String str in Sections)
            {
                try
                {
                    pInfo = new PREREQINFO();
                    // A section counts as a run-program section when any dot-separated part equals
                    // "RUNPROGRAM" exactly, including case. Example: "APP.RUNPROGRAM.1" matches,
                    // but "APP.RunProgram" does not.
                    string[] strArray = str.Split('.');
                    bool bFoundSection = false;
                    foreach (String section in strArray)
                    {
                        if (section.CompareTo("RUNPROGRAM") == 0)
                            bFoundSection = true;
                    }
                    if (bFoundSection)
                    {
                        // Run-program sections are always read from the setup directory, not from
                        // FilePath and not through the GuidFolderPath fallback.
                        string xmlPath = setupXmlDir + "\\" + IniFile; // xmlPathIn
                        iRet = GetDynamicPrereqInfo(xmlPath, str, ref pInfo);
                        System.Diagnostics.Trace.WriteLine(
                                        "Checking DynamicPrereqinfo when RunProgram for section " + str + " in path "
                                        + xmlPath + " and returned value is " + iRet.ToString(), System.Diagnostics.TraceEventType.Information.ToString());
                    }
                    else
                    {
                        // Other sections go through GetPrerequistePath, so a missing FilePath
                        // redirects the read to GuidFolderPath.
                        iRet = GetDynamicPrereqInfo(GetPrerequistePath(FilePath), str, ref pInfo);
                        System.Diagnostics.Trace.WriteLine(
                                        "Checking DynamicPrereqinfo for section " + str + " in File path "
                                        + FilePath + " and returned value is " + iRet.ToString(), System.Diagnostics.TraceEventType.Information.ToString());
                    }

                    // Stops the whole call. Sections after this one are not read, and the caller
                    // sees -1 even if earlier sections were recorded.
                    if (iRet <= 0)
                    {
                        return -1;
                    }

                    // Chaining starts only when the primary section names an alternate, is not
                    // met, and is not itself installable. Otherwise the primary record is kept as
                    // is.
                    if (pInfo.GotAlternate > 0 && pInfo.MetLastRequirement <= 0 && pInfo.InstallRequire == 0)
                    {
                        string altSection = pInfo.Alternate;
                        PREREQINFO altInfo;
                        // Seeded with the primary and first alternate and compared
                        // case-insensitively, so a chain that loops back to any visited name stops
                        // instead of repeating.
                        HashSet<string> visitedSections = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { str, altSection };
                        // The chain stops at the first alternate that is installable
                        // (InstallRequire > 0), is met, names no further alternate, or names a
                        // section already visited. Only that last alternate is recorded here.
                        do
                        {
                            altInfo = new PREREQINFO();
                            // The referenced file is taken from the primary record and used for
                            // every link of the chain. Each alternate's own ReferencedIniPath is
                            // not consulted.
                            if (!String.IsNullOrEmpty(pInfo.ReferencedIniPath) && FilePath != pInfo.ReferencedIniPath)
                            {
                                iRet = GetDynamicPrereqInfo(pInfo.ReferencedIniPath, altSection, ref altInfo);
                                System.Diagnostics.Trace.WriteLine(
                                    "Checking DynamicPrereqinfo for section " + altSection + " in ReferencedIniPath "
                                    + pInfo.ReferencedIniPath + " and returned value is " + iRet.ToString());
                            }
                            else
                            {

                                iRet = GetDynamicPrereqInfo(GetPrerequistePath(FilePath), altSection, ref altInfo);
                                System.Diagnostics.Trace.WriteLine(
                                    "Checking DynamicPrereqinfo for section " + altSection + " in File path "
                                    + FilePath + " and returned value is " + iRet.ToString());
                            }

                            // An installable alternate stops the chain at once, so later
                            // alternates are never read.
                            if (altInfo.InstallRequire > 0) break;
                            altSection = altInfo.Alternate;
                        } while (altInfo.GotAlternate > 0 && altInfo.MetLastRequirement <= 0 && visitedSections.Add(altSection));

                        // Fix for VS prerequisites that did not install unless chaining was enabled
                        if (altInfo.Section.ToLower().Contains("OSVSPRODUCTREGCHECK".ToLower()) ||
                            altInfo.Section.ToLower().Contains("OSVSPRODUCTREGCHECK64".ToLower()) ||
                            altInfo.Section.ToLower().Contains("FILEEXISTSVSOS".ToLower()) ||
                            altInfo.Section.ToLower().Contains("FOLDEREXISTSVSOS".ToLower()))
                        {
                            // The alternate's Section is matched case-insensitively as a
                            // substring. For matching sections, a last alternate that is neither
                            // installable nor met leaves this section out of both lpis and the
                            // map.
                            if (altInfo.InstallRequire > 0 || altInfo.MetLastRequirement > 0)
                            {
                                Section_Prereq[str] = altInfo;
                                lpis.Add(altInfo);
                            }
                        }
                        else
                        {
                            // The map key is the original section name, while the stored record is
                            // the last alternate's. Example: "A" chaining to "B" stores B's data
                            // under "A".
                            Section_Prereq[str] = altInfo;
                            lpis.Add(altInfo);
                        }
                    }
                    else
                    {
                        // Here both the list and the map receive the primary record unchanged.
                        lpis.Add(pInfo);
                        Section_Prereq[str] = pInfo;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, such as the native library failing to load, is traced as a
                    // warning and ends the call with -1, just like a failed read.
                    System.Diagnostics.Trace.WriteLine(
                        "Get Prereqinfo failed with " + ex.Message, System.Diagnostics.TraceEventType.Warning.ToString());
                    return -1;
                }
            }
            System.Diagnostics.Trace.WriteLine("Exiting from CheckSection..",
                        System.Diagnostics.TraceEventType.Information.ToString());
            return 1;
        }

        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public int CheckSection(string iniFilePath, string _section, string relPath)
        {
            // Same flow as the one-argument overload, but it reads from iniFilePath and stamps
            // each record with relPath and the ini path.
            int iRet = 0;
            System.Diagnostics.Trace.WriteLine("Entered in CheckSection for sections " + _section
                + " in FilePath " + iniFilePath + " with RelativePath " + relPath, System.Diagnostics.TraceEventType.Information.ToString());
            this.Sections = _section.Split(',');

            PREREQINFO pInfo;
            foreach (String str in Sections)
            {
                try
                {
                    pInfo = new PREREQINFO();
                    string[] strArray = str.Split('.');
                    bool bFoundSection = false;
                    foreach (String section in strArray)
                    {
                        if (section.CompareTo("RUNPROGRAM") == 0)
                            bFoundSection = true;
                    }
                    if (bFoundSection)
                    {
                        // Run-program sections read iniFilePath as given, with no existence check
                        // or fallback.
                        iRet = GetDynamicPrereqInfo(iniFilePath, str, ref pInfo);
                        System.Diagnostics.Trace.WriteLine(
                                        "Checking DynamicPrereqInfo in Run program for section " + str + " in path "
                                        + iniFilePath + " and returned value is " + iRet.ToString(), 
                                        System.Diagnostics.TraceEventType.Information.ToString());
                    }
                    else
                    {
                        iRet = GetDynamicPrereqInfo(GetPrerequistePath(iniFilePath), str, ref pInfo);
                        System.Diagnostics.Trace.WriteLine(
                                        "Checking DynamicPrereqInfo for section " + str + " in File path "
                                        + iniFilePath + " and returned value is " + iRet.ToString(), 
                                        System.Diagnostics.TraceEventType.Information.ToString());
                    }

                    if (iRet <= 0)
                    {
                        return -1;
                    }
                    if (pInfo.GotAlternate > 0 && pInfo.MetLastRequirement <= 0 && pInfo.InstallRequire == 0)
                    {
                        string altSection = pInfo.Alternate;
                        PREREQINFO altInfo;
                        HashSet<string> visitedSections = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { str, altSection };
                        do
                        {
                            altInfo = new PREREQINFO();
                            // Alternates are read from the primary's referenced file only when it
                            // differs from iniFilePath by exact, case-sensitive string comparison.
                            if (!String.IsNullOrEmpty(pInfo.ReferencedIniPath) && iniFilePath != pInfo.ReferencedIniPath)
                            {
                                iRet = GetDynamicPrereqInfo(pInfo.ReferencedIniPath, altSection, ref altInfo);
                                System.Diagnostics.Trace.WriteLine(
                                            "Checking DynamicPrereqInfo for section " + altSection + " in ReferencedInipath "
                                            + pInfo.ReferencedIniPath + " and returned value is " + iRet.ToString(), 
                                            System.Diagnostics.TraceEventType.Information.ToString());
                            }
                            else
                            {

                                iRet = GetDynamicPrereqInfo(GetPrerequistePath(iniFilePath), altSection, ref altInfo);
                                System.Diagnostics.Trace.WriteLine(
                                    "Checking DynamicPrereqInfo for section " + altSection + " in File path "
                                    + iniFilePath + " and returned value is " + iRet.ToString(), System.Diagnostics.TraceEventType.Information.ToString());
                            }
                            // Every alternate visited is stamped with relPath even when relPath is
                            // empty, and ReferencedIniFiles is set to the unresolved iniFilePath.
                            altInfo.mRelPath = relPath;
                            altInfo.ReferencedIniFiles = iniFilePath;
                            // Unlike the one-argument overload, each link of the chain goes into
                            // lpis, not just the last. Example: S to B (unmet, alternate C) to C
                            // (installable) adds B and C to lpis and maps S to C.
                            lpis.Add(altInfo);

                            // Checked after the add, so the installable alternate that ends the
                            // chain is itself in lpis.
                            if (altInfo.InstallRequire > 0) break;
                            altSection = altInfo.Alternate;
                        } while (altInfo.GotAlternate > 0 && altInfo.MetLastRequirement <= 0 && visitedSections.Add(altSection));

                        // Fix for VS prerequisites that did not install unless chaining was enabled
                        if (altInfo.Section.ToLower().Contains("OSVSPRODUCTREGCHECK".ToLower()) ||
                            altInfo.Section.ToLower().Contains("OSVSPRODUCTREGCHECK64".ToLower()) ||
                            altInfo.Section.ToLower().Contains("FILEEXISTSVSOS".ToLower()) ||
                            altInfo.Section.ToLower().Contains("FOLDEREXISTSVSOS".ToLower()))
                        {
                            // Only the map is filtered here, because lpis already holds every link
                            // from the loop above.
                            if (altInfo.InstallRequire > 0 || altInfo.MetLastRequirement > 0)
                            {
                                Section_Prereq[str] = altInfo;
                            }
                        }
                        else
                        {
                            Section_Prereq[str] = altInfo;
                        }
                    }
                    else
                    {
                        // The primary record gets mRelPath only for a non-empty relPath. Otherwise
                        // it keeps what the native reader wrote.
                        if (relPath != null && relPath != "")
                        {
                            pInfo.mRelPath = relPath;
                        }

                        // Stores iniFilePath as passed, even when the read itself went through the
                        // GuidFolderPath fallback.
                        pInfo.ReferencedIniFiles = iniFilePath;
                        lpis.Add(pInfo);
                        Section_Prereq[str] = pInfo;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(
                        "Get Prereqinfo failed with " + ex.Message,System.Diagnostics.TraceEventType.Warning.ToString());
                    return -1;
                }

            }
            System.Diagnostics.Trace.WriteLine("Exited from Checksection...",
                        System.Diagnostics.TraceEventType.Information.ToString());
            return 1;
        }
#pragma warning restore SEC0002

        /// <summary>
        /// Reads one section from FilePath into the caller's struct. It does not follow alternates
        /// or touch lpis or Section_Prereq, and it returns 1 on success or -1 on failure or
        /// exception.
        /// </summary>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public int CheckSection(string section, ref PREREQINFO preqInfo)
        {
            System.Diagnostics.Trace.WriteLine("Entered in CheckSection for section " + section,
                        System.Diagnostics.TraceEventType.Information.ToString());
            int iRet = 0;
            try
            {
                iRet = GetDynamicPrereqInfo(GetPrerequistePath(FilePath), section, ref preqInfo);
                System.Diagnostics.Trace.WriteLine(
                                "Checking DynamicPrereqInfo for section " + section + " in File path "
                                + FilePath + " and returned value is " + iRet.ToString(), 
                                System.Diagnostics.TraceEventType.Information.ToString());

                if (iRet <= 0)
                {
                    return -1;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(
                    "Get Prereqinfo failed with " + ex.Message, System.Diagnostics.TraceEventType.Warning.ToString());
                return -1;
            }
            System.Diagnostics.Trace.WriteLine("Exited from CheckSection...",
                        System.Diagnostics.TraceEventType.Information.ToString());
            return 1;
        }

        /// <summary>
        /// Single-section read from a given ini file into the caller's struct. It does not follow
        /// alternates or update lpis or Section_Prereq.
        /// </summary>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public int CheckSection(string iniFilePath, string section, string relPath, ref PREREQINFO preqInfo)
        {
            System.Diagnostics.Trace.WriteLine("Entered in CheckSection for section " + section
                + " in FilePath " + iniFilePath + " with RelativePath " + relPath, 
                System.Diagnostics.TraceEventType.Information.ToString());
            // An empty or null path defers to the FilePath overload, and in that case no
            // ReferencedIniFiles or mRelPath is stamped.
            if (string.IsNullOrEmpty(iniFilePath))
            {
                return CheckSection(section, ref preqInfo);
            }

            int iRet = 0;

            try
            {
                // The path is resolved before the read, so ReferencedIniFiles below holds the path
                // actually used, which may be GuidFolderPath.
                iniFilePath = GetPrerequistePath(iniFilePath);
                iRet = GetDynamicPrereqInfo(iniFilePath, section, ref preqInfo);
                System.Diagnostics.Trace.WriteLine(
                                "Checking DynamicPrereqinfo for section " + section + " in path "
                                + iniFilePath + " and returned values is " + iRet.ToString(),
                                System.Diagnostics.TraceEventType.Information.ToString());

                // These fields are written before the result check, so the caller's struct carries
                // them even when the method returns -1.
                preqInfo.ReferencedIniFiles = iniFilePath;
                preqInfo.mRelPath = relPath;

                if (iRet <= 0)
                {
                    return -1;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(
                    "Get Prereqinfo failed with " + ex.Message, 
                    System.Diagnostics.TraceEventType.Warning.ToString());
                return -1;
            }

            System.Diagnostics.Trace.WriteLine("Exited from CheckSection...",
                        System.Diagnostics.TraceEventType.Information.ToString());

            return 1;
        }

        /// <summary>
        /// File.Exists returns false for null, empty or unreadable paths, so any of these yields
        /// GuidFolderPath. That value is empty unless SetGuidFolder was called.
        /// </summary>
        public string GetPrerequistePath(string iniFilePath)
        {
            string prereqIniPath = string.Empty;
            if (!File.Exists(iniFilePath))
            {
                prereqIniPath = GuidFolderPath;
            }
            else
            {
                prereqIniPath = iniFilePath;
            }

            return prereqIniPath;
        }

        /// <summary>
        /// Collects values of keys named X64-1 to X64-20 (or X86-1 to X86-20) from FilePath,
        /// stopping at the first missing or empty key. At most 20 values are returned.
        /// </summary>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public List<string> GetAllSubSection(string section)
        {
            System.Diagnostics.Trace.WriteLine("Entered in GetAllSubSection for section " + section,
                        System.Diagnostics.TraceEventType.Information.ToString());
            List<string> strlist = new List<string>();

            int i = 1;
            String strValue1 = new String(' ', 1024);
            String strValue = String.Empty;
            StringBuilder strSectionNumBuilder = new StringBuilder();
            // The key prefix follows the bitness that Is64BitOperatingSystem reports, so only one
            // architecture's keys are ever read in a run.
            if (WindowFunctions.Is64BitOperatingSystem())
            {
                strSectionNumBuilder.Append("X64-");
            }
            else
            {
                strSectionNumBuilder.Append("X86-");
            }
            // j runs from 1 to 20, and the builder holds the prefix plus j during each pass.
            for (int j = 1; j < 21; j++)
            {
                //assuming xml will define subsections from 1 to 20 (No of APPCODE applications should not exceed 20)
                strSectionNumBuilder.Append(j.ToString());
                // The return value is the count of characters copied, and 0 means the key was
                // missing or empty.
                i = GetPrivateProfileString(section, strSectionNumBuilder.ToString(), "", strValue1, 1024, FilePath);
                System.Diagnostics.Trace.WriteLine("GetprivateProfileString for section " + section + " in File path " + FilePath + " and returned value is " + i.ToString(), 
                    System.Diagnostics.TraceEventType.Information.ToString());
                // A gap ends the scan early. If X64-3 is absent, X64-4 and later are skipped.
                if (i == 0)
                {
                    return strlist;
                }
                // The buffer starts as 1024 spaces and the native call writes a null after the
                // value. Only the characters copied are kept, with surrounding spaces trimmed.
                strValue = strValue1.Substring(0, i).Trim();
                strlist.Add(strValue);
                // Removes exactly the digits of j so the next pass appends to the bare prefix.
                // Example: "X64-10" loses two characters and becomes "X64-".
                strSectionNumBuilder.Remove(strSectionNumBuilder.Length - j.ToString().Length, j.ToString().Length);
            }
            System.Diagnostics.Trace.WriteLine("Exited from GetAllSubSection...",
                        System.Diagnostics.TraceEventType.Information.ToString());
            return strlist;
        }

        /// <summary>
        /// Same key scan as the one-argument overload, but against the given ini file instead of
        /// FilePath.
        /// </summary>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public List<string> GetAllSubSection(string section, string iniFilePath)
        {
            System.Diagnostics.Trace.WriteLine("Entered in GetAllSubSection for Section " + section + " in File Path " + iniFilePath,
                        System.Diagnostics.TraceEventType.Information.ToString());
            List<string> strlist = new List<string>();

            // Starts at 0 so that an empty iniFilePath, which skips the read, makes the first pass
            // return an empty list.
            int i = 0;
            String strValue1 = new String(' ', 1024);
            String strValue = String.Empty;
            StringBuilder strSectionNumBuilder = new StringBuilder();
            if (WindowFunctions.Is64BitOperatingSystem())
            {
                strSectionNumBuilder.Append("X64-");
            }
            else
            {
                strSectionNumBuilder.Append("X86-");
            }
            for (int j = 1; j < 21; j++)
            {
                //assuming xml will define subsections from 1 to 20 (No of APPCODE applications should not exceed 20)
                strSectionNumBuilder.Append(j.ToString());

                // Only the empty string is excluded. A null path still goes to the native call.
                if (iniFilePath != string.Empty)
                {
                    i = GetPrivateProfileString(section,
                                                strSectionNumBuilder.ToString(),
                                                "",
                                                strValue1,
                                                1024,
                                                iniFilePath);

                    System.Diagnostics.Trace.WriteLine("GetPrivateProfileString for section " + section + " in path " + 
                        iniFilePath + " and returned value is " + i.ToString(), 
                        System.Diagnostics.TraceEventType.Information.ToString());
                }

                // Ends the scan at the first missing or empty key, or at once when no read was
                // made.
                if (i == 0)
                {
                    return strlist;
                }
                strValue = strValue1.Substring(0, i).Trim();
                strlist.Add(strValue);
                strSectionNumBuilder.Remove(strSectionNumBuilder.Length - j.ToString().Length, j.ToString().Length);
            }
            System.Diagnostics.Trace.WriteLine("Exited from GetAllSubSection...",
                        System.Diagnostics.TraceEventType.Information.ToString());
            return strlist;
        }
#pragma warning restore SEC0002

        #endregion Function

    }
}
