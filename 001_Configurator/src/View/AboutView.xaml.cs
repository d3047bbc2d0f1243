using System.ComponentModel;
using System.Windows;
using Configurator.ViewModel;

namespace Configurator.View
{
    /// <summary>
    /// The about box; OK (the view model's CancelCommand) closes it.
    /// </summary>
    public partial class AboutView : Window
    {
        public AboutView(AboutFormViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            viewModel.PropertyChanged += (object sender, PropertyChangedEventArgs e) =>
            {
                if (e.PropertyName == "Dialogresult")
                {
                    Close();
                }
            };
        }
    }
}
