/*
 * Drives the report screen's view model against a database that holds one voided and one issued
 * invoice. The invoice summary filtered to Void must return only the voided invoice. The screen
 * must also ask for the void-invoice column set, and every column in that set must name a property
 * of the returned row.
 */
using MiriBex.Application.DTOs.Reports;
using MiriBex.Application.Interfaces;
using MiriBex.Desktop.ViewModels;
using MiriBex.Tests.Infrastructure;

namespace MiriBex.Tests.Desktop;

/// <summary>The report screen's view model (linked from the WPF part) over the real services.</summary>
public class ReportsScreenTests : DatabaseTest
{
    [Fact]
    public Task Invoice_summary_filtered_to_void_shows_the_void_invoices_under_the_void_columns() => Task.Run(async () =>
    {
        await SaveCompanyAsync();
        var customer = await AddCustomerAsync("Asha");
        var voided = await CreateInvoiceAsync(customer.Id, DateTime.Today, DateTime.Today, false, ("Work", 1, 500m));
        await CreateInvoiceAsync(customer.Id, DateTime.Today, DateTime.Today, false, ("Support", 1, 80m));
        await Get<IInvoiceService>().VoidAsync(voided.Id);
        var reports = new ReportsViewModel(Get<IInvoiceReportService>(), Get<ISalesReportService>(), Get<IPaymentReportService>(),
            Get<IOutstandingReportService>(), Get<ICustomerService>(), Get<ICompanySettingsService>(),
            Get<IReportDocumentRenderer>(), new ScriptedDialogs());
        var shownColumns = new List<ReportType>();
        // List.Add serves as the handler, so every report type the screen asks columns for is
        // recorded in order, and the last one is the set in use.
        reports.ColumnsNeeded += shownColumns.Add;

        reports.SelectedReportType = ReportType.InvoiceSummary;
        reports.SelectedStatusFilter = InvoiceReportStatusFilter.Void;
        reports.GenerateCommand.Execute(null);
        // Polls every 50 ms, at most 200 times (about 10 seconds), until the command is idle and
        // has rows; after the limit the assertions below run anyway and fail.
        for (var i = 0; i < 200 && (reports.IsBusy || reports.Rows.Count == 0); i++)
        {
            await Task.Delay(50);
        }

        var row = Assert.Single(reports.Rows);
        Assert.Equal(ReportType.VoidInvoices, shownColumns.Last());
        // Each column's PropertyName is looked up by reflection on the row's runtime type, so a
        // column set that names a missing property fails here.
        Assert.All(ReportColumns.For(shownColumns.Last()), column => Assert.NotNull(row.GetType().GetProperty(column.PropertyName)));
        Assert.Equal(voided.InvoiceNumber, ((VoidInvoiceReportDisplayRow)row).InvoiceNumber);
    });
}
