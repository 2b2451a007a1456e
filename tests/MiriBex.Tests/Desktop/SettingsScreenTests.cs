/*
 * Exercises the settings view model over the real services. One test checks that removing the logo
 * deletes the stored file only when the cleared profile is saved, and that a reload in between
 * brings the logo back. The other renames the settings table behind the view model so its save
 * fails, and checks that the reason is shown. Commands finish asynchronously, so each step polls
 * the view model's state before asserting.
 */
using Microsoft.Data.Sqlite;
using MiriBex.Application.Interfaces;
using MiriBex.Desktop.ViewModels;
using MiriBex.Infrastructure.Configuration;
using MiriBex.Tests.Infrastructure;

namespace MiriBex.Tests.Desktop;

/// <summary>
/// The settings screen's view model (linked from the WPF part) over the real services. It runs on xunit's
/// synchronisation context, so an exception that a command lets escape fails the test.
/// </summary>
public class SettingsScreenTests : DatabaseTest
{
    /// <summary>
    /// Builds a fresh view model with the given dialogs; the tests wait for loaded values such as
    /// HasLogo or BusinessName before issuing commands.
    /// </summary>
    private SettingsViewModel OpenSettings(ScriptedDialogs dialogs) =>
        new(Get<ICompanySettingsService>(), Get<ICompanyLogoStorage>(), dialogs, Get<IBackupService>(),
            Get<ILicenseService>(), Get<ILicenseFeatureAccess>());

    /// <summary>
    /// Polls every 50 ms, at most 200 times (about 10 seconds), and returns silently on timeout, so
    /// the asserts that follow report the failure.
    /// </summary>
    private static async Task WaitUntil(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++)
        {
            await Task.Delay(50);
        }
    }

    [Fact]
    public async Task A_removed_logo_is_deleted_only_when_the_cleared_logo_is_saved()
    {
        var company = await SaveCompanyAsync();
        var source = Path.Combine(DataFolder, "source.png");
        await File.WriteAllBytesAsync(source, [7, 7, 7]);
        var logo = company.LogoPath = Get<ICompanyLogoStorage>().StoreLogo(source);
        await Get<ICompanySettingsService>().SaveAsync(company);
        var settings = OpenSettings(new ScriptedDialogs());
        await WaitUntil(() => settings.HasLogo);

        // A removal followed by Reload must be discarded: the same path comes back and the file is
        // still on disk.
        settings.RemoveLogoCommand.Execute(null);
        settings.ReloadCommand.Execute(null);
        await WaitUntil(() => settings.HasLogo && !settings.IsBusy);
        Assert.Equal(logo, settings.LogoPath);
        Assert.True(File.Exists(logo));

        // The same removal, this time followed by Save; only now is the file deleted and LogoPath
        // stored as null.
        settings.RemoveLogoCommand.Execute(null);
        settings.SaveCommand.Execute(null);
        await WaitUntil(() => settings.StatusMessage is not null);
        Assert.Equal("Settings saved.", settings.StatusMessage);
        Assert.False(File.Exists(logo));
        Assert.Null((await Get<ICompanySettingsService>().GetAsync())!.LogoPath);
    }

    [Fact]
    public async Task A_save_that_the_database_refuses_shows_why()
    {
        await SaveCompanyAsync();
        var settings = OpenSettings(new ScriptedDialogs());
        await WaitUntil(() => settings.BusinessName.Length > 0);
        await using (var connection = new SqliteConnection(AppPaths.ConnectionString))
        {
            await connection.OpenAsync();
            // Uses a separate connection to the same database file, so the view model's next save
            // fails inside the database.
            await new SqliteCommand("ALTER TABLE CompanySettings RENAME TO Moved", connection).ExecuteNonQueryAsync();
        }

        settings.SaveCommand.Execute(null);
        await WaitUntil(() => settings.ErrorMessage.Length > 0);
        // The message carries the prefix and IsBusy is cleared, so the failure does not leave the
        // screen stuck.
        Assert.StartsWith("Could not save the settings: ", settings.ErrorMessage);
        Assert.False(settings.IsBusy);
    }
}
