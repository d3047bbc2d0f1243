/*
 * Reboot prompt window that asks whether to reboot now or later and reports the choice through
 * DialogResult. When it loads, it replaces its default texts with localized strings, forces itself
 * to the foreground and takes focus. It stays topmost only until its content first renders.
 * Pressing Alt+F4 sets a flag that cancels the next closing attempt, so the window cannot be
 * dismissed that way.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace DisplayMessage
{
    /// <summary>
    /// Interaction logic for RebootForm.xaml
    /// </summary>
    public partial class RebootForm : Window, INotifyPropertyChanged
    {
        public string MyTitleProperty = string.Empty;

        /// <summary>
        /// Set by Reboot_KeyDown on Alt+F4. Reboot_FormClosing reads it once and clears it.
        /// </summary>
        bool bFormClosing = false;

        #region Constructor
        public RebootForm(string tTitle)
        {
            InitializeComponent();
            DataContext = this;
            Title = tTitle;
            // Pressing the left mouse button anywhere on the window starts a drag, so the window
            // can be moved without a title bar.
            MouseLeftButtonDown += (object d, MouseButtonEventArgs e) => { this.DragMove(); };
        }
        #endregion
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region ProtectedfFunction

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Events

        private void RebootFormRebootNow_Click(object sender, RoutedEventArgs e)
        {
            // In a window shown with ShowDialog, setting DialogResult closes it, and ShowDialog
            // returns true here for Reboot now or false for Reboot later.
            DialogResult = true;
        }

        private void RebootFormRebootLater_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            // Topmost is on from initialization until Window_ContentRendered turns it off. This
            // keeps the window above others when it first appears, then lets other windows cover
            // it.
            Topmost = true;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            Topmost = false;
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            SetLocalizationFromResourceFile();
            //Bring the window to front
            DisplayMessage.Resources.WindowBehavior.SetForegroundWindow(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            // After the native foreground call, the window is restored from a minimized or
            // maximized state, activated and focused so that keyboard input reaches it.
            WindowState = WindowState.Normal;
            Activate();
            Focus();
        }

        #endregion

        #region PrivateFunction

        // Load the translated text from the language resource file based on language selected.
        private void SetLocalizationFromResourceFile()
        {

            Trace.WriteLine("Enter into SetLocalizationFromResourceFile of RebootForm_Loaded", TraceEventType.Information.ToString());
            // The current localization instance is closed before the resource path, culture and
            // assembly name are set and a fresh instance is requested. The resource path is the
            // DisplayMessage name next to the executing assembly.
            IxtaVan.LocalizationSupport.CloseLocalizationInstance();
            IxtaVan.LocalizationSupport.resourceFilePath = Path.Combine((Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), Constants.DISPLAYMESSAGE);
            IxtaVan.LocalizationSupport.Culture = App.Culture;
            IxtaVan.LocalizationSupport.AssemblyName = Constants.DISPLAYMESSAGE;
            IxtaVan.LocalizationSupport am = IxtaVan.LocalizationSupport.GetLocalizationSupportInstance();
            string tString;
            tString = (am.GetLocalizedString("IDS_RF_InstructionText"));
            // A null or empty lookup leaves the text already defined in the XAML in place. The
            // same rule applies to both button captions below.
            if (!(string.IsNullOrEmpty(tString)))
            {
                textBox2.Text = (tString);
            }
            string tString1;
            tString1 = (am.GetLocalizedString("IDS_RF_RebootNow"));
            if (!(string.IsNullOrEmpty(tString1)))
            {
                RebootFormRebootNow.Content = (tString1);
            }
            string tString2;
            tString2 = (am.GetLocalizedString("IDS_RF_RebootLater"));
            if (!(string.IsNullOrEmpty(tString2)))
            {
                RebootFormRebootLater.Content = tString2;
            }
            Trace.WriteLine("Exit from SetLocalizationFromResourceFile RebootForm_Loaded", TraceEventType.Information.ToString());
        }

        private void Reboot_FormClosing(object sender, CancelEventArgs e)
        {
            Topmost = false;
            // The cancel applies only to the one closing that follows an Alt+F4 press. Resetting
            // the flag lets the next close, such as one triggered by setting DialogResult, go
            // ahead.
            if (bFormClosing)
            {
                e.Cancel = true;
                bFormClosing = false;
            }
        }

        private void Reboot_KeyDown(object sender, KeyEventArgs e)
        {
            // The test is for an exact match, so it requires Alt alone. Alt+Shift+F4 does not set
            // the flag.
            if (Keyboard.Modifiers == ModifierKeys.Alt)
            {
                if (e.SystemKey == Key.F4)
                {
                    bFormClosing = true;
                }
            }
        }
        #endregion
    }
}
