/*
 * Describes one process by name, identifier and description, all kept as strings. Setters store
 * the value without raising PropertyChanged, so the event is raised only through the protected
 * OnPropertyChanged.
 */
using System.ComponentModel;

namespace IxtaVan.Models
{
    /// <summary>
    /// CloseTheseAppsProcessDetails
    /// </summary>
    public class CloseTheseAppsProcessDetails : INotifyPropertyChanged
    {
        #region "Data members"

        private string processname;

        /// <summary>
        /// The process identifier is kept as text, so any numeric conversion or comparison has to
        /// happen outside this class.
        /// </summary>
        private string processid;

        private string processdesc;

        #endregion "Data members"

        #region "Properties"

        /// <summary>
        /// property ProcessName
        /// </summary>
        public string ProcessName
        {
            get
            {
                return processname;
            }
            set
            {
                processname = value;
            }
        }

        /// <summary>
        /// property ProcessID
        /// </summary>
        public string ProcessID
        {
            get
            {
                return processid;
            }
            set
            {
                processid = value;
            }
        }

        /// <summary>
        /// property ProcessDesc
        /// </summary>
        public string ProcessDesc
        {
            get
            {
                return processdesc;
            }
            set
            {
                processdesc = value;
            }
        }

        #endregion "Properties"

        #region "INotifyProperty Definations"

        /// <summary>
        /// property changed event handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// notify property changed event
        /// </summary>
        /// <param name="PropertyName"></param>
        protected void OnPropertyChanged(string PropertyName)
        {
            // Skips raising when nothing is subscribed, so a null delegate is never invoked.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        #endregion
    }
}
