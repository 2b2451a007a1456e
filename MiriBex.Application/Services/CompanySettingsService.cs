/*
 * Loads, validates and saves one company profile through the repository. SaveAsync runs Validate
 * before it touches the repository, so bad input causes no read or write. It then fetches the
 * stored profile, or makes a new entity if none exists, copies trimmed and normalised values onto
 * it, stamps UpdatedAt, upserts it and maps the result back to a DTO. GetAsync and
 * IsSetupCompleteAsync read the same profile through the repository's GetAsync. Validate gathers
 * every problem before throwing, so one ValidationException carries all messages.
 */
using System.Text.RegularExpressions;
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;

namespace MiriBex.Application.Services;

/// <summary>
/// Orchestrates company-settings use cases: load the single profile, validate input, and persist it.
/// </summary>
public class CompanySettingsService : ICompanySettingsService
{
    /// <summary>
    /// The only dependency; the service holds no other state between calls.
    /// </summary>
    private readonly ICompanySettingsRepository _repository;

    // Field length limits.
    private const int BusinessNameMaxLength = 200;
    /// <summary>
    /// Compared against the trimmed input. " usd " passes as length 3 and is stored upper-cased as
    /// "USD".
    /// </summary>
    private const int CurrencyCodeMaxLength = 3;
    private const int CurrencySymbolMaxLength = 5;
    private const int InvoicePrefixMaxLength = 20;
    /// <summary>
    /// The email length check measures the raw string, so surrounding spaces count toward this
    /// limit.
    /// </summary>
    private const int EmailMaxLength = 200;
    private const int WebsiteMaxLength = 200;
    private const int DefaultNotesMaxLength = 2000;
    private const int DefaultTermsMaxLength = 2000;

    // A simple, lightweight email format check.
    private static readonly Regex SimpleEmailPattern = new(
        @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
        RegexOptions.Compiled);

