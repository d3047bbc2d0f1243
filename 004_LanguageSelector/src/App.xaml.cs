/*
 * Startup for the language selector: it reads switches of the form /name=value from the command
 * line into static properties, merges theme resource dictionaries into the application resources,
 * and ends the process with -1 if a theme dictionary fails to load or no setup path was given.
 * Application_Startup sets the order: ExePath and OSCulture first, then argument parsing, the
 * theme default, ApplyTheme, the error flag check, and argument validation. The static properties
 * are the shared state that MainWindow and the view model read later. They use Culture as a
 * numeric LCID and SetupXmlPath as the folder holding setup.xml. A class handler moves keyboard
 * focus into each window once it has loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Input;

namespace LanguageSelector
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Backing fields for the static properties below; all start empty, and an empty Theme or
        /// SetupXmlPath after parsing leads to the XPStyle default or to the exit in
        /// ValidateArguments.
        /// </summary>
        private static string culture = string.Empty;
        private static string theme = string.Empty;
        /// <summary>
        /// Set only by AddResourceDictionary when a theme dictionary throws IOException;
        /// Application_Startup reads it right after ApplyTheme and exits with -1.
        /// </summary>
        private static bool isExceptionOccured = false;
        private static string setupXmlPath = string.Empty;
        private static string exePath = string.Empty;
        private static string windowTitle = string.Empty;
        /// <summary>
        /// Public field that OSCulture wraps, so writing either changes the other; it holds the OS
        /// culture name, such as en-US, not a numeric LCID.
        /// </summary>
        static public string  sOSCUlture = string.Empty;


        static public string OSCulture
        {
            get
            {
                return App.sOSCUlture;
            }

            set
            {
                App.sOSCUlture = value;
            }
        }

        

            /// <summary>
            /// Holds the /localization value when given, otherwise the current culture name;
            /// MainWindow and ProcessCommandArguments parse it as an unsigned LCID, so a name such
            /// as en-US fails that parse.
            /// </summary>
            static public string Culture
        {
            get
            {
                return App.culture;
            }

            set
            {
                App.culture = value;
            }
        }
        static public string WindowTitle
        {
            get
            {
                return App.windowTitle;
            }

            set
            {
                App.windowTitle = value;
            }
        }
        static public string Theme
        {
            get
            {
                return App.theme;
            }

            set
            {
                App.theme = value;
            }
        }

        /// <summary>
        /// Folder named by /setupxmlpath; the view model appends setup.xml to its full path.
        /// </summary>
        static public string SetupXmlPath
        {
            get
            {
                return setupXmlPath;
            }

            set
            {
                setupXmlPath = value;
            }
        }

        /// <summary>
        /// Directory of the running assembly, set first in Application_Startup; the view model
        /// builds language icon paths under its Lang subfolder.
        /// </summary>
        static public string ExePath
        {
            get
            {
                return exePath;
            }

            set
            {
                exePath = value;
            }
        }

        /// <summary>
        /// Set to -1 by ValidateArguments and passed to Environment.Exit; a normal run gets its
        /// exit code from the Shutdown calls in MainWindow instead.
        /// </summary>
        static public int Exit_Code
        {
            get;
            set;
        }
        private void Application_Exit(object sender, ExitEventArgs e)  { }

        /// <summary>
        /// Application start event
        /// </summary>
        /// <param name="sender">Application Startup sender</param>
        /// <param name="e">Evnet Args for starup</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Must run before any window exists, since the view model reads ExePath while parsing
            // setup.xml.
            ExePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            OSCulture = CultureInfo.CurrentCulture.Name;
            // Registered once for the Window class, so the focus handler runs for every window the
            // application loads, not just MainWindow.
            EventManager.RegisterClassHandler(typeof(Window), Window.LoadedEvent, new RoutedEventHandler(WindowLoaded));
            ProcessCommandArguments(e.Args);
            // ProcessCommandArguments runs first so a /theme switch can set Theme; the XPStyle
            // default applies only when none was given.
            if (string.IsNullOrEmpty(Theme))
            {
                Theme = Constants.XPStyleTHEME;
            }
            ApplyTheme();
            // ApplyTheme reports load failures through the static flag rather than by throwing, so
            // this check has to follow it directly.
            if(isExceptionOccured)
            {
                Environment.Exit(-1);
            }
            ValidateArguments();
        }

        /// <summary>
        /// Window Loaded event
        /// </summary>
        /// <param name="sender">Window Loaded sender</param>
        /// <param name="e">Evnet Args for WindowLoaded</param>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded is a direct routed event, so Source is the window that raised it.
            Window wnd = e.Source as Window;
            System.Threading.Thread.Sleep(100);
            // Invoke from the window's own dispatcher thread runs the delegate at once; it moves
            // focus to the first focusable element in tab order.
            wnd.Dispatcher.Invoke(new Action(() =>
            {
                wnd.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }));
        }


        /// <summary>
        /// Get embedded resources in assembly
        /// </summary>
        /// <returns>string array of resource names</returns>
        public static string[] GetResourceNames()
        {
            var assembly = Assembly.GetExecutingAssembly();
            // WPF compiles XAML pages into BAML stored in this resource, keyed by their relative
            // paths, which is what ApplyTheme searches.
            var resourcesName = assembly.GetName().Name + ".g.resources";
            return new System.Resources.ResourceReader(assembly.GetManifestResourceStream(resourcesName))
                .Cast<DictionaryEntry>()
                .Select(entry => (string)entry.Key)
                .ToArray();
        }

        /// <summary>
        /// Method to add the App Resource Dictionary at runtime
        /// </summary>
        /// <param name="assemblyName">name of the assembly</param>
        /// <param name="baseRDPath">path of RD resource</param>
        private static void AddResourceDictionary(string assemblyName, string baseRDPath)
        {
            {
                try
                {
                    if (string.IsNullOrEmpty(assemblyName) || string.IsNullOrEmpty(baseRDPath))
                        return;

                    // Strips the four-character extension so the name fits the pack URI form; for
                    // LanguageSelector.exe the URI becomes
                    // /LanguageSelector;component/Themes/XPStyle.xaml.
                    if (assemblyName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || assemblyName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                        assemblyName = assemblyName.Substring(0, assemblyName.Length - 4);

                    StringBuilder urlString = new StringBuilder();
                    urlString.Append("/");
                    urlString.Append(assemblyName);
                    urlString.Append(";component/");
                    urlString.Append(baseRDPath);

                    Uri resourceLocater = new Uri(urlString.ToString(), UriKind.RelativeOrAbsolute);

                    // Skips a dictionary already merged with the same URI, so repeated calls for a
                    // shared dictionary add it only once.
                    if (!IsApplicationContainsResource(resourceLocater))
                    {
                        ResourceDictionary resourceDictionary = new ResourceDictionary();
                        resourceDictionary.Source = resourceLocater;
                        Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
                    }
                }
                catch (System.IO.IOException ex)
                {
                    // Only IOException is caught; it is logged, shown to the user and recorded in
                    // isExceptionOccured so Application_Startup can exit after ApplyTheme returns.
                    Trace.WriteLine("Loading theme file - " + baseRDPath + " threw exception" + ex.StackTrace.ToString(), System.Diagnostics.TraceEventType.Error.ToString());
                    System.Windows.MessageBox.Show("Exception occured while loading the themes, Application will exit", LanguageSelector.Properties.Resources.WindowTitle);
                    isExceptionOccured = true;
                }

            }
        }

        /// <summary>
        /// checks if application contains resource.
        /// </summary>
        /// <param name="resourceLocater">uri path of resource to check</param>
        /// <returns>bool true if available, false otherwise</returns>
        private static bool IsApplicationContainsResource(Uri resourceLocater)
        {
            bool result = false;
            // Linear scan comparing each merged dictionary's Source with the candidate by Uri
            // equality; dictionaries with no Source never match.
            foreach (ResourceDictionary rd in Application.Current.Resources.MergedDictionaries)
            {
                if (rd.Source == resourceLocater)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Validates command line arguments
        /// </summary>
        public static void ValidateArguments()
        {
            if (string.IsNullOrEmpty(SetupXmlPath))
            {
                Exit_Code = -1;
                // Shutdown would still let WPF open the StartupUri window, whose view model throws
                // on the empty path; the process ends here, as on a theme error.
                Environment.Exit(Exit_Code);
            }
        }

        /// <summary>
        /// Process the command line arguments
        /// </summary>
        /// <param name="args">Command Line Arguments</param>
        public static void ProcessCommandArguments(string[] args)
        {
            // Default taken before parsing, a culture name such as en-US, replaced only if a
            // /localization switch is present.
            Culture = System.Globalization.CultureInfo.CurrentCulture.Name;
            // With no arguments the resource culture is left unchanged; the LCID conversion below
            // only runs when at least one argument was passed.
            if (args != null && args.Count() != 0)
            {
                foreach (string str in args)
                {
                    // Arguments without '=' are ignored; for a value that itself contains '=',
                    // only the text up to the second '=' is kept.
                    string[] argument = str.Split('=');
                    if (argument.Length > 1)
                    {
                        // Each switch matches by case-insensitive prefix and the first match wins,
                        // so a /theme argument never reaches the /title check.
                        if (str.ToUpperInvariant().StartsWith(Constants.SetupXmlPath, StringComparison.OrdinalIgnoreCase))
                        {
                            SetupXmlPath = argument[1];
                        }
                        else if (str.ToUpperInvariant().StartsWith(Constants.CMDCULTURE, StringComparison.OrdinalIgnoreCase))
                        {
                            Culture = argument[1];
                        }
                        else if (str.ToUpperInvariant().StartsWith(Constants.CMDTHEME, StringComparison.OrdinalIgnoreCase))
                        {
                            Theme = argument[1];
                        }
                        else if (str.ToUpperInvariant().StartsWith(Constants.WINDOW_TITLE, StringComparison.OrdinalIgnoreCase))
                        {
                            WindowTitle = argument[1];
                        }
                    }
                }

                // TryParse writes 0 when it fails, hence the reset: /localization=1031 gives
                // culture 1031, while the default en-US gives 1033.
                uint nCultureNo = 1033;
                if (!UInt32.TryParse(Culture, out nCultureNo))
                    nCultureNo = 1033;
                LanguageSelector.Properties.Resources.Culture = new System.Globalization.CultureInfo((int)nCultureNo);
            }
        }

        /// <summary>
        /// Method to apply theme for the current application
        /// </summary>
        public static void ApplyTheme()
        {
            string executingAssembly = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // File name after the last backslash, e.g. LanguageSelector.exe, which
            // AddResourceDictionary turns into the pack URI assembly name.
            string exeName = executingAssembly.Substring(executingAssembly.LastIndexOf('\\') + 1);

            // The .xaml path is what gets merged, but presence is checked with the .baml path
            // because the compiled resource holds BAML entries.
            string themeXamlName = "Themes/" + Theme + ".xaml";
            string themeBamlName = "Themes/" + Theme + ".baml";

            string[] resources = GetResourceNames();
            bool bFound = false;
            // Both sides are upper-cased, so the check ignores case in the /theme value and in the
            // stored keys; /theme=iomdark matches an IOMDark entry.
            if (resources.Select(res => res.ToUpperInvariant()).ToArray().Contains(themeBamlName.ToUpperInvariant()))
            {
                bFound = true;
            }
            if (bFound)
            {
                AddResourceDictionary(exeName, themeXamlName);
            }
            else
            {                
                // An unknown theme falls back to XPStyle, and the field is reset so the checks
                // below take the XPStyle branch.
                Trace.WriteLine("Theme file provided is not available, So loading XPStyle theme instead", TraceEventType.Error.ToString());                
                AddResourceDictionary(exeName, Constants.XPStyleTHEMEXAML);
                theme = Constants.XPStyleTHEME;
            }
            // IOMDark and IOMLight share one button and selector dictionary pair, MELNOVO has its
            // own, and XPStyle takes only the selector dictionary.
            if (string.Compare(Theme, Constants.IOMDARKTHEME, StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(theme, Constants.IOMLIGHTTHEME, StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddResourceDictionary(exeName, Constants.BUTTONANDMISCXAML);
                AddResourceDictionary(exeName, Constants.LANGUAGESELECTORXAML);
            }
            else if (string.Compare(theme, Constants.AVEVATHEME, StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddResourceDictionary(exeName, Constants.BUTTONANDMISCXAML_MELNOVO);
                AddResourceDictionary(exeName, Constants.LANGUAGESELECTORXAML_MELNOVO);
            }

            if (string.Compare(Theme, Constants.XPStyleTHEME, StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddResourceDictionary(exeName, Constants.LANGUAGESELECTORXAML);
            }

            // The ListBox dictionary is merged last for every theme, after the theme and its extra
            // dictionaries.
            AddResourceDictionary(exeName, Constants.LISTXAML);


        }
    }
}
