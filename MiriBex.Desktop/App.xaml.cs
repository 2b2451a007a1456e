/*
 * Starts the WPF application. It builds a generic host that registers the infrastructure, a dialog
 * service, the view models and the windows, then starts the host and initializes the database.
 * Next it runs a license status query whose failures are ignored, and opens either the first-run
 * window or the main window depending on whether company setup is complete. Unhandled exceptions
 * from the dispatcher or the app domain show an error box. OnExit stops the host and then disposes
 * it.
 */
using System;
using System.Windows;
using MiriBex.Infrastructure.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using MiriBex.Desktop.ViewModels;
using MiriBex.Desktop.Views;
using MiriBex.Desktop.Services;
using System.Linq;

namespace MiriBex.Desktop;

public partial class App : System.Windows.Application
{
    private IHost? _host;

    /// <summary>
    /// The steps run in order. If database initialization fails, the error is shown and the app
    /// shuts down with exit code -1 before any window is created, so the license query and the
    /// setup check never run.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Set up global exception handling
        DispatcherUnhandledException += OnDispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

        _host = Host.CreateDefaultBuilder()
            .ConfigureServices((_, services) =>
            {
                services.AddMiriBexInfrastructure();
                // FirstRunWindow's constructor asks for an IServiceProvider, which is registered
                // here as the provider itself.
                services.AddSingleton<IServiceProvider>(provider => provider);
                services.AddSingleton<Services.IDialogService, Services.DialogService>();
                
                // View models and windows are transient, so each GetRequiredService call builds a
                // new instance with its dependencies. The dialog service is a singleton, so one
                // instance is shared.
                services.AddTransient<ViewModels.MainViewModel>();
                services.AddTransient<MainWindow>();
                services.AddTransient<ViewModels.FirstRunViewModel>();
                services.AddTransient<Views.FirstRunWindow>();
            })
            .Build();

        await _host.StartAsync();

        // Initialize database - wrap in try/catch to show friendly error
        try
        {
            await _host.Services.InitializeDatabaseAsync();
        }
        catch (Exception ex)
        {
            ShowFatalError(ex);
            Shutdown(-1);
            return;
        }

        // Check license status (not blocking)
        try
        {
            var licenseService = _host.Services.GetRequiredService<MiriBex.Application.Interfaces.ILicenseService>();
            // The result is discarded. The call is awaited only so that any exception lands in the
            // empty catch below and startup continues.
            await licenseService.GetLicenseStatusAsync();
        }
        catch
        {
            // License check failures shouldn't prevent app startup
        }

        // Check if setup is complete
        var companySettingsService = _host.Services.GetRequiredService<MiriBex.Application.Interfaces.ICompanySettingsService>();
        var isSetupComplete = await companySettingsService.IsSetupCompleteAsync();

        // When setup is incomplete, FirstRunWindow opens MainWindow itself once its view model
        // raises SetupCompleted.
        if (!isSetupComplete)
        {
            var firstRunWindow = _host.Services.GetRequiredService<Views.FirstRunWindow>();
            firstRunWindow.Show();
        }
        else
        {
            var mainWindow = _host.Services.GetRequiredService<MainWindow>();
            mainWindow.Show();
        }
    }

    private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        ShowFatalError(e.Exception);
        // Marking the exception handled stops WPF's default crash handling. The app then exits
        // with code -1 once the user dismisses the modal message box.
        e.Handled = true;
        Shutdown(-1);
    }

    private void OnUnhandledException(object sender, System.UnhandledExceptionEventArgs e)
    {
        // ExceptionObject is typed as object, so a thrown value that is not an Exception shows no
        // message.
        if (e.ExceptionObject is Exception ex)
        {
            ShowFatalError(ex);
        }
    }

    /// <summary>
    /// Only ex.Message is shown, not the stack trace or any inner exception.
    /// </summary>
    private static void ShowFatalError(Exception ex)
    {
        MessageBox.Show(
            "Ixdevik hit a problem and needs to close. If this keeps happening, try restoring from a recent backup.\n\nDetails: " + ex.Message,
            "Ixdevik",
            MessageBoxButton.OK,
            MessageBoxImage.Error);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        if (_host is not null)
        {
            // OnExit is synchronous, so StopAsync is waited on with GetResult before the host is
            // disposed and the base exit logic runs.
            _host.StopAsync().GetAwaiter().GetResult();
            _host.Dispose();
        }
        base.OnExit(e);
    }
}
