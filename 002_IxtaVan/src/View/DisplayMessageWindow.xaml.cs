/*
 * Shows a themed, localized message box on its own STA thread and hands the chosen button back to
 * a caller that waits for it. Show starts the thread, which builds the window with a
 * MessageBoxViewModel as its DataContext and blocks in ShowDialog. When the dialog closes, that
 * thread copies the view model's Result into a static field and signals an event that Show polls
 * before returning the value. Once loaded, the window brings itself to the front and swaps in
 * localized button captions. Alt+F4 is swallowed through a one-shot flag checked by the closing
 * handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Security.Policy;
using IxtaVan.ViewModels;
using Microsoft.Win32;
using System.Resources;

namespace IxtaVan.View
{
    public partial class DisplayMessageWindow : Window
    {
        MessageBoxViewModel _viewModel;
        bool bFormClosing;
        /// <summary>
        /// Shared between the dialog thread and Show; it is written just before waitforclose is
        /// set, so Show reads the finished value.
        /// </summary>
        static MessageBoxResult result;
        /// <summary>
        /// Culture passed to LocalizationSupport when the captions are loaded; set it before
        /// calling Show.
        /// </summary>
        public static string Culture;
        static AutoResetEvent waitforclose = new AutoResetEvent(false);
        /// <summary>
        /// ThreadStatic gives each dialog thread its own window reference.
        /// </summary>
        [ThreadStatic]
        private static DisplayMessageWindow _messageBoxWindow;
        /// <summary>
        /// Theme name handed to each new MessageBoxViewModel.
        /// </summary>
        public static string dTheme;
       
        public DisplayMessageWindow()
        {
            this.InitializeComponent();
            // Pressing the left button anywhere on the window and dragging moves it.
            this.MouseLeftButtonDown += new MouseButtonEventHandler(delegate { this.DragMove(); });
        }

        private void DisplayMessage_Loaded(object sender, RoutedEventArgs e)
        {
            // Deferred at Background priority so the window is shown before it is restored,
            // activated and brought to the top.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {

                if (this.Dispatcher.CheckAccess())
                {
                    // we must be on the UI thread and if we are
                    this.WindowState = WindowState.Normal;
                    this.Activate();
                    this.Focus();
                    this.Topmost = true;
                }

            }));
            SetLocalizationFromResourceFile();
        }
        private void SetLocalizationFromResourceFile()
        {
            // The static settings are assigned between closing the current instance and requesting
            // one, so the request sees the new path, culture and assembly name.
            LocalizationSupport.CloseLocalizationInstance();
            LocalizationSupport.resourceFilePath = Path.Combine(Path.GetDirectoryName(
    Assembly.GetExecutingAssembly().Location), StateConstants.INSTALLCORE);
            LocalizationSupport.Culture = Culture;
            LocalizationSupport.AssemblyName = StateConstants.INSTALLCORE;
            LocalizationSupport la = LocalizationSupport.GetLocalizationSupportInstance();

            string dmok = la.GetLocalizedString("IDS_DisplayMessage_OK");
            // Each caption is replaced only when a non-empty string comes back, so the text from
            // the XAML stays as the fallback.
            if (!string.IsNullOrEmpty(dmok))
                this.DisplayMessage_OK.Content = dmok;

            string dmyes = la.GetLocalizedString("IDS_DisplayMessage_Yes");
            if (!string.IsNullOrEmpty(dmyes))
                this.DisplayMessage_Yes.Content = dmyes;

            string dmno = la.GetLocalizedString("IDS_DisplayMessage_No");
            if (!string.IsNullOrEmpty(dmno))
                this.DisplayMessage_No.Content = dmno;

            string dmcancel = la.GetLocalizedString("IDS_DisplayMessage_Cancel");
            if (!string.IsNullOrEmpty(dmcancel))
                this.DisplayMessage_Cancel.Content = dmcancel;

        }
        public static MessageBoxResult Show(Action<Window> setOwner, string messageBoxText,
                          string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            MessageBoxViewModel _viewModel = null;
            // WPF windows need an STA thread, so the dialog runs on a fresh STA thread with its
            // own message loop.
            Thread dthread = new Thread(() => ShowDisplayMessageWindow(_viewModel, caption, messageBoxText, button, icon, defaultResult, waitforclose));
            dthread.SetApartmentState(ApartmentState.STA);
            // Reset before Start so a signal left from an earlier call cannot release this wait
            // early.
            waitforclose.Reset();
            dthread.Start();
            // Polls every 100 ms until the dialog thread signals; the caller stays blocked until
            // then.
            while (!waitforclose.WaitOne(100, false))
            {
            }
            return result;
        }
        public static void ShowDisplayMessageWindow(MessageBoxViewModel _viewmodel, string caption, string messageBoxText,
                          MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, AutoResetEvent waitforClose)
        {

            _messageBoxWindow = new DisplayMessageWindow();

            _viewmodel = new MessageBoxViewModel(_messageBoxWindow, caption, messageBoxText, button, icon, defaultResult, dTheme);

            _messageBoxWindow._viewModel = _viewmodel;

            _messageBoxWindow.DataContext = _messageBoxWindow._viewModel;

            _messageBoxWindow.Topmost = true;
            _messageBoxWindow.Focus();
            // Blocks this thread until the window closes; only then is Result read.
            _messageBoxWindow.ShowDialog();
            result = _viewmodel.Result;
            waitforClose.Set();
        }
        #region Window Life Cycle
        private void DisplayMessage_Initialized(object sender, EventArgs e)
        {
            this.Topmost = true;
        }
        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            this.Topmost = false;
        }
        private void DisplayMessage_FormClosing(object sender, CancelEventArgs e)
        {
            // Cancels only the close that follows Alt+F4 and clears the flag, so a later close
            // from a button goes through.
            if (this.bFormClosing)
            {
                e.Cancel = true;
                this.bFormClosing = false;
            }
        }
        #endregion

        #region User Input
        private void DisplayMessage_KeyDown(object sender, KeyEventArgs e)
        {
            // Alt+F4 does not close the window
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
            {
                this.bFormClosing = true;
            }
        }
        #endregion
    }
}
