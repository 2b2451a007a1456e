/*
 * The factories give three states: cancelled, succeeded, or failed with a message; both flags must
 * be set, and only Failed sets ErrorMessage.
 */
namespace MiriBex.Desktop.Services;

/// <summary>
/// Outcome of an Ixdevik print request. A cancelled request is reported as
/// <see cref="Cancelled"/> rather than as a failure.
/// </summary>
public sealed class IxdevikPrintResult
{
    public required bool Cancelled { get; init; }

    public required bool Success { get; init; }

    /// <summary>
    /// Null for cancelled and successful results.
    /// </summary>
    public string? ErrorMessage { get; init; }

    public static IxdevikPrintResult WasCancelled() => new() { Cancelled = true, Success = false };

    public static IxdevikPrintResult Ok() => new() { Cancelled = false, Success = true };

    public static IxdevikPrintResult Failed(string errorMessage) =>
        new() { Cancelled = false, Success = false, ErrorMessage = errorMessage };
}
