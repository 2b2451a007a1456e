/*
 * Contract for backup packages. CreateBackupAsync writes one to a destination, ValidateBackupAsync
 * checks a package at a path, and RestoreAsync applies one. Each returns its own result type.
 */
using MiriBex.Application.Backup;

namespace MiriBex.Application.Interfaces;

/// <summary>Creates and restores local database backup packages.</summary>
public interface IBackupService
{
    Task<BackupResult> CreateBackupAsync(string destinationPath, CancellationToken cancellationToken = default);

    Task<BackupValidationResult> ValidateBackupAsync(string backupPath, CancellationToken cancellationToken = default);

    Task<RestoreResult> RestoreAsync(string backupPath, CancellationToken cancellationToken = default);
}
