using MiriBex.Domain.Entities;

namespace MiriBex.Application.Calculation;

/// <summary>Calculated totals for an invoice.</summary>
public record InvoiceTotalsResult(
    decimal Subtotal,
    decimal DiscountAmount,
    decimal TaxAmount,
    decimal TotalAmount,
    decimal PaidAmount,
    decimal BalanceAmount,
    InvoicePaymentStatus PaymentStatus);
