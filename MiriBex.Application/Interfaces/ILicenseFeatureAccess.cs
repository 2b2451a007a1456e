/*
 * Declares per-feature checks that each take a possibly null LicenseInfo and answer whether an
 * action is allowed, plus nullable messages describing a restriction.
 */
using MiriBex.Application.Licensing;

namespace MiriBex.Application.Interfaces;

public interface ILicenseFeatureAccess
{
    bool CanCreateInvoice(LicenseInfo? license);
    bool CanRecordPayment(LicenseInfo? license);
    bool CanAccessReports(LicenseInfo? license);
    bool CanAccessBackup(LicenseInfo? license);
    bool CanViewExistingData(LicenseInfo? license);
    string? GetRestrictionMessage(LicenseInfo? license);
    string? GetInvoiceCreationBlockedMessage(LicenseInfo? license);
    string? GetPaymentCreationBlockedMessage(LicenseInfo? license);
}
