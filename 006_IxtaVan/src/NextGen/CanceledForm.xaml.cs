/*
 * Shown after setup is canceled. On OK it clears the reboot entries and, when none of the listed
 * MSI products is installed, deletes the guid folder files; on closing it deletes the current
 * copied files if the run was an install or upgrade. It works from the shared state table and
 * queries MSI product state through the WW.MSI Installer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Security.Permissions;
using WW.MSI;

namespace IxtaVan.NextGen
{
    /// <summary>
    /// Interaction logic for CanceledForm.xaml
    /// </summary>
    public partial class CanceledForm : Window
    {    
        Hashtable SharedState;
        LocalizedStrings lss;
        
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public CanceledForm(Hashtable state)
        {
            // Exceptions during setup are written to the trace as warnings; the product name field
            // shows the localized form title.
            try
            {
                if (state != null)
                {
                    SharedState = state;
                }
                InitializeComponent();
                this.MouseLeftButtonDown += (sender, args) => this.DragMove();
                lss = SharedState[StateConstants.LOCALIZECLASS]as LocalizedStrings;
                CanceledProductName.Text = lss.LocalizedFormTitle;
            }
            catch (Exception  e)
            {
                System.Diagnostics.Trace.WriteLine("Exception caught in CanceledForm constructor. Exception - " + e.Message + " Stack trace is " + e.StackTrace, System.Diagnostics.TraceEventType.Warning.ToString());
            }
        }
        /// <summary>
        /// Reboot entries are deleted on every OK. The guid folder files are deleted only when
        /// IsMaintModeInstalled finds no installed product, so an existing installation keeps them.
        /// The Close call then raises FormClosed.
        /// </summary>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private void CanceledFormOK_Click(object sender, RoutedEventArgs e)
        {
            RegistryRun rr = new RegistryRun(SharedState);
            Trace.WriteLine("Deleting reboot entries ... Canceled form constructor.", TraceEventType.Information.ToString());
            rr.DeleteRebootEntries();

            Trace.WriteLine("Deleting guid install folders.", TraceEventType.Information.ToString());
            if (!IsMaintModeInstalled())
            {
                ArpEntries ae = new ArpEntries(SharedState);
                Trace.WriteLine("No Maintenance mode is detected. No products found to be installed. Deleting the folders", TraceEventType.Information.ToString());
                ae.DeleteGuidFolderFiles();
            }

            this.Close();
        }
        /// <summary>
        /// Runs on every close, including the one from the OK button; the current files are removed
        /// only for install and upgrade runs.
        /// </summary>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private void CanceledForm_FormClosed(object sender, EventArgs e)
        {

            if (Helper.DoingInstall(SharedState) || Helper.DoingUpgrade(SharedState))
            {
                ArpFileCopyList arpfc = new ArpFileCopyList(SharedState);
                arpfc.DeleteCurrentFiles();
            }
        }
        /// <summary>
        /// Only InstallState.Default counts as installed; any other state reported for the guid
        /// gives false.
        /// </summary>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        private bool CheckIfMsiInstalled(string msiGuid)
        {
            bool bInstalled = false;

            if (Installer.QueryProductState(msiGuid) == InstallState.Default)
            {
                bInstalled = true;
            }

            return bInstalled;

        }
        /// <summary>
        /// Returns true at the first guid in LISTMSIPRODUCTGUIDS that is installed and stops
        /// checking there; an empty list gives false.
        /// </summary>
        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
       private bool IsMaintModeInstalled()
       {
           bool bRet = false;

           List<string> guids = SharedState[StateConstants.LISTMSIPRODUCTGUIDS] as List<string>;
           
           foreach (string s in guids )
            {
                if (CheckIfMsiInstalled(s))
                {
                    bRet = true;
                    break;
                }
            }
            return bRet;
       }

       private void Window_Loaded(object sender, RoutedEventArgs e)
       {
           this.Topmost = true;
       }
    }
}
