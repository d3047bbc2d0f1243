#define CODE_ANALYSIS

using System;
using System.Linq;
using System.Text;
using System.Security;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace IxtaVan
{
    /// <summary>
    /// Writes one account's name and password to the registry in two forms. The first is a
    /// character-permuted, substituted copy under two product roots. The second is a DPAPI
    /// (machine-scoped) copy under the ProductionServices key, whose DACL is then replaced. Values
    /// already stored depend on the cipher constants below, so those must not change.
    /// </summary>
    public class StoreAccount
    {
        #region import

        /// <summary>
        /// Native helper that exchanges the product's admin account information.
        /// </summary>
        /// <param name="str1">The name of the account that reserved for this product's admin account</param>
        /// <param name="str2">The passeord of the account that is reserved for this product's admin account</param>
        /// <returns>Boolean value </returns>
        [DllImport("AdminAccountInfo.dll",
         CallingConvention = CallingConvention.Cdecl
         )]
        private static extern bool GetAdminAccountInfo(
            [MarshalAs(UnmanagedType.BStr)]ref string str1,
            [MarshalAs(UnmanagedType.BStr)]ref string str2);

        /// <summary> 
        /// The CryptProtectData function performs encryption on the data in a DATA_BLOB structure. 
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa380261%28v=vs.85%29.aspx
        /// </summary> 
        /// <param name="pPlainText" type="ref IxtaVan.StoreAccount.DATA_BLOB">
        ///     <para>
        ///     The DATABLOB structure containing clear text information 
        ///     </para>
        /// </param> 
        /// See Data Structures for a description of the DATA_BLOB structure. 
        /// <param name="szDescription" type="string"> 
        ///     <para> 
        ///     The additional description string for the message.
        ///     </para> 
        /// </param> 
        /// <param name="pEntropy" type="ref IxtaVan.StoreAccount.DATA_BLOB"> 
        ///     <para> 
        ///     The optional entropy to use to hide the encrypted text.. 
        ///     </para> 
        /// </param> 
        /// <param name="pReserved" type="System.IntPtr"> 
        ///     <para> 
        ///     Reserved for future use. Must be NULL. 
        ///     </para> 
        /// </param> 
        /// <param name="pPrompt" type="ref IxtaVan.StoreAccount.CRYPTPROTECT_PROMPTSTRUCT"> 
        ///     <para> 
        ///     A CRYPTPROTECT_PROMPTSTRUCT structure. 
        ///     </para> 
        /// </param> 
        /// <param name="dwFlags" type="int"> 
        ///     <para> 
        ///     Set to CRYPTPROTECT_LOCAL_MACHINE and CRYPTPROTECT_UI_FORBIDDEN for this implementation. 
        ///     </para> 
        /// </param> 
        /// <param name="pCipherText" type="ref IxtaVan.StoreAccount.DATA_BLOB"> 
        ///     <para> 
        ///     The encrypted fields. 
        ///     </para> 
        /// </param> 
        /// <returns>Boolean value </returns>
        [DllImport("crypt32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool CryptProtectData(ref DATA_BLOB pPlainText, [MarshalAs(UnmanagedType.LPWStr)] string szDescription,
                                                    ref DATA_BLOB pEntropy, IntPtr pReserved,
                                                    ref CRYPTPROTECT_PROMPTSTRUCT pPrompt, int dwFlags, ref DATA_BLOB pCipherText);

        /// <summary> 
        /// The CryptUnprotectData function decrypts data previously encrypted by using the CryptProtectData function. 
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa380882%28v=vs.85%29.aspx
        /// </summary> 
        /// <param name="pCipherText" type="ref IxtaVan.StoreAccount.DATA_BLOB">
        ///     <para>
        ///     The DATABLOB structure containing clear text information and must not be NULL. 
        ///     </para>
        /// </param> 
        /// <param name="pszDescription" type="ref string"> 
        ///     <para> 
        ///     An optional parameter. pszDescription must be set to NULL on input if not used. 
        ///     </para> 
        /// </param> 
        /// <param name="pEntropy" type="ref IxtaVan.StoreAccount.DATA_BLOB"> 
        ///     <para> 
        ///     A pointer to an optional DATA_BLOB structure that contains entropy used by CryptProtectData. 
        ///     To use the default entropy provided by CryptProtectData, set this parameter to NULL. 
        ///     </para> 
        /// </param> 
        /// <param name="pReserved" type="System.IntPtr"> 
        ///     <para> 
        ///     Reserved for future use. Must be NULL. 
        ///     </para> 
        /// </param> 
        /// <param name="pPrompt" type="ref IxtaVan.StoreAccount.CRYPTPROTECT_PROMPTSTRUCT"> 
        ///     <para> 
        ///     Information to provide a user interface (UI) prompt. 
        ///     </para> 
        /// </param> 
        /// <param name="dwFlags" type="int"> 
        ///     <para> 
        ///     CRYPTPROTECT_LOCAL_MACHINE and CRYPTPROTECT_UI_FORBIDDEN for this implementation. 
        ///     </para> 
        /// </param> 
        /// <param name="pPlainText" type="ref IxtaVan.StoreAccount.DATA_BLOB"> 
        ///     <para> 
        ///     A pointer to a DATA_BLOB structure from which this function can obtain decrypted clear text. 
        ///     To free the memory used by this buffer, call the LocalFree function. 
        ///     </para> 
        /// </param> 
        /// <returns>Boolean value </returns>
        [DllImport("crypt32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool CryptUnprotectData(ref DATA_BLOB pCipherText, ref string pszDescription,
                                                      ref DATA_BLOB pEntropy, IntPtr pReserved,
                                                      ref CRYPTPROTECT_PROMPTSTRUCT pPrompt, int dwFlags, ref DATA_BLOB pPlainText);

        /// <summary> 
        /// The AllocateAndInitializeSid function allocates and initializes a security identifier (SID) with up to eight subauthorities. 
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa379929%28v=vs.85%29.aspx
        /// </summary> 
        /// <param name="pAuthority" type="ref IxtaVan.StoreAccount.SID_IDENTIFIER_AUTHORITY"> 
        ///     <para> 
        ///     Pointer to the SID_IDENTIFIER_AUTHORITY structure for this security identifier (SID). This structure provides the top-level identifier authority value of the SID. Applications cannot specify predefined values representing NT standard and non-unique IDs in the SID_IDENTIFIER_AUTHORITY array to the AllocateAndInitializeSid function. 
        ///     </para> 
        /// </param> 
        /// <param name="subAuthorityCount" type="byte"> 
        ///     <para> 
        ///     Specifies the number of subauthority fields to place in the SID. 
        ///     </para>
        /// </param> 
        /// <param name="subAuthority0" type="int"> 
        ///     <para> 
        ///     Alias to the first subauthority. This value is only used if the fieldCount parameter specifies that it should be included. 
        ///     </para>
        /// </param> 
        /// <param name="subAuthority1" type="int"> 
        ///     <para> 
        ///     Alias to the second subauthority. This value is only used if the fieldCount parameter specifies that it should be included.
        ///     </para>
        /// </param> 
        /// <param name="subAuthority2" type="int"> 
        ///     <para> 
        ///     Alias to the third subauthority. This value is only used if the fieldCount parameter specifies that it should be included.
        ///     </para>
        /// </param> 
        /// <param name="subAuthority3" type="int"> 
        ///     <para> 
        ///     Alias to the fourth subauthority. This value is only used if the fieldCount parameter specifies that it should be included.
        ///     </para>
        /// </param> 
        /// <param name="subAuthority4" type="int"> 
        ///     <para> 
        ///     Alias to the fifth subauthority. This value is only used if the fieldCount parameter specifies that it should be included.
        ///     </para>
        /// </param> 
        /// <param name="subAuthority5" type="int"> 
        ///     <para> 
        ///     Alias to the sixth subauthority. This value is only used if the fieldCount parameter specifies that it should be included.
        ///     </para>
        /// </param> 
        /// <param name="subAuthority6" type="int"> 
        ///     <para> 
        ///     Alias to the seventh subauthority. This value is only used if the fieldCount parameter specifies that it should be included.
        ///     </para>
        /// </param> 
        /// <param name="subAuthority7" type="int"> 
        ///     <para> 
        ///     Alias to the eighth subauthority. This value is only used if the fieldCount parameter specifies that it should be included.
        ///     </para>
        /// </param> 
        /// <param name="pSid" type="ref System.IntPtr"> 
        ///     <para> 
        ///     Address of a pointer of type PSID that specifies the address of the pSid pointer to the SID structure. The FreeSid function must be called once for each SID allocated by AllocateAndInitializeSid. 
        ///     </para>
        /// </param> 
        /// <returns>Boolean value </returns>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AllocateAndInitializeSid([In] ref SID_IDENTIFIER_AUTHORITY pAuthority, byte subAuthorityCount,
            int subAuthority0, int subAuthority1, int subAuthority2, int subAuthority3,
            int subAuthority4, int subAuthority5, int subAuthority6, int subAuthority7, ref IntPtr pSid);

        /// <summary> 
        /// The InitializeAcl function initializes an access control list (ACL). 
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa379256%28v=vs.85%29.aspx
        /// </summary> 
        /// <param name="pAcl" type="System.IntPtr">     
        ///     <para> 
        ///     A pointer to the ACL to be initialized.
        ///     </para>
        /// </param> 
        /// <param name="nAclLength" type="int">      
        ///     <para> 
        ///     The length, in bytes, of the buffer pointed to by the pAcl parameter. The minimum value used by this function is given by this formula:
        ///     </para>
        /// </param> 
        /// <param name="dwAclRevision" type="int"> 
        ///     <para> 
        ///     The revision level of the ACL structure. This parameter can be any of the following values:
        ///     </para>
        /// </param> 
        /// <returns>Boolean value </returns>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool InitializeAcl(
             IntPtr pAcl,
             int nAclLength,
             int dwAclRevision);

        /// <summary> 
        /// The AddAccessAllowedAceEx function adds a new ACCESS ALLOWED ACE to the end of an access control list (ACL). 
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa375983%28v=vs.85%29.aspx
        /// </summary> 
        /// <param name="pAcl" type="System.IntPtr"> 
        ///     <para> 
        ///     A pointer to an ACL structure to which the function adds an ACCESS ALLOWED ACE. The pAcl pointer returned by either the InitializeAcl or the GetSecurityDescriptorDacl function can point to this ACL.
        ///     </para>
        /// </param> 
        /// <param name="dwAceRevision" type="int">
        ///     <para> 
        ///     Value specifying the revision level of ACE being added to the ACL. 
        ///     </para>
        /// </param> 
        /// <param name="AceFlags" type="int">
        ///     <para> 
        ///     Value specifying the inheritance properties of the new ACE. If this ACL will be used to provide an access control list (ACE) for a directory, this value can be a combination of one or more of the following values. 
        ///     </para>
        /// </param> 
        /// <param name="AccessMask" type="uint">
        ///     <para> 
        ///     Value specifying the access mask of the ACCESS ALLOWED ACE to add to the ACL. 
        ///     </para>
        /// </param> 
        /// <param name="pSid" type="System.IntPtr">
        ///     <para> 
        ///     A pointer to the SID be added to the ACL. The function copies this SID to the ACCESS ALLOWED ACE structure that it adds to the ACL.
        ///     </para>
        /// </param> 
        /// <returns>Boolean value </returns>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AddAccessAllowedAceEx(
            IntPtr pAcl,
            int dwAceRevision,
            int AceFlags,
            uint AccessMask,
            IntPtr pSid);

        /// <summary>
        /// The SetSecurityDescriptorDacl function sets information in 
        /// a discretionary access control list (DACL). If a DACL is already present 
        /// in the security descriptor, the DACL is replaced.
        /// </summary>
        /// <param name="pSecurityDescriptor">A pointer to the SECURITY_DESCRIPTOR structure to which the function adds a DACL. 
        /// This must be an absolute security descriptor; self-relative security descriptors are not valid.</param>
        /// <param name="bDaclPresent">Pass true if the DACL flag should be set.</param>
        /// <param name="pDacl">A pointer to an ACL structure to be added to the security descriptor. pAcl can be null even if bDaclPresent is true.</param>
        /// <param name="bDaclDefaulted">Pass true if the DACL was retrieved from a defaulted source.</param>
        /// <returns></returns>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetSecurityDescriptorDacl(
            ref SECURITY_DESCRIPTOR pSecurityDescriptor,
            bool bDaclPresent,
            IntPtr pDacl,
            bool bDaclDefaulted);

        /// <summary>
        /// The RegOpenKeyEx function opens the specified registry key.
        /// </summary>
        /// <param name="hKey">A handle to an open key.</param>
        /// <param name="subKey">The name of the subkey that is opened.</param>
        /// <param name="options">This parameter is reserved and must be zero.</param>
        /// <param name="sam">A mask that specifies the desired access rights to the key.</param>
        /// <param name="phkResult">A pointer to a variable that receives a handle to the opened key.
        /// You can use the returned handle in functions that require an HKEY, such as the RegOpenKeyEx, RegQueryValueEx, RegCreateKeyEx, etc functions.
        /// </param>
        /// <returns>If the function succeeds, the return value is ERROR_SUCCESS. If the function fails, the return is a nonzero error.</returns>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx(
            UIntPtr hKey, 
            string subKey, 
            uint options, 
            uint sam,
            out UIntPtr phkResult);

        /// <summary>
        /// The RegSetKeySecurity function sets the security of an open registry key.
        /// </summary>
        /// <param name="hKey">A handle to an open key.</param>
        /// <param name="SecurityInformation">The type of security information to set.</param>
        /// <param name="pSecurityDescriptor">A pointer to a security descriptor that is to be applied to the specified registry key. The SetSecurityDescriptorDacl function can be used to set the DACL.</param>
        /// <returns>If the function succeeds, the return value is ERROR_SUCCESS. If the function fails, the return is a nonzero error.</returns>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegSetKeySecurity(UIntPtr hKey, int SecurityInformation, ref SECURITY_DESCRIPTOR pSecurityDescriptor);

        /// <summary>
        /// The RegCloseKey function closes a handle to the specified registry key.
        /// </summary>
        /// <param name="hKey">A handle to an open key.</param>
        /// <returns>If the function succeeds, the return value is ERROR_SUCCESS. If the function fails, the return is a nonzero error.</returns>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegCloseKey(UIntPtr hKey);

        /// <summary>
        /// The GetLengthSid function returns the length, in bytes, of a SID. 
        /// </summary>
        /// <param name="pSid">A pointer to the SID whose length is returned.</param>
        /// <returns>The length, in bytes, of the SID. No return value is reserved to indicate an error condition.</returns>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int GetLengthSid(IntPtr pSid);

        #endregion

        #region structure

        /// <summary>
        /// Mirrors the native DATA_BLOB: a byte count followed by a pointer. The field order must
        /// stay as is for the crypt32 calls to read it correctly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DATA_BLOB
        {
            public int cbData;
            public IntPtr pbData;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct CRYPTPROTECT_PROMPTSTRUCT
        {
            /// <summary>
            /// Filled from Marshal.SizeOf in InitPrompt, so it stays correct if fields are added.
            /// </summary>
            public int cbSize;
            public int dwPromptFlags;
            public IntPtr hwndApp;
            public string szPrompt;
        }

        /// <summary>
        /// The six bytes form the identifier authority as a big-endian 48-bit value. Only Value5 is
        /// non-zero in this file, which gives authority 5 (the NT authority).
        /// </summary>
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
        /// The 8-byte ACL header. Its marshalled size is the fixed part of the buffer length
        /// computed in SetAccountPermissions.
        /// </summary>
        public struct ACL
        {
            public byte AclRevision;
            public byte Sbz1;
            public UInt16 AclSize;
            public UInt16 AceCount;
            public UInt16 Sbz2;
        }

        /// <summary>
        /// The 4-byte header at the front of every ACE.
        /// </summary>
        public struct ACE_HEADER
        {
            public byte AceType;
            public byte AceFlags;
            public Int16 AceSize;
        }

        public struct ACCESS_ALLOWED_ACE
        {
            public ACE_HEADER Header;
            public Int32 Mask;
            /// <summary>
            /// Stands for the first 4 bytes of the SID, which continues past the struct. That is
            /// why the ACL size subtracts one Int32 per ACE before adding the real SID lengths.
            /// </summary>
            public Int32 SidStart;
        }

        /// <summary>
        /// Absolute-format security descriptor, where Owner, Group, Sacl and Dacl are pointers.
        /// SetSecurityDescriptorDacl accepts only this format, not a self-relative one.
        /// </summary>
        public struct SECURITY_DESCRIPTOR
        {
            public byte Revision;
            public byte Sbz1;
            public Int16 Control;
            public IntPtr Owner;
            public IntPtr Group;
            public IntPtr Sacl;
            public IntPtr Dacl;
        }

        #endregion

        /// <summary>
        /// Well-known Windows values. The RIDs select BUILTIN\Administrators (32, 544) and
        /// Authenticated Users (11). The masks and flags are the ones given to the ACL and registry
        /// calls.
        /// </summary>
        private static readonly Int32 SECURITY_BUILTIN_DOMAIN_RID = 32;
        private static readonly Int32 DOMAIN_ALIAS_RID_ADMINS = 544;
        private static readonly Int32 SECURITY_AUTHENTICATED_USER_RID = 11;
        private static readonly Int32 ACL_REVISION = 2;
        private static readonly Int32 CONTAINER_INHERIT_ACE = 2;
        private static readonly uint KEY_READ = 0x00020019;
        private static readonly uint KEY_ALL_ACCESS = 0x000F003F;
        private static readonly Int32 SECURITY_DESCRIPTOR_REVISION = 1;
        private static readonly Int32 DACL_SECURITY_INFORMATION = 0x00000004;
        private static readonly UIntPtr HKEY_LOCAL_MACHINE = (UIntPtr)0x80000002;

        /// <summary>
        /// m_Password holds the caller's SecureString reference, so disposing it elsewhere affects
        /// WriteToRegistry.
        /// </summary>
        private string m_UserName;
        private SecureString m_Password;
        private static IntPtr NullPtr = (IntPtr)(0);
        private const int ERROR_INVALID_PARAMETER = 135;
        private const int ERROR_REGISTRY_IO_FAILED = 1016;
        private const int ERROR_OUTOFMEMORY = 14;
        private const int CRYPTPROTECT_UI_FORBIDDEN = 1;
        private const int CRYPTPROTECT_LOCAL_MACHINE = 4;
        //Product names
        public const string     GALLETO_LOCALMACHINE_SUBKEY = "Software\\Galleto";
        private const string    ARCHESTRA_LOCALMACHINE_SUBKEY = "Software\\ArchestrA\\Framework";
        private const string    PRODUCTION_SERVICES_SUBKEY = "Software\\ArchestrA\\ProductionServices\\AspNetIdentity\\ASPNET_SETREG";
        //Constants for encryption
        private const char  START_CHAR = (char)' ';
        /// <summary>
        /// Characters below START_CHAR or at or above END_CHAR are out of range and get folded back
        /// into the printable range by ConvertToLetter.
        /// </summary>
        private const int   END_CHAR = 127;
        private const int   ENC_NON_CHAR_OFF = 88;
        /// <summary>
        /// Substitution table indexed by (character - ' '). It must have an entry for every index
        /// from 0 (' ') to 94 ('~'). Reordering or resizing it changes every encoded value, so
        /// values written earlier would no longer match.
        /// </summary>
        private const string CypherbetString   = "`12asdfghjk67890-=qwerty345uiop[]\\DFGHXCVBl;'zxASNJKQRTYUcvbnm,./WE~!@#$%^&*()_+IOP{}|L:\"ZM<>? ";
        private char[]      cypherbet;
        //Built-in account name for the ASP.NET process
        private const string ASPNETACCOUNTNAME = "ASPNET";
        private const int ERROR_INVALID_SID = 1337;

        /// <summary>
        /// Initialize the cleartext text account UserName and Password variables.
        /// </summary>
        /// <param name="UserName">The UserName.</param>
        /// <param name="Password">The Password.</param>
        public StoreAccount(string UserName, SecureString Password)
        {
            // Only the references are stored here. Validation happens in WriteToRegistry, not
            // here.
            m_UserName = UserName;
            m_Password = Password;
            cypherbet = CypherbetString.ToCharArray();
        }

        /// <summary>
        /// Encrypt and store the account and ProductionServices account settings.
        /// </summary>
        /// <returns>Non-zero error code.</returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        public int WriteToRegistry()
        {
            int ErrNum = 0;

            // An empty or null UserName, or an empty password, returns before anything is written.
            // A null Password throws here instead of returning an error code.
            if (String.IsNullOrEmpty(m_UserName) || m_Password.Length <= 0)
            {
                return ERROR_INVALID_PARAMETER;
            }

            // UserName is written before Password. If the password step fails, the encoded
            // UserName stays in the registry.
            ErrNum = WWCryptRegSetKeyValue("ArchestrAUser", "UserName", m_UserName);

            if (ErrNum != 0)
            {
                return ErrNum;
            }

            IntPtr bufferOut = IntPtr.Zero;
            bufferOut = Marshal.SecureStringToBSTR(m_Password);
            ErrNum = WWCryptRegSetKeyValue("ArchestrAUser", "Password", Marshal.PtrToStringBSTR(bufferOut));

            if (ErrNum != 0)
            {
                return ErrNum;
            }

            // Runs only after both encoded values are written. Its return code is not passed back,
            // so this method returns 0 even when that step reports an error.
            SetProductionServicesKey(m_UserName, m_Password);

            return ErrNum;
        }

        /// <summary>
        /// Encrypt the UserName and Password and store it in the registry.
        /// Hide the values that are assigned to the Value.
        /// </summary>
        /// <param name="ProductName">Galleto product name.</param>
        /// <param name="ValueName">Value name.</param>
        /// <param name="Value">Value that is encrypted and stored.</param>
        /// <returns>Non-zero error code.</returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        private int WWCryptRegSetKeyValue(string ProductName, string ValueName, string Value)
        {
            // CreateSubKey opens the key if it exists and creates it otherwise. The same encoded
            // name and value go to both roots, under the same product subkey.
            RegistryKey ArchestRAHandle = Registry.LocalMachine.CreateSubKey(ARCHESTRA_LOCALMACHINE_SUBKEY + "\\" + ProductName);
            RegistryKey GalleToHandle = Registry.LocalMachine.CreateSubKey(GALLETO_LOCALMACHINE_SUBKEY + "\\" + ProductName);
            if (ArchestRAHandle == null || GalleToHandle == null)
            {
                return ERROR_REGISTRY_IO_FAILED;
            }

            string EncryptedValueName = null;
            string EncryptedValue = null;

            // The value name is encoded as well as the data, so the stored name differs from
            // ValueName. It is still the same for every call with the same ValueName, because the
            // permutation is seeded from the text itself.
            EncryptedValueName = WWEncryptASCII(ValueName);
            if (EncryptedValueName == null)
            {
                ArchestRAHandle.Close();
                GalleToHandle.Close();
                return ERROR_OUTOFMEMORY;
            }

            EncryptedValue = WWEncryptASCII(Value);
            if (EncryptedValue == null)
            {
                ArchestRAHandle.Close();
                GalleToHandle.Close();
                return ERROR_OUTOFMEMORY;
            }

            // An empty ValueName encodes to an empty string, which would set the key's default
            // value. It is skipped, and success is still returned.
            if (!String.IsNullOrEmpty(ValueName))
            {
                ArchestRAHandle.SetValue(EncryptedValueName, EncryptedValue);
                GalleToHandle.SetValue(EncryptedValueName, EncryptedValue);
            }

            ArchestRAHandle.Close();
            GalleToHandle.Close();
            return 0;
        }

        /// <summary>
        /// Create a DataBlob structure.
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa381414%28v=vs.85%29.aspx?f=255&MSPPError=-2147217396
        /// </summary>
        /// <param name="data">The text that is copied into the unmanaged buffer of the IntPtr.</param>
        /// <param name="blob">The DataBlob structure.</param>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        static void InitBLOB(byte[] data, ref DATA_BLOB blob)
        {
            // A null array becomes a zero-length buffer, so cbData is 0 and not left unset.
            if (data == null)
                data = new byte[0];

            // The caller owns pbData and must release it with Marshal.FreeHGlobal.
            blob.pbData = Marshal.AllocHGlobal(data.Length);
            if (blob.pbData == IntPtr.Zero)
                throw new Exception("Unable to allocate data buffer for BLOB structure.");

            blob.cbData = data.Length;

            Marshal.Copy(data, 0, blob.pbData, data.Length);
        }

        /// <summary>
        /// Create a CryptProtectPrompt Structure.
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa380270%28v=vs.85%29.aspx?f=255&MSPPError=-2147217396
        /// </summary>
        /// <param name="ps">Initialized CryptProtectPrompt structure.</param>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        static void InitPrompt(ref CRYPTPROTECT_PROMPTSTRUCT ps)
        {
            // The prompt flags are zero and the window handle is null. CRYPTPROTECT_UI_FORBIDDEN
            // is also passed, so no UI is ever shown.
            ps.cbSize = Marshal.SizeOf(typeof(CRYPTPROTECT_PROMPTSTRUCT));
            ps.dwPromptFlags = 0;
            ps.hwndApp = NullPtr;
            ps.szPrompt = null;
        }

        /// <summary>
        /// Encrypt the ASP.NET account used to log on to the web service.
        /// Encrypt the ASP.NET account password.
        /// Grant read permission for the ASP.NET account and other accounts per product requirements.
        /// </summary>
        /// <param name="UserName">ASP.NET account name.</param>
        /// <param name="Password">ASP.NET account password.</param>
        /// <returns>Non-zero error code.</returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        private int SetProductionServicesKey(string UserName, SecureString Password)
        {
            // This call creates the key, which SetAccountPermissions later opens by path. That
            // method must run after this one, or RegOpenKeyEx fails.
            RegistryKey AspNetIdentityHandle = Registry.LocalMachine.CreateSubKey(PRODUCTION_SERVICES_SUBKEY);
            if (AspNetIdentityHandle == null)
            {
                return ERROR_REGISTRY_IO_FAILED;
            }


            //
            // Encrypt the ASP.NET account name.
            //
            CRYPTPROTECT_PROMPTSTRUCT ps = new CRYPTPROTECT_PROMPTSTRUCT();
            DATA_BLOB plainTextBlob = new DATA_BLOB();
            DATA_BLOB cipherTextBlob = new DATA_BLOB();
            byte[] unicodeAccount;
            byte[] plainTextAccount;

            try
            {
                unicodeAccount = Encoding.Unicode.GetBytes(UserName);
                // The two extra bytes stay zero, giving a UTF-16 null terminator. For example,
                // "ab" gives 4 bytes of text plus 2, so 6 bytes go into the blob.
                plainTextAccount = new byte[unicodeAccount.Length + 2];
                Buffer.BlockCopy(unicodeAccount, 0, plainTextAccount, 0, unicodeAccount.Length);
                InitBLOB(plainTextAccount, ref plainTextBlob);
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot initialize UserName DATA_BLOB.", ex);
            }

            // Zero-length entropy. Any code that decrypts these values must pass the same empty
            // entropy.
            byte[] entropy = new byte[0];
            DATA_BLOB entropyBlob = new DATA_BLOB();

            try
            {
                int entropyLength = entropy.Length;
                entropyBlob.pbData = Marshal.AllocHGlobal(entropy.Length);

                if (IntPtr.Zero == entropyBlob.pbData)
                {
                    throw new Exception("Unable to allocate entropy data buffer.");
                }

                Marshal.Copy(entropy, 0, entropyBlob.pbData, entropyLength);
                entropyBlob.cbData = entropyLength;
            }
            catch (Exception ex)
            {
                throw new Exception("Exception entropy marshalling data. " + ex.Message);
            }

            byte[] output;
            // CRYPTPROTECT_LOCAL_MACHINE binds the ciphertext to this machine, not this user, so
            // any process on the machine can decrypt it. "ASP.NET" is stored inside the blob as
            // its description.
            if (CryptProtectData(ref plainTextBlob, "ASP.NET", ref entropyBlob, IntPtr.Zero, ref ps,
                CRYPTPROTECT_UI_FORBIDDEN | CRYPTPROTECT_LOCAL_MACHINE, ref cipherTextBlob))
            {
                // If CryptProtectData fails, "userName" is not written and no error is reported.
                // The password step still runs.
                output = new byte[cipherTextBlob.cbData];
                Marshal.Copy(cipherTextBlob.pbData, output, 0, cipherTextBlob.cbData);
                AspNetIdentityHandle.SetValue("userName", output, RegistryValueKind.Binary);
                Marshal.FreeHGlobal(cipherTextBlob.pbData);
            }

            //
            // Encrypt the ASP.NET account password.
            //
            DATA_BLOB plainTextPassword = new DATA_BLOB();
            DATA_BLOB cipherTextPassword = new DATA_BLOB();
            IntPtr bufferOut;

            try
            {
                bufferOut = IntPtr.Zero;
                bufferOut = Marshal.SecureStringToBSTR(Password);
                // The password is copied into a managed string and byte array, with the same
                // 2-byte terminator as the name.
                unicodeAccount = Encoding.Unicode.GetBytes(Marshal.PtrToStringBSTR(bufferOut));
                plainTextAccount = new byte[unicodeAccount.Length + 2];
                Buffer.BlockCopy(unicodeAccount, 0, plainTextAccount, 0, unicodeAccount.Length);
                InitBLOB(plainTextAccount, ref plainTextPassword);
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot initialize Password DATA_BLOB.", ex);
            }

            byte[] output1;
            // Uses the same entropy and flags as the name. The result is stored as REG_BINARY
            // under "password".
            if (CryptProtectData(ref plainTextPassword, "ASP.NET", ref entropyBlob, IntPtr.Zero, ref ps,
                CRYPTPROTECT_UI_FORBIDDEN | CRYPTPROTECT_LOCAL_MACHINE, ref cipherTextPassword))
            {
                output1 = new byte[cipherTextPassword.cbData];
                Marshal.Copy(cipherTextPassword.pbData, output1, 0, cipherTextPassword.cbData);
                AspNetIdentityHandle.SetValue("password", output1, RegistryValueKind.Binary);
                Marshal.FreeHGlobal(cipherTextPassword.pbData);
            }

            string argOne   = "Test";
            string argTwo   = "Test";
            GetAdminAccountInfo(ref argOne, ref argTwo);

            // The handle is closed before the DACL is changed. SetAccountPermissions reopens the
            // key with its own native handle.
            AspNetIdentityHandle.Close();

            SetAccountPermissions();

            return 0;
        }

        /// <summary>
        /// Grant read permission to ASP.NET account and other accounts.
        /// </summary>
        /// <returns>Non-zero error code.</returns>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private int SetAccountPermissions()
        {
            int ErrNum = 0;
            // The ASPNET account's SID is resolved through the local machine's LSA. If it cannot
            // be resolved, ERROR_INVALID_SID is returned before any ACL work.
            using (LsaWrapper lsaWrapper = new LsaWrapper(""))
            {
                int dwResult = lsaWrapper.Initialize(Environment.MachineName);
                if (dwResult != 0)
                {
                    return dwResult;
                }

                IntPtr pSid = IntPtr.Zero;
                lsaWrapper.GetSIDInformation(ASPNETACCOUNTNAME, out pSid);
                if (pSid == IntPtr.Zero)
                {
                    return ERROR_INVALID_SID;
                }

                // Authority {0,0,0,0,0,5}, with the 5 in the last byte, gives the NT authority
                // prefix S-1-5 for both SIDs built below.
                SID_IDENTIFIER_AUTHORITY localSidAuthority = new SID_IDENTIFIER_AUTHORITY();

                localSidAuthority.Value0 = 0;
                localSidAuthority.Value1 = 0;
                localSidAuthority.Value2 = 0;
                localSidAuthority.Value3 = 0;
                localSidAuthority.Value4 = 0;
                localSidAuthority.Value5 = 5;

                IntPtr pSidAdminAlias = IntPtr.Zero;
                // Two subauthorities give S-1-5-32-544 (BUILTIN\Administrators). The unused
                // subauthority slots must be passed as 0.
                if (!AllocateAndInitializeSid(ref localSidAuthority, 2, SECURITY_BUILTIN_DOMAIN_RID, DOMAIN_ALIAS_RID_ADMINS,
                                             0, 0, 0, 0, 0, 0,  ref pSidAdminAlias))
                {
                    return Marshal.GetLastWin32Error();
                }

                IntPtr pSidAuthenticatedUser = IntPtr.Zero;
                // One subauthority gives S-1-5-11 (Authenticated Users).
                if (!AllocateAndInitializeSid(ref localSidAuthority, 1, SECURITY_AUTHENTICATED_USER_RID,
                                              0, 0, 0, 0, 0, 0, 0, ref pSidAuthenticatedUser))
                {
                    return Marshal.GetLastWin32Error();
                }

                // reserve memory for ACE structure, minus int dwSidStart, then increment by sizof(SID)
                int ACEStructLength = Marshal.SizeOf(new ACCESS_ALLOWED_ACE());

                int aceStructSize = Marshal.SizeOf(new Int32());  // SidStart length 
                int aclStructSize = Marshal.SizeOf(new ACL());  // ACL length 
                // Header plus three ACEs plus their SIDs. With an 8-byte ACL header and a 12-byte
                // ACE struct, each ACE costs 8 bytes before its SID. An Administrators SID is 16
                // bytes and an Authenticated Users SID is 12, so the total is 8 + 24 + 16 + 12 +
                // the length of the ASPNET SID. The 3 must match the number of
                // AddAccessAllowedAceEx calls. If an ACE is added, both the multiplier and a
                // GetLengthSid term must change, or the add fails for lack of space.
                int aclLength = aclStructSize +
                                (3 * (ACEStructLength - aceStructSize)) +
                                GetLengthSid(pSid) +
                                GetLengthSid(pSidAdminAlias) +
                                GetLengthSid(pSidAuthenticatedUser);

                IntPtr pAcl = IntPtr.Zero;
                pAcl = Marshal.AllocHGlobal(aclLength);

                // InitializeAcl fails if aclLength is too small or not DWORD-aligned. The SID
                // lengths are multiples of 4, so the sum stays aligned.
                if (!InitializeAcl(pAcl, aclLength, ACL_REVISION))
                {
                    return Marshal.GetLastWin32Error();
                }

                // Each ACE is appended in call order. CONTAINER_INHERIT_ACE lets subkeys created
                // later inherit it. The ASPNET account gets read access only.
                if (!AddAccessAllowedAceEx(pAcl, ACL_REVISION, CONTAINER_INHERIT_ACE, KEY_READ, pSid))
                {
                    return Marshal.GetLastWin32Error();
                }

                // Administrators get full control, which keeps the key manageable once the DACL is
                // replaced.
                if (!AddAccessAllowedAceEx(pAcl, ACL_REVISION, CONTAINER_INHERIT_ACE, KEY_ALL_ACCESS, pSidAdminAlias))
                {
                    return Marshal.GetLastWin32Error();
                }

                // All authenticated users also get read access. Combined with DPAPI machine scope,
                // this means any signed-in user can read and decrypt the stored values.
                if (!AddAccessAllowedAceEx(pAcl, ACL_REVISION, CONTAINER_INHERIT_ACE, KEY_READ, pSidAuthenticatedUser))
                {
                    return Marshal.GetLastWin32Error();
                }

                SECURITY_DESCRIPTOR secDescriptor = new SECURITY_DESCRIPTOR();
                // Fields are set by hand to match InitializeSecurityDescriptor: revision 1, no
                // control flags, no owner, group or SACL.
                secDescriptor.Revision = (byte)SECURITY_DESCRIPTOR_REVISION;
                secDescriptor.Sbz1 = 0;
                secDescriptor.Control = 0;
                secDescriptor.Owner = IntPtr.Zero;
                secDescriptor.Group = IntPtr.Zero;
                secDescriptor.Sacl = IntPtr.Zero;
                secDescriptor.Dacl = IntPtr.Zero;

                bool bDaclPresent = true;
                bool bDaclDefaulted = false;

                // The descriptor points at pAcl and does not copy it. pAcl must stay allocated
                // until RegSetKeySecurity returns.
                if (!SetSecurityDescriptorDacl(ref secDescriptor, bDaclPresent, pAcl, bDaclDefaulted))
                {
                    return Marshal.GetLastWin32Error();
                }

                UIntPtr key = (UIntPtr)0;

                // KEY_ALL_ACCESS includes WRITE_DAC, which RegSetKeySecurity needs.
                int ret = RegOpenKeyEx(
                    HKEY_LOCAL_MACHINE,
                    PRODUCTION_SERVICES_SUBKEY,
                    0,
                    KEY_ALL_ACCESS,
                    out key);

                if (ret != 0)
                {
                    return ret;
                }

                // DACL_SECURITY_INFORMATION replaces only the DACL. The key's owner, group and
                // SACL stay as they are. Access the new DACL leaves out is removed, including
                // anything inherited before.
                ret = RegSetKeySecurity(key, DACL_SECURITY_INFORMATION, ref secDescriptor);
                if (ret != 0)
                {
                    ErrNum = ret;
                }

                RegCloseKey(key);
                RegCloseKey(HKEY_LOCAL_MACHINE);

                return ErrNum;
            }
        }

        /// <summary>
        /// Encrypt text value for storage.
        /// </summary>
        /// <param name="Input">Text value.</param>
        /// <returns>Encrypted text.</returns>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private string WWEncryptASCII(string Input)
        {

            // Null input throws here. Empty input returns an empty string, because every loop is
            // skipped and the seed stays 0.
            char[]  InputCharsConv = Input.ToCharArray();
            char[]  OutputChars = new char[Input.Length];

            int     index;
            int     z;
            for (index = 0; index < Input.Length; index++)
            {
                OutputChars[index] = (char)0;
                // Every character is first mapped into the printable range, so SubstituteCharacter
                // can index the table directly.
                InputCharsConv[index] = ConvertToLetter(Input[index]);
            }

            string  text = new string(InputCharsConv);
            string  Output;
            int[]   Indices = new int[Input.Length] ;
            int[]   CharsTest = new int[Input.Length] ;

            // The seed is the sum of the converted characters, so the output depends only on the
            // input text and on rand's sequence for that seed. For "ab", the seed is 97 + 98 =
            // 195.
            uint    Seed = 0;
            uint    Rand;
            for (index = 0; index < Input.Length; index++)
            {
                Seed += text[index];
            }
            WindowFunctions.srand(Seed);

            for (index = 0; index < Input.Length; index++)
            {
                z = 0;
                Rand = WindowFunctions.rand();
                // Linear probing to the next free slot yields a permutation of positions, and
                // every slot is filled exactly once. For a 2-character input where rand gives 7
                // and then 9, the first character goes to 7 % 2 = 1. The second tries 9 % 2 = 1,
                // finds it taken, and moves to 10 % 2 = 0.
                while (CharsTest[(Rand + z) % Input.Length] != 0)
                {
                    z++;
                }
                
                CharsTest[(Rand + z) % Input.Length] = 1;
                Indices[index] = (int)(Rand + z) % Input.Length;
            }

            for (index = 0; index < Input.Length; index++)
            {
                // The character at position index moves to slot Indices[index]. Reversing this
                // needs the same seed and the same rand sequence.
                OutputChars[Indices[index]] = text[index];
            }

            Output = new string(OutputChars);

            // The permutation comes first and the substitution second. Swapping them would change
            // the output, because the seed is taken from the text before substitution.
            SubstituteCharacter(ref Output);

            return Output;
        }

        /// <summary>
        /// Maps characters outside the printable range into it.
        /// </summary>
        /// <param name="InChar">Input value.</param>
        /// <returns>Updated text value.</returns>
        private char ConvertToLetter(char InChar)
        {
            if (InChar < START_CHAR || InChar >= (char)END_CHAR)
            {
                // For an out-of-range code c with table length L, the result is ' ' + ((c + 88) %
                // L). A tab (9) becomes ' ' + (97 % L). The result always lies in ' ' to ' ' + L -
                // 1, so it stays a valid table index.
                return (char)(START_CHAR + ((InChar + ENC_NON_CHAR_OFF) % CypherbetString.Length));
            }
            return InChar;
        }

        /// <summary>
        /// Updates a text value for storage.
        /// </summary>
        /// <param name="str">Input value.</param>
        private void SubstituteCharacter(ref string str)
        {
            char[]  InputChars;

            for (int Index = 0, Count = str.Length; Index < Count; Index++)
            {
                // This requires ' ' <= str[Index] and (str[Index] - ' ') < the table length.
                // ConvertToLetter guarantees this, since the permutation only moves characters and
                // never changes them.
                char   c = cypherbet[(str[Index] - START_CHAR)];
                // The string is rebuilt for each character, so the work grows with the square of
                // the length. It is fine only for short inputs such as names and passwords.
                InputChars = str.ToCharArray();
                InputChars[Index] = c;
                str = new string(InputChars);
            }
        }
    }
}
