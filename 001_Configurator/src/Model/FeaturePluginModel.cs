/*
 * Builds a tree of feature plug-in nodes, each with a display name, a selection flag and a status
 * icon. Assigning IconValue casts the integer to eFeatureStatus and loads a matching PNG from the
 * resources folder into ImageSource. Outside code adds nodes to each Children list, then calls
 * Initialize on the root to set every descendant's parent link. ProductName and Parent store their
 * values without raising PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Configurator.Core;

namespace Configurator.Model
{
    public class FeaturePluginModel : INotifyPropertyChanged
    {
        private string productName;
        private string displayName;
        private BitmapSource imagesource;
        private int iconvalue;
        private bool isSelected;

        /// <summary>
        /// Written both through the Parent setter and directly by Initialize on the node that holds
        /// this one.
        /// </summary>
        private FeaturePluginModel _parent;

        /// <summary>
        /// Starts with an empty Children list, so Initialize and callers can iterate it without a
        /// null check; no icon is loaded until IconValue is assigned.
        /// </summary>
        public FeaturePluginModel(string _displayName)
        {
            Children = new List<FeaturePluginModel>();
            displayName = _displayName;
        }

        public string ProductName
        {
            get { return productName; }
            set
            {
                productName = value;
            }
        }

        public BitmapSource ImageSource
        {
            get { return imagesource; }
            set
            {
                imagesource = value;
                OnPropertyChanged("ImageSource");
            }
        }

        /// <summary>
        /// The setter loads the icon before raising its own notification, so ImageSource has
        /// already changed when listeners hear of the new value.
        /// </summary>
        public int IconValue
        {
            get { return iconvalue; }
            set
            {
                iconvalue = value;
                SetImageSourcepath(iconvalue);
                OnPropertyChanged("Iconvalue");
            }
        }

        public bool Selected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged("Selected");
            }
        }

        /// <summary>
        /// The int is cast straight to eFeatureStatus, so it must equal one of the listed members
        /// to choose an image. iconstatus starts as unknown and changes only inside the single case
        /// that runs, so every guard is true when checked and each listed case loads its own file;
        /// for example, a warning value passes the check against error and loads warning.png.
        /// </summary>
        private void SetImageSourcepath(int iconvalue)
        {
            eFeatureStatus iconstatus = eFeatureStatus.unknown;
            BitmapImage bitmapSource = new BitmapImage();
            bitmapSource.BeginInit();

            switch ((eFeatureStatus)iconvalue)
            {

                case eFeatureStatus.error:
                    iconstatus = eFeatureStatus.error;
                    bitmapSource.UriSource = new Uri("../resources/error.png", UriKind.RelativeOrAbsolute);
                    break;

                case eFeatureStatus.warning:
                    if (iconstatus != eFeatureStatus.error)
                    {
                        iconstatus = eFeatureStatus.warning;
                        bitmapSource.UriSource = new Uri("../resources/warning.png", UriKind.RelativeOrAbsolute);
                    }
                    break;

                case eFeatureStatus.notconfigured:
                    if (iconstatus != eFeatureStatus.error && iconstatus != eFeatureStatus.warning)
                    {
                        iconstatus = eFeatureStatus.notconfigured;
                        bitmapSource.UriSource = new Uri("../resources/notconfigured.png", UriKind.RelativeOrAbsolute);
                    }
                    break;

                case eFeatureStatus.configured:
                    if (iconstatus != eFeatureStatus.error && iconstatus != eFeatureStatus.warning && iconstatus != eFeatureStatus.notconfigured)
                    {
                        iconstatus = eFeatureStatus.configured;
                        bitmapSource.UriSource = new Uri("../resources/configured.png", UriKind.RelativeOrAbsolute);
                    }
                    break;

                case eFeatureStatus.notinstalled:
                    if (iconstatus != eFeatureStatus.error && iconstatus != eFeatureStatus.warning && iconstatus != eFeatureStatus.notconfigured && iconstatus != eFeatureStatus.configured)
                    {
                        iconstatus = eFeatureStatus.notinstalled;
                        bitmapSource.UriSource = new Uri("../resources/notinstalled.png", UriKind.RelativeOrAbsolute);
                    }
                    break;

                // dependent has no image of its own and shows the same error.png as the error
                // case.
                case eFeatureStatus.dependent:
                    iconstatus = eFeatureStatus.dependent;
                    bitmapSource.UriSource = new Uri("../resources/error.png", UriKind.RelativeOrAbsolute);
                    break;

                case eFeatureStatus.unknown:
                    if (iconstatus != eFeatureStatus.error && iconstatus != eFeatureStatus.warning && iconstatus != eFeatureStatus.notconfigured && iconstatus != eFeatureStatus.configured && iconstatus != eFeatureStatus.notinstalled)
                    {
                        iconstatus = eFeatureStatus.unknown;
                        bitmapSource.UriSource = new Uri("../resources/unknown.png", UriKind.RelativeOrAbsolute);
                    }
                    break;

            }

            // The image is finished with the URI chosen above before being handed to ImageSource,
            // whose setter notifies bindings.
            bitmapSource.EndInit();
            ImageSource = bitmapSource;

        }

        public string DisplayName
        {
            get { return displayName; }
            set
            {
                displayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        /// <summary>
        /// Only this class can replace the list; children added to it from outside have no parent
        /// link until Initialize runs.
        /// </summary>
        public List<FeaturePluginModel> Children { get; private set; }

        public FeaturePluginModel Parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
            }
        }

        /// <summary>
        /// Walks the subtree depth-first, pointing each child at its holder before recursing into
        /// it, so one call on the root sets Parent on every descendant but leaves the root's own
        /// Parent untouched. A node placed under one of its own descendants would make this
        /// recursion endless.
        /// </summary>
        public void Initialize()
        {
            foreach (FeaturePluginModel child in Children)
            {
                child._parent = this;

                child.Initialize();
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        #endregion
    }
}
