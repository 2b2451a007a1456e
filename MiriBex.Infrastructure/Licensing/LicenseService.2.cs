/*
 * Coordinates the license record between the store, the activation provider and the static
 * LicenseEvaluator. A status check loads the stored record, or starts a trial when there is none,
 * re-evaluates it at the current UTC time and writes the result back, so every check also
 * persists. Activation asks the provider to validate the key, saves only on success, and copies
 * the trial start over from the stored record. Deactivation builds a fresh trial record from the
 * stored dates and runs it through the evaluator before saving. The key-format check bypasses both
 * the store and the provider.
 */
using System.Threading;
using System.Threading.Tasks;
using MiriBex.Application.Interfaces;
using MiriBex.Application.Licensing;

namespace MiriBex.Infrastructure.Licensing
{
    /// <summary>
    /// Offline-first license service. Store and activation failures are caught and
    /// logged so a license failure never surfaces as an error elsewhere in the app.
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
                // The clock is read once, so evaluation and saving use the same instant.
                var now = System.DateTime.UtcNow;
                var stored = await _store.LoadAsync(cancellationToken);
                // LoadAsync returns null both when no file exists and when the file cannot be read
                // or parsed. A corrupt license file therefore starts a new trial here.
                var current = stored == null
                    ? LicenseEvaluator.StartTrial(now)
                    : LicenseEvaluator.Reevaluate(stored, now);

                // The save runs on every call, even if nothing changed.
                await _store.SaveAsync(current, cancellationToken);
                return current;
            }
            catch (System.Exception exception)
            {
                LicenseDiagnostics.LogFailure("GetLicenseStatus", exception);
                // This fallback is returned without being saved, so the next call reads the store
                // again.
                return new LicenseInfo
                {
                    Status = LicenseStatus.Invalid,
                    Type = LicenseType.Trial,
                    ProductCode = "IXDEVIK-DESKTOP",
                    LastValidatedOnUtc = System.DateTime.UtcNow
                };
            }
        }

        public async Task<LicenseInfo> GetCurrentLicenseAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Returns the stored record as-is, with no re-evaluation. The result is null when
                // nothing usable is stored.
                return await _store.LoadAsync(cancellationToken);
            }
            catch (System.Exception exception)
            {
                LicenseDiagnostics.LogFailure("GetCurrentLicense", exception);
                return null;
            }
        }

        public async Task<LicenseActivationResult> ActivateLicenseAsync(string licenseKey, string customerName, string customerEmail, CancellationToken cancellationToken = default)
        {
            try
            {
                var result = await _activationProvider.ActivateAsync(licenseKey, customerName, customerEmail, cancellationToken);

                // A provider failure goes back to the caller unchanged, keeping its error code,
                // and nothing is written.
                if (!result.Success || result.License == null)
                {
                    LicenseDiagnostics.LogFailure("ActivateLicense", result.Message, licenseKey);
                    return result;
                }

                var existing = await _store.LoadAsync(cancellationToken);
                // toSave is the same object as result.License, so the edits below also change the
                // provider's result.
                var toSave = result.License;

                // Preserve the trial anchor from the existing license.
                if (existing != null)
                {
                    toSave.TrialStartDateUtc = existing.TrialStartDateUtc;
                }

                var now = System.DateTime.UtcNow;
                toSave.LastKnownDateUtc = now;
                toSave.LastValidatedOnUtc = now;
                // Activation starts from the current clock, so a rollback flag set on the earlier
                // record does not carry over.
                toSave.ClockRollbackDetected = false;

                await _store.SaveAsync(toSave, cancellationToken);
                LicenseDiagnostics.LogSuccess("ActivateLicense", toSave.LicenseKey);

                return LicenseActivationResult.Ok(toSave, result.Message);
            }
            catch (System.Exception exception)
            {
                LicenseDiagnostics.LogFailure("ActivateLicense", exception);
                return LicenseActivationResult.Fail(
                    "License activation could not be completed. Please try again.",
                    "UNEXPECTED");
            }
        }

        public async Task<LicenseActivationResult> DeactivateLicenseAsync(CancellationToken cancellationToken = default)
        {
            // Reverts the license to trial, anchored at the existing TrialStartDateUtc
            // so the trial period is not reset.
            try
            {
                var existing = await _store.LoadAsync(cancellationToken);
                var now = System.DateTime.UtcNow;
                // With no stored record, the trial anchor and the last known date are both now.
                var trialAnchor = existing?.TrialStartDateUtc ?? now;

                // The new record goes through Reevaluate instead of being saved directly, so
                // Status and the other derived fields come from the evaluator. The last known date
                // is copied from the old record rather than reset.
                var reverted = LicenseEvaluator.Reevaluate(new LicenseInfo
                {
                    Type = LicenseType.Trial,
                    TrialStartDateUtc = trialAnchor,
                    LastKnownDateUtc = existing?.LastKnownDateUtc ?? now,
                    ProductCode = "IXDEVIK-DESKTOP"
                }, now);

                await _store.SaveAsync(reverted, cancellationToken);
                // The key logged here is null when nothing was stored.
                LicenseDiagnostics.LogSuccess("DeactivateLicense", existing?.LicenseKey);

                return LicenseActivationResult.Ok(reverted, "License deactivated. Ixdevik has reverted to trial status.");
            }
            catch (System.Exception exception)
            {
                LicenseDiagnostics.LogFailure("DeactivateLicense", exception);
                return LicenseActivationResult.Fail(
                    "License deactivation could not be completed. Please try again.",
                    "UNEXPECTED");
            }
        }

        public bool IsLicensed(LicenseInfo license) => LicenseEvaluator.IsLicensed(license);
        public bool IsTrial(LicenseInfo license) => LicenseEvaluator.IsTrial(license);
        public bool IsExpired(LicenseInfo license) => LicenseEvaluator.IsExpired(license);
        /// <summary>
        /// The count uses the current UTC time on each call, so it can change between calls for the
        /// same record.
        /// </summary>
        public int GetDaysRemaining(LicenseInfo license) => LicenseEvaluator.GetDaysRemaining(license, System.DateTime.UtcNow);

        /// <summary>
        /// Only checks the key's format, with no signature or store access. The check runs
        /// synchronously and is returned as a completed task.
        /// </summary>
        public System.Threading.Tasks.Task<LicenseValidationResult> ValidateLicenseAsync(string licenseKey, CancellationToken cancellationToken = default)
            => System.Threading.Tasks.Task.FromResult(LicenseKeyFormatValidator.Validate(licenseKey));
    }
}
