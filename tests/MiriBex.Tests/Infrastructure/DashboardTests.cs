/*
 * Checks the dashboard summary over four issued invoices, one draft and one void, for all time and
 * for the current month. Fully, partly and un-paid invoices are counted separately. An invoice
 * past its due date is counted as overdue. Drafts and voids add nothing to any total. The monthly
 * figures are selected by invoice date, so the old overdue invoice and its payment drop out
 * together.
 */
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;

namespace MiriBex.Tests.Infrastructure;

public class DashboardTests : DatabaseTest
{
    [Fact]
    public async Task Summary_counts_issued_invoices_by_payment_state_and_leaves_out_drafts_and_voids()
    {
        await SaveCompanyAsync();
        var customer = await AddCustomerAsync("Asha");
        var today = DateTime.Today;
        var paid = await CreateInvoiceAsync(customer.Id, today, today.AddDays(10), false, ("Design", 1, 1000m));
        var partlyPaid = await CreateInvoiceAsync(customer.Id, today, today.AddDays(10), false, ("Print", 1, 500m));
        await CreateInvoiceAsync(customer.Id, today, today.AddDays(10), false, ("Paper", 3, 100m));
        var overdue = await CreateInvoiceAsync(customer.Id, today.AddMonths(-2), today.AddMonths(-2).AddDays(7), false, ("Ink", 1, 200m));
        await CreateInvoiceAsync(customer.Id, today, today.AddDays(10), true, ("Draft", 1, 7000m));
        var voided = await CreateInvoiceAsync(customer.Id, today, today.AddDays(10), false, ("Voided", 1, 9000m));
        await Get<IInvoiceService>().VoidAsync(voided.Id);
        var payments = Get<IPaymentService>();
        // Pays 1000 of 1000, 200 of 500, and 50 of the overdue 200; the 300 invoice stays unpaid.
        foreach (var (invoice, amount) in new[] { (paid, 1000m), (partlyPaid, 200m), (overdue, 50m) })
        {
            await payments.AddAsync(invoice.Id, new PaymentDto { PaymentDate = today, Amount = amount, PaymentMethod = PaymentMethod.Cash });
        }

        var dashboard = Get<IDashboardService>();
        var allTime = await dashboard.GetSummaryAsync();
        // Invoiced 1000 + 500 + 300 + 200 = 2000, with the 7000 draft and 9000 void left out; paid
        // 1000 + 200 + 50 = 1250; outstanding 750; overdue 200 − 50 = 150.
        Assert.Equal((2000m, 1250m, 750m, 150m), (allTime.TotalInvoiced, allTime.TotalPaid, allTime.TotalOutstanding, allTime.OverdueAmount));
        // The overdue invoice has a payment yet counts only as overdue, so the four counts add up
        // to the four issued invoices.
        Assert.Equal((1, 1, 1, 1), (allTime.PaidInvoiceCount, allTime.PartiallyPaidInvoiceCount, allTime.UnpaidInvoiceCount, allTime.OverdueInvoiceCount));

        // "This month", as the dashboard asks for it: the overdue invoice is dated two months back.
        var monthStart = new DateTime(today.Year, today.Month, 1);
        // The range runs from the first to the last day of the current month.
        var thisMonth = await dashboard.GetSummaryAsync(monthStart, monthStart.AddMonths(1).AddDays(-1));
        // 2000 − 200 = 1800 and 1250 − 50 = 1200: the 50 paid today on the old invoice drops out
        // along with it, leaving 600 outstanding and nothing overdue.
        Assert.Equal((1800m, 1200m, 600m, 0m), (thisMonth.TotalInvoiced, thisMonth.TotalPaid, thisMonth.TotalOutstanding, thisMonth.OverdueAmount));
        Assert.Equal((1, 1, 1, 0), (thisMonth.PaidInvoiceCount, thisMonth.PartiallyPaidInvoiceCount, thisMonth.UnpaidInvoiceCount, thisMonth.OverdueInvoiceCount));
    }
}
