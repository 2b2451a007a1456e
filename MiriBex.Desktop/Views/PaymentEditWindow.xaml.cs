/*
 * Payment edit dialog bound to its view model. It closes when the view model raises RequestClose,
 * and sets DialogResult to the saved flag passed with that event.
 */
using System.Windows;
using MiriBex.Desktop.ViewModels;

namespace MiriBex.Desktop.Views
{
    /// <summary>
    /// Interaction logic for PaymentEditWindow.xaml
    /// </summary>
    public partial class PaymentEditWindow : Window
    {
        public PaymentEditWindow(PaymentEditViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            viewModel.RequestClose += (saved) => { DialogResult = saved; Close(); };
        }
    }
}
