/*
 * Defines the backup package layout and version rules. The constants name the product, the
 * database provider and the archive entries, and CheckCompatibility sorts a stored format version
 * into one of three outcomes. BackupMetadata takes its defaults from these constants, so a new
 * instance already describes the current format.
 */
namespace MiriBex.Application.Backup;

public enum BackupCompatibility
{
    Supported,
    NewerThanSupported,
    Unsupported,
}

/// <summary>Canonical backup format version and compatibility rules.</summary>
public static class BackupFormat
{
    public const int CurrentVersion = 1;

    public const string Product = "MiriBex";

    public const string DatabaseProvider = "SQLite";

    public const string DatabaseEntryName = "database.db";

    public const string MetadataEntryName = "metadata.json";

    public const string LogoEntryPrefix = "logo";

    public static BackupCompatibility CheckCompatibility(int backupFormatVersion)
    {
        // This check runs first, so version 2 reports NewerThanSupported. Zero or any negative
        // value falls to Unsupported, which leaves 1 as the only Supported version.
        if (backupFormatVersion > CurrentVersion)
        {
            return BackupCompatibility.NewerThanSupported;
        }

        if (backupFormatVersion < 1)
        {
            return BackupCompatibility.Unsupported;
        }

        return BackupCompatibility.Supported;
    }
}

/// <summary>Metadata stored inside a backup package.</summary>
public class BackupMetadata
{
    public string Product { get; set; } = BackupFormat.Product;

    public int BackupFormatVersion { get; set; } = BackupFormat.CurrentVersion;

    public DateTime CreatedAtUtc { get; set; }

    public string ApplicationVersion { get; set; } = string.Empty;

    public string DatabaseProvider { get; set; } = BackupFormat.DatabaseProvider;

    public string BackupType { get; set; } = "Manual";

    public string? LogoFileName { get; set; }
}
