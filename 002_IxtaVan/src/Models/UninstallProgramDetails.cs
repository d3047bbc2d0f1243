using System.ComponentModel;

namespace IxtaVan.Models
{
    /// <summary>
    /// Program row with a check box value. No setter raises PropertyChanged, so IsChecked set from
    /// code is not reflected in a bound view. A two-way binding from the view still writes it.
    /// </summary>
    public class UninstallProgramDetails : INotifyPropertyChanged
    {
        #region "Data Members"

        /// <summary>
        /// data member for ProgramName
        /// </summary>
        private string programname;

        /// <summary>
        /// data member to check the Program Selection
        /// </summary>
        private bool ischecked;

        /// <summary>
        /// datamember for ProgramNameFullName
        /// </summary>
        private string programnamefullname;    

        #endregion "Data Members"

        #region "properties"

        /// <summary>
        /// property ProgramName
        /// </summary>
        public string ProgramName
        {
            get
            {
                return programname;
            }
            set
            {
                programname = value;
            }
        }

        /// <summary>
        /// property IsChecked
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return ischecked;
            }
            set
            {
                ischecked = value;
            }
        }

        /// <summary>
        /// property ProgNameFullName
        /// </summary>
        public string programnameFullName
        {
            // The name starts lower case, and binding paths must use this exact casing.
            get
            {
                return programnamefullname;
            }
            set
            {
                programnamefullname = value;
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
