using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PreRequisite.Common;
using PreRequisite.ViewModel;

namespace PreRequisite.View
{
	/// <summary>
	/// This class is code behind class for PrerequisiteDetail Windows in .XAML 
	/// This deals with elements related to UI such as button controls and ListView
	/// High level design of the Prerequisite detail window follows MVVM design pattern
	/// This class will reference PrerequisiteDetailviewmodel class for functionality
	/// </summary>
	public partial class PrerequisiteDetail : Window
	{
		private PrerequisiteDetailViewModel viewModel;


		public PrerequisiteDetail(PreRequisite.Model.PrerequisiteDetailModel prereqInformation)
		{
			viewModel = new PrerequisiteDetailViewModel(prereqInformation);
			// Lets the window be dragged by pressing the left mouse button anywhere on it.
			this.MouseLeftButtonDown += (s, args) => DragMove();
			InitializeComponent();
		}

		/// <summary>
		/// UI loading time function binds the design pattern from codebehind 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void PrerequisiteDetal_Loaded(object sender, RoutedEventArgs e)
		{
			// fills the ListView
			this.DataContext = viewModel.getPrerequisiteDetails();
		}

		/// <summary>
		///  UI ok button functionlity settings(view model design pattern)
		///  This sets dialogresult property to true 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void PrerequisiteDetalOK_Clicked(object sender, RoutedEventArgs e)
		{

			// Setting DialogResult closes a window that was shown with ShowDialog.
			DialogResult = true;
		}


		/// <summary>
		/// Setting this to true will prevent window closing functionality 
		/// </summary>
		internal bool bFormClosing;
		/// <summary>
		/// This function prevents PrerequisiteDetalView from closing on Alt+F4 operation
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void PrerequisiteDetal_FormClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancels only the close that Alt+F4 started, then clears the flag so the OK button
			// can still close the window.
			if (bFormClosing)
			{
				e.Cancel = true;
				bFormClosing = false;
			}
		}

		/// <summary>
		/// This function will validate the Alt-F4 operation in 
		/// PrerequisiteDetailView
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void PrerequisiteDetal_KeyDown(object sender, KeyEventArgs e)
		{
			// Alt key combinations arrive as Key.System, so F4 is read from SystemKey.
			if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
				this.bFormClosing = true;
		}


	}
}
