/*
 * Provides product branding strings as constants. It also supplies a version read from the entry
 * assembly on every access, and a display name that joins the product name with that version.
 */
namespace MiriBex.Shared;

/// <summary>
/// Centralized product branding metadata.
/// </summary>
public static class ProductInfo
{
    public const string ProductName = "Ixdevik";
    public const string ProductCode = "IXDEVIK-DESKTOP";
    public const string ProductType = "Desktop Billing & Invoice Software";
    public const string Publisher = "Ixdevik";
    public const string Website = "https://ixdevik.com";
    public static string Version =>
        System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version is { } v
            ? $"{v.Major}.{v.Minor}.{v.Build}"
            : "1.0.0";
    public static string DisplayName => $"{ProductName} {Version}";
}
