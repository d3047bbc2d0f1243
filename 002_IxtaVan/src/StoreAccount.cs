/*
 * Stores a service account's user name and password under HKEY_LOCAL_MACHINE in two forms.
 * WriteToRegistry first passes each value name and value through WWEncryptASCII, which remaps
 * characters, shuffles their positions with a generator seeded from the character sum, and
 * substitutes each character through the cypherbet table. WWCryptRegSetKeyValue writes that
 * encoded pair under the same product subkey in two registry trees. SetProductionServicesKey then
 * protects the raw credentials with machine-scope DPAPI in a third key, and SetAccountPermissions
 * replaces that key's DACL. The constructor must run first, because it builds the cypherbet table
 * that the substitution step indexes.
 */
using Microsoft.Win32;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Xaml;

#pragma warning disable CA1416
namespace IxtaVan
{
    /// <summary>
    /// Holds the credentials given to the constructor; each WriteToRegistry call writes every
    /// registry location again from these two fields.
    /// </summary>
    public class StoreAccount
    {
        #region win32 declarations

        /// <summary>
        /// Win32 error codes returned as int statuses, so callers receive one Win32-style code
        /// whether the failure came from managed registry calls or native APIs.
        /// </summary>
        private const int ERROR_INVALID_PARAMETER = 0x87;
        private const int ERROR_REGISTRY_IO_FAILED = 0x3F8;
        private const int ERROR_OUTOFMEMORY = 0xE;

        //Win32 values for dealing with Access rights on keys
        private static readonly int SECURITY_BUILTIN_DOMAIN_RID = 0x20;
        /// <summary>
        /// With SECURITY_BUILTIN_DOMAIN_RID (32), this forms the well-known Administrators SID
        /// S-1-5-32-544; SECURITY_AUTHENTICATED_USER_RID (11) forms S-1-5-11.
        /// </summary>
        private static readonly int DOMAIN_ALIAS_RID_ADMINS = 0x220;
        private static readonly int SECURITY_AUTHENTICATED_USER_RID = 0xb;
        private static readonly int ACL_REVISION = 2;
        /// <summary>
        /// Marks each ACE so subkeys created under the protected key inherit it.
        /// </summary>
        private static readonly int CONTAINER_INHERIT_ACE = 2;
        private static readonly uint KEY_READ = 0x20019;
        /// <summary>
        /// KEY_ALL_ACCESS includes WRITE_DAC, which RegSetKeySecurity needs on the handle opened in
        /// SetAccountPermissions.
        /// </summary>
        private static readonly uint KEY_ALL_ACCESS = 0xF003F;
        private static readonly int SECURITY_DESCRIPTOR_REVISION = 1;
        private static readonly int DACL_SECURITY_INFORMATION = 4;
        /// <summary>
        /// Predefined handle value for the HKEY_LOCAL_MACHINE root, passed to RegOpenKeyEx as the
        /// parent key.
        /// </summary>
        private static readonly UIntPtr HKEY_LOCAL_MACHINE = (UIntPtr)0x80000002u;
        private static IntPtr NullPtr = (IntPtr)0;

        //Win32 flags using in encrypting using DPAPI
        private const int CRYPTPROTECT_UI_FORBIDDEN = 0x1;
        /// <summary>
        /// Machine scope lets any account on this computer decrypt the blob, so the stored
        /// credentials are not tied to the account that wrote them.
        /// </summary>
        private const int CRYPTPROTECT_LOCAL_MACHINE = 0x4;

        public const string GALLETO_LOCALMACHINE_SUBKEY = @"Software\Galleto";
        private const string ARCHESTRA_LOCALMACHINE_SUBKEY = @"Software\ArchestrA\Framework";
        private const string PRODUCTION_SERVICES_SUBKEY = @"Software\ArchestrA\ProductionServices\AspNetIdentity\ASPNET_SETREG";
        private const string ASPNETACCOUNTNAME = "ASPNET";

        //Win32 status values 
        private const int ERROR_INVALID_SID = 0x539;

        //Win32 structures needed for Kernel32 calls
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct CRYPTPROTECT_PROMPTSTRUCT
        {
            /// <summary>
            /// Must hold the marshalled size of the struct; InitPrompt sets it before the struct is
            /// passed to CryptProtectData.
            /// </summary>
            public int cbSize;
            public int dwPromptFlags;
            public IntPtr hwndApp;
            public String szPrompt;
        }

