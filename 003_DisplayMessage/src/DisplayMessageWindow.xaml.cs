/*
 * Shows a modal, draggable message window whose content and buttons come from a
 * MessageBoxViewModel set as its DataContext. Show creates a new window on each call, lets the
 * caller set its owner, blocks in ShowDialog and returns the view model's Result after the window
 * closes. On Loaded, the window is brought to the front at background priority and its OK, Yes and
 * No labels are replaced with strings localized for App.Culture. Escape and closing are forwarded
 * to view model commands. A flag shared by the key and closing handlers cancels an Alt+F4 close
 * once.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Windows.Input;
using IxtaVan;

namespace DisplayMessage
{
    /// <summary>
    /// Interaction logic for DisplayMessageWindow.xaml
    /// </summary>
    public partial class DisplayMessageWindow : Window
    {
        bool bFormClosing;
        MessageBoxViewModel _viewModel;
        /// <summary>
        /// ThreadStatic gives each thread its own reference, and each Show call replaces it with a
        /// new window.
        /// </summary>
        [ThreadStatic]
        private static DisplayMessageWindow _messageBoxWindow;

        /// <summary>
        /// DisplayMessage extended view which includes the custom close button.
        /// </summary>
        public DisplayMessageWindow()
        {
            InitializeComponent();
            this.MouseLeftButtonDown += (d,e) => {
                // Begin dragging the window
                this.DragMove();
            };
        }

        public static MessageBoxResult Show(Action<Window> setOwner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            _messageBoxWindow = new DisplayMessageWindow();

            // Set owner of the window to avoid giving focus to the main window (screen is getting greyish when we call this window's show api). 
            setOwner(_messageBoxWindow);

            _messageBoxWindow._viewModel = new MessageBoxViewModel(_messageBoxWindow, caption, messageBoxText, button, icon);
            _messageBoxWindow.DataContext = _messageBoxWindow._viewModel;
            _messageBoxWindow.ShowDialog();
            // Result is read after ShowDialog returns, by which point OnClosed has already
            // executed CloseCommand.
            return _messageBoxWindow._viewModel.Result;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            //close the window when user press escape
            if (e.Key == Key.Escape)
            {
                _viewModel.EscapeCommand.Execute(null);
            }
        }

        /// <summary>
        /// Sets the close command on the View Model.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // This runs once the window has closed, so any completed close, including the
            // title-bar button, passes through CloseCommand.
            _viewModel.CloseCommand.Execute(null);
        }

        private void DisplayMessage_Loaded(object sender, RoutedEventArgs e)
        {
            //Set Window State and Focus Properly when Display Message Invoked from IOM and Restart
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                this.WindowState = System.Windows.WindowState.Normal;
                this.Activate();
                this.Focus();
                this.Topmost = true;
            }));

            SetLocalizationFromResourceFile();
        }

        /// <summary>
        /// Reloads LocalizationSupport for App.Culture from the DisplayMessage resource file beside
        /// the executable. A missing or empty string leaves the button's XAML content unchanged.
        /// </summary>
        private void SetLocalizationFromResourceFile()
        {
            LocalizationSupport.CloseLocalizationInstance();

            string displaymessagepath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            LocalizationSupport.resourceFilePath = Path.Combine(displaymessagepath, Constants.DISPLAYMESSAGE);

            LocalizationSupport.Culture = App.Culture;
            LocalizationSupport.AssemblyName = Constants.DISPLAYMESSAGE;

            LocalizationSupport _localizationSupport = LocalizationSupport.GetLocalizationSupportInstance();

            string localizedMsg = _localizationSupport.GetLocalizedString("IDS_DisplayMessage_OK");
            if (false == string.IsNullOrEmpty(localizedMsg))
            {
                DisplayMessage_OK.Content=localizedMsg;
            }

            localizedMsg = _localizationSupport.GetLocalizedString("IDS_DisplayMessage_Yes");
            if (false == string.IsNullOrEmpty(localizedMsg))
            {
                DisplayMessage_Yes.Content = localizedMsg;
            }

            localizedMsg = _localizationSupport.GetLocalizedString("IDS_DisplayMessage_No");
            if (false == string.IsNullOrEmpty(localizedMsg))
            {
                DisplayMessage_No.Content = localizedMsg;
            }
        }

        private void DisplayMessage_FormClosing(object sender, CancelEventArgs e)
        {
            // A pending Alt+F4 flag cancels only this close and is then cleared, so the next close
            // request goes through.
            if (bFormClosing)
            {
                e.Cancel = true;
                bFormClosing = false;
            }
        }

        private void DisplayMessage_KeyDown(object sender, KeyEventArgs e)
        {
            // While Alt is held, WPF reports the key as Key.System and puts the real key in
            // SystemKey, so F4 is checked there.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
            {
                bFormClosing = true;
            }
        }
    }
}
