/*
 * Read-only reporting queries over invoices, invoice items and payments. Each public method starts
 * an EF Core query with AsNoTracking and narrows it by invoice status and the optional filters. It
 * then either projects finished rows in the database, or pulls a slim projection into memory to
 * group and sum there. The invoice-based reports share FilterByDateAndCustomer, while the item and
 * payment reports apply the same inclusive, midnight-truncated date bounds inline. Nothing is
 * added, changed or saved through the context.
 */
using MiriBex.Application.DTOs.Reports;
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;
using MiriBex.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;

namespace MiriBex.Infrastructure.Repositories;

public class ReportRepository : IReportRepository
{
    /// <summary>
    /// Used only to build queries; tracking is switched off on every one, so returned data is
    /// detached from the context.
    /// </summary>
    private readonly MiriBexDbContext _context;
    /// <summary>
    /// Used only by the product report, to round each line's quantity times unit price.
    /// </summary>
    private readonly IInvoiceCalculationService _calculationService;

    public ReportRepository(
        MiriBexDbContext context,
        IInvoiceCalculationService calculationService)
    {
        _context = context;
        _calculationService = calculationService;
    }

    /// <summary>
    /// Lists issued invoices with their paid and outstanding amounts, newest first; the outstanding
    /// figure is the stored BalanceAmount, not recomputed here.
    /// </summary>
    public async Task<List<InvoiceReportRow>> GetIssuedInvoiceRowsAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int? customerId,
        CancellationToken cancellationToken = default)
    {
        var query = _context.Invoices
            .AsNoTracking()
            .Where(i => i.Status == InvoiceStatus.Issued);

        query = FilterByDateAndCustomer(query, fromDate, toDate, customerId);

        // Sorting on Id after InvoiceDate keeps the order stable when several invoices share a
        // date. If no customer is linked, CustomerName comes back as an empty string rather than
        // null.
        return await query
            .OrderByDescending(i => i.InvoiceDate)
            .ThenByDescending(i => i.Id)
            .Select(i => new InvoiceReportRow
            {
                InvoiceId = i.Id,
                InvoiceNumber = i.InvoiceNumber,
                InvoiceDate = i.InvoiceDate,
                DueDate = i.DueDate,
                CustomerId = i.CustomerId,
                CustomerName = i.Customer != null ? i.Customer.Name : string.Empty,
                TotalAmount = i.TotalAmount,
                PaidAmount = i.PaidAmount,
                OutstandingAmount = i.BalanceAmount
            })
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Same filters and ordering as the issued list, but only for void invoices. It reports their
    /// totals as they were stored and uses UpdatedAt as the last-change time.
    /// </summary>
    public async Task<List<VoidInvoiceReportRow>> GetVoidInvoiceRowsAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int? customerId,
        CancellationToken cancellationToken = default)
    {
        var query = _context.Invoices
            .AsNoTracking()
            .Where(i => i.Status == InvoiceStatus.Void);

        query = FilterByDateAndCustomer(query, fromDate, toDate, customerId);

        return await query
            .OrderByDescending(i => i.InvoiceDate)
            .ThenByDescending(i => i.Id)
            .Select(i => new VoidInvoiceReportRow
            {
                InvoiceId = i.Id,
                InvoiceNumber = i.InvoiceNumber,
                InvoiceDate = i.InvoiceDate,
                CustomerId = i.CustomerId,
                CustomerName = i.Customer != null ? i.Customer.Name : string.Empty,
                OriginalInvoiceTotal = i.TotalAmount,
                OriginalPaidAmount = i.PaidAmount,
                LastModifiedAt = i.UpdatedAt
            })
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Totals across all issued invoices in the date range; the customer filter is passed as null,
    /// so every customer is included.
    /// </summary>
    public async Task<SalesSummaryReport> GetSalesSummaryAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken = default)
    {
        var query = _context.Invoices
            .AsNoTracking()
            .Where(i => i.Status == InvoiceStatus.Issued);

        query = FilterByDateAndCustomer(query, fromDate, toDate, null);

        // Only the six money columns are fetched, and the sums run in memory. With no matching
        // invoices, every sum is 0 and InvoiceCount is 0.
        var rows = await query
            .Select(i => new
            {
                i.Subtotal,
                i.DiscountAmount,
                i.TaxAmount,
                i.TotalAmount,
                i.PaidAmount,
                i.BalanceAmount
            })
            .ToListAsync(cancellationToken);

        var totalSubtotal = rows.Sum(r => r.Subtotal);
        var totalDiscount = rows.Sum(r => r.DiscountAmount);

        // TaxableAmount is derived, not stored: a subtotal of 1000 with 150 of discounts gives
        // 850.
        return new SalesSummaryReport
        {
            FromDate = fromDate,
            ToDate = toDate,
            InvoiceCount = rows.Count,
            GrossSales = totalSubtotal,
            Discounts = totalDiscount,
            TaxableAmount = totalSubtotal - totalDiscount,
            Tax = rows.Sum(r => r.TaxAmount),
            NetInvoiceValue = rows.Sum(r => r.TotalAmount),
            PaymentsReceived = rows.Sum(r => r.PaidAmount),
            Outstanding = rows.Sum(r => r.BalanceAmount)
        };
    }

    /// <summary>
    /// Per-customer totals for issued invoices, largest net invoice value first.
    /// </summary>
    public async Task<List<CustomerSalesReportRow>> GetSalesByCustomerAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int? customerId,
        CancellationToken cancellationToken = default)
    {
        var query = _context.Invoices
            .AsNoTracking()
            .Where(i => i.Status == InvoiceStatus.Issued);

        query = FilterByDateAndCustomer(query, fromDate, toDate, customerId);

        // CustomerIsInactive is true only when a customer is linked and not active; a missing
        // customer yields false and an empty name.
        var invoices = await query
            .Select(i => new
            {
                i.CustomerId,
                CustomerName = i.Customer != null ? i.Customer.Name : string.Empty,
                CustomerIsInactive = i.Customer != null && !i.Customer.IsActive,
                i.Subtotal,
                i.DiscountAmount,
                i.TaxAmount,
                i.TotalAmount,
                i.PaidAmount,
                i.BalanceAmount
            })
            .ToListAsync(cancellationToken);

        // The group key holds the id, name and inactive flag together, so one customer id forms
        // one row as long as those three values agree on all its invoices.
        return invoices
            .GroupBy(r => new { r.CustomerId, r.CustomerName, r.CustomerIsInactive })
            .Select(g => new CustomerSalesReportRow
            {
                CustomerId = g.Key.CustomerId,
                CustomerName = g.Key.CustomerName,
                CustomerIsInactive = g.Key.CustomerIsInactive,
                InvoiceCount = g.Count(),
                GrossSales = g.Sum(r => r.Subtotal),
                Discounts = g.Sum(r => r.DiscountAmount),
                Tax = g.Sum(r => r.TaxAmount),
                NetInvoiceValue = g.Sum(r => r.TotalAmount),
                PaymentsReceived = g.Sum(r => r.PaidAmount),
                Outstanding = g.Sum(r => r.BalanceAmount)
            })
            .OrderByDescending(r => r.NetInvoiceValue)
            .ToList();
    }

    /// <summary>
    /// Per-line totals for items on issued invoices, with the date range taken from the parent
    /// invoice's date.
    /// </summary>
    public async Task<List<ProductSalesReportRow>> GetSalesByProductAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int? productId,
        CancellationToken cancellationToken = default)
    {
        var query = _context.InvoiceItems
            .AsNoTracking()
            .Where(ii => ii.Invoice != null && ii.Invoice.Status == InvoiceStatus.Issued);

        if (fromDate.HasValue)
        {
            query = query.Where(ii => ii.Invoice!.InvoiceDate >= fromDate.Value.Date);
        }

        if (toDate.HasValue)
        {
            query = query.Where(ii => ii.Invoice!.InvoiceDate <= toDate.Value.Date);
        }

        // The product filter limits which lines are read, but rows are grouped by Description.
        // Lines with matching descriptions merge into one row, and differing descriptions split a
        // product into several rows.
        if (productId.HasValue)
        {
            query = query.Where(ii => ii.ProductId == productId.Value);
        }

        var items = await query
            .Select(ii => new
            {
                ii.Description,
                ii.Quantity,
                ii.UnitPrice,
                ii.DiscountAmount,
                ii.TaxAmount,
                ii.LineTotal
            })
            .ToListAsync(cancellationToken);

        return items
            .GroupBy(r => r.Description)
            .Select(g => new ProductSalesReportRow
            {
                Description = g.Key,
                Quantity = g.Sum(r => r.Quantity),
                GrossAmount = g.Sum(r => _calculationService.RoundMoney(r.Quantity * r.UnitPrice)),
                Discount = g.Sum(r => r.DiscountAmount),
                Tax = g.Sum(r => r.TaxAmount),
                NetAmount = g.Sum(r => r.LineTotal)
            })
            .OrderByDescending(r => r.NetAmount)
            .ToList();
    }

    /// <summary>
    /// Payment rows filtered on the payment's own date, not the invoice date, newest first with Id
    /// as the tie-break.
    /// </summary>
    public async Task<List<PaymentReportRow>> GetPaymentRowsAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int? customerId,
        PaymentMethod? method,
        bool includeVoidInvoicePayments,
        CancellationToken cancellationToken = default)
    {
        // Payments with no linked invoice are dropped, so the Invoice! dereferences further down
        // are covered by this filter.
        var query = _context.Payments
            .AsNoTracking()
            .Where(p => p.Invoice != null);

        if (fromDate.HasValue)
        {
            query = query.Where(p => p.PaymentDate >= fromDate.Value.Date);
        }

        if (toDate.HasValue)
        {
            query = query.Where(p => p.PaymentDate <= toDate.Value.Date);
        }

        if (customerId.HasValue)
        {
            query = query.Where(p => p.Invoice!.CustomerId == customerId.Value);
        }

        if (method.HasValue)
        {
            query = query.Where(p => p.PaymentMethod == method.Value);
        }

        // When excluded, only void invoices are removed, and payments on invoices of every other
        // status remain. BelongsToVoidInvoice lets callers mark the void ones when they are
        // included.
        if (!includeVoidInvoicePayments)
        {
            query = query.Where(p => p.Invoice!.Status != InvoiceStatus.Void);
        }

        return await query
            .OrderByDescending(p => p.PaymentDate)
            .ThenByDescending(p => p.Id)
            .Select(p => new PaymentReportRow
            {
                PaymentId = p.Id,
                PaymentDate = p.PaymentDate,
                InvoiceId = p.InvoiceId,
                InvoiceNumber = p.Invoice!.InvoiceNumber,
                CustomerId = p.Invoice.CustomerId,
                CustomerName = p.Invoice.Customer != null ? p.Invoice.Customer.Name : string.Empty,
                Amount = p.Amount,
                PaymentMethod = p.PaymentMethod,
                Reference = p.Reference,
                BelongsToVoidInvoice = p.Invoice.Status == InvoiceStatus.Void
            })
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Sums payments per method, counting only payments whose invoice is issued; payments on void
    /// or other statuses are left out.
    /// </summary>
    public async Task<List<PaymentMethodSummaryRow>> GetPaymentMethodSummaryAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken = default)
    {
        var query = _context.Payments
            .AsNoTracking()
            .Where(p => p.Invoice != null && p.Invoice.Status == InvoiceStatus.Issued);

        if (fromDate.HasValue)
        {
            query = query.Where(p => p.PaymentDate >= fromDate.Value.Date);
        }

        if (toDate.HasValue)
        {
            query = query.Where(p => p.PaymentDate <= toDate.Value.Date);
        }

        // The grouping runs in memory over method and amount pairs, and the groups are ordered by
        // total amount, largest first.
        var payments = await query
            .Select(p => new { p.PaymentMethod, p.Amount })
            .ToListAsync(cancellationToken);

        return payments
            .GroupBy(p => p.PaymentMethod)
            .Select(g => new PaymentMethodSummaryRow
            {
                PaymentMethod = g.Key,
                Amount = g.Sum(r => r.Amount),
                PaymentCount = g.Count()
            })
            .OrderByDescending(r => r.Amount)
            .ToList();
    }

    /// <summary>
    /// Rebuilds how much had been paid on each issued invoice by a cut-off date, from payment
    /// records rather than from the stored PaidAmount.
    /// </summary>
    public async Task<List<InvoiceOutstandingAsOfRow>> GetOutstandingAsOfAsync(
        DateTime asOfDate,
        int? customerId,
        CancellationToken cancellationToken = default)
    {
        var query = _context.Invoices
            .AsNoTracking()
            .Where(i => i.Status == InvoiceStatus.Issued && i.InvoiceDate <= asOfDate.Date);

        if (customerId.HasValue)
        {
            query = query.Where(i => i.CustomerId == customerId.Value);
        }

        var invoices = await query
            .Select(i => new
            {
                i.Id,
                i.InvoiceNumber,
                i.CustomerId,
                CustomerName = i.Customer != null ? i.Customer.Name : string.Empty,
                CustomerIsInactive = i.Customer != null && !i.Customer.IsActive,
                i.InvoiceDate,
                i.DueDate,
                i.TotalAmount
            })
            .ToListAsync(cancellationToken);

        // This query reads payments up to the cut-off for every invoice, not just the ones loaded
        // above. Payments for invoices outside that list are summed but never looked up.
        var paymentTotals = await _context.Payments
            .AsNoTracking()
            .Where(p => p.PaymentDate <= asOfDate.Date)
            .Select(p => new { p.InvoiceId, p.Amount })
            .ToListAsync(cancellationToken);

        // Grouping by InvoiceId before ToDictionary guarantees unique keys, so several payments on
        // one invoice add up to a single entry.
        var paidLookup = paymentTotals
            .GroupBy(p => p.InvoiceId)
            .ToDictionary(g => g.Key, g => g.Sum(p => p.Amount));

        // For example, a 500 invoice with payments of 200 and 100 before the cut-off and 150 after
        // gets PaidAsOf 300. An invoice with no payments by then gets 0.
        return invoices
            .Select(i => new InvoiceOutstandingAsOfRow
            {
                InvoiceId = i.Id,
                InvoiceNumber = i.InvoiceNumber,
                CustomerId = i.CustomerId,
                CustomerName = i.CustomerName,
                CustomerIsInactive = i.CustomerIsInactive,
                InvoiceDate = i.InvoiceDate,
                DueDate = i.DueDate,
                TotalAmount = i.TotalAmount,
                PaidAsOf = paidLookup.TryGetValue(i.Id, out var paid) ? paid : 0m
            })
            .ToList();
    }

    /// <summary>
    /// Shared filter for the invoice-based reports. Each bound is optional and applied only when it
    /// has a value, and a null customerId leaves all customers in.
    /// </summary>
    private static IQueryable<Invoice> FilterByDateAndCustomer(
        IQueryable<Invoice> query,
        DateTime? fromDate,
        DateTime? toDate,
        int? customerId)
    {
        if (fromDate.HasValue)
        {
            // The lower bound is inclusive and uses only the date part of fromDate, so its time of
            // day is ignored.
            query = query.Where(i => i.InvoiceDate >= fromDate.Value.Date);
        }

        if (toDate.HasValue)
        {
            // The upper bound also drops the time of day, so an InvoiceDate carrying a time later
            // than midnight on toDate falls outside the range.
            query = query.Where(i => i.InvoiceDate <= toDate.Value.Date);
        }

        if (customerId.HasValue)
        {
            query = query.Where(i => i.CustomerId == customerId.Value);
        }

        return query;
    }
}
