using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security;
using System.Security.Permissions;
using IxtaVan.NextGen.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxtaVan.NextGen
{
    /// <summary>
    /// Class CompletedForm, FCL Screen that shows when install is completed
    /// </summary>
    public partial class CompletedForm : Window
    {
        /// <summary>
        /// Hashtable that stores installation essential info
        /// </summary>
        Hashtable props;
        /// <summary>
        /// LocalizingStrings represents class that can help to get localized DLL string
        /// </summary>
        private LocalizedStrings lss;

        /// <summary>
        /// flag that indicates whether CompletedForm is closing or we want to skip closing procedure
        /// </summary>
        private bool bFormClosing;

        /// <summary>Initializes a new instance of the <see cref="CompletedForm"/> class.</summary>
        /// <param name="_props">The props.</param>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification="Reviewed")]
        [SecuritySafeCritical]
        public CompletedForm(Hashtable _props)
        {
            try
            {
                Trace.WriteLine("Entered CompletedForm constructor.", TraceEventType.Information.ToString());
                
                props = _props;

                // The flag stays 0 when the key is absent. A stored value that is not a boxed int
                // makes the cast throw, which the catch below absorbs.
                int ConfigurationWillRunFlag = 0;

                if (props.ContainsKey(StateConstants.CONFIGURATORWILLRUN))
                {
                    ConfigurationWillRunFlag = (int)props[StateConstants.CONFIGURATORWILLRUN];
                }

                // Returning before InitializeComponent leaves every control unset, so this
                // instance is only meant to carry SKIPTHISFORM back to the caller.
                if (ConfigurationWillRunFlag == 1)
                {
                    Trace.WriteLine("Skipping CompletedForm because Configurator will run", TraceEventType.Information.ToString());
                    props[StateConstants.SKIPTHISFORM] = 1;
                    return;
                }

                InitializeComponent();

                this.MouseLeftButtonDown += delegate { DragMove(); };

                Topmost = true;

                // A missing or mistyped entry leaves lss null, and the next line then throws into
                // the catch below.
                lss = props[StateConstants.LOCALIZECLASS] as LocalizedStrings;
                this.Title = lss.LocalizedFormTitle;

                // The Hashtable indexer returns null for a missing key, so MSIERRORS needs no
                // ContainsKey check.
                if (props.ContainsKey(StateConstants.USERCANCELED) || (props[StateConstants.MSIERRORS] != null))
                {
                    CompletedText.Text = string.Empty;
                }

                if (props[StateConstants.MSIERRORS] != null)
                {
                    List<MsiResult> msiErrors = props[StateConstants.MSIERRORS] as List<MsiResult>;

                    // Every failure is traced, but each pass overwrites CompletedText, so only the
                    // last result stays on screen.
                    foreach (MsiResult singleMsi in msiErrors)
                    {
                        string failInstallText = lss.GetLocalizedTextFor("FailInst");
                        // The Win32Exception is built only to get the system message for the code,
                        // and that message goes only to the trace.
                        Win32Exception mex = new Win32Exception((int)singleMsi.Result);
                        Trace.WriteLine("Install MSI failure " + singleMsi.Result.ToString() + " " + mex.Message, TraceEventType.Warning.ToString());

                        // The localized text is a format string whose {0} receives the numeric
                        // result code.
                        CompletedText.Text = String.Format(failInstallText, singleMsi.Result);
                    }
                }

                Trace.WriteLine("Exiting CompletedForm constructor", TraceEventType.Information.ToString());
            }
            catch (Exception ex)
            {
                // Any exception in the constructor is traced and swallowed, which can leave the
                // form partly initialized.
                Trace.WriteLine("Error in Completed Form constructor. Exception - " + ex.Message + 
                    " Stack trace is " + ex.StackTrace, TraceEventType.Warning.ToString());
                return;
            }
        }

        /// <summary>The silent call.</summary>
        /// <returns>The System.Nullable`1[T -The type of object on which System.Nullable`1 operated.System.Boolean].</returns>
        public bool? SilentCall()
        {
            // Reports success without showing the window.
            return true;
        }

        /// <summary>The completed form finish_ click.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void CompletedFormFinish_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>The run do not show work flow.</summary>
        /// <returns>The System.Boolean.</returns>
        private bool RunDoNotShowWorkFlow()
        {
            bool skipThisForm = false;

            // Setting DialogResult closes the window, and this works only when the window was
            // opened with ShowDialog.
            if (CommonUtil.IsDoNotShowSet(props, this.GetType().Name))
            {
                // ok will quit the form
                CompletedFormFinish_Click(null, null);

                Trace.WriteLine("No CompletedFormFinish is provided in response file", TraceEventType.Information.ToString());
                Trace.WriteLine("Exit the CompletedFormFinish DoNotShowWorkFlow", TraceEventType.Information.ToString());
                skipThisForm = true;
            }

            return skipThisForm;
        }

        /// <summary>The completed form load.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (RunDoNotShowWorkFlow())
            {
                return;
            }

            // Only a missing image file is tolerated here; any other exception leaves the Loaded
            // handler.
            try
            {
                // set the image
                CompletedPic.Source = (System.Windows.Media.ImageSource)NextGen.Resources.Utils.LoadWFPImageFromPath(@"External\Branding\CompletedNew.bmp");
            }
            catch (FileNotFoundException fex)
            {
                Trace.WriteLine(fex.Message, TraceEventType.Warning.ToString());
            }
        }

        /// <summary>The completed form_ key down.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void CompletedForm_KeyDown(object sender, KeyEventArgs e)
        {
            // While Alt is held, WPF reports the key as Key.System and puts the real key in
            // SystemKey.
            if ((Keyboard.Modifiers == ModifierKeys.Alt) && (e.SystemKey == Key.F4))
            {
                // Alt+F4 pressed
                bFormClosing = true;
            }
        }

        /// <summary>The completed form_ form closing.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void CompletedForm_FormClosing(object sender, CancelEventArgs e)
        {
            // Cancels the close that Alt+F4 started and clears the flag, so Finish or a later
            // close still goes through.
            if (bFormClosing)
            {
                e.Cancel = true;
                bFormClosing = false;
            }
        }

        /// <summary>The completed form view read me_ click.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification="Reviewed")]
        [SecuritySafeCritical]
        private void CompletedFormViewReadme_Click(object sender, RoutedEventArgs e)
        {
            // If XMLFILE is missing or not a string, GetDirectoryName receives null and returns
            // null.
            HelpFileNode.DisplayReadMe(Path.GetDirectoryName(props[StateConstants.XMLFILE] as string));
        }
    }
}
