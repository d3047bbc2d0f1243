/*
 * Gives view models property-change notification, lazily built Cancel and Previous commands, a
 * nullable dialog result and a way to flatten product plugin collections into one list.
 * CancelCommand runs CancelExecuted, which sets Dialogresult to false. That setter raises
 * PropertyChanged through OnPropertyChanged only when the value actually changes, so a bound view
 * can react. The flattened plugin list is built from m_ProductPlugins, which only the constructor
 * taking a list sets.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Configurator.Core;

namespace Configurator.ViewModel
{
    /// <summary>
    /// Base class for all ViewModel classes in the application.
    /// Provides support for property change notifications for viewmodels. 
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        #region Private Members
        private RelayCommand _CancelCommand;
        private RelayCommand _PreviousCommand;
        /// <summary>
        /// Set only by the constructor that takes a list, and read by GetFeaturePluginList.
        /// </summary>
        public List<FeaturePluginCollection> m_ProductPlugins;
        /// <summary>
        /// Backing value of Dialogresult; because the field is public, writing it directly skips
        /// the change notification.
        /// </summary>
        public bool? _IsDialogResult;
        private ObservableCollection<FeaturePlugin> _FeaturePluginInfo;
        #endregion
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instances of the ViewModelBase class.
        /// </summary>
        public ViewModelBase(List<FeaturePluginCollection> ProductPlugins)
        {
   
            m_ProductPlugins = ProductPlugins;
        }

        public ViewModelBase()
        {

        }
        #endregion

        #region Commands
        public System.Windows.Input.ICommand CancelCommand
        {
            get
            {
                // Created on first read and then cached, so every binding gets the same command
                // instance.
                if (_CancelCommand == null)
                {
                    _CancelCommand = new RelayCommand(CancelExecuted, CancelCanExecute);
                }
                return _CancelCommand;
            }
        }

        public System.Windows.Input.ICommand PreviousCommand
        {
            get
            {
                if (_PreviousCommand == null)
                {
                    _PreviousCommand = new RelayCommand(PreviousExecuted, PreviousCanExecute);
                }
                return _PreviousCommand;
            }
        }

        public bool? Dialogresult
        {
            get
            {
                return _IsDialogResult;
            }
            set
            {
                // Compares nullable values, so setting false twice raises one notification, and
                // changing from null to false also raises one.
                if (_IsDialogResult != value)
                {
                    _IsDialogResult = value;
                    OnPropertyChanged("Dialogresult");
                }
            }
        }

        ObservableCollection<FeaturePlugin> FeaturePluginInfoDetails
        {
            get { return _FeaturePluginInfo; }
            set
            {
                _FeaturePluginInfo = value;
                OnPropertyChanged("FeaturePluginInfoDetails");
            }
        }

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        protected void OnPropertyChanged(string PropertyName)
        {
           
            // The event is null when nothing has subscribed, and invoking it without this check
            // would throw.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
               
            }
        }

        #endregion

        #region Helper Methods


        public ObservableCollection<FeaturePlugin> GetFeaturePluginList ()
        {
            ObservableCollection<FeaturePlugin> plugins = new ObservableCollection<FeaturePlugin>();
            // Needs m_ProductPlugins to be set; after the parameterless constructor it is null and
            // this loop throws NullReferenceException. Items come out in collection order and then
            // item order within each collection, and duplicates are kept.
            foreach (FeaturePluginCollection col in m_ProductPlugins)
            {
                foreach (FeaturePlugin item in col)
                {
                    plugins.Add(item);

                }
            }
            return plugins;
         
        }

        #endregion //Helper Methods

        #region Command Handling
        /// <summary>
        /// Always returns true, so Cancel is never disabled.
        /// </summary>
        public bool CancelCanExecute()
        {
            return true;
        }

        public void CancelExecuted()
        {
            // Goes through the property so bound views are told of the change.
            Dialogresult = false;
        }

        public bool PreviousCanExecute()
        {
            return true;
        }

        public void PreviousExecuted()
        {

        }

        #endregion //Command Handling
    }
}
