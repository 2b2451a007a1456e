/*
 * Edit dialog bound to its view model. It closes when the view model raises RequestClose, and sets
 * DialogResult to the saved flag passed with that event.
 */
using System.Windows;
using MiriBex.Desktop.ViewModels;

namespace MiriBex.Desktop.Views
{
    /// <summary>
    /// Interaction logic for CustomerEditWindow.xaml
    /// </summary>
    public partial class CustomerEditWindow : Window
    {
        public CustomerEditWindow(CustomerEditViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            viewModel.RequestClose += (saved) => { DialogResult = saved; Close(); };
        }
    }
}
