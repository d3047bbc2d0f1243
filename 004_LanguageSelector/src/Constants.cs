/*
 * String constants shared by the startup, window and view model code: command-line switch
 * prefixes, theme names, pack-relative paths of theme dictionaries, and the XPath and attribute
 * names used to read language entries from setup.xml.
 */
namespace LanguageSelector
{
    /// <summary>
    /// Constant values
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Switch prefixes are matched case-insensitively against each argument before its '=';
        /// /localization expects a numeric LCID such as 1033.
        /// </summary>
        public static readonly string CMDCULTURE = "/localization";
        public static readonly string CMDTHEME = "/theme";
        public static readonly string SetupXmlPath = "/setupxmlpath";
        public static readonly string IOMDARKTHEME = "IOMDark";
        public static readonly string IOMLIGHTTHEME = "IOMLight";
        /// <summary>
        /// Default theme, used when /theme is absent or names no compiled theme dictionary.
        /// </summary>
        public static readonly string XPStyleTHEME = "XPStyle";

        public static readonly string BUTTONANDMISCXAML = "Themes/ButtonAndMisc.xaml";
        public static readonly string BUTTONANDMISCXAML_MELNOVO = "Themes/ButtonAndMiscMELNOVO.xaml";

        public static readonly string LISTXAML  = "Themes/ListBox.xaml";
        public static readonly string XPStyleTHEMEXAML = "Themes/XPStyle.xaml";
        public static readonly string LANGUAGESELECTORXAML  = "Themes/LanguageSelector.xaml";
        public static readonly string LANGUAGESELECTORXAML_MELNOVO = "Themes/LanguageSelectorMELNOVO.xaml";

        public static readonly string DARKTHEMEXAML  = "Themes/IOMDark.xaml";
        public static readonly string LIGHTHEMEXAML  = "Themes/IOMLight.xaml";
        public static readonly string AVEVATHEME_XAML  = "Themes/SingleTheme.xaml";
        public static readonly string AVEVATHEME = "MELNOVO";

        public static readonly string DEFAULTLANGUAGE = "DefaultLanguage";
        /// <summary>
        /// Evaluated relative to the loaded document, so the root element must be mainproduct for
        /// any language to be found.
        /// </summary>
        public static readonly string LOCALIZATION_XMLNODE = "mainproduct/localization/language";
        public static readonly string LANGUAGE_NAME = "name";
        public static readonly string LANGUAGE_DESCRIPTION = "description";
        public static readonly string LANGUAGE_CODE = "code";
        public static readonly string LANGUAGE_ICON_NAME = "iconname";
        public static readonly string WINDOW_TITLE = "/title";

        public static readonly string RESOURCEDLL_NAME = "LanguageSelector.resources.dll";
        /// <summary>
        /// Assembly name handed to LocalizationSupport when a language's strings are loaded.
        /// </summary>
        public static readonly string EXENAME = "LanguageSelector";
    }
}
