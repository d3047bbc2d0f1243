/*
 * Shows a WPF-style message box that takes the application's own button and image enums. Every
 * Show overload forwards to ShowCore, passing null for a missing owner and leaving ShowCore's
 * defaults to supply an empty caption, the OK button and no image. ShowCore maps the enums to
 * their WPF counterparts and hands DisplayMessageWindow.Show a callback that assigns the owner to
 * the window it receives.
 */
using System;
using System.Windows;
using NGConfigurator.View;

namespace Configurator.ViewModel
{   
    public static class DisplayMessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return ShowCore(null, messageBoxText);
        }

        public static MessageBoxResult Show(string messageBoxText,
            string caption)
        {
            return ShowCore(null, messageBoxText, caption);
        }

        public static MessageBoxResult Show(Window owner,
           string messageBoxText)
        {
            return ShowCore(owner, messageBoxText);
        }

        public static MessageBoxResult Show(string messageBoxText,
           string caption,
           DisplayMessageBoxButton button)
        {
            return ShowCore(null, messageBoxText, caption, button);
        }

        public static MessageBoxResult Show(Window owner,
            string messageBoxText,
            string caption)
        {
            return ShowCore(owner, messageBoxText, caption);
        }

        public static MessageBoxResult Show(string messageBoxText,
          string caption,
          DisplayMessageBoxButton button,
          DisplayMessageBoxImage icon)
        {
            return ShowCore(null, messageBoxText, caption, button, icon);
        }

        public static MessageBoxResult Show(Window owner,
           string messageBoxText,
           string caption,
           DisplayMessageBoxButton button)
        {
            return ShowCore(owner, messageBoxText, caption, button);
        }

        /// <summary>
        /// None of the Show overloads passes defaultResult, so it is always MessageBoxResult.None
        /// from this class.
        /// </summary>
        private static MessageBoxResult ShowCore(Window owner, string messageBoxText, string caption = "",
               DisplayMessageBoxButton button = DisplayMessageBoxButton.OK,
               DisplayMessageBoxImage icon = DisplayMessageBoxImage.None,
               MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            var msgBoxButton = GetButtonType(button);
            var msgBoxImage = GetImage(icon);

            // The owner is assigned even when it is null, in which case the window gets no owner.
            Action<Window> onShow = (messageBoxWindow) => { messageBoxWindow.Owner = owner; };

            // The WPF result is returned to the caller unchanged.
            return DisplayMessageWindow.Show(onShow, messageBoxText, caption, msgBoxButton, msgBoxImage, defaultResult);
        }

        /// <summary>
        /// Gets the WPF value for image
        /// </summary>
        private static MessageBoxImage GetImage(DisplayMessageBoxImage tIcon)
        {
            MessageBoxImage image = MessageBoxImage.None;
            // Values outside the four listed cases keep MessageBoxImage.None.
            switch (tIcon)
            {
                // None maps to Asterisk rather than to MessageBoxImage.None, so calls without an
                // icon still show the information symbol.
                case DisplayMessageBoxImage.None:
                    image = MessageBoxImage.Asterisk;
                    break;
                case DisplayMessageBoxImage.Warning:
                    image = MessageBoxImage.Exclamation;
                    break;
                case DisplayMessageBoxImage.Information:
                    image = MessageBoxImage.Asterisk;
                    break;
                case DisplayMessageBoxImage.Error:
                    image = MessageBoxImage.Hand;
                    break;
            }
            return image;
        }

        /// <summary>
        /// Gets the WPF type for button
        /// </summary>
        private static MessageBoxButton GetButtonType(DisplayMessageBoxButton tBtn)
        {
            MessageBoxButton btn = MessageBoxButton.OK;
            // Only OK and YesNo are recognised; any other value falls back to OK.
            switch (tBtn)
            {
                case DisplayMessageBoxButton.OK:
                    btn = MessageBoxButton.OK;
                    break;
                case DisplayMessageBoxButton.YesNo:
                    btn = MessageBoxButton.YesNo;
                    break;
            }
            return btn;
        }
    }
}
