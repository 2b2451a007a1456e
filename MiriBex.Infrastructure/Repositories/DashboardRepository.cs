/*
 * Computes dashboard totals for issued invoices, optionally limited to an invoice-date range. Only
 * four columns are loaded. Each invoice is then classified in memory by PaymentStatusCalculator
 * against today's date. The sums come from the loaded amounts, and the counts come from those
 * statuses.
 */
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Application.Services;
using MiriBex.Domain.Entities;
using MiriBex.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;

namespace MiriBex.Infrastructure.Repositories;

/// <summary>Dashboard figures over the issued invoices dated in the period.</summary>
public class DashboardRepository : IDashboardRepository
{
    private readonly MiriBexDbContext _context;

    public DashboardRepository(MiriBexDbContext context)
    {
        _context = context;
    }

    public async Task<DashboardSummaryDto> GetFinancialSummaryAsync(DateTime? fromDate, DateTime? toDate, CancellationToken cancellationToken = default)
    {
        var query = _context.Invoices.AsNoTracking().Where(i => i.Status == InvoiceStatus.Issued);
        if (fromDate.HasValue)
        {
            // Only the date part of each bound is used, and both bounds are inclusive.
            query = query.Where(i => i.InvoiceDate >= fromDate.Value.Date);
        }

        if (toDate.HasValue)
        {
            query = query.Where(i => i.InvoiceDate <= toDate.Value.Date);
        }

        var invoices = await query
            .Select(i => new { i.TotalAmount, i.PaidAmount, i.BalanceAmount, i.DueDate })
            .ToListAsync(cancellationToken);

        // Today is the local date of the running machine, read once so every invoice is judged
        // against the same day.
        var today = DateTime.Today;
        // Pairing each row with its status lets the overdue sum and the four counts filter one
        // list instead of recomputing statuses.
        var statuses = invoices
            .Select(i => (Invoice: i, Status: PaymentStatusCalculator.Determine(i.TotalAmount, i.PaidAmount, i.DueDate, today)))
            .ToList();

        // With no matching invoices, every sum and count is zero. TotalOutstanding adds the stored
        // balances of all invoices in range, while OverdueAmount adds only the balances of those
        // classed Overdue.
        return new DashboardSummaryDto
        {
            TotalInvoiced = invoices.Sum(i => i.TotalAmount),
            TotalPaid = invoices.Sum(i => i.PaidAmount),
            TotalOutstanding = invoices.Sum(i => i.BalanceAmount),
            OverdueAmount = statuses.Where(s => s.Status == PaymentStatusView.Overdue).Sum(s => s.Invoice.BalanceAmount),
            PaidInvoiceCount = statuses.Count(s => s.Status == PaymentStatusView.Paid),
            PartiallyPaidInvoiceCount = statuses.Count(s => s.Status == PaymentStatusView.PartiallyPaid),
            UnpaidInvoiceCount = statuses.Count(s => s.Status == PaymentStatusView.Unpaid),
            OverdueInvoiceCount = statuses.Count(s => s.Status == PaymentStatusView.Overdue),
        };
    }
}
