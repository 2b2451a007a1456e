namespace MiriBex.Application.Licensing;

public static class LicenseEvaluator
{
    /// <summary>
    /// Builds the trial state for a machine starting a trial:
    /// the trial window is anchored to <paramref name="utcNow"/> and the
    /// clock baseline is recorded as well.
    /// </summary>
    public static LicenseInfo StartTrial(DateTime utcNow)
    {
        return new LicenseInfo
        {
            Status = LicenseStatus.Trial,
            Type = LicenseType.Trial,
            TrialStartDateUtc = utcNow,
            LastKnownDateUtc = utcNow,
            LastValidatedOnUtc = utcNow
        };
    }

    /// <summary>
    /// Re-derives the license state against the supplied current date, so a
    /// license that lapses between sessions is still recognised.
    /// </summary>
    public static LicenseInfo Reevaluate(LicenseInfo current, DateTime utcNow)
    {
        var result = current.Clone();

        // Clock-rollback detection: if the machine's date is meaningfully
        // behind the most recent date observed, flag it.
        if (utcNow.Date < current.LastKnownDateUtc.Date.AddDays(-1))
        {
            result.ClockRollbackDetected = true;
            result.Status = LicenseStatus.Invalid;
            result.LastValidatedOnUtc = utcNow;
            return result;
        }

        result.ClockRollbackDetected = false;
        if (utcNow.Date > current.LastKnownDateUtc.Date)
        {
            result.LastKnownDateUtc = utcNow.Date;
        }

        result.Status = current.Type switch
        {
            LicenseType.Lifetime => LicenseStatus.Licensed,
            LicenseType.Subscription
                when !current.ExpiryDateUtc.HasValue || current.ExpiryDateUtc.Value.Date >= utcNow.Date => LicenseStatus.Licensed,
            LicenseType.Subscription => LicenseStatus.Expired,
            LicenseType.Trial
                when (utcNow.Date - current.TrialStartDateUtc.Date).Days < 14 => LicenseStatus.Trial,
            LicenseType.Trial => LicenseStatus.Expired,
            _ => LicenseStatus.Unlicensed
        };

        result.LastValidatedOnUtc = utcNow;
        return result;
    }

    public static bool IsLicensed(LicenseInfo license) => license.Status == LicenseStatus.Licensed;
    public static bool IsTrial(LicenseInfo license) => license.Status == LicenseStatus.Trial;
    public static bool IsExpired(LicenseInfo license) => license.Status == LicenseStatus.Expired;

    /// <summary>
    /// Days left until the license's expiry boundary, counted on calendar-day
    /// granularity: 0 on the boundary day itself, 1 the day before, and so on.
    /// Lifetime licenses report <see cref="int.MaxValue"/>; an already-lapsed
    /// license reports 0.
    /// </summary>
    public static int GetDaysRemaining(LicenseInfo license, DateTime utcNow)
    {
        if (license.Type == LicenseType.Lifetime)
        {
            return int.MaxValue;
        }

        var boundaryDate = license.Type switch
        {
            LicenseType.Trial => license.TrialStartDateUtc.Date.AddDays(14),
            _ => license.ExpiryDateUtc?.Date
        };

        if (boundaryDate is null)
        {
            return int.MaxValue;
        }

        var days = (boundaryDate.Value - utcNow.Date).Days;
        return days < 0 ? 0 : days;
    }
}
