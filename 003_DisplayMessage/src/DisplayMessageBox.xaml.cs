/*
 * View model behind the custom message box window. The constructor takes a title, a message, a
 * button option and an icon kind, then works out which buttons are visible and which image brush
 * to show. The Yes, No, OK and Escape commands each write Result and then close the view that was
 * passed in. The close command only fills in a Result when none was chosen. Every property setter,
 * apart from the commands, raises PropertyChanged so bindings on the window pick up the new
 * values.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IxtaVan;

using HorizontalAlignment_Base = System.Windows.HorizontalAlignment;
using MessageBoxButton_Base = System.Windows.MessageBoxButton;
using MessageBoxImage_Base = System.Windows.MessageBoxImage;
using MessageBoxResult_Base = System.Windows.MessageBoxResult;
using VerticalAlignment_Base = System.Windows.VerticalAlignment;
using Visibility_Base = System.Windows.Visibility;

namespace DisplayMessage
{
    /// <summary>
    /// A view model class for MessageBox class.
    /// </summary>
    public class MessageBoxViewModel : INotifyPropertyChanged
    {
        #region Constants and Fields

        /// <summary>
        /// These three default-button flags are never set inside this class, so they stay false
        /// unless something outside changes them.
        /// </summary>
        private bool _isOkDefault;
        private bool _isYesDefault;
        private bool _isNoDefault;

        private string _title;
        private string _message;

        private MessageBoxButton_Base _buttonOption;
        private MessageBoxOptions _options;

        /// <summary>
        /// Both visibility fields start at Visible, which is enum value zero. SetButtonVisibility
        /// only ever collapses a button, so a button stays visible unless its option hides it.
        /// </summary>
        private Visibility_Base _yesNoVisibility;
        private Visibility_Base _okVisibility;

        private ICommand _yesCommand;
        private ICommand _noCommand;
        private ICommand _okCommand;
        private ICommand _escapeCommand;
        private ICommand _closeCommand;

        // Close instance of DisplayMessage
        private DisplayMessageWindow _view;

        /// <summary>
        /// Only SetImageSource writes this field. It keeps the bitmap that the MessageImage brush
        /// wraps.
        /// </summary>
        private ImageSource _messageImageSource;
        private ImageBrush _messageImage;
        #endregion

        #region Properties

        /// <summary>
        /// MessageBox result
        /// </summary>
        public MessageBoxResult_Base Result { get; set; }

        /// <summary>
        /// Button option
        /// </summary>
        public MessageBoxButton_Base ButtonOption
        {
            get
            {
                return _buttonOption;
            }
            set
            {
                // Comparing against the stored value means bindings are not notified when a value
                // is set again unchanged. The other value setters in this class use the same
                // pattern.
                if (_buttonOption != value)
                {
                    _buttonOption = value;
                    NotifyPropertyChange("ButtonOption");
                }
            }
        }

        /// <summary>
        /// Message box options
        /// </summary>
        public MessageBoxOptions Options
        {
            get
            {
                return _options;
            }
            set
            {
                if (_options != value)
                {
                    _options = value;
                    NotifyPropertyChange("Options");
                }
            }
        }

        /// <summary>
        /// Title
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    NotifyPropertyChange("Title");
                }
            }
        }

        /// <summary>
        /// Message
        /// </summary>
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                if (_message != value)
                {
                    _message = value;
                    NotifyPropertyChange("Message");
                }
            }
        }

        /// <summary>
        /// Message image
        /// </summary>
        public ImageBrush MessageImage
        {
            get
            {
                return _messageImage;
            }
            set
            {
                // Unlike the other setters, this one has no equality check, so it raises
                // PropertyChanged on every assignment, including an assignment of null.
                _messageImage = value;
                NotifyPropertyChange("MessageImageSource");
            }
        }

        /// <summary>
        /// Visibility of the Yes and No buttons
        /// </summary>
        public Visibility_Base YesNoVisibility
        {
            get
            {
                return _yesNoVisibility;
            }
            set
            {
                if (_yesNoVisibility != value)
                {
                    _yesNoVisibility = value;
                    NotifyPropertyChange("YesNoVisibility");
                }
            }
        }

        /// <summary>
        /// Visibility of the OK button
        /// </summary>
        public Visibility_Base OkVisibility
        {
            get
            {
                return _okVisibility;
            }
            set
            {
                if (_okVisibility != value)
                {
                    _okVisibility = value;
                    NotifyPropertyChange("OkVisibility");
                }
            }
        }

        /// <summary>
        /// Whether OK is the default button
        /// </summary>
        public bool IsOkDefault
        {
            get
            {
                return _isOkDefault;
            }
            set
            {
                if (_isOkDefault != value)
                {
                    _isOkDefault = value;
                    NotifyPropertyChange("IsOkDefault");
                }
            }
        }

        /// <summary>
        /// Whether Yes is the default button
        /// </summary>
        public bool IsYesDefault
        {
            get
            {
                return _isYesDefault;
            }
            set
            {
                if (_isYesDefault != value)
                {
                    _isYesDefault = value;
                    NotifyPropertyChange("IsYesDefault");
                }
            }
        }

        /// <summary>
        /// Whether No is the default button
        /// </summary>
        public bool IsNoDefault
        {
            get
            {
                return _isNoDefault;
            }
            set
            {
                if (_isNoDefault != value)
                {
                    _isNoDefault = value;
                    NotifyPropertyChange("IsNoDefault");
                }
            }
        }

        /// <summary>
        /// Yes command
        /// </summary>
        public ICommand YesCommand
        {
            get
            {
                if (_yesCommand == null)
                {
                    // The command is built on the first get and then cached, so every binding gets
                    // the same instance. When it runs, it records Yes before closing the view, so
                    // a caller can read Result once the window has closed.
                    _yesCommand = new DelegateCommand(() =>
                    {
                        Result = MessageBoxResult_Base.Yes;
                        _view.Close();
                    });
                }
                return _yesCommand;
            }
        }

        /// <summary>
        /// No command
        /// </summary>
        public ICommand NoCommand
        {
            get
            {
                if (_noCommand == null)
                {
                    _noCommand = new DelegateCommand(() =>
                    {
                        Result = MessageBoxResult_Base.No;
                        _view.Close();
                    });
                }
                return _noCommand;
            }
        }

        /// <summary>
        /// OK command
        /// </summary>
        public ICommand OkCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    _okCommand = new DelegateCommand(() =>
                    {
                        Result = MessageBoxResult_Base.OK;
                        _view.Close();
                    });
                }
                return _okCommand;
            }
        }

        /// <summary>
        /// Escape command
        /// </summary>
        public ICommand EscapeCommand
        {
            get
            {
                if (_escapeCommand == null)
                {
                    _escapeCommand = new DelegateCommand(() =>
                    {
                        // Escape only dismisses a box that shows just OK, and it reports OK. With
                        // Yes/No it does nothing, so the user has to pick one of the two answers.
                        if (ButtonOption == MessageBoxButton_Base.OK)
                        {
                            Result = MessageBoxResult_Base.OK;
                            _view.Close();
                        }
                    });
                }
                return _escapeCommand;
            }
        }

        /// <summary>
        /// Close command
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new DelegateCommand(() =>
                    {
                        // This command does not close anything itself. If no button command has
                        // run, Result is still None (the default of an unset enum property). An
                        // OK-only box then reports OK, while a Yes/No box keeps None.
                        if (Result == MessageBoxResult_Base.None && ButtonOption == MessageBoxButton_Base.OK)
                        {
                            Result = MessageBoxResult_Base.OK;
                        }
                    });
                }
                return _closeCommand;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised only through NotifyPropertyChange.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="view">View</param>
        /// <param name="title">Title</param>
        /// <param name="message">Message</param>
        /// <param name="buttonOption">Button option</param>
        /// <param name="image">Image</param>
        public MessageBoxViewModel
        (DisplayMessageWindow view, string title, string message, MessageBoxButton_Base buttonOption, MessageBoxImage_Base image)
        {
            // These setters fire PropertyChanged before any binding can have subscribed. The null
            // check in NotifyPropertyChange makes those early calls do nothing.
            this.Title = title;
            this.Message = message;
            this.ButtonOption = buttonOption;

            SetButtonVisibility(buttonOption);
            SetImageSource(image);

            // _view is read only inside the command bodies, so it only has to be assigned before a
            // command executes. Assigning it after the setup calls is therefore fine.
            _view = view;
        }

        #endregion

        #region Event Methods

        /// <summary>
        /// ButtonOption property change event handler.
        /// </summary>
        private void NotifyPropertyChange(string property)
        {
            // With no subscribers the handler is null, and the notification is skipped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Get visibility of buttons.
        /// </summary>
        /// <param name="buttonOption">button option</param>
        private void SetButtonVisibility(MessageBoxButton_Base buttonOption)
        {
            // For example, YesNo collapses OK and leaves Yes/No at Visible, while OK collapses
            // Yes/No. Any other option, such as OKCancel, collapses both groups, so no button is
            // shown.
            switch (buttonOption)
            {
                case MessageBoxButton_Base.OK:
                    YesNoVisibility = Visibility_Base.Collapsed;
                    break;

                case MessageBoxButton_Base.YesNo:
                    OkVisibility = Visibility_Base.Collapsed;
                    break;

                default:
                    YesNoVisibility = Visibility_Base.Collapsed;
                    OkVisibility = Visibility_Base.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Get image source.
        /// </summary>
        /// <param name="image">image</param>
        private void SetImageSource(MessageBoxImage_Base image)
        {
            // The images load from pack URIs inside the application's resources. Because Hand and
            // Stop share Error's value, Exclamation shares Warning's, and Asterisk shares
            // Information's, those aliases map to the same icons. Every other value, including
            // None and Question, sets a null brush and no icon appears.
            switch (image)
            {
                case MessageBoxImage_Base.Error:
                    _messageImageSource = new BitmapImage(new
                            System.Uri(@"pack://application:,,,/Resources/Images/error.png"));
                    MessageImage = new ImageBrush(_messageImageSource);
                    break;
                case MessageBoxImage_Base.Warning:
                    _messageImageSource = new BitmapImage(new
                           System.Uri(@"pack://application:,,,/Resources/Images/warning.png"));
                    MessageImage = new ImageBrush(_messageImageSource);
                    break;
                case MessageBoxImage_Base.Information:
                    _messageImageSource = new BitmapImage(new
                           System.Uri(@"pack://application:,,,/Resources/Images/information.png"));
                    MessageImage = new ImageBrush(_messageImageSource);
                    break;
                default:
                    MessageImage = null;
                    break;
            }
        }

        #endregion
    }
}
