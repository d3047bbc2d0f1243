using System;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Diagnostics;

namespace IxtaVan.NextGen
{
    /// <summary>The domain test.</summary>
    public class DomainTest
    {

        /// <summary>Check for domain status of the computer.
        /// <returns>The System.Boolean. True is computer is part of domain otherwise false </returns>
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification="Reviewed")]
        [SecuritySafeCritical]
        public bool IsInDomain()
        {
            Win32.NetJoinStatus joinStatus = Win32.NetJoinStatus.NetSetupUnknownStatus;
            IntPtr DomainNamePtr = IntPtr.Zero;
            // The call allocates the name buffer, which must be released with NetApiBufferFree. It
            // is freed before the result is checked, so no path leaks it.
            int retVal = Win32.NetGetJoinInformation(null, out DomainNamePtr, out joinStatus);
            if (DomainNamePtr != IntPtr.Zero)
            {
                Win32.NetApiBufferFree(DomainNamePtr);
            }

            if (retVal == 0)
            {
                // Only NetSetupDomainName counts as joined. A workgroup, an unjoined machine or an
                // unknown status all give false.
                if (Win32.NetJoinStatus.NetSetupDomainName == joinStatus)
                {
                    Trace.WriteLine("Computer is in a domain", TraceEventType.Information.ToString());
                    return true;
                }
                else
                {
                    Trace.WriteLine("Computer is in a workgroup", TraceEventType.Information.ToString());
                }
            }
            else
            {
                // A failed query also returns false, so the trace is the only way to tell it apart
                // from a workgroup.
                Trace.WriteLine("Domain Info Get Failed error " + retVal.ToString(), TraceEventType.Information.ToString());
            }

            return false;
        }
    }
}
