using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace IxtaVan
{
    /// <summary>
    /// Windows API calls of the setup: network management (servers, users, local groups), the
    /// account checks, kernel events and the C runtime random sequence.
    /// </summary>
    public static class WindowFunctions
    {
        public const uint USER_PRIV_USER = 1;

        public enum SV_101_TYPES : uint
        {
            SV_TYPE_DOMAIN_ENUM = 0x80000000
        }

        public enum SID_NAME_USE
        {
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SERVER_INFO_101
        {
            public int sv101_platform_id;
            public string sv101_name;
            public int sv101_version_major;
            public int sv101_version_minor;
            public int sv101_type;
            public string sv101_comment;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct USER_INFO_1
        {
            public string sUsername;
            public string sPassword;
            public uint uiPasswordAge;
            public uint uiPriv;
            public string sHome_Dir;
            public string sComment;
            public uint uiFlags;
            public string sScript_Path;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct LOCALGROUP_INFO_1
        {
            public string lgrpi1_name;
            public string lgrpi1_comment;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct LOCALGROUP_MEMBERS_INFO_3
        {
            public string lgrmi3_domainandname;
        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int NetServerEnum(string servername, int level, out IntPtr bufptr, int prefmaxlen,
            ref int entriesread, ref int totalentries, SV_101_TYPES servertype, string domain, int resume_handle);

        [DllImport("netapi32.dll")]
        public static extern int NetApiBufferFree(IntPtr Buffer);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int NetUserGetInfo(string servername, string username, int level, out IntPtr bufptr);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int NetUserAdd(string servername, int level, ref USER_INFO_1 buf, int parm_err);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int NetLocalGroupAdd(IntPtr servername, int level, ref LOCALGROUP_INFO_1 buf, out int parm_err);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int NetLocalGroupAddMembers(string servername, string groupname, int level, ref LOCALGROUP_MEMBERS_INFO_3 buf, int totalentries);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int NetGetDCName(string servername, string domainname, out IntPtr bufptr);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool LookupAccountSid(string lpSystemName, [MarshalAs(UnmanagedType.LPArray)] byte[] Sid,
            StringBuilder lpName, ref uint cchName, StringBuilder ReferencedDomainName, ref uint cchReferencedDomainName, out SID_NAME_USE peUse);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool LogonUser(string lpszUsername, string lpszDomain, IntPtr lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void srand(uint seed);

        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint rand();

        public static bool Is64BitOperatingSystem()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Logs the account on (a null domain means a local account). Returns 0 when the logon
        /// works, 1 for a wrong user name or password, 3 for an unknown domain, else the Windows
        /// error (for example a password or account policy that refuses the logon).
        /// </summary>
        [SecuritySafeCritical]
        public static int CheckUser(string userName, SecureString password, string domain)
        {
            const int LOGON32_LOGON_NETWORK = 3, LOGON32_PROVIDER_DEFAULT = 0;
            IntPtr pwd = Marshal.SecureStringToGlobalAllocUnicode(password);
            try
            {
                IntPtr token;
                if (LogonUser(userName, domain ?? ".", pwd, LOGON32_LOGON_NETWORK, LOGON32_PROVIDER_DEFAULT, out token))
                {
                    CloseHandle(token);
                    return 0;
                }
                int err = Marshal.GetLastWin32Error();
                if (err == 1326) return 1;
                if (err == 1355) return 3;
                return err;
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pwd);
            }
        }
    }

    /// <summary>
    /// Domain membership of this machine.
    /// </summary>
    public static class Win32
    {
        public enum NetJoinStatus
        {
            NetSetupUnknownStatus = 0,
            NetSetupUnjoined,
            NetSetupWorkgroupName,
            NetSetupDomainName
        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int NetGetJoinInformation(string server, out IntPtr domain, out NetJoinStatus status);

        [DllImport("netapi32.dll")]
        public static extern int NetApiBufferFree(IntPtr Buffer);
    }

    /// <summary>
    /// Local Security Authority policy calls used by LsaWrapper to grant account rights.
    /// </summary>
    public static class LsaFunctions
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct LSA_OBJECT_ATTRIBUTES
        {
            public int Length;
            public IntPtr RootDirectory;
            public IntPtr ObjectName;
            public uint Attributes;
            public IntPtr SecurityDescriptor;
            public IntPtr SecurityQualityOfService;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct LSA_UNICODE_STRING
        {
            public ushort Length;
            public ushort MaximumLength;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Buffer;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern uint LsaOpenPolicy(LSA_UNICODE_STRING[] SystemName, ref LSA_OBJECT_ATTRIBUTES ObjectAttributes, uint DesiredAccess, out IntPtr PolicyHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern uint LsaAddAccountRights(IntPtr PolicyHandle, IntPtr AccountSid, LSA_UNICODE_STRING[] UserRights, int CountOfRights);

        [DllImport("advapi32.dll")]
        public static extern uint LsaClose(IntPtr ObjectHandle);

        [DllImport("advapi32.dll")]
        public static extern int LsaNtStatusToWinError(int Status);
    }
}
