using System.ComponentModel;

namespace IxtaVan.Models
{
    /// <summary>
    /// Bindable quick pick entry. A new instance is disabled, so it rejects selection until
    /// IsEnabled is set true.
    /// </summary>
    public class QuickPickListDetails : INotifyPropertyChanged
    {
        #region "Data Members"

        /// <summary>
        /// data member for quickpickname
        /// </summary>
        string quickpickname;

        /// <summary>
        /// data member for selected list
        /// </summary>
        string selectedLists;

        /// <summary>
        /// data member for IsSelected 
        /// </summary>
        bool _IsSelected;

        /// <summary>
        /// data member for IsEnabled
        /// </summary>
        bool _isEnabled;

        #endregion "Data Members"

        #region "properties"

        /// <summary>
        /// property QuickPickName
        /// </summary>
        public string QuickPickName
        {
            get
            {
                return quickpickname;
            }
            set
            {
                quickpickname = value;
                OnPropertyChanged("QuickPickName");
            }
        }

        /// <summary>
        /// property SelectedLists
        /// </summary>
        public string SelectedLists
        {
            get
            {
                return selectedLists;
            }
            // Held as one string; this class does not split or check it.
            set
            {
                selectedLists = value;
                OnPropertyChanged("SelectedLists");
            }
        }

        /// <summary>
        /// property IsSelected
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this._IsSelected;
            }
            set
            {
                // A write while disabled is dropped silently, with no exception and no event, so
                // set IsEnabled before IsSelected. Disabling later keeps the selection already
                // made.
                if (this.IsEnabled)
                {
                    this._IsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// property IsEnabled
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return this._isEnabled;
            }
            set
            {
                this._isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        #endregion "properties"


        #region "INotifyProperty Definations"

        /// <summary>
        /// data member to notify property changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// method to notify property changed
        /// </summary>
        /// <param name="PropertyName"></param>
        protected void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        #endregion
    }
}
