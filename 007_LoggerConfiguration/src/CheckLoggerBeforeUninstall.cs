/*
 * Blocks an uninstall when the logger component is shared by more than one product. The
 * constructor reads options and localized strings from the shared property table, and it marks the
 * form to be skipped unless an uninstall is running. ObjectCall, or SilentCall which just forwards
 * to it, then lists the component's clients. When it finds two or more distinct clients, it shows
 * or traces a localized message and returns false. A true result lets the uninstall go on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using WW.MSI;
using IxtaVan;
using IxtaVan.NextGen;
using IxtaVan.ViewModels;

namespace LoggerConfiguration
{
    public class CheckLoggerBeforeUninstall
    {
        /// <summary>
        /// Installer property table passed in by the caller. It is read for options, strings,
        /// silent mode and paths, and written to ask that this form be skipped.
        /// </summary>
        Hashtable props = null;
        bool silentInstall = false;
        CInstallOptions MyOpts;
        string Title;
        LocalizedStrings lss;
        /// <summary>
        /// Component code whose client list decides whether the logger files are shared.
        /// </summary>
        String LOGGER_EXE_COMPID = "{E0808B9D-17A5-4DBC-93CF-CC2F692E0F77}";

        public CheckLoggerBeforeUninstall(Hashtable properties)
        {
            props = properties;

            MyOpts = props[StateConstants.OPTIONS] as CInstallOptions;
            lss = props[StateConstants.LOCALIZECLASS] as LocalizedStrings;

            Title = lss.LocalizedFormTitle;

            // Outside an uninstall, the form is flagged to be skipped and construction stops
            // early. The check itself still runs if ObjectCall is invoked.
            if (!Helper.DoingUnInstall(props))
            {
                props[StateConstants.SKIPTHISFORM] = true;
                return;
            }

        }
        /// <summary>
        /// Object Call
        /// </summary>
        public bool? ObjectCall()
        {
            // Starts as true, so a run with no shared use, or with a null table, lets the
            // uninstall proceed. It becomes false only when blocking or on an exception, and null
            // is never returned.
            bool? result = true;
            if (props != null)
            {
                try
                {
                    if (props.ContainsKey(StateConstants.SILENTINSTALL))
                    {
                        silentInstall = (bool)props[StateConstants.SILENTINSTALL];
                    }

                    bool checkandDisplayMessageDuringUninstall = CheckandDisplayMessageDuringUninstall();

                    if (checkandDisplayMessageDuringUninstall)
                    {
                        var localizedString = string.Empty;

                        var CurrentFile = string.Empty;
                        // The resource file is used only when localization is enabled. If it gives
                        // an empty result, or this branch is skipped, the built-in string below is
                        // used instead.
                        if (MyOpts != null && MyOpts.SupportLocalization)
                        {
                            var CurrentLanguage = props[StateConstants.INSTALLLOCALIZEDLANGUAGE];
                            localizedString = GetLocalizationFromResourceFile("IDS_UI_UninstallText");
                        }
                        if (string.IsNullOrEmpty(localizedString))
                        {
                            localizedString = IxtaVan.NextGen.Properties.Resources.IDS_UI_UninstallText;
                        }
                        Trace.WriteLine("localizedString ", TraceEventType.Information.ToString());
                        // Silent runs cannot show a dialog, so the reason only goes to the trace;
                        // the uninstall is still stopped.
                        if (!silentInstall)
                        {
                            ShowUninstallStoppedMessage(localizedString);
                        }
                        else
                        {
                            Trace.WriteLine("Uninstallation need to be stopped as these logger files are installed by more than one product", TraceEventType.Information.ToString());
                        }

                        result = false;
                    }

                }
                catch (Exception ex)
                {
                    // Any failure here also stops the uninstall rather than letting it continue
                    // unchecked.
                    Trace.WriteLine("Exception occured in objectcall() - " + ex.Message, TraceEventType.Error.ToString());
                    result = false;
                }
            }
            else
            {
                Trace.WriteLine("Hash table provided is empty", TraceEventType.Error.ToString());
            }

            return result;
        }


        /// <summary>
        /// Shows the reason as an error box. The WPF message box is touched only here, so the
        /// check above also runs where WPF cannot load.
        /// </summary>
        private void ShowUninstallStoppedMessage(string text)
        {
            DisplayMessageBox.Show(text, Title, DisplayMessageBoxButton.OK, DisplayMessageBoxImage.Error);
        }

        /// <summary>
        /// Get localization value from resource file based on language selected(en-us, fr-fr...etc)
        /// </summary>
        /// <param name="resourceId">Resource Id of the string to fetch from the file</param>
        /// <returns>Resource string</returns>
        private String GetLocalizationFromResourceFile(String resourceId)
        {
            var MyPath = props[StateConstants.INSTALLINFODIR];
            var MyProductGuid = props[StateConstants.MAINPRODUCTGUID] as string;
            var MyFormLibName = StateConstants.FORMLIB;

            LocalizationSupport.CloseLocalizationInstance(); /// This is needed for MSI -quiet installs otherwise the form loads resource in wrong language
            // Resource files are looked up in a subfolder beside this assembly, named after the
            // main product Guid. These static settings must be set before the instance is created,
            // because the instance picks them up.
            LocalizationSupport.resourceFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), MyProductGuid);
            LocalizationSupport.Culture = props[StateConstants.INSTALLLOCALIZEDLANGUAGE] as string;
            LocalizationSupport.AssemblyName = MyFormLibName;
            var localizationSupport = LocalizationSupport.GetLocalizationSupportInstance();
            var result = localizationSupport.GetLocalizedString(resourceId);
            // Closing again after the read means no instance with this culture is left for the
            // next caller.
            LocalizationSupport.CloseLocalizationInstance();
            return result;
        }

        public bool? SilentCall()
        {

            return ObjectCall();
        }

        private bool CheckandDisplayMessageDuringUninstall()
        {
            bool result = false;
            var component = new Component(LOGGER_EXE_COMPID);
            var clientProductlist = new List<string>();

            // Reads at most ten client entries. The loop treats the first index that throws as the
            // end of the list.
            for (var i = 0; i < 10; i++)
            {
                var failedToRetrieve = false;
                Guid clientProductGuid = default;
                try
                {
                    clientProductGuid = component.EnumClients(i);
                }
                catch (Exception ex)
                {
                    failedToRetrieve = true;
                    Trace.WriteLine("Exception Occured " + ex.Message, TraceEventType.Information.ToString());
                }

                // Duplicate Guids are counted once, so the same product reported twice does not
                // trigger the block.
                if (!failedToRetrieve && !clientProductlist.Contains(clientProductGuid.ToString()))
                {
                    clientProductlist.Add(clientProductGuid.ToString());
                    Trace.WriteLine("Retreived guid is " + clientProductGuid.ToString(), TraceEventType.Information.ToString());
                }

                if (failedToRetrieve)
                    break;
            }

            Trace.WriteLine("ProductGuids Count is " + clientProductlist.Count().ToString(), TraceEventType.Information.ToString());

            // Example: clients A, B and A at indices 0 to 2, then a throw at index 3, give the
            // list {A, B}. The count is 2, so this returns true and ObjectCall returns false.
            if (clientProductlist != null && clientProductlist.Count > 1)
            {
                Trace.WriteLine("ProductGuids Count is greater than 1.So Setting displaymessage to true ", TraceEventType.Information.ToString());
                result = true;
            }

            return result;
        }

    }

}
