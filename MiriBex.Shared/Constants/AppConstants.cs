/*
 * Defines the folder names, file names and backup file extension used by the application, all as
 * compile-time constants.
 */
namespace MiriBex.Shared.Constants;

/// <summary>
/// Application-wide constants.
/// </summary>
public static class AppConstants
{
    public const string AppName = "MiriBex";
    public const string DatabaseFileName = "miribex.db";
    public const string AppDataFolderName = "MiriBex";
    public const string BackupFolderName = "Backups";
    public const string LogsFolderName = "Logs";
    public const string InvoicesFolderName = "Invoices";
    public const string CompanyFolderName = "Company";
    /// <summary>
    /// The value already starts with its dot, so it can be appended straight to a file name without
    /// adding a separator.
    /// </summary>
    public const string BackupFileExtension = ".miribexbackup";
    public const string LicenseFolderName = "License";
    public const string LicenseFileName = "license.dat";
    public const string ReportsFolderName = "Reports";
}
