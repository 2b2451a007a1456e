/*
 * Holds a license's state as a JSON-serializable object whose properties map to camelCase names
 * through JsonPropertyName, covering status, type, customer details, issue, expiry, trial and
 * validation timestamps, and signature and machine fingerprint strings.
 */
using System.Text.Json.Serialization;

namespace MiriBex.Application.Licensing;

public class LicenseInfo
{
    [JsonPropertyName("status")]
    public LicenseStatus Status { get; set; }

    /// <summary>
    /// Status is non-nullable, so an unset value is 0, Unlicensed; LicenseType is nullable and may
    /// be absent.
    /// </summary>
    [JsonPropertyName("licenseType")]
    public LicenseType? LicenseType { get; set; }

    [JsonPropertyName("customerName")]
    public string? CustomerName { get; set; }

    [JsonPropertyName("customerEmail")]
    public string? CustomerEmail { get; set; }

    [JsonPropertyName("issuedAt")]
    public DateTime? IssuedAt { get; set; }

    [JsonPropertyName("expiresAt")]
    public DateTime? ExpiresAt { get; set; }

    [JsonPropertyName("trialStartedAt")]
    public DateTime? TrialStartedAt { get; set; }

    [JsonPropertyName("trialExpiresAt")]
    public DateTime? TrialExpiresAt { get; set; }

    [JsonPropertyName("activatedAt")]
    public DateTime? ActivatedAt { get; set; }

    [JsonPropertyName("lastValidatedAt")]
    public DateTime? LastValidatedAt { get; set; }

    [JsonPropertyName("licenseKeySignature")]
    public string? LicenseKeySignature { get; set; }
    
    [JsonPropertyName("machineFingerprint")]
    public string? MachineFingerprint { get; set; }
}
