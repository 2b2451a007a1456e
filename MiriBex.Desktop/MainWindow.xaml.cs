/*
 * Binds the window to the main view model and calls its LoadAsync once the window has finished
 * loading.
 */
using System.Windows;
using MiriBex.Desktop.ViewModels;

namespace MiriBex.Desktop;

public partial class MainWindow : Window
{
    private readonly MainViewModel _viewModel;
    public MainWindow(MainViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = _viewModel;
        Loaded += async (_, _) => await _viewModel.LoadAsync();
    }
}
