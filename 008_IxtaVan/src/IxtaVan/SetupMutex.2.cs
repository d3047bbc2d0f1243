using System;
using System.Security;
using System.Threading;

namespace IxtaVan
{
    /// <summary>
    /// Setup Mutex class
    /// </summary>
    internal class SetupMutex : IDisposable
    {
        // The synchronization object  used to ensure only one Formloader instance can run
        // on a machine at a time.
        private Mutex m_FormloaderMutex;
        /// <summary>
        /// True only when this process created the named mutex, in which case it owns it from
        /// creation.
        /// </summary>
        private bool m_GotFormloaderMutex;

        /// <summary>
        /// Get the Setup Mutex.
        /// </summary>
        /// <returns></returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Security",
            "CA2122 oNotIndirectlyExposeMethodsWithLinkDemands",
            Justification = "Reviewed")]
        [SecurityCritical]
        public bool GotSetupMutex()
        {
            // If the mutex already exists, another instance created it and ownership is not taken.
            // The handle is then closed and false is returned.
            m_FormloaderMutex = new Mutex(true, "_WWSIFormloader", out m_GotFormloaderMutex);

            if (!m_GotFormloaderMutex)
            {
                m_FormloaderMutex.Close();
            }

            return m_GotFormloaderMutex;
        }

        /// <summary>
        /// Releases the setup mutex object.
        /// </summary>
        public void Dispose()
        {
            // Closed here only when it was acquired, since GotSetupMutex already closed it
            // otherwise.
            if (m_GotFormloaderMutex)
            {
                // The mutex was acquired - release it.
                m_FormloaderMutex.Close();
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~SetupMutex()
        {
            // Closes the handle even if Dispose is never called.
            this.Dispose();
        }
    }
}
