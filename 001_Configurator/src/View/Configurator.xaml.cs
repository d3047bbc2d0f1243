using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using global::Configurator.Common;
using global::Configurator.Core;
using global::Configurator.Model;
using global::Configurator.ViewModel;

namespace NGConfigurator.View
{
    /// <summary>
    /// The main window: the product/feature tree, the selected plug-in, and the status messages
    /// of the selected feature. The trace listener calls in from the plug-ins' threads.
    /// </summary>
    public partial class Configurator : Window
    {
        public List<MessageObject> m_MessageObjectCollection;
        private List<FeaturePluginCollection> plugins;
        private ConfiguratorViewModel viewModel;
        private FeaturePluginModel selectedNode;

        public Configurator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the loaded plug-ins until the window is closed.
        /// </summary>
        internal void ShowPlugins(List<FeaturePluginCollection> loadedPlugins)
        {
            plugins = loadedPlugins;
            viewModel = new ConfiguratorViewModel(plugins, this);
            viewModel.UpdateParentImage();
            pluginTree.ItemsSource = viewModel.m_FeaturePluginCollectionList;
            ShowDialog();
        }

        public void SetGotMessages()
        {
            Dispatcher.BeginInvoke(new System.Action(() => messagesButton.IsEnabled = true));
        }

        public FeaturePluginModel GetCurrentSelectedNode()
        {
            return selectedNode;
        }

        /// <summary>
        /// The plug-in shown by a feature node, or pd when the node is no feature (a product node).
        /// </summary>
        public FeaturePlugin GetPluginDetails(FeaturePluginModel node, FeaturePlugin pd)
        {
            FeaturePlugin plugin = viewModel == null ? null : viewModel.GetFeaturePlugin(node.DisplayName);
            return plugin ?? pd;
        }

        public void SetConfigureButton(bool enabled)
        {
            Dispatcher.BeginInvoke(new System.Action(() => configureButton.IsEnabled = enabled));
        }

        private void PluginTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            selectedNode = e.NewValue as FeaturePluginModel;
            FeaturePlugin plugin = selectedNode == null ? null : GetPluginDetails(selectedNode, null);
            pluginHost.Content = null;
            // A plug-in that does not allow configuration (IWWFeature.ConfigurationAllowed, read after Initialize) keeps Configure off.
            configureButton.IsEnabled = plugin != null && !(plugin.ClassObject is IWWPluginInterfaces.IWWFeature && !((IWWPluginInterfaces.IWWFeature)plugin.ClassObject).ConfigurationAllowed);
            // The status list shows the selected feature's messages, as the trace listener adds them.
            ConfiguratorListViewModel shown = new ConfiguratorListViewModel();
            shown.m_ConfiguratorListModelList = (ObservableCollection<ConfiguratorListModel>)listBox.ItemsSource;
            shown.m_ConfiguratorListModelList.Clear();
            if (plugin == null)
            {
                return;
            }
            foreach (MessageObject mo in m_MessageObjectCollection.ToArray())
            {
                if (string.Equals(mo.ProductName, plugin.ProductName, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(mo.FeatureName, plugin.FeatureNameForDisplay, StringComparison.OrdinalIgnoreCase))
                {
                    shown.AddItemsToList(new ListBoxItemObject(mo.ShortMessage, mo));
                }
            }
            // A control plug-in is shown in place; a form plug-in opens with Configure.
            if (plugin.ClassObject is UIElement && !(plugin.ClassObject is Window))
            {
                pluginHost.Content = plugin.ClassObject;
            }
            else if (plugin.ClassObject is System.Windows.Forms.Control && !(plugin.ClassObject is System.Windows.Forms.Form))
            {
                pluginHost.Content = new WindowsFormsHost { Child = (System.Windows.Forms.Control)plugin.ClassObject };
            }
            else if (!(plugin.ClassObject is Window) && !(plugin.ClassObject is System.Windows.Forms.Form))
            {
                // A property grid plug-in (registry type "propertygrid") is a plain class: its properties are edited in a grid.
                pluginHost.Content = new WindowsFormsHost { Child = new System.Windows.Forms.PropertyGrid { SelectedObject = plugin.ClassObject } };
            }
        }

        private void Configure_Click(object sender, RoutedEventArgs e)
        {
            FeaturePlugin plugin = GetPluginDetails(selectedNode, null);
            if (plugin == null)
            {
                return;
            }
            NativeMethods.DisableX(this);
            if (plugin.ClassObject is Window)
            {
                ((Window)plugin.ClassObject).Closing -= PluginWindow_Closing;
                ((Window)plugin.ClassObject).Closing += PluginWindow_Closing;
                ((Window)plugin.ClassObject).Owner = this;
                ((Window)plugin.ClassObject).ShowDialog();
            }
            else if (plugin.ClassObject is System.Windows.Forms.Form)
            {
                ((System.Windows.Forms.Form)plugin.ClassObject).ShowDialog();
            }
            else
            {
                global::Configurator.Program.ConfigurePlugin(plugin.ProductName, plugin.NameOfMsiFeature, plugin.ClassObject);
            }
            NativeMethods.EnableX(this);
            selectedNode.IconValue = (int)plugin.FeatureStatus;
            viewModel.UpdateParentImage();
        }

        /// <summary>
        /// A window plug-in is hidden, not closed, when the user closes it, so Configure can show it again.
        /// </summary>
        private void PluginWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            ((Window)sender).Hide();
        }

        private void Messages_Click(object sender, RoutedEventArgs e)
        {
            MessageListViewModel listViewModel = new MessageListViewModel(plugins, m_MessageObjectCollection);
            listViewModel.GetMessageDetails();
            new global::Configurator.View.MessageListView(listViewModel, plugins, this) { Owner = this }.ShowDialog();
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            new global::Configurator.View.AboutView(new AboutFormViewModel(plugins)) { Owner = this }.ShowDialog();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ConfiguratorListModel item = listBox.SelectedItem as ConfiguratorListModel;
            if (item != null)
            {
                global::Configurator.View.MessageDetailView.ShowMessage(item.Tag as MessageObject, plugins, this);
            }
        }
    }
}