    public CompanySettingsService(ICompanySettingsRepository repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// Returns null when no profile has been stored yet; InvoiceDocumentService reports that case
    /// as "not configured".
    /// </summary>
    public async Task<CompanySettingsDto?> GetAsync(CancellationToken cancellationToken = default)
    {
        var settings = await _repository.GetAsync(cancellationToken);
        return settings is null ? null : Map(settings);
    }

    public async Task<bool> IsSetupCompleteAsync(CancellationToken cancellationToken = default)
    {
        var settings = await _repository.GetAsync(cancellationToken);
        // Only BusinessName decides completeness: a stored profile whose name is blank or
        // whitespace counts as not set up.
        return settings is not null && !string.IsNullOrWhiteSpace(settings.BusinessName);
    }

    public async Task<CompanySettingsDto> SaveAsync(CompanySettingsDto dto, CancellationToken cancellationToken = default)
    {
        // Guarantees BusinessName, CurrencyCode and Country are non-blank before they are trimmed
        // and stored below.
        Validate(dto);

        // Update the existing single profile if one exists; otherwise create a new one.
        var entity = await _repository.GetAsync(cancellationToken) ?? new CompanySettings();

        // The entity is either the stored instance or a fresh one, and every field is overwritten,
        // so upserting it updates the single profile in place.
        entity.BusinessName = dto.BusinessName.Trim();
        entity.BusinessType = dto.BusinessType.Trim();
        entity.OwnerName = dto.OwnerName.Trim();
        entity.AddressLine1 = dto.AddressLine1.Trim();
        entity.AddressLine2 = dto.AddressLine2.Trim();
        entity.City = dto.City.Trim();
        entity.State = dto.State.Trim();
        entity.PostalCode = dto.PostalCode.Trim();
        entity.Country = dto.Country.Trim();
        entity.Phone = dto.Phone.Trim();
        entity.Email = dto.Email.Trim();
        entity.Website = dto.Website.Trim();
        entity.TaxNumber = dto.TaxNumber.Trim();
        entity.TaxLabel = dto.TaxLabel.Trim();
        // " aed " is stored as "AED".
        entity.CurrencyCode = dto.CurrencyCode.Trim().ToUpperInvariant();
        entity.CurrencySymbol = dto.CurrencySymbol.Trim();
        // A blank or whitespace prefix falls back to "INV-"; otherwise the trimmed prefix is kept.
        entity.InvoicePrefix = string.IsNullOrWhiteSpace(dto.InvoicePrefix) ? "INV-" : dto.InvoicePrefix.Trim();
        // Clamped to at least 1, so 0 or -5 become 1.
        entity.NextInvoiceNumber = dto.NextInvoiceNumber < 1 ? 1 : dto.NextInvoiceNumber;
        // Stored exactly as given, untrimmed and possibly null.
        entity.LogoPath = dto.LogoPath;
        // Null text becomes an empty string, so these fields are never stored as null.
        entity.InvoiceFooter = dto.InvoiceFooter?.Trim() ?? string.Empty;
        // Validate already rejects negative values, so this clamp leaves validated input
        // unchanged.
        entity.DefaultDueDays = dto.DefaultDueDays < 0 ? 0 : dto.DefaultDueDays;
        entity.DefaultNotes = dto.DefaultNotes?.Trim() ?? string.Empty;
        entity.DefaultTermsAndConditions = dto.DefaultTermsAndConditions?.Trim() ?? string.Empty;
        entity.UpdatedAt = DateTime.UtcNow;

        // The DTO is built from what UpsertAsync returns, not from the local entity.
        var saved = await _repository.UpsertAsync(entity, cancellationToken);
        return Map(saved);
    }

    /// <summary>Throws <see cref="ValidationException"/> with all problems found, if any.</summary>
    private static void Validate(CompanySettingsDto dto)
    {
        // Each failed check adds a message here; nothing is thrown until every check has run.
        var errors = new List<string>();

        // A whitespace-only name counts as missing. The length is measured after trimming, so "
        // Acme  " counts as 4.
        if (string.IsNullOrWhiteSpace(dto.BusinessName))
        {
            errors.Add("Business name is required.");
        }
        else if (dto.BusinessName.Trim().Length > BusinessNameMaxLength)
        {
            errors.Add($"Business name cannot exceed {BusinessNameMaxLength} characters.");
        }

        // "USDT" fails because its trimmed length of 4 exceeds 3.
        if (string.IsNullOrWhiteSpace(dto.CurrencyCode))
        {
            errors.Add("Currency is required.");
        }
        else if (dto.CurrencyCode.Trim().Length > CurrencyCodeMaxLength)
        {
            errors.Add($"Currency code cannot exceed {CurrencyCodeMaxLength} characters (e.g. USD, AED, INR).");
        }

        // The symbol is optional; only its trimmed length is checked.
        if (!string.IsNullOrWhiteSpace(dto.CurrencySymbol) && dto.CurrencySymbol.Trim().Length > CurrencySymbolMaxLength)
        {
            errors.Add($"Currency symbol cannot exceed {CurrencySymbolMaxLength} characters.");
        }

        // Country is required but has no length limit.
        if (string.IsNullOrWhiteSpace(dto.Country))
        {
            errors.Add("Country is required.");
        }

        if (!string.IsNullOrWhiteSpace(dto.Email) && !SimpleEmailPattern.IsMatch(dto.Email.Trim()))
        {
            errors.Add("Email address does not look valid.");
        }
        else if (dto.Email is { Length: > EmailMaxLength })
        {
            errors.Add($"Email cannot exceed {EmailMaxLength} characters.");
        }

        if (!string.IsNullOrWhiteSpace(dto.Website))
        {
            // Both the URL test and the length check use the trimmed value.
            var website = dto.Website.Trim();
            var looksLikeUrl = Uri.TryCreate(website, UriKind.Absolute, out var uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
            // Also accept a bare domain like "example.com" without a scheme.
            var looksLikeBareDomain = !looksLikeUrl && Regex.IsMatch(website, @"^[\w-]+(\.[\w-]+)+([/?].*)?$");
            // The length is checked only after the format is accepted, so a malformed site gets
            // the format error only.
            if (!looksLikeUrl && !looksLikeBareDomain)
            {
                errors.Add("Website does not look like a valid URL (e.g. https://example.com).");
            }
            else if (website.Length > WebsiteMaxLength)
            {
                errors.Add($"Website cannot exceed {WebsiteMaxLength} characters.");
            }
        }

        // The prefix is optional; a blank prefix is replaced by "INV-" in SaveAsync.
        if (!string.IsNullOrWhiteSpace(dto.InvoicePrefix) && dto.InvoicePrefix.Trim().Length > InvoicePrefixMaxLength)
        {
            errors.Add($"Invoice prefix cannot exceed {InvoicePrefixMaxLength} characters.");
        }

        // This rejects negatives outright, unlike NextInvoiceNumber, which SaveAsync clamps
        // instead.
        if (dto.DefaultDueDays < 0)
        {
            errors.Add("Default due days cannot be negative.");
        }

        // Notes and terms are measured untrimmed, while SaveAsync stores them trimmed.
        if (dto.DefaultNotes is { Length: > DefaultNotesMaxLength })
        {
            errors.Add($"Default notes cannot exceed {DefaultNotesMaxLength} characters.");
        }

        if (dto.DefaultTermsAndConditions is { Length: > DefaultTermsMaxLength })
        {
            errors.Add($"Default terms & conditions cannot exceed {DefaultTermsMaxLength} characters.");
        }

        // One exception carries every collected message.
        if (errors.Count > 0)
        {
            throw new ValidationException(errors);
        }
    }

    /// <summary>
    /// Copies entity fields one to one; UpdatedAt is not exposed on the DTO.
    /// </summary>
    private static CompanySettingsDto Map(CompanySettings entity) => new()
    {
        Id = entity.Id,
        BusinessName = entity.BusinessName,
        BusinessType = entity.BusinessType,
        OwnerName = entity.OwnerName,
        AddressLine1 = entity.AddressLine1,
        AddressLine2 = entity.AddressLine2,
        City = entity.City,
        State = entity.State,
        PostalCode = entity.PostalCode,
        Country = entity.Country,
        Phone = entity.Phone,
        Email = entity.Email,
        Website = entity.Website,
        TaxNumber = entity.TaxNumber,
        TaxLabel = entity.TaxLabel,
        CurrencyCode = entity.CurrencyCode,
        CurrencySymbol = entity.CurrencySymbol,
        InvoicePrefix = entity.InvoicePrefix,
        NextInvoiceNumber = entity.NextInvoiceNumber,
        LogoPath = entity.LogoPath,
        InvoiceFooter = entity.InvoiceFooter,
        DefaultDueDays = entity.DefaultDueDays,
        DefaultNotes = entity.DefaultNotes,
        DefaultTermsAndConditions = entity.DefaultTermsAndConditions
    };
}
