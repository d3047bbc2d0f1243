/*
 * Shows the final screen after installation when a configurator is going to run, and reports MSI
 * failures if any were recorded. The shared state hashtable decides whether the form is skipped,
 * carries the MSI errors and the setup XML path, and is handed to RegistryRun. The window can
 * close only through the Configure action, which removes reboot entries and returns true.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using IxtaVan;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;


namespace IxtaVan.NextGen
{
    public partial class CompletedConfigureForm : System.Windows.Window
    {
        #region private member
        /// <summary>
        /// The caller's state hashtable; setting SKIPTHISFORM in it tells the caller not to show
        /// this form.
        /// </summary>
        Hashtable props;
        /// <summary>
        /// Set by the Configure action; FormClosing cancels every close while it is false.
        /// </summary>
        bool Configuring = false;
        LocalizedStrings lss;      
        #endregion

        #region Constructor

        /// <summary>
        ///less used constructor
        /// </summary>
         public CompletedConfigureForm()
         {
             InitializeComponent();
             this.MouseLeftButtonDown += delegate
             {
                 DragMove();
             };
             //this client area will be displayed always at screen top
             Topmost = true;
         }

        /// <summary>
        /// constructor for CompletedConfigureForm
        /// </summary>
        /// <param name="_props">State hashtable</param>
        [SecuritySafeCritical]
         public CompletedConfigureForm(Hashtable _props)
         {
             try
             {
                 this.props = _props;
                 Trace.WriteLine("Entered CompletedConfigureForm constructor", TraceEventType.Information.ToString());
                 // A missing CONFIGURATORWILLRUN key counts as 0, and at 0 the form is skipped
                 // before InitializeComponent, so no controls are created.
                 int ConfiguratorWillRun = 0;
                 if (props.ContainsKey(StateConstants.CONFIGURATORWILLRUN))
                     ConfiguratorWillRun = (int)props[StateConstants.CONFIGURATORWILLRUN];
                 if (ConfiguratorWillRun == 0)
                 {
                     Trace.WriteLine("Skipping CompletedConfigureForm because Configurator will not run", TraceEventType.Information.ToString());
                     props[StateConstants.SKIPTHISFORM] = 1;
                     return;
                 }

                 InitializeComponent();

                 this.MouseLeftButtonDown += delegate
                 {
                     DragMove();
                 };
                 lss = props[StateConstants.LOCALIZECLASS] as LocalizedStrings;
                 // A null localized title becomes an empty title.
                 Title = lss.LocalizedFormTitle == null ? "" : lss.LocalizedFormTitle;

                 
                 // Each MsiResult code is turned into a Win32Exception only to trace the matching
                 // system message. The FailInst template is filled with the code, so with several
                 // failures only the last one's text remains, and the completed text is hidden.
                 if (((Hashtable)props)[StateConstants.MSIERRORS] != null)
                 {
                     List<MsiResult> mr;
                     mr = ((Hashtable)props)[StateConstants.MSIERRORS] as List<MsiResult>;
                     foreach (MsiResult ms in mr)
                     {
                         string str;
                         str = lss.GetLocalizedTextFor("FailInst");
                         Win32Exception we;
                         we = new Win32Exception((int)ms.Result);
                         Trace.WriteLine("Install MSI failure " + ms.Result.ToString() + " " + we.Message, TraceEventType.Information.ToString());
                         MsiErrMsg.Text = string.Format(str, ms.Result);
                         CompletedText.Visibility = Visibility.Hidden;
                     }
                     MsiErrMsg.Visibility = Visibility.Visible;
                 }

           
             }
             catch (Exception ex)
             {
                 // Exceptions are traced and not passed on; the form stays as far as it was built.
                 Trace.WriteLine("Exception caught in CompletedConfigureForm constructor. Exception - "  + ex.Message + " Stack trace is " + ex.StackTrace, TraceEventType.Warning.ToString());
             }
         }
        #endregion


        #region public methods
        /// <summary>
        /// Used to silently take action if any condition is satisfied
        /// It involves two condition doNotShow flag and 
        /// definition for auto button click
        /// </summary>
        /// <returns>true if the form was handled silently</returns>
        

        private bool RunDoNotShowWorkFlow()
        {
            bool retValue = false;
            // When do-not-show is set for this form type, the Configure action runs without user
            // input, and true is returned so that loading stops before the image.
            if (CommonUtil.IsDoNotShowSet(props, this.GetType().Name))
            {
                CompletedConfigureFormConfigure_Click(null, null);
                Trace.WriteLine("No CompletedConfigureForm are provided in response file", TraceEventType.Information.ToString());
                Trace.WriteLine("Exit from CompletedConfigureForm DoNotShowWorkFlow", TraceEventType.Information.ToString());
                retValue = true;
            }
            return retValue;
        }

        /// <summary>
        /// Function used for silent runs
        /// </summary>
        /// <returns>Always true</returns>
        public Nullable<bool> SilentCall()
        {
            // Always reports success for silent runs, without running the Configure action.
            return true;
        }

        #endregion

        #region Event Handle region
        /// <summary>
        /// Handles the  ConfigureOption button click event
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">event arguments</param>
        private void CompletedConfigureFormConfigure_Click(object sender, EventArgs e)
        {
            // Configuring must be set before DialogResult, because setting DialogResult closes the
            // window and FormClosing would otherwise cancel that close.
            Configuring = true;
            RegistryRun RunPostInstall = new RegistryRun(props);
            Trace.WriteLine("Deleting reboot entries ... Configure button click.", TraceEventType.Information.ToString());
            RunPostInstall.DeleteRebootEntries();
            this.DialogResult = true;
        }
        [SecuritySafeCritical]
        private void CompletedConfigureFormViewReadme_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The readme is given the folder of the setup XML file.
            HelpFileNode.DisplayReadMe(Path.GetDirectoryName(props[StateConstants.XMLFILE] as string));
        }
        #endregion

        #region window events
        private void CompletedConfigureForm_FormClosing(object sender, CancelEventArgs e)
        {
            // The close button and Alt+F4 are refused; only a close after the Configure action is
            // allowed.
            if (Configuring)
                return;

            e.Cancel = true;
        }


        /// <summary>
        /// Form Load event
        /// </summary>
        

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (RunDoNotShowWorkFlow())
                return;           
            try
            {
                // The branding image path is relative, and a load failure is only traced.
                CompletedPic.Source = IxtaVan.NextGen.Resources.Utils.LoadWFPImageFromPath("External" + "\\" + "Branding" + "\\" + "CompletedNew.bmp");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message, TraceEventType.Warning.ToString());
            }
        }
        #endregion

    }
}
