/*
 * Answers the dialog calls of view models in tests without opening any window. Each scripted
 * answer waits, for at most ten seconds, for the view model's own asynchronous work to finish, so
 * the caller resumes only once the result is visible, as after a modal window closes. Calls no
 * test scripts throw NotSupportedException.
 */
using MiriBex.Desktop.Services;
using MiriBex.Desktop.ViewModels;

namespace MiriBex.Tests.Desktop;

/// <summary>
/// Plays the windows the invoice editor opens, blocking like a modal window: the payment window enters the
/// outstanding amount and presses Save; the history window deletes the first payment, which the user confirms.
/// </summary>
internal sealed class ScriptedDialogs : IDialogService
{
    /// <summary>
    /// Bounds every wait, so a save that never closes the window fails the test instead of hanging
    /// it.
    /// </summary>
    private static readonly TimeSpan WindowTimeout = TimeSpan.FromSeconds(10);

    public List<string> Errors { get; } = [];

    public bool? ShowPaymentEdit(PaymentEditViewModel viewModel)
    {
        // Completed from RequestClose with the saved flag; TrySetResult ignores any second close.
        var closed = new TaskCompletionSource<bool>();
        viewModel.RequestClose += saved => closed.TrySetResult(saved);
        viewModel.Amount = viewModel.OutstandingAmount;
        viewModel.SaveCommand.Execute(null);
        // If RequestClose does not fire in time, the view model's error message is kept in Errors
        // and false is returned, as if the window were cancelled.
        if (closed.Task.Wait(WindowTimeout))
        {
            return closed.Task.Result;
        }

        Errors.Add(viewModel.ErrorMessage);
        return false;
    }

    public void ShowPaymentHistory(PaymentHistoryViewModel viewModel)
    {
        // Requires at least one payment in the list.
        viewModel.SelectedPayment = viewModel.Payments[0];
        viewModel.DeletePaymentCommand.Execute(null);
        // SpinUntil returns after the timeout without throwing, so a delete that never empties the
        // list returns normally and leaves the check to the test.
        SpinWait.SpinUntil(() => viewModel.Payments.Count == 0, WindowTimeout);
    }

    /// <summary>
    /// Every confirmation is accepted, which lets a scripted delete go through.
    /// </summary>
    public bool Confirm(string message, string title) => true;

    public void ShowError(string message) => Errors.Add(message);

    /// <summary>
    /// Windows these tests never open throw, so an unexpected one fails loudly.
    /// </summary>
    public bool? ShowCustomerEdit(CustomerEditViewModel viewModel) => throw new NotSupportedException();
    public void ShowCustomerDetails(CustomerDetailsViewModel viewModel) => throw new NotSupportedException();
    public bool? ShowProductEdit(ProductEditViewModel viewModel) => throw new NotSupportedException();
    public void ShowInfo(string message, string title) => throw new NotSupportedException();
    public void OpenFile(string filePath) => throw new NotSupportedException();
    public void PrintFile(string filePath) => throw new NotSupportedException();
    public bool IsPrinterAvailable() => throw new NotSupportedException();
    public bool FileExists(string filePath) => throw new NotSupportedException();
    public string? PickImageFile() => throw new NotSupportedException();
    public string? PickSaveBackupFilePath(string suggestedFileName) => throw new NotSupportedException();
    public string? PickBackupFileToRestore() => throw new NotSupportedException();
    public void RestartApplication() => throw new NotSupportedException();
}
