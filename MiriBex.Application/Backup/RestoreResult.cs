/*
 * Reports the outcome of a restore, including the path of any safety backup made along the way.
 */
namespace MiriBex.Application.Backup;

/// <summary>Outcome of restoring a backup package.</summary>
public class RestoreResult
{
    public bool Success { get; set; }

    public string Message { get; set; } = string.Empty;

    public string? ErrorCode { get; set; }

    public string? SafetyBackupPath { get; set; }

    public bool RequiresRestart { get; set; }

    /// <summary>
    /// Every successful restore sets RequiresRestart to true. Fail leaves it false even when a
    /// safety backup path is given.
    /// </summary>
    public static RestoreResult Ok(string message, string? safetyBackupPath)
        => new()
        {
            Success = true,
            Message = message,
            SafetyBackupPath = safetyBackupPath,
            RequiresRestart = true,
        };

    public static RestoreResult Fail(string message, string? errorCode = null, string? safetyBackupPath = null)
        => new()
        {
            Success = false,
            Message = message,
            ErrorCode = errorCode,
            SafetyBackupPath = safetyBackupPath,
        };
}
