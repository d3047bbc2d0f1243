using System.Collections.Generic;
using System.Windows;
using Configurator.Common;
using Configurator.Core;
using Configurator.ViewModel;

namespace Configurator.View
{
    /// <summary>
    /// One status message, stepping through all messages of the run.
    /// </summary>
    public partial class MessageDetailView : Window
    {
        private DetailViewModel viewModel;

        private MessageDetailView(DetailViewModel viewModel)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            Title = Program.resourceManager.GetMessage("DetailViewTitle");
            DataContext = viewModel.m_MessageDetailModel;
        }

        internal static void ShowMessage(MessageObject mo, List<FeaturePluginCollection> plugins, Window mainWindow)
        {
            DetailViewModel viewModel = new DetailViewModel(plugins, mainWindow);
            viewModel.GetCurrentMessageObjectList(mo);
            viewModel.FillTheForm(mo);
            new MessageDetailView(viewModel) { Owner = mainWindow }.ShowDialog();
        }

        // GetNextMessage steps toward the start of the list, GetPreviousMessage toward its end.
        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            viewModel.GetNextMessage();
            DataContext = viewModel.m_MessageDetailModel;
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            viewModel.GetPreviousMessage();
            DataContext = viewModel.m_MessageDetailModel;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
