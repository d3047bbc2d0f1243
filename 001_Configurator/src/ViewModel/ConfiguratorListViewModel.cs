/*
 * Keeps the observable list of messages for the configurator's message list. AddItemsToList turns
 * each ListBoxItemObject into a ConfiguratorListModel holding the item's text, its tag and a
 * background brush chosen from the tag's message type. Because the collection is observable, any
 * bound view sees each addition.
 */
namespace Configurator.ViewModel {
    #region Using Directives

    using Configurator.Common;
    using Configurator.Model;
    using System;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.Windows.Media;
    using
        Configurator.View;

    #endregion
    //Using Directives

    internal class ConfiguratorListViewModel {
        #region public and private fields

        internal ObservableCollection<ConfiguratorListModel> m_ConfiguratorListModelList;

        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="ConfiguratorListViewModel" /> class.
        /// </summary>
        public ConfiguratorListViewModel() {
            m_ConfiguratorListModelList = new ObservableCollection<ConfiguratorListModel>();
        }

        #endregion

        #region Public methods

        public void AddItemsToList(ListBoxItemObject itemObject) {
            ConfiguratorListModel configListModel = new ConfiguratorListModel();
            configListModel.Tag = itemObject.Tag;
            configListModel.Message = itemObject.ToString();

            // Tag must be a MessageObject; otherwise mesObject is null, reading MessageType
            // throws, and nothing is added.
            MessageObject mesObject = itemObject.Tag as MessageObject;
            // The type match ignores case via ToLower: "Warning" gets a fixed opaque brush,
            // "Error" gets red, and any other type leaves BackGroundColor at the model's default.
            if (mesObject.MessageType.ToLower() == "warning") {
                configListModel.BackGroundColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, (byte)183, (byte)141, 0));
            }
            else if (mesObject.MessageType.ToLower() == "error") {
                configListModel.BackGroundColor = System.Windows.Media.Brushes.Red;
            }
            this.m_ConfiguratorListModelList.Add(configListModel);
        }

        #endregion
    }
}
