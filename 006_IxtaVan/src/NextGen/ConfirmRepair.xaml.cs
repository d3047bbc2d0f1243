namespace IxtaVan.NextGen
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.IO;
    #region Confirm Repair
    public partial class ConfirmRepair : System.Windows.Window
    {
        #region Private Variable Declaration

        /// <summary>
        /// Hash Table object that stores the state ,file name and other information needed to communicate between windows.
        /// </summary>
        private Hashtable props;

        /// <summary>
        /// Read from the shared state table under StateConstants.OPTIONS and null-checked by the
        /// Loaded handler before use.
        /// </summary>
        private CInstallOptions MyOpts;

        /// <summary>
        /// Class the has all needed strings ,created to minimize overhead related to localization.
        /// </summary>
        private LocalizedStrings lss;

        /// <summary>
        /// Boolean variable used to detect when the back button is clicked.
        /// </summary>
        public bool isbackclicked = false;

        /// <summary>
        /// Boolean set when Alt + F4 is pressed, so that the form does not close through it.
        /// </summary>
        private bool bFormClosing;

        #endregion

        /// <summary>
        /// This constructor leaves props, lss and MyOpts unset, so Cancel and View Install Guide
        /// fail on a null props when it is used.
        /// </summary>
        public ConfirmRepair()
        {
            InitializeComponent();

            this.MouseLeftButtonDown += delegate
            {
                DragMove();
            };
        }

        #region Constructor
        /// <summary>
        /// Constructor that sets Repair Confrimation screen.
        /// </summary>
        /// <param name="_props">Hash Table object that stores the state ,file name and other information needed to communicate between windows</param>
        public ConfirmRepair(Hashtable _props)
        {
            // Failures are traced and swallowed, so the window may open with an untitled header or
            // without the product name.
            try
            {
                props = _props;

                // MyOpts is read before InitializeComponent, so a null props throws before the
                // window content is built.
                this.MyOpts = this.props[StateConstants.OPTIONS] as CInstallOptions;

                InitializeComponent();

                this.MouseLeftButtonDown += delegate
                {
                    DragMove();
                };

                this.lss = props[StateConstants.LOCALIZECLASS] as LocalizedStrings;

                this.Title = lss.LocalizedFormTitle;

                // The product name is appended to the text from the XAML; a missing entry appends
                // nothing.
                this.ConfirmRepairText.Text += props[StateConstants.MAINPRODUCTNAME] as string;
            }
            catch (Exception error)
            {
                Trace.WriteLine("Exception caught in ConfirmRepair constructor" + error.Message + error.StackTrace, TraceEventType.Warning.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Event Handler that keeps the window from closing when the alt + f4 buttons were pressed.
        /// </summary>
        /// <param name="sender">Represents the Event Sender.</param>
        /// <param name="e">Represents the Event State.</param>
        private void ConfirmRepair_FormClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only a close started by Alt+F4 is cancelled, and the flag is reset so the next close
            // goes through.
            if (bFormClosing)
            {
                e.Cancel = true;

                bFormClosing = false;
            }
        }

        /// <summary>
        /// This event takes the form out of the topmost state after its content has been rendered.
        /// </summary>
        /// <param name="sender">Represents the Event Sender.</param>
        /// <param name="e">Represents the Event State.</param>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Topmost is on only from Initialized until the first render, which brings the window
            // to the front without keeping it over later windows such as the CancelForm.
            this.Topmost = false;
        }

        /// <summary>
        /// Event handler that sets the form to show over all windows when it is initialized.
        /// </summary>
        /// <param name="sender">Represents the Event Sender.</param>
        /// <param name="e">Represents the Event State.</param>
        private void Window_Initialized(object sender, EventArgs e)
        {
            this.Topmost = true;
        }

        /// <summary>
        /// Event handler that enables the install guide buttons is applicable.
        /// </summary>
        /// <param name="sender">Represents the Event Sender.</param>
        /// <param name="e">Represents the Event State.</param>
        private void ConfirmRepair_Load(object sender, RoutedEventArgs e)
        {
            if (this.MyOpts != null && this.MyOpts.Contains(CInstallOptions.Options.InstallGuideButton))
            {
                this.ConfirmRepairViewInstallGuide.Visibility = Visibility.Visible;
            }
            else
            {
                this.ConfirmRepairViewInstallGuide.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        ///Event Handler that notes when the alt + f4 buttons are pressed.
        /// </summary>
        /// <param name="sender">Represents the Event Sender.</param>
        /// <param name="e">Represents the Event State.</param>
        private void ConfirmRepair_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Alt combinations arrive as Key.System, so F4 is read from SystemKey; Modifiers must
            // be exactly Alt.
            if ((System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Alt) && (e.SystemKey == System.Windows.Input.Key.F4))
            {
                bFormClosing = true;
            }
        }

        /// <summary>
        /// Event handler that sets the Dialog Result to true on installation mode repair.
        /// </summary>
        /// <param name="sender">Represents the Event Sender.</param>
        /// <param name="e">Represents the Event State.</param>
        private void ConfirmRepairRepair_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// This event handler closes the form when the Cancel button is pressed.
        /// </summary>
        /// <param name="sender">Represents the Event Sender.</param>
        /// <param name="e">Represents the Event State.</param>
        private void ConfirmRepairCancel_Click(object sender, RoutedEventArgs e)
        {
            CancelForm cf = new CancelForm(props);

            bool? isCanceled = cf.ShowDialog();

            // False from the CancelForm means the user confirmed leaving setup; this dialog then
            // closes with false.
            if (isCanceled == false)
            {
                this.DialogResult = false;
            }
        }

        /// <summary>
        /// Event handler that sets the value of the corroseponding boolean.
        /// </summary>
        /// <param name="sender">Represents the Event Sender.</param>
        /// <param name="e">Represents the Event State.</param>
        private void ConfirmRepairBack_Click(object sender, RoutedEventArgs e)
        {
            // Back also closes with true, the same as Repair, so callers must check isbackclicked
            // to tell them apart.
            this.isbackclicked = true;
            this.DialogResult = true;
        }

        /// <summary>
        /// Event handler that shows the product's install guide.
        /// </summary>
        /// <param name="sender">Represents the Event Sender.</param>
        /// <param name="e">Represents the Event State.</param>
        private void ConfirmRepairViewInstallGuide_Click(object sender, RoutedEventArgs e)
        {
            // Topmost is dropped so the guide window can show in front of this one.
            this.Topmost = false;

            HelpFileNode.DisplayInstallGuide(Path.GetDirectoryName(props[StateConstants.XMLFILE] as string), this.MyOpts, props);
        }
    }

    #endregion
}
