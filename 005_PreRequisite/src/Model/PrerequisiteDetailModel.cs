/*
 * Holds the five text fields that describe one prerequisite entry for display. Each setter stores
 * its value and then raises PropertyChanged with the property's name, so bound views refresh.
 */
using System.ComponentModel;

namespace PreRequisite.Model
{
    public class PrerequisiteDetailModel : INotifyPropertyChanged
    {
        private string name;
        private string status;
        private string comment;
        private string detail;
        private string additionalInformation;

        /// <summary>
        /// Fields start as empty strings rather than null; a setter can still store null, because
        /// no setter checks its value.
        /// </summary>
        public PrerequisiteDetailModel()
        {
            name = string.Empty;
            status = string.Empty;
            comment = string.Empty;
            detail = string.Empty;
            additionalInformation = string.Empty;
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // No setter compares the old and new values, so assigning the same text still
                // raises the event.
                name = value;
                // The string must match the property name exactly; a binding listening for any
                // other name is not refreshed.
                this.OnPropertyChanged("Name");
            }
        }

        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
                this.OnPropertyChanged("Status");
            }
        }

        public string Comment
        {
            get
            {
                return comment;
            }
            set
            {
                comment = value;
                this.OnPropertyChanged("Comment");
            }
        }

        public string AdditionalInformation
        {
            get
            {
                return additionalInformation;
            }
            set
            {
                additionalInformation = value;
                this.OnPropertyChanged("AdditionalInformation");
            }
        }

        public string Detail
        {
            get
            {
                return detail;
            }
            set
            {
                detail = value;
                this.OnPropertyChanged("Detail");
            }
        }

        private void OnPropertyChanged(string prop)
        {
            // The event field is null while nothing is subscribed, and invoking it then would
            // throw NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

    }
    
}
