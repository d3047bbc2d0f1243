using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace NGConfigurator.View
{
    /// <summary>
    /// The Configurator's message box: shows the buttons of the set asked for, focuses the default
    /// result's button and returns the result of the button pressed (None when closed otherwise).
    /// </summary>
    public partial class DisplayMessageWindow : Window
    {
        private MessageBoxResult result = MessageBoxResult.None;

        private DisplayMessageWindow()
        {
            InitializeComponent();
        }

        public static MessageBoxResult Show(Action<Window> setOwner, string messageBoxText, string caption,
            MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            DisplayMessageWindow window = new DisplayMessageWindow();
            setOwner(window);
            if (window.Owner == null)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            window.Title = caption;
            window.messageText.Text = messageBoxText;
            window.okButton.Tag = MessageBoxResult.OK;
            window.yesButton.Tag = MessageBoxResult.Yes;
            window.noButton.Tag = MessageBoxResult.No;
            window.cancelButton.Tag = MessageBoxResult.Cancel;
            window.okButton.Visibility = button == MessageBoxButton.OK || button == MessageBoxButton.OKCancel ? Visibility.Visible : Visibility.Collapsed;
            window.yesButton.Visibility = button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
            window.noButton.Visibility = window.yesButton.Visibility;
            window.cancelButton.Visibility = button == MessageBoxButton.OKCancel || button == MessageBoxButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
            foreach (Button b in new Button[] { window.okButton, window.yesButton, window.noButton, window.cancelButton })
            {
                b.IsDefault = b.Visibility == Visibility.Visible && (MessageBoxResult)b.Tag == defaultResult;
            }
            Icon systemIcon = GetSystemIcon(icon);
            if (systemIcon != null)
            {
                window.iconImage.Source = Imaging.CreateBitmapSourceFromHIcon(systemIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            window.ShowDialog();
            return window.result;
        }

        private static Icon GetSystemIcon(MessageBoxImage icon)
        {
            switch (icon)
            {
                case MessageBoxImage.Hand: return SystemIcons.Hand;
                case MessageBoxImage.Question: return SystemIcons.Question;
                case MessageBoxImage.Exclamation: return SystemIcons.Exclamation;
                case MessageBoxImage.Asterisk: return SystemIcons.Asterisk;
                default: return null;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            result = (MessageBoxResult)((Button)sender).Tag;
            Close();
        }
    }
}
