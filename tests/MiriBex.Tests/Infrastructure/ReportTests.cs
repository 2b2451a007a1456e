/*
 * Checks the invoice, sales, payment and outstanding report services over a known set of invoices
 * and payments. Most tests call SeedAsync, then compare report rows with figures that follow from
 * that seed. Drafts, voided invoices and invoices dated before the sixty-day range must stay out
 * of sales and issued-invoice totals, and payments on the void invoice appear only when asked for.
 * The outstanding test builds its own dated invoices to check as-of cut-offs and aging buckets,
 * and the last test checks that a reversed date range is refused.
 */
using MiriBex.Application;
using MiriBex.Application.DTOs;
using MiriBex.Application.DTOs.Reports;
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;

namespace MiriBex.Tests.Infrastructure;

/// <summary>The report services called as the Reports screen calls them, over invoices and payments saved through the services.</summary>
public class ReportTests : DatabaseTest
{
    /// <summary>
    /// Set once when the class is first used, so every date in the seed and in the queries is
    /// measured from the same day, with From sixty days back.
    /// </summary>
    private static readonly DateTime Today = DateTime.Today;
    private static readonly DateTime From = Today.AddDays(-60);

    private int _alpha;
    private int _beta;
    /// <summary>
    /// Set by SeedAsync; any test reading them must call it first.
    /// </summary>
    private InvoiceDto _paid = null!, _partial = null!, _unpaid = null!, _overdue = null!, _void = null!;

    /// <summary>
    /// Alpha: paid 100, partially paid 200 (50 paid), a draft and an issued invoice dated before the range.
    /// Beta: unpaid 300, overdue 400 (100 paid), and a 500 invoice paid 200 then voided.
    /// </summary>
    private async Task SeedAsync()
    {
        await SaveCompanyAsync();
        _alpha = (await AddCustomerAsync("Alpha")).Id;
        _beta = (await AddCustomerAsync("Beta")).Id;

        // Each invoice total is quantity × price summed over its lines: 2 × 50 = 100 here, 50 +
        // 150 = 200 for the partial one, then 2 × 150 = 300, 4 × 100 = 400 and 10 × 50 = 500.
        _paid = await CreateInvoiceAsync(_alpha, Today.AddDays(-10), Today.AddDays(20), false, ("Widget", 2, 50));
        _partial = await CreateInvoiceAsync(_alpha, Today.AddDays(-5), Today.AddDays(10), false, ("Widget", 1, 50), ("Service", 1, 150));
        _unpaid = await CreateInvoiceAsync(_beta, Today.AddDays(-3), Today.AddDays(5), false, ("Service", 2, 150));
        _overdue = await CreateInvoiceAsync(_beta, Today.AddDays(-40), Today.AddDays(-10), false, ("Gadget", 4, 100));
        _void = await CreateInvoiceAsync(_beta, Today.AddDays(-2), Today.AddDays(10), false, ("Widget", 10, 50));
        // The draft (12 × 50 = 600) and the invoice dated 100 days back (70) are the invoices the
        // reports must leave out.
        await CreateInvoiceAsync(_alpha, Today.AddDays(-1), Today.AddDays(10), true, ("Widget", 12, 50));
        await CreateInvoiceAsync(_alpha, Today.AddDays(-100), Today.AddDays(-90), false, ("Old", 1, 70));

        await PayAsync(_paid.Id, Today.AddDays(-9), 100, PaymentMethod.Cash);
        await PayAsync(_partial.Id, Today.AddDays(-4), 50, PaymentMethod.Upi);
        await PayAsync(_overdue.Id, Today.AddDays(-20), 100, PaymentMethod.Card);
        await PayAsync(_void.Id, Today.AddDays(-1), 200, PaymentMethod.Cash);
        // Voiding after the payment leaves a void invoice that still has 200 paid on it, which
        // both the void listing and the payment report show.
        await Get<IInvoiceService>().VoidAsync(_void.Id);
    }

    private Task<PaymentDto> PayAsync(int invoiceId, DateTime date, decimal amount, PaymentMethod method) =>
        Get<IPaymentService>().AddAsync(invoiceId, new PaymentDto { PaymentDate = date, Amount = amount, PaymentMethod = method });

