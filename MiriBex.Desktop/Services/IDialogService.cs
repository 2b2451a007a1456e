using MiriBex.Desktop.ViewModels;

namespace MiriBex.Desktop.Services;

/// <summary>
/// Opens create/edit modal windows and shows simple message dialogs. ViewModels depend on this
/// interface only, instead of instantiating Views directly.
/// </summary>
public interface IDialogService
{
    /// <returns>True when saved; otherwise false or null.</returns>
    bool? ShowCustomerEdit(CustomerEditViewModel viewModel);
    void ShowCustomerDetails(CustomerDetailsViewModel viewModel);
    bool? ShowProductEdit(ProductEditViewModel viewModel);
    bool? ShowPaymentEdit(PaymentEditViewModel viewModel);
    void ShowPaymentHistory(PaymentHistoryViewModel viewModel);
    void ShowError(string message);
    void ShowInfo(string message, string title);
    bool Confirm(string message, string title);
    void OpenFile(string filePath);
    // Hands the file to the OS for printing via the Windows "print" shell verb.
    // Returns once the external application's print operation has been started.
    void PrintFile(string filePath);
    // Detects whether a default printer is available before attempting to print.
    bool IsPrinterAvailable();
    // Whether the file exists on disk (so callers can give a clear error instead
    // of letting the shell fail without a real path).
    bool FileExists(string filePath);
    string? PickImageFile();
    string? PickSaveBackupFilePath(string suggestedFileName);
    string? PickBackupFileToRestore();
    void RestartApplication();
}
