/*
 * Holds one selectable language for data binding: its name, numeric ID, description, image path
 * and image. Only the ImagePath, LanguageDescription and Image setters raise PropertyChanged.
 * ULanguageID and LanguageName change without notifying bound views.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace LanguageSelector.Model
{
    public class LanguageSelectorModel : INotifyPropertyChanged
    {
        string sImagePath;
        string sLanguageName;
        uint uLanguageID;
        string sLanguageDescription;
        public ImageSource image;

        public string ImagePath
        {
            set
            {
                sImagePath = value;
                this.OnPropertyChanged("ImageSourcePath");
            }
            get
            {
                return sImagePath;
            }
        }

        public uint ULanguageID
        {
            get
            {
                return uLanguageID;
            }

            set
            {
                uLanguageID = value;
            }
        }

        public string LanguageDescription
        {
            get
            {
                return sLanguageDescription;
            }

            set
            {
                sLanguageDescription = value;
                this.OnPropertyChanged("SLanguageDescription");
            }
        }

        /// <summary>
        /// The only property whose change notification carries its own property name.
        /// </summary>
        public ImageSource Image
        {
            set
            {
                image = value;
                this.OnPropertyChanged("Image");
            }
            get
            {
                return image;
            }
        }

        public string LanguageName
        {
            set
            {
                sLanguageName = value;
            }
            get
            {
                return sLanguageName;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when at least one handler is subscribed. With no subscribers,
        /// setters just store the value.
        /// </summary>
        void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
    }
}
