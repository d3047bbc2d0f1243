using System.Collections.Generic;
using System.ComponentModel;

namespace Configurator.Model
{
    public class AboutFormModel : INotifyPropertyChanged
    {
        private string versionInfo;
        private string copyrightInfo;
        private string buildInfo;
        private string title;
        /// <summary>
        /// This list and the string held in PlugInFeatureCollectionStr are stored separately, so
        /// assigning one does not rebuild the other and callers must keep both in step.
        /// </summary>
        private List<string> plugInFeatureCollection;
        private string m_plugInFeatureCollectionStr;
        private string productName;
        private string copyRightString;

        public string ProductName
        {
            get
            {
                return productName;
            }
            set
            {
                productName = value;
                OnPropertyChanged("ProductName");
            }
        }

        public string PlugInFeatureCollectionStr
        {
            get
            {
                return m_plugInFeatureCollectionStr;
            }
            set
            {
                m_plugInFeatureCollectionStr = value;
                OnPropertyChanged("PlugInFeatureCollectionStr");
            }
        }

        /// <summary>
        /// Only replacing the whole list raises a notification; adding to or removing from the
        /// returned List&lt;string&gt; is invisible to bindings, because List&lt;string&gt; raises
        /// no change events.
        /// </summary>
        public List<string> PlugInFeatureCollection
        {
            get
            {
                return plugInFeatureCollection;
            }
            set
            {
                plugInFeatureCollection = value;
                OnPropertyChanged("PlugInFeatureCollection");
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }

        public string VersionInfo
        {
            get
            {
                return versionInfo;
            }
            set
            {
                versionInfo = value;
                OnPropertyChanged("VersionInfo");
            }
        }

        public string CopyrightInfo
        {
            get
            {
                return copyrightInfo;
            }
            set
            {
                copyrightInfo = value;
                OnPropertyChanged("CopyrightInfo");
            }
        }

        public string CopyRightString
        {
            get
            {
                return copyRightString;
            }
            set
            {
                copyRightString = value;
                OnPropertyChanged("CopyRightString");
            }
        }

        public string BuildInfo
        {
            get
            {
                return buildInfo;
            }
            set
            {
                buildInfo = value;
                OnPropertyChanged("BuildInfo");
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. The name passed must match the
        /// property name exactly for a binding to refresh.
        /// </summary>
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
        #endregion

    }
}
