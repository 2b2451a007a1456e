/*
 * Packages the live SQLite database, a JSON metadata record and an optional company logo into a
 * ZIP backup, checks such a package, and restores it over the live data. Backup creation snapshots
 * the database into a per-call temp folder, verifies the snapshot, then writes the ZIP under a
 * .tmp name and moves it into place. Validation extracts only known entries into a fresh temp
 * folder and rejects the package when a check fails. On success it hands the extracted paths back
 * and records the folder for cleanup on Dispose. Restore runs validation, takes a safety backup
 * through the same creation path, keeps a side copy of the live file, swaps in the extracted
 * database, and copies the side copy back if a later step throws.
 */
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text.Json;
using MiriBex.Application.Backup;
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;
using MiriBex.Infrastructure.Configuration;
using MiriBex.Infrastructure.Data;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace MiriBex.Infrastructure.Backup;

/// <summary>
/// Creates and restores MiriBex backup packages (.miribexbackup = a ZIP with database.db,
/// metadata.json, and optionally logo.png/jpg). Creation uses SQLite's online backup API so it
/// produces a consistent snapshot.
/// </summary>
public class BackupService : IBackupService, IDisposable
{
    /// <summary>
    /// Validation rejects a package if any of these is absent from its database. The comparison
    /// goes through a case-insensitive set, so a table stored as "customers" still counts as
    /// present.
    /// </summary>
    private static readonly string[] RequiredTables =
    [
        "CompanySettings", "Customers", "Products", "Invoices", "InvoiceItems", "Payments"
    ];

    /// <summary>
    /// Checked case-insensitively against the logo name in metadata.json, so "logo.JPG" passes as
    /// well as "logo.jpg".
    /// </summary>
    private static readonly string[] AllowedLogoExtensions = [".png", ".jpg", ".jpeg"];

    /// <summary>
    /// Used only to read the current logo path while creating a backup. The restore path writes
    /// LogoPath through its own SqliteConnection instead.
    /// </summary>
    private readonly MiriBexDbContext _context;

    // Folders that valid validations handed on; whatever no restore has removed goes when the service is disposed.
    private readonly List<string> _handedOnExtractDirs = [];

