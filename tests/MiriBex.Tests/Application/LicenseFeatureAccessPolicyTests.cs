/*
 * Checks which license states let LicenseFeatureAccessPolicy allow new invoices and payments, and
 * that each blocked case comes with a message naming its cause. A trial expired by
 * LicenseEvaluator, a fresh trial, and hand-built licences in the Unlicensed and Invalid states
 * cover the outcomes. Messages are matched by phrase, so wording around those phrases can change
 * without failing the tests.
 */
using MiriBex.Application.Licensing;
using MiriBex.Application.Services;

namespace MiriBex.Tests.Application;

public class LicenseFeatureAccessPolicyTests
{
    private static readonly DateTime Start = new(2026, 3, 1, 9, 0, 0, DateTimeKind.Utc);
    private readonly LicenseFeatureAccessPolicy _policy = new();

    [Fact]
    public void Expired_trial_blocks_new_invoices_and_payments_with_trial_messages()
    {
        // Fourteen days after the start is the first moment the trial counts as expired.
        var expired = LicenseEvaluator.Reevaluate(LicenseEvaluator.StartTrial(Start), Start.AddDays(14));

        Assert.False(_policy.CanCreateInvoice(expired));
        Assert.False(_policy.CanRecordPayment(expired));

        var invoiceMessage = _policy.GetInvoiceCreationBlockedMessage(expired);
        Assert.Contains("trial has expired", invoiceMessage);
        Assert.Contains("create new invoices", invoiceMessage);

        var paymentMessage = _policy.GetPaymentCreationBlockedMessage(expired);
        Assert.Contains("trial has expired", paymentMessage);
        Assert.Contains("record new payments", paymentMessage);

        var restriction = _policy.GetRestrictionMessage(expired);
        Assert.Contains("trial has ended", restriction);
        Assert.Contains("activating a license", restriction);
    }

    [Fact]
    public void Active_trial_is_not_blocked()
    {
        var trial = LicenseEvaluator.StartTrial(Start);

        Assert.True(_policy.CanCreateInvoice(trial));
        Assert.True(_policy.CanRecordPayment(trial));
        // An allowed action gives a null message, not an empty one, and the general restriction
        // message is null as well.
        Assert.Null(_policy.GetInvoiceCreationBlockedMessage(trial));
        Assert.Null(_policy.GetPaymentCreationBlockedMessage(trial));
        Assert.Null(_policy.GetRestrictionMessage(trial));
    }

    [Theory]
    [InlineData(LicenseStatus.Unlicensed)]
    [InlineData(LicenseStatus.Invalid)]
    public void Inactive_licence_is_blocked_as_not_active(LicenseStatus status)
    {
        // Although the type is Subscription, both states expect the same not-active wording rather
        // than the trial wording.
        var license = new LicenseInfo { Status = status, Type = LicenseType.Subscription };

        Assert.False(_policy.CanCreateInvoice(license));
        Assert.Contains("not active", _policy.GetInvoiceCreationBlockedMessage(license));
        Assert.Contains("not active", _policy.GetPaymentCreationBlockedMessage(license));
    }
}
