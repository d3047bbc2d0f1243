/*
 * Gives a Windows Forms style message box API, with IWin32Window owners and DialogResult results,
 * on top of the same DisplayMessageWindow that DisplayMessageBox uses. Each Show overload converts
 * its arguments in two stages: GetButtonType and GetImage turn the application's enums into
 * Windows Forms enums, and the Translate overloads turn those into WPF enums for ShowCore. The WPF
 * result is then translated back to a DialogResult. Any combination that a Translate overload does
 * not handle throws NotSupportedException instead of falling back to another value.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using NGConfigurator.View;

namespace Configurator.ViewModel
{
    public static class DisplayMessageBoxForms
    {
        #region Default Show Methods

        /// <summary>
        /// Shows the message box (SC version)
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text)
        {
            var result = ShowCore(owner, text);
            // A WPF result other than None, OK, Yes or No makes Translate throw
            // NotSupportedException to the caller.
            return Translate(result);
        }

        /// <summary>
        /// Shows the message box (SC version)
        /// </summary>
        public static DialogResult Show(IWin32Window owner,
                                           string text,
                                           string caption)
        {
            var result = ShowCore(owner, text, caption);
            return Translate(result);
        }

        #endregion

        #region Unsupported Show Methods (This is available in windows forms and so added)

        /// <summary>
        /// Shows the message box (SC version)
        /// </summary>
        public static DialogResult Show(string text, string caption)
        {
            // No owner is passed, so the callback in ShowCore leaves the window as it is.
            var result = ShowCore(null, text, caption);
            return Translate(result);
        }

        /// <summary>
        /// Shows the message box (SC version)
        /// </summary>
        public static DialogResult Show(string text, string caption, DisplayMessageBoxButton buttons)
        {
            // GetButtonType yields only OK or YesNo, so the button Translate call never reaches
            // its throwing default here.
            var result = ShowCore(null, text, caption, Translate(GetButtonType(buttons)));
            return Translate(result);
        }

        /// <summary>
        /// Shows the message box (SC version)
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption, DisplayMessageBoxButton buttons)
        {
            var result = ShowCore(owner, text, caption, Translate(GetButtonType(buttons)));
            return Translate(result);
        }

        /// <summary>
        /// Shows the message box (SC version)
        /// </summary>
        public static DialogResult Show(string text, string caption, DisplayMessageBoxButton buttons, DisplayMessageBoxIcon icon)
        {
            // An icon value that GetImage does not list becomes MessageBoxIcon.None, which
            // ShowCore later turns into Asterisk.
            var result = ShowCore(null, text, caption, Translate(GetButtonType(buttons)), Translate(GetImage(icon)));
            return Translate(result);
        }


        /// <summary>
        /// Shows the message box (SC version)
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption, DisplayMessageBoxButton buttons, DisplayMessageBoxIcon icon)
        {
            var result = ShowCore(owner, text, caption, Translate(GetButtonType(buttons)), Translate(GetImage(icon)));
            return Translate(result);
        }

        /// <summary>
        /// Shows the message box (SC version)
        /// </summary>
        public static DialogResult Show(string text, string caption, DisplayMessageBoxButton buttons, DisplayMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            // The default button is checked against the button set: DisplayMessageBoxButton.YesNo
            // with Button1 gives MessageBoxResult.Yes, as in the detail view's wrap prompts, while
            // OK with Button2 throws NotSupportedException before any window is shown.
            var result = ShowCore(null, text, caption, Translate(GetButtonType(buttons)), Translate(GetImage(icon)), Translate(defaultButton, GetButtonType(buttons)));
            return Translate(result);
        }

        /// <summary>
        /// Shows the message box (SC version)
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption, DisplayMessageBoxButton buttons, DisplayMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            // Same conversions as the overload without an owner, with the owner attached through
            // its native handle in ShowCore.
            var result = ShowCore(owner, text, caption, Translate(GetButtonType(buttons)), Translate(GetImage(icon)), Translate(defaultButton, GetButtonType(buttons)));
            return Translate(result);
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the Windows Forms value for image
        /// </summary>
        private static MessageBoxIcon GetImage(DisplayMessageBoxIcon tIcon)
        {
            // Values outside the listed cases keep MessageBoxIcon.None.
            MessageBoxIcon image = MessageBoxIcon.None;
            switch (tIcon)
            {
                // None maps to Asterisk, so even an explicit None shows the information icon.
                case DisplayMessageBoxIcon.None:
                    image = MessageBoxIcon.Asterisk;
                    break;
                case DisplayMessageBoxIcon.Warning:
                    image = MessageBoxIcon.Exclamation;
                    break;
                case DisplayMessageBoxIcon.Information:
                    image = MessageBoxIcon.Asterisk;
                    break;
                case DisplayMessageBoxIcon.Error:
                    image = MessageBoxIcon.Hand;
                    break;
                case DisplayMessageBoxIcon.Question:
                    image = MessageBoxIcon.Question;
                    break;
            }
            return image;
        }

        /// <summary>
        /// Gets the Windows Forms type for button
        /// </summary>
        private static MessageBoxButtons GetButtonType(DisplayMessageBoxButton tBtn)
        {
            // Unlisted values fall back to OK.
            MessageBoxButtons btn = MessageBoxButtons.OK;
            switch (tBtn)
            {
                case DisplayMessageBoxButton.OK:
                    btn = MessageBoxButtons.OK;
                    break;
                case DisplayMessageBoxButton.YesNo:
                    btn = MessageBoxButtons.YesNo;
                    break;
            }
            return btn;
        }

        /// <summary>
        /// Gets the Windows Forms dialog result for a WPF message box result
        /// </summary>
        private static DialogResult Translate(MessageBoxResult result)
        {
            // Only None, OK, Yes and No are accepted; a result such as Cancel throws
            // NotSupportedException.
            switch (result)
            {
                case MessageBoxResult.None:
                    return DialogResult.None;
                case MessageBoxResult.OK:
                    return DialogResult.OK;
                case MessageBoxResult.Yes:
                    return DialogResult.Yes;
                case MessageBoxResult.No:
                    return DialogResult.No;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the WPF type for button type to Windows Forms value
        /// </summary>
        private static MessageBoxButton Translate(MessageBoxButtons buttons)
        {
            // Only the two button sets that GetButtonType produces are handled; other Windows
            // Forms sets throw.
            switch (buttons)
            {
                case MessageBoxButtons.OK:
                    return MessageBoxButton.OK;
                case MessageBoxButtons.YesNo:
                    return MessageBoxButton.YesNo;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the WPF image type to Windows Forms icon value
        /// </summary>
        private static MessageBoxImage Translate(MessageBoxIcon icon)
        {
            // In Windows Forms, Error and Stop share Hand's value, Warning shares Exclamation's
            // and Information shares Asterisk's, so those names also land in these cases.
            switch (icon)
            {
                case MessageBoxIcon.None:
                    return MessageBoxImage.None;
                case MessageBoxIcon.Hand:
                    return MessageBoxImage.Hand;
                case MessageBoxIcon.Question:
                    return MessageBoxImage.Question;
                case MessageBoxIcon.Exclamation:
                    return MessageBoxImage.Exclamation;
                case MessageBoxIcon.Asterisk:
                    return MessageBoxImage.Asterisk;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the WPF messge box result value
        /// </summary>
        private static MessageBoxResult Translate(MessageBoxDefaultButton defaultButton, MessageBoxButtons buttons)
        {
            // Button1 means the first button of the set, OK or Yes; Button2 exists only for YesNo,
            // where it means No. Button3, or Button2 with OK, throws.
            switch (defaultButton)
            {
                case MessageBoxDefaultButton.Button1:
                    switch (buttons)
                    {
                        case MessageBoxButtons.OK:
                            return MessageBoxResult.OK;
                        case MessageBoxButtons.YesNo:
                            return MessageBoxResult.Yes;
                        default:
                            throw new NotSupportedException();
                    }
                case MessageBoxDefaultButton.Button2:
                    switch (buttons)
                    {
                        case MessageBoxButtons.YesNo:
                            return MessageBoxResult.No;
                        default:
                            throw new NotSupportedException();
                    }
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Overloads without a default button leave defaultResult as None.
        /// </summary>
        private static MessageBoxResult ShowCore(IWin32Window owner, string messageBoxText, string caption = "",
                        MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None,
                        MessageBoxResult defaultResult = MessageBoxResult.None, System.Windows.MessageBoxOptions options = System.Windows.MessageBoxOptions.None)
        {
            // An icon of None is replaced by Asterisk, so the window never receives
            // MessageBoxImage.None from this class.
            if (icon == MessageBoxImage.None) icon = MessageBoxImage.Asterisk;

            // The owner is an IWin32Window rather than a WPF Window, so it is linked through
            // WindowInteropHelper by its native handle; with a null owner the callback does
            // nothing.
            Action<Window> onShow = (messageBoxWindow) =>
                    {
                        if (owner != null)
                        {
                            var wih = new System.Windows.Interop.WindowInteropHelper(messageBoxWindow);
                            wih.Owner = owner.Handle;
                        }
                    };

            return DisplayMessageWindow.Show(onShow, messageBoxText, caption, button, icon, defaultResult);

        }

        #endregion
    }
}
