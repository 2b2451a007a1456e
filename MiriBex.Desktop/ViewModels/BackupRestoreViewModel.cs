/*
 * Drives backup and restore from the UI: each command asks the dialog service for a file path,
 * runs the backup service while IsBusy is set, and reports through dialogs and ErrorMessage.
 * IsBusy is the shared gate, and setting it re-evaluates both commands so neither can start while
 * the other runs. A successful backup records its time and path for LastBackupDisplay, and a
 * successful restore asks the dialog service to restart the application.
 */
using MiriBex.Application.Interfaces;
using MiriBex.Desktop.Services;

namespace MiriBex.Desktop.ViewModels;

public class BackupRestoreViewModel : ObservableObject
{
    private readonly IBackupService _backupService;
    private readonly IDialogService _dialogService;
    private bool _isBusy;
    private string? _statusMessage;
    private string? _errorMessage;
    /// <summary>
    /// Kept only in memory, so LastBackupDisplay reports only backups made in this session.
    /// </summary>
    private DateTime? _lastBackupAtUtc;
    private string? _lastBackupPath;

    public BackupRestoreViewModel(IBackupService backupService, IDialogService dialogService)
    {
        _backupService = backupService;
        _dialogService = dialogService;
        BackupNowCommand = new RelayCommand(async () => await BackupNowAsync(), () => !IsBusy);
        RestoreCommand = new RelayCommand(async () => await RestoreAsync(), () => !IsBusy);
    }

    public RelayCommand BackupNowCommand { get; }

    public RelayCommand RestoreCommand { get; }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            // Only an actual change re-queries CanExecute, disabling both buttons when an
            // operation starts and re-enabling them when it ends.
            if (SetProperty(ref _isBusy, value))
            {
                BackupNowCommand.RaiseCanExecuteChanged();
                RestoreCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public string? StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public string? ErrorMessage
    {
        get => _errorMessage;
        private set => SetProperty(ref _errorMessage, value);
    }

    /// <summary>
    /// Converts the stored UTC time to local time and puts the path on a second line; for example,
    /// 14:05 UTC in a UTC+1 zone shows as "... 03:05 PM".
    /// </summary>
    public string LastBackupDisplay =>
        _lastBackupAtUtc != null
            ? $"Last backup: {_lastBackupAtUtc.Value.ToLocalTime():dd-MMM-yyyy hh:mm tt}\n{_lastBackupPath}"
            : "No backup yet this session.";

    private async Task BackupNowAsync()
    {
        var suggestedFileName = $"Ixdevik_Backup_{DateTime.Now:yyyy-MM-dd_HHmmss}.miribexbackup";
        var backupPath = _dialogService.PickSaveBackupFilePath(suggestedFileName);

        // A null path means the picker was cancelled, so nothing is cleared and IsBusy is never
        // set.
        if (backupPath is null)
        {
            return;
        }

        ErrorMessage = null;
        StatusMessage = null;
        IsBusy = true;

        try
        {
            var result = await _backupService.CreateBackupAsync(backupPath);
            if (result.Success)
            {
                _lastBackupAtUtc = result.CreatedAtUtc;
                _lastBackupPath = result.BackupPath;
                // LastBackupDisplay has no setter of its own, so the fields are written first and
                // the change is then raised by hand.
                OnPropertyChanged(nameof(LastBackupDisplay));
                _dialogService.ShowInfo(
                    "Backup completed successfully.\n\nBackup saved to:\n" + result.BackupPath,
                    "Backup Complete");
            }
            else
            {
                ErrorMessage = result.Message;
                _dialogService.ShowError(result.Message);
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task RestoreAsync()
    {
        var backupPath = _dialogService.PickBackupFileToRestore();

        if (backupPath is null)
        {
            return;
        }

        ErrorMessage = null;
        StatusMessage = null;
        IsBusy = true;

        try
        {
            var validation = await _backupService.ValidateBackupAsync(backupPath);
            if (!validation.IsValid)
            {
                // Falls back to a generic message when validation supplies none; the return still
                // passes through finally, which clears IsBusy.
                _dialogService.ShowError(validation.ErrorMessage
                    ?? "This file could not be validated as an MiriBex backup.");
                return;
            }

            // Built only after validation passes, so the date and versions shown come from the
            // chosen backup file.
            var confirmationMessage =
                $"Backup Information\n\n" +
                $"Created: {validation.CreatedAtUtc!.Value.ToLocalTime():dd-MMM-yyyy hh:mm tt}\n" +
                $"Application: MiriBex {validation.ApplicationVersion}\n" +
                $"Backup Version: {validation.BackupFormatVersion}\n" +
                $"Database: SQLite\n\n" +
                "Restore will replace the current MiriBex data with this backup.\n" +
                "Your current data will first be backed up automatically.\n" +
                "Any data created after this backup was made will not be present after restore.\n\n" +
                "Do you want to continue?";

            // Declining returns without calling RestoreAsync, which leaves the current data
            // unchanged.
            if (!_dialogService.Confirm(confirmationMessage, "Restore Backup"))
            {
                return;
            }

            var result = await _backupService.RestoreAsync(backupPath);
            if (result.Success)
            {
                _dialogService.ShowInfo(result.Message, "Restore Complete");
                _dialogService.RestartApplication();
            }
            else
            {
                ErrorMessage = result.Message;
                _dialogService.ShowError(result.Message);
            }
        }
        finally
        {
            IsBusy = false;
        }
    }
}
