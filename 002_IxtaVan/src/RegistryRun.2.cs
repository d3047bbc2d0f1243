/*
 * Adds and removes a per-user RunOnce value that starts setup.exe from the setup folder again at
 * next logon. It also removes this product's entry under a machine-wide installs key. The XML file
 * path and main product GUID come from the shared property table passed to the constructor.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Collections;
using IxtaVan;
using System.Diagnostics;
using System.IO;

namespace IxtaVan
{
    public class RegistryRun
    {
        Hashtable props = null;
        public RegistryRun(Hashtable _props)
        {
            this.props = _props;
        }

        public void CreateEntry()
        {
            String strUtilityExeFile = props[StateConstants.XMLFILE] as String ;
            // The setup folder is the directory of the XML file path, so "C:\Setup\setup.xml"
            // leads to "C:\Setup\setup.exe" below.
            String strSetupExeFile = Path.GetDirectoryName(strUtilityExeFile);

            // CreateSubKey opens the key with write access and creates it if it does not exist.
            RegistryKey keyRunkey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunOnce");

            if (keyRunkey != null)
            {
                strSetupExeFile += @"\setup.exe";
                keyRunkey.SetValue("WWInstallRestart", strSetupExeFile);
            }
        }

        public void ClearEntry()
        {
            RegistryKey runKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunOnce");
            if (runKey != null)
            {
                try
                {
                    // The value is checked first so that a missing value does not raise an error.
                    if (runKey.GetValue("WWInstallRestart") != null)
                    {
                        runKey.DeleteValue("WWInstallRestart");
                    }
                }
                catch (System.Exception exception)
                {
                    System.Diagnostics.Trace.WriteLine("ClearEntry error " + exception.Message + " " + exception.StackTrace, TraceEventType.Warning.ToString());
                }
            }
        }

        public void DeleteRebootEntries()
        {
            // The key is opened writable. When it does not exist, nothing is deleted and the
            // RunOnce value is left as it is.
            RegistryKey key4 = Registry.LocalMachine.OpenSubKey(@"Software\Galleto\Installs", true);
            if (key4 != null)
            {
                try
                {
                    String strProdGuidToremove = props[StateConstants.MAINPRODUCTGUID] as string ;
                    // DeleteSubKey throws for a missing subkey or one that has subkeys. The error
                    // is traced, and the finally block still clears the RunOnce value.
                    key4.DeleteSubKey(strProdGuidToremove);
                }
                catch (System.Exception exception)
                {
                    System.Diagnostics.Trace.WriteLine("DeleteRebootEntries error " + exception.Message + " " + exception.StackTrace, TraceEventType.Warning.ToString());
                }
                finally
                {
                    ClearEntry();
                }
            }
        }                      
    }
}
