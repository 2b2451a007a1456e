/*
 * The stored form of the business profile, one flat class with identity, address, tax, currency,
 * numbering and document-default fields plus created and updated timestamps. Strings default to
 * empty, and only LogoPath is nullable. NextInvoiceNumber and DefaultDueDays are plain ints
 * starting at zero, with no range enforced here.
 */
namespace MiriBex.Domain.Entities;

/// <summary>The single business profile: identity, invoice numbering and document defaults.</summary>
public class CompanySettings
{
    public int Id { get; set; }
    public string BusinessName { get; set; } = string.Empty;
    public string BusinessType { get; set; } = string.Empty;
    public string OwnerName { get; set; } = string.Empty;
    public string AddressLine1 { get; set; } = string.Empty;
    public string AddressLine2 { get; set; } = string.Empty;
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string PostalCode { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Website { get; set; } = string.Empty;
    public string TaxNumber { get; set; } = string.Empty;
    public string TaxLabel { get; set; } = string.Empty;
    public string CurrencyCode { get; set; } = string.Empty;
    public string CurrencySymbol { get; set; } = string.Empty;
    public string InvoicePrefix { get; set; } = string.Empty;
    /// <summary>
    /// The settings screen never edits this value; it sends back the number the service last
    /// returned.
    /// </summary>
    public int NextInvoiceNumber { get; set; }
    public string? LogoPath { get; set; }
    public string InvoiceFooter { get; set; } = string.Empty;
    public int DefaultDueDays { get; set; }
    public string DefaultNotes { get; set; } = string.Empty;
    public string DefaultTermsAndConditions { get; set; } = string.Empty;
    /// <summary>
    /// These timestamps exist only on the entity, not on CompanySettingsDto.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
