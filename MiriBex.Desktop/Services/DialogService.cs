/*
 * Puts the dialog interface on top of WPF windows, message boxes, file pickers and Windows shell
 * launching, so view models can ask for UI without creating views. Each edit, details or history
 * window is built around the given view model, owned by the main window, and shown modally. The
 * call blocks until the user closes the window. Message boxes and file pickers are modal too and
 * return only after the user answers. Opening and printing files are handed to the shell, which
 * chooses the registered application for the file type.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using MiriBex.Desktop.ViewModels;
using MiriBex.Desktop.Views;

namespace MiriBex.Desktop.Services;

public class DialogService : IDialogService
{
    public bool? ShowCustomerEdit(CustomerEditViewModel viewModel)
    {
        // Setting Owner keeps the dialog above the main window and ties it to that window's
        // minimise and close.
        var window = new CustomerEditWindow(viewModel)
        {
            Owner = System.Windows.Application.Current.MainWindow
        };
        // ShowDialog returns the DialogResult the window set; closing without setting one gives
        // false.
        return window.ShowDialog();
    }

    public void ShowCustomerDetails(CustomerDetailsViewModel viewModel)
    {
        var window = new CustomerDetailsWindow(viewModel)
        {
            Owner = System.Windows.Application.Current.MainWindow
        };
        // The result is discarded because the details and history windows report nothing back to
        // the caller.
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
        System.Windows.MessageBox.Show(
            message,
            "Ixdevik",
            System.Windows.MessageBoxButton.OK,
            System.Windows.MessageBoxImage.Error);
    }

    public void ShowInfo(string message, string title)
    {
        System.Windows.MessageBox.Show(
            message,
            title,
            System.Windows.MessageBoxButton.OK,
            System.Windows.MessageBoxImage.Information);
    }

    public bool Confirm(string message, string title)
    {
        var result = System.Windows.MessageBox.Show(
            message,
            title,
            System.Windows.MessageBoxButton.YesNo,
            System.Windows.MessageBoxImage.Question);
        // Only Yes counts as confirmation; No returns false.
        return result == System.Windows.MessageBoxResult.Yes;
    }

    public void OpenFile(string filePath)
    {
        // UseShellExecute lets a document path, not only an executable, open in its registered
        // application. It throws when the launch fails.
        Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
    }

    public void PrintFile(string filePath)
    {
        // Uses the Windows "Print" verb, which resolves the file type to its
        // registered handler and runs its normal "Print" command. The outcome
        // of the other application's print job cannot be observed here.
        Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true, Verb = "print" });
    }

    public bool IsPrinterAvailable()
    {
        // Any failure while querying the print system, such as an unreachable spooler, is reported
        // as no printer instead of being thrown.
        try
        {
            using var server = new System.Printing.LocalPrintServer();
            var queue = server.DefaultPrintQueue;
            // A default queue with an empty name also counts as no printer.
            return queue is not null && !string.IsNullOrEmpty(queue.Name);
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

        // Cancelling or closing the picker returns null, so callers must handle null as no choice.
        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }

    public string? PickSaveBackupFilePath(string suggestedFileName)
    {
        // The filter and AddExtension append .miribexbackup to a name typed without an extension.
        // OverwritePrompt asks before an existing file is replaced.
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

    public void RestartApplication()
    {
        var exePath = Process.GetCurrentProcess().MainModule?.FileName;
        // If the executable path cannot be read, no new instance is started, but the current one
        // still shuts down below.
        if (!string.IsNullOrEmpty(exePath))
        {
            Process.Start(new ProcessStartInfo(exePath) { UseShellExecute = true });
        }

        // Shutdown comes after the new process is launched, so the new instance may briefly run
        // alongside this one.
        System.Windows.Application.Current.Shutdown();
    }
}
