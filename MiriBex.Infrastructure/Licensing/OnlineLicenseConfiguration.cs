namespace MiriBex.Infrastructure.Licensing;

public static class OnlineLicenseConfiguration
{
    // Public base URL of the commercial backend. NOT a secret — the app binary ships this, so it must
    // never be used to hold a private/signing key.
    public const string CommercialServerBaseUrl = "http://localhost:63670";

    /// <summary>How often a background check runs. 24h: a locked-down user finds out within a day but
    /// isn't hammering the server; the grace window (14d) gives plenty of headroom for offline periods.</summary>
    public static readonly TimeSpan ValidationInterval = TimeSpan.FromHours(24);

    /// <summary>Maximum time since the last SUCCESSFUL server validation before the app stops opening
    /// until the PC goes online. Deliberately generous (14 days) — this is NOT a DRM lockout.</summary>
    public static readonly TimeSpan OfflineGracePeriod = TimeSpan.FromDays(14);

    /// <summary>Per-request HTTP timeout so a slow/hung network never blocks the app.</summary>
    public static readonly TimeSpan HttpTimeout = TimeSpan.FromSeconds(15);

    /// <summary>Delay before the very first background check after app start, so it never competes
    /// with startup I/O.</summary>
    public static readonly TimeSpan InitialCheckDelay = TimeSpan.FromSeconds(30);
}
