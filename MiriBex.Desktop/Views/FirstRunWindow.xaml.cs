/*
 * First-run setup window bound to its view model. When the view model raises SetupCompleted, the
 * window replaces itself with the main window.
 */
using System;
using System.Windows;
using MiriBex.Desktop.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace MiriBex.Desktop.Views
{
    /// <summary>
    /// Interaction logic for FirstRunWindow.xaml
    /// </summary>
    public partial class FirstRunWindow : Window
    {
        private readonly FirstRunViewModel _viewModel;
        private readonly IServiceProvider _services;

        public FirstRunWindow(FirstRunViewModel viewModel, IServiceProvider services)
        {
            InitializeComponent();
            _viewModel = viewModel;
            _services = services;
            DataContext = _viewModel;
            
            // Handle setup completion
            _viewModel.SetupCompleted += OnSetupCompleted;
        }

        /// <summary>
        /// MainWindow is resolved from the container, shown and set as the application's main
        /// window before this window closes, so an open window remains when this one goes away.
        /// </summary>
        private void OnSetupCompleted()
        {
            var mainWindow = _services.GetRequiredService<MainWindow>();
            mainWindow.Show();
            System.Windows.Application.Current.MainWindow = mainWindow;
            Close();
        }
    }
}
