/*
 * Checks that the company profile is written once and then edited in place. The first save trims
 * the business name and upper-cases the currency code. Two load-edit-save rounds keep the same id
 * and every edited field. Fields that were not touched, such as Country and NextInvoiceNumber,
 * survive, and the table still holds a single row.
 */
using Microsoft.EntityFrameworkCore;
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Infrastructure.Data;

namespace MiriBex.Tests.Infrastructure;

public class CompanySettingsTests : DatabaseTest
{
    [Fact]
    public async Task First_run_profile_comes_back_and_later_edits_keep_the_one_profile()
    {
        var settings = Get<ICompanySettingsService>();
        var first = await settings.SaveAsync(new CompanySettingsDto
        {
            BusinessName = " Test Traders ",
            Country = "India",
            CurrencyCode = "inr",
            CurrencySymbol = "₹",
            TaxLabel = "GST",
            InvoicePrefix = "INV-",
            NextInvoiceNumber = 1,
        });

        // The settings screen loads the profile, edits it and saves it, twice in a row.
        var loaded = (await settings.GetAsync())!;
        // " Test Traders " and "inr" come back as "Test Traders" and "INR".
        Assert.Equal(("Test Traders", "INR", "GST"), (loaded.BusinessName, loaded.CurrencyCode, loaded.TaxLabel));
        loaded.BusinessName = "Test Traders LLP";
        loaded.City = "Pune";
        loaded.InvoicePrefix = "TT/";
        loaded.DefaultDueDays = 15;
        var saved = await settings.SaveAsync(loaded);
        // Edits the DTO returned by SaveAsync rather than a reload; this save must also update the
        // same row.
        saved.Email = "billing@test.example";
        await settings.SaveAsync(saved);

        var edited = (await settings.GetAsync())!;
        Assert.Equal(first.Id, edited.Id);
        Assert.Equal(("Test Traders LLP", "Pune", "TT/", 15, "billing@test.example", "India", 1),
            (edited.BusinessName, edited.City, edited.InvoicePrefix, edited.DefaultDueDays, edited.Email, edited.Country, edited.NextInvoiceNumber));
        // Counts rows through the DbContext directly, proving no save inserted a second profile.
        Assert.Equal(1, await Get<MiriBexDbContext>().CompanySettings.CountAsync());
    }
}
