using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Configurator.Common;
using Configurator.Core;
using Configurator.Model;
using Configurator.ViewModel;

namespace Configurator.View
{
    /// <summary>
    /// All status messages of the run; a double-click opens one in the detail view.
    /// </summary>
    public partial class MessageListView : Window
    {
        private List<FeaturePluginCollection> plugins;
        private Window mainWindow;

        public MessageListView(MessageListViewModel viewModel, List<FeaturePluginCollection> plugins, Window mainWindow)
        {
            InitializeComponent();
            this.plugins = plugins;
            this.mainWindow = mainWindow;
            messageList.ItemsSource = viewModel.messageDetailModelList;
        }

        private void MessageList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MessageListModel row = messageList.SelectedItem as MessageListModel;
            if (row != null)
            {
                MessageDetailView.ShowMessage(row.Tag as MessageObject, plugins, mainWindow);
            }
        }
    }
}
