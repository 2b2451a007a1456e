/*
 * Reports the outcome of a license activation. Ok sets the success flag, message and license, and
 * Fail clears the flag and records the message with an optional error code.
 */
namespace MiriBex.Application.Licensing;

public class LicenseActivationResult
{
    public bool Success { get; set; }
    public string Message { get; set; } = string.Empty;
    public LicenseInfo? License { get; set; }
    public string? ErrorCode { get; set; }

    public static LicenseActivationResult Ok(LicenseInfo license, string message)
    {
        return new LicenseActivationResult { Success = true, License = license, Message = message };
    }

    public static LicenseActivationResult Fail(string message, string? errorCode = null)
    {
        return new LicenseActivationResult { Success = false, Message = message, ErrorCode = errorCode };
    }
}
