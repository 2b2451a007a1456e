/*
 * Invoice list control whose grid double-click runs the view model's open-invoice command.
 */
using System.Windows.Controls;
using System.Windows.Input;
using MiriBex.Desktop.ViewModels;

namespace MiriBex.Desktop.Views
{
    /// <summary>
    /// Interaction logic for InvoiceListView.xaml
    /// </summary>
    public partial class InvoiceListView : UserControl
    {
        public InvoiceListView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Does nothing unless the DataContext is an InvoiceListViewModel and the command can
        /// execute. The command receives null, so the parameter carries no row information.
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is InvoiceListViewModel viewModel && viewModel.OpenInvoiceCommand.CanExecute(null))
            {
                viewModel.OpenInvoiceCommand.Execute(null);
            }
        }
    }
}
