/*
 * Holds two simple records about services identified by name. CloseTheServiceDetails pairs a
 * service name with a status string, and StopServiceDetails pairs a service name with a product
 * GUID and an integer timeout. Both are plain value holders whose setters only store the value.
 */
using System.ComponentModel;

namespace IxtaVan.Models
{
    /// <summary>
    /// Its setters store values without calling OnPropertyChanged, so the event fires only when a
    /// subclass calls that protected helper.
    /// </summary>
    public class CloseTheServiceDetails:INotifyPropertyChanged
    {
        #region "Data members"

        private string servicename;

        private string servicestatus;

        #endregion "Data members"

        #region "Properties"

        /// <summary>
        /// property ServiceName
        /// </summary>
        public string ServiceName
        {
            get
            {
                return servicename;
            }
            set
            {
                servicename = value;
            }
        }

        /// <summary>
        /// property ServiceStatus
        /// </summary>
        public string ServiceStatus
        {
            get
            {
                return servicestatus;
            }
            set
            {
                servicestatus = value;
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
            // The null check skips raising when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        #endregion
    }

    /// <summary>
    /// Has no change notification; its three values are null, null and 0 until assigned.
    /// </summary>
    public class StopServiceDetails 
    {
        #region "Data members"

        private string servicename;

        private string guid;

        /// <summary>
        /// Stored as a plain int; no unit or range is enforced here, and it stays 0 unless set.
        /// </summary>
        private int timeout;

        #endregion "Data members"

        #region "Properties"

        /// <summary>
        /// property ServiceName
        /// </summary>
        public string ServiceName
        {
            get
            {
                return servicename;
            }
            set
            {
                servicename = value;
            }
        }

        /// <summary>
        /// property ProductGuid
        /// </summary>
        public string ProductGuid
        {
            get
            {
                return guid;
            }
            set
            {
                guid = value;
            }
        }

        /// <summary>
        /// property Timeout
        /// </summary>
        public int TimeOut
        {
            get
            {
                return timeout;
            }
            set
            {
                timeout = value;
            }
        }

        #endregion "Properties"


    }
}
