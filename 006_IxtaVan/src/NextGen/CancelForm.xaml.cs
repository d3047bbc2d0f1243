/*
 * Asks whether to resume or leave setup, using the shared state table for its localized title and
 * for the reboot entries it removes on exit; AddRemovePrograms treats a false result as leaving.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Windows;


namespace IxtaVan.NextGen
{
    /// <summary>
    /// Interaction logic for CancelForm.xaml
    /// </summary>
    public partial class CancelForm : Window
    {
        Hashtable props;
        LocalizedStrings lss;
        /// <summary>
        /// Exceptions during setup, such as a missing localization entry, are written to the trace
        /// as warnings and not thrown.
        /// </summary>
        public CancelForm(Hashtable state)
        {
            try
            {
                if (state != null)
                {
                    props = state;
                }

                lss = props[StateConstants.LOCALIZECLASS] as LocalizedStrings;
                InitializeComponent();
                this.MouseLeftButtonDown += (sender, args) => this.DragMove();
                Title = lss.LocalizedFormTitle;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception caught in CancelForm constructor. Exception - " + ex.Message + " Stack trace is " + ex.StackTrace, System.Diagnostics.TraceEventType.Warning.ToString());
            }
            
        }
        private void CancelFormResume_Click(object sender, RoutedEventArgs e)   
        {
            this.DialogResult = true;
        }
        /// <summary>
        /// Exit deletes the reboot entries through RegistryRun before returning false, so leaving
        /// setup here also clears them.
        /// </summary>
        private void CancelFormExit_Click (object sender, RoutedEventArgs e)
        {
            RegistryRun rr = new RegistryRun(props);
            rr.DeleteRebootEntries();
            Trace.WriteLine("Deleting reboot entries ... Cancel form Button exit click.", TraceEventType.Information.ToString());
            this.DialogResult = false;
        }

        /// <summary>
        /// Keeps the prompt above other windows once loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Topmost = true;
        }
    }
}
