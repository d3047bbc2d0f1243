/*
 * Holds one pre-install feature as a key, a value and an install status, all strings. It
 * implements INotifyPropertyChanged, yet the setters store values without raising the event, so
 * listeners are notified only when a subclass calls the protected OnPropertyChanged.
 */
using System.ComponentModel;

namespace IxtaVan.Models
{
    public class PreInstallFeatureDetails : INotifyPropertyChanged
    {
        #region "Data Members"

        /// <summary>
        /// data member for  preinstallfeaturekey
        /// </summary>
        private string preinstallfeaturekey;

        /// <summary>
        /// data member for preinstallfeaturevalue
        /// </summary>
        private string preinstallfeaturevalue;

        /// <summary>
        /// data member for preinstallfeatureinstallstatus
        /// </summary>
        private string preinstallfeatureinstallstatus;

        #endregion "Data Members"

        #region "properties"

        public string PreInstallFeatureKey
        {
            get
            {
                return preinstallfeaturekey;
            }
            set
            {
                preinstallfeaturekey = value;
            }
        }

        public string PreInstallFeatureValue
        {
            get
            {
                return preinstallfeaturevalue;
            }
            set
            {
                preinstallfeaturevalue = value;
            }
        }

        /// <summary>
        /// The status is free text; no set of allowed values is checked here.
        /// </summary>
        public string PreInstallFeatureInstallStatus
        {
            get
            {
                return preinstallfeatureinstallstatus;
            }
            set
            {
                preinstallfeatureinstallstatus = value;
            }
        }

        #endregion "properties"


        #region "INotifyProperty Definations"

        /// <summary>
        /// data member to notify property changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// method for property changed
        /// </summary>
        /// <param name="PropertyName"></param>
        protected void OnPropertyChanged(string PropertyName)
        {
            // Raising only when a handler is attached avoids invoking a null delegate.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        #endregion
    }
}
