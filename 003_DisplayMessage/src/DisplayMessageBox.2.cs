namespace DisplayMessage
{
	using System;
	using System.Linq;
	using System.Windows;

	/// <summary>
	/// Static facade that maps this program's button and icon enums onto the WPF ones and shows the
	/// message in DisplayMessageWindow, not in the system MessageBox.
	/// </summary>
	public static class DisplayMessageBox
	{


		/// Displays a message box that has a message and that returns a result.
		///
		/// A System.String that specifies the text to display.
		/// A System.Windows.MessageBoxResult value that indicates which message box button is clicked by the user.
		/// The message box is always displayed in front of all the windows of its application.
		public static MessageBoxResult Show(string messageBoxText)
		{
			// With no owner, the dialog is still modal, but it is not tied to any window.
			return ShowCore(null, messageBoxText);
		}

		/// Displays a message box that has a message, title bar caption; and that returns a result.
		///
		/// A System.String that specifies the text to display.
		/// A System.String that specifies the title bar caption to display.
		/// A System.Windows.MessageBoxResult value that indicates which message box button is clicked by the user.
		/// The message box is always displayed in front of all the windows of its application.
		public static MessageBoxResult Show(string messageBoxText, string caption)
		{
			return ShowCore(null, messageBoxText, caption);
		}

		/// Displays a message box in front of the specified window. The message box displays a message.
		///
		/// System.Windows.Window that represents the owner window of the message box.
		/// A System.String that specifies the text to display.
		/// A System.Windows.MessageBoxResult value that indicates which message box button is clicked by the user.
		/// The message box is always displayed in front of all the windows of its application.
		public static MessageBoxResult Show(Window owner, string messageBoxText)
		{
			return ShowCore(owner, messageBoxText);
		}

		/// Displays a message box that has a message, title bar caption, and button; and that returns a result.
		///
		/// A System.String that specifies the text to display.
		/// A System.String that specifies the title bar caption to display.
		/// A DisplayMessageBoxButton value that specifies which button or buttons to display.
		/// A System.Windows.MessageBoxResult value that indicates which message box button is clicked by the user.
		/// The message box is always displayed in front of all the windows of its application.
		public static MessageBoxResult Show(string messageBoxText, string caption, DisplayMessageBoxButton button)
		{
			return ShowCore(null, messageBoxText, caption, button);
		}

		/// Displays a message box in front of the specified window. The message box displays a message and title bar caption; and it returns a result.
		///
		/// System.Windows.Window that represents the owner window of the message box.
		/// A System.String that specifies the text to display.
		/// A System.String that specifies the title bar caption to display.
		/// A System.Windows.MessageBoxResult value that indicates which message box button is clicked by the user.
		/// The message box is always displayed in front of all the windows of its application.
		public static MessageBoxResult Show(Window owner, string messageBoxText, string caption)
		{
			return ShowCore(owner, messageBoxText, caption);
		}

		/// Displays a message box that has a message, title bar caption, button and icon; and that returns a result.
		///
		/// A System.String that specifies the text to display.
		/// A System.String that specifies the title bar caption to display.
		/// A DisplayMessageBoxButton value that specifies which button or buttons to display.
		/// A DisplayMessageBoxImage value that specifies the icon to display.
		/// A System.Windows.MessageBoxResult value that indicates which message box button is clicked by the user.
		/// The message box is always displayed in front of all the windows of its application.
		public static MessageBoxResult Show(string messageBoxText, string caption, DisplayMessageBoxButton button, DisplayMessageBoxImage icon)
		{
			return ShowCore(null, messageBoxText, caption, button, icon);
		}

		/// Displays a message box in front of the specified window. The message box displays a message, title bar caption, and button; and it returns a result.
		///
		/// System.Windows.Window that represents the owner window of the message box.
		/// A System.String that specifies the text to display.
		/// A System.String that specifies the title bar caption to display.
		/// A DisplayMessageBoxButton value that specifies which button or buttons to display.
		/// A System.Windows.MessageBoxResult value that indicates which message box button is clicked by the user.
		/// The message box is always displayed in front of all the windows of its application.
		public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, DisplayMessageBoxButton button)
		{
			return ShowCore(owner, messageBoxText, caption, button);
		}

		/// Passes the parameters to the message window, converting the button and icon enums to the ones it displays.
		///
		///The owner.
		///The messageBox message.
		///The caption.
		///The button.
		///The icon.
		///messageBoxResult
		private static MessageBoxResult ShowCore(Window owner, string messageBoxText, string caption = "",
			DisplayMessageBoxButton button = DisplayMessageBoxButton.OK, DisplayMessageBoxImage icon = DisplayMessageBoxImage.None)
		{
			// The mapping never throws. Any value outside the known members falls back to OK here
			// and to no icon below.
			MessageBoxButton newButton = GetButtonType(button);
			MessageBoxImage newIcon = GetImage(icon);


			// Setting the owner goes through a callback because the window is only created inside
			// Show. Passing null clears the owner, which is valid for Window.Owner.
			return DisplayMessageWindow.Show(messageBoxWindow => messageBoxWindow.Owner = owner,
			ModifyMessage(messageBoxText), caption, newButton, newIcon);
		}

		/// Formats the message, Replaces carriagereturn and newline characters, replaces only newline character with environment.NewLine
		///
		///The message string to convert.
		///A string that contains multilines.
		public static string ModifyMessage(string strMessage)
		{
			string strEnvironmentNewLine = Environment.NewLine;

			// Every CR is removed first and every LF is then turned into Environment.NewLine. With
			// that order "a\r\nb", "a\nb" and "a\rb" come out as "a" + NewLine + "b", "a" +
			// NewLine + "b" and "ab". Reversing the order would strip the CR that NewLine itself
			// contains.
			if (strMessage.Contains("" + (char)13))
			{
				strMessage = strMessage.Replace("" + (char)13, "");
			}

			if (strMessage.Contains("" + (char)10))
			{
				strMessage = strMessage.Replace("" + (char)10, strEnvironmentNewLine);
			}
			return strMessage;
		}

		/// Gets the Type of Image to display in the message box corresponding to the Icon value provided
		///
		///The type of icon to display. This is a value of the DisplayMessageBoxImage enumeration.
		/// The Enum type of the image to be displayed
		private static MessageBoxImage GetImage(DisplayMessageBoxImage tIcon)
		{
			// Default Icon to be displayed
			MessageBoxImage imgToReturn = MessageBoxImage.None;

			// Each DisplayMessageBoxImage member has the same numeric value as the WPF member it
			// maps to: Exclamation 48, Asterisk 64, Hand 16. A cast would give the same result,
			// but the switch also turns unknown values into None.
			switch (tIcon)
			{
				case DisplayMessageBoxImage.None:
					imgToReturn = MessageBoxImage.None;
					break;

				// Takes DisplayMessageBoxImage.Warning to MessageBoxImage.Exclamation
				case DisplayMessageBoxImage.Warning:
					imgToReturn = MessageBoxImage.Exclamation;
					break;

				// Takes DisplayMessageBoxImage.Information to MessageBoxImage.Asterisk
				case DisplayMessageBoxImage.Information:
					imgToReturn = MessageBoxImage.Asterisk;
					break;

				// Takes DisplayMessageBoxImage.Error to MessageBoxImage.Hand
				case DisplayMessageBoxImage.Error:
					imgToReturn = MessageBoxImage.Hand;
					break;
			}
			return imgToReturn;
		}

		/// returns the MSGBox like button type 
		///
		///this Parameter takes the values from the DisplayMessageBoxButton enumeration viz - OK, Yes and No, OtherWise default Ok
		/// Returns the matching MessageBoxButton
		private static MessageBoxButton GetButtonType(DisplayMessageBoxButton tBtn)
		{
			// Default Button type is MessageBoxButton.OK
			MessageBoxButton btnTypeToReturn = MessageBoxButton.OK;

			// YesNo is 4 in both enums. Values with no case, such as a raw 1 for OKCancel, fall
			// back to OK.
			switch (tBtn)
			{
				case DisplayMessageBoxButton.OK:
					btnTypeToReturn = MessageBoxButton.OK;
					break;

				case DisplayMessageBoxButton.YesNo:
					btnTypeToReturn = MessageBoxButton.YesNo;
					break;
			}
			return btnTypeToReturn;
		}
	}
}
