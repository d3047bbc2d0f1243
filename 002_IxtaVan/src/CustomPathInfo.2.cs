namespace IxtaVan
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Defines the <see cref="CustomPathInfo" />
    /// </summary>
    [Serializable]
    public class CustomPathInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets a value indicating whether DisabledRow
        /// </summary>
        private bool disabledRow;

        /// <summary>
        /// Gets or sets the FeatureName
        /// </summary>
        private String featurename;

        /// <summary>
        /// Gets or sets the guid
        /// </summary>
        private String guid;

        /// <summary>
        /// Gets or sets a value indicating whether IsChanged
        /// </summary>
        private bool ischanged;

        /// <summary>
        /// Gets or sets the Path
        /// </summary>
        private String path;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomPathInfo"/> class.
        /// </summary>
        public CustomPathInfo() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomPathInfo"/> class.
        /// </summary>
        /// <param name="guid">The guid<see cref="String"/></param>
        /// <param name="featureName">The featureName<see cref="String"/></param>
        /// <param name="path">The path<see cref="String"/></param>
        public CustomPathInfo(String guid, String featureName, String path)
        {
            this.guid = guid;
            featurename = featureName;
            this.path = path;
        }

        /// <summary>
        /// Gets or sets a value indicating whether DisabledRow
        /// </summary>
        public bool DisabledRow
        {
            get => disabledRow;
            set
            {
                disabledRow = value;
                OnPropertyChanged("DisabledRow");
            }
        }

        /// <summary>
        /// Gets or sets the FeatureName
        /// </summary>
        public String FeatureName
        {
            get => featurename;
            set
            {
                featurename = value;
                OnPropertyChanged("FeatureName");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsChanged
        /// </summary>
        public bool IsChanged
        {
            get => ischanged;
            set
            {
                ischanged = value;
                OnPropertyChanged("IsChanged");
            }
        }

        /// <summary>
        /// Gets the Guid
        /// </summary>
        [Browsable(false)]
        public String Guid => guid;

        /// <summary>
        /// Gets or sets the Path
        /// </summary>
        public String Path
        {
            get => path;
            set
            {
                path = value;
                OnPropertyChanged("Path");
            }
        }

        /// <summary>
        /// The OnPropertyChanged
        /// </summary>
        /// <param name="prop">The prop<see cref="String"/></param>
        private void OnPropertyChanged(String prop)
        {
            if (pChanged != null)
            {
                pChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        /// <summary>
        /// Gets or sets the pchanged
        /// </summary>
        private PropertyChangedEventHandler pChanged;

        /// <summary>
        /// Defines the PropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add => pChanged = (PropertyChangedEventHandler)Delegate.Combine(pChanged, value);
            remove => pChanged = (PropertyChangedEventHandler)Delegate.Remove(pChanged, value);
        }
    }
}
