/*
 * Bindable row for one prerequisite check: a name, status, comment, detail, additional information
 * and force-exit value, all strings. Every setter stores the value and raises PropertyChanged, and
 * the constructor starts each field at string.Empty so a bound view shows blank text rather than
 * null.
 */
using System.ComponentModel;

namespace IxtaVan.Models
{
    public class StaticPrerequisiteDetailModel : INotifyPropertyChanged
    {
         #region Data Members

        private string name;

        private string status;

        private string comment;

        private string detail;

        private string additionalInformation;

        /// <summary>
        /// Kept as a string rather than a bool, so its meaning depends on the text a caller stores.
        /// </summary>
        private string forceexit;

        #endregion
        #region constructor
        /// <summary>
        /// StaticPrerequisiteDetailModel
        /// </summary>
        public StaticPrerequisiteDetailModel()
         {
             this.name = string.Empty;

             this.status = string.Empty;

             this.comment = string.Empty;

             this.detail = string.Empty;

             this.additionalInformation = string.Empty;
             this.forceexit = string.Empty;

         }
        #endregion



        /// <summary>
        /// ForceExit
        /// </summary>
         public string ForceExit
         {
             get { return forceexit; }

             set
             {
                 forceexit = value;
                 OnPropertyChanged("forceexit");
             }
         }

        /// <summary>
        /// Name
        /// </summary>
         public string Name
         {
             get { return name; }

             // The setter raises the event on every assignment, even when the new value equals the
             // old one, because no comparison is made.
             set
             {
                 name = value;
                 OnPropertyChanged("Name");
             }
         }
        /// <summary>
        /// Status
        /// </summary>
         public string Status
         {
             get { return status; }

             set
             {
                 status = value;
                 OnPropertyChanged("Status");
             }
         }
        /// <summary>
        /// Comment
        /// </summary>
         public string Comment
         {
             get { return comment; }
             set
             {
                 comment = value;
                 OnPropertyChanged("Comment");
             }
         }
        /// <summary>
        /// AdditionalInformation
        /// </summary>
         public string AdditionalInformation
         {
             get { return additionalInformation; }
             set
             {
                 additionalInformation = value;
                 OnPropertyChanged("AdditionalInformation");
             }
         }

        /// <summary>
        /// Detail
        /// </summary>
         public string Detail
         {
             get { return detail; }
             set
             {
                 detail = value;
                 OnPropertyChanged("Detail");
             }
         }

        /// <summary>
        /// Private, so subclasses cannot raise notifications; the null check skips raising when no
        /// handler is attached.
        /// </summary>
        private void OnPropertyChanged(string prop)
         {
             if (this.PropertyChanged != null)
             {
                 PropertyChanged(this, new PropertyChangedEventArgs(prop));
             }
         }
        /// <summary>
        /// Declared after its first use; a field-like event works wherever it sits in the class.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