        /// <summary>
        /// Length plus pointer to unmanaged bytes. InitBLOB fills pbData with AllocHGlobal, and the
        /// caller owns that buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DATA_BLOB
        {
            public int cbData;
            public IntPtr pbData;
        }

        public struct ACE_HEADER
        {
            public byte AceType;
            public byte AceFlags;
            public short AceSize;
        };

        /// <summary>
        /// Mirrors the 8-byte native ACL header; SetAccountPermissions uses its size as the fixed
        /// part of the ACL length.
        /// </summary>
        public struct ACL
        {
            public byte AclRevision;
            public byte Sbz1;
            public ushort AclSize;
            public ushort AceCount;
            public ushort Sbz2;
        }

        public struct SID_IDENTIFIER_AUTHORITY
        {
            public byte Value0;
            public byte Value1;
            public byte Value2;
            public byte Value3;
            public byte Value4;
            public byte Value5;
        }

        /// <summary>
        /// SidStart stands for the first four bytes of the SID stored inline in the native ACE, so
        /// the ACL size calculation subtracts it and then adds each full SID length.
        /// </summary>
        public struct ACCESS_ALLOWED_ACE
        {
            public ACE_HEADER Header;
            public int Mask;
            public int SidStart;
        }

        /// <summary>
        /// Absolute-format descriptor built by hand: Control stays 0 (not self-relative), so Dacl
        /// is a pointer to the separately allocated ACL.
        /// </summary>
        public struct SECURITY_DESCRIPTOR
        {
            public byte Revision;
            public byte Sbz1;
            public short Control;
            public IntPtr Owner;
            public IntPtr Group;
            public IntPtr Sacl;
            public IntPtr Dacl;
        }

