using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using IxtaVan.NextGen;
using IxtaVan.ViewModels;

namespace IxtaVan
{
    /// <summary>
    /// Start of the setup program. It builds the shared state from the command line, setup.xml,
    /// the response file and the installed products, then runs the form sequence with
    /// FormExecution. Only MainProgram touches WPF types; the other members build the state.
    /// </summary>
    public static class StartProgram
    {
        #region Fields

        /// <summary>
        /// Kept for the whole run, so the mutex is neither finalized nor released before the end.
        /// </summary>
        private static SetupMutex setupMutex;

        /// <summary>
        /// Command line switches /name=value that are stored as they are, under these keys. The
        /// xml and response entries hold paths until PrepareState replaces them with what it reads.
        /// </summary>
        private static readonly Dictionary<string, string> StringSwitches = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "xml", StateConstants.XMLFILE },
            { "response", StateConstants.RESPONSE_FILE_PROPERTIES },
            { "localization", StateConstants.INSTALLLOCALIZEDLANGUAGE },
            { "localizedlanguage", StateConstants.SELECTEDLOCALIZEDLANGUAGE },
            { "theme", StateConstants.THEMENAME },
            { "componentguid", StateConstants.COMPONENTPRODUCTGUID },
            { "mediapath", StateConstants.MEDIA_PATH },
            { "minguisetuppath", StateConstants.MINGUISETUPPATH },
        };

        /// <summary>
        /// Command line switches /name=true|false stored as bool under these keys.
        /// </summary>
        private static readonly Dictionary<string, string> BoolSwitches = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "silent", StateConstants.SILENTINSTALL },
            { "mingui", StateConstants.MINGUI },
            { "noreboot", StateConstants.SILENTINSTALLNOREBOOT },
        };

        #endregion

        #region Main Program

        /// <summary>
        /// Runs the whole setup and returns FormExecution's ReturnValue (0, 1, 3010 or -1), or 1 when
        /// setup cannot start.
        /// </summary>
        public static int MainProgram(string[] args)
        {
            Hashtable state = new Hashtable();
            try
            {
                ReadCommandLine(args, state);
                if (!GotSetupMutex())
                {
                    Trace.WriteLine("Another setup is already running.", TraceEventType.Warning.ToString());
                    if (!(bool)state[StateConstants.SILENTINSTALL])
                    {
                        new AlreadyInProgress().ShowDialog();
                    }
                    return 1;
                }
                if (!PrepareState(state))
                {
                    return 1;
                }
                DisplayMessageBox.CurrentCulture = LocalizationSupport.Culture;
                DisplayMessageBox.theme = state[StateConstants.THEMENAME] as string;
                if ((bool)state[StateConstants.MINGUI])
                {
                    MinGuiForm minGui = new MinGuiForm((state[StateConstants.LOCALIZECLASS] as LocalizedStrings).LocalizedFormTitle);
                    minGui.Show();
                    state[StateConstants.MINGUIINSTANCE] = minGui;
                }
                FormExecution formExecution = new FormExecution(ref state);
                formExecution.ExecuteForm();
                Trace.WriteLine("Setup finished with return value " + formExecution.ReturnValue, TraceEventType.Information.ToString());
                return formExecution.ReturnValue;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Setup stopped: " + ex.Message + " " + ex.StackTrace, TraceEventType.Error.ToString());
                if (!(state[StateConstants.SILENTINSTALL] as bool? ?? false))
                {
                    DisplayMessageBox.Show(ex.Message, "Setup", DisplayMessageBoxButton.OK, DisplayMessageBoxImage.Error);
                }
                return 1;
            }
            finally
            {
                (state[StateConstants.REPORTERRORS] as ReportErrors)?.Dispose();
                ReleaseSetupMutex();
            }
        }

        #endregion

        #region Single Instance

        /// <summary>
        /// True when this process now holds the setup mutex, false when another setup holds it.
        /// </summary>
        public static bool GotSetupMutex()
        {
            SetupMutex mutex = new SetupMutex();
            if (!mutex.GotSetupMutex())
            {
                return false;
            }
            setupMutex = mutex;
            return true;
        }

        public static void ReleaseSetupMutex()
        {
            if (setupMutex != null)
            {
                setupMutex.Dispose();
                setupMutex = null;
            }
        }

        #endregion

        #region State

        /// <summary>
        /// Reads the /name=value switches into the state. Unknown switches are only traced. An
        /// unknown /action value throws ArgumentException.
        /// </summary>
        public static void ReadCommandLine(string[] args, Hashtable state)
        {
            state[StateConstants.SILENTINSTALL] = false;
            state[StateConstants.MINGUI] = false;
            foreach (string arg in args)
            {
                string[] words = arg.TrimStart('/', '-').Split(new char[] { '=' }, 2);
                string value = words.Length > 1 ? words[1].Trim('"') : "true";
                if (StringSwitches.ContainsKey(words[0]))
                {
                    state[StringSwitches[words[0]]] = value;
                }
                else if (BoolSwitches.ContainsKey(words[0]))
                {
                    state[BoolSwitches[words[0]]] = string.Compare(value, "true", StringComparison.OrdinalIgnoreCase) == 0;
                }
                else if (string.Compare(words[0], "action", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // install, upgrade, modify, repair or uninstall
                    state[StateConstants.INSTALLACTION] = Enum.Parse(typeof(StateConstants.InstallActions), "Doing" + value, true);
                }
                else
                {
                    Trace.WriteLine("Unknown command line switch " + arg, TraceEventType.Warning.ToString());
                }
            }
            // The minimal GUI runs the silent sequence behind its progress window.
            if ((bool)state[StateConstants.MINGUI])
            {
                state[StateConstants.SILENTINSTALL] = true;
            }
        }

        /// <summary>
        /// Builds the rest of the state after ReadCommandLine, up to the form sequence. Returns
        /// false when setup must stop after an error that was already reported.
        /// </summary>
        public static bool PrepareState(Hashtable state)
        {
            string programFolder = Path.GetDirectoryName(typeof(StartProgram).Assembly.Location);
            string xmlFile = Path.GetFullPath(state[StateConstants.XMLFILE] as string ?? Path.Combine(programFolder, StateConstants.XMLFILENAME));
            string culture = state[StateConstants.INSTALLLOCALIZEDLANGUAGE] as string;
            if (!string.IsNullOrEmpty(culture))
            {
                // Set before the first LocalizationSupport instance is made.
                LocalizationSupport.Culture = culture;
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            }
            // FormExecution gives its reboot prompt thread this culture.
            IxtaVan.Properties.Resources.Culture = Thread.CurrentThread.CurrentUICulture;
            LocalizedStrings lss = new LocalizedStrings();
            state[StateConstants.LOCALIZECLASS] = lss;
            if (!File.Exists(xmlFile))
            {
                throw new FileNotFoundException(lss.GetLocalizedTextFor(LocalizedStrings.SetupXmlError), xmlFile);
            }
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(xmlFile);
            state[StateConstants.XMLFILE] = xmlFile;
            state[StateConstants.XMLDOCUMENT] = xdoc;

            ManageInstallProperties mips = new ManageInstallProperties(state);
            mips.StoreInstallProperty("Install.CurrentXmlFolder", Path.GetDirectoryName(xmlFile));
            // FormExecution runs any sequence silently with this property, the uninstall sequence too.
            mips.StoreInstallProperty("Install.SilentInstall", (bool)state[StateConstants.SILENTINSTALL] ? "true" : "false");
            state[StateConstants.INSTALLPROPERTYMANAGER] = mips;
            state[StateConstants.INSTALLPROPERTYINTERFACE] = mips;
            state[StateConstants.USERPROPERTYMANAGER] = new ManageUserProperties(state);

            Hashtable responses = new Hashtable();
            string responseFile = state[StateConstants.RESPONSE_FILE_PROPERTIES] as string;
            if (responseFile != null)
            {
                responses = new SetupResponses(responseFile).GetResponsePropertyValues();
                if (responses == null)
                {
                    throw new InvalidDataException("The response file " + responseFile + " cannot be read.");
                }
            }
            state[StateConstants.RESPONSE_FILE_PROPERTIES] = responses;
            state[StateConstants.FORM_Ix] = 0;
            // As FormExecution leaves it after a forward step: a first form that skips itself goes on.
            state[StateConstants.BACK] = "false";
            // Without /action the action is found from the installed products: maintenance before
            // XmlBasicInfo reads setup.xml for it, an upgrade below.
            bool actionGiven = state.ContainsKey(StateConstants.INSTALLACTION);
            if (!actionGiven)
            {
                state[StateConstants.INSTALLACTION] = StateConstants.InstallActions.DoingInstall;
                if (ProductOfSetupXmlInstalled(state, xdoc))
                {
                    state[StateConstants.INSTALLACTION] = StateConstants.InstallActions.DoingModify;
                }
            }

            new XmlBasicInfo(state);
            string productName = state[StateConstants.MAINPRODUCTNAME] as string;
            lss.CreateLocalizedProductInstallString(productName);
            lss.CreateLocalizedProductInstallUninstallString(productName);

            // In the minimal GUI, the values from setup.xml answer what the response file leaves open.
            Dictionary<string, string> minGuiValues = state[StateConstants.LISTMINGUIVALUES] as Dictionary<string, string>;
            if ((bool)state[StateConstants.MINGUI] && minGuiValues != null)
            {
                foreach (KeyValuePair<string, string> v in minGuiValues)
                {
                    if (!responses.ContainsKey(v.Key))
                    {
                        responses[v.Key] = v.Value;
                    }
                }
            }

            XMLHashSerialization serializeState = new XMLHashSerialization();
            serializeState.SetAppPathLocation(state[StateConstants.INSTALLINFODIR] as string);
            state[StateConstants.XML_SERIALIZESTATE] = serializeState;

            if (!ResumeAfterReboot(state, serializeState) && !actionGiven && Helper.DoingInstall(state))
            {
                CheckInstalledProducts installed = new CheckInstalledProducts(state);
                CheckInstalledProducts.UpgradeType upgrade = installed.CheckForUpgrades();
                if (upgrade == CheckInstalledProducts.UpgradeType.Error)
                {
                    return false;
                }
                if (upgrade != CheckInstalledProducts.UpgradeType.None)
                {
                    state[StateConstants.INSTALLACTION] = StateConstants.InstallActions.DoingUpgrade;
                }
            }
            Trace.WriteLine("Install action is " + state[StateConstants.INSTALLACTION], TraceEventType.Information.ToString());

            CollectFeatureData featureData = new CollectFeatureData(state);
            featureData.StartCollectingMsiFeatureData();
            state[StateConstants.FEATUREDATACOLLECTOR] = featureData;

            ReadFormSequence(state, xdoc.SelectSingleNode("mainproduct"), programFolder);
            return true;
        }

        /// <summary>
        /// After a reboot that FormExecution scheduled, restores the saved state and the form to go
        /// on at. Returns false when no resume is pending.
        /// </summary>
        private static bool ResumeAfterReboot(Hashtable state, XMLHashSerialization serializeState)
        {
            int jumpTo;
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(StateConstants.INSTALL_REGPATH + "\\" + state[StateConstants.MAINPRODUCTGUID]))
            {
                if (rk == null || string.Compare(rk.GetValue("RestartOnReboot") as string, "True", StringComparison.OrdinalIgnoreCase) != 0)
                {
                    return false;
                }
                jumpTo = Convert.ToInt32(rk.GetValue("JumpTo", 0));
            }
            // Reboot entries without saved state (a skipped form, a cancel) are no resume.
            if (!serializeState.DeserializeHashTable(ref state))
            {
                return false;
            }
            state[StateConstants.FORM_Ix] = jumpTo;
            state[StateConstants.RESTARTEDONREBOOT] = true;
            Trace.WriteLine("Resuming after reboot at form " + state[StateConstants.FORM_Ix], TraceEventType.Information.ToString());
            return true;
        }

        /// <summary>
        /// True when a product that setup.xml names is installed. Its programs-list entry starts
        /// setup without /action, so this is how maintenance is found.
        /// </summary>
        private static bool ProductOfSetupXmlInstalled(Hashtable state, XmlDocument xdoc)
        {
            CheckInstalledProducts installed = new CheckInstalledProducts(state);
            installed.ProductCodes = new List<string>();
            foreach (XmlAttribute guid in xdoc.SelectNodes("mainproduct/products//@guid"))
            {
                installed.ProductCodes.Add(guid.Value);
            }
            installed.CheckForInstalledProducts();
            return installed.SomeAlreadyInstalled;
        }

        /// <summary>
        /// Reads the form sequence for the install action from its setup.xml section: each form
        /// element names a type, its module beside the program (InstallCore.dll when left out),
        /// optionally the product GUIDs it is shown for, and donotshow="true" for the forms whose
        /// do-not-show work flow runs (CommonUtil.IsDoNotShowSet).
        /// </summary>
        private static void ReadFormSequence(Hashtable state, XmlNode mainProduct, string programFolder)
        {
            string sequence = "forms";
            if (Helper.DoingUnInstall(state))
            {
                sequence = "uninstallforms";
            }
            else if (Helper.DoingModify(state) || Helper.DoingRepair(state))
            {
                sequence = "maintforms";
            }
            else if (Helper.DoingUpgrade(state))
            {
                CInstallOptions options = state[StateConstants.OPTIONS] as CInstallOptions;
                sequence = options.CheckInstallUpgrade ? "installupgradeforms" : "upgradeforms";
            }
            if ((bool)state[StateConstants.SILENTINSTALL])
            {
                sequence = "silent" + sequence;
            }
            XmlNode section = mainProduct.SelectSingleNode(sequence);
            if (section == null)
            {
                throw new InvalidDataException("setup.xml has no " + sequence + " section.");
            }

            List<Type> forms = new List<Type>();
            List<KeyValuePair<string, string>> customFormGuids = new List<KeyValuePair<string, string>>();
            List<string> doNotShow = new List<string>();
            foreach (XmlElement form in section.SelectNodes("form"))
            {
                string module = form.GetAttribute("module");
                Assembly assembly = module.Length == 0 ? typeof(StartProgram).Assembly : Assembly.LoadFrom(Path.Combine(programFolder, module));
                Type formType = assembly.GetType(form.GetAttribute("type"), true, true);
                forms.Add(formType);
                if (string.Compare(form.GetAttribute("donotshow"), "true", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    doNotShow.Add(formType.Name);
                }
                if (form.HasAttribute("productguids"))
                {
                    customFormGuids.Add(new KeyValuePair<string, string>(formType.Name + ":" + formType.Assembly.ManifestModule.Name, form.GetAttribute("productguids")));
                }
            }
            state[StateConstants.FORM_SEQUENCE_TO_FOLLOW] = sequence;
            state[StateConstants.FORM_TO_CALL] = forms;
            state[StateConstants.CUSTOM_FORM_GUID] = customFormGuids;
            state[StateConstants.FORMS_DO_NOT_SHOW] = doNotShow;
        }

        #endregion
    }
}
