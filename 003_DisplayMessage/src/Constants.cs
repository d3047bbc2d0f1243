/*
 * Holds the command-line switch prefixes, theme names and component-relative XAML paths that App
 * uses to parse arguments and merge theme dictionaries. Switches are matched case-insensitively as
 * prefixes of 'switch=value' arguments, and theme names are compared against the /theme value
 * after it is resolved against the compiled resources.
 */
namespace DisplayMessage
{
    public static class Constants
    {
        public static readonly string CMDCULTURE = "/localization";
        public static readonly string CMDTHEME = "/theme";
        public static readonly string IOMDARKTHEME = "IOMDark";
        public static readonly string IOMLIGHTTHEME = "IOMLight";
        /// <summary>
        /// XPStyle is the default and fallback theme, used when /theme is absent or names no
        /// compiled theme.
        /// </summary>
        public static readonly string XPStyleTHEME = "XPStyle";
        public static readonly string AVEVATHEME = "MELNOVO";
        /// <summary>
        /// Paths are relative to the assembly's component root, and AddResourceDictionary prefixes
        /// them with '/&lt;assembly&gt;;component/'.
        /// </summary>
        public static readonly string BUTTONANDMISCXAML = "Themes/ButtonAndMisc.xaml";
        public static readonly string BUTTONANDMISCXAML_MELNOVO = "Themes/ButtonAndMiscMELNOVO.xaml";
        public static readonly string LISTXAML = "Themes/ListBox.xaml";
        public static readonly string XPStyleTHEMEXAML = "Themes/XPStyle.xaml";
        public static readonly string DISPLAYMESSAGEXAML = "Themes/DisplayMessage.xaml";
        public static readonly string DISPLAYMESSAGEXAML_MELNOVO = "Themes/DisplayMessageMELNOVO.xaml";
        public static readonly string SINGLETHEME_XAML = "Themes/SingleTheme.xaml";
        public static readonly string DARKTHEMEXAML = "Themes/IOMDark.xaml";
        public static readonly string LIGHTHEMEXAML = "Themes/IOMLight.xaml";
        public static readonly string DEFAULTLANGUAGE = "DefaultLanguage";
        public static readonly string LANGUAGE_ICON_NAME = "iconname";
        public static readonly string WINDOW_TITLE = "/caption";
        public static readonly string MESSAGE = "/message";
        public static readonly string ICONVALUE = "/icon";
        public static readonly string BUTTONTYPE = "/button";
        public static readonly string MESSAGEID = "/displaymessageid";
        /// <summary>
        /// Serves as the base name of the localization resource file beside the executable and as
        /// LocalizationSupport's assembly name.
        /// </summary>
        public static readonly string DISPLAYMESSAGE = "DisplayMessage";
    }
}
