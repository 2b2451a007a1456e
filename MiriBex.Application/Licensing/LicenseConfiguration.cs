/*
 * Holds licensing constants: a 14-day trial period and one day of clock-rollback tolerance.
 */
namespace MiriBex.Application.Licensing;


public static class LicenseConfiguration
{
    public const int TrialPeriodDays = 14;

    public const int ClockRollbackToleranceDays = 1;
}
