/*
 * Grants a named right or privilege to a Windows account through the LSA policy API. Initialize
 * must run first: it opens a policy handle and stores it in a static field, so every instance
 * shares that one handle. AddPrivileges resolves the account to a SID in unmanaged memory, passes
 * it with the privilege to LsaAddAccountRights, and then frees it. Dispose or the finalizer closes
 * the shared handle, so disposing any instance closes it for all of them. The public methods
 * return 0 on success or a Win32 error code converted from the NTSTATUS result.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;

namespace IxtaVan
{
	public class LsaWrapper : IDisposable
	{
		#region Constants
		// ReSharper disable InconsistentNaming
		private const uint STATUS_ACCESS_DENIED = 0xc0000022;
		private const uint STATUS_INSUFFICIENT_RESOURCES = 0xc000009a;
		private const uint STATUS_NO_MEMORY = 0xc0000017;

		private const int ERROR_INVALID_PARAMETER = 0x87;
		private const int ERROR_INVALID_SID = 0x539;
		// ReSharper restore InconsistentNaming
		#endregion


		#region Static Fields
		private static IntPtr m_lsaHandle;
		#endregion

		#region Fields
		/// <summary>
		/// When null, AddPrivileges resolves the bare account name. Otherwise it resolves the
		/// account within this domain.
		/// </summary>
		private readonly string m_DomainName;
		#endregion

		#region Constructors
		public LsaWrapper(string _domainName)
		{
			this.m_DomainName = _domainName;
		}
		#endregion

		#region Public Methods
		[SecuritySafeCritical]
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
		public int Initialize(string systemName)
		{
			LsaFunctions.LSA_OBJECT_ATTRIBUTES objectAttributes;
			objectAttributes.RootDirectory = IntPtr.Zero;
			objectAttributes.ObjectName = IntPtr.Zero;
			objectAttributes.Attributes = 0;
			objectAttributes.SecurityDescriptor = IntPtr.Zero;
			objectAttributes.SecurityQualityOfService = IntPtr.Zero;
			// LSA_OBJECT_ATTRIBUTES is zeroed except for Length, which must hold the struct's own
			// marshalled size.
			objectAttributes.Length = Marshal.SizeOf(typeof(LsaFunctions.LSA_OBJECT_ATTRIBUTES));
			m_lsaHandle = IntPtr.Zero;

			// A null array marshals as a null pointer, which LsaOpenPolicy takes as the local
			// machine.
			LsaFunctions.LSA_UNICODE_STRING[] system = null;
			if (systemName != null)
			{
				system = new LsaFunctions.LSA_UNICODE_STRING[1];
				system[0] = InitLsaString(systemName);
			}

			uint accessMask = (uint)Access.POLICY_ALL_ACCESS;
			// The opened handle lands in the static field that AddPrivileges and Dispose read.
			uint ret = LsaFunctions.LsaOpenPolicy(system, ref objectAttributes, accessMask, out m_lsaHandle);
			return (ret == 0) ? 0 : LsaFunctions.LsaNtStatusToWinError((int)ret);
		}

		[SecuritySafeCritical]
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
		public int AddPrivileges(string account, string privilege)
		{
			IntPtr pSid = IntPtr.Zero;
			if (m_DomainName == null)
			{
				GetSIDInformation(account, out pSid);
			}
			else
			{
				GetSIDInformation(m_DomainName, account, out pSid);
			}
			//if SID couldn't be retrieved
			if (pSid == IntPtr.Zero)
			{
				// Either resolver leaves pSid at zero when no SID was obtained, so LSA is never
				// called with a null SID.
				return ERROR_INVALID_SID;
			}

			// LsaAddAccountRights takes an array plus a count, so one right is wrapped in a
			// one-element array with count 1.
			LsaFunctions.LSA_UNICODE_STRING[] privileges = new LsaFunctions.LSA_UNICODE_STRING[1];
			privileges[0] = InitLsaString(privilege);
			uint ret = LsaFunctions.LsaAddAccountRights(m_lsaHandle, pSid, privileges, 1);
			if (ret == 0)
			{
				// The SID from GetSIDInformation lives in HGlobal memory owned here, so it is
				// freed on both the success and the error path.
				Marshal.FreeHGlobal(pSid);
				return 0;
			}
			Marshal.FreeHGlobal(pSid);
			return LsaFunctions.LsaNtStatusToWinError((int)ret);
		}

		[SecuritySafeCritical]
		public void Dispose()
		{
			try
			{
				// The zero check and the reset make a second Dispose, or the finalizer after
				// Dispose, do nothing.
				if (m_lsaHandle != IntPtr.Zero)
				{
					LsaFunctions.LsaClose(m_lsaHandle);
					m_lsaHandle = IntPtr.Zero;
				}
			}
			finally
			{
				GC.SuppressFinalize(this);
			}
		}

		~LsaWrapper()
		{
			// Closes the shared handle even when no caller disposed this instance.
			this.Dispose();
		}
		#endregion

		#region Enums
		private enum Access
		{
			POLICY_READ = 0x20006,
			POLICY_ALL_ACCESS = 0xF0FFF,
			POLICY_EXECUTE = 0x20801,
			POLICY_WRITE = 0x207F8,
		}

		private enum SidNameUse
		{
			User = 1,
			Group = 2,
			Domain = 3,
			Alias = 4,
			KnownGroup = 5,
			DeletedAccount = 6,
			Invalid = 7,
			Unknown = 8,
			Computer = 9,
		}
		#endregion

		#region Structs
		private struct LSA_REFERENCED_DOMAIN_LIST
		{
			internal uint Entries;
			internal LSA_TRUST_INFORMATION Domains;
		}

		private struct LSA_TRANSLATED_SID2
		{
			internal SidNameUse Use;
			internal IntPtr Sid;
			internal int DomainIndex;
			private uint Flags;
		}

		private struct LSA_TRUST_INFORMATION
		{
			internal LsaFunctions.LSA_UNICODE_STRING Name;
			internal IntPtr Sid;
		}
		#endregion


		private static LsaFunctions.LSA_UNICODE_STRING InitLsaString(string s)
		{
			LsaFunctions.LSA_UNICODE_STRING lsaString;
			lsaString = new LsaFunctions.LSA_UNICODE_STRING();
			lsaString.Buffer = s;
			// Length and MaximumLength are byte counts, not character counts; for example, "Admin"
			// gives Length 10 and MaximumLength 12, leaving room for a terminator.
			lsaString.Length = (ushort)(s.Length * sizeof(char));
			lsaString.MaximumLength = (ushort)(lsaString.Length + sizeof(char));

			return lsaString;
		}

		/// <summary>
		/// Function for finding the SID of an account
		/// </summary>
		[SecuritySafeCritical]
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
		public void GetSIDInformation(string account, out IntPtr ReturnSid)
		{
			System.Diagnostics.Trace.WriteLine("Get SID Information for " + account, TraceEventType.Information.ToString());
			SecurityIdentifier sid = null;
			NTAccount ntAccount = new NTAccount(account);
			try
			{
				// A name that cannot be translated is logged and yields a zero SID instead of
				// throwing.
				sid = (SecurityIdentifier)ntAccount.Translate(typeof(SecurityIdentifier));
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Cannot translate " + account + " error " + ex.Message, TraceEventType.Warning.ToString());
				ReturnSid = IntPtr.Zero;
				return;
			}
			Int32 byteCount = sid.BinaryLength;
			byte[] SidBytes = new byte[byteCount];
			sid.GetBinaryForm(SidBytes, 0);
			// The caller owns this block and must release it with Marshal.FreeHGlobal.
			ReturnSid = Marshal.AllocHGlobal(byteCount);
			Marshal.Copy(SidBytes, 0, ReturnSid, byteCount);
		}

		/// <summary>
		/// Function for finding the SID of an account in a domain
		/// </summary>
		[SecuritySafeCritical]
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
		public void GetSIDInformation(string domainName, string account, out IntPtr ReturnSid)
		{
			NTAccount ntAccount = new NTAccount(domainName, account);
			// Unlike the single-name overload, this one lets exceptions from Translate propagate
			// to the caller.
			SecurityIdentifier sid = (SecurityIdentifier)ntAccount.Translate(typeof(SecurityIdentifier));
			if (sid != null)
			{
				Int32 byteCount = sid.BinaryLength;
				byte[] SidBytes = new byte[byteCount];
				sid.GetBinaryForm(SidBytes, 0);
				ReturnSid = Marshal.AllocHGlobal(byteCount);
				Marshal.Copy(SidBytes, 0, ReturnSid, byteCount);
			}
			else
			{
				ReturnSid = IntPtr.Zero;
			}
		}
	}
}
