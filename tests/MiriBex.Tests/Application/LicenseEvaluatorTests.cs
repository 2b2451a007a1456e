/*
 * Drives LicenseEvaluator through a trial's life, a clock set backwards and a lapsed subscription,
 * passing the current time in explicitly so each check is reproducible. The rollback test feeds
 * the result of one evaluation into the next, because the license it returns carries the last time
 * seen.
 */
using MiriBex.Application.Licensing;

namespace MiriBex.Tests.Application;

public class LicenseEvaluatorTests
{
    /// <summary>
    /// The start falls mid-afternoon, so every day boundary below lies at 15:30 UTC rather than at
    /// midnight.
    /// </summary>
    private static readonly DateTime Start = new(2026, 3, 1, 15, 30, 0, DateTimeKind.Utc);

    [Fact]
    public void Trial_runs_until_day_fourteen_and_counts_down_the_days()
    {
        var trial = LicenseEvaluator.StartTrial(Start);

        Assert.Equal(LicenseStatus.Trial, trial.Status);
        Assert.Equal(14, LicenseEvaluator.GetDaysRemaining(trial, Start));

        Assert.Equal(LicenseStatus.Trial, LicenseEvaluator.Reevaluate(trial, Start.AddDays(13)).Status);
        Assert.Equal(1, LicenseEvaluator.GetDaysRemaining(trial, Start.AddDays(13)));

        // Exactly fourteen days after the start the trial has ended, and the count of days left
        // never goes below zero, as day twenty shows.
        Assert.Equal(LicenseStatus.Expired, LicenseEvaluator.Reevaluate(trial, Start.AddDays(14)).Status);
        Assert.Equal(0, LicenseEvaluator.GetDaysRemaining(trial, Start.AddDays(20)));
    }

    [Fact]
    public void Clock_rolled_back_more_than_a_day_invalidates_the_trial_but_one_day_is_tolerated()
    {
        var seen = LicenseEvaluator.Reevaluate(LicenseEvaluator.StartTrial(Start), Start.AddDays(5));

        // Two days behind the last time seen is past the one-day tolerance.
        var rolledBack = LicenseEvaluator.Reevaluate(seen, Start.AddDays(3));
        Assert.Equal(LicenseStatus.Invalid, rolledBack.Status);
        Assert.True(rolledBack.ClockRollbackDetected);

        var tolerated = LicenseEvaluator.Reevaluate(seen, Start.AddDays(4));
        Assert.Equal(LicenseStatus.Trial, tolerated.Status);
        Assert.False(tolerated.ClockRollbackDetected);
    }

    [Fact]
    public void Subscription_past_its_expiry_date_expires()
    {
        var now = Start.AddDays(30);
        var lapsed = new LicenseInfo
        {
            Type = LicenseType.Subscription,
            Status = LicenseStatus.Licensed,
            ExpiryDateUtc = now.AddDays(-1),
            LastKnownDateUtc = now.AddDays(-1),
        };

        Assert.Equal(LicenseStatus.Expired, LicenseEvaluator.Reevaluate(lapsed, now).Status);
        Assert.Equal(0, LicenseEvaluator.GetDaysRemaining(lapsed, now));
    }
}
