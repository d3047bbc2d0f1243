using System;
using System.Text;
using System.Security.AccessControl;
using IxtaVan;
using Microsoft.Win32;
using IxtaVan.NextGen.Resources;
using System.Windows;
using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.IO;

namespace IxtaVan.NextGen
{
    /// <summary>
    /// The UserManagement class deals with creating the users, groups and privileges needed for the form libary
    /// </summary>

    public class UserManagement
    {
        /// <summary>The does user already exist.</summary>
        /// <param name="machineName">The machine name.</param>
        /// <param name="userName">The user name.</param>
        /// <returns>The System.Int32. </returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification="Reviewed")]
        [SecuritySafeCritical]
        public static int DoesUserAlreadyExist(string machineName, string userName)
        {
            IntPtr pBuf;
            int ret = WindowFunctions.NetUserGetInfo(machineName, userName, 1, out pBuf);
            // The buffer is freed whatever the result. Only the NetAPI status is returned, so 0
            // means the account was found on machineName.
            WindowFunctions.NetApiBufferFree(pBuf);
            pBuf = IntPtr.Zero;
            return ret;
        }

        /// <summary>The set special account.</summary>
        /// <param name="userName">The user name.</param>
        public static void SetSpecialAccount(string userName)
        {
            RegistryKey RegKey = Registry.LocalMachine;
            // CreateSubKey opens the key if it already exists, so running this twice for the same
            // user just rewrites the same value.
            RegKey = RegKey.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon\SpecialAccounts\UserList", RegistryKeyPermissionCheck.ReadWriteSubTree);
            using (RegKey)
            {
                // SetValue with an int writes a DWORD; a value of 0 named after the user keeps
                // that account off the logon screen, and an existing value is overwritten.
                RegKey.SetValue(userName, 0);
            }
        }

        /// <summary>
        /// Creates a local group
        /// </summary>
        /// <param name="groupName">The group name.</param>
        /// <param name="groupComment">The group comment.</param>
        /// <returns>
        /// See this URI for result codes, hex number is what would be returned
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa370650(v=vs.85).aspx
        /// </returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification="Reviewed")]
        [SecuritySafeCritical]
        public static int CreateLocalGroup(string groupName, string groupComment)
        {
            WindowFunctions.LOCALGROUP_INFO_1 lgiGroup;
            lgiGroup = new WindowFunctions.LOCALGROUP_INFO_1();
            lgiGroup.lgrpi1_name = groupName;
            lgiGroup.lgrpi1_comment = groupComment;
            int paramErr = 0;
            // A null server means the local machine. paramErr only matters for an
            // invalid-parameter failure and is not returned; the caller gets only the NetAPI
            // status.
            int ret = WindowFunctions.NetLocalGroupAdd(IntPtr.Zero, 1, ref lgiGroup, out paramErr);
            return ret;
        }

        /// <summary>The add user to local group.</summary>
        /// <param name="groupName">The group name.</param>
        /// <param name="userName">The user name.</param>
        /// <param name="domainName">The domain name.</param>
        /// <returns>The System.Int32. </returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        public static int AddUserToLocalGroup(string domainName, string userName, string groupName)
        {
            WindowFunctions.LOCALGROUP_MEMBERS_INFO_3 lgmiMemberInfo;
            if (domainName != Environment.MachineName)
            {
              lgmiMemberInfo.lgrmi3_domainandname = domainName + Path.DirectorySeparatorChar + userName;
            }
            else
            {
                lgmiMemberInfo.lgrmi3_domainandname = userName;
            }
             
            // Level 3 expects the name built above, and exactly one entry is passed. A nonzero
            // NetAPI status, including one for a user who is already a member, goes back to the
            // caller.
            int ret = WindowFunctions.NetLocalGroupAddMembers(null, groupName, 3, ref lgmiMemberInfo, 1);
            if (ret != 0)
            {
                return ret;
            }

            return ret;
        }

