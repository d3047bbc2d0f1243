/*
 * Runs the prerequisite check and turns its outcome into an exit code. The steps run in a fixed
 * order: logging, then localization, then the administrator check, then command argument parsing,
 * then theming, then the prerequisite evaluation and dialog. Localization comes before the
 * administrator check so its error message can be shown in the chosen culture. Theming merges
 * compiled XAML resource dictionaries into the application resources before any prerequisite
 * window opens. Every step works through one PrerequisitesWrapper instance, which holds the parsed
 * options, the messages and the result flags.
 */
using System;
using System.Collections;
using System.Linq;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Reflection;
using PreRequisite.Common;

namespace PreRequisite
{
    public class Program
    {
        /// <summary>
        /// Set to true when merging a theme dictionary throws an IOException.
        /// </summary>
        static bool isExceptionOccured;

        /// <summary>
        /// Returns 1 when administrator rights are missing or the arguments are invalid; otherwise
        /// the exit code comes from the rules below.
        /// </summary>
        public static int main(string[] args)
        {
            int exitCode = 0;

            Utils.GetApplicationNameAndPath();
            Utils.CreateLogFile();
            Trace.WriteLine("Starting trace for PreRequisites.exe...");

            ViewModel.PrerequisitesWrapper objPrerequistesWrapper = new ViewModel.PrerequisitesWrapper();
            // The language string comes from the wrapper's reading of args, so it is available
            // before the arguments are fully validated.
            SetLocalizationSupport(objPrerequistesWrapper.ProcessAndReturnLocalization(args));

            if (!Utils.HasAdministratorPrivileges())
            {
                string adminPrivIssueText = string.Empty;
                string adminPrivIssueCaptionText = string.Empty;

                IxtaVan.LocalizationSupport loc = IxtaVan.LocalizationSupport.GetLocalizationSupportInstance();
                adminPrivIssueText = loc.GetLocalizedString("IDS_ADMIN_REQUIRED");
                adminPrivIssueCaptionText = loc.GetLocalizedString("IDS_SETUPEXE");

                // When a localized lookup returns null or empty, the text falls back to the
                // strings built into the assembly.
                if (string.IsNullOrEmpty(adminPrivIssueText))
                {
                    adminPrivIssueText = PreRequisite.Properties.Resources.IDS_ADMIN_REQUIRED;
                }
                if (string.IsNullOrEmpty(adminPrivIssueCaptionText))
                {
                    adminPrivIssueCaptionText = PreRequisite.Properties.Resources.IDS_SETUPEXE;
                }
                Utils.ShowMessage(adminPrivIssueText, adminPrivIssueCaptionText, MessageBoxButton.OK, MessageBoxImage.Hand, false);
                Trace.WriteLine("Administrator privileges not present to run this application. Closing the application");
                return 1;
            }
            // Arguments are validated only after the privilege check, so a non-admin run returns 1
            // without parsing them.
            if (!objPrerequistesWrapper.ProcessCommandArguments(args))
            {
                Trace.WriteLine("Invalid Command Arguments provided. closing the application");
                return 1;
            }
            
            ApplyTheme(objPrerequistesWrapper.Theme);

            // When the requirements are not met, the exit code is set to 1 in these cases:
            // negative-only mode with a negative message, or normal mode with either message.
            // Otherwise it is 1 only on INI failure or an OS-warning stop, and 0 in every other
            // case.
            if (objPrerequistesWrapper.RequiredPreRequisitesMet() == false)
            {
                if ((objPrerequistesWrapper.CheckOnlyNegativePrerequisites == true && !string.IsNullOrEmpty(objPrerequistesWrapper.m_sNegativeMsg))
                    || (objPrerequistesWrapper.CheckOnlyNegativePrerequisites == false && !string.IsNullOrEmpty(objPrerequistesWrapper.m_sPositiveMsg))
                    || (objPrerequistesWrapper.CheckOnlyNegativePrerequisites == false && !string.IsNullOrEmpty(objPrerequistesWrapper.m_sNegativeMsg)))
                {
                    exitCode = objPrerequistesWrapper.m_nAppReturnValue = 1;
                    Trace.WriteLine("Setting the exit code to 1 as CheckOnlyNegativePrerequisites is true and negative prerequisite are met Or CheckOnlyNegativePrerequisites to false and has  positive message  or CheckOnlyNegativePrerequisites to false and has  negative message");
                }
                else
                {
                    Trace.WriteLine("Setting the exit code to 0 as CheckOnlyNegativePrerequisites is true and negative prerequisite are not met");
                    if (objPrerequistesWrapper.IniInitializationFailed == true || objPrerequistesWrapper.StoppedAtOSWarning == true)
                    {
                        Trace.WriteLine("Setting the exit code to 1 as IniInitializationFailed or stopped at the OS warning", TraceEventType.Error.ToString());
                        exitCode = objPrerequistesWrapper.m_nAppReturnValue = 1;
                    }
                    else
                    {
                        exitCode = objPrerequistesWrapper.m_nAppReturnValue = 0;
                    }
                }
            }
            // In normal mode, the dialog's return value replaces any exitCode set above, including
            // a 1. Only negative-only mode keeps that earlier value.
            if (!objPrerequistesWrapper.CheckOnlyNegativePrerequisites)
            {
                Trace.WriteLine("Calling  DisplayPrerequisiteDialog to check and display if required");
                exitCode = objPrerequistesWrapper.DisplayPrerequisiteDialog();
            }
            else
            {
                Trace.WriteLine("Skipping Calling  DisplayPrerequisiteDialog as CheckOnlyNegativePrerequisites is true");
            }
            Trace.WriteLine("Prerequisites.exe returing exit code as " + exitCode);
            return exitCode;
        }

