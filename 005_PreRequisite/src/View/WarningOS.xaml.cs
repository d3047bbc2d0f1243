/*
 * Shows a warning dialog whose main text comes from the IDS_WO_UnSupported resource, and lets the
 * user open an install guide, cancel or continue. The guide file name comes from the constructor
 * and is resolved against the application folder only when its button is clicked. Callers choose
 * whether the Next button shows by calling SetProceedBtnHide or SetProceedBtnShow before the
 * window loads, because WarningOSLoaded reads that flag once, after localizing the texts. Cancel
 * and Next close the dialog with false and true, and a flag shared by the key and closing handlers
 * suppresses Alt+F4.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using PreRequisite.Common;
using IxtaVan;
using System.ComponentModel;
using System.Windows.Controls;

namespace PreRequisite.View
{
    /// <summary>
    /// Interaction logic for WarningOS.xaml
    /// </summary>
    public partial class WarningOS : Window
    {
        #region PrePublicVariables
        /// <summary>
        /// An empty or whitespace value makes the guide button only write a trace message.
        /// </summary>
        public string viewInstallGuideName = string.Empty;
        /// <summary>
        /// Read once in WarningOSLoaded, so changing it after the window has loaded does not change
        /// the button.
        /// </summary>
        private bool bProceedBtnHide = false;
        /// <summary>
        /// Set by the key handler on Alt+F4, and cleared by the closing handler once it has
        /// cancelled that close.
        /// </summary>
        internal bool bFormClosing;

        #endregion PrePublicVariables

        public WarningOS(string viewinstallGuideName)
        {

            this.viewInstallGuideName = viewinstallGuideName;

            this.MouseLeftButtonDown += (object d, MouseButtonEventArgs e) => { this.DragMove(); };

            this.InitializeComponent();

        }

        /// <summary>
        /// When user click on "View Install Guide" button, it will open the install guide file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WarningOSViewInstallGuide_Click(object sender, RoutedEventArgs e)
        {

            if (!string.IsNullOrWhiteSpace(viewInstallGuideName))
            {

                string viewInstallFilePath = Path.Combine(App.ApplicationPath, viewInstallGuideName);

                // If the file is not directly under App.ApplicationPath, the path under its
                // Constants.INSTALLFILES subfolder is used instead. GetFullPath normalizes that
                // path, so relative segments in the name such as .. are resolved.
                if (!File.Exists(viewInstallFilePath))
                {
                    String parentDirectory = Path.Combine(App.ApplicationPath, Constants.INSTALLFILES);
                    viewInstallFilePath = Path.GetFullPath(Path.Combine(parentDirectory, viewInstallGuideName));

                }

                Utils.StartProcess(viewInstallFilePath);
            }
            else
            {
                Trace.WriteLine("View install Guide Name is empty.", TraceEventType.Information.ToString());
            }

        }

        /// <summary>
        /// "Cancel" button clicked event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WarningOSCancel_Click(object sender, RoutedEventArgs e)
        {
            // For a window opened with ShowDialog, this closes it and makes ShowDialog return
            // false.
            this.DialogResult = false;
        }

        /// <summary>
        /// "Next" button clicked event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WarningOSNext_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog so that ShowDialog returns true.
            this.DialogResult = true;
        }

        /// <summary>
        /// Hide the 'Next' button, if required by internal logic.
        /// </summary>
        public void SetProceedBtnHide()
        {
            bProceedBtnHide = true;
        }

        /// <summary>
        /// Unhide if the 'Next' button is to be shown.
        /// </summary>
        public void SetProceedBtnShow()
        {
            bProceedBtnHide = false;
        }

        private void WarningOSLoaded(object sender, RoutedEventArgs e)
        {
            SetLocalizationFromResourceFile();
            if (bProceedBtnHide)
            {
                // Hidden, unlike Collapsed, keeps the button's layout space, so the other controls
                // do not move.
                WarningOSButtonNext.Visibility = Visibility.Hidden;
            }
            else
            {
                WarningOSButtonNext.Visibility = Visibility.Visible;
            }
        }

        private void SetLocalizationFromResourceFile()
        {
            Trace.WriteLine("Enter into SetLocalizationFromResourceFile of WarningOS_Load", TraceEventType.Information.ToString());

            // Each text below is replaced only when its lookup returns a non-empty string.
            // Otherwise the XAML text stays.
            var localization = LocalizationSupport.GetLocalizationSupportInstance();

            string wO_Title = localization.GetLocalizedString("IDS_WO_Title");
            if (!System.String.IsNullOrEmpty(wO_Title))
            {

                Title = wO_Title;
            }

            string unspported_Text = localization.GetLocalizedString("IDS_WO_UnSupported");
            if (!System.String.IsNullOrEmpty(unspported_Text))
            {
                UnSupportedtext.Text = unspported_Text;
            }


            string viewInstallGuide_Text = localization.GetLocalizedString("IDS_WO_ViewInstallGuide");
            if (!System.String.IsNullOrEmpty(viewInstallGuide_Text))
            {
                ViewInstallGuide.Content = viewInstallGuide_Text;
            }


            string next_Text = localization.GetLocalizedString("IDS_WO_Next");
            if (!System.String.IsNullOrEmpty(next_Text))
            {

                WarningOSButtonNext.Content = next_Text;
            }


            string canceltext = localization.GetLocalizedString("IDS_WO_Cancel");
            if (!System.String.IsNullOrEmpty(canceltext))
            {
                WarningOSButtonCancel.Content = canceltext;
            }

            Trace.WriteLine("Exit into SetLocalizationFromResourceFile of WarningOS_Load", TraceEventType.Information.ToString());
        }

        private void WarningOS_KeyDown(object sender, KeyEventArgs e)
        {
            // close button is disabled with alt+F4
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
            {
                // F4 pressed with Alt arrives as a system key, so SystemKey is tested. The flag
                // makes the closing handler cancel the next close.
                this.bFormClosing = true;
            }
        }

        /// <summary>
        ///  Disable the Alt+F4 support for  window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WarningOS_FormClosing(object sender, CancelEventArgs e)
        {
            // Cancelling one close and then clearing the flag lets later closes from Cancel or
            // Next proceed.
            if (bFormClosing)
            {
                e.Cancel = true;
                bFormClosing = false;
            }
        }
    }
}
