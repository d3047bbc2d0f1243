/*
 * Warning dialog with three actions: open an install guide, cancel, or proceed. Cancel and proceed
 * end ShowDialog with false or true. The proceed button is shown or hidden on Loaded, based on a
 * flag that SetProceedBtnHide and SetProceedBtnShow set, so those must be called before the window
 * loads. Pressing Alt+F4 sets bFormClosing in KeyDown, and the Closing handler then cancels that
 * one close and clears the flag.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PreRequisite.Common;

namespace PreRequisite.View
{
	/// <summary>
	/// Interaction logic for WarningOS.xaml
	/// </summary>
	public partial class WarningOS : Window
	{
		private bool bProceedBtnHide;
		public string viewInstallGuideName;

		public WarningOS(string viewinstallGuideName)
		{
			this.viewInstallGuideName = string.Empty;
			this.viewInstallGuideName = viewinstallGuideName;
			this.MouseLeftButtonDown += (s, args) => DragMove();
			InitializeComponent();
		}

		private void WarningOSViewInstallGuide_Click(object sender, RoutedEventArgs e)
		{
			if (!string.IsNullOrWhiteSpace(this.viewInstallGuideName))
			{
				// The guide is looked for first in the application folder; if it is not there, the
				// path is rebuilt under the INSTALLFILES subfolder.
				string destinationPath = Path.Combine(App.ApplicationPath, this.viewInstallGuideName);
				if (!File.Exists(destinationPath))
				{
					destinationPath = Path.Combine(App.ApplicationPath, Constants.INSTALLFILES);
					// GetFullPath resolves any relative segments in the guide name. This second
					// path is handed to StartProcess without an existence check.
					destinationPath = Path.GetFullPath(Path.Combine(destinationPath, this.viewInstallGuideName));
				}
				Utils.StartProcess(destinationPath);
				return;
			}
			// This line is reached only when no guide name was given, or the name is blank.
			Trace.WriteLine("View install Guide Name is empty.", TraceEventType.Information.ToString());
		}

		private void WarningOSCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = new bool?(false);
		}

		private void WarningOSNext_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = new bool?(true);
		}

		public void SetProceedBtnHide()
		{
			this.bProceedBtnHide = true;
		}

		public void SetProceedBtnShow()
		{
			this.bProceedBtnHide = false;
		}

		private void WarningOSLoaded(object sender, RoutedEventArgs e)
		{
			if (this.bProceedBtnHide)
			{
				// Hidden keeps the button's layout space, so the other buttons do not move.
				this.WarningOSButtonNext.Visibility = Visibility.Hidden;
				return;
			}
			this.WarningOSButtonNext.Visibility = Visibility.Visible;
		}

		private void WarningOS_KeyDown(object sender, KeyEventArgs e)
		{
			if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
			{
				bFormClosing = true;
			}
		}

		internal bool bFormClosing;

		private void WarningOS_FormClosing(object sender, CancelEventArgs e)
		{
			if (bFormClosing)
			{
				e.Cancel = true;
				// The flag is cleared so that only the close started by Alt+F4 is cancelled, and
				// the next close attempt goes through.
				bFormClosing = false;
			}
		}
	}
}
