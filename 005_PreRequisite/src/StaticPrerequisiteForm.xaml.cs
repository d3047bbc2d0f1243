using PreRequisite.Model;
using PreRequisite.ViewModel;
using PreRequisite.View;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PreRequisite.Common;
using IxtaVan;


namespace PreRequisite
{
    /// <summary>
    /// Interaction logic for StaticPrerequisiteForm.xaml
    /// </summary>
    public partial class StaticPrerequisiteForm : Window
    {
        #region Private Member Variables

        /// <summary>
        /// In standalone mode the Close button is removed, Show All is forced on, and Install
        /// Prerequisites only closes the window.
        /// </summary>
        private bool m_bRunStandaloneMode;
        /// <summary>
        /// Guards Show All against re-entry while the list is being repopulated.
        /// </summary>
        bool m_bPopulatingItemsCompleted = true;
        private StaticPrerequisiteViewModel m_StaticPrerequisiteViewModel;

        #endregion Private Member Variables

        #region Public Member Variables

        public StaticPrerequisiteViewModel PrerequisiteViewModel
        {
            get { return m_StaticPrerequisiteViewModel; }
            //Added for CodeAnalysis purpose - If the variable is to be read-only for CodeAnalysis then a constructor has to be added to initialize in the constructor
            private set { }
        }

        /// <summary>
        /// Set by Alt+F4 in KeyDown and consumed by the next Closing event, which cancels that
        /// close.
        /// </summary>
        internal bool bFormClosing = false;

        private string ownerGuid;
        public string OwnerGuid
        {
            get { return ownerGuid; }
            private set { ownerGuid = value; }
        }

        private string culture;
        public string Culture
        {
            get { return culture; }
            private set { culture = value; }
        }

        private string inifilepath;
        public string IniFilePath
        {
            get { return inifilepath; }
            private set { inifilepath = value; }
        }

        #endregion Public Member Variables

        #region Constructor

        public StaticPrerequisiteForm(List<PrerequisiteContainer> prerequisiteContainer, bool bSilentInstall, bool bRunStandaloneMode, string ownerGuid, string culture, string inifilepath)
        {
            this.m_bRunStandaloneMode = bRunStandaloneMode;
            this.OwnerGuid = ownerGuid;
            this.Culture = culture;
            this.IniFilePath = inifilepath;

            this.m_StaticPrerequisiteViewModel = new PreRequisite.ViewModel.StaticPrerequisiteViewModel(prerequisiteContainer, bSilentInstall, bRunStandaloneMode, ownerGuid, culture, inifilepath);
            // DataContext is assigned before InitializeComponent, so the bindings in the XAML find
            // the view model as soon as they are created.
            this.DataContext = m_StaticPrerequisiteViewModel;
            InitializeComponent();

            // We would like to let the user move the Prerequisite form using the mouse
            this.MouseLeftButtonDown += (d, e) => { this.DragMove(); } ;
        }

        #endregion Constructor

        #region Event Handlers for UI elements

        /// <summary>
        /// Close button event for StaticPrerequisiteForm.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event Rrguments</param>
        private void StaticPrerequisiteFormClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Event raised when the install prerequisites button is clicked
        /// </summary>
        /// <param name="sender">Object that initiated the event.</param>
        /// <param name="eventArgs">Event arguments that accompany the event.</param>
        private void PrerequisiteFormInstallPrerequisites_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_bRunStandaloneMode)
            {
                this.Close();
                return;
            }

