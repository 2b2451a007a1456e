/*
 * Carries the outcome of creating a backup. The Ok and Fail factories set Success and fill only
 * the fields that fit each case.
 */
namespace MiriBex.Application.Backup;

/// <summary>Outcome of creating a backup package.</summary>
public class BackupResult
{
    public bool Success { get; set; }

    public string? BackupPath { get; set; }

    public DateTime CreatedAtUtc { get; set; }

    public long FileSizeBytes { get; set; }

    public string Message { get; set; } = string.Empty;

    public string? ErrorCode { get; set; }

    public static BackupResult Ok(string backupPath, DateTime createdAtUtc, long fileSizeBytes, string message)
        => new()
        {
            Success = true,
            BackupPath = backupPath,
            CreatedAtUtc = createdAtUtc,
            FileSizeBytes = fileSizeBytes,
            Message = message,
        };

    /// <summary>
    /// BackupPath stays null, FileSizeBytes stays zero and CreatedAtUtc keeps its default, so
    /// callers should check Success before reading them.
    /// </summary>
    public static BackupResult Fail(string message, string? errorCode = null)
        => new()
        {
            Success = false,
            Message = message,
            ErrorCode = errorCode,
        };
}
