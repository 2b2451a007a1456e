/*
 * Three sealed print models for an invoice document: the issuing company, the billed customer and
 * one line. Every property is init-only, so its value is fixed once the object initializer has
 * run. Company and customer addresses are each a single string rather than separate parts, so any
 * joining of address lines happens before construction. Line figures are raw decimals with no
 * formatting or currency attached.
 */
namespace MiriBex.Application.Documents;

/// <summary>The issuing business as printed on an invoice document.</summary>
public sealed class InvoiceDocumentCompany
{
    public string CompanyName { get; init; } = string.Empty;
    public string Address { get; init; } = string.Empty;
    public string Phone { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string Website { get; init; } = string.Empty;
    public string TaxNumber { get; init; } = string.Empty;
    public string TaxLabel { get; init; } = string.Empty;
    /// <summary>
    /// Nullable, unlike every other string in these classes, which starts empty.
    /// </summary>
    public string? LogoPath { get; init; }
}

/// <summary>The billed customer as printed on an invoice document.</summary>
public sealed class InvoiceDocumentCustomer
{
    public string CustomerName { get; init; } = string.Empty;
    public string CompanyName { get; init; } = string.Empty;
    public string Address { get; init; } = string.Empty;
    public string Phone { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string TaxNumber { get; init; } = string.Empty;
}

/// <summary>One line of an invoice document, with its raw figures.</summary>
public sealed class InvoiceDocumentItem
{
    public string Description { get; init; } = string.Empty;
    public decimal Quantity { get; init; }
    public string Unit { get; init; } = string.Empty;
    public decimal UnitPrice { get; init; }
    public decimal DiscountPercent { get; init; }
    public decimal DiscountAmount { get; init; }
    public decimal TaxRate { get; init; }
    public decimal TaxAmount { get; init; }
    public decimal LineTotal { get; init; }
}