        /// <summary>The create local user.</summary>
        /// <param name="user">The user.</param>
        /// <param name="password">The password.</param>
        /// <returns>The System.Int32. </returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        public static int CreateLocalUser(string user, System.Security.SecureString password)
        {
            int ret = 0;
            WindowFunctions.USER_INFO_1 userInfo1;
            userInfo1 = new WindowFunctions.USER_INFO_1();
            userInfo1.sUsername = user;
            IntPtr ptrData = new IntPtr();
            // USER_INFO_1 takes a managed string, so the secure password is copied out through a
            // BSTR before the call.
            ptrData = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(password);
            userInfo1.sPassword = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(ptrData);
            userInfo1.uiPriv = IxtaVan.WindowFunctions.USER_PRIV_USER;
            userInfo1.sHome_Dir = null;
            userInfo1.sComment = null;
            userInfo1.sScript_Path = null;
            // UF_SCRIPT | UF_PASSWD_CANT_CHANGE | UF_DONT_EXPIRE_PASSWD
            userInfo1.uiFlags = 0x0001 | 0x0040 | 0x10000;
            // Creates the account on the local machine. Returns 0 on success and a NetAPI code
            // otherwise, for example when the name is already taken.
            ret = WindowFunctions.NetUserAdd(null, 1, ref userInfo1, 0);
            return ret;
        }

        /// <summary>The get local admin group name.</summary>
        /// <param name="groupName">The group name.</param>
        /// <returns>The System.Int32. </returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        public static int GetLocalAdminGroupName(out StringBuilder groupName)
        {
            // A new StringBuilder has capacity 16. If a name needs more room (counting the
            // terminating null), the first lookup fails with 122 and the size arguments come back
            // holding the required lengths.
            StringBuilder name = new StringBuilder();
            UInt32 nameLength = (UInt32)name.Capacity;

            StringBuilder referencedDomainName = new StringBuilder();
            UInt32 refDomainNameSize = (UInt32)referencedDomainName.Capacity;
            WindowFunctions.SID_NAME_USE sidUse;
            // The account name is looked up from this fixed SID rather than from a name string.
            byte[] bytes_sid = { 0x01, 0x02, 0x00, 0x00, 0x00, 0x00, 0x00, 0x05, 0x20, 0x00, 0x00, 0x00, 0x20, 0x02, 0x00, 0x00 };
            int err = 0;
            if (!WindowFunctions.LookupAccountSid(null, bytes_sid, name, ref nameLength, referencedDomainName, ref refDomainNameSize, out sidUse))
            {
                err = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                if (err == 122)
                { // ERROR_INSUFFICIENT_BUFFER
                    // The sizes reported by the failed call are used to grow both buffers before
                    // the single retry. A second failure is returned as is, without another retry.
                    name.EnsureCapacity((int)nameLength);
                    referencedDomainName.EnsureCapacity((int)refDomainNameSize);
                    err = 0;
                    if (!WindowFunctions.LookupAccountSid(null, bytes_sid, name, ref nameLength, referencedDomainName, ref refDomainNameSize, out sidUse))
                    {
                        err = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                    }
                }
            }

            // err stays 0 when the first call succeeds. Any failure code other than 122 is
            // returned unchanged, and groupName is then null.
            if (err == 0)
            {
                groupName = name;
                return 0;
            }
            else
            {
                groupName = null;
                return err;
            }
        }

        /// <summary>The make user local administrator.</summary>
        /// <param name="adminGroup">The admin group.</param>
        /// <param name="userName">The user name.</param>
        /// <param name="domainName">The domain name.</param>
        /// <returns>The System.Int32. </returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        public static int MakeUserLocalAdministrator(string adminGroup, string userName, string domainName)
        {
            WindowFunctions.LOCALGROUP_MEMBERS_INFO_3 lgmiMemberInfo;
            if (domainName != Environment.MachineName)
            {
                lgmiMemberInfo.lgrmi3_domainandname = domainName + Path.DirectorySeparatorChar + userName;
            }
            else
            {
                lgmiMemberInfo.lgrmi3_domainandname = userName;
            }
         
            int ret = WindowFunctions.NetLocalGroupAddMembers(null, adminGroup, 3, ref lgmiMemberInfo, 1);
            if(ret != 0)
            {
                return ret;
            }

            return ret;
        }

        /// <summary>The add required privilege.</summary>
        /// <param name="priviligeName">The privilige name.</param>
        /// <param name="domainName">The domain name.</param>
        /// <param name="userName">The user name.</param>
        /// <returns>The System.Int32. </returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        public static int AddRequiredPrivilege(string priviligeName, string domainName, string userName)
        {
            // The using block disposes the wrapper even on the early return below.
            using (LsaWrapper policy = new LsaWrapper(domainName))
            {
                // If initialization fails, that code is returned and no privilege is added.
                int ret = policy.Initialize(Environment.MachineName);
                if (ret != 0)
                {
                    return ret;
                }

                return policy.AddPrivileges(userName, priviligeName);
            }
        }
    }
}
