/*
 * Backs a message-box window. The constructor stores the text, theme and button layout, then
 * derives which buttons show, which image appears and which button is the default, and keeps the
 * window so the commands can close it. Each button command records a MessageBoxResult in Result
 * before closing the window, so the code that opened the window can read Result afterwards. Most
 * property setters raise PropertyChanged only when the value actually changes, which keeps bound
 * views in step.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IxtaVan.Properties;
using IxtaVan.View;
using ResourcesRd = IxtaVan.Properties.Resources;

namespace IxtaVan.ViewModels
{
    public class MessageBoxViewModel : INotifyPropertyChanged
    {
        #region Fields

        private bool _isOkDefault;
        private bool _isYesDefault;
        private bool _isNoDefault;
        private bool _isCancelDefault;
        private String _title;
        private String _message;
        private MessageBoxButton _buttonOption;
        private MessageBoxOptions _options;
        /// <summary>
        /// Visibility's zero value is Visible, so all three button groups start shown, and
        /// SetButtonVisibility only ever collapses the groups a layout does not use.
        /// </summary>
        private Visibility _yesNoVisibility;
        private Visibility _okVisibility;
        private Visibility _cancelVisibility;
        private ICommand _yesCommand;
        private ICommand _noCommand;
        private ICommand _okCommand;
        private ICommand _escapeCommand;
        private ICommand _closeCommand;
        private ICommand _cancelCommand;
        /// <summary>
        /// This is the window the button commands close. It is assigned at the end of the
        /// constructor and is first needed when a command runs.
        /// </summary>
        private Window _view;
        private ImageSource _messageImageSource;
        private ImageBrush _messageImage;
        /// <summary>
        /// Only SetImageSource reads this, to choose the warning image, so it must be assigned
        /// before that call.
        /// </summary>
        private string _theme = string.Empty;
        #endregion Fields

        #region Public Properties

        /// <summary>
        /// Starts as MessageBoxResult.None, the enum's zero value, and stays None until a command
        /// sets it. CloseCommand relies on this to tell an unanswered dialog from an answered one.
        /// </summary>
        public MessageBoxResult Result { get; set; }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// The order matters: _theme is assigned before SetImageSource, which reads it, and
        /// ButtonOption is set before the visibility is derived. theme defaults to an empty string,
        /// which selects the plain warning image.
        /// </summary>
        public MessageBoxViewModel(Window view, String title, String message,
            MessageBoxButton buttonOption, MessageBoxImage image, MessageBoxResult defaultResult,string theme = "")
        {
            this.Title = title;
            this.Message = message;
            this._theme = theme;
            this.ButtonOption = buttonOption;
            SetButtonVisibility(buttonOption);
            SetImageSource(image);
            SetButtonDefault(defaultResult);
            this._view = view;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// EscapeCommand and CloseCommand read this when they run, not at construction, so changing
        /// it later changes how they behave.
        /// </summary>
        public MessageBoxButton ButtonOption
        {
            get => _buttonOption;
            set
            {
                if (_buttonOption != value)
                {
                    _buttonOption = value;
                    NotifyPropertyChange("ButtonOption");
                }
            }
        }

        public MessageBoxOptions Options
        {
            get => _options;
            set
            {
                if (_options != value)
                {
                    _options = value;
                    NotifyPropertyChange("Options");
                }
            }
        }

        public String Title
        {
            get => _title;
            set
            {
                if (_title != value)
                {
                    _title = value;
                    NotifyPropertyChange("Title");
                }
            }
        }

        public String Message
        {
            get => _message;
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
        /// Holds the brush that SetImageSource builds from _messageImageSource, or null when the
        /// image kind has no picture.
        /// </summary>
        public ImageBrush MessageImage
        {
            get { return _messageImage; }
            set
            {
                _messageImage = value;
                NotifyPropertyChange("MessageImageSource");
            }
        }

        public Visibility YesNoVisibility
        {
            get => _yesNoVisibility;
            set
            {
                if (_yesNoVisibility != value)
                {
                    _yesNoVisibility = value;
                    NotifyPropertyChange("YesNoVisibility");
                }
            }
        }

        public Visibility OkVisibility
        {
            get => _okVisibility;
            set
            {
                if (_okVisibility != value)
                {
                    _okVisibility = value;
                    NotifyPropertyChange("OkVisibility");
                }
            }
        }

        public Visibility CancelVisibility
        {
            get => _cancelVisibility;
            set
            {
                if (_cancelVisibility != value)
                {
                    _cancelVisibility = value;
                    NotifyPropertyChange("CancelVisibility");
                }
            }
        }

        /// <summary>
        /// Within this class, only SetButtonDefault assigns these default flags, and only to true.
        /// </summary>
        public bool IsOkDefault
        {
            get => _isOkDefault;
            set
            {
                if (_isOkDefault != value)
                {
                    _isOkDefault = value;
                    NotifyPropertyChange("IsOkDefault");
                }
            }
        }

        public bool IsYesDefault
        {
            get => _isYesDefault;
            set
            {
                if (_isYesDefault != value)
                {
                    _isYesDefault = value;
                    NotifyPropertyChange("IsYesDefault");
                }
            }
        }

        public bool IsNoDefault
        {
            get => _isNoDefault;
            set
            {
                if (_isNoDefault != value)
                {
                    _isNoDefault = value;
                    NotifyPropertyChange("IsNoDefault");
                }
            }
        }

        public bool IsCancelDefault
        {
            get => _isCancelDefault;
            set
            {
                if (_isCancelDefault != value)
                {
                    _isCancelDefault = value;
                    NotifyPropertyChange("IsCancelDefault");
                }
            }
        }

        #endregion Public Properties

        #region Commands

        /// <summary>
        /// Each command is built on first access and then cached, so repeated bindings reuse one
        /// instance. The lambda sets Result before closing _view, so the answer is already stored
        /// when the window goes away.
        /// </summary>
        public ICommand YesCommand
        {
            get
            {
                if (_yesCommand == null)
                {
                    _yesCommand = new DelegateCommand(() =>
                    {
                        Result = MessageBoxResult.Yes;
                        _view.Close();
                    });
                }

                return _yesCommand;
            }
        }

        public ICommand NoCommand
        {
            get
            {
                if (_noCommand == null)
                {
                    _noCommand = new DelegateCommand(() =>
                    {
                        Result = MessageBoxResult.No;
                        _view.Close();
                    });
                }

                return _noCommand;
            }
        }

        public ICommand OkCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    _okCommand = new DelegateCommand(() =>
                    {
                        Result = MessageBoxResult.OK;
                        _view.Close();
                    });
                }

                return _okCommand;
            }
        }

        /// <summary>
        /// Only the OK-only layout answers Escape, by reporting OK and closing the window. For
        /// OKCancel, YesNo or YesNoCancel the command does nothing, so the user has to press one of
        /// the visible buttons.
        /// </summary>
        public ICommand EscapeCommand
        {
            get
            {
                if (_escapeCommand == null)
                {
                    _escapeCommand = new DelegateCommand(() =>
                    {
                        switch (ButtonOption)
                        {
                            case MessageBoxButton.OK:
                                Result = MessageBoxResult.OK;
                                _view.Close();
                                break;
                        }
                    });
                }

                return _escapeCommand;
            }
        }

        /// <summary>
        /// Does not close the window itself. If no button has set Result yet, an OK-only dialog
        /// reports OK, while every other layout leaves Result as None. For example, a YesNo dialog
        /// that reaches this command without a choice yields None.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new DelegateCommand(() =>
                    {
                        if (Result == MessageBoxResult.None)
                        {
                            switch (ButtonOption)
                            {
                                case MessageBoxButton.OK:
                                    Result = MessageBoxResult.OK;
                                    break;
                            }
                        }
                    });
                }

                return _closeCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new DelegateCommand(() =>
                    {
                        Result = MessageBoxResult.Cancel;
                        _view.Close();
                    });
                }

                return _cancelCommand;
            }
        }

        #endregion Commands

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check lets setters run while no handler is attached, as happens with the
        /// property assignments made from the constructor.
        /// </summary>
        private void NotifyPropertyChange(String property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion INotifyPropertyChanged Members

        #region Private Methods

        /// <summary>
        /// For example, OKCancel collapses only YesNoVisibility, leaving Ok and Cancel at their
        /// starting Visible, and YesNoCancel collapses only Ok. A value outside the four listed
        /// layouts hides every button.
        /// </summary>
        private void SetButtonVisibility(MessageBoxButton buttonOption)
        {
            switch (buttonOption)
            {
                case MessageBoxButton.OK:
                    YesNoVisibility = CancelVisibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.OKCancel:
                    YesNoVisibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.YesNo:
                    OkVisibility = CancelVisibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.YesNoCancel:
                    OkVisibility = Visibility.Collapsed;
                    break;
                default:
                    OkVisibility = CancelVisibility = YesNoVisibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// The images come from pack URIs into the InstallCore assembly's resources. WPF's
        /// MessageBoxImage gives Hand and Error the same value, likewise Exclamation and Warning,
        /// and Asterisk and Information. So the Hand, Exclamation and Asterisk values that
        /// DisplayMessageBox produces land in the Error, Warning and Asterisk cases here. None, and
        /// any other value, sets MessageImage to null.
        /// </summary>
        private void SetImageSource(MessageBoxImage image)
        {
            switch (image)
            {
                case MessageBoxImage.Error:
                    _messageImageSource =
                        new BitmapImage(new Uri(@"pack://application:,,,/InstallCore;component/Resources/Images/error.png"));
                    MessageImage = new ImageBrush(_messageImageSource);
                    break;
                case MessageBoxImage.Warning:
                    // The XPStyle theme, matched regardless of case, gets its own warning image. A
                    // null, empty or different theme uses warning.png.
                    if (string.IsNullOrEmpty(_theme) == false && string.Compare(_theme, "XPStyle", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        _messageImageSource = new BitmapImage(new Uri(@"pack://application:,,,/InstallCore;component/Resources/Images/warning1.png"));
                    }
                    else
                    {
                        _messageImageSource = new BitmapImage(new Uri(@"pack://application:,,,/InstallCore;component/Resources/Images/warning.png"));
                    }
                    MessageImage = new ImageBrush(_messageImageSource);
                    break;
                case MessageBoxImage.Asterisk:
                    _messageImageSource =
                        new BitmapImage(
                            new Uri(@"pack://application:,,,/InstallCore;component/Resources/Images/information.png"));
                    MessageImage = new ImageBrush(_messageImageSource);
                    break;
                case MessageBoxImage.Question:
                    _messageImageSource =
                        new BitmapImage(
                            new Uri(@"pack://application:,,,/InstallCore;component/Resources/Images/questionmark.png"));
                    MessageImage = new ImageBrush(_messageImageSource);
                    break;
                default:
                    MessageImage = null;
                    break;
            }
        }

        /// <summary>
        /// Sets at most one flag. None, or any value not listed, leaves all four flags false, so no
        /// button is marked as the default.
        /// </summary>
        private void SetButtonDefault(MessageBoxResult defaultResult)
        {
            switch (defaultResult)
            {
                case MessageBoxResult.OK:
                    IsOkDefault = true;
                    break;
                case MessageBoxResult.Yes:
                    IsYesDefault = true;
                    break;
                case MessageBoxResult.No:
                    IsNoDefault = true;
                    break;
                case MessageBoxResult.Cancel:
                    IsCancelDefault = true;
                    break;
            }
        }

        #endregion Private Methods
    }
}
