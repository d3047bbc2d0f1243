using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Interop;
using System.Windows.Threading;

using HorizontalAlignment_Base = System.Windows.HorizontalAlignment;
using MessageBoxButton_Base = System.Windows.MessageBoxButton;
using MessageBoxImage_Base = System.Windows.MessageBoxImage;
using MessageBoxResult_Base = System.Windows.MessageBoxResult;
using VerticalAlignment_Base = System.Windows.VerticalAlignment;
using Visibility_Base = System.Windows.Visibility;

namespace DisplayMessage
{
    /// <summary>
    /// This is our own implementation of the System.Windows.MessageBox
    /// so we can have a OK/Cancel Version
    /// </summary>
    public static class DisplayMessageBox
    {
        #region Methods

        /// <summary>
        /// Sho message box alone with OK button
        /// </summary>
        /// <param name="messageBoxText">message to be display</param>
        /// <returns>Returns message box result</returns>
        public static MessageBoxResult Show(string messageBoxText)
        {
            // Every overload funnels into ShowCore; those without an owner pass null, which leaves
            // the window without an owner.
            MessageBoxResult tResult = ShowCore(null, messageBoxText);
            return tResult;
        }

        /// <summary>
        /// Sho message box alone with OK button
        /// </summary>
        /// <param name="messageBoxText">message to be display</param>
        /// <param name="caption">Title of the window to be displayed</param>
        /// <returns>Returns message box result</returns>
        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            MessageBoxResult tResult = ShowCore(null, messageBoxText, caption);
            return tResult;
        }

        #region using Owner arguments

        /// <summary>
        /// Shos Msg Box with owner windows
        /// </summary>
        /// <param name="owner">owner window</param>
        /// <param name="messageBoxText">message text to be displayed</param>
        /// <returns>returns msg box result</returns>
        public static MessageBoxResult Show(Window owner, string messageBoxText)
        {
            MessageBoxResult tResult = ShowCore(owner, messageBoxText);
            return tResult;
        }

        /// <summary>
        /// Shows msg box with various types of buttons
        /// </summary>
        /// <param name="messageBoxText">message to be displayed</param>
        /// <param name="caption"> Title of the window</param>
        /// <param name="button">options with different type of buttons</param>
        /// <returns>returns msg box result</returns>
        public static MessageBoxResult Show(string messageBoxText, string caption, DisplayMessageBoxButton button)
        {
            MessageBoxResult tResult = ShowCore(null, messageBoxText, caption, button);
            return tResult;
        }

        /// <summary>
        /// Shows msg box with owner box
        /// </summary>
        /// <param name="owner">owner window</param>
        /// <param name="messageBoxText">message to be displayed</param>
        /// <param name="caption"> Title of the window</param>
        /// <returns>returns msg box result</returns>
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption)
        {
            MessageBoxResult tResult = ShowCore(owner, messageBoxText, caption);
            return tResult;
        }

        /// <summary>
        /// Shows msg box with the subsequent types of buttons/icon to be dispalyed
        /// </summary>
        /// <param name="messageBoxText">message to be displayed</param>
        /// <param name="caption">Title of the window</param>
        /// <param name="button">options with different type of buttons</param>
        /// <param name="icon">options with icon to be shown on the window</param>
        /// <returns>returns msg box result</returns>
        public static MessageBoxResult Show(string messageBoxText, string caption, DisplayMessageBoxButton button, DisplayMessageBoxImage icon)
        {
            MessageBoxResult tResult = ShowCore(null, messageBoxText, caption, button, icon);
            return tResult;
        }

        /// <summary>
        /// Shos msgbox with owner window with C an option other than simple OK button Option
        /// </summary>
        /// <param name="owner">owner window</param>
        /// <param name="messageBoxText">message to be displayed</param>
        /// <param name="caption">Title of the window</param>
        /// <param name="button">options with different type of buttons</param>
        /// <returns>returns msg box result</returns>
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, DisplayMessageBoxButton button)
        {
            MessageBoxResult tResult = ShowCore(owner, messageBoxText, caption, button);
            return tResult;
        }

        #endregion

        private static MessageBoxResult ShowCore(
            Window owner, string messageBoxText, string caption = "", DisplayMessageBoxButton button = DisplayMessageBoxButton.OK, DisplayMessageBoxImage icon = DisplayMessageBoxImage.None)

        {
            MessageBoxResult tMsgResult;
            MessageBoxButton_Base tBtn;
            MessageBoxImage_Base tImg;
            // The owner is applied through a callback so DisplayMessageWindow can set it on the
            // window it creates; owner may be null.
            Action<Window> tOwnerSetter = (messageBoxWindow) =>
            {
                messageBoxWindow.Owner = owner;
            };


            // Map this library's enums onto the WPF ones the view model understands.
            tBtn = GetButtonType(button);
            tImg = GetImage(icon);


            // Line breaks are normalized before display; a null message throws inside
            // ModifyMessage.
            tMsgResult = DisplayMessageWindow.Show(tOwnerSetter, ModifyMessage(messageBoxText), caption, tBtn, tImg);
            return tMsgResult;
        }

        /// <summary>
        /// Normalizes line breaks: every \r is dropped, then every \n becomes Environment.NewLine.
        /// Example: "a\r\nb" becomes "a\nb" and then "a\r\nb"; a lone \r as in "a\rb" yields "ab".
        /// A null message throws NullReferenceException.
        /// </summary>
        public static string ModifyMessage(string strMessage)
        {
            string currentNewLine = Environment.NewLine;
            // Removing \r first keeps an existing \r\n from turning into \r\r\n.
            if (strMessage.Contains("\r"))
            {
                strMessage = strMessage.Replace("\r", "");
            }
            if (strMessage.Contains("\n"))
            {
                strMessage = strMessage.Replace("\n", currentNewLine);
            }
            return strMessage;
        }
        /// <summary>
        /// Get image from DisplayMessageBoxImage
        /// </summary>
        /// <param name="tIcon">DisplayMessageBoxImage</param>
        /// <returns>image in MessageBoxImage type</returns>
        private static MessageBoxImage_Base GetImage(DisplayMessageBoxImage tIcon)
        {
            // Values not listed below keep None.
            MessageBoxImage_Base tImage = MessageBoxImage_Base.None;
            switch (tIcon)
            {
                case DisplayMessageBoxImage.None:
                    tImage = MessageBoxImage_Base.None;
                    break;
                case DisplayMessageBoxImage.Warning:
                    tImage = MessageBoxImage_Base.Warning;
                    break;
                case DisplayMessageBoxImage.Information:
                    tImage = MessageBoxImage_Base.Information;
                    break;
                case DisplayMessageBoxImage.Error:
                    tImage = MessageBoxImage_Base.Error;
                    break;
                default:
                    break;
            }
            return tImage;
        }
        /// <summary>
        /// Function to get type of buttons used
        /// </summary>
        /// <param name="tBtn">enum DisplayMessageBoxButton</param>
        /// <returns>type of buttons</returns>
        private static MessageBoxButton_Base GetButtonType(DisplayMessageBoxButton tBtn)
        {
            // Any value other than YesNo, including undefined ones, yields OK.
            MessageBoxButton_Base tBase = MessageBoxButton_Base.OK;
            switch (tBtn)
            {
                case DisplayMessageBoxButton.OK:
                    tBase = MessageBoxButton_Base.OK;
                    break;
                case DisplayMessageBoxButton.YesNo:
                    tBase = MessageBoxButton_Base.YesNo;
                    break;
                default:
                    break;
            }
            return tBase;
        }

        #endregion
    }
}
