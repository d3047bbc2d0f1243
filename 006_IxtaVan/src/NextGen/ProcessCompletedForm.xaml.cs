/*
 * Final window of the install, showing a completion message or a localized failure message when
 * the shared property table holds MSI results. Finishing deletes reboot entries through
 * RegistryRun and sets DialogResult to true, which closes a window opened with ShowDialog. If the
 * do-not-show setting is on for this form, Load runs the finish step itself, so the window closes
 * without user input. Alt+F4 is blocked by a flag that the key handler sets and the next close
 * attempt consumes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Automation.Peers;
using System.Windows.Automation;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Forms;
using IxtaVan.NextGen.Resources;
using System.IO;
using System.Diagnostics;

namespace IxtaVan.NextGen
{
	/// <summary>
	/// Interaction logic for ProcessCompletedForm.xaml
	/// </summary>
	public partial class ProcessCompletedForm : Window
	{
		Hashtable props = null;
		LocalizedStrings lss = null;

		public ProcessCompletedForm(Hashtable _props)
		{
            try
            {
				List<MsiResult> ErrorList;
				string strErrorMsg;
				System.ComponentModel.Win32Exception win32Ex;

				props = _props;
				lss   = props[StateConstants.LOCALIZECLASS] as LocalizedStrings;
				
				InitializeComponent();

				MouseLeftButtonDown += delegate { DragMove (); };
				
				//set the form title, caption
				this.Title = lss.LocalizedFormTitle;
		
				// Log any msi errors
				if(props[StateConstants.MSIERRORS] != null)
				{
					// Each result is traced with its system message, and the shown text is
					// overwritten per entry, so the window ends up showing the last one; its code
					// fills the first placeholder of the localized FailInst format.
					ErrorList = props[StateConstants.MSIERRORS] as List<MsiResult>;

					foreach(MsiResult msiError in ErrorList)
					{
						strErrorMsg = lss.GetLocalizedTextFor("FailInst");
						// Built from the result code only to look up that code's system error
						// text.
						win32Ex = new System.ComponentModel.Win32Exception((int)msiError.Result);
						System.Diagnostics.Trace.WriteLine("Install MSI failure " + msiError.Result.ToString() + " " + win32Ex.Message, System.Diagnostics.TraceEventType.Error.ToString());
						MsiErrMsg.Text = String.Format(strErrorMsg, msiError.Result);
						CompletedText.Visibility = Visibility.Hidden;
						MsiErrMsg.Visibility = Visibility.Visible;
					}
				}
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception caught in ProcessCompletedForm constructor" + e.Message + e.StackTrace, TraceEventType.Warning.ToString());
            }
		}

		private void ProcessCompletedFormFinish_Click(object sender, System.EventArgs e)
		{
			this.Topmost = false;
            RegistryRun _registryRun = new RegistryRun(props);
            System.Diagnostics.Trace.WriteLine("Deleting reboot entries ... Finish button click.", TraceEventType.Information.ToString());
            _registryRun.DeleteRebootEntries();
			// Setting DialogResult closes the dialog; outside ShowDialog, WPF throws
			// InvalidOperationException.
			DialogResult = true;
		}

		private void ProcessCompletedForm_Load(object sender, System.EventArgs e)
		{

		}

		private void ProcessCompletedForm_FormClosed(object sender, System.EventArgs e)
		{
		
		}
        
        private bool bFormClosing = false;
        private void ProcessCompletedForm_FormClosing(object sender, CancelEventArgs e)
        {
            this.Topmost = false;
            // Cancels only the close from Alt+F4, then resets the flag so later closes succeed.
            if(bFormClosing == true) {
                e.Cancel = true;
                bFormClosing = false;
            }
        }

        private void ProcessCompletedForm_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
            {                
                bFormClosing = true;
            }
        }
        
		private void ProcessCompletedForm_Load(object sender, RoutedEventArgs e)
		{
			// When the do-not-show step has already finished the form, skip bringing it forward
			// and loading the picture.
			if( RunDoNotShowWorkFlow() )
				return;

			this.Topmost = true;
			this.Activate();
			try
			{
				CompletedPic.Source = Utils.LoadWFPImageFromPath("External\\Branding\\CompletedNew.bmp");				
			}
			catch (System.IO.FileNotFoundException fileCheck)
			{
				Trace.WriteLine("ProcessCompletedForm: Branding file " + fileCheck.Message + " not found", TraceEventType.Information.ToString());
			}
		}

		private bool RunDoNotShowWorkFlow()
		{
			bool bWorkDone = false;

			// The setting is looked up by the runtime type name, so a subclass would be checked
			// under its own name.
			if(CommonUtil.IsDoNotShowSet(props, this.GetType().Name) == true)
			{
				ProcessCompletedFormFinish_Click(null, null);
				bWorkDone =true;
				Trace.WriteLine("Exit the " + "ProcessCompletedFormFinish" + " DoNotShowWorkFlow", TraceEventType.Information.ToString());
			}
			return bWorkDone;
		}
	}
}
