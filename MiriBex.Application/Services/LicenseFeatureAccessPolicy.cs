/*
 * Decides which invoice and payment actions a license allows and builds the messages shown when
 * they are refused. A license counts as restricted when its status is Expired, Invalid or
 * Unlicensed. A restriction blocks only invoice creation and payment recording, while reports,
 * backups and existing data stay available for every status.
 */
using MiriBex.Application.Interfaces;
using MiriBex.Application.Licensing;

namespace MiriBex.Application.Services;

/// <summary>
/// The one place the expired/invalid/unlicensed policy lives - see
/// <see cref="ILicenseFeatureAccess"/>. Callers ask this instead of comparing
/// LicenseStatus/LicenseType literals inline, so changing the policy is one change here.
/// </summary>
public class LicenseFeatureAccessPolicy : ILicenseFeatureAccess
{
    public bool CanCreateInvoice(LicenseInfo license) => !IsRestricted(license);
    public bool CanRecordPayment(LicenseInfo license) => !IsRestricted(license);
    public bool CanAccessReports(LicenseInfo license) => true;
    public bool CanAccessBackup(LicenseInfo license) => true;
    public bool CanViewExistingData(LicenseInfo license) => true;

    public string? GetRestrictionMessage(LicenseInfo license)
    {
        if (!IsRestricted(license))
            return null;

        // Trial licenses get the trial wording and every other type gets the expired wording, even
        // when the status is Invalid or Unlicensed.
        return license.Type == LicenseType.Trial
            ? "Your Ixdevik trial has ended. You can still view your existing invoices, customers, payments, reports and backups, but creating new invoices or recording new payments requires activating a license."
            : "Your Ixdevik license has expired. You can still view your existing invoices, customers, payments, reports and backups, but creating new invoices or recording new payments requires renewing your license.";
    }

    /// <summary>
    /// Returns null when creation is allowed, so a non-null result both signals the block and
    /// carries the text.
    /// </summary>
    public string? GetInvoiceCreationBlockedMessage(LicenseInfo license) =>
        CanCreateInvoice(license) ? null : BuildBlockedMessage(license, "create new invoices");

    public string? GetPaymentCreationBlockedMessage(LicenseInfo license) =>
        CanRecordPayment(license) ? null : BuildBlockedMessage(license, "record new payments");

    private static string BuildBlockedMessage(LicenseInfo license, string blockedAction)
    {
        // Only Expired splits by license type; Invalid and Unlicensed share the generic not-active
        // text.
        if (license.Status == LicenseStatus.Expired)
        {
            return license.Type == LicenseType.Trial
                ? $"Your Ixdevik trial has expired. Please activate a license to {blockedAction}."
                : $"Your Ixdevik license has expired. Please activate a license to {blockedAction}.";
        }

        return $"Your Ixdevik license is not active. Please activate a license to {blockedAction}.";
    }

    /// <summary>
    /// Any other status is treated as unrestricted.
    /// </summary>
    private static bool IsRestricted(LicenseInfo license) =>
        license.Status is LicenseStatus.Expired or LicenseStatus.Invalid or LicenseStatus.Unlicensed;
}
