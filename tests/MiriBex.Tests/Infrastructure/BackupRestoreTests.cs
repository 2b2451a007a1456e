/*
 * Checks the backup service round trip and its refusals. A backup taken with one customer and a
 * stored logo is restored after a second customer is added and the logo removed. A new service
 * provider, built the way the program does on restart, must then see only the first customer and
 * the original logo bytes. The second test feeds a plain text file and a zip holding only an empty
 * metadata entry. Each must be refused with its own message and leave no extraction folder behind
 * in the temp directory.
 */
using System.IO.Compression;
using Microsoft.Extensions.DependencyInjection;
using MiriBex.Application.Interfaces;
using MiriBex.Infrastructure.DependencyInjection;

namespace MiriBex.Tests.Infrastructure;

public class BackupRestoreTests : DatabaseTest
{
    // Beside the data folder, inside the test's temp folder that the base class deletes.
    private string WorkFolder => Directory.CreateDirectory(Path.Combine(DataFolder, "..", "files")).FullName;

    [Fact]
    public async Task Restore_brings_back_the_backed_up_data_and_logo_after_a_restart()
    {
        var logoSource = Path.Combine(WorkFolder, "source.png");
        await File.WriteAllBytesAsync(logoSource, [7, 7, 7]);
        var company = await SaveCompanyAsync();
        company.LogoPath = Get<ICompanyLogoStorage>().StoreLogo(logoSource);
        await Get<ICompanySettingsService>().SaveAsync(company);
        await AddCustomerAsync("Kept");
        var backupPath = Path.Combine(WorkFolder, "data.miribexbackup");

        var backup = await Get<IBackupService>().CreateBackupAsync(backupPath);
        Assert.True(backup.Success, backup.Message);

        await AddCustomerAsync("Added after backup");
        // With the logo deleted after the backup, a logo found later can only have come from the
        // backup.
        Get<ICompanyLogoStorage>().RemoveLogo(company.LogoPath);
        // The screen validates first, to show what the backup holds.
        var extracted = Path.GetDirectoryName((await Get<IBackupService>().ValidateBackupAsync(backupPath)).ExtractedDatabasePath)!;
        // Restore reports success, writes a safety backup and asks for a restart; its data is
        // checked through a new provider, not the current one.
        var restore = await Get<IBackupService>().RestoreAsync(backupPath);
        Assert.True(restore.Success, restore.Message);
        Assert.True(restore.RequiresRestart);
        Assert.True(File.Exists(restore.SafetyBackupPath));

        // The program restarts after a restore, so the data is read through a new provider.
        await Services.DisposeAsync();
        // Once the first provider is disposed, the folder that validation extracted into must no
        // longer exist.
        Assert.False(Directory.Exists(extracted));
        var services = new ServiceCollection();
        services.AddMiriBexInfrastructure();
        // XDG_DATA_HOME still points at this test's folder, so the new provider opens the restored
        // database in the same data folder.
        await using var restarted = services.BuildServiceProvider();
        await restarted.InitializeDatabaseAsync();

        var customers = await restarted.GetRequiredService<ICustomerService>().GetAllAsync(includeInactive: true);
        // Only "Kept" comes back, so the customer added after the backup was dropped even though
        // inactive customers are included.
        Assert.Equal(["Kept"], customers.Select(c => c.Name));
        var restoredLogo = (await restarted.GetRequiredService<ICompanySettingsService>().GetAsync())!.LogoPath;
        // The logo is restored to Company/logo.png in the data folder with its original three
        // bytes.
        Assert.Equal(Path.Combine(DataFolder, "Company", "logo.png"), restoredLogo);
        Assert.Equal(new byte[] { 7, 7, 7 }, await File.ReadAllBytesAsync(restoredLogo!));
    }

    [Fact]
    public async Task A_file_that_is_not_a_backup_is_refused_with_its_reason()
    {
        var textFile = Path.Combine(WorkFolder, "notes.miribexbackup");
        await File.WriteAllTextAsync(textFile, "just some text");
        var emptyZip = Path.Combine(WorkFolder, "empty.miribexbackup");
        using (var zip = ZipFile.Open(emptyZip, ZipArchiveMode.Create))
        {
            zip.CreateEntry("metadata.json");
        }

        // Lists temp folders matching the restore extraction pattern; comparing the list before
        // and after shows that the failed attempts left none behind.
        string[] ExtractFolders() => Directory.GetDirectories(Path.GetTempPath(), "miribex-restore-*");
        var extractFoldersBefore = ExtractFolders();

        // A text file that is not a zip archive is reported as corrupt.
        var corrupt = await Get<IBackupService>().RestoreAsync(textFile);
        Assert.False(corrupt.Success);
        Assert.Equal("This backup file is corrupt and cannot be read.", corrupt.Message);

        // A readable zip that holds no database is reported as not a backup.
        var noDatabase = await Get<IBackupService>().ValidateBackupAsync(emptyZip);
        Assert.False(noDatabase.IsValid);
        Assert.Equal("This file is not a valid MiriBex backup.", noDatabase.ErrorMessage);
        Assert.Equal(extractFoldersBefore, ExtractFolders());
    }
}
