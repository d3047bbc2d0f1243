using System.ComponentModel;
using System.Windows.Media;

namespace IxtaVan.Models
{
    /// <summary>
    /// Prerequisite row bound in the view. The status text drives the derived prerequisiteColor.
    /// </summary>
    public class PrerequisiteDetails : INotifyPropertyChanged
    {
        #region "Data Members"

        /// <summary>
        /// const value for not met
        /// </summary>
        private const string NOT_MET = "not met";

        /// <summary>
        /// const value for incompatible
        /// </summary>
        private const string IN_COMPATIBLE = "Incompatible";

        /// <summary>
        /// data member for prerequisite name
        /// </summary>
        private string prerequisitename;

        /// <summary>
        /// data member for prerequisite feature name
        /// </summary>
        private string prerequisitefeaturename;

        /// <summary>
        /// data member for prerequisite status
        /// </summary>
        private string prerequisitestatus;

        /// <summary>
        /// data member for prerequisite comment
        /// </summary>
        private string prerequisitecomment;

        /// <summary>
        /// data member for prerequisite forceexit
        /// </summary>
        private string prerequisiteforceexit;

        /// <summary>
        /// data member for prerequisite foundversion
        /// </summary>
        private string prerequisitefoundversion;

        /// <summary>
        /// data member for adding foundversion to the prerequisite name
        /// </summary>
        private string addfoundversiontoname;

        #endregion "Data Members"

        #region "properties"

        /// <summary>
        /// property PrerequisiteName
        /// </summary>
        public string PrerequisiteName
        {
            // Property names here differ in leading case (PrerequisiteName vs prerequisiteStatus),
            // so binding paths must match each one exactly.
            get
            {
                return prerequisitename;
            }
            set
            {
                prerequisitename = value;
                OnPropertyChanged("PrerequisiteName");
            }
        }

        /// <summary>
        /// property prerequisiteFeatureName
        /// </summary>
        public string prerequisiteFeatureName
        {
            get
            {
                return prerequisitefeaturename;
            }
            set
            {
                prerequisitefeaturename = value;
                OnPropertyChanged("prerequisiteFeatureName");
            }
        }

        /// <summary>
        /// property prerequisiteStatus
        /// </summary>
        public string prerequisiteStatus
        {
            get
            {
                return prerequisitestatus;
            }
            // prerequisiteColor has no setter and is computed from the status, so it must be
            // announced here too. Without the second notification, a bound color keeps its old
            // brush after a status change.
            set
            {
                prerequisitestatus = value;
                OnPropertyChanged("prerequisiteStatus");
                OnPropertyChanged("prerequisiteColor");
            }
        }

        /// <summary>
        /// property prerequisiteComment
        /// </summary>
        public string prerequisiteComment
        {
            get
            {
                return prerequisitecomment;
            }
            set
            {
                prerequisitecomment = value;
                OnPropertyChanged("prerequisiteComment");
            }
        }

        /// <summary>
        /// property prerequisiteForceExit
        /// </summary>
        public string prerequisiteForceExit
        {
            get
            {
                return prerequisiteforceexit;
            }
            set
            {
                prerequisiteforceexit = value;
                OnPropertyChanged("prerequisiteForceExit");
            }
        }

        /// <summary>
        /// property prerequisiteFoundVersion
        /// </summary>
        public string prerequisiteFoundversion
        {
            get
            {
                return prerequisitefoundversion;
            }
            set
            {
                prerequisitefoundversion = value;
                OnPropertyChanged("prerequisiteFoundversion");
            }
        }

        /// <summary>
        /// property AddFoundVersionToName
        /// </summary>
        public string AddFoundVersionToName
        {
            get
            {
                return addfoundversiontoname;
            }
            // Stored as text, not as a bool; this class does not interpret it.
            set
            {
                addfoundversiontoname = value;
                OnPropertyChanged("AddFoundVersionToName");
            }
        }

        /// <summary>
        /// property prerequisiteColor
        /// </summary>
        public SolidColorBrush prerequisiteColor
        {
            // Exact, case-sensitive match on the status text: "not met" gives Gold, "Incompatible"
            // gives Red, and anything else, including null or "Not met", gives Transparent. A new
            // brush is created on every read.
            get
            {
                if (prerequisiteStatus == NOT_MET)
                    return new SolidColorBrush(Colors.Gold);
                else if (prerequisiteStatus == IN_COMPATIBLE)
                    return new SolidColorBrush(Colors.Red);
                else
                    return new SolidColorBrush(Colors.Transparent);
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
            // Handlers run synchronously on the thread that calls the setter.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
        #endregion
    }
}
