namespace DisplayMessage
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Diagnostics;
	using System.Linq;
	using System.Windows;
	using System.Globalization;
	using System.IO;
	using System.IO.IsolatedStorage;
	using System.Resources;
	using System.Text;
	using System.Windows.Input;
	using System.Reflection;
	using DisplayMessage.Properties;

	/// <summary>
	///     Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		private static string culture = string.Empty;
		private static string theme = string.Empty;
		private static string windowTitle = string.Empty;
		public static string sOSCUlture = string.Empty;
		public static string message = string.Empty;
		private static int iconValue = 0;
		private static int buttonType = 0;

		public static string OSCulture
		{
			get { return sOSCUlture; }
			set { sOSCUlture = value; }
		}

		public static string Culture
		{
			get { return culture; }
			set { culture = value; }
		}

		public static string WindowTitle
		{
			get { return windowTitle; }
			set { windowTitle = value; }
		}

		public static string Message
		{
			get { return message; }
			set { message = value; }
		}

		public static string Theme
		{
			get { return theme; }
			set { theme = value; }
		}

		public static int IconValue
		{
			get { return iconValue; }
			set { iconValue = value; }
		}

		public static int ButtonType
		{
			get { return buttonType; }
			set { buttonType = value; }
		}

		/// <summary>
		///     Processes the command line arguments.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">
		///     The <see cref="System.Windows.StartupEventArgs" /> instance containing the event data.
		///     Based on the value of the passed argument, The value can be
		///     Message - A System.String that specifies the message box body text.
		///     Icons(Optional) - Icon to be displayed on message box
		///     Buttons(Optional) - MessageBoxButton value that specifies which button or buttons to display
		/// </param>
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			//Get the arguments passed in as an array
			string[] args = e.Args;
			// Explicit shutdown stops the process from ending when the dialog window closes, so
			// the exit code set by Shutdown below is the one that is returned.
			Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

			int iResult = ProcessCommandLineArguments(args);
			// The exit code is a MessageBoxResult value for a message, or the dialog result of the
			// restart form.
			Application.Current.Shutdown(iResult);
		}

		private int ProcessCommandLineArguments(string[] args)
		{
			int iResult = 0;
			// Information is the default icon when no /icon argument is given.
			IconValue = (int)DisplayMessageBoxImage.Information;
			Culture = CultureInfo.CurrentCulture.Name;

			if (args != null && args.Count() != 0)
			{
				// The argument count alone picks the mode. Exactly three arguments give the
				// restart prompt, and /message, /icon and /button are then ignored. More than
				// three give a message box. Fewer than three show nothing and return 0.
				if (args.Count() == 3)
				{
					foreach (string st in args)
					{
						// The value is the text after the first '=' and before any second one. For
						// example "/message=a=b" yields "a".
						string[] cmdArguement = st.Split('=');
						if (cmdArguement.Length > 1)
						{
							// Prefix match, so "/themeX=..." is also read as a theme. The order of
							// the checks decides which key wins when prefixes overlap.
							if (st.ToUpperInvariant().StartsWith(Constants.CMDCULTURE, StringComparison.OrdinalIgnoreCase))
							{
								Culture = cmdArguement[1];
							}
							else if (st.ToUpperInvariant().StartsWith(Constants.CMDTHEME, StringComparison.OrdinalIgnoreCase))
							{
								Theme = cmdArguement[1];
							}
							else if (st.ToUpperInvariant().StartsWith(Constants.WINDOW_TITLE, StringComparison.OrdinalIgnoreCase))
							{
								WindowTitle = cmdArguement[1];
							}
						}
					}
                    // An unknown culture name makes the CultureInfo constructor throw, and nothing
                    // here catches it.
                    global::DisplayMessage.Properties.Resources.Culture = new System.Globalization.CultureInfo(culture);
				}
				else if (args.Count() > 3)
				{
					foreach (string st in args)
					{
						string[] cmdArguement = st.Split('=');
						if (cmdArguement.Length > 1)
						{
							if (st.ToUpperInvariant().StartsWith(Constants.CMDCULTURE, StringComparison.OrdinalIgnoreCase))
							{
								Culture = cmdArguement[1];
							}
							else if (st.ToUpperInvariant().StartsWith(Constants.CMDTHEME, StringComparison.OrdinalIgnoreCase))
							{
								Theme = cmdArguement[1];
							}
							else if (st.ToUpperInvariant().StartsWith(Constants.WINDOW_TITLE, StringComparison.OrdinalIgnoreCase))
							{
								WindowTitle = cmdArguement[1];
							}
							else if (st.ToUpperInvariant().StartsWith(Constants.MESSAGE, StringComparison.OrdinalIgnoreCase))
							{
								Message = cmdArguement[1];
							}
							else if (st.ToUpperInvariant().StartsWith(Constants.ICONVALUE, StringComparison.OrdinalIgnoreCase))
							{
								// A value that is not a number throws FormatException from
								// Convert.ToInt32.
								IconValue = Convert.ToInt32(cmdArguement[1].ToString());
							}
							else if (st.ToUpperInvariant().StartsWith(Constants.BUTTONTYPE, StringComparison.OrdinalIgnoreCase))
							{
								ButtonType = Convert.ToInt32(cmdArguement[1].ToString());
							}
						}
					}
                    global::DisplayMessage.Properties.Resources.Culture = new System.Globalization.CultureInfo(culture);
				}
			}

			if (string.IsNullOrEmpty(Theme))
			{
				Theme = Constants.XPStyleTHEME;
			}
			// theme is XPStyle by default if there is no proper theme, so no null check
			ApplyTheme();
			// This check has no null guard. A null args array would throw here even though the
			// block above tolerates it.
			if (args.Count() > 3)
			{
				iResult = (int)DisplayMessageBasedOnArguments();
			}
			else if (args.Count() == 3)
			{
				iResult = Convert.ToInt32(new RebootForm(WindowTitle).ShowDialog());
			}
			return iResult;
		}

		/// <returns> The result of the message box</returns>
		public static MessageBoxResult DisplayMessageBasedOnArguments()
		{
			MessageBoxResult result = MessageBoxResult.None;
			DisplayMessageBoxButton button = DisplayMessageBoxButton.OK;
			DisplayMessageBoxImage icon = DisplayMessageBoxImage.None;
			// ButtonType is compared with the WPF enum value, which is 4 for YesNo. Any other
			// number gives OK.
			if (ButtonType == (int)MessageBoxButton.YesNo)
			{
				button = DisplayMessageBoxButton.YesNo;
			}
			if (IconValue == (int)DisplayMessageBoxImage.Error)
			{
				icon = DisplayMessageBoxImage.Error;
			}
			else if (IconValue == (int)DisplayMessageBoxImage.Warning)
			{
				icon = DisplayMessageBoxImage.Warning;
			}
			else if (IconValue == (int)DisplayMessageBoxImage.Information)
			{
				icon = DisplayMessageBoxImage.Information;
			}
			else if (IconValue == (int)MessageBoxImage.None)
			{
				icon = DisplayMessageBoxImage.Information;
			}
			result = DisplayMessageBox.Show(Message, WindowTitle, button, icon);

			return result;
		}

		public static void ApplyTheme()
		{
			Assembly theAssembly = Assembly.GetExecutingAssembly();
			string fileLocation = theAssembly.Location;
			// This is the file name after the last backslash. AddResourceDictionary strips ".exe"
			// or ".dll" from it to build the pack URI.
			string fileName = fileLocation.Substring(fileLocation.LastIndexOf('\\') + 1);
			string xamlThemeFileName = "Themes/" + Theme + ".xaml";
			string bamlThemeFileName = "Themes/" + Theme + ".baml";
			string[] resourceDictionary = GetResourceNames();
			bool bIsCorrectTheme = false;
			// Compiled XAML is stored in g.resources as lowercased .baml keys. Both sides are
			// upper-cased so the comparison ignores case.
			resourceDictionary = resourceDictionary.Select(res => res.ToUpperInvariant()).ToArray();
			if (resourceDictionary.Contains(bamlThemeFileName.ToUpperInvariant()))
			{
				bIsCorrectTheme = true;
			}
			if (bIsCorrectTheme)
			{
				// The .xaml path is loaded. WPF resolves it to the embedded .baml found above.
				AddResourceDictionary(fileName, xamlThemeFileName);
			}
			else
			{
				//Load default theme
				Trace.WriteLine("Theme file provided is not available, So loading XPStyle theme instead",
								TraceEventType.Error.ToString());
				AddResourceDictionary(fileName, Constants.XPStyleTHEMEXAML);
				// Theme is reset so that the dark/light check below sees the fallback and not the
				// rejected name.
				Theme = Constants.XPStyleTHEME;
			}

			// Adding styles required for dark and light theme
			if (string.Compare(Theme, Constants.IOMDARKTHEME, StringComparison.OrdinalIgnoreCase) == 0
				|| string.Compare(theme, Constants.IOMLIGHTTHEME, StringComparison.OrdinalIgnoreCase) == 0)
			{
				AddResourceDictionary(fileName, Constants.BUTTONANDMISCXAML);
			}

			// Loaded last, so its resources are added after the theme's and take precedence over
			// them on duplicate keys.
			AddResourceDictionary(fileName, Constants.DISPLAYMESSAGEXAML);
		}

		#region Helper Functions

		public static string[] GetResourceNames()
		{
			Assembly a = Assembly.GetExecutingAssembly();
			string rsrcName = a.GetName().Name + ".g.resources";
			// GetManifestResourceStream returns null when the resource is missing, and the
			// ResourceReader constructor then throws.
			Stream stream = a.GetManifestResourceStream(rsrcName);
			ResourceReader reader = new ResourceReader(stream);
			return reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToArray();
		}

		/// <summary>
		///     Adding the resource dictionary to the existing main window
		/// </summary>
		/// <param name="assemblyName">The assembly name of the file.</param>
		/// <param name="baseRDPath">The base path of the resource.</param>
		/// <Remarks>
		///     <para>Adds the resource file that is specified in the RD path</para>
		///     <para>The Assembly name is required to add to the url of the resouce file</para>
		/// </Remarks> 
		private static void AddResourceDictionary(string assemblyName, string baseRDPath)
		{
			try
			{
				if (string.IsNullOrEmpty(assemblyName) || string.IsNullOrEmpty(baseRDPath))
				{
					return;
				}
				//Removes unwanted extensions
				if (assemblyName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)
					|| assemblyName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
				{
					// Removing four characters drops the ".dll" or ".exe" suffix. For example
					// "DisplayMessage.exe" becomes the URI
					// "/DisplayMessage;component/Themes/XPStyle.xaml".
					assemblyName = assemblyName.Substring(0, assemblyName.Length - 4);
				}
				StringBuilder sbResourceDictionaryPath = new StringBuilder();
				sbResourceDictionaryPath.Append("/");
				sbResourceDictionaryPath.Append(assemblyName);
				sbResourceDictionaryPath.Append(";component/");
				sbResourceDictionaryPath.Append(baseRDPath);
				Uri url = new Uri(sbResourceDictionaryPath.ToString(), UriKind.RelativeOrAbsolute); 
				// Skipping a Source that is already merged stops the same dictionary from being
				// added twice.
				if (!IsApplicationContainsResource(url))
				{
					ResourceDictionary rd = new ResourceDictionary
					{
						Source = url
					};
					Application.Current.Resources.MergedDictionaries.Add(rd);
				}
			}
			catch (IOException e)
			{
				Trace.WriteLine("Loading theme file - " + baseRDPath + " threw exception" + e.StackTrace.ToString(),
								TraceEventType.Error.ToString());
			}
		}

		private static bool IsApplicationContainsResource(Uri resourceLocater)
		{
			bool blResult = false;

			foreach (ResourceDictionary resourceDictionary in Application.Current.Resources.MergedDictionaries)
			{
				// Uri.GetHashCode() returns new hashcodes for otherwise equal instances,
				// so this hashcode cannot be used to differentiate Uri instances.

				if (resourceDictionary.Source == resourceLocater)
				{
					blResult = true;
					break;
				}
			}
			return blResult;
		}
		#endregion Helper Functions
	}
}
