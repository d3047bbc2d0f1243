/*
 * Holds the string constants for command line switches, theme names, theme resource paths and
 * plugin-related keys. They are static readonly fields, so callers read the values at run time
 * instead of copying them in at compile time.
 */
namespace Configurator.Common
{
    /// <summary>
    /// Constants class consiting all the constants used by the Configurator.
    /// </summary>
    public static class Constants
    {
        #region "Command line constants"

        /// <summary>
        /// STANDALONEREFERENCENAME and STANDALONEMODE hold the same text.
        /// </summary>
        public static readonly string STANDALONEREFERENCENAME = "Standalone";
        public static readonly string CMDCULTURE = "/culture";
        public static readonly string CMDTHEME = "/theme";
        #endregion

        public static readonly string DEFAULTLANGUAGE = "DefaultLanguage";
        public static readonly string STANDALONEMODE = "Standalone";

        public static readonly string XPTHEME = "XPStyle";
        public static readonly string IOMDARKTHEME = "IOMDark";
        public static readonly string IOMLIGHTTHEME = "IOMLight";

        /// <summary>
        /// These are plain path strings; nothing here checks that the files exist.
        /// </summary>
        public static readonly string NGCONFIGURATORXAML = "/Themes/NGConfigurator.xaml";
        public static readonly string DARKTHEMEXAML = "/Themes/IOMDark.xaml";
        public static readonly string LIGHTTHEMEXAML = "/Themes/IOMLight.xaml";
        public static readonly string CHECKBOX_XP_THEME = "/Themes/CheckBoxXP.xaml";
        public static readonly string XP_THEME = "/Themes/XPStyle.xaml";
        public static readonly string CHECKBOX_DARK_LIGHT_THEME = "/Themes/CheckBox.xaml";
        public static readonly string BUTTONANDMISC_DARK_LIGHT_XAML = "/Themes/ButtonAndMisc.xaml";


        public static readonly string DependentPlugins = "DependentPlugins";
        /// <summary>
        /// The field name PluginNotFound differs in case from its value "PlugInNotFound", so a
        /// case-sensitive comparison must use this field and not a retyped name.
        /// </summary>
        public static readonly string PluginNotFound = "PlugInNotFound";
        public static readonly string Except = "Except";
    }
}
