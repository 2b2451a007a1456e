using MiriBex.Shared.Constants;

namespace MiriBex.Infrastructure.Configuration;

/// <summary>
/// Where the program keeps its data: a folder under the user's local application-data folder
/// (on Linux, $XDG_DATA_HOME or ~/.local/share). Each folder is created when it is asked for,
/// since the writers (database, logs, logo, licence, PDFs) assume it exists.
/// </summary>
public static class AppPaths
{
    private static string Root => Folder(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
        AppConstants.AppDataFolderName));

    public static string DatabasePath => Path.Combine(Root, AppConstants.DatabaseFileName);

    public static string ConnectionString => $"Data Source={DatabasePath}";

    public static string BackupFolder => Folder(Path.Combine(Root, AppConstants.BackupFolderName));

    public static string CompanyFolder => Folder(Path.Combine(Root, AppConstants.CompanyFolderName));

    public static string LogsFolder => Folder(Path.Combine(Root, AppConstants.LogsFolderName));

    public static string LicenseFolder => Folder(Path.Combine(Root, AppConstants.LicenseFolderName));

    public static string LicenseFilePath => Path.Combine(LicenseFolder, AppConstants.LicenseFileName);

    public static string InvoicesFolder => Folder(Path.Combine(Root, AppConstants.InvoicesFolderName));

    public static string ReportsFolder => Folder(Path.Combine(Root, AppConstants.ReportsFolderName));

    private static string Folder(string path) => Directory.CreateDirectory(path).FullName;
}
