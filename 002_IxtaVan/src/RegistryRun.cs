/*
 * Manages the registry entries that restart setup after a reboot. CreateEntry points a per-user
 * RunOnce value at setup.exe, and ClearEntry removes that value. DeleteRebootEntries removes the
 * product's key under a machine-wide installs key and then calls ClearEntry.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Collections;

namespace IxtaVan
{

	public class RegistryRun
	{
        Hashtable props;

		/// <summary>
		/// Initializes a new instance of the <see cref="RegistryRun"/> class.
		/// </summary>
        /// <param name="_props">The _props.</param>
        public RegistryRun(Hashtable _props)
		{
            props = _props;
		}

        public void CreateEntry()
        {


            // A setup XML at "D:\Media\Setup\setup.xml" makes this "D:\Media\Setup" and the parent
            // "D:\Media". The parent falls back to the same folder when there is none.
            string setupxmlPath = Path.GetDirectoryName((props[StateConstants.XMLFILE] as string));
            DirectoryInfo parentDir = Directory.GetParent(setupxmlPath);
            string parentpath = parentDir != null ? parentDir.ToString() : setupxmlPath;

            // CreateSubKey opens the key or creates it. Windows runs each RunOnce value at the
            // user's next logon and then removes it.
            RegistryKey regRun = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunOnce");
            if (regRun != null)
            {
                setupxmlPath += @"\setup.exe";
                // If no setup.exe sits beside the XML, the parent folder's copy is used without
                // checking that it exists.
                if (!File.Exists(setupxmlPath))
                {
                    setupxmlPath = parentpath + @"\setup.exe";
                }
                regRun.SetValue("WWInstallRestart", setupxmlPath);
            }
        }

        /// <summary>
        /// Clears the entry.
        /// </summary>
        public void ClearEntry()
        {
            RegistryKey regRun = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunOnce");
            if (regRun != null)
            {
                try
                {
                    if (regRun.GetValue("WWInstallRestart") != null)
                        regRun.DeleteValue("WWInstallRestart");
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("ClearEntry error " + ex.Message + " " + ex.StackTrace, TraceEventType.Warning.ToString());
                }
            }
        }

        /// <summary>
        /// Deletes the reboot entries.
        /// </summary>
        public void DeleteRebootEntries()
        {
            // Opened writable. It is null when the key is absent, in which case nothing is deleted
            // and ClearEntry does not run.
            RegistryKey regInstalls = Registry.LocalMachine.OpenSubKey(@"Software\Galleto\Installs", true);
            if (regInstalls != null)
            {
                try
                {
                    // DeleteSubKey throws when the product subkey is missing or has subkeys; that
                    // is only logged.
                    regInstalls.DeleteSubKey(props[StateConstants.MAINPRODUCTGUID] as string);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("DeleteRebootEntries " + ex.Message, TraceEventType.Warning.ToString());
                }
                finally
                {
                    // Runs even when the delete failed.
                    ClearEntry();
                }
            }
        }



	}
}
