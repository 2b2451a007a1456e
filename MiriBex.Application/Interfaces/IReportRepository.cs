/*
 * Declares the queries behind the reports: issued and void invoice rows, sales summary, sales by
 * customer and by product, payment rows and method summary, and outstanding invoices as of a date.
 */
using MiriBex.Application.DTOs.Reports;
using MiriBex.Domain.Entities;

namespace MiriBex.Application.Interfaces;

public interface IReportRepository
{
    /// <summary>
    /// Date bounds are nullable throughout, and customer or product ids are nullable filters, so
    /// callers may omit them.
    /// </summary>
    Task<List<InvoiceReportRow>> GetIssuedInvoiceRowsAsync(DateTime? fromDate, DateTime? toDate, int? customerId, CancellationToken cancellationToken = default);
    Task<List<VoidInvoiceReportRow>> GetVoidInvoiceRowsAsync(DateTime? fromDate, DateTime? toDate, int? customerId, CancellationToken cancellationToken = default);
    Task<SalesSummaryReport> GetSalesSummaryAsync(DateTime? fromDate, DateTime? toDate, CancellationToken cancellationToken = default);
    Task<List<CustomerSalesReportRow>> GetSalesByCustomerAsync(DateTime? fromDate, DateTime? toDate, int? customerId, CancellationToken cancellationToken = default);
    Task<List<ProductSalesReportRow>> GetSalesByProductAsync(DateTime? fromDate, DateTime? toDate, int? productId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike IPaymentReportService, includeVoidInvoicePayments has no default here and must be
    /// passed explicitly.
    /// </summary>
    Task<List<PaymentReportRow>> GetPaymentRowsAsync(DateTime? fromDate, DateTime? toDate, int? customerId, PaymentMethod? method, bool includeVoidInvoicePayments, CancellationToken cancellationToken = default);
    Task<List<PaymentMethodSummaryRow>> GetPaymentMethodSummaryAsync(DateTime? fromDate, DateTime? toDate, CancellationToken cancellationToken = default);
    Task<List<InvoiceOutstandingAsOfRow>> GetOutstandingAsOfAsync(DateTime asOfDate, int? customerId, CancellationToken cancellationToken = default);
}