        //Win32 Dll's for Kernel calls
        [DllImport("AdminAccountInfo.dll", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        static extern private bool GetAdminAccountInfo([MarshalAs(UnmanagedType.BStr)] ref string str1, [MarshalAs(UnmanagedType.BStr)] ref string str2);

        /// <summary>
        /// CharSet.Auto marshals the description string as Unicode on current Windows; the same
        /// description is stored inside the protected blob.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern private bool CryptProtectData(ref DATA_BLOB pPlainText, string szDescription,
            ref DATA_BLOB pEntropy, IntPtr pReserved, ref CRYPTPROTECT_PROMPTSTRUCT pPrompt,
            int dwFlags, ref DATA_BLOB pCipherText);

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern private bool CryptUnprotectData(ref DATA_BLOB pCipherText, ref String pszDescription,
            ref DATA_BLOB pEntropy, IntPtr pReserved, ref CRYPTPROTECT_PROMPTSTRUCT pPrompt,
            int dwFlags, ref DATA_BLOB pPlainText);

        [DllImport("advapi32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern private bool AllocateAndInitializeSid(ref SID_IDENTIFIER_AUTHORITY pAuthority,
    byte subAuthorityCount, int subAuthority0, int subAuthority1, int subAuthority2, int subAuthority3,
    int subAuthority4, int subAuthority5, int subAuthority6, int subAuthority7,
    ref IntPtr pSid);

        [DllImport("advapi32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern private bool InitializeAcl(IntPtr pAcl, int nAclLength, int dwAclRevision);

        [DllImport("advapi32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern private bool AddAccessAllowedAceEx(IntPtr pAcl, int dwAceRevision, int AceFlags, UInt32 AccessMask, IntPtr pSid);

        [DllImport("advapi32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern private bool SetSecurityDescriptorDacl(ref SECURITY_DESCRIPTOR pSecurityDescriptor, bool bDaclPresent, IntPtr pDacl, bool bDaclDefaulted);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern private int RegOpenKeyEx(UIntPtr hKey, String subKey, UInt32 options, UInt32 sam, out UIntPtr phkResult);

        [DllImport("advapi32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern private int RegSetKeySecurity(UIntPtr hKey, int SecurityInformation, ref SECURITY_DESCRIPTOR pSecurityDescriptor);

        [DllImport("advapi32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern private int RegCloseKey(UIntPtr hKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern private int GetLengthSid(IntPtr pSid);

        #endregion //win32 declarations

        /// <summary>
        /// The cypherbet table is built here, so WWEncryptASCII cannot be used until the
        /// constructor has run.
        /// </summary>
        public StoreAccount(String UserName, SecureString Password)
        {
            m_UserName = UserName;
            m_Password = Password;
            cypherbet = CypherbetString.ToCharArray();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        public int WriteToRegistry()
        {
            //Validate the account name
            if (String.IsNullOrEmpty(m_UserName) || m_Password.Length <= 0)
            {
                //Incorrect account
                return ERROR_INVALID_PARAMETER;
            }

            // Writes the encoded value name and encoded user name under the same product subkey in
            // both trees; the first nonzero status stops the sequence before the password is
            // touched.
            int Status = WWCryptRegSetKeyValue("ArchestrAUser", "UserName", m_UserName);
            if (Status != 0)
            {
                return Status;
            }

            IntPtr bstrNewPassword = IntPtr.Zero;
            // Marshal copies the SecureString into an unmanaged BSTR so it can become an ordinary
            // string for encoding.
            bstrNewPassword = Marshal.SecureStringToBSTR(m_Password);
            Status = WWCryptRegSetKeyValue("ArchestrAUser", "Password", Marshal.PtrToStringBSTR(bstrNewPassword));
            if (Status != 0)
            {
                return Status;
            }

            // ProductionServices
            SetProductionServicesKey(m_UserName, m_Password);
            // Returns 0 once both encoded values are written; the status from
            // SetProductionServicesKey is not passed back, though exceptions from it still
            // propagate.
            return 0;
        }

        /// <summary>
        /// Returns 0 on success, ERROR_REGISTRY_IO_FAILED when either key cannot be opened or
        /// created, or ERROR_OUTOFMEMORY when an encoding result is null; both keys are closed on
        /// every path after they are opened.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        private int WWCryptRegSetKeyValue(string ProductName, string ValueName, string Value)
        {
            // CreateSubKey opens the key if it already exists and creates it otherwise, so
            // repeated calls overwrite the same value.
            RegistryKey ArchestraKey = Registry.LocalMachine.CreateSubKey(
                                    ARCHESTRA_LOCALMACHINE_SUBKEY + "\\" + ProductName);
            RegistryKey GalletoKey = Registry.LocalMachine.CreateSubKey(
                                    GALLETO_LOCALMACHINE_SUBKEY + "\\" + ProductName);
            if (ArchestraKey == null || GalletoKey == null)
            {
                return ERROR_REGISTRY_IO_FAILED;
            }

            // The value name is encoded as well as the value, so a reader must apply the same
            // encoding to "UserName" or "Password" to find the entry.
            string EncryptValueName = WWEncryptASCII(ValueName);
            if (EncryptValueName == null)
            {
                ArchestraKey.Close();
                GalletoKey.Close();
                return ERROR_OUTOFMEMORY;
            }

            string EncryptValue = WWEncryptASCII(Value);
            if (EncryptValue == null)
            {
                ArchestraKey.Close();
                GalletoKey.Close();
                return ERROR_OUTOFMEMORY;
            }

            // With an empty value name nothing is written, but both keys are still created and 0
            // is returned.
            if (!String.IsNullOrEmpty(ValueName))
            {
                ArchestraKey.SetValue(EncryptValueName, EncryptValue);
                GalletoKey.SetValue(EncryptValueName, EncryptValue);
            }

            ArchestraKey.Close();
            GalletoKey.Close();
            return 0;
        }

        /// <summary>
        /// Copies the managed bytes into a new HGlobal buffer and records its length. A null array
        /// becomes a zero-length blob. The caller must free blob.pbData with FreeHGlobal.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        static private void InitBLOB(byte[] data, ref DATA_BLOB blob)
        {
            if (null == data)
            {
                data = new byte[0];
            }

            blob.pbData = Marshal.AllocHGlobal(data.Length);
            if (blob.pbData == IntPtr.Zero)
            {
                throw new Exception("Unable to allocate data buffer for BLOB structure.");
            }
            blob.cbData = data.Length;

            // Perform the actual copy.
            Marshal.Copy(data, 0, blob.pbData, data.Length);

            return;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        private static void InitPrompt(ref CRYPTPROTECT_PROMPTSTRUCT ps)
        {
            // Gives the struct its marshalled size and no prompt text or owner window; combined
            // with CRYPTPROTECT_UI_FORBIDDEN, no dialog is shown.
            ps.cbSize = Marshal.SizeOf(typeof(CRYPTPROTECT_PROMPTSTRUCT));
            ps.dwPromptFlags = 0;
            ps.hwndApp = NullPtr;
            ps.szPrompt = null;

            return;
        }

        /// <summary>
        /// Opens or creates the third key, writes the DPAPI-protected user name and password as
        /// binary values "userName" and "password", closes the key and then applies the DACL. It
        /// returns ERROR_REGISTRY_IO_FAILED if the key cannot be opened or created; otherwise it
        /// returns 0 whatever SetAccountPermissions reports.
        /// </summary>
        [SecuritySafeCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private int SetProductionServicesKey(String UserName, SecureString Password)
        {
            RegistryKey rk = Registry.LocalMachine.CreateSubKey(
                                    PRODUCTION_SERVICES_SUBKEY);
            if (rk == null)
            {
                return ERROR_REGISTRY_IO_FAILED;
            }

            // Set up the data structures used in all the data protection calls.
            byte[] baDataToProtect;
            byte[] baTmpData;
            CRYPTPROTECT_PROMPTSTRUCT ps = new CRYPTPROTECT_PROMPTSTRUCT();
            DATA_BLOB blobPlainText = new DATA_BLOB();
            DATA_BLOB blobCipherText = new DATA_BLOB();

            try
            {
                baDataToProtect = System.Text.Encoding.Unicode.GetBytes(UserName);
                // Two extra zero bytes add a UTF-16 null terminator; for example, "ab" encodes to
                // 4 bytes, giving a 6-byte blob.
                baTmpData = new byte[baDataToProtect.Length + 2];
                Buffer.BlockCopy(baDataToProtect, 0, baTmpData, 0, baDataToProtect.Length);
                InitBLOB(baTmpData, ref blobPlainText);
            }
            catch (Exception e)
            {
                throw new Exception("Cannot initialize UserName DATA_BLOB.", e);
            }

            //set entropy
            byte[] baEntropyBytes = new byte[0];
            // The entropy blob has zero length, so decryption needs no extra secret beyond the
            // machine key; the same blob is used for both protect calls.
            DATA_BLOB blobEntropy = new DATA_BLOB();
            try
            {
                int entropySize = baEntropyBytes.Length;
                blobEntropy.pbData = Marshal.AllocHGlobal(baEntropyBytes.Length);
                if (IntPtr.Zero == blobEntropy.pbData)
                {
                    throw new Exception("Unable to allocate entropy data buffer.");
                }
                Marshal.Copy(baEntropyBytes, 0, blobEntropy.pbData, entropySize);
                blobEntropy.cbData = entropySize;
            }
            catch (Exception e)
            {
                throw new Exception("Exception entropy marshalling data. " + e.Message);
            }


            // Invoke the CryptProtectData function. 
            if (CryptProtectData(
                    ref blobPlainText,
                    @"ASP.NET",
                    ref blobEntropy,
                    IntPtr.Zero,
                    ref ps,
                    CRYPTPROTECT_LOCAL_MACHINE | CRYPTPROTECT_UI_FORBIDDEN,
                    ref blobCipherText))
            {
                // Copy the cipher text to a byte array.
                byte[] baCipherData = new byte[blobCipherText.cbData];
                // CryptProtectData allocates the output with LocalAlloc; FreeHGlobal below
                // releases it through LocalFree. If protection fails, the value is skipped and
                // execution continues.
                Marshal.Copy(blobCipherText.pbData, baCipherData, 0, blobCipherText.cbData);
                rk.SetValue("userName", baCipherData, RegistryValueKind.Binary);

                // Free the cipher text data buffer.
                Marshal.FreeHGlobal(blobCipherText.pbData);
            }

            //For password
            DATA_BLOB blobPasswordPlainText = new DATA_BLOB();
            DATA_BLOB blobPasswordCipherText = new DATA_BLOB();
            try
            {
                IntPtr bstrNewPassword = IntPtr.Zero;

                bstrNewPassword = Marshal.SecureStringToBSTR(Password);

                // The password receives the same UTF-16 encoding and terminator as the user name.
                baDataToProtect = System.Text.Encoding.Unicode.GetBytes(Marshal.PtrToStringBSTR(bstrNewPassword));
                baTmpData = new byte[baDataToProtect.Length + 2];
                Buffer.BlockCopy(baDataToProtect, 0, baTmpData, 0, baDataToProtect.Length);
                InitBLOB(baTmpData, ref blobPasswordPlainText);
            }
            catch (Exception e)
            {
                throw new Exception("Cannot initialize Password DATA_BLOB.", e);
            }

            // Invoke the CryptProtectData function. 
            if (CryptProtectData(
                    ref blobPasswordPlainText,
                    @"ASP.NET",
                    ref blobEntropy,
                    IntPtr.Zero,
                    ref ps,
                    CRYPTPROTECT_LOCAL_MACHINE | CRYPTPROTECT_UI_FORBIDDEN,
                    ref blobPasswordCipherText))
            {
                // Copy the cipher text to a byte array.
                byte[] baCipherData = new byte[blobPasswordCipherText.cbData];
                Marshal.Copy(blobPasswordCipherText.pbData, baCipherData, 0, blobPasswordCipherText.cbData);
                rk.SetValue("password", baCipherData, RegistryValueKind.Binary);

                // Free the cipher text data buffer.
                Marshal.FreeHGlobal(blobPasswordCipherText.pbData);
            }

            rk.Close();
            // Runs after the values are written and the managed handle is closed; it reopens the
            // key natively, which exists because CreateSubKey created it above.
            SetAccountPermissions();
            return 0;
        }


        /// <summary>
        /// Builds a three-entry DACL (ASPNET account read, Administrators full control,
        /// Authenticated Users read) and sets it on the protected key. It returns the first nonzero
        /// Win32 or LSA status, or ERROR_INVALID_SID when the account name does not resolve.
        /// </summary>
        [SecuritySafeCritical]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private int SetAccountPermissions()
        {
            int Result = 0;

            using (LsaWrapper lsaWrapper = new LsaWrapper(""))
            {
                // LsaWrapper is opened on the local machine by name; any nonzero status ends the
                // method before a SID is looked up.
                int Status = lsaWrapper.Initialize(Environment.MachineName);
                if (Status != 0)
                {
                    return Status;
                }

                IntPtr ptrValue = IntPtr.Zero;
                // Only a null pointer is treated as a failed lookup; the status of
                // GetSIDInformation is not checked.
                lsaWrapper.GetSIDInformation(ASPNETACCOUNTNAME, out ptrValue);
                if (ptrValue == IntPtr.Zero)
                {
                    return StoreAccount.ERROR_INVALID_SID;
                }

                SID_IDENTIFIER_AUTHORITY pAuthority = new SID_IDENTIFIER_AUTHORITY();
                pAuthority.Value0 = 0;
                pAuthority.Value1 = 0;
                pAuthority.Value2 = 0;
                pAuthority.Value3 = 0;
                pAuthority.Value4 = 0;
                // Authority bytes 0,0,0,0,0,5 are the NT authority, the "5" in both S-1-5 SIDs
                // built below.
                pAuthority.Value5 = 5;

                IntPtr Administrators = IntPtr.Zero;
                if (!AllocateAndInitializeSid(ref pAuthority, 2, SECURITY_BUILTIN_DOMAIN_RID, DOMAIN_ALIAS_RID_ADMINS, 0, 0, 0, 0, 0, 0,
                        ref Administrators))
                {
                    return Marshal.GetLastWin32Error();
                }

                IntPtr AuthenticatedUsers = IntPtr.Zero;
                // Reuses the same authority with one subauthority to build Authenticated Users.
                if (!AllocateAndInitializeSid(ref pAuthority, 1, SECURITY_AUTHENTICATED_USER_RID, 0, 0, 0, 0, 0, 0, 0,
                        ref AuthenticatedUsers))
                {
                    return Marshal.GetLastWin32Error();
                }

                int sizeAccessAllowedAceStruct = Marshal.SizeOf<ACCESS_ALLOWED_ACE>(new ACCESS_ALLOWED_ACE());
                // Sizes the int value passed to it, which gives 4, the size of the SidStart field.
                int sizeSidStartField = Marshal.SizeOf(sizeAccessAllowedAceStruct);
                // Header plus three ACE bodies without SidStart plus each full SID. For example, 8
                // + 3 × (12 − 4) + L + 16 + 12 = 60 + L, where L is the account SID length; 16 and
                // 12 come from 8 + 4 bytes per subauthority.
                int ACLLength = Marshal.SizeOf<ACL>(new ACL())
                    + (3 * (sizeAccessAllowedAceStruct - sizeSidStartField)) + StoreAccount.GetLengthSid(ptrValue) + StoreAccount.GetLengthSid(Administrators)
                    + StoreAccount.GetLengthSid(AuthenticatedUsers);

                IntPtr Acl = IntPtr.Zero;
                Acl = Marshal.AllocHGlobal(ACLLength);

                if (!InitializeAcl(Acl, ACLLength, ACL_REVISION))
                {
                    return Marshal.GetLastWin32Error();
                }

                // ACE order follows the insertion order: account, then Administrators, then
                // Authenticated Users, each with CONTAINER_INHERIT_ACE.
                if (!AddAccessAllowedAceEx(Acl, ACL_REVISION, CONTAINER_INHERIT_ACE, KEY_READ, ptrValue))
                {
                    return Marshal.GetLastWin32Error();
                }

                if (!AddAccessAllowedAceEx(Acl, ACL_REVISION, CONTAINER_INHERIT_ACE, KEY_ALL_ACCESS, Administrators))
                {
                    return Marshal.GetLastWin32Error();
                }

                if (!AddAccessAllowedAceEx(Acl, ACL_REVISION, CONTAINER_INHERIT_ACE, KEY_READ, AuthenticatedUsers))
                {
                    return Marshal.GetLastWin32Error();
                }

                SECURITY_DESCRIPTOR SecurityDescriptor;
                // Fields are set by hand instead of calling InitializeSecurityDescriptor; revision
                // 1 with zero control flags gives an absolute descriptor with no owner, group or
                // SACL.
                SecurityDescriptor.Revision = (byte)SECURITY_DESCRIPTOR_REVISION;
                SecurityDescriptor.Sbz1 = 0;
                SecurityDescriptor.Control = 0;
                SecurityDescriptor.Owner = IntPtr.Zero;
                SecurityDescriptor.Group = IntPtr.Zero;
                SecurityDescriptor.Sacl = IntPtr.Zero;
                SecurityDescriptor.Dacl = IntPtr.Zero;

                // bDaclPresent true with a non-null ACL means only the three ACEs grant access;
                // bDaclDefaulted false marks the DACL as explicit.
                if (!SetSecurityDescriptorDacl(ref SecurityDescriptor, true, Acl, false))
                {
                    return Marshal.GetLastWin32Error();
                }

                UIntPtr hKey = UIntPtr.Zero;
                // Reopens the same subkey path written above, asking for KEY_ALL_ACCESS so the
                // handle carries WRITE_DAC.
                int retValue = RegOpenKeyEx(HKEY_LOCAL_MACHINE, StoreAccount.PRODUCTION_SERVICES_SUBKEY, 0, StoreAccount.KEY_ALL_ACCESS, out hKey);
                if (retValue != 0)
                {
                    return retValue;
                }

                // DACL_SECURITY_INFORMATION replaces only the DACL; the owner and SACL are left as
                // they are.
                retValue = RegSetKeySecurity(hKey, StoreAccount.DACL_SECURITY_INFORMATION, ref SecurityDescriptor);
                if (retValue != 0)
                {
                    Result = retValue;
                }

                // The key is closed whether or not setting security failed, and Result carries any
                // failure out.
                RegCloseKey(hKey);
                RegCloseKey(HKEY_LOCAL_MACHINE);

                return Result;
            }
        }

        #region private data
        /// <summary>
        /// Set once by the constructor and read by WriteToRegistry; the password stays a
        /// SecureString until it is marshalled for encoding or DPAPI.
        /// </summary>
        private String m_UserName;
        private SecureString m_Password;
        /// <summary>
        /// Encryption/decryption help
        /// </summary>
        private const int ENC_NON_CHAR_OFF = 88;
        /// <summary>
        /// START_CHAR through END_CHAR − 1 (space to '~') is the printable range kept unchanged by
        /// ConvertToLetter.
        /// </summary>
        private const int END_CHAR = 127;
        private const char START_CHAR = ' ';
        /// <summary>
        /// Substitution table indexed by character code minus space; it must have an entry for
        /// every index from 0 up to END_CHAR − START_CHAR − 1.
        /// </summary>
        private const string CypherbetString = "`12asdfghjk67890-=qwerty345uiop[]\\DFGHXCVBl;'zxASNJKQRTYUcvbnm,./WE~!@#$%^&*()_+IOP{}|L:\"ZM<>? ";
        private char[] cypherbet;
        #endregion

        #region private methods
        /// <summary>
        /// Encodes in three passes: remap non-printable characters, permute positions, then
        /// substitute each character through cypherbet. An empty input returns an empty string.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        private string WWEncryptASCII(string Input)
        {
            char[] OutStr = new char[Input.Length];
            string Substituted;
            int i;
            char[] buf = Input.ToCharArray();

            // Every character is mapped into the printable range first, because both the hash and
            // the substitution index use the mapped characters.
            for (i = 0; i < Input.Length; i++)
            {
                OutStr[i] = '\0';
                buf[i] = ConvertToLetter(Input[i]);
            }

            string buf2 = new string(buf);
            int[] iOut = new int[Input.Length];
            int[] ifound = new int[Input.Length];
            int j;
            uint hash = 0;
            // The seed is the plain sum of the mapped character codes, for example 97 + 98 = 195
            // for "ab"; any reordering of the same characters gives the same seed.
            for (i = 0; i < Input.Length; i++)
            {
                hash += buf2[i];
            }

            WindowFunctions.srand(hash);

            // Linear probing assigns each source position a distinct target slot. For example,
            // with length 3, rnd = 7 gives slot 1; a later rnd = 4 hits slot 1 again, so j = 1
            // gives slot 2.
            for (i = 0; i < Input.Length; i++)
            {
                uint rnd = WindowFunctions.rand();
                // Ends because only i slots are taken when position i is placed, so a free slot is
                // always found within Input.Length steps.
                for (j = 0; ifound[(rnd + j) % Input.Length] != 0; j++) ;
                ifound[(rnd + j) % Input.Length] = 1;
                iOut[i] = ((int)rnd + j) % Input.Length;
            }

            for (i = 0; i < Input.Length; i++)
            {
                // Scatters the mapped characters into the permuted slots; every slot is filled
                // because the probing gives a permutation.
                OutStr[iOut[i]] = buf2[i];
            }

            Substituted = new string(OutStr);
            SubstituteCharacter(ref Substituted);
            return Substituted;
        }

        /// <summary>
        /// Printable characters pass through unchanged. Others become space plus (code +
        /// ENC_NON_CHAR_OFF) modulo the table length, so the result always indexes cypherbet.
        /// </summary>
        private char ConvertToLetter(char InChar)
        {
            if (InChar < START_CHAR || InChar >= END_CHAR)
            {
                // For example, a tab (9) gives 97 modulo the table length, added to space.
                return (char)(' ' + ((InChar + ENC_NON_CHAR_OFF) % CypherbetString.Length));
            }

            return InChar;
        }

        /// <summary>
        /// Replaces each character of str in place with cypherbet[code − space]; every character
        /// must already be at least space and within the table, which WWEncryptASCII guarantees
        /// through ConvertToLetter.
        /// </summary>
        private void SubstituteCharacter(ref string str)
        {
            {
                char c;
                int i;
                int n;
                n = str.Length;
                for (i = 0; i < n; i++)
                {
                    // The lookup reads the current string at position i, which earlier iterations
                    // have not changed, so each character is substituted exactly once.
                    c = cypherbet[str[i] - ' '];
                    char[] charArray = str.ToCharArray();
                    charArray[i] = c;
                    str = new string(charArray);
                }

            }
        }

        #endregion //private methods
    }
}
#pragma warning restore CA1416
