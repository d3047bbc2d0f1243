namespace IxtaVan.NextGen
{
    using System.Collections;
    using System.Windows;
    using NGResources = IxtaVan.NextGen.Properties.Resources;

    /// <summary>
    /// Last screen before the install starts. FormExecution requires it, or
    /// ReadyToInstallWithPrerequisitesForm, in an install sequence.
    /// </summary>
    public partial class ReadyToInstallForm : Window
    {
        private Hashtable MyState;

        public ReadyToInstallForm(Hashtable _state)
            : this(_state, NGResources.IDS_RTIF_Title, NGResources.IDS_RTIF_InstructionText, NGResources.IDS_RTIF_InstructionDetails,
                NGResources.IDS_RTIF_Back, NGResources.IDS_RTIF_Install, NGResources.IDS_RTIF_Cancel)
        {
        }

        protected ReadyToInstallForm(Hashtable _state, string title, string instruction, string details, string back, string action, string cancel)
        {
            MyState = _state;
            InitializeComponent();
            Title = title;
            InstructionText.Text = instruction;
            InstructionDetails.Text = details;
            BackButton.Content = back;
            ActionButton.Content = action;
            CancelButton.Content = cancel;
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            MyState[StateConstants.BACK] = "true";
            DialogResult = true;
        }

        private void Action_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Only Exit on the cancel prompt closes this form, as a cancel.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (new CancelForm(MyState).ShowDialog() == false)
            {
                DialogResult = false;
            }
        }
    }
}
