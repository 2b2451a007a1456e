/*
 * Turns a double-click on the product grid into the view model's edit command, running it only
 * when the DataContext is a product list view model and the command can execute.
 */
using MiriBex.Desktop.ViewModels;

namespace MiriBex.Desktop.Views;

using System.Windows.Controls;
using System.Windows.Input;

public partial class ProductListView : UserControl
{
    public ProductListView()
    {
        InitializeComponent();
    }

    private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is not ProductListViewModel viewModel)
        {
            return;
        }

        if (viewModel.EditCommand.CanExecute(null))
        {
            viewModel.EditCommand.Execute(null);
        }
    }
}
