/*
 * Wraps a Windows Installer transaction. SupportsTransacted checks the installer DLL version,
 * BeginTransaction creates an event and opens a named transaction whose handle and event are kept
 * in instance fields, and EndTransaction commits or rolls back according to the state it is given.
 * Both transaction methods return the installer's raw result code cast to int.
 */
using System;
using WW.MSI;
using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace IxtaVan
{
    public class MsiTransactedInstall
    {
        /// <summary>
        /// Event handle passed to the installer on begin; each BeginTransaction replaces it with a
        /// new event.
        /// </summary>
        IntPtr ChangeEvent = IntPtr.Zero;

        /// <summary>
        /// Written by MsiBeginTransactionW through its ref parameter.
        /// </summary>
        uint TransactionHandle;
        /// <summary>
        /// Creates an unnamed event with default security and with manual reset and initial state
        /// both false.
        /// </summary>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        IntPtr GetChangeEvent()
        {
            return WindowFunctions.CreateEvent(IntPtr.Zero, false, false, null);
        }

        /// <summary>
        /// Assesses the version of the current installer to determine if transactions are supported.
        /// </summary>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        static public bool SupportsTransacted()
        {
            Installer.DllVersionInfo DllVersion;
            DllVersion = new Installer.DllVersionInfo();

            // cbsize must hold the structure's size before DllGetVersion fills in the rest.
            DllVersion.cbsize = Marshal.SizeOf(DllVersion);
            Installer.DllGetVersion(ref DllVersion);

            // Version 5.x or later passes, and so does 4.5 or later within 4.x: 4.5 returns true,
            // while 4.0 and 3.1 return false.
            if ((int)DllVersion.MajorVersion >= 5)
            {
                // Windows Installer 5.0 or later
                return true;
            }
            else if ((int)DllVersion.MajorVersion > 3)
            {
                //the version will be 4.x
                if ((int)DllVersion.MinorVersion >= 5)
                {
                    return true;
                }
                return false;
            }
            else
            {
                //the version will be less than 4
                return false;
            }
        }

        /// <summary>
        /// Each call creates a fresh event before the transaction begins.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        [SecuritySafeCritical]
        public int BeginTransaction(string name)
        {
            ChangeEvent = GetChangeEvent();

            // Passes the name with attributes of 0; the transaction handle and the event go by ref
            // so the installer can write them back.
            uint msiret = Installer.MsiBeginTransactionW(name, 0, ref TransactionHandle, ref ChangeEvent);

            Trace.WriteLine("Transaction begun for " + name + " and returned " + msiret.ToString(), TraceEventType.Information.ToString());

            // Returns the installer's result, so callers can detect a failed begin.
            return (int)msiret;
        }

        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public int EndTransaction(Installer.MsiTransactionState value)
        {
            Trace.WriteLine("Calling End Transaction called with " + value.ToString(), TraceEventType.Information.ToString());

            uint msiret = 0;
            try
            {
                // Commits or rolls back according to the value passed. Exceptions are traced and
                // rethrown.
                msiret = Installer.MsiEndTransaction(value);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("End Transaction  exception " + ex.Message.ToString(), TraceEventType.Information.ToString());
                throw;
            }

            Trace.WriteLine("End Transaction  returned " + msiret.ToString(), TraceEventType.Information.ToString());
            return (int)msiret;
        }
    }

}
