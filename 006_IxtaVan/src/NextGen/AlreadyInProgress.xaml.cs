/*
 * A topmost window that can be dragged by pressing the left mouse button anywhere on it and closes
 * when its OK button is clicked.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace IxtaVan.NextGen
{
    /// <summary>
    /// Interaction logic for AlreadyInProgress.xaml
    /// </summary>
    public partial class AlreadyInProgress : Window
    {
        public AlreadyInProgress()
        {
            try
            {
                InitializeComponent();
                this.MouseLeftButtonDown += delegate { DragMove(); };
                Topmost = true;

            }
            catch (Exception e)
            {
                // A failure while loading the markup is logged as a warning, and construction
                // still completes.
                Trace.WriteLine("Exception caught in AlreadyInProgress constructor" + e.Message + e.StackTrace, TraceEventType.Warning.ToString());
            }
        }
        private void AlreadyInProgressOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
