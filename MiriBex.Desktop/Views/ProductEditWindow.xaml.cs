/*
 * Product edit dialog bound to its view model. It closes when the view model raises RequestClose,
 * and sets DialogResult to the saved flag passed with that event.
 */
using System.Windows;
using MiriBex.Desktop.ViewModels;

namespace MiriBex.Desktop.Views
{
    /// <summary>
    /// Interaction logic for ProductEditWindow.xaml
    /// </summary>
    public partial class ProductEditWindow : Window
    {
        public ProductEditWindow(ProductEditViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            viewModel.RequestClose += (saved) => { DialogResult = saved; Close(); };
        }
    }
}
