/*
 * Shows the upgrade welcome window, filled from the shared state Hashtable with a branding image,
 * the product name, and the display and build versions. Next closes the window with a true result.
 * Cancel asks for confirmation through CancelForm. An Alt+F4 close is flagged in KeyDown and then
 * cancelled in the Closing handler without any prompt.
 */
namespace IxtaVan.NextGen
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Security;

    /// <summary>
    /// Interaction logic for WelcomeUpgradeForm.xaml
    /// </summary>
    public partial class WelcomeUpgradeForm : Window
    {
        private Hashtable MyState = null;
        private bool userClosing = false;

        [SecuritySafeCritical]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Reviewed")]
        public WelcomeUpgradeForm(Hashtable _state)
        {
            // Any exception during setup, such as a missing MAINPRODUCTNAME, is logged as a
            // warning. The window is then left with whatever had been filled in up to that point.
            try
            {
                MyState = _state;
                InitializeComponent();

                try
                {
                    // A missing branding bitmap is caught separately, so the title and text are
                    // still filled in afterwards.
                    pictureBox1.Source = (ImageSource)IxtaVan.NextGen.Resources.Utils.LoadWFPImageFromPath("External\\Branding\\Welcome.bmp");
                }
                catch (FileNotFoundException filefileException)
                {
                    Trace.WriteLine("WelcomeUpgradeForm: Branding file " + filefileException.Message + " not found", TraceEventType.Warning.ToString());
                }

                Title = MyState[StateConstants.MAINPRODUCTNAME].ToString();
                WelcomeUpgradeText.Text += MyState[StateConstants.MAINPRODUCTNAME].ToString();

                if (MyState[StateConstants.DISPLAYVERSION] != null)
                {
                    String productVersion = MyState[StateConstants.DISPLAYVERSION] as String;
                    // The trailing space separates the display version from the build value
                    // appended next. Unlike WelcomeForm, this form adds no "Build " label.
                    VersionUpgradeText.Text += productVersion + " ";
                }

                if (MyState[StateConstants.BUILDVERSION] != null)
                {
                    String buildVersion = MyState[StateConstants.BUILDVERSION] as String;
                    VersionUpgradeText.Text += buildVersion;
                }
            }
            catch (Exception e1)
            {
                Trace.WriteLine("Exception caught in WelcomeUpgradeForm constructor" + e1.Message + e1.StackTrace, TraceEventType.Warning.ToString());
            }
        }

        private void WelcomeUpgradeFormNext_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void WelcomeUpgradeFormCancel_Click(object sender, RoutedEventArgs e)
        {
            HandleCancel();
        }

        /// <summary>
        /// Unlike WelcomeForm, no confirmation is shown here: a close flagged by Alt+F4 is always
        /// cancelled. Other closes, such as those that set DialogResult, pass through.
        /// </summary>
        private void WelcomeUpgradeForm_FormClosing(object sender, CancelEventArgs e)
        {
            // Avoid closing of window by only allowing this when userClosing flag is false
            if (userClosing)
            {
                e.Cancel = true;
                userClosing = false;
            }
        }

        /// <summary>
        /// A false answer from CancelForm closes this window with a false result. A true answer
        /// leaves it open. The answer is returned, but the Cancel click handler does not use it.
        /// </summary>
        private bool HandleCancel()
        {
            CancelForm form = new CancelForm(MyState);

            bool? result = form.ShowDialog();
            if (result == false)
            {
                DialogResult = result;
            }

            return (bool)result;
        }

        private void WelcomeUpgradeForm_KeyDown(object sender, KeyEventArgs e)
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
