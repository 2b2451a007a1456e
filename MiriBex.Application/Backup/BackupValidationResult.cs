/*
 * Reports whether a backup package passed the checks run before a restore. Valid records the
 * metadata read from the package and the paths of the extracted database and optional logo.
 * Invalid records only a message and an optional code.
 */
namespace MiriBex.Application.Backup;

/// <summary>Validation outcome before restore.</summary>
public class BackupValidationResult
{
    public bool IsValid { get; set; }

    public int? BackupFormatVersion { get; set; }

    public DateTime? CreatedAtUtc { get; set; }

    public string? ApplicationVersion { get; set; }

    public string? BackupType { get; set; }

    public bool HasLogo { get; set; }

    public string? ErrorMessage { get; set; }

    public string? ErrorCode { get; set; }

    public string? ExtractedDatabasePath { get; set; }

    public string? ExtractedLogoPath { get; set; }

    /// <summary>
    /// HasLogo and extractedLogoPath are passed separately and nothing here ties them together, so
    /// code reading ExtractedLogoPath should allow for null.
    /// </summary>
    public static BackupValidationResult Valid(
        int version,
        DateTime createdAtUtc,
        string applicationVersion,
        string backupType,
        bool hasLogo,
        string extractedDatabasePath,
        string? extractedLogoPath)
        => new()
        {
            IsValid = true,
            BackupFormatVersion = version,
            CreatedAtUtc = createdAtUtc,
            ApplicationVersion = applicationVersion,
            BackupType = backupType,
            HasLogo = hasLogo,
            ExtractedDatabasePath = extractedDatabasePath,
            ExtractedLogoPath = extractedLogoPath,
        };

    /// <summary>
    /// All metadata and path fields stay null and HasLogo stays false.
    /// </summary>
    public static BackupValidationResult Invalid(string errorMessage, string? errorCode = null)
        => new()
        {
            IsValid = false,
            ErrorMessage = errorMessage,
            ErrorCode = errorCode,
        };
}
