/*
 * Shows the welcome window, filled from the shared state Hashtable with a branding image, the
 * product name, and the display and build versions. Next closes the window with a true result.
 * Both Cancel and an Alt+F4 close go through a CancelForm confirmation. KeyDown sets userClosing,
 * and the Closing handler reads it to decide whether to ask.
 */
namespace IxtaVan.NextGen
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for WelcomeForm.xaml
    /// </summary>
    public partial class WelcomeForm : Window
    {
        private Hashtable parmlist = null;
        /// <summary>
        /// Set only by Alt+F4 in KeyDown, and cleared again once the Closing handler has consulted
        /// it.
        /// </summary>
        private bool userClosing = false;

        public WelcomeForm(Hashtable _somedata)
        {
            Trace.WriteLine("WelcomeForm ctor", TraceEventType.Information.ToString());
            parmlist = _somedata;

            InitializeComponent();

            try
            {
                // A missing branding bitmap only logs a warning and leaves the image empty. Other
                // load errors are not caught here.
                pictureBox1.Source = (ImageSource)IxtaVan.NextGen.Resources.Utils.LoadWFPImageFromPath("External\\Branding\\Welcome.bmp");
            }
            catch (FileNotFoundException filefileException)
            {
                Trace.WriteLine("Welcome: Branding file " + filefileException.Message + " not found", TraceEventType.Warning.ToString());
            }
            
            // The values are appended to the text already defined in XAML.
            WelcomeText.Text += parmlist[StateConstants.MAINPRODUCTNAME];
            if (parmlist[StateConstants.DISPLAYVERSION] != null)
            {
                String productVersion = parmlist[StateConstants.DISPLAYVERSION] as String;
                VersionText.Text += productVersion + " ";
            }

            if (parmlist[StateConstants.BUILDVERSION] != null)
            {
                string buildVersion = parmlist[StateConstants.BUILDVERSION] as string;
                VersionText.Text += "Build " + buildVersion;
            }

            // MAINPRODUCTNAME must be present in the state, because ToString is called on it
            // directly.
            Title = parmlist[StateConstants.MAINPRODUCTNAME].ToString();
        }

        private void WelcomeFormNext_Click(object sender, RoutedEventArgs e)
        {
            // We're done with this part ready to go to the next display
            DialogResult = true;
        }

        private void WelcomeFormCancel_Click(object sender, RoutedEventArgs e)
        {
            HandleCancel();
        }

        /// <summary>
        /// A false answer from CancelForm closes this window with a false result. The answer is
        /// returned so the Closing handler can keep the window open when it is true.
        /// </summary>
        private bool HandleCancel()
        {
            CancelForm form = new CancelForm(parmlist);

            bool? result = form.ShowDialog();
            if (result == false)
            {
                DialogResult = result;
            }
            return (bool)result;
        }

        private void WelcomeForm_FormClosing(object sender, CancelEventArgs e)
        {
            // Avoid closing of window by only allowing this when userClosing flag is false
            if (userClosing)
            {
                // The close is cancelled when CancelForm answers true. The flag is then reset, so
                // later closes not started by Alt+F4 skip the prompt.
                e.Cancel = HandleCancel();
                userClosing = false;
            }
        }

        private void WelcomeForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must be exactly Alt. With Alt held, the pressed key is reported in
            // SystemKey rather than Key.
            if (Keyboard.Modifiers == (ModifierKeys.Alt) && (e.SystemKey == Key.F4))
            {
                userClosing = true;
            }
        }
    }
}
