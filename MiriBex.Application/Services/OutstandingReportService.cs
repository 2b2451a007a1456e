/*
 * Builds two as-of-date outstanding-balance reports from the same repository rows: a per-customer
 * rollup and a per-invoice aging list. Both public methods first reject an unset as-of date, then
 * fetch invoice rows that already carry paid and outstanding amounts as of that date, and shape
 * them in memory with LINQ. The aging path classifies each invoice by how many days past its due
 * date it is on the as-of date.
 */
using MiriBex.Application.DTOs.Reports;
using MiriBex.Application.Interfaces;

namespace MiriBex.Application.Services;

public class OutstandingReportService : IOutstandingReportService
{
    private readonly IReportRepository _repository;

    public OutstandingReportService(IReportRepository repository)
    {
        _repository = repository;
    }

    public async Task<List<CustomerOutstandingReportRow>> GetCustomerOutstandingAsync(
        DateTime asOfDate,
        int? customerId,
        CancellationToken cancellationToken = default)
    {
        ValidateAsOfDate(asOfDate);

        // This method only sums the per-invoice figures and applies no outstanding filter of its
        // own, so a customer whose invoices net to zero still gets a row.
        var rows = await _repository.GetOutstandingAsOfAsync(asOfDate, customerId, cancellationToken);

        return rows
            .GroupBy(r => new { r.CustomerId, r.CustomerName, r.CustomerIsInactive })
            .Select(g => new CustomerOutstandingReportRow
            {
                CustomerId = g.Key.CustomerId,
                CustomerName = g.Key.CustomerName,
                CustomerIsInactive = g.Key.CustomerIsInactive,
                TotalInvoiced = g.Sum(r => r.TotalAmount),
                TotalPaid = g.Sum(r => r.PaidAsOf),
                Outstanding = g.Sum(r => r.OutstandingAsOf)
            })
            .OrderByDescending(r => r.Outstanding)
            .ToList();
    }

    public async Task<List<AgingReportRow>> GetOutstandingAgingAsync(
        DateTime asOfDate,
        int? customerId,
        CancellationToken cancellationToken = default)
    {
        ValidateAsOfDate(asOfDate);

        var rows = await _repository.GetOutstandingAsOfAsync(asOfDate, customerId, cancellationToken);

        // Settled invoices are dropped here, so only balances above zero are aged.
        return rows
            .Where(r => r.OutstandingAsOf > 0m)
            .Select(r =>
            {
                // Whole days between the two dates with times stripped; negative when the due date
                // is still ahead of the as-of date.
                var daysOverdue = (asOfDate.Date - r.DueDate.Date).Days;
                // DaysOverdue is clamped to zero for display while Bucket gets the raw value; a
                // due date 45 days before the as-of date yields 45 and Days31To60.
                return new AgingReportRow
                {
                    InvoiceId = r.InvoiceId,
                    InvoiceNumber = r.InvoiceNumber,
                    CustomerId = r.CustomerId,
                    CustomerName = r.CustomerName,
                    InvoiceDate = r.InvoiceDate,
                    DueDate = r.DueDate,
                    TotalAmount = r.TotalAmount,
                    OutstandingAsOf = r.OutstandingAsOf,
                    DaysOverdue = Math.Max(0, daysOverdue),
                    Bucket = Bucket(daysOverdue)
                };
            })
            .OrderByDescending(r => r.DaysOverdue)
            .ToList();
    }

    private static AgingBucket Bucket(int daysOverdue)
    {
        // Each limit is an inclusive upper bound: 30 is Days1To30, 31 is Days31To60, 91 and above
        // is Over90Days, and zero or negative is Current.
        if (daysOverdue <= 0) return AgingBucket.Current;
        if (daysOverdue <= 30) return AgingBucket.Days1To30;
        if (daysOverdue <= 60) return AgingBucket.Days31To60;
        if (daysOverdue <= 90) return AgingBucket.Days61To90;
        return AgingBucket.Over90Days;
    }

    private static void ValidateAsOfDate(DateTime asOfDate)
    {
        // default(DateTime) is DateTime.MinValue, treated here as a missing date.
        if (asOfDate == default)
        {
            throw new ValidationException("As Of Date is required.");
        }
    }
}
