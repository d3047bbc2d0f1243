/*
 * Shows a message dialog on a separate STA thread and makes the caller wait for it to close. Show
 * resets a shared static event, starts the thread and blocks. ShowDisplayMessageWindow builds the
 * window and its MessageBoxViewModel, runs ShowDialog, copies the view model's Result into a
 * static field and sets the event, so Show can return that value.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using IxtaVan.ViewModels;

namespace PreRequisite.View
{
    /// <summary>
    /// Interaction logic for DisplayMessageWindow.xaml
    /// </summary>
    public partial class DisplayMessageWindow : Window
    {
        private MessageBoxViewModel _viewModel;

        /// <summary>
        /// Shared by all calls. Show resets it before starting the thread so that a leftover signal
        /// cannot release WaitOne early.
        /// </summary>
        static AutoResetEvent waitforclose = new AutoResetEvent(false);

        static MessageBoxResult result;

        public DisplayMessageWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// System MessageBox 처럼 상위에서 Dispatcher가 Delegate를 사용하여 UI 동작을 제어하기 때문에 
        /// 이렇게 구현
        /// </summary>
        /// <param name="messageBoxText"></param>
        /// <param name="caption"></param>
        /// <param name="button"></param>
        /// <param name="icon"></param>
        /// <param name="defaultResult"></param>
        /// <returns></returns>
        public static MessageBoxResult Show(Action<Window> setOwner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            MessageBoxViewModel _viewModel = null;
            Thread thread = new Thread(() => ShowDisplayMessageWindow(_viewModel, caption, messageBoxText, button, icon, defaultResult, waitforclose));
            // WPF requires an STA thread to create and show a window.
            thread.SetApartmentState(ApartmentState.STA);
            waitforclose.Reset();
            thread.Start();
            waitforclose.WaitOne();
            return result;
        }


        /// <summary>
        /// ThreadStatic gives each dialog thread its own window reference.
        /// </summary>
        [ThreadStatic]
        private static DisplayMessageWindow _messageBoxWindow = null;

        public static void ShowDisplayMessageWindow(MessageBoxViewModel _viewmodel, string caption, string messageBoxText, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, AutoResetEvent waitforClose)
        {
            _messageBoxWindow = new DisplayMessageWindow();
            _viewmodel = new MessageBoxViewModel(_messageBoxWindow, caption, messageBoxText, button, icon, defaultResult);
            _messageBoxWindow._viewModel = _viewmodel;
            _messageBoxWindow.DataContext = _messageBoxWindow._viewModel;
            _messageBoxWindow.ShowDialog();
            // Read only after ShowDialog returns, when the window has closed and the view model
            // holds the chosen result.
            result = _viewmodel.Result;
            waitforClose.Set();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                _viewModel.EscapeCommand.Execute(null);
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            // Runs the view model's CloseCommand after base handling on every close, however the
            // close was started.
            _viewModel.CloseCommand.Execute(null);
        }


        private void DisplayMessage_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
