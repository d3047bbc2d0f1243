/*
 * Shows a modal message box on a separate STA thread and blocks the caller until the box closes.
 * Show starts a thread that runs ShowDisplayMessageWindow. That method builds the window, binds a
 * new MessageBoxViewModel as its DataContext and runs ShowDialog. When the dialog ends, it copies
 * the view model's Result into the static result field and signals the shared AutoResetEvent that
 * Show is waiting on. Escape and window closing are passed on to the view model's commands.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using PreRequisite.Common;
using  PreRequisite.ViewModel;


namespace PreRequisite.View
{
    /// <summary>
    /// Interaction logic for DisplayMessageWindow.xaml
    /// </summary>
    public partial class DisplayMessageWindow : Window
    {
         /// <summary>
         /// Each thread has its own copy of this field, so the window stored here belongs to the
         /// thread that created it.
         /// </summary>
         [ThreadStatic]
         private static DisplayMessageWindow _messageBoxWindow = null;
         /// <summary>
         /// One event is shared by every Show call, so calls that overlap would wake on each
         /// other's signal.
         /// </summary>
         private static AutoResetEvent waitforclose = new AutoResetEvent(false);
        private MessageBoxViewModel _viewModel;
        private static MessageBoxResult result;
        public DisplayMessageWindow()
        {
            InitializeComponent();
        }
       
        public static MessageBoxResult Show(Action<Window> setOwner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            MessageBoxViewModel _viewModel = null;
            { 
            Thread _newThread = new Thread(() => { ShowDisplayMessageWindow(_viewModel, caption, messageBoxText, button, icon, defaultResult,waitforclose); });
            _newThread.SetApartmentState(ApartmentState.STA);
            // Clearing the event before the thread starts keeps an old signal from releasing
            // WaitOne before this dialog has closed.
            waitforclose.Reset();
            _newThread.Start();
            // Blocks the calling thread until ShowDisplayMessageWindow calls Set after ShowDialog
            // returns.
            waitforclose.WaitOne();
            return result;
            }
        }
        public static void ShowDisplayMessageWindow(MessageBoxViewModel _viewmodel, string caption, string messageBoxText, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult,AutoResetEvent waitforClose)
        {

            _messageBoxWindow =new DisplayMessageWindow();
            _viewmodel = new MessageBoxViewModel(_messageBoxWindow, caption, messageBoxText, button, icon, defaultResult);
            _messageBoxWindow._viewModel = _viewmodel;
            _messageBoxWindow.DataContext = _messageBoxWindow._viewModel;
            _messageBoxWindow.ShowDialog();
            // ShowDialog has returned by this point, so OnClosed has already run CloseCommand
            // before Result is read.
            result = _viewmodel.Result;
            waitforClose.Set();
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
            // Runs CloseCommand after every close, whether it came from a button, Escape or the
            // title bar.
            _viewModel.CloseCommand.Execute(null);
        }

        private void DisplayMessage_Loaded(object sender, RoutedEventArgs e)
        {

        }
        
    }
}
