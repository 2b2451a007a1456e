/*
 * Shows customer details bound to the injected view model. The close button handler just closes
 * the window and involves no dialog result or view-model call.
 */
using System.Windows;
using MiriBex.Desktop.ViewModels;

namespace MiriBex.Desktop.Views
{
    /// <summary>
    /// Interaction logic for CustomerDetailsWindow.xaml
    /// </summary>
    public partial class CustomerDetailsWindow : Window
    {
        public CustomerDetailsWindow(CustomerDetailsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
