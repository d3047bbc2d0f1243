/*
 * Offers a set of static Show overloads that mirror the WPF MessageBox signatures but take the
 * program's own button and icon enums. Each overload fills in whatever the caller left out and
 * passes six arguments to ShowCore. ShowCore converts both enums to their WPF types, copies the
 * static culture and theme onto DisplayMessageWindow, and hands it a callback that sets the owner.
 * The MessageBoxResult that DisplayMessageWindow.Show returns goes back to the caller unchanged.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Interop;
using IxtaVan.View;

namespace IxtaVan.ViewModels
{
    public static class DisplayMessageBox
    {
        /// <summary>
        /// These are process-wide values that ShowCore reads on every call and copies onto
        /// DisplayMessageWindow, so a value assigned here applies to every dialog shown afterwards,
        /// from any caller.
        /// </summary>
        public static string CurrentCulture;
        public static string theme;

        /// <summary>
        /// In the shorthand overloads, a missing owner becomes null, a missing caption becomes
        /// string.Empty, a missing button becomes OK and a missing icon becomes None. Every
        /// overload passes MessageBoxResult.None as the default result.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText)
        {
            return ShowCore(null, messageBoxText, string.Empty, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.None,
                MessageBoxResult.None);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            return ShowCore(null, messageBoxText, caption, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.None,
                MessageBoxResult.None);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText)
        {
            return ShowCore(owner, messageBoxText, string.Empty, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.None,
                MessageBoxResult.None);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, DisplayMessageBoxButton button)
        {
            return ShowCore(null, messageBoxText, caption, button, DisplayMessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption)
        {
            return ShowCore(owner, messageBoxText, caption, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.None,
                MessageBoxResult.None);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, DisplayMessageBoxButton button,
            DisplayMessageBoxImage icon)
        {
            return ShowCore(null, messageBoxText, caption, button, icon, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, DisplayMessageBoxButton button)
        {
            return ShowCore(owner, messageBoxText, caption, button, DisplayMessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, DisplayMessageBoxButton button,
            DisplayMessageBoxImage icon)
        {
            return ShowCore(owner, messageBoxText, caption, button, icon, MessageBoxResult.None);
        }

        /// <summary>
        /// Every overload supplies all six arguments, so the optional parameter defaults only come
        /// into play for new callers. Culture and theme are assigned just before Show so that the
        /// static values on DisplayMessageWindow match this class's at the moment of each call. The
        /// lambda assigns owner, which may be null, to whatever window instance it is handed.
        /// </summary>
        static private MessageBoxResult ShowCore(Window owner, string messageBoxText, string caption = "",
            DisplayMessageBoxButton button = DisplayMessageBoxButton.OK,
            DisplayMessageBoxImage icon = DisplayMessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            var btnType = GetButtonType(button);
            var mbImage = GetImage(icon);
            DisplayMessageWindow.Culture = CurrentCulture;
            DisplayMessageWindow.dTheme = theme;
            return DisplayMessageWindow.Show(messageBoxWindow => { messageBoxWindow.Owner = owner; }, messageBoxText
                , caption, btnType, mbImage, defaultResult);
        }

        /// <summary>
        /// Warning maps to Exclamation, Error to Hand, and Question to Question. Both None and
        /// Information map to Asterisk. Any value not listed keeps the starting None.
        /// </summary>
        static private MessageBoxImage GetImage(DisplayMessageBoxImage tIcon)
        {
            var eResultIcon = MessageBoxImage.None;
            switch (tIcon)
            {
                case DisplayMessageBoxImage.None:
                    eResultIcon = MessageBoxImage.Asterisk;
                    break;
                case DisplayMessageBoxImage.Warning:
                    eResultIcon = MessageBoxImage.Exclamation;
                    break;
                case DisplayMessageBoxImage.Information:
                    eResultIcon = MessageBoxImage.Asterisk;
                    break;
                case DisplayMessageBoxImage.Error:
                    eResultIcon = MessageBoxImage.Hand;
                    break;
                case DisplayMessageBoxImage.Question:
                    eResultIcon = MessageBoxImage.Question;
                    break;
            }

            return eResultIcon;
        }

        /// <summary>
        /// OK, OKCancel and YesNo map one to one. Any other value falls back to
        /// MessageBoxButton.OK, so only these three layouts ever leave this method.
        /// </summary>
        static private MessageBoxButton GetButtonType(DisplayMessageBoxButton tBtn)
        {
            var eResultButton = MessageBoxButton.OK;
            switch (tBtn)
            {
                case DisplayMessageBoxButton.OK:
                    eResultButton = MessageBoxButton.OK;
                    break;
                case DisplayMessageBoxButton.OKCancel:
                    eResultButton = MessageBoxButton.OKCancel;
                    break;
                case DisplayMessageBoxButton.YesNo:
                    eResultButton = MessageBoxButton.YesNo;
                    break;
            }

            return eResultButton;
        }
    }
}
