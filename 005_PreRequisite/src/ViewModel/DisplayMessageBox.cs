/*
 * Offers MessageBox-style Show overloads that display the custom DisplayMessageWindow instead of
 * the system box. Every overload forwards to ShowCore. ShowCore converts the project's
 * DisplayMessageBoxButton and DisplayMessageBoxImage values to their WPF counterparts and
 * normalizes line breaks in the text with ModifyMessage. It then calls DisplayMessageWindow.Show,
 * blocking until the dialog closes, and returns its result.
 */
using System.Windows;
using System;
using PreRequisite.View;
using IxtaVan.ViewModels;

namespace PreRequisite.ViewModel
{
    public static class DisplayMessageBox
    {
        /// <summary>
        /// Overloads without an owner pass null. Missing arguments become an empty caption, OK
        /// buttons, no image and a None default result.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText)
        {
            return ShowCore(null, messageBoxText, string.Empty, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            return ShowCore(null, messageBoxText, caption, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText)
        {
            return ShowCore(owner, messageBoxText, string.Empty, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, DisplayMessageBoxButton button)
        {
            return ShowCore(null, messageBoxText, caption, button, DisplayMessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption)
        {
            return ShowCore(owner, messageBoxText, caption, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, DisplayMessageBoxButton button, DisplayMessageBoxImage icon)
        {
            return ShowCore(null, messageBoxText, caption, button, icon, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, DisplayMessageBoxButton button)
        {
            return ShowCore(owner, messageBoxText, caption, button, DisplayMessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, DisplayMessageBoxButton button, DisplayMessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return ShowCore(null, messageBoxText, caption, button, icon, defaultResult);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, DisplayMessageBoxButton button, DisplayMessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return ShowCore(owner, messageBoxText, caption, button, icon, defaultResult);
        }

        /// <summary>
        /// The defaults on these parameters are not reached through the overloads, which all pass
        /// every argument.
        /// </summary>
        private static MessageBoxResult ShowCore(Window owner, string messageBoxText, string caption = "", DisplayMessageBoxButton button = DisplayMessageBoxButton.OK, DisplayMessageBoxImage icon = DisplayMessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            var buttonType = GetButtonType(button);

            var image = GetImage(icon);

            // The owner travels as a lambda that assigns it to the window it is given.
            return DisplayMessageWindow.Show(messageBoxWindow => messageBoxWindow.Owner = owner, ModifyMessage(messageBoxText), caption, buttonType, image, defaultResult);
        }

        /// <summary>
        /// Carriage returns become spaces and line feeds become Environment.NewLine, so each line
        /// ends with one platform line break. For example, on Windows, the characters a, CR, LF, b
        /// become a, space, LF, b and then a, space, CR, LF, b. The CR added by NewLine survives
        /// because the CR pass has already run. A null message throws at the first Contains.
        /// </summary>
        public static string ModifyMessage(string strMessage)
        {
            string crlfDefault = Environment.NewLine;
            if (strMessage.Contains("\r"))
                strMessage = strMessage.Replace("\r", " ");
            // This pass and the last one handle the two-character sequences backslash-r and
            // backslash-n, treating them like the control characters they spell.
            if (strMessage.Contains("\\r"))
                strMessage = strMessage.Replace("\\r", " ");
            if (strMessage.Contains("\n"))
                strMessage = strMessage.Replace("\n", crlfDefault);
            if (strMessage.Contains("\\n"))
                strMessage = strMessage.Replace("\\n", crlfDefault);
            return strMessage;
        }

        private static MessageBoxImage GetImage(DisplayMessageBoxImage tIcon)
        {
            MessageBoxImage image = MessageBoxImage.None;

            switch (tIcon)
            {
                // Question and Information both map to Asterisk. Any value without a case keeps
                // None.
                case DisplayMessageBoxImage.Question:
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

        private static MessageBoxButton GetButtonType(DisplayMessageBoxButton tBtn)
        {
            MessageBoxButton buttonsType = MessageBoxButton.OK;

            // Only OK and YesNo are mapped. Any other value falls back to OK.
            switch (tBtn)
            {
                case DisplayMessageBoxButton.OK:
                    buttonsType = MessageBoxButton.OK;
                    break;
                case DisplayMessageBoxButton.YesNo:
                    buttonsType = MessageBoxButton.YesNo;
                    break;
            }

            return buttonsType;
        }
    }
}
