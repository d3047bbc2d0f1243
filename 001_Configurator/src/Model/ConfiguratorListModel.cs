/*
 * Defines two bindable classes for showing messages. ConfiguratorListModel carries one list
 * entry's text and background brush plus an untyped Tag, and MessageDetailModel carries the fields
 * of one message's details, all as strings. Each property setter stores the value and raises
 * PropertyChanged with the property's name, so bound views update on assignment. The two classes
 * share no state and neither refers to the other.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Configurator.Model
{
    internal class ConfiguratorListModel : INotifyPropertyChanged
    {
        private string message;

        /// <summary>
        /// Tag is a plain public field, so writing it raises no PropertyChanged and bindings to it
        /// will not refresh; it holds whatever object the caller keeps with the entry.
        /// </summary>
        public object Tag;

        /// <summary>
        /// Typed as a WPF Brush, so any brush, for example a SolidColorBrush, can be assigned.
        /// </summary>
        private Brush backGroundColor;

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                OnPropertyChanged("Message");
            }
        }

        public Brush BackGroundColor
        {
            get { return backGroundColor; }
            set
            {
                backGroundColor = value;
                OnPropertyChanged("BackGroundColor");
            }
        }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        #endregion
    }

    internal class MessageDetailModel : INotifyPropertyChanged
    {
        private string productName;

        private string userName;

        private string featureName;

        /// <summary>
        /// Date and Time are kept as plain strings, so nothing is parsed or checked here; the text
        /// the caller formats is shown as it is.
        /// </summary>
        private string date;

        private string time;

        private string action;

        /// <summary>
        /// The long and short message texts are independent fields; setting one never fills in the
        /// other.
        /// </summary>
        private string longMessage;

        private string shortMessage;

        public string ProductName
        {
            get { return productName; }
            set
            {
                productName = value;
                OnPropertyChanged("ProductName");
            }
        }

        public string UserName
        {
            get { return userName; }
            set
            {
                userName = value;
                OnPropertyChanged("UserName");
            }
        }

        public string FeatureName
        {
            get { return featureName; }
            set
            {
                featureName = value;
                OnPropertyChanged("FeatureName");
            }
        }

        public string Date
        {
            get { return date; }
            set
            {
                date = value;
                OnPropertyChanged("Date");
            }
        }

        public string Time
        {
            get { return time; }
            set
            {
                time = value;
                OnPropertyChanged("Time");
            }
        }

        public string Action
        {
            get { return action; }
            set
            {
                action = value;
                OnPropertyChanged("Action");
            }
        }

        public string ShortMessage
        {
            get { return shortMessage; }
            set
            {
                shortMessage = value;
                OnPropertyChanged("ShortMessage");
            }
        }

        public string LongMessage
        {
            get { return longMessage; }
            set
            {
                longMessage = value;
                OnPropertyChanged("LongMessage");
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; the string passed must equal the
        /// property name for bindings to see the change.
        /// </summary>
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        #endregion
    }
}
