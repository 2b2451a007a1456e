/*
 * Checks licensing with every HTTP request answered 403 by a local handler. A malformed key is
 * refused with its error code and leaves the trial unchanged, and deactivating from the trial
 * keeps the trial and its start date. Online revalidation sends nothing for a plain trial. Once
 * the stored trial carries an activation id and a last validation time, it calls the validate
 * endpoint once. On refusal it clears both the activation id and the validation time while keeping
 * the trial start.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using MiriBex.Application.Interfaces;
using MiriBex.Application.Licensing;
using MiriBex.Infrastructure.Licensing;

namespace MiriBex.Tests.Infrastructure;

public class LicensingTests : DatabaseTest
{
    /// <summary>
    /// xunit creates a new test class instance for each test, so Calls counts only this test's
    /// requests.
    /// </summary>
    private readonly RefusingHandler _handler = new();

    /// <summary>
    /// Registered after the infrastructure services, so the typed client's requests reach _handler
    /// instead of the network.
    /// </summary>
    protected override void ConfigureServices(IServiceCollection services) =>
        services.AddHttpClient<IOnlineLicenseValidationService, OnlineLicenseValidationService>()
            .ConfigurePrimaryHttpMessageHandler(() => _handler);

    [Fact]
    public async Task A_malformed_key_is_refused_and_the_trial_stays()
    {
        var licensing = Get<ILicenseService>();
        var trial = await licensing.GetLicenseStatusAsync();

        var result = await licensing.ActivateLicenseAsync("not-a-licence-key-but-long-enough-to-be-a-blob", "Buyer", "buyer@example.com");

        Assert.False(result.Success);
        // The refusal carries both a readable message and the MALFORMED_PAYLOAD code.
        Assert.Equal(("The license key format is invalid.", "MALFORMED_PAYLOAD"), (result.Message, result.ErrorCode));
        var after = await licensing.GetLicenseStatusAsync();
        // The status, the empty key and the trial start date all match the state before
        // activation.
        Assert.Equal((LicenseStatus.Trial, (string?)null, trial.TrialStartDateUtc), (after.Status, after.LicenseKey, after.TrialStartDateUtc));
    }

    [Fact]
    public async Task Deactivating_from_the_trial_keeps_the_trial_and_its_start()
    {
        var licensing = Get<ILicenseService>();
        var trial = await licensing.GetLicenseStatusAsync();

        var result = await licensing.DeactivateLicenseAsync();

        Assert.True(result.Success);
        var stored = await licensing.GetCurrentLicenseAsync();
        // The stored record, not just the reported status, is still a trial with its original
        // start.
        Assert.Equal((LicenseStatus.Trial, LicenseType.Trial, trial.TrialStartDateUtc), (stored!.Status, stored.Type, stored.TrialStartDateUtc));
    }

    [Fact]
    public async Task Revalidation_sends_nothing_without_an_activation_and_reverts_an_activation_the_server_refuses()
    {
        var trial = await Get<ILicenseService>().GetLicenseStatusAsync();
        var validation = Get<IOnlineLicenseValidationService>();

        await validation.RunValidationCheckAsync();
        // A plain trial with no activation id sends no request at all.
        Assert.Equal(0, _handler.Calls);

        // A trial that carries an activation id: not a licensed state.
        var withActivation = trial.Clone();
        withActivation.ActivationId = Guid.NewGuid();
        await Get<ILicenseStore>().SaveAsync(withActivation);
        // Both an activation id and a recorded last validation are stored before the second check,
        // so the refusal can be seen to clear each of them.
        await Get<IOnlineValidationStateStore>().SetLastSuccessfulValidationUtcAsync(DateTime.UtcNow.AddDays(-1));

        await validation.RunValidationCheckAsync();

        Assert.Equal(1, _handler.Calls);
        // Only the path is compared, so the assertion does not depend on the server host.
        Assert.Equal("/api/license/validate", _handler.LastPath);
        var stored = await Get<ILicenseStore>().LoadAsync();
        Assert.Null(stored!.ActivationId);
        Assert.Equal((LicenseStatus.Trial, trial.TrialStartDateUtc), (stored.Status, stored.TrialStartDateUtc));
        Assert.Null(await Get<IOnlineValidationStateStore>().GetLastSuccessfulValidationUtcAsync());
    }

    /// <summary>Answers every request with 403 Forbidden without touching the network.</summary>
    private sealed class RefusingHandler : HttpMessageHandler
    {
        /// <summary>
        /// Calls and LastPath are updated on each request the handler receives.
        /// </summary>
        public int Calls { get; private set; }
        public string? LastPath { get; private set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Calls++;
            // Keeps only the path of the request; it is null if the request has no URI.
            LastPath = request.RequestUri?.AbsolutePath;
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.Forbidden));
        }
    }
}