        /// <summary>
        /// Reads the WPF compiled resource stream "&lt;assembly&gt;.g.resources" and returns every
        /// entry key, which are the paths of the embedded resources.
        /// </summary>
        public static string[] GetResourceNames()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resourcesName = assembly.GetName().Name + ".g.resources";
            return new System.Resources.ResourceReader(assembly.GetManifestResourceStream(resourcesName)).Cast<DictionaryEntry>().Select(entry =>
            (string)entry.Key).ToArray();
        }

        /// <summary>
        /// Matches by Source Uri equality against the dictionaries already merged into the
        /// application resources.
        /// </summary>
        private static bool IsApplicationContainsResource(Uri resourceLocater)
        {
            bool isAlreadyAdded = false;

            foreach (ResourceDictionary existingDictionay in Application.Current.Resources.MergedDictionaries)
            {
                if (existingDictionay.Source == resourceLocater)
                {
                    isAlreadyAdded = true;
                    break;
                }
            }
            return isAlreadyAdded;
        }

        /// <summary>
        /// Builds a component URI such as "/PreRequisite;component/Themes/X.xaml" from
        /// "PreRequisite.exe" and "Themes/X.xaml". Only a trailing .dll or .exe is stripped, as
        /// exactly four characters. Null or empty input is ignored.
        /// </summary>
        static void AddResourceDictionary(string assemblyName, string baseRDPath)
        {

            try
            {
                if (string.IsNullOrEmpty(assemblyName) || string.IsNullOrEmpty(baseRDPath))
                {
                    return;
                }

                if (assemblyName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)
                    || assemblyName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    assemblyName = assemblyName.Substring(0, assemblyName.Length - 4);
                }

                StringBuilder uriString = new StringBuilder();
                uriString.Append("/");
                uriString.Append(assemblyName);
                uriString.Append(";component/");
                uriString.Append(baseRDPath);

                Uri resourceLocater = new Uri(uriString.ToString(), UriKind.RelativeOrAbsolute);

                // Skipping an already merged Uri keeps repeated calls from stacking duplicate
                // dictionaries.
                if (IsApplicationContainsResource(resourceLocater))
                {
                    return;
                }


                ResourceDictionary resourceDictionary = new ResourceDictionary();
                resourceDictionary.Source = resourceLocater;
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }
            catch (System.IO.IOException ex)
            {
                // Only IOException is caught here. Any other failure while loading the dictionary
                // propagates to the caller.
                Trace.WriteLine("Loading theme file - " + baseRDPath + " threw exception" + ex.StackTrace.ToString(), TraceEventType.Error.ToString());
                isExceptionOccured = true;
            }
        }

        /// <summary>
        /// The assembly file name is the text after the last backslash of the executing assembly's
        /// location. Existence is checked against the compiled ".baml" key, using an invariant
        /// uppercase comparison, while the dictionary itself is loaded through the ".xaml" URI. An
        /// unknown theme falls back to XPStyle.
        /// </summary>
        public static void ApplyTheme(string theme)
        {
            string assemblyNameLocation = Assembly.GetExecutingAssembly().Location;
            string assemblyName = assemblyNameLocation.Substring(assemblyNameLocation.LastIndexOf('\\') + 1);

            string fileName = "Themes/" + theme + ".xaml";
            string bamlFileName = "Themes/" + theme + ".baml";
            string[] resourceList = GetResourceNames();

            bool isResourcePresent = false;

            if (resourceList.Select<string, string>(res => res.ToUpperInvariant()).ToArray().Contains(bamlFileName.ToUpperInvariant()))
            {
                isResourcePresent = true;
            }

            if (isResourcePresent == true)
            {
                AddResourceDictionary(assemblyName, fileName);
            }
            else
            {
                Trace.WriteLine("Theme file provided is not available, So loading XPStyle theme instead", TraceEventType.Error.ToString());
                AddResourceDictionary(assemblyName, Common.Constants.XPStyleTHEMEXAML);
                // Reassigning theme makes the checks below choose the XPStyle set of dictionaries.
                theme = Common.Constants.XPStyleTHEME;
            }

            // Merged dictionaries added later take precedence on duplicate keys, so these shared
            // styles are added after the base theme file. The dark and light themes share one set.
            // The other named theme adds its own button, list and prerequisites dictionaries.
            if (string.Compare(theme, Common.Constants.IOMDARKTHEME, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(theme, Common.Constants.IOMLIGHTTHEME, StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddResourceDictionary(assemblyName, Common.Constants.BUTTONANDMISCXAML);
                AddResourceDictionary(assemblyName, Common.Constants.LISTXAML);
                AddResourceDictionary(assemblyName, Common.Constants.MESSAGEBOXICONSXAML);
            }
            else if (string.Compare(theme, Common.Constants.AVEVATHEME, StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddResourceDictionary(assemblyName, Common.Constants.BUTTONANDMISCXAML_MELNOVO);
                AddResourceDictionary(assemblyName, Common.Constants.LISTXAML);
                AddResourceDictionary(assemblyName, Common.Constants.MESSAGEBOXICONSXAML);
                AddResourceDictionary(assemblyName, Common.Constants.LISTXAML_MELNOVO);
                AddResourceDictionary(assemblyName, Common.Constants.PREREQUISITESXAML_MELNOVO);
            }
            // The final prerequisites dictionary is added only for the dark, light and XPStyle
            // themes. The other named theme already merged its own variant above.
            if (string.Compare(theme, Common.Constants.IOMDARKTHEME, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(theme, Common.Constants.IOMLIGHTTHEME, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(theme, Common.Constants.XPStyleTHEME, StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddResourceDictionary(assemblyName, Common.Constants.PREREQUISITESXAML);
            }
        }

        /// <summary>
        /// The existing instance is closed first, so the next GetLocalizationSupportInstance call
        /// builds a new one with this culture, this executable as the resource path, and the
        /// PREREQUISITES assembly name.
        /// </summary>
        static void SetLocalizationSupport(string language)
        {
            IxtaVan.LocalizationSupport.CloseLocalizationInstance();
            IxtaVan.LocalizationSupport.resourceFilePath = Assembly.GetExecutingAssembly().Location;
            IxtaVan.LocalizationSupport.Culture = language;
            IxtaVan.LocalizationSupport.AssemblyName = PreRequisite.Common.Constants.PREREQUISITES;
            IxtaVan.LocalizationSupport.GetLocalizationSupportInstance();
        }
    }
}
