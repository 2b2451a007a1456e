/*
 * On a fresh data folder, initialisation alone creates miribex.db with its six tables and starts a
 * 14-day trial stored in License/license.dat. Setup is reported incomplete, with no profile, until
 * a profile is saved.
 */
using Microsoft.Data.Sqlite;
using MiriBex.Application.Interfaces;
using MiriBex.Application.Licensing;

namespace MiriBex.Tests.Infrastructure;

public class FirstStartTests : DatabaseTest
{
    [Fact]
    public async Task First_start_creates_the_database_begins_the_trial_and_asks_for_setup()
    {
        Assert.True(File.Exists(Path.Combine(DataFolder, "miribex.db")));
        await using (var connection = new SqliteConnection($"Data Source={Path.Combine(DataFolder, "miribex.db")}"))
        {
            await connection.OpenAsync();
            var command = connection.CreateCommand();
            // SQLite returns count(*) as a 64-bit integer, hence the 6L.
            command.CommandText = "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name IN ('CompanySettings','Customers','Products','Invoices','InvoiceItems','Payments')";
            Assert.Equal(6L, await command.ExecuteScalarAsync());
        }

        var license = await Get<ILicenseService>().GetLicenseStatusAsync();
        Assert.Equal(LicenseStatus.Trial, license.Status);
        // A trial started moments ago still has all 14 days left.
        Assert.Equal(14, Get<ILicenseService>().GetDaysRemaining(license));
        Assert.True(File.Exists(Path.Combine(DataFolder, "License", "license.dat")));

        // Both checks run before any profile is saved.
        Assert.False(await Get<ICompanySettingsService>().IsSetupCompleteAsync());
        Assert.Null(await Get<ICompanySettingsService>().GetAsync());
        await SaveCompanyAsync();
        Assert.True(await Get<ICompanySettingsService>().IsSetupCompleteAsync());
    }
}
