/*
 * Main window that lists the languages read from setup.xml and reports the chosen one as the
 * process exit code. The constructor builds the view model from App.SetupXmlPath and exits early
 * when no language qualifies. On load it selects the entry matching App.Culture and localizes the
 * labels. Each selection change maps the language's LCID to its name, loads its strings through
 * LocalizationSupport and stores the LCID, falling back to en-US and 1033 when the resource file
 * is missing. Next shuts down with the stored LCID.
 */
using LanguageSelector.ViewModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using IxtaVan;


namespace LanguageSelector
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private LanguageSelectorViewModel vm;
        /// <summary>
        /// Exit code passed to Shutdown by Next; it starts at 1033 and changes only in
        /// SetLocalizationStrings.
        /// </summary>
        private uint m_selectedLanguageCode = 1033;
        public MainWindow()
        {
            InitializeComponent();
            ShowActivated = true;
            vm = new LanguageSelectorViewModel(App.SetupXmlPath);
            vm.ParseAndPopulateLocalizedLanguages();
            if (vm.LanguageList.Count == 0)
            {
                uint nCultureNo = 1033;
                // When App.Culture is a name such as en-US, TryParse fails and leaves 0, so the
                // exit code is 0; /localization=1031 gives 1031.
                UInt32.TryParse(App.Culture, out nCultureNo);
                Application.Current.Shutdown((int)nCultureNo);
                // Returning here leaves DataContext and Title unset while the application shuts
                // down.
                return;
            }
            DataContext = vm;
            Title = App.WindowTitle;
        }

        /// <summary>
        /// Next Click event
        /// </summary>
        /// <param name="sender">Next click sender</param>
        /// <param name="e">Evnet Args for next click</param>
        private void LanguageSelector_NextClick(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown((int)m_selectedLanguageCode);
        }

        /// <summary>
        /// Window Loaded Evnet
        /// </summary>
        /// <param name="sender">Window Loaded sender</param>
        /// <param name="e">Evnet Args for window loaded</param>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Signals any waiter on the system-wide semaphore named SplashWait; if its count
                // is already 1, Release throws and the empty catch ignores it.
                System.Threading.Semaphore sem = new System.Threading.Semaphore(0, 1, "SplashWait");
                sem.Release();
            }
            catch (Exception) { }
            uint nCultureNo = 1033;
            UInt32.TryParse(App.Culture, out nCultureNo);
            // GetIndex returns 0 both for the first entry and for an LCID not in the list, so an
            // unknown or unparsed culture selects the first language.
            uint nIndexFromLanguageLCID = vm.GetIndex(nCultureNo);
            languageListBox.SelectedItem = languageListBox.Items.GetItemAt((int)nIndexFromLanguageLCID);
            languageListBox.SelectedIndex = (int)nIndexFromLanguageLCID;
            languageListBox.ScrollIntoView(languageListBox.SelectedItem);
            var item = languageListBox.SelectedItem as ListBoxItem;
            Activate();
            if (item != null)
            {
                item.Focusable = true;
                item.Focus();
            }
            // For a culture that failed to parse this is SetCulture(0), which changes nothing
            // unless some entry has code 0.
            SetCulture((int)nCultureNo);
        }

        /// <summary>
        /// Listbox selection changed event
        /// </summary>
        /// <param name="sender">Listview sender</param>
        /// <param name="e">Event args for listview</param>
        private void ListBox_SelectedItemChanged(object sender, SelectionChangedEventArgs e)
        {
            // Indexes LanguageList by the list box's selected index, so both must hold the
            // languages in the same order.
            uint nSelectedLanguageCode = vm.LanguageList[languageListBox.SelectedIndex].ULanguageID;
            SetCulture((int)nSelectedLanguageCode);
        }

        #region pravate methods        

        /// <summary>
        /// sets the current culture
        /// </summary>
        /// <param name="LanguageId">id of the language to be set</param>
        private void SetCulture(int LanguageId)
        {
            List<Model.LanguageSelectorModel> lList = vm.LanguageList;
            string selectedLanguage = string.Empty;
            foreach (var item in lList)
            {
                // The first entry with a matching LCID wins; its LanguageName is the culture name
                // handed to LocalizationSupport.
                if ((int)item.ULanguageID == LanguageId)
                {
                    selectedLanguage = item.LanguageName;
                    break;
                }
            }
            if (!string.IsNullOrEmpty(selectedLanguage))
            {
                SetLocalizationStrings(selectedLanguage);
            }
        }

        /// <summary>
        /// sets the culture of resource file
        /// </summary>
        /// <param name="selectedLanguage">language selected</param>
        private void SetLocalizationStrings(string selectedLanguage)
        {
            IxtaVan.LocalizationSupport localization = GetLocalizationInstance(selectedLanguage);
            // The stored code comes from the current selection, not from the LanguageId passed to
            // SetCulture.
            if (System.IO.File.Exists(IxtaVan.LocalizationSupport.resourceFilePath))
                m_selectedLanguageCode = vm.LanguageList[languageListBox.SelectedIndex].ULanguageID;
            else
            {
                Trace.WriteLine("updating the UI with the language as en-US because selected language " + selectedLanguage + " resource file doesn't exists", TraceEventType.Warning.ToString());
                if (!System.IO.File.Exists(IxtaVan.LocalizationSupport.resourceFilePath))
                {
                    // Falls back to en-US strings and code 1033 when the selected language has no
                    // resource file.
                    localization = GetLocalizationInstance("en-US");
                    m_selectedLanguageCode = 1033;

                }
            }
            Trace.WriteLine("selected language id is " + m_selectedLanguageCode, TraceEventType.Warning.ToString());
            // Labels change only if a resource file exists after the fallback; an empty localized
            // string keeps the current text.
            if (System.IO.File.Exists(IxtaVan.LocalizationSupport.resourceFilePath))
            {
                string strLocalizedString = localization.GetLocalizedString("SelectLanguage");

                if (!string.IsNullOrEmpty(strLocalizedString))
                {
                    languageTextBlock.Text = strLocalizedString;
                }

                string nextLocalizedString = localization.GetLocalizedString("NextButton");

                if (!string.IsNullOrEmpty(nextLocalizedString))
                {
                    NextButton.Content = nextLocalizedString;
                }
            }
        }


        /// <summary>
        /// Updates the UI Controls
        /// </summary>
        private void UpdateControls()
        {
            NextButton.Content = LanguageSelector.Properties.Resources.NextButton;
            languageTextBlock.Text = LanguageSelector.Properties.Resources.SelectLanguage;

        }

        /// <summary>
        /// Localization Instance support
        /// </summary>
        /// <param name="selectedLanguage">language whose localization is loaded</param>
        /// <returns>localization instance for the language</returns>
        private LocalizationSupport GetLocalizationInstance(string selectedLanguage)
        {
            // Overwrites the shared static LocalizationSupport settings before asking for an
            // instance; resourceFilePath is cleared here, so the value SetLocalizationStrings
            // checks is never one left from an earlier language.
            LocalizationSupport.CloseLocalizationInstance();
            LocalizationSupport.Culture = selectedLanguage;
            LocalizationSupport.AssemblyName = LanguageSelector.Constants.EXENAME;
            LocalizationSupport.resourceFilePath = string.Empty;
            return LocalizationSupport.GetLocalizationSupportInstance();
        }

        #endregion

    }
}
