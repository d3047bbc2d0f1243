/*
 * Runs as a short-lived WPF process that reads switch=value command-line arguments into static
 * properties, merges theme dictionaries, shows one modal dialog and exits with that dialog's
 * result as the process exit code. Startup hands the arguments to ProcessCommandLineArguments,
 * which picks the dialog by argument count: exactly three shows the RebootForm, and more than
 * three shows a message box built from the parsed values. The static properties are shared state
 * that DisplayMessageWindow also reads, so they are filled before any window is created.
 * ApplyTheme runs before either dialog so that the dialog's styles are already in the merged
 * dictionaries.
 */
using System;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Collections;
using System.Text;
using IxtaVan;

namespace DisplayMessage
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// ProcessCommandLineArguments fills these static properties. DisplayMessageWindow reads
        /// Culture when it localizes its buttons, and ApplyTheme rewrites Theme when the requested
        /// theme is not found.
        /// </summary>
        public static string OSCulture { get => sOSCUlture; set { sOSCUlture = value; } }
        public static string Culture { get { return culture; } set { culture = value; } }
        public static string WindowTitle { get { return windowTitle; } set { windowTitle = value; } }
        public static string Message { get { return message; } set { message = value; } }
        public static string Theme { get { return theme; } set { theme = value; } }
        public static int IconValue { get { return iconValue; } set { iconValue = value; } }
        public static int ButtonType { get { return buttonType; } set { buttonType = value; } }
        public static string MessageId { get { return messageid; } set { messageid = value; } }

        /// <summary>
        /// ProcessCommandLineArguments overwrites culture and iconValue before parsing, so the
        /// arguments or its defaults decide their values, not these initializers.
        /// </summary>
        static string culture = string.Empty;
        static string theme = string.Empty;
        static string windowTitle = string.Empty;
        public static string sOSCUlture = string.Empty;
        public static string message = string.Empty;
        public static string messageid = string.Empty;
        static int iconValue = 0;
        static int buttonType = 0;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string[] args = e.Args;
            // Explicit shutdown keeps the application running when the dialog window closes, so
            // the Shutdown call below is what ends the process, passing the dialog result as the
            // exit code.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            int value = ProcessCommandLineArguments(args);
            // The exit code is the integer MessageBoxResult, the converted RebootForm result, or 0
            // when no dialog was shown.
            Current.Shutdown(value);
        }

        /// <summary>
        /// The result defaults to None (0), the icon to Information (64) and the culture to the
        /// current culture's name. Each argument is then split on '=' and matched as a
        /// case-insensitive switch prefix. Only the text between the first and second '=' is kept,
        /// so '/message=a=b' yields 'a', and arguments without '=' are ignored. Exactly three
        /// arguments read only culture, theme and caption; more than three also read message, icon,
        /// button and message id.
        /// </summary>
        private int ProcessCommandLineArguments(string[] args)
        {
            int retValue = Convert.ToInt32(MessageBoxResult.None);
            IconValue = Convert.ToInt32(MessageBoxImage.Information);
            Culture = CultureInfo.CurrentCulture.Name;

            if (args != null && args.Count() != 0)
            {
                // Arguments will be either 3 or more. If user is sending message, there will be more than 3. If only restart then it will be 3.
                if (args.Count() == 3)
                {
                    foreach (string strArg in args)
                    {
                        string[] lst = strArg.Split('=');
                        if (lst.Length > 1)
                        {
                            // Matching is by prefix, so '/caption=Restart' matches '/caption', and
                            // the first matching branch wins.
                            if (strArg.ToUpperInvariant().StartsWith(Constants.CMDCULTURE, StringComparison.OrdinalIgnoreCase))
                            {
                                Culture = lst[1];
                            }
                            else if (strArg.ToUpperInvariant().StartsWith(Constants.CMDTHEME, StringComparison.OrdinalIgnoreCase))
                            {
                                Theme = lst[1];
                            }
                            else if (strArg.ToUpperInvariant().StartsWith(Constants.WINDOW_TITLE, StringComparison.OrdinalIgnoreCase))
                            {
                                WindowTitle = lst[1];
                            }
                        }
                    }
                    // Properties.Resources lookups use this culture, and an unknown culture name
                    // makes the CultureInfo constructor throw.
                    DisplayMessage.Properties.Resources.Culture = new CultureInfo(Culture);
                }
                else if (args.Count() > 3)
                {
                    foreach (string strArg in args)
                    {
                        string[] lst = strArg.Split('=');
                        if (lst.Length > 1)
                        {
                            if (strArg.ToUpperInvariant().StartsWith(Constants.CMDCULTURE, StringComparison.OrdinalIgnoreCase))
                            {
                                Culture = lst[1];
                            }
                            else if (strArg.ToUpperInvariant().StartsWith(Constants.CMDTHEME, StringComparison.OrdinalIgnoreCase))
                            {
                                Theme = lst[1];
                            }
                            else if (strArg.ToUpperInvariant().StartsWith(Constants.WINDOW_TITLE, StringComparison.OrdinalIgnoreCase))
                            {
                                WindowTitle = lst[1];
                            }
                            else if (strArg.ToUpperInvariant().StartsWith(Constants.MESSAGE, StringComparison.OrdinalIgnoreCase))
                            {
                                Message = lst[1];
                            }
                            else if (strArg.ToUpperInvariant().StartsWith(Constants.ICONVALUE, StringComparison.OrdinalIgnoreCase))
                            {
                                // Convert.ToInt32 throws FormatException for a non-numeric value
                                // such as '/icon=abc'.
                                IconValue = Convert.ToInt32(lst[1].ToString());
                            }
                            else if (strArg.ToUpperInvariant().StartsWith(Constants.BUTTONTYPE, StringComparison.OrdinalIgnoreCase))
                            {
                                ButtonType = Convert.ToInt32(lst[1].ToString());
                            }
                            else if (strArg.ToUpperInvariant().StartsWith(Constants.MESSAGEID, StringComparison.OrdinalIgnoreCase))
                            {
                                MessageId = lst[1];
                            }
                        }
                    }
                    DisplayMessage.Properties.Resources.Culture = new CultureInfo(Culture);
                }
            }

            // Default theme if none is specified
            if (string.IsNullOrEmpty(Theme))
            {
                Theme = Constants.XPStyleTHEME;
            }

            // Apply the specified theme
            ApplyTheme();

            // One or two arguments fall through both branches, so the theme is still applied but
            // no dialog appears and retValue stays None.
            if (args.Count() > 3)
            {
                retValue = Convert.ToInt32(DisplayMessageBasedOnArguments());
            }
            else if (args.Count() == 3)
            {
                RebootForm form = new RebootForm(WindowTitle);
                // ShowDialog returns a nullable bool, and Convert.ToInt32 turns it into 1 for true
                // and 0 for false or null.
                retValue = Convert.ToInt32(form.ShowDialog());
            }

            return retValue;
        }

        /// <summary>
        /// Maps the numeric button and icon codes onto the DisplayMessage enums and shows the
        /// message box. The codes follow the numeric values of WPF's MessageBoxButton and
        /// MessageBoxImage, so 4 is YesNo and 48 is Warning.
        /// </summary>
        public static MessageBoxResult DisplayMessageBasedOnArguments()
        {
            DisplayMessageBoxButton buttms = DisplayMessageBoxButton.OK;
            DisplayMessageBoxImage img = DisplayMessageBoxImage.None;

            // buttontype as 4 represents, display message Yes and No button. Else display default OK button.
            if (ButtonType == 4)
            {
                buttms = DisplayMessageBoxButton.YesNo;
            }
            // 16, 48 and 64 map to Error, Warning and Information. 0 is also treated as
            // Information, and any other value, for example 32, shows no image.
            if (IconValue == 16)
            {
                img = DisplayMessageBoxImage.Error;
            }
            else if (IconValue == 48)
            {
                img = DisplayMessageBoxImage.Warning;
            }
            else if (IconValue == 64)
            {
                img = DisplayMessageBoxImage.Information;
            }
            else if (IconValue == 0)
            {
                img = DisplayMessageBoxImage.Information;
            }
            else
            {
                img = DisplayMessageBoxImage.None;
            }

            string displayMsg = string.Empty;
            // A message id takes priority. The raw /message text is used only when the id is empty
            // or yields no localized string.
            if (!string.IsNullOrEmpty(MessageId))
            {
                displayMsg = SetAndGetLocalizationFromResourceFile(MessageId);
            }

            if (string.IsNullOrEmpty(displayMsg))
            {
                displayMsg = Message;
            }

            // The windowTitle field is passed directly; it holds the same value as WindowTitle.
            return (DisplayMessageBox.Show(displayMsg, windowTitle, buttms, img));
        }

        //ASSUMPTION: LocalizationSupport instance would not have been initalized before this method is called.
        //Closing LocalizationSupport to make sure the current culture resource file is not locked.
        private static string SetAndGetLocalizationFromResourceFile(string resourceId)
        {
            LocalizationSupport.CloseLocalizationInstance();

            // The resource path is the executable's directory plus 'DisplayMessage', for example
            // 'C:\App\DisplayMessage'.
            string displaymessagepath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            LocalizationSupport.resourceFilePath = Path.Combine(displaymessagepath, Constants.DISPLAYMESSAGE);

            // Culture comes from /localization or from the current-culture default, so this lookup
            // follows the same culture as Properties.Resources.
            LocalizationSupport.Culture = Culture;
            LocalizationSupport.AssemblyName = Constants.DISPLAYMESSAGE;

            LocalizationSupport _localizationSupport = LocalizationSupport.GetLocalizationSupportInstance();

            return (_localizationSupport.GetLocalizedString(resourceId));
        }

        /// <summary>
        /// Looks for a compiled 'themes/&lt;Theme&gt;.baml' among the assembly resources and merges
        /// the matching XAML dictionary. When it is absent, the method falls back to XPStyle and
        /// rewrites Theme. It then adds the companion dictionaries each known theme needs; merged
        /// dictionaries added later win for duplicate keys, so the base theme goes in first.
        /// </summary>
        public static void ApplyTheme()
        {
            string selectionAssembly = Assembly.GetExecutingAssembly().Location;
            // Keeps the file name after the last backslash, so 'C:\App\DisplayMessage.exe' gives
            // 'DisplayMessage.exe'; AddResourceDictionary strips the extension.
            string strAssemblyName = selectionAssembly.Substring((selectionAssembly.LastIndexOf('\\') + 1));
            string selectorResourceFile = "Themes/" + Theme + ".xaml";
            // WPF stores XAML pages compiled as .baml, so existence is checked under the .baml
            // name while the pack URI loads the .xaml name.
            string selectorResourceKey = "Themes/" + Theme + ".baml";

            bool resKeyExists = false;

            // Both sides are upper-cased, which makes the check case-insensitive: '/theme=iomdark'
            // finds the same entry as 'IOMDark'.
            string[] resources = GetResourceNames().ToArray().Select(res => res.ToUpperInvariant()).ToArray();

            if (resources.Contains(selectorResourceKey.ToUpperInvariant()))
            {
                resKeyExists = true;
            }

            if (resKeyExists)
            {
                AddResourceDictionary(strAssemblyName, selectorResourceFile);
            }
            else
            {
                Trace.WriteLine("Theme file provided is not available, So loading XPStyle theme instead", TraceEventType.Error.ToString());
                AddResourceDictionary(strAssemblyName, Constants.XPStyleTHEMEXAML);
                // Resetting Theme sends the companion-dictionary checks below into the XPStyle
                // branch.
                Theme = Constants.XPStyleTHEME;
            }

            // A theme that exists but is none of these four names gets only its own dictionary.
            if ((string.Compare(Theme, Constants.IOMDARKTHEME, StringComparison.OrdinalIgnoreCase) == 0) ||
                (string.Compare(Theme, Constants.IOMLIGHTTHEME, StringComparison.OrdinalIgnoreCase) == 0))
            {
                AddResourceDictionary(strAssemblyName, Constants.BUTTONANDMISCXAML);
                AddResourceDictionary(strAssemblyName, Constants.DISPLAYMESSAGEXAML);
            }
            else if (string.Compare(Theme, Constants.AVEVATHEME, StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddResourceDictionary(strAssemblyName, Constants.BUTTONANDMISCXAML_MELNOVO);
                AddResourceDictionary(strAssemblyName, Constants.DISPLAYMESSAGEXAML_MELNOVO);
            }

            if (string.Compare(Theme, Constants.XPStyleTHEME, StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddResourceDictionary(strAssemblyName, Constants.DISPLAYMESSAGEXAML);
            }
        }

        /// <summary>
        /// Lists the keys of the '&lt;assembly name&gt;.g.resources' manifest resource, which is
        /// where WPF keeps compiled XAML entries.
        /// </summary>
        public static string[] GetResourceNames()
        {
            Assembly _assembly = Assembly.GetExecutingAssembly();
            ResourceReader _reader = null;
            string resourceFileName = _assembly.GetName().Name + ".g.resources";

            _reader = new ResourceReader(_assembly.GetManifestResourceStream(resourceFileName));

            return _reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToArray();
        }

        /// <summary>
        /// Turns a component-relative path into a relative pack URI and merges it into the
        /// application resources once. For ('DisplayMessage.exe', 'Themes/XPStyle.xaml') it builds
        /// '/DisplayMessage;component/Themes/XPStyle.xaml'. Empty arguments are ignored. Only
        /// IOException, such as a resource that cannot be located, is caught and traced; other
        /// exceptions propagate.
        /// </summary>
        private static void AddResourceDictionary(string assemblyName, string baseRDPath)
        {
            try
            {
                if (string.IsNullOrEmpty(assemblyName) || string.IsNullOrEmpty(baseRDPath))
                {
                    return;
                }

                if (assemblyName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ||
                assemblyName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    // Removes the four-character '.dll' or '.exe' suffix because the pack URI
                    // needs the assembly's short name.
                    assemblyName = assemblyName.Substring(0, (assemblyName.Length - 4));
                }

                StringBuilder sb = new StringBuilder();
                sb.Append("/");
                sb.Append(assemblyName);
                sb.Append(";component/");
                sb.Append(baseRDPath);

                Uri uri = new Uri(sb.ToString(), UriKind.RelativeOrAbsolute);

                //Avoid adding the same Resource dictionary repetitively.
                if (false == IsApplicationContainsResource(uri))
                {
                    ResourceDictionary rd = new ResourceDictionary();
                    rd.Source = uri;
                    Application.Current.Resources.MergedDictionaries.Add(rd);
                }
            }
            catch (IOException ioe1)
            {
                Trace.WriteLine("Loading theme file - " + baseRDPath + " threw exception" + ioe1.StackTrace.ToString(), TraceEventType.Error.ToString());
            }
        }

        /// <summary>
        /// Source URIs are compared by value, so a dictionary counts as present only when it was
        /// added with an equal relative URI.
        /// </summary>
        private static bool IsApplicationContainsResource(Uri resourceLocater)
        {
            bool bIsContains = false;

            foreach (var res in Application.Current.Resources.MergedDictionaries)
            {
                if (res.Source == resourceLocater)
                {
                    bIsContains = true;
                    break;
                }
            }

            return bIsContains;
        }
    }
}
