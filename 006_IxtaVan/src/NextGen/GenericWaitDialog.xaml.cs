/*
 * Shows a draggable wait window during setup, with three constructors choosing its title and which
 * wait panel is visible. Dragging works anywhere on the window through the left-button handler.
 * Loading makes the window topmost with a wait cursor, and unloading undoes both.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Automation.Peers;
using System.Windows.Automation;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
namespace IxtaVan.NextGen
{
	/// <summary>
	/// Interaction logic for GenericWaitDialog.xaml
	/// </summary>
	public partial class GenericWaitDialog : Window
	{
		Hashtable MyState;
		LocalizedStrings lss;

		/// <summary>
		/// Reads the localization object and product name from the shared state table. Any failure,
		/// including a missing localization entry, is traced and swallowed, which leaves the window
		/// only partly set up.
		/// </summary>
		public GenericWaitDialog(Hashtable _state)
		{
            try
            {
				MyState = _state;
				InitializeComponent();
                MouseLeftButtonDown += delegate { DragMove(); };
				lss = MyState[StateConstants.LOCALIZECLASS] as LocalizedStrings;
				this.Title = MyState[StateConstants.MAINPRODUCTNAME] as string + " " + lss.GetLocalizedTextFor("Installation");
				PleaseWaitBox1.Visibility = Visibility.Hidden;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception caught in GenericWaitDialog constructor" + e.Message + e.StackTrace, TraceEventType.Warning.ToString());
            }
        }

		public GenericWaitDialog(String PleaseWaitText, LocalizedStrings LocalLs)
		{
			InitializeComponent();
			MouseLeftButtonDown += delegate { DragMove(); };
			Title = LocalLs.GetLocalizedTextFor("SetupInit");
		}

		/// <summary>
		/// Swaps the default wait panel for the admin-user wait panel.
		/// </summary>
		public GenericWaitDialog(LocalizedStrings LocalLs)
		{
			InitializeComponent();
			MouseLeftButtonDown += delegate { DragMove(); };
			Title = LocalLs.GetLocalizedTextFor("WaitForAdminUserForm");
			PleaseWaitBox.Visibility = Visibility.Hidden;
			AdminUserFormWait.Visibility = Visibility.Visible;
		}

		private void GenericWaitDialog_Load(object sender, RoutedEventArgs e)
		{
			this.Topmost = true;
			this.Cursor = System.Windows.Input.Cursors.Wait;
		}

		private void GenericWaitDialog_Unload(object sender, RoutedEventArgs e)
		{
			this.Cursor = System.Windows.Input.Cursors.Arrow;
			this.Topmost = false;
		}
	}
}