    [Fact]
    public async Task Invoice_summary_filters_issued_invoices_by_payment_status_and_lists_void_ones_apart()
    {
        await SeedAsync();
        var service = Get<IInvoiceReportService>();

        async Task<string[]> Issued(InvoiceReportStatusFilter filter, int? customerId = null)
        {
            var (issued, voided) = await service.GetInvoiceSummaryAsync(From, Today, customerId, filter);
            Assert.Empty(voided);
            return issued.Select(r => r.InvoiceNumber).Order().ToArray();
        }

        // Draft, void and out-of-range invoices are all missing from the issued list, and the void
        // list stays empty for every issued filter.
        Assert.Equal(new[] { _paid, _partial, _unpaid, _overdue }.Select(i => i.InvoiceNumber).Order(), await Issued(InvoiceReportStatusFilter.AllIssued));
        Assert.Equal(new[] { _unpaid, _overdue }.Select(i => i.InvoiceNumber).Order(), await Issued(InvoiceReportStatusFilter.AllIssued, _beta));
        Assert.Equal([_paid.InvoiceNumber], await Issued(InvoiceReportStatusFilter.Paid));
        Assert.Equal([_partial.InvoiceNumber], await Issued(InvoiceReportStatusFilter.PartiallyPaid));
        Assert.Equal([_unpaid.InvoiceNumber], await Issued(InvoiceReportStatusFilter.Unpaid));
        // The overdue invoice has 100 of 400 paid yet is listed only under Overdue, not
        // PartiallyPaid, so each invoice falls under a single status.
        Assert.Equal([_overdue.InvoiceNumber], await Issued(InvoiceReportStatusFilter.Overdue));

        var (none, voids) = await service.GetInvoiceSummaryAsync(From, Today, null, InvoiceReportStatusFilter.Void);
        Assert.Empty(none);
        var row = Assert.Single(voids);
        // The void row keeps the total and paid amount the invoice had before voiding, 500 and
        // 200.
        Assert.Equal((_void.InvoiceNumber, 500m, 200m), (row.InvoiceNumber, row.OriginalInvoiceTotal, row.OriginalPaidAmount));
    }

    [Fact]
    public async Task Sales_reports_count_only_issued_invoices_inside_the_range()
    {
        await SeedAsync();
        var service = Get<ISalesReportService>();

        var summary = await service.GetSalesByDateAsync(From, Today);
        // Four issued invoices in range: 100 + 200 + 300 + 400 = 1000, payments 100 + 50 + 100 =
        // 250, outstanding 1000 − 250 = 750; the void invoice's 200 is not counted.
        Assert.Equal((4, 1000m, 250m, 750m), (summary.InvoiceCount, summary.NetInvoiceValue, summary.PaymentsReceived, summary.Outstanding));

        var byCustomer = await service.GetSalesByCustomerAsync(From, Today, null);
        // Beta is 300 + 400 = 700 with 100 paid, Alpha 100 + 200 = 300 with 150 paid; the expected
        // order puts the larger net value first.
        Assert.Equal(
            [("Beta", 2, 700m, 100m, 600m), ("Alpha", 2, 300m, 150m, 150m)],
            byCustomer.Select(r => (r.CustomerName, r.InvoiceCount, r.NetInvoiceValue, r.PaymentsReceived, r.Outstanding)));

        var byProduct = await service.GetSalesByProductAsync(From, Today, null);
        // Service is 1 + 2 units for 150 + 300 and Gadget 4 for 400. Widget has only 2 + 1 units
        // for 150 because the draft's 12 and the void invoice's 10 are excluded.
        Assert.Equal(
            [("Service", 3m, 450m), ("Gadget", 4m, 400m), ("Widget", 3m, 150m)],
            byProduct.Select(r => (r.Description, r.Quantity, r.NetAmount)));
    }

    [Fact]
    public async Task Payment_reports_leave_out_payments_of_void_invoices_unless_asked()
    {
        await SeedAsync();
        var service = Get<IPaymentReportService>();

        var payments = await service.GetPaymentReportAsync(From, Today, null, null, false);
        // Payments come newest first: four, nine and twenty days ago.
        Assert.Equal([_partial.InvoiceNumber, _paid.InvoiceNumber, _overdue.InvoiceNumber], payments.Select(p => p.InvoiceNumber));

        var withVoid = await service.GetPaymentReportAsync(From, Today, null, null, true);
        Assert.Equal(4, withVoid.Count);
        // Including void invoices adds just the 200 cash payment, flagged as belonging to a void
        // invoice.
        var voidPayment = Assert.Single(withVoid, p => p.BelongsToVoidInvoice);
        Assert.Equal((_void.InvoiceNumber, 200m), (voidPayment.InvoiceNumber, voidPayment.Amount));

        var cash = await service.GetPaymentReportAsync(From, Today, null, PaymentMethod.Cash, true);
        // The void invoice's one-day-old cash payment comes ahead of the nine-day-old one.
        Assert.Equal([_void.InvoiceNumber, _paid.InvoiceNumber], cash.Select(p => p.InvoiceNumber));
        Assert.Equal([_overdue.InvoiceNumber], (await service.GetPaymentReportAsync(From, Today, _beta, null, false)).Select(p => p.InvoiceNumber));

        var methods = await service.GetPaymentMethodSummaryAsync(From, Today);
        // Cash totals 100 because the void invoice's 200 is left out. The rows are sorted by
        // method name here, so their returned order is not part of the check.
        Assert.Equal(
            new[] { (PaymentMethod.Card, 100m, 1), (PaymentMethod.Cash, 100m, 1), (PaymentMethod.Upi, 50m, 1) },
            methods.Select(m => (m.PaymentMethod, m.Amount, m.PaymentCount)).OrderBy(m => m.PaymentMethod.ToString()));
    }

