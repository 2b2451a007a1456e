namespace MiriBex.Application.Licensing;

/// <summary>
/// The data embedded inside a signed license key.
/// </summary>
public class SignedLicensePayload
{
    public string ProductCode { get; set; } = string.Empty;
    public string LicenseId { get; set; } = string.Empty;

    public string? CustomerName { get; set; }
    public string? CustomerEmail { get; set; }

    public LicenseType LicenseType { get; set; }

    public DateTime? ExpiryDateUtc { get; set; }

    public DateTime IssuedAtUtc { get; set; }
}
