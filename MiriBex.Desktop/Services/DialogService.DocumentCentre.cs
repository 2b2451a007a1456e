/*
 * Implements the dialog service on WPF and the Windows shell: modal edit and detail windows owned
 * by the main window, message boxes, file pickers, opening and printing files through the shell, a
 * default-printer check, an application restart and the document centre. Both document-centre
 * overloads resolve their renderer and email service from a fresh DI scope and pass a source
 * object to one shared window routine. A flag on the instance allows only one document centre to
 * be open at a time.
 */
using System.Diagnostics;
using System.IO;
using System.Printing;
using System.Windows;
using MiriBex.Application.Email;
using MiriBex.Application.Interfaces;
using MiriBex.Desktop.ViewModels;
using MiriBex.Desktop.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using WpfMessageBox = System.Windows.MessageBox;

namespace MiriBex.Desktop.Services;

public class DialogService : IDialogService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IPrintService _printService;
    private bool _isDocumentCentreOpen;

    public DialogService(IServiceProvider serviceProvider, IPrintService printService)
    {
        _serviceProvider = serviceProvider;
        _printService = printService;
    }

    /// <summary>
    /// Each edit window is modal and owned by the main window; the returned bool? is WPF's dialog
    /// result, which is null when the window closed without setting it.
    /// </summary>
    public bool? ShowCustomerEdit(CustomerEditViewModel viewModel)
    {
        var window = new CustomerEditWindow(viewModel)
        {
            Owner = System.Windows.Application.Current.MainWindow
        };

        return window.ShowDialog();
    }

    public void ShowCustomerDetails(CustomerDetailsViewModel viewModel)
    {
        var window = new CustomerDetailsWindow(viewModel)
        {
            Owner = System.Windows.Application.Current.MainWindow
        };

        window.ShowDialog();
    }

    public bool? ShowProductEdit(ProductEditViewModel viewModel)
    {
        var window = new ProductEditWindow(viewModel)
        {
            Owner = System.Windows.Application.Current.MainWindow
        };

        return window.ShowDialog();
    }

    public bool? ShowPaymentEdit(PaymentEditViewModel viewModel)
    {
        var window = new PaymentEditWindow(viewModel)
        {
            Owner = System.Windows.Application.Current.MainWindow
        };

        return window.ShowDialog();
    }

    public void ShowPaymentHistory(PaymentHistoryViewModel viewModel)
    {
        var window = new PaymentHistoryWindow(viewModel)
        {
            Owner = System.Windows.Application.Current.MainWindow
        };

        window.ShowDialog();
    }

    public void ShowError(string message)
    {
        // Errors always use a fixed caption and the error icon, while ShowInfo takes its title
        // from the caller.
        WpfMessageBox.Show(message, "Ixdevik", MessageBoxButton.OK, MessageBoxImage.Error);
    }

    public void ShowInfo(string message, string title)
    {
        WpfMessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
    }

    public bool Confirm(string message, string title)
    {
        var result = WpfMessageBox.Show(
            message,
            title,
            MessageBoxButton.YesNo,
            MessageBoxImage.Question);

        // Any answer other than Yes, including closing the box, gives false.
        return result == MessageBoxResult.Yes;
    }

    public void OpenFile(string filePath)
    {
        // UseShellExecute lets Windows open the file with the application associated with its
        // type; an exception from Process.Start reaches the caller.
        Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
    }

    public void PrintFile(string filePath)
    {
        // The "print" shell verb asks the associated application to print; Process.Start returns
        // once that process starts, not when printing finishes.
        Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true, Verb = "print" });
    }

    /// <summary>
    /// True only when the local print server has a default queue with a non-empty name; any
    /// exception from the print system counts as no printer.
    /// </summary>
    public bool IsPrinterAvailable()
    {
        try
        {
            using var printServer = new LocalPrintServer();
            var defaultQueue = printServer.DefaultPrintQueue;
            return defaultQueue is not null && !string.IsNullOrEmpty(defaultQueue.Name);
        }
        catch
        {
            return false;
        }
    }

    public bool FileExists(string filePath) => File.Exists(filePath);

    public string? PickImageFile()
    {
        var dialog = new OpenFileDialog
        {
            Title = "Select Company Logo",
            Filter = "Image files (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg",
            CheckFileExists = true
        };

        // Each picker returns the chosen path, or null when the user cancels.
        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }

    /// <summary>
    /// OverwritePrompt asks before replacing an existing file, and AddExtension adds the filter's
    /// extension when the user leaves it off.
    /// </summary>
    public string? PickSaveBackupFilePath(string suggestedFileName)
    {
        var dialog = new SaveFileDialog
        {
            Title = "Save Ixdevik Backup",
            Filter = "Ixdevik Backup (*.miribexbackup)|*.miribexbackup",
            FileName = suggestedFileName,
            AddExtension = true,
            OverwritePrompt = true
        };

        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }

    public string? PickBackupFileToRestore()
    {
        var dialog = new OpenFileDialog
        {
            Title = "Select Ixdevik Backup to Restore",
            Filter = "Ixdevik Backup (*.miribexbackup)|*.miribexbackup",
            CheckFileExists = true
        };

        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }

    public string? PickSavePdfFilePath(string suggestedFileName)
    {
        var dialog = new SaveFileDialog
        {
            Title = "Save Invoice PDF",
            Filter = "PDF Document (*.pdf)|*.pdf",
            FileName = suggestedFileName,
            AddExtension = true,
            OverwritePrompt = true
        };

        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }

    /// <summary>
    /// Starts a new instance of the current executable, then shuts this one down. If the module
    /// path can't be read, no new instance starts but the app still shuts down.
    /// </summary>
    public void RestartApplication()
    {
        var executablePath = Process.GetCurrentProcess().MainModule?.FileName;
        if (!string.IsNullOrEmpty(executablePath))
        {
            Process.Start(new ProcessStartInfo(executablePath) { UseShellExecute = true });
        }

        System.Windows.Application.Current.Shutdown();
    }

    /// <summary>
    /// The scope is disposed when this method returns, which happens only after the modal window
    /// closes, so the scoped services last for the window's whole life.
    /// </summary>
    public void ShowDocumentCentre(
        int invoiceId,
        DocumentCentreInitialAction initialAction = DocumentCentreInitialAction.None)
    {
        using var scope = _serviceProvider.CreateScope();

        var invoiceDocumentService = scope.ServiceProvider.GetRequiredService<IInvoiceDocumentService>();
        var invoiceRenderer = scope.ServiceProvider.GetRequiredService<IInvoiceDocumentRenderer>();
        var invoiceEmailService = scope.ServiceProvider.GetRequiredService<IInvoiceEmailService>();

        var source = new InvoiceDocumentCentreSource(invoiceId, invoiceDocumentService, invoiceRenderer);
        ShowDocumentCentreWindow(source, invoiceEmailService, initialAction);
    }

    /// <summary>
    /// Reports also receive the invoice email service so the document centre gets the same
    /// dependencies, and they always start with no initial action.
    /// </summary>
    public void ShowDocumentCentre(MiriBex.Application.Documents.ReportDocumentModel reportDocument)
    {
        using var scope = _serviceProvider.CreateScope();

        var reportRenderer = scope.ServiceProvider.GetRequiredService<IReportDocumentRenderer>();
        var invoiceEmailService = scope.ServiceProvider.GetRequiredService<IInvoiceEmailService>();

        var source = new ReportDocumentCentreSource(reportDocument, reportRenderer);
        ShowDocumentCentreWindow(source, invoiceEmailService, DocumentCentreInitialAction.None);
    }

    /// <summary>
    /// A request made while a document centre is already open is ignored without any message. The
    /// flag is cleared in finally, so a failure while building or showing the window does not block
    /// later openings.
    /// </summary>
    private void ShowDocumentCentreWindow(
        IDocumentCentreSource source,
        IInvoiceEmailService invoiceEmailService,
        DocumentCentreInitialAction initialAction)
    {
        if (_isDocumentCentreOpen)
        {
            return;
        }

        _isDocumentCentreOpen = true;
        try
        {
            var viewModel = new DocumentCentreViewModel(source, this, _printService, invoiceEmailService, initialAction);
            var window = new DocumentCentreWindow(viewModel)
            {
                Owner = System.Windows.Application.Current.MainWindow
            };

            window.ShowDialog();
        }
        finally
        {
            _isDocumentCentreOpen = false;
        }
    }
}
