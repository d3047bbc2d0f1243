/*
 * Shows a minimal progress window for an install, with a product name, status text and a 0 to 100
 * progress bar. The Update methods post their changes to the application dispatcher at background
 * priority, so callers on other threads can use them and the changes apply in the order they were
 * posted. Alt+F4 is blocked: the key handler sets a flag that makes the next close attempt cancel
 * itself.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Automation.Peers;
using System.Windows.Automation;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Forms;
using System.Diagnostics;
namespace IxtaVan.NextGen
{
	/// <summary>
	/// Interaction logic for MinGuiForm.xaml
	/// </summary>
	public partial class MinGuiForm : Window
	{
		/// <summary>
		/// Window title applied at Load unless the string constructor replaces it.
		/// </summary>
		private string strTitleText = "Installation ";

		public MinGuiForm()
		{
            try
            {
                Trace.WriteLine("Entered MinGuiForm constructor", TraceEventType.Information.ToString());
                InitializeComponent();
                MouseLeftButtonDown += delegate { DragMove(); };

                System.Windows.Forms.Application.EnableVisualStyles();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception caught in MinGuiForm constructor" + e.Message + e.StackTrace, TraceEventType.Warning.ToString());
            }
        }

		public MinGuiForm(string strTitle)
		{
            Trace.WriteLine("Entered MinGuiForm constructor", TraceEventType.Information.ToString());
			InitializeComponent();
            MouseLeftButtonDown += delegate { DragMove(); };
			strTitleText = strTitle;
			System.Windows.Forms.Application.EnableVisualStyles();
		}

		private void MinGuiForm_Load(object sender, EventArgs e)
		{
            // Form is loaded, bring forms to front.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background
                , new Action(() => { this.WindowState = WindowState.Normal; this.Topmost = true; this.Activate(); this.Focus(); }));

           // Set the cursor to indicate a wait.
			this.Cursor = System.Windows.Input.Cursors.Wait;
			// A determinate bar from 0 to 100, so values passed to UpdateProgressBar read as
			// percentages.
			MinGuiProgressbar.Visibility = Visibility.Visible;
			MinGuiProgressbar.IsIndeterminate = false;
			MinGuiProgressbar.Value = 0;
			MinGuiProgressbar.Maximum = 100;
			this.Title = strTitleText;
		}

		public void UpdateLabel(string strProdName)
		{
			// A null name is ignored and the current text is kept; UpdateProgressLabel has no such
			// check.
			if (strProdName != null)
			{
				System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, 
					new Action(() => ProdNamText.Text = strProdName));
			}
		}

		public void UpdateProgressLabel(string strStatus)
		{
			System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, 
				new Action(() => ProgressText.Text = strStatus));
		}

		/// <summary>
		/// WPF coerces values outside 0 to 100 into that range.
		/// </summary>
		public void UpdateProgressBar(Int32 nProgressStatus)
		{
			System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
				new Action(() => MinGuiProgressbar.Value = nProgressStatus));
		}

		private void MinGuiForm_FormClosing(object sender, CancelEventArgs e)
		{
            // Restore cursor to the default arrow.
			this.Cursor = System.Windows.Input.Cursors.Arrow;
			// Cancels only the close caused by Alt+F4, then clears the flag so the next close,
			// including Close() from code, goes through.
			if (bFormClosing == true)
			{
				e.Cancel = true;
				bFormClosing = false;
			}
		}

		private void MinGuiForm_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// With Alt held, WPF reports F4 in SystemKey rather than Key.
			if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
			{
				bFormClosing = true;
			}
		}

		private bool bFormClosing = false;
	}
}
