using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace IxtaVan.NextGen
{
    /// <summary>
    /// Asks whether to restart now (true) or later (false). Same window as DisplayMessage's
    /// RebootForm, built from the setup state; DisplayMessage references this assembly, so this
    /// one cannot use that window.
    /// </summary>
    public partial class RebootForm : Window
    {
        /// <summary>
        /// Set by Alt+F4 and consumed by the next Closing event, which it cancels.
        /// </summary>
        bool bFormClosing = false;

        public RebootForm(Hashtable props)
        {
            InitializeComponent();
            LocalizedStrings lss = props[StateConstants.LOCALIZECLASS] as LocalizedStrings;
            Title = lss != null ? lss.LocalizedFormTitle : Properties.Resources.IDS_RF_Title;
            SetText(Properties.Resources.IDS_RF_InstructionText, t => textBox2.Text = t);
            SetText(Properties.Resources.IDS_RF_RebootNow, t => RebootFormRebootNow.Content = t);
            SetText(Properties.Resources.IDS_RF_RebootLater, t => RebootFormRebootLater.Content = t);
            MouseLeftButtonDown += (object d, MouseButtonEventArgs e) => { this.DragMove(); };
        }

        private static void SetText(string text, Action<string> set)
        {
            // A missing key keeps the English text of the XAML.
            if (!string.IsNullOrEmpty(text))
                set(text);
        }

        private void RebootFormRebootNow_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void RebootFormRebootLater_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            Topmost = true;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            Topmost = false;
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Normal;
            Activate();
            Focus();
        }

        private void Reboot_FormClosing(object sender, CancelEventArgs e)
        {
            Topmost = false;
            // A close started by Alt+F4 is refused, so the user has to pick a button.
            if (bFormClosing)
            {
                e.Cancel = true;
                bFormClosing = false;
            }
        }

        private void Reboot_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
            {
                bFormClosing = true;
            }
        }
    }
}
