namespace DisplayMessage
{
	/// <summary>
	/// This class contains all the constant variables that are used in DisplayMessageMain
	/// </summary>
	/// <remarks>
	/// The values are declared as static readonly so that they remain constant throughout the execution of this program
	/// </remarks>
	public static class Constants
	{
		/// <summary>
		/// Command line argument to read the culture from
		/// </summary>
		public static readonly string CMDCULTURE = "/localization";

		/// <summary>
		/// Command line argument to read the theme from
		/// </summary>
		public static readonly string CMDTHEME = "/theme";

		/// <summary>
		/// Keeping it for backward compatibility
		/// </summary>
		public static readonly string IOMDARKTHEME = "IOMDark";

		/// <summary>
		/// Keeping it for backward compatibility.
		/// </summary>
		public static readonly string IOMLIGHTTHEME = "IOMLight";

		/// <summary>
		/// The default theme used.
		/// </summary>
		public static readonly string XPStyleTHEME = "XPStyle";

		/// <summary>
		/// The style dictionary used by our buttons
		/// </summary>
		public static readonly string BUTTONANDMISCXAML = "Themes/ButtonAndMisc.xaml";

		/// <summary>
		/// The style dictionary used by list boxes
		/// </summary>
		public static readonly string LISTXAML = "Themes/ListBox.xaml";

		/// <summary>
		/// The default style dictionary used by our buttons
		/// </summary>
		public static readonly string XPStyleTHEMEXAML = "Themes/XPStyle.xaml";

		/// <summary>
		/// The style dictionary used by DisplayMessage
		/// </summary>
		public static readonly string DISPLAYMESSAGEXAML = "Themes/DisplayMessage.xaml";

		/// <summary>
		/// The dark theme style dictionary 
		/// </summary>
		public static readonly string DARKTHEMEXAML = "Themes/IOMDark.xaml";

		/// <summary>
		/// The light style dictionary 
		/// </summary>
		public static readonly string LIGHTHEMEXAML = "Themes/IOMLight.xaml";

		/// <summary>
		/// The global config
		/// </summary>
		public static readonly string DEFAULTLANGUAGE = "DefaultLanguage";

		/// <summary>
		/// Specifies the icon name setting
		/// </summary>
		public static readonly string LANGUAGE_ICON_NAME = "iconname";

		/// <summary>
		/// Specifies the title of the window for display message
		/// </summary>
		public static readonly string WINDOW_TITLE = "/caption";

		/// <summary>
		/// Specifies the message of the window for display message
		/// </summary>
		public static readonly string MESSAGE = "/message";

		/// <summary>
		/// Specifies the icon of the MessageBox for display message
		/// </summary>
		public static readonly string ICONVALUE = "/icon";

		/// <summary>
		/// Specifies the button of the MessageBox for display message
		/// </summary>
		public static readonly string BUTTONTYPE = "/button";
	}
}
