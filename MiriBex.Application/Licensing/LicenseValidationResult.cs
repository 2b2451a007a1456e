/*
 * Reports whether a license key passed validation. Valid sets only the flag, while Invalid also
 * records a message and an optional error code.
 */
namespace MiriBex.Application.Licensing;

public class LicenseValidationResult
{
    public bool IsValid { get; set; }
    public string? ErrorMessage { get; set; }
    public string? ErrorCode { get; set; }

    public static LicenseValidationResult Valid() => new() { IsValid = true };

    public static LicenseValidationResult Invalid(string errorMessage, string? errorCode = null)
        => new() { IsValid = false, ErrorMessage = errorMessage, ErrorCode = errorCode };
}