    [Fact]
    public async Task Outstanding_as_of_a_date_ignores_later_invoices_and_payments_and_ages_by_days_overdue()
    {
        await SaveCompanyAsync();
        var gamma = (await AddCustomerAsync("Gamma")).Id;
        var delta = (await AddCustomerAsync("Delta")).Id;
        // Counting from the as-of date, the due dates below give 0, 30, 31 and 91 days overdue for
        // the first four invoices.
        var asOf = new DateTime(2025, 6, 30);

        var current = await CreateInvoiceAsync(gamma, new DateTime(2025, 6, 1), new DateTime(2025, 6, 30), false, ("A", 1, 100));
        var days30 = await CreateInvoiceAsync(gamma, new DateTime(2025, 5, 1), new DateTime(2025, 5, 31), false, ("B", 1, 200));
        var days31 = await CreateInvoiceAsync(gamma, new DateTime(2025, 4, 30), new DateTime(2025, 5, 30), false, ("C", 1, 300));
        var days91 = await CreateInvoiceAsync(gamma, new DateTime(2025, 3, 1), new DateTime(2025, 3, 31), false, ("D", 1, 400));
        var settled = await CreateInvoiceAsync(gamma, new DateTime(2025, 6, 10), new DateTime(2025, 6, 20), false, ("F", 1, 50));
        // Dated after the as-of date, so it is left out of every as-of figure.
        await CreateInvoiceAsync(gamma, new DateTime(2025, 7, 1), new DateTime(2025, 7, 31), false, ("Later", 1, 500));
        await CreateInvoiceAsync(delta, new DateTime(2025, 6, 1), new DateTime(2025, 9, 1), false, ("E", 1, 80));

        await PayAsync(current.Id, new DateTime(2025, 6, 15), 40, PaymentMethod.Cash);
        // Paid after the as-of date, so only the earlier 40 counts and 60 stays outstanding on the
        // current invoice.
        await PayAsync(current.Id, new DateTime(2025, 7, 5), 60, PaymentMethod.Cash);
        await PayAsync(settled.Id, new DateTime(2025, 6, 20), 50, PaymentMethod.Cash);

        var service = Get<IOutstandingReportService>();
        var customers = await service.GetCustomerOutstandingAsync(asOf, null);
        // Gamma has 100 + 200 + 300 + 400 + 50 = 1050 invoiced and 40 + 50 = 90 paid, leaving 960.
        // Delta's 80 is outstanding though not yet due.
        Assert.Equal(
            [("Gamma", 1050m, 90m, 960m), ("Delta", 80m, 0m, 80m)],
            customers.Select(c => (c.CustomerName, c.TotalInvoiced, c.TotalPaid, c.Outstanding)));

        var aging = await service.GetOutstandingAgingAsync(asOf, gamma);
        // The fully paid invoice has nothing outstanding and is absent, and the rest come oldest
        // due date first. Due on the as-of date counts 0 days and is Current, 30 days is still
        // Days1To30, and 31 starts Days31To60.
        Assert.Equal(
            [
                (days91.InvoiceNumber, 400m, 91, AgingBucket.Over90Days),
                (days31.InvoiceNumber, 300m, 31, AgingBucket.Days31To60),
                (days30.InvoiceNumber, 200m, 30, AgingBucket.Days1To30),
                (current.InvoiceNumber, 60m, 0, AgingBucket.Current),
            ],
            aging.Select(r => (r.InvoiceNumber, r.OutstandingAsOf, r.DaysOverdue, r.Bucket)));
    }

    [Fact]
    public async Task A_from_date_later_than_the_to_date_is_refused()
    {
        // Nothing is saved in this test, so the refusal comes from the dates alone, with the
        // message checked word for word.
        var ex = await Assert.ThrowsAsync<ValidationException>(() => Get<ISalesReportService>().GetSalesByDateAsync(Today, Today.AddDays(-1)));
        Assert.Equal("From Date cannot be later than To Date.", ex.Message);
    }
}
