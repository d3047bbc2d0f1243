/*
 * Wraps Windows Installer transactions: a static check of the installer DLL version, and a
 * begin/end pair. BeginTransaction creates an event and calls MsiBeginTransactionW, which writes
 * the transaction handle and event into this instance's fields. EndTransaction passes the given
 * state to MsiEndTransaction and returns its result as an int.
 */
using System;
using QUAVIRA.MSI;
using System.Diagnostics;
using System.Security;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace IxtaVan
{
    public class MsiTransactedInstall
    {
        IntPtr ChangeEvent = IntPtr.Zero;
        UInt32 TransactionHandle;

        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        IntPtr GetChangeEvent()
        {
            // Creates an unnamed event with no attributes, which BeginTransaction hands to the
            // installer.
            return WindowFunctions.CreateEvent(IntPtr.Zero, false, false, null);
        }

        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public static bool SupportsTransacted()
        {
            Installer.DllVersionInfo info;
            info = new Installer.DllVersionInfo();
            // cbsize has to be filled before DllGetVersion so the callee knows how large the
            // structure is.
            info.cbsize = Marshal.SizeOf(info);
            Installer.DllGetVersion(ref info);

            // MsiBeginTransaction is supported by >= 4.5 and
            // we don't really want to support pre 4.5.
            if (info.MajorVersion >= 5)
            {
                // For example, 5.0 and 4.5 return true, while 4.0 and 3.1 return false.
                return true;
            }
            else if (info.MajorVersion <= 3)
            {
                return false;
            }
            else if (info.MajorVersion == 4 && (info.MinorVersion >= 5))
            {
                return true;
            }
            // Reached only for major version 4 with a minor version below 5, such as 4.0.
            return false;
        }

        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public int BeginTransaction(string name)
        {
            // A fresh event is created on every begin and replaces the field's previous handle.
            ChangeEvent = GetChangeEvent();
            // Both handles are passed by ref so the installer's values land in the fields; the
            // attributes argument is 0.
            UInt32 err = Installer.MsiBeginTransactionW(name, 0, ref TransactionHandle, ref ChangeEvent);
            Trace.WriteLine("Transaction begun for " + name + " and returned " + (err).ToString(), TraceEventType.Information.ToString());
            // Returns the installer's result, so callers can detect a failed begin.
            return (int)err;
        }

        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public int EndTransaction(Installer.MsiTransactionState value)
        {
            // Reads no instance fields; the state argument alone decides how the transaction ends.
            Trace.WriteLine("Calling End Transaction called with " + value.ToString(), TraceEventType.Information.ToString());
            UInt32 err = 0;
            // An exception from MsiEndTransaction is traced and rethrown; otherwise the installer's
            // result is returned.
            try
            {
                err = Installer.MsiEndTransaction(value);
            }
            catch (Exception e)
            {
                Trace.WriteLine("End Transaction  exception " + e.Message, TraceEventType.Information.ToString());
                throw;
            }
            Trace.WriteLine("End Transaction  returned " + (err).ToString(), TraceEventType.Information.ToString());
            return (int)err;
        }
    }
}
