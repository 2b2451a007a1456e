using MiriBex.Application.DTOs;
using MiriBex.Domain.Entities;

namespace MiriBex.Application.Documents;

/// <summary>
/// A renderer-agnostic snapshot of an invoice ready to be drawn as a printable
/// or shareable document. It carries no rendering details, so the same model
/// can feed any renderer.
/// Numbers are formatted by the renderer; this model holds the raw figures.
/// </summary>
public sealed class InvoiceDocumentModel
{
    public string InvoiceNumber { get; init; } = string.Empty;
    public DateTime InvoiceDate { get; init; }
    public DateTime DueDate { get; init; }

    public string CurrencyCode { get; init; } = string.Empty;
    public string CurrencySymbol { get; init; } = string.Empty;

    public InvoiceDocumentCompany Company { get; init; } = new();
    public InvoiceDocumentCustomer Customer { get; init; } = new();

    public InvoiceStatus Status { get; init; }
    public IReadOnlyList<InvoiceDocumentItem> Items { get; init; } = Array.Empty<InvoiceDocumentItem>();

    public decimal Subtotal { get; init; }
    public decimal DiscountAmount { get; init; }
    public decimal TaxAmount { get; init; }
    public decimal TotalAmount { get; init; }

    public InvoiceDocumentPaymentSummary PaymentSummary { get; init; } = new();

    public string Notes { get; init; } = string.Empty;
    public string TermsAndConditions { get; init; } = string.Empty;

    /// <summary>Footer text. Empty when none is configured.</summary>
    public string Footer { get; init; } = string.Empty;
}

public sealed class InvoiceDocumentPaymentSummary
{
    public decimal PaidAmount { get; init; }
    public decimal OutstandingAmount { get; init; }
    public PaymentStatusView PaymentStatus { get; init; }
}
