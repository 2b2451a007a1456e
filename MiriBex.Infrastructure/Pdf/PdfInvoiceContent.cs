/*
 * Holds one invoice already reduced to display-ready text for PDF rendering: dates, money, contact
 * lines and tax lines arrive as finished strings, so whatever draws the page needs no formatting
 * or culture logic of its own. Every string defaults to empty and Items defaults to an empty
 * array, so a field that is never set renders as blank instead of being null.
 */
using MiriBex.Domain.Entities;

namespace MiriBex.Infrastructure.Pdf;

public sealed class PdfInvoiceContent
{
    public string InvoiceNumber { get; init; } = string.Empty;
    public string InvoiceDateDisplay { get; init; } = string.Empty;
    public string DueDateDisplay { get; init; } = string.Empty;
    public InvoiceStatus Status { get; init; }
    /// <summary>
    /// Derived from Status on every read, so it can never disagree with Status; it is true only for
    /// InvoiceStatus.Void.
    /// </summary>
    public bool IsVoid => Status == InvoiceStatus.Void;

    public string CompanyName { get; init; } = string.Empty;
    public string CompanyAddress { get; init; } = string.Empty;
    public string CompanyContactLine { get; init; } = string.Empty;
    public string CompanyWebsite { get; init; } = string.Empty;
    public string CompanyTaxLine { get; init; } = string.Empty;
    /// <summary>
    /// The only nullable field; the builder turns a blank logo path into null, so null, not an
    /// empty string, marks "no logo".
    /// </summary>
    public string? CompanyLogoPath { get; init; }

    public string CustomerName { get; init; } = string.Empty;
    public string CustomerCompanyName { get; init; } = string.Empty;
    public string CustomerAddress { get; init; } = string.Empty;
    public string CustomerContactLine { get; init; } = string.Empty;
    public string CustomerTaxLine { get; init; } = string.Empty;

    /// <summary>
    /// Never null; each row carries its cells as finished text in the order the builder produced
    /// them.
    /// </summary>
    public IReadOnlyList<PdfInvoiceItemRow> Items { get; init; } = Array.Empty<PdfInvoiceItemRow>();

    public string SubtotalDisplay { get; init; } = string.Empty;
    public string DiscountDisplay { get; init; } = string.Empty;
    public string TaxDisplay { get; init; } = string.Empty;
    public string TotalDisplay { get; init; } = string.Empty;
    public string PaidDisplay { get; init; } = string.Empty;
    public string OutstandingDisplay { get; init; } = string.Empty;
    public string PaymentStatusLabel { get; init; } = string.Empty;

    public string Notes { get; init; } = string.Empty;
    public string TermsAndConditions { get; init; } = string.Empty;
    public string Footer { get; init; } = string.Empty;
}

/// <summary>
/// One invoice line as table cells, where discount and tax cells hold "-" when the line has neither
/// a positive amount nor a positive rate.
/// </summary>
public sealed class PdfInvoiceItemRow
{
    public string Description { get; init; } = string.Empty;
    public string QuantityDisplay { get; init; } = string.Empty;
    public string Unit { get; init; } = string.Empty;
    public string UnitPriceDisplay { get; init; } = string.Empty;
    public string DiscountDisplay { get; init; } = string.Empty;
    public string TaxDisplay { get; init; } = string.Empty;
    public string LineTotalDisplay { get; init; } = string.Empty;
}
