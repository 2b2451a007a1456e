/*
 * Customer list control whose grid double-click runs the view model's details command.
 */
using System.Windows.Controls;
using System.Windows.Input;
using MiriBex.Desktop.ViewModels;

namespace MiriBex.Desktop.Views
{
    /// <summary>
    /// Interaction logic for CustomerListView.xaml
    /// </summary>
    public partial class CustomerListView : UserControl
    {
        public CustomerListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Does nothing unless the DataContext is a CustomerListViewModel and the command can
        /// execute. The command receives null, so the parameter carries no row information.
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is CustomerListViewModel viewModel && viewModel.ViewDetailsCommand.CanExecute(null))
            {
                viewModel.ViewDetailsCommand.Execute(null);
            }
        }
    }
}
