using System;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Threading;

namespace IxtaVan
{
	//=========================================================================
	/// <summary>
	///  Helper for access to mutex singleton
	/// </summary>
	//=========================================================================
	internal class SetupMutex : IDisposable
	{
		#region Methods..

		//---------------------------------------------------------------------
		/// <summary>
		///  Aquires access to the mutex, if non is already there
		/// </summary>
		//---------------------------------------------------------------------
		[SecurityCritical]
		[SuppressMessage("Microsoft.Security", "CA2122 oNotIndirectlyExposeMethodsWithLinkDemands",
			Justification = "Reviewed")]
		public bool GotSetupMutex()
		{
			// The caller owns the mutex only when this call creates it. A second loader opening
			// the existing mutex gets false here. Without a Global\ prefix, the name spans only
			// the current Windows session.
			m_FormloaderMutex = new Mutex(true, "_DORROVIKFormloader", out m_GotFormloaderMutex);
			// if we didn't get the mutex, we won't Release it, so we release the handle
			if( !m_GotFormloaderMutex )
				m_FormloaderMutex.Close();
			// A true result stays in effect until Dispose, the finalizer, or process exit closes
			// the handle.
			return m_GotFormloaderMutex;
		}
		#region -- IDisposable methods..

		//---------------------------------------------------------------------
		public void Dispose()
		{
			// free up our mutex handle if we got the mutex
			if( m_GotFormloaderMutex ) 
				m_FormloaderMutex.Close();
		}

		//---------------------------------------------------------------------
		~SetupMutex()
		{
			Dispose();
		}

		#endregion
		#endregion

		#region Fields..

		private Mutex	m_FormloaderMutex;
		/// <summary>
		/// This is false until GotSetupMutex runs, so Dispose does nothing before then.
		/// </summary>
		private	bool	m_GotFormloaderMutex;

		#endregion
	}
}
