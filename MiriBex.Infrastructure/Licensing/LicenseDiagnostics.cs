using MiriBex.Infrastructure.Configuration;

namespace MiriBex.Infrastructure.Licensing;

/// <summary>
/// Appends licensing outcomes to Logs/license-diagnostics.log. Only the last four characters of
/// a key are written. Logging never throws.
/// </summary>
public static class LicenseDiagnostics
{
    public static void LogFailure(string operation, Exception ex) => AppendLog($"{operation} failed: {ex}");

    public static void LogFailure(string operation, string message, string? licenseKey) =>
        AppendLog($"{operation} failed: {message} (key {Mask(licenseKey)})");

    public static void LogSuccess(string operation, string? licenseKey) =>
        AppendLog($"{operation} succeeded (key {Mask(licenseKey)})");

    private static string Mask(string? licenseKey) =>
        string.IsNullOrWhiteSpace(licenseKey) ? "none" : "…" + licenseKey.Trim()[^Math.Min(4, licenseKey.Trim().Length)..];

    private static void AppendLog(string line)
    {
        try
        {
            var logPath = Path.Combine(AppPaths.LogsFolder, "license-diagnostics.log");
            File.AppendAllText(logPath, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {line}{Environment.NewLine}");
        }
        catch
        {
            // Diagnostic logging must never mask or replace an actual licensing outcome.
        }
    }
}
