namespace IxtaVan
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Collections.Generic;
    using System.Security;
    using System.Diagnostics;

    /// <summary>
    /// Populates a domain server list with all the servers on the local machine's
    /// network.  Listbox can be passed in and populated, or the ServerNames object
    /// can be read directly to use the list.
    /// </summary>
    public class DomainServerList
    {
        /// <summary>
        /// Strings containing the servers
        /// </summary>
        public List<string> ServerNames;

        /// <summary>
        /// Constructor that builds a list of server names.
        /// </summary>
        public DomainServerList()
        {
            // The local machine name always comes first, so the list is never empty even when
            // enumeration finds nothing.
            ServerNames = new List<string>();
            ServerNames.Add(Environment.MachineName);
        }

        /// <summary>
        /// Populates the list passed in with the detected servers
        /// on your network.
        /// </summary>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public void Populate()
        {
            StringBuilder msg = new StringBuilder("Domain list is: ");

            int entriesread = 0, totalentries = 0;
            // The loop ends once entriesread reaches totalentries or a pass reads nothing.
            do
            {
                IntPtr buffer;

                // Level 101 with SV_TYPE_DOMAIN_ENUM lists domains, not servers. A preferred
                // length of -1 asks for every entry in one buffer.
                int status =
                    WindowFunctions.NetServerEnum(null, 101, out buffer, -1,
                    ref entriesread, ref totalentries,
                    WindowFunctions.SV_101_TYPES.SV_TYPE_DOMAIN_ENUM, null, 0);

                // 234 is ERROR_MORE_DATA, and the entries already returned are still read.
                if (status == 0 || status == 234 || entriesread > 0)
                {
                    WindowFunctions.SERVER_INFO_101 svrinfo;

                    // The records sit back to back, so the address steps by the marshaled size of
                    // SERVER_INFO_101.
                    long offset = buffer.ToInt64();
                    for (int i = 0; i <= entriesread - 1; i++)
                    {
                        svrinfo = (WindowFunctions.SERVER_INFO_101)Marshal.PtrToStructure(new IntPtr(offset), typeof(WindowFunctions.SERVER_INFO_101));
                        offset = offset + Marshal.SizeOf(svrinfo);
                        string currentServerString = svrinfo.sv101_name;
                        msg.Append(currentServerString + " ");
                        ServerNames.Add(currentServerString);
                    }
                }
                else
                {
                    Trace.WriteLine("Error returned from NetServerEnum = " + status, TraceEventType.Information.ToString());
                }

                // NetServerEnum allocates this buffer, and it is released on every pass.
                WindowFunctions.NetApiBufferFree(buffer);
            }
            while (entriesread < totalentries && entriesread != 0);

            Trace.WriteLine(msg.ToString(), TraceEventType.Information.ToString());
        }
    }
}