            // When nothing is ready to install, DialogResult = true closes the window. Setting it
            // requires the form to have been opened with ShowDialog.
            if (m_StaticPrerequisiteViewModel.ReadyToInstallPrerequisites)
            {
                this.Cursor = Cursors.Wait;
                this.m_StaticPrerequisiteViewModel.StartBackGroundWorkerToInstallPrerequisites();
                this.Cursor = Cursors.Arrow;
            }
            else
            {
                DialogResult = true;
            }
        }

        /// <summary>
        /// Event raised when the show all button is clicked
        /// </summary>
        /// <param name="sender">Object that initiated the event.</param>
        /// <param name="eventArgs">Event arguments that accompany the event.</param>
        private void PrerequisiteFormShowAll_Click(object sender, RoutedEventArgs e)
        {
            if (m_bPopulatingItemsCompleted)
            {
                m_bPopulatingItemsCompleted = false;
                // Showall is a two-state CheckBox that is only ever set to true or false, so
                // IsChecked.Value has a value.
                m_StaticPrerequisiteViewModel.PopulatePrerequisiteDetails(this.Showall.IsChecked.Value);
                // ItemsSource is assigned only once, in Loaded, so Refresh is what makes the list
                // show the repopulated details.
                PrerequisiteList.Items.Refresh();
                m_bPopulatingItemsCompleted = true;
            }
        }

        /// <summary>
        /// Event raised when the prerequisite form is displayed
        /// </summary>
        /// <param name="sender">Object that initiated the event.</param>
        /// <param name="eventArgs">Event arguments that accompany the event.</param>
        private void PrerequisiteForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Texts are localized before the buttons are rearranged. PrerequisiteFormCancel still
            // exists in the panel at that point.
            SetLocalizationFromResourceFile();
            if (m_bRunStandaloneMode)
            {
                this.ButtonsStackPanel.Children.Remove(PrerequisiteFormCancel);
                this.Showall.IsChecked = true;
            }
            m_StaticPrerequisiteViewModel.PopulatePrerequisiteDetails(this.Showall.IsChecked.Value);
            // ItemsSource is bound after the first population, so the list opens already filled.
            PrerequisiteList.ItemsSource = m_StaticPrerequisiteViewModel.PrerequisiteDetailsList;
        }

        /// <summary>
        /// sets the localization settings from resource file
        /// </summary>
        private void SetLocalizationFromResourceFile()
        {
            Trace.WriteLine("Enter into SetLocalizationFromResourceFile of StaticPrerequisiteForm_Loaded", TraceEventType.Information.ToString());
            IxtaVan.LocalizationSupport loc = IxtaVan.LocalizationSupport.GetLocalizationSupportInstance();

            // Each caption is replaced only when a non-empty localized string exists. Otherwise
            // the text from the XAML stays.
            string strTitle = loc.GetLocalizedString("IDS_SPF_Title");
            if (!string.IsNullOrEmpty(strTitle))
            {
                this.Title = strTitle;
            }
            string strInsTxt = loc.GetLocalizedString("IDS_SPF_InstructionText");
            if (!string.IsNullOrEmpty(strInsTxt))
            {
                InstructionText.Text = strInsTxt;
            }
            string strShwAll = loc.GetLocalizedString("IDS_SPF_ShowAll");
            if (!string.IsNullOrEmpty(strShwAll))
            {
                this.Showall.Content = strShwAll;
            }
            string strClose = loc.GetLocalizedString("IDS_SPF_Close");
            if (!string.IsNullOrEmpty(strClose))
            {
                this.PrerequisiteFormCancel.Content = strClose;
            }

            string strPreReq = loc.GetLocalizedString("IDS_SPF_CHeadPrerequisites");
            if (!string.IsNullOrEmpty(strPreReq))
            {
                this.HeaderPrerequisites.Header = strPreReq;
            }

            string strStatus = loc.GetLocalizedString("IDS_SPF_CHeadStatus");
            if (!string.IsNullOrEmpty(strStatus))
            {
                this.HeaderStatus.Header = strStatus;
            }

            string strComment = loc.GetLocalizedString("IDS_SPF_CHeadComment");
            if (!string.IsNullOrEmpty(strComment))
            {
                this.HeaderComment.Header = strComment;
            }

            Trace.WriteLine("Exit into SetLocalizationFromResourceFile StaticPrerequisiteForm_Loaded", TraceEventType.Information.ToString());
        }

        /// <summary>
        /// Event raised when the list item double clicked in prerequisite form
        /// </summary>
        /// <param name="sender">Object that initiated the event.</param>
        /// <param name="eventArgs">Event arguments that accompany the event.</param>
        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListViewItem)
            {
                showPrerequisiteDetails();
            }
        }
        private void showPrerequisiteDetails()
        {
            // Only the first selected item is shown. With no selection nothing happens.
            if (PrerequisiteList.SelectedItems.Count > 0)
            {
                PrerequisiteDetailModel prereqdetailmodel = PrerequisiteList.SelectedItems[0] as PrerequisiteDetailModel;

                // The details dialog opens only when both AdditionalInformation and Detail are
                // non-empty. Otherwise a warning is shown instead.
                if (string.IsNullOrEmpty(prereqdetailmodel.AdditionalInformation) || string.IsNullOrEmpty(prereqdetailmodel.Detail))
                {
                    LocalizationSupport loc = LocalizationSupport.GetLocalizationSupportInstance();

                    string outputmsg = loc.GetLocalizedString("IDS_NO_PREREQ_DETAIL");
                    if (string.IsNullOrEmpty(outputmsg))
                    {
                        outputmsg = Properties.Resources.IDS_NO_PREREQ_DETAIL;
                    }
                    string prereqcaption = loc.GetLocalizedString("IDS_SPF_Title");
                    if (string.IsNullOrEmpty(prereqcaption))
                    {
                        prereqcaption = Properties.Resources.IDS_SPF_Title;
                    }

                    Utils.ShowMessage(outputmsg, prereqcaption, MessageBoxButton.OK, MessageBoxImage.Warning, false);
                    return;
                }

                PrerequisiteDetail prerequisitedetailhelp = new PrerequisiteDetail(prereqdetailmodel);
                prerequisitedetailhelp.ShowDialog();

            }
        }

        /// <summary>
        /// prerequsite form key down
        /// </summary>
        /// <param name="sender">Object that initiated the event.</param>
        /// <param name="eventArgs">Event arguments that accompany the event.</param> 
        private void PrerequisiteForm_KeyDown(object sender, KeyEventArgs e)
        {
            // With Alt held, WPF reports F4 in SystemKey rather than Key. The Modifiers test is an
            // exact match, so any other modifier held with Alt does not set the flag.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
            {
                bFormClosing = true;
            }
        }

        /// <summary>
        /// OnFormClosing event of prerequsite form 
        /// </summary>
        /// <param name="sender">Object that initiated the event.</param>
        /// <param name="eventArgs">Event arguments that accompany the event.</param>
        private void PrerequisiteForm_FormClosing(object sender, CancelEventArgs e)
        {
            if (bFormClosing)
            {
                // The flag is cleared so that only the close caused by that Alt+F4 is cancelled.
                // Close and other closes still work.
                e.Cancel = true;
                bFormClosing = false;
            }
        }

        #endregion Event Handlers for UI elements
    }
}
