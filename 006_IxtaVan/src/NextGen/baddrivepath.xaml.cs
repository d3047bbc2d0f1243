/*
 * Shows a dialog whose only action, the OK button, closes it with a true result, and lets the user
 * drag the window by holding the left mouse button anywhere on it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace IxtaVan.NextGen
{
    public partial class BadDrivePath : System.Windows.Window
    {
        public BadDrivePath()
        {
            try
            {
                InitializeComponent();
                this.MouseLeftButtonDown += delegate
                {
                    DragMove();
                };
            }

            catch (Exception ex)
            {
                // Failures while building the window are traced as warnings and are not passed on
                // to the caller.
                Trace.WriteLine(" Exception caught in BadDrivePath constructor. Exception: " + ex.Message + " Stack trace is " + ex.StackTrace, TraceEventType.Warning.ToString());
            }
 
        }      

        private void BadDrivePathOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
           
            this.DialogResult = true;
        }

       

       
    }
}