    public BackupService(MiriBexDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// "Manual" is stored in metadata.BackupType; restore's safety backup passes "PreRestoreSafety"
    /// to the same internal method.
    /// </summary>
    public Task<BackupResult> CreateBackupAsync(string destinationPath, CancellationToken cancellationToken = default)
        => CreateBackupInternalAsync(destinationPath, "Manual", cancellationToken);

    /// <summary>
    /// Errors never escape: every exception is mapped to a BackupResult failure with a code, and
    /// the finally block removes the work folder and any leftover .tmp package whether the call
    /// succeeds or fails.
    /// </summary>
    private async Task<BackupResult> CreateBackupInternalAsync(string destinationPath, string backupType, CancellationToken cancellationToken)
    {
        // The GUID in "N" form (32 hex digits, no dashes) gives each call its own scratch folder,
        // so concurrent or repeated backups do not share files.
        var workDir = Path.Combine(Path.GetTempPath(), $"miribex-backup-{Guid.NewGuid():N}");
        // For "D:\b\x.miribexbackup" the package is built as "D:\b\x.miribexbackup.tmp", so the
        // real destination is only replaced once a complete ZIP exists.
        var tempPackagePath = destinationPath + ".tmp";

        try
        {
            var destinationDir = Path.GetDirectoryName(destinationPath);
            // Path.GetDirectoryName yields an empty string for a bare name such as
            // "x.miribexbackup" and null for a root, and both cases are rejected before anything
            // is created.
            if (string.IsNullOrEmpty(destinationDir))
            {
                return BackupResult.Fail("The backup destination is not a valid file path.", "InvalidPath");
            }

            Directory.CreateDirectory(destinationDir);
            Directory.CreateDirectory(workDir);

            // Snapshot the live database with SQLite's online backup API (consistent even in WAL mode).
            var tempDbPath = Path.Combine(workDir, "database.db");
            await using (var source = new SqliteConnection(AppPaths.ConnectionString))
            await using (var destination = new SqliteConnection($"Data Source={tempDbPath}"))
            {
                await source.OpenAsync(cancellationToken);
                await destination.OpenAsync(cancellationToken);
                // Copies every page of the live database into the temp file while both connections
                // are open; the using block closes them before the file is checked and zipped.
                source.BackupDatabase(destination);
            }

            // The snapshot must report exactly "ok" after normalisation; any other text means the
            // copy is not packaged at all.
            if (await RunIntegrityCheckAsync(tempDbPath, cancellationToken) != "ok")
            {
                return BackupResult.Fail(
                    "The backup could not be verified and was discarded. Please try again.",
                    "IntegrityCheckFailed");
            }

            string? logoFileName = null;
            // Reads LogoPath from the first CompanySettings row without tracking, so the call
            // leaves no entities attached to the shared context.
            var logoPath = await _context.CompanySettings.AsNoTracking()
                .Select(c => c.LogoPath)
                .FirstOrDefaultAsync(cancellationToken);
            if (!string.IsNullOrWhiteSpace(logoPath) && File.Exists(logoPath))
            {
                // A stored path "C:\x\brand.JPG" becomes "logo.JPG", which is both the work-folder
                // copy and the ZIP entry name recorded in metadata.
                logoFileName = "logo" + Path.GetExtension(logoPath);
                File.Copy(logoPath, Path.Combine(workDir, logoFileName), overwrite: true);
            }

            var metadata = new BackupMetadata
            {
                CreatedAtUtc = DateTime.UtcNow,
                ApplicationVersion = GetApplicationVersion(),
                BackupType = backupType,
                LogoFileName = logoFileName
            };

            var metadataPath = Path.Combine(workDir, "metadata.json");
            await File.WriteAllTextAsync(metadataPath, JsonSerializer.Serialize(metadata), cancellationToken);

            // Make sure no pooled connection is still holding a handle on the live database file.
            SqliteConnection.ClearAllPools();

            // Clears a .tmp left by an earlier interrupted run, because ZipFile.Open in Create
            // mode fails if the file already exists.
            if (File.Exists(tempPackagePath))
            {
                File.Delete(tempPackagePath);
            }

            using (var archive = ZipFile.Open(tempPackagePath, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(tempDbPath, "database.db", CompressionLevel.Optimal);
                archive.CreateEntryFromFile(metadataPath, "metadata.json", CompressionLevel.Optimal);
                if (logoFileName is not null)
                {
                    archive.CreateEntryFromFile(Path.Combine(workDir, logoFileName), logoFileName, CompressionLevel.Optimal);
                }
            }

            // File.Move without an overwrite flag throws when the target exists, so an older
            // backup at the same path is deleted first.
            if (File.Exists(destinationPath))
            {
                File.Delete(destinationPath);
            }

            File.Move(tempPackagePath, destinationPath);

            var info = new FileInfo(destinationPath);
            LogSuccess($"Backup ({backupType})", $"path={destinationPath}, sizeBytes={info.Length}, createdAtUtc={metadata.CreatedAtUtc:O}");

            return BackupResult.Ok(destinationPath, metadata.CreatedAtUtc, info.Length, "Backup completed successfully.");
        }
        catch (UnauthorizedAccessException ex)
        {
            LogDiagnostic($"Backup ({backupType})", ex);
            return BackupResult.Fail(
                "MiriBex does not have permission to write the backup to that location. Choose a different location and try again.",
                "AccessDenied");
        }
        catch (DirectoryNotFoundException ex)
        {
            LogDiagnostic($"Backup ({backupType})", ex);
            return BackupResult.Fail("The selected backup location is not available.", "DirectoryUnavailable");
        }
        catch (IOException ex)
        {
            LogDiagnostic($"Backup ({backupType})", ex);
            return BackupResult.Fail(
                "MiriBex could not write the backup file. Check available disk space and that the file is not open elsewhere, then try again.",
                "WriteFailed");
        }
        catch (Exception ex)
        {
            LogDiagnostic($"Backup ({backupType})", ex);
            return BackupResult.Fail("MiriBex could not create the backup due to an unexpected error.", "Unexpected");
        }
        finally
        {
            // Connections opened on the temp database during the integrity check can stay pooled;
            // clearing the pools lets the work folder be deleted.
            SqliteConnection.ClearAllPools();
            TryDeleteDirectory(workDir);
            TryDeleteFile(tempPackagePath);
        }
    }

    /// <summary>
    /// Returns an Invalid result rather than throwing for every failure. Only a Valid result keeps
    /// the extract folder, whose paths RestoreAsync then uses.
    /// </summary>
    public async Task<BackupValidationResult> ValidateBackupAsync(string backupPath, CancellationToken cancellationToken = default)
    {
        if (!File.Exists(backupPath))
        {
            return BackupValidationResult.Invalid("The selected backup file could not be found.", "FileNotFound");
        }

        var extractDir = Path.Combine(Path.GetTempPath(), $"miribex-restore-{Guid.NewGuid():N}");
        // Stays false on every early return, which is what makes the finally block delete the
        // extract folder.
        var isValid = false;

        try
        {
            Directory.CreateDirectory(extractDir);

            string? extractedDbPath;
            string? extractedLogoPath = null;
            BackupMetadata metadata;

            try
            {
                using var archive = ZipFile.OpenRead(backupPath);

                var metadataEntry = archive.GetEntry("metadata.json");
                var databaseEntry = archive.GetEntry("database.db");
                if (metadataEntry is null || databaseEntry is null)
                {
                    return BackupValidationResult.Invalid("This file is not a valid MiriBex backup.", "InvalidPackage");
                }

                // Both required entries are written under fixed names, so the database path passed
                // to later checks is always extractDir\database.db.
                var metadataExtractPath = ExtractSafely(archive, metadataEntry, extractDir, "metadata.json");
                extractedDbPath = ExtractSafely(archive, databaseEntry, extractDir, "database.db");

                var metadataJson = await File.ReadAllTextAsync(metadataExtractPath, cancellationToken);
                // A metadata file containing JSON null deserialises to null; throwing
                // InvalidDataException sends it to the same Corrupt result as an unreadable ZIP.
                metadata = JsonSerializer.Deserialize<BackupMetadata>(metadataJson)
                           ?? throw new InvalidDataException();

                // Only ever extract the exact logo file name recorded in metadata.json, after
                // confirming it points to an image file. This blocks zip-slip / path traversal.
                if (!string.IsNullOrWhiteSpace(metadata.LogoFileName))
                {
                    var logoExt = Path.GetExtension(metadata.LogoFileName);
                    // A name with any other extension is ignored rather than rejected, so the
                    // backup stays valid with hasLogo false.
                    if (AllowedLogoExtensions.Contains(logoExt, StringComparer.OrdinalIgnoreCase))
                    {
                        var logoEntry = archive.GetEntry(metadata.LogoFileName);
                        if (logoEntry is not null)
                        {
                            // Extracted as "logo" plus the recorded extension, regardless of the
                            // entry's own name.
                            extractedLogoPath = ExtractSafely(archive, logoEntry, extractDir, "logo" + logoExt);
                        }
                    }
                }
            }
            catch (InvalidDataException)
            {
                return BackupValidationResult.Invalid("This backup file is corrupt and cannot be read.", "Corrupt");
            }
            catch (JsonException)
            {
                return BackupValidationResult.Invalid("This backup file is corrupt and cannot be read.", "Corrupt");
            }

            // Exact, case-sensitive comparison: a package whose product marker is "miribex" is
            // rejected.
            if (metadata.Product != "MiriBex")
            {
                return BackupValidationResult.Invalid("This file is not a valid MiriBex backup.", "InvalidPackage");
            }

            // Only NewerThanSupported and Unsupported are rejected; any other compatibility value
            // lets validation continue.
            var compatibility = BackupFormat.CheckCompatibility(metadata.BackupFormatVersion);
            if (compatibility == BackupCompatibility.NewerThanSupported)
            {
                return BackupValidationResult.Invalid(
                    "This backup was created by a newer version of MiriBex and cannot be restored by this version.",
                    "NewerVersion");
            }

            if (compatibility == BackupCompatibility.Unsupported)
            {
                return BackupValidationResult.Invalid(
                    "This backup file's format is not supported by this version of MiriBex.",
                    "UnsupportedVersion");
            }

            string integrity;
            try
            {
                // Opened read-only so checking the extracted file never modifies it. A file that
                // is not an SQLite database surfaces as SqliteException on open or query.
                integrity = await RunIntegrityCheckAsync(extractedDbPath, cancellationToken, readOnly: true);
            }
            catch (SqliteException)
            {
                return BackupValidationResult.Invalid(
                    "The database inside this backup could not be opened. It may be corrupt.",
                    "DatabaseUnreadable");
            }

            if (integrity != "ok")
            {
                return BackupValidationResult.Invalid(
                    "The database inside this backup failed its integrity check and cannot be restored.",
                    "IntegrityCheckFailed");
            }

            var tables = await GetTableNamesAsync(extractedDbPath, cancellationToken);
            var missing = RequiredTables.Where(t => !tables.Contains(t)).ToList();
            if (missing.Count > 0)
            {
                return BackupValidationResult.Invalid(
                    "This backup is missing expected MiriBex data and cannot be restored.",
                    "MissingTables");
            }

            // Set immediately before returning, so a throw anywhere earlier still leads to cleanup
            // in finally.
            isValid = true;
            // Recorded so Dispose can remove the folder if no restore consumes it.
            _handedOnExtractDirs.Add(extractDir);
            return BackupValidationResult.Valid(
                metadata.BackupFormatVersion,
                metadata.CreatedAtUtc,
                metadata.ApplicationVersion,
                metadata.BackupType,
                hasLogo: extractedLogoPath is not null,
                extractedDbPath!,
                extractedLogoPath);
        }
        catch (UnauthorizedAccessException)
        {
            return BackupValidationResult.Invalid("MiriBex does not have permission to read that file.", "AccessDenied");
        }
        catch (IOException)
        {
            return BackupValidationResult.Invalid(
                "The backup file could not be read. It may be open in another program.",
                "FileLocked");
        }
        catch (Exception)
        {
            return BackupValidationResult.Invalid("This file could not be validated as an MiriBex backup.", "Unexpected");
        }
        finally
        {
            // A valid result hands its extracted files to the caller; a rejected backup leaves none behind.
            if (!isValid)
            {
                // The integrity and table queries left pooled connections on files in extractDir;
                // clearing them first lets the recursive delete succeed.
                SqliteConnection.ClearAllPools();
                TryDeleteDirectory(extractDir);
            }
        }
    }

    public async Task<RestoreResult> RestoreAsync(string backupPath, CancellationToken cancellationToken = default)
    {
        // A failed validation has already deleted its extract folder, so this early return needs
        // no cleanup.
        var validation = await ValidateBackupAsync(backupPath, cancellationToken);
        if (!validation.IsValid)
        {
            LogFailure("Restore", $"validation failed for '{backupPath}': {validation.ErrorCode} - {validation.ErrorMessage}");
            return RestoreResult.Fail(
                validation.ErrorMessage ?? "This backup could not be validated.",
                validation.ErrorCode,
                null);
        }

        // The extracted database sits directly in the validation's extract folder, so its parent
        // is the folder that finally deletes.
        var extractDir = Path.GetDirectoryName(validation.ExtractedDatabasePath)!;
        string? safetyBackupPath = null;
        string? preRestoreCopyPath = null;

        try
        {
            // 1. Take a timestamped safety backup of the CURRENT data. If this fails we abort
            //    immediately, before anything has been changed.
            var safetyDir = AppPaths.BackupFolder;
            // Local time to the second, so each restore normally produces a separately named
            // safety backup in the backup folder.
            var safetyFileName = $"MiriBex_PreRestoreBackup_{DateTime.Now:yyyy-MM-dd_HHmmss}.miribexbackup";
            safetyBackupPath = Path.Combine(safetyDir, safetyFileName);

            // CreateBackupInternalAsync reports failures as a result rather than an exception, so
            // a failed safety backup returns here and never reaches the catch block below.
            var safetyResult = await CreateBackupInternalAsync(safetyBackupPath, "PreRestoreSafety", cancellationToken);
            if (!safetyResult.Success)
            {
                LogFailure("Restore", "aborted before touching any data - safety backup could not be created: " + safetyResult.Message);
                return RestoreResult.Fail(
                    "Restore was cancelled because a safety backup of your current data could not be created.",
                    "SafetyBackupFailed",
                    null);
            }

            // 2. Keep a secondary copy of the current database on disk so we can revert cleanly
            //    even if the final swap fails partway through.
            preRestoreCopyPath = AppPaths.DatabasePath + ".pre-restore.bak";
            File.Copy(AppPaths.DatabasePath, preRestoreCopyPath, overwrite: true);

            // 3. Swap in the restored data.
            SqliteConnection.ClearAllPools();
            // Pools are cleared first so no pooled connection holds the live file while it is
            // overwritten.
            File.Copy(validation.ExtractedDatabasePath, AppPaths.DatabasePath, overwrite: true);

            if (validation.ExtractedLogoPath is not null)
            {
                var ext = Path.GetExtension(validation.ExtractedLogoPath);
                var destLogo = Path.Combine(AppPaths.CompanyFolder, "logo" + ext);
                File.Copy(validation.ExtractedLogoPath, destLogo, overwrite: true);
                // Runs after the database swap, so the new LogoPath is written into the restored
                // data instead of being overwritten by the copy.
                await UpdateLogoPathAsync(destLogo, cancellationToken);
            }
            else
            {
                // The restored backup carries no logo, so don't point CompanySettings at the
                // previous install's logo file.
                await UpdateLogoPathAsync(null, cancellationToken);
            }

            // 4. Confirm the restored database opens cleanly before declaring success.
            var postCheck = await RunIntegrityCheckAsync(AppPaths.DatabasePath, cancellationToken);
            // Throwing instead of returning routes a failed check into the catch block, which
            // copies the side copy back over the live file.
            if (postCheck != "ok")
            {
                throw new InvalidOperationException("Post-restore integrity check failed.");
            }

            // The secondary copy is no longer needed once the restore has been confirmed.
            TryDeleteFile(preRestoreCopyPath);

            LogSuccess("Restore", $"path={backupPath}, safetyBackupPath={safetyBackupPath}");
            return RestoreResult.Ok(
                "Restore completed successfully. MiriBex needs to restart to load the restored data.",
                safetyBackupPath);
        }
        catch (Exception ex)
        {
            // Reached only for failures from step 2 onward; the File.Exists check covers a throw
            // that happened before the side copy was written.
            LogDiagnostic("Restore", ex);

            // Attempt an automatic revert from the secondary copy taken before the swap.
            if (preRestoreCopyPath is not null && File.Exists(preRestoreCopyPath))
            {
                try
                {
                    SqliteConnection.ClearAllPools();
                    File.Copy(preRestoreCopyPath, AppPaths.DatabasePath, overwrite: true);
                }
                catch
                {
                    // Swallow - the safety backup at safetyBackupPath is the ultimate fallback.
                }
            }

            // The message names the safety backup path, which was created successfully before
            // anything could throw here.
            return RestoreResult.Fail(
                "Restore could not be completed and your previous data has been kept. " +
                $"A safety backup of your data from just before this attempt is saved at: {safetyBackupPath}",
                "RestoreFailed",
                safetyBackupPath);
        }
        finally
        {
            // The secondary copy is only useful immediately around the swap - once restore has
            // completed either way there is no longer a need to keep it on disk.
            TryDeleteFile(preRestoreCopyPath);
            // Removes the extract folder this restore consumed; Dispose later finds it gone and
            // skips it.
            TryDeleteDirectory(extractDir);
        }
    }

    /// <summary>
    /// Clears pools first because validations may have left pooled connections on files inside the
    /// handed-on folders.
    /// </summary>
    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        _handedOnExtractDirs.ForEach(TryDeleteDirectory);
    }

    /// <summary>
    /// The UPDATE has no WHERE clause, so every CompanySettings row gets the same value. Null is
    /// bound as DBNull.Value so the column becomes SQL NULL.
    /// </summary>
    private async Task UpdateLogoPathAsync(string? logoPath, CancellationToken cancellationToken)
    {
        await using var connection = new SqliteConnection(AppPaths.ConnectionString);
        await connection.OpenAsync(cancellationToken);

        await using var command = connection.CreateCommand();
        command.CommandText = "UPDATE CompanySettings SET LogoPath = $logoPath";
        command.Parameters.AddWithValue("$logoPath", (object?)logoPath ?? DBNull.Value);
        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    private static async Task<string> RunIntegrityCheckAsync(string databasePath, CancellationToken cancellationToken, bool readOnly = false)
    {
        var connectionString = readOnly
            ? $"Data Source={databasePath};Mode=ReadOnly"
            : $"Data Source={databasePath}";

        await using var connection = new SqliteConnection(connectionString);
        await connection.OpenAsync(cancellationToken);

        await using var command = connection.CreateCommand();
        command.CommandText = "PRAGMA integrity_check;";
        var result = await command.ExecuteScalarAsync(cancellationToken);

        // Normalises the first row, so "OK " becomes "ok". A null result maps to an empty string,
        // which callers treat as a failed check.
        return result?.ToString()?.Trim().ToLowerInvariant() ?? string.Empty;
    }

    private static async Task<HashSet<string>> GetTableNamesAsync(string databasePath, CancellationToken cancellationToken)
    {
        await using var connection = new SqliteConnection($"Data Source={databasePath};Mode=ReadOnly");
        await connection.OpenAsync(cancellationToken);

        await using var command = connection.CreateCommand();
        // Rows with type 'table' list tables only, so a view or index named like a required table
        // does not satisfy the check.
        command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table';";
        await using var reader = await command.ExecuteReaderAsync(cancellationToken);

        // Case-insensitive so that RequiredTables matches regardless of how the backup's schema
        // spells table names.
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        while (await reader.ReadAsync(cancellationToken))
        {
            names.Add(reader.GetString(0));
        }

        return names;
    }

    /// <summary>
    /// Extracts a single, known entry to <paramref name="extractDir"/> under a fixed safe name,
    /// so no ZIP entry name coming from an untrusted file is ever used as a path directly.
    /// </summary>
    private static string ExtractSafely(ZipArchive archive, ZipArchiveEntry entry, string extractDir, string safeFileName)
    {
        var destinationPath = Path.Combine(extractDir, safeFileName);
        // Overwrite is set, so a fixed name reused in the same folder replaces the earlier file
        // instead of throwing.
        entry.ExtractToFile(destinationPath, overwrite: true);
        return destinationPath;
    }

    private static string GetApplicationVersion()
        => Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "unknown";

    private static void AppendLog(string line)
    {
        try
        {
            var logPath = Path.Combine(AppPaths.LogsFolder, "backup-diagnostics.log");
            // Each entry gets a local timestamp and is followed by an 80-dash separator line, so
            // multi-line exception text stays grouped.
            File.AppendAllText(logPath, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {line}{Environment.NewLine}{new string('-', 80)}{Environment.NewLine}");
        }
        catch
        {
            // Diagnostic logging must never mask or replace an actual backup/restore failure.
        }
    }

    private static void LogSuccess(string operation, string details) => AppendLog($"{operation} succeeded: {details}");

    /// <summary>
    /// Logs the exception's ToString(), which includes its type, message, stack trace and any inner
    /// exceptions.
    /// </summary>
    private static void LogDiagnostic(string operation, Exception ex) => AppendLog($"{operation} failed: {ex}");

    private static void LogFailure(string operation, string reason) => AppendLog($"{operation} failed: {reason}");

    private static void TryDeleteFile(string? path)
    {
        // Accepts null because RestoreAsync's finally can run before preRestoreCopyPath is
        // assigned.
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch
        {
            // Leaving behind a stray temp file is preferable to failing the user's backup over it.
        }
    }

    private static void TryDeleteDirectory(string? path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        try
        {
            if (Directory.Exists(path))
            {
                // Recursive, so the extracted database, metadata and logo go with the folder. A
                // missing folder is skipped, so repeated calls for the same path are harmless.
                Directory.Delete(path, recursive: true);
            }
        }
        catch
        {
            // Same rationale as TryDeleteFile.
        }
    }
}
