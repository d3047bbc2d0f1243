/*
 * Starts the WPF application: Application_Startup reads culture and theme from key=value
 * command-line arguments, sets the UI culture, replaces the XP theme with a requested one if
 * needed, runs Program.ProgramMain and then shuts down. Theme changes work on
 * Application.Current.Resources.MergedDictionaries. GetResourceNames lists the compiled
 * .g.resources entries of an assembly. AddResourceDictionary merges a dictionary by relative pack
 * URI unless one with the same Source is already merged, and RemoveFromResourceDictionary drops a
 * merged XP dictionary. An IOException while adding or removing a dictionary shows a message and
 * sets a static flag that stops ProgramMain from running.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using Configurator.Common;

namespace Configurator
{
    public partial class App : System.Windows.Application
    {
#region private members
        /// <summary>
        /// Backing store for Culture. ProcessCommandArguments sets it on every call, first to the
        /// current culture name, before Application_Startup reads it.
        /// </summary>
        private static string culture = string.Empty;
        private static string theme = string.Empty;
        /// <summary>
        /// Set when a theme dictionary throws IOException during add or remove. Once it is true,
        /// Application_Startup skips ProgramMain and goes straight to shutdown.
        /// </summary>
        private static bool isExceptionOccured = false;
        /// <summary>
        /// Shared message helper, used here only to show the theme error messages from the catch
        /// blocks.
        /// </summary>
        private static Configurator.Common.MessageHandler rm = new Configurator.Common.MessageHandler(false);
#endregion

#region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public App()
        {
        }
        #endregion
#region Method
        /// <summary>
        /// Method to be call when application starts
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            CustomLogger.LogTrace("Function Application_Startup Begin");
            // The raw arguments, including any culture and theme entries, are passed on unchanged
            // to ProgramMain.
            string[] args = e.Args;
            //Validate command arguments
            ProcessCommandArguments(e.Args);
            //Setting current culture
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Culture);
            //Validating and setting theme. If it is not the XP theme then the requested theme is applied
            if (string.IsNullOrEmpty(Theme))
            {
                // An absent or empty theme falls back to the XP theme, which needs no ApplyTheme
                // call.
                Theme = Common.Constants.XPTHEME;
            }

            // The comparison ignores case, so any casing of the XP theme name also skips
            // ApplyTheme.
            if (string.Compare(Theme, Common.Constants.XPTHEME, true) != 0)
            {
                // A null path makes ApplyTheme look for the theme among this executing assembly's
                // resources.
                ApplyTheme(Theme,null);
            }
            
            //Start the program
            if (!isExceptionOccured)
            {
                // ProgramMain runs inside the Startup handler, so the cleanup and shutdown below
                // happen only after it returns.
                Configurator.Program.ProgramMain(args);
            }
            // Forces a full collection and waits for pending finalizers, so finalizers of objects
            // released by ProgramMain run before Shutdown.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            GC.WaitForPendingFinalizers();
            // Shutdown is reached whether or not ProgramMain ran, so a theme error ends the
            // application here.
            Current.Shutdown();
            CustomLogger.LogTrace("Function Application_Startup End");
        }
#endregion

#region Public Methods
        /// <summary>
        /// Method to process any command line arguments
        /// </summary>
        /// <param name="args"></param>
        public static void ProcessCommandArguments(string[] args)
        {
            CustomLogger.LogTrace("Function ProcessCommandArguments Begin");
            // Culture is reset to the current culture name on each call, so without a culture
            // argument the UI culture does not change.
            Culture = System.Globalization.CultureInfo.CurrentCulture.Name;

            // Null or empty args return here with only Culture set; Theme keeps its earlier value,
            // which is empty at startup.
            if (args == null || args.Count() == 0)
            {
                return;
            }

            string[] splitstring;
            foreach (string argument in args)
            {
                // Only arguments that contain '=' are considered, and text after a second '=' is
                // dropped: for example, "x=b=c" gives the value "b".
                splitstring = argument.Split('=');
                if (splitstring.Length > 1)
                { 
                    // The match is a case-insensitive prefix test on the whole argument, so the
                    // constant must cover everything before the value. A later argument of the
                    // same kind overwrites an earlier one.
                    if (argument.ToUpperInvariant().StartsWith(Common.Constants.CMDCULTURE, StringComparison.OrdinalIgnoreCase))
                    {
                        Culture = ValidateCulture(splitstring[1]);
                        CustomLogger.LogTrace("Function ProcessCommandArguments: CMDCULTURE");
                    }
                    else if (argument.ToUpperInvariant().StartsWith(Common.Constants.CMDTHEME, StringComparison.OrdinalIgnoreCase))
                    {
                        // The theme value is not checked here; ApplyTheme later looks for it among
                        // the embedded resources.
                        Theme = splitstring[1];
                        CustomLogger.LogTrace("Function ProcessCommandArguments: CMDTHEME");
                    }
                }
            }
            CustomLogger.LogTrace("Function ProcessCommandArguments End");
        }
#endregion
        /// <summary>
        /// Returns the value only when it exactly matches one of five culture names, because the
        /// switch is case-sensitive. Anything else, including null or empty, gives en-US: for
        /// example, "fr-FR" stays "fr-FR" and "fr-fr" becomes "en-US".
        /// </summary>
        private static string ValidateCulture(string CmdArgumentValue)
        {
            CustomLogger.LogTrace("Function ValidateCulture Begin");
            string defaultCulture = "en-US";
            if (!string.IsNullOrEmpty(CmdArgumentValue))
	        {
                switch (CmdArgumentValue)
                {
                    case "en-US":
                    case "fr-FR":
                    case "de-DE":
                    case "ja-JP":
                    case "zh-CHS":
                        return CmdArgumentValue;
                    default:
                        return defaultCulture;
                }
            }
            CustomLogger.LogTrace("Function ValidateCulture End");
            return defaultCulture;
        }

        /// <summary>
        /// Static, so one process-wide culture name is shared between argument parsing and startup.
        /// </summary>
        public static string Culture
        {
            set
            {
                culture = value;
            }

            get
            {

                return culture;
            }
        } 

        public static string Theme
        {
            set
            {
                theme = value;
            }

            get
            {
                return theme;
            }
        }

        /// <summary>
        /// Merges every resource of the given plug-in assembly whose name contains the
        /// case-sensitive text "themes/". Any exception is logged and swallowed, and dictionaries
        /// merged before the failure stay in place.
        /// </summary>
        public static void LoadThemeRelatedResources(string assemblyPath)
        {
            CustomLogger.LogTrace("Function LoadThemeRelatedResources Begin");
            string[] resources;
            try
            {
                resources = GetResourceNames(assemblyPath);
                string themeResoucePrefix = "themes/";
                resources = resources.Where(res => res.Contains(themeResoucePrefix)).ToArray();
                foreach (var resource in resources)
                {
                    // Each resource name is used as the dictionary path, and AddResourceDictionary
                    // puts the assembly's simple name in front of it to form the URI.
                    AddResourceDictionary(assemblyPath, resource);
                }                
            }
            catch (Exception ex)
            {

                CustomLogger.LogTrace("Exception occured" + ex.Message + " while loading the themes from the plug in " + assemblyPath);
            }
            
        }

        /// <summary>
        /// Merges Themes/&lt;theme&gt;.xaml from this assembly if its compiled .baml entry exists.
        /// For the dark and light themes it also merges button and checkbox dictionaries, and it
        /// then removes the XP dictionaries. A missing theme only logs and returns, so the XP theme
        /// stays.
        /// </summary>
        public static void ApplyTheme(string theme, string assemblyPath)
        {
            CustomLogger.LogTrace("Function ApplyTheme Begin");
            Assembly assembly = null;
            string location = null;
            string name = null;
            // name, the text after the last backslash of this assembly's location, is computed
            // only when assemblyPath is empty. Otherwise it stays null, and the XP removals at the
            // end return at once.
            if (string.IsNullOrEmpty(assemblyPath))
            {
                assembly = System.Reflection.Assembly.GetExecutingAssembly();
                location = assembly.Location;
                name = location.Substring(location.LastIndexOf('\\') + 1);
            }
       
            // The .xaml name forms the pack URI, while the existence check uses the .baml name,
            // because WPF stores compiled XAML pages as BAML in the resource table.
            string themexmlfile = "Themes/" + theme + ".xaml";
            string themebamlfile = "Themes/" + theme + ".baml";
            // This always reads the executing assembly's resources, whatever assemblyPath is.
            string[] resources = GetResourceNames(null);
            bool isthemeexist = false;
            // Both sides are upper-cased so the check ignores case: for example,
            // "Themes/Dark.baml" matches a stored "themes/dark.baml".
            resources = resources.Select<string, string>(res => res.ToUpperInvariant()).ToArray();
            if (resources.Contains(themebamlfile.ToUpperInvariant()))
            {
                isthemeexist = true;
            }

            //If theme is not available then default theme is used
            if (isthemeexist)
            {
                AddResourceDictionary(null, themexmlfile);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Theme file provided is not available, So using the already loaded XPStyle theme instead", System.Diagnostics.TraceEventType.Error.ToString());
                return;
            }

            // Only the dark and light themes get the extra button and checkbox dictionaries. The
            // first test reads the static Theme property and the second reads the theme parameter.
            if (string.Compare(Theme, Common.Constants.IOMDARKTHEME, StringComparison.OrdinalIgnoreCase) == 0 ||
                string.Compare(theme, Common.Constants.IOMLIGHTTHEME, StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddResourceDictionary(null, Common.Constants.BUTTONANDMISC_DARK_LIGHT_XAML);
                AddResourceDictionary(null, Common.Constants.CHECKBOX_DARK_LIGHT_THEME);
            }
            // The XP dictionaries are removed only after the replacement dictionaries have been
            // merged.
            RemoveFromResourceDictionary(name, Common.Constants.XP_THEME);
            RemoveFromResourceDictionary(name, Common.Constants.CHECKBOX_XP_THEME);

            CustomLogger.LogTrace("Function ApplyTheme End");
        }

        /// <summary>
        /// Lists the entry names of the "&lt;simple name&gt;.g.resources" manifest resource, where
        /// WPF keeps compiled XAML. A null or empty path means the executing assembly. Otherwise
        /// the file is loaded reflection-only, so none of its code runs.
        /// </summary>
        public static string[] GetResourceNames(string assemblyPath)
        {
            CustomLogger.LogTrace("Function GetResourceNames Begin");
            Assembly assembly;
            if (string.IsNullOrEmpty(assemblyPath))
            {
                assembly = System.Reflection.Assembly.GetExecutingAssembly();
            }
            else
            {
                assembly = Assembly.ReflectionOnlyLoadFrom(assemblyPath);
            }

            string resourceName = assembly.GetName().Name + ".g.resources";
            // If the assembly has no such resource, stream is null and constructing the
            // ResourceReader throws; LoadThemeRelatedResources catches this.
            var stream = assembly.GetManifestResourceStream(resourceName);
            var resourceReader = new System.Resources.ResourceReader(stream);
            CustomLogger.LogTrace("Function GetResourceNames End");
            // Names come back as stored in the resource table, for example "themes/x.baml".
            return resourceReader.Cast<System.Collections.DictionaryEntry>().Select(entry => (string)entry.Key).ToArray();
        }     

        /// <summary>
        /// Builds the relative pack URI "/&lt;assembly simple name&gt;;component/&lt;path&gt;" and
        /// merges a new ResourceDictionary with that Source, unless an equal Source is already
        /// merged, so repeated calls add nothing. An empty path returns at once.
        /// </summary>
        private static void AddResourceDictionary(string assemblyName, string baseRDPath)
        {
            try
            {

                CustomLogger.LogTrace("Function AddResourceDictionary Begin");
                if (string.IsNullOrEmpty(baseRDPath))
                {
                    return;
                }
                Assembly assembly;
                if (string.IsNullOrEmpty(assemblyName))
                {
                    assembly = System.Reflection.Assembly.GetExecutingAssembly();
                }
                else
                {
                    assembly = Assembly.ReflectionOnlyLoadFrom(assemblyName);
                }
                // The URI uses the assembly's simple name from its metadata, not its file name.
                assemblyName = assembly.GetName().Name;
                System.Text.StringBuilder URIString = new System.Text.StringBuilder();
                URIString.Append("/");
                URIString.Append(assemblyName);
                URIString.Append(";component/");
                // The Constants paths begin with "/", which must not double the separator.
                URIString.Append(baseRDPath.TrimStart('/'));
                // For example, path "/Themes/X.xaml" in an assembly named App gives
                // "/App;component/Themes/X.xaml".
                Uri Uri = new Uri(URIString.ToString(), UriKind.RelativeOrAbsolute);
                // Uri equality compares values, so the same URI text is merged only once.
                if (!IsApplicationContainsResource(Uri))
                {
                    ResourceDictionary mainRD = new ResourceDictionary();
                    // Setting Source loads the dictionary at once, and an IOException from a
                    // missing resource is caught below.
                    mainRD.Source = Uri;
                    Application.Current.Resources.MergedDictionaries.Add(mainRD);                    
                }

            }
            catch (System.IO.IOException ioexception)
            {
                System.Diagnostics.Trace.WriteLine("Loading theme file - " + baseRDPath + " threw exception" + ioexception.StackTrace.ToString(), TraceEventType.Error.ToString());
                // Only IOException is handled; any other exception type propagates to the caller.
                rm.DisplayMessage("ExceptionWhileThemes", null);
                isExceptionOccured = true;
                CustomLogger.LogError("Function AddResourceDictionary : Exception occured while loading the themes, Application will exit");
               
            }
            CustomLogger.LogTrace("Function AddResourceDictionary End");
        }

        private static void RemoveFromResourceDictionary(string assemblyName, string baseRDPath)
        {
            try
            {
                CustomLogger.LogTrace("Function RemoveFromResourceDictionary Begin");
                if (string.IsNullOrEmpty(assemblyName) || string.IsNullOrEmpty(baseRDPath))
                {
                    return;
                }

                // A trailing .dll or .exe is cut off: for example, "Configurator.exe" becomes
                // "Configurator".
                if (assemblyName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || assemblyName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    assemblyName = assemblyName.Substring(0, assemblyName.Length - 4);
                }

                System.Text.StringBuilder URIString = new System.Text.StringBuilder();
                URIString.Append("/");
                URIString.Append(assemblyName);
                URIString.Append(";component/");
                URIString.Append(baseRDPath);
                Uri Uri = new Uri("pack://application:,,,/Configurator;component" + baseRDPath);
                if (IsApplicationContainsResource(Uri))
                {
                    foreach (ResourceDictionary resource in Application.Current.Resources.MergedDictionaries)
                    {
                        // The loop stops right after Remove, so the foreach never continues over
                        // the changed collection, which would throw.
                        if (resource.Source == Uri)
                        {
                            Application.Current.Resources.MergedDictionaries.Remove(resource);
                            break;
                        }
                    }
                }
            }
            catch (System.IO.IOException ioexception)
            {
                System.Diagnostics.Trace.WriteLine("Removing theme file - " + baseRDPath + " threw exception" + ioexception.StackTrace.ToString(), TraceEventType.Error.ToString());
                rm.DisplayMessage("ExceptionRemovingThemes", null);
                isExceptionOccured = true;
                CustomLogger.LogError("Function AddResourceDictionary : Exception occured while loading the themes, Application will exit"); 
             }
            catch (Exception ex)
            {
                // Non-IO exceptions are logged and swallowed here and do not set the failure flag.
                CustomLogger.LogTrace("Function AddResourceDictionary End " + ex.Message);
            }
            CustomLogger.LogTrace("Function AddResourceDictionary End");
        }

        /// <summary>
        /// A linear search of the merged dictionaries by Source equality. A relative URI and an
        /// absolute URI for the same resource are not equal, so they do not match.
        /// </summary>
        private static bool IsApplicationContainsResource(Uri resourceLocater)
        {
            CustomLogger.LogTrace("Function IsApplicationContainsResource Begin");
            bool IsFound = false;
            foreach (ResourceDictionary d in System.Windows.Application.Current.Resources.MergedDictionaries)
            {
                if (d.Source == resourceLocater)
                {
                    IsFound = true;
                    break;
                }
            }
            CustomLogger.LogTrace("Function IsApplicationContainsResource End");
            return IsFound;
        }
    }
}
