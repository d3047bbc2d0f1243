/*
 * Describes one message entry by product, feature, user, time, action, short text and a background
 * brush, so a WPF view can show it. Every property setter stores its value and then raises
 * PropertyChanged with that property's name, which lets bound controls refresh after each
 * assignment.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace Configurator.Model
{
    public class MessageListModel : INotifyPropertyChanged
    {
        private String productName, featureName, userName, time, shortMessage,action;	
        private Brush backGroundColor;

        /// <summary>
        /// Tag is a public field, not a property, so assigning it raises no change event and WPF
        /// data binding cannot target it.
        /// </summary>
        public object Tag;
        public String ProductName { get { return productName; } set { productName = value; OnPropertyChanged("ProductName"); } }
        public String FeatureName { get { return featureName; } set { featureName = value; OnPropertyChanged("FeatureName"); } }
        public String UserName{ get { return userName; } set { userName = value; OnPropertyChanged("UserName"); } }
        public String Time { get { return time; } set { time = value; OnPropertyChanged("Time"); } }
        public String Action { get { return action; } set { action = value; OnPropertyChanged("Action"); } }
        public String ShortMessage { get { return shortMessage; } set { shortMessage = value; OnPropertyChanged("ShortMessage"); } }
        public Brush BackGroundColor { get{ return backGroundColor;} set{ backGroundColor = value; OnPropertyChanged("BackGroundColor");} }

        private void OnPropertyChanged(String prop)
        {
            // The event is raised only when a handler is attached, and the name passed must match
            // the property name exactly, or bound views miss the update.
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(prop)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
    }
}
