/*
 * Warning dialog that reports the user's choice through DialogResult, true to resume and false to
 * exit setup, with its title taken from the localized strings in the shared state.
 */
using System;
using System.Collections;
using System.Windows;

namespace IxtaVan.NextGen
{
    /// <summary>
    /// Interaction logic for CompletedFormWarning.xaml
    /// </summary>
    public partial class CompletedFormWarning : Window
    {
        Hashtable props;
        LocalizedStrings lss;

        /// <summary>
        /// Exceptions during setup, such as a missing localization entry, are written to the trace
        /// as warnings, and the dialog is still returned to the caller.
        /// </summary>
        public CompletedFormWarning(Hashtable _props)
        {
            try
            {
                props = _props;
                InitializeComponent();
                this.MouseLeftButtonDown += (sender, args) => this.DragMove();
                lss = props[StateConstants.LOCALIZECLASS] as LocalizedStrings;
                Title = lss.LocalizedFormTitle;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Exception caught in CompletedFormWarning constructor. Exception - " + e.Message + "Stack trace is " + e.StackTrace, System.Diagnostics.TraceEventType.Warning.ToString());
            }
        }
        private void CompletedFormWarningResume_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CompletedFormWarningExitSetup_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
