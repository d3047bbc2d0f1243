/*
 * Shows the details of one prerequisite in a draggable dialog that ignores Alt+F4. The constructor
 * wraps the given PrerequisiteDetailModel in a PrerequisiteDetailViewModel. On Loaded the labels
 * are localized and the view model's details become the DataContext for the XAML bindings. The key
 * handler and the closing handler share bFormClosing to cancel a close that follows Alt+F4, and OK
 * closes the dialog with a true result.
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PreRequisite.Common;
using PreRequisite.Model;
using PreRequisite.ViewModel;
using IxtaVan;
using System.ComponentModel;

namespace PreRequisite.View
{
    /// <summary>
    /// Interaction logic for PrerequisiteDetail.xaml
    /// </summary>
    public partial class PrerequisiteDetail : Window
    {


        #region PublicVariables
        /// <summary>
        /// Set by the key handler when Alt+F4 is pressed, and cleared by the closing handler after
        /// it cancels that one close.
        /// </summary>
        internal bool bFormClosing;
        #endregion PublicVariables

        public PrerequisiteDetail(PrerequisiteDetailModel prereqInformation)
        {
            viewModel = new PrerequisiteDetailViewModel(prereqInformation);
            // DragMove lets the window be moved by dragging with the left button anywhere the
            // press reaches the window.
            this.MouseLeftButtonDown += (object d, MouseButtonEventArgs e) => { this.DragMove(); };
            this.InitializeComponent();

        }

        #region PrivateVariables
        private PrerequisiteDetailViewModel viewModel;
        #endregion PrivateVariables

        private void PrerequisiteDetal_Loaded(object sender, RoutedEventArgs e)
        {
            SetLocalizationFromResourceFile();
            // Set after localization, so bindings resolve against the object returned by
            // getPrerequisiteDetails rather than against the window itself.
            this.DataContext = viewModel.getPrerequisiteDetails();
        }

        private void PrerequisiteDetalOK_Clicked(object sender, RoutedEventArgs e)
        {

            // For a window opened with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true.
            this.DialogResult = true;
        }

        // This event fires before the dialog exits
        /// <summary>
        /// Disable the Alt+F4 support for  window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrerequisiteDetal_FormClosing(object sender, CancelEventArgs e)
        {
            // Only the close that follows Alt+F4 is cancelled. Clearing the flag lets the next
            // close, such as OK, go through.
            if (bFormClosing)
            {
                e.Cancel = true;
                bFormClosing = false;
            }
        }

        private void PrerequisiteDetal_KeyDown(object sender, KeyEventArgs e)
        {
            // close button is disabled with alt+F4
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
            {
                // With Alt held, F4 arrives as a system key, so SystemKey rather than Key is
                // tested.
                this.bFormClosing = true;
            }
        }

        /// <summary>
        /// To Handle the Localization setup
        /// </summary>
        private void SetLocalizationFromResourceFile()
        {
            Trace.WriteLine("Enter into SetLocalizationFromResourceFile of PrerequisiteDetail_Load", TraceEventType.Information.ToString());

            // Each lookup below replaces the XAML text only when it returns a non-empty string. A
            // missing entry leaves the design-time text in place.
            var localization = LocalizationSupport.GetLocalizationSupportInstance();

            string window_Title = localization.GetLocalizedString("IDS_PD_Title");
            if (!System.String.IsNullOrEmpty(window_Title))
            {
                Title = window_Title;
            }



            string Name_Text = localization.GetLocalizedString("IDS_PD_Name");
            if (!System.String.IsNullOrEmpty(Name_Text))
            {

                LableName.Content = Name_Text;
            }


            string Status_Text = localization.GetLocalizedString("IDS_PD_Status");
            if (!System.String.IsNullOrEmpty(Status_Text))
            {

                LableStatus.Content = Status_Text;
            }


            string Comment_Text = localization.GetLocalizedString("IDS_PD_Comment");
            if (!System.String.IsNullOrEmpty(Comment_Text))
            {
                LableComment.Content = Comment_Text;
            }



            string Detal_Text = localization.GetLocalizedString("IDS_PD_Detail");
            if (!System.String.IsNullOrEmpty(Detal_Text))
            {

                LableDetail.Content = Detal_Text;
            }


            string AdditionalInfo_Text = localization.GetLocalizedString("IDS_PD_AdditionalInformation");
            if (!System.String.IsNullOrEmpty(AdditionalInfo_Text))
            {

                LableAdditionalInfo.Content = AdditionalInfo_Text;
            }


            string Ok_Text = localization.GetLocalizedString("IDS_DP_Ok");
            if (!System.String.IsNullOrEmpty(Ok_Text))
            {

                OkButton.Content = Ok_Text;
            }


            Trace.WriteLine("Exit into SetLocalizationFromResourceFile PrerequisiteDetail_Load", TraceEventType.Information.ToString());
        }
    }
}
