using MiriBex.Application.Interfaces;
using MiriBex.Application.Licensing;

namespace MiriBex.Infrastructure.Licensing;

/// <summary>
/// Default <see cref="ILicenseService"/> implementation. Orchestrates the offline
/// trial/license state machine:
/// - Loads (or provisions, on first run) the locally stored license state.
/// - Activates a submitted key through the active activation provider.
/// - Deactivates by reverting to trial where possible.
/// - Recomputes the effective status from the persisted state on every app start.
/// </summary>
public class LicenseService : ILicenseService
{
    private readonly ILicenseStore _store;
    private readonly ILicenseActivationProvider _activationProvider;

    public LicenseService(ILicenseStore store, ILicenseActivationProvider activationProvider)
    {
        _store = store;
        _activationProvider = activationProvider;
    }

    public async Task<LicenseInfo> GetLicenseStatusAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var now = DateTime.UtcNow;
            var existing = await _store.LoadAsync(cancellationToken);
            var current = existing is null
                ? LicenseEvaluator.StartTrial(now) // first run on this machine → start trial
                : LicenseEvaluator.Reevaluate(existing, now); // re-check anti-rollback + computed status
            await _store.SaveAsync(current, cancellationToken);
            return current;
        }
        catch (Exception ex)
        {
            LicenseDiagnostics.LogFailure("GetLicenseStatus", ex);
            // Defensive baseline: never throw out of the licensing service.
            return new LicenseInfo
            {
                Status = LicenseStatus.Invalid,
                Type = LicenseType.Trial,
                ProductCode = "IXDEVIK-DESKTOP",
                LastValidatedOnUtc = DateTime.UtcNow
            };
        }
    }

    public async Task<LicenseInfo?> GetCurrentLicenseAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            return await _store.LoadAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            LicenseDiagnostics.LogFailure("GetCurrentLicense", ex);
            return null;
        }
    }

    public async Task<LicenseActivationResult> ActivateLicenseAsync(string licenseKey, string? customerName, string? customerEmail, CancellationToken cancellationToken = default)
    {
        try
        {
            var activation = await _activationProvider.ActivateAsync(licenseKey, customerName, customerEmail, cancellationToken);
            if (!activation.Success || activation.License is null)
            {
                LicenseDiagnostics.LogFailure("ActivateLicense", activation.Message, licenseKey);
                return activation;
            }

            // Preserve the current trial start so the informational "trial elapsed since"
            // evidence isn't reset by activation.
            var existing = await _store.LoadAsync(cancellationToken);
            var toSave = activation.License;
            if (existing is not null)
            {
                toSave.TrialStartDateUtc = existing.TrialStartDateUtc;
            }

            var now = DateTime.UtcNow;
            toSave.LastKnownDateUtc = now;
            toSave.LastValidatedOnUtc = now;
            toSave.ClockRollbackDetected = false;

            await _store.SaveAsync(toSave, cancellationToken);
            LicenseDiagnostics.LogSuccess("ActivateLicense", toSave.LicenseKey);
            return LicenseActivationResult.Ok(toSave, activation.Message);
        }
        catch (Exception ex)
        {
            LicenseDiagnostics.LogFailure("ActivateLicense", ex);
            return LicenseActivationResult.Fail("License activation could not be completed. Please try again.", "UNEXPECTED");
        }
    }

    public async Task<LicenseActivationResult> DeactivateLicenseAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Deactivation never deletes data. The license reverts to a trial that is
            // re-evaluated from the original trial start.
            var existing = await _store.LoadAsync(cancellationToken);
            var now = DateTime.UtcNow;
            var trialStart = existing?.TrialStartDateUtc ?? now;

            var reverted = LicenseEvaluator.Reevaluate(new LicenseInfo
            {
                Type = LicenseType.Trial,
                TrialStartDateUtc = trialStart,
                LastKnownDateUtc = existing?.LastKnownDateUtc ?? now,
                ProductCode = "IXDEVIK-DESKTOP"
            }, now);

            await _store.SaveAsync(reverted, cancellationToken);
            LicenseDiagnostics.LogSuccess("DeactivateLicense", existing?.LicenseKey);
            return LicenseActivationResult.Ok(reverted, "License deactivated. Ixdevik has reverted to trial status.");
        }
        catch (Exception ex)
        {
            LicenseDiagnostics.LogFailure("DeactivateLicense", ex);
            return LicenseActivationResult.Fail("License deactivation could not be completed. Please try again.", "UNEXPECTED");
        }
    }

    public bool IsLicensed(LicenseInfo license) => LicenseEvaluator.IsLicensed(license);

    public bool IsTrial(LicenseInfo license) => LicenseEvaluator.IsTrial(license);

    public bool IsExpired(LicenseInfo license) => LicenseEvaluator.IsExpired(license);

    public int GetDaysRemaining(LicenseInfo license) => LicenseEvaluator.GetDaysRemaining(license, DateTime.UtcNow);

    public Task<LicenseValidationResult> ValidateLicenseAsync(string licenseKey, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(LicenseKeyFormatValidator.Validate(licenseKey));
    }
}
