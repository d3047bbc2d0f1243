namespace DisplayMessage
{
	using System;
	using System.Windows;
	using System.Windows.Input;

	/// Window for displaying a custom message with a caption, buttons and an icon.
	public partial class DisplayMessageWindow : Window
	{
		/// Initializes a new instance of the <see cref="DisplayMessageWindow"/> class.
		public DisplayMessageWindow()
		{
			InitializeComponent();

			// Add handlers to handle dragging the window by the body area
			MouseLeftButtonDown += delegate { DragMove(); };
		}

		/// <summary>
		/// The window shown by Show; thread static so that each thread keeps its own instance.
		/// </summary>
		[ThreadStatic]
		private static DisplayMessageWindow _messageBoxWindow;

		private bool bFormClosing;

		MessageBoxViewModel _viewModel;
		///The owner.
		///The message box text.
		///The caption.
		///The button.
		///The icon.
		///A Instance of the MessageBoxResult
		public static MessageBoxResult Show(Action<Window> setOwner,
											string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
		{
			_messageBoxWindow = new DisplayMessageWindow();
			// The owner is set before ShowDialog, since a window's Owner cannot be changed to a
			// window that is not yet shown.
			setOwner(_messageBoxWindow);

			_messageBoxWindow._viewModel = new MessageBoxViewModel(_messageBoxWindow, caption,
																 messageBoxText, button, icon);


			_messageBoxWindow.DataContext = _messageBoxWindow._viewModel;
			_messageBoxWindow.ShowDialog();
			// This returns whatever Result the view model holds after the dialog closes, including
			// when the window is closed without pressing a button.
			return _messageBoxWindow._viewModel.Result;
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				_viewModel.EscapeCommand.Execute(null);
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// The close command runs after every kind of close, including Alt+F4 and closes from
			// code.
			_viewModel.CloseCommand.Execute(null);
		}

		private void DisplayMessage_Loaded(object sender, RoutedEventArgs e)
		{
			//http://www.codeproject.com/KB/wpf/WPF_WindowTasks_Autotrap.aspx

			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
			new Action(() =>
			{
				WindowState = WindowState.Normal;
				Activate();
				Focus();
				Topmost = true;
			}
			));
		}
		private void DisplayMessage_FormClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The flag is set by the Alt+F4 handler. It cancels only one close and then clears
			// itself, so a later close goes through.
			if (bFormClosing == true)
			{
				e.Cancel = true;
				bFormClosing = false;
			}
		}
		private void DisplayMessage_KeyDown(object sender, KeyEventArgs e)
		{
			// The Alt + F4 we Shows up only on the VDI machines (KeyDown). 
			// To fix the issue we are setting the Cancel property to 'True'.
			if (e.SystemKey == Key.F4 && Keyboard.Modifiers == ModifierKeys.Alt)
			{
				bFormClosing = true;
			}
		}
	}
}
