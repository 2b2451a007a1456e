/*
 * Backs a license settings screen: it loads the current license from the license service, shows it
 * through read-only display properties, and lets the user activate a key or deactivate the current
 * license. All shown license state lives in the _license field, and each display property computes
 * from it on read. After a method replaces _license it must call RaiseAllDisplayPropertiesChanged,
 * or the view keeps the old values. IsBusy is set around each refresh, activate and deactivate
 * call, and its setter re-evaluates all three commands, so they are disabled while a call runs.
 * Results appear through StatusMessage and ErrorMessage and, after a successful activation, also
 * in a dialog.
 */
using MiriBex.Application.Interfaces;
using MiriBex.Application.Licensing;
using MiriBex.Desktop.Services;
using MiriBex.Shared;

namespace MiriBex.Desktop.ViewModels;

public class LicenseSettingsViewModel : ObservableObject
{
    private readonly ILicenseService _licenseService;
    private readonly ILicenseFeatureAccess _featureAccess;
    private readonly IDialogService _dialogService;

    private bool _isBusy;
    private string? _statusMessage;
    private string? _errorMessage;
    /// <summary>
    /// Starts as an empty LicenseInfo so the display properties can be read before the first
    /// refresh finishes.
    /// </summary>
    private LicenseInfo _license = new();
    private string _licenseKeyInput = string.Empty;
    private string _customerNameInput = string.Empty;
    private string _customerEmailInput = string.Empty;

    public LicenseSettingsViewModel(
        ILicenseService licenseService,
        ILicenseFeatureAccess featureAccess,
        IDialogService dialogService)
    {
        _licenseService = licenseService;
        _featureAccess = featureAccess;
        _dialogService = dialogService;

        ActivateCommand = new RelayCommand(async () => await ActivateAsync(), () => !IsBusy);
        // Deactivate also needs a licensed status; because CanDeactivate depends on _license,
        // RaiseAllDisplayPropertiesChanged re-raises this command's CanExecute too.
        DeactivateCommand = new RelayCommand(async () => await DeactivateAsync(), () => !IsBusy && CanDeactivate);
        RefreshCommand = new RelayCommand(async () => await RefreshAsync(), () => !IsBusy);

        // Not awaited: the screen first shows the default empty license and updates when the
        // refresh completes.
        _ = RefreshAsync();
    }

    public RelayCommand ActivateCommand { get; }

    public RelayCommand DeactivateCommand { get; }

    public RelayCommand RefreshCommand { get; }

    public string ProductName => "Ixdevik";

    public string ProductVersion => ProductInfo.Version;

    public string LicenseKeyInput
    {
        get => _licenseKeyInput;
        set => SetProperty(ref _licenseKeyInput, value);
    }

    public string CustomerNameInput
    {
        get => _customerNameInput;
        set => SetProperty(ref _customerNameInput, value);
    }

    public string CustomerEmailInput
    {
        get => _customerEmailInput;
        set => SetProperty(ref _customerEmailInput, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value))
            {
                ActivateCommand.RaiseCanExecuteChanged();
                DeactivateCommand.RaiseCanExecuteChanged();
                RefreshCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public string? StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public string? ErrorMessage
    {
        get => _errorMessage;
        private set => SetProperty(ref _errorMessage, value);
    }

    // --- Display properties derived from _license ---

    public string StatusDisplay => _license.Status switch
    {
        LicenseStatus.Trial => "Trial",
        LicenseStatus.Licensed => "Licensed",
        LicenseStatus.Expired => "Expired",
        LicenseStatus.Invalid => "Invalid",
        _ => "Unlicensed"
    };

    /// <summary>
    /// True for a trial license whether it is still running or expired; an expired license of
    /// another type is not shown in the trial section.
    /// </summary>
    public bool IsTrialSection =>
        (_license.Status == LicenseStatus.Trial || _license.Status == LicenseStatus.Expired)
        && _license.Type == LicenseType.Trial;

    public bool IsLicensedSection =>
        _license.Status == LicenseStatus.Licensed;

    public int TrialPeriodDays => 14;

    /// <summary>
    /// Asks the service on every read with no caching, so the value is fetched again whenever
    /// DaysRemaining or DaysRemainingDisplay is notified.
    /// </summary>
    public int DaysRemaining => _licenseService.GetDaysRemaining(_license);

    /// <summary>
    /// int.MaxValue from GetDaysRemaining is shown as "Unlimited"; any other value prints as the
    /// number.
    /// </summary>
    public string DaysRemainingDisplay =>
        DaysRemaining == int.MaxValue ? "Unlimited" : DaysRemaining.ToString();

    public string LicenseTypeDisplay => _license.Type switch
    {
        LicenseType.Lifetime => "Lifetime",
        LicenseType.Subscription => "Subscription",
        _ => "Trial"
    };

    public string LicensedToDisplay =>
        string.IsNullOrWhiteSpace(_license.CustomerName) ? "-" : _license.CustomerName;

    public string MaskedLicenseKeyDisplay => MaskForDisplay(_license.LicenseKey);

    /// <summary>
    /// Lifetime licenses show "Never" whatever date is stored; other types show the UTC expiry
    /// converted to local time, or "-" when it is null.
    /// </summary>
    public string ExpiryDisplay =>
        _license.Type == LicenseType.Lifetime
            ? "Never"
            : _license.ExpiryDateUtc?.ToLocalTime().ToString("dd-MMM-yyyy") ?? "-";

    public bool CanDeactivate => _license.Status == LicenseStatus.Licensed;

    public string RestrictionMessage => _featureAccess.GetRestrictionMessage(_license);

    // --- Commands ---

    private async Task RefreshAsync()
    {
        // Only the error is cleared; a status message from an earlier activation stays visible
        // after a refresh.
        ErrorMessage = null;
        IsBusy = true;
        try
        {
            var result = await _licenseService.GetLicenseStatusAsync();
            _license = result;
            RaiseAllDisplayPropertiesChanged();
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task ActivateAsync()
    {
        ErrorMessage = null;
        StatusMessage = null;

        // An empty or whitespace key is rejected before IsBusy is set, so no service call happens
        // and the commands are never disabled.
        if (string.IsNullOrWhiteSpace(LicenseKeyInput))
        {
            ErrorMessage = "Please enter a license key.";
            return;
        }

        IsBusy = true;
        try
        {
            // A blank name or email is sent as null rather than as whitespace.
            var result = await _licenseService.ActivateLicenseAsync(
                LicenseKeyInput,
                string.IsNullOrWhiteSpace(CustomerNameInput) ? null : CustomerNameInput,
                string.IsNullOrWhiteSpace(CustomerEmailInput) ? null : CustomerEmailInput);

            // Success also requires a returned license; a success result without one is treated as
            // a failure, and its message is shown as an error.
            if (result.Success && result.License is not null)
            {
                _license = result.License;
                // The key input is cleared only on success, so a rejected key stays in the box to
                // be corrected.
                LicenseKeyInput = string.Empty;
                StatusMessage = result.Message;
                _dialogService.ShowInfo(result.Message, "License Activated");
                RaiseAllDisplayPropertiesChanged();
            }
            else
            {
                ErrorMessage = result.Message;
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task DeactivateAsync()
    {
        // Confirmation comes before the messages are cleared, so cancelling leaves the previous
        // status and error visible.
        var confirmed = _dialogService.Confirm(
            "This will remove the current license from this computer and revert Ixdevik to trial status. Continue?",
            "Deactivate License");

        if (!confirmed)
        {
            return;
        }

        ErrorMessage = null;
        StatusMessage = null;
        IsBusy = true;
        try
        {
            var result = await _licenseService.DeactivateLicenseAsync();

            if (result.Success && result.License is not null)
            {
                _license = result.License;
                StatusMessage = result.Message;
                RaiseAllDisplayPropertiesChanged();
            }
            else
            {
                ErrorMessage = result.Message;
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Must name every property computed from _license; one added above without a line here would
    /// not refresh in the view.
    /// </summary>
    private void RaiseAllDisplayPropertiesChanged()
    {
        OnPropertyChanged(nameof(StatusDisplay));
        OnPropertyChanged(nameof(IsTrialSection));
        OnPropertyChanged(nameof(IsLicensedSection));
        OnPropertyChanged(nameof(DaysRemaining));
        OnPropertyChanged(nameof(DaysRemainingDisplay));
        OnPropertyChanged(nameof(LicenseTypeDisplay));
        OnPropertyChanged(nameof(LicensedToDisplay));
        OnPropertyChanged(nameof(MaskedLicenseKeyDisplay));
        OnPropertyChanged(nameof(ExpiryDisplay));
        OnPropertyChanged(nameof(CanDeactivate));
        OnPropertyChanged(nameof(RestrictionMessage));
        DeactivateCommand.RaiseCanExecuteChanged();
    }

    // --- Helpers ---

    /// <summary>
    /// Shows only the last 4 characters of the key without its dashes,
    /// e.g. "IXDEVIK-ABCD-EFGH-JKLM-PQRS" => "IXDEVIK-****-****-****-PQRS".
    /// </summary>
    private static string MaskForDisplay(string? licenseKey)
    {
        // Null, empty or whitespace keys show "-", the same placeholder that LicensedToDisplay and
        // ExpiryDisplay use.
        if (string.IsNullOrWhiteSpace(licenseKey))
        {
            return "-";
        }

        // Keep only the characters between the dashes before masking.
        var payload = licenseKey.Replace("-", string.Empty);
        // Payloads of four characters or fewer show only "****", so a short key is never shown in
        // full; for example "AB-CD" becomes "ABCD" and is masked completely.
        if (payload.Length <= 4)
        {
            return "****";
        }

        // The range ^4.. takes the last four characters: "1234-5678" becomes payload "12345678"
        // and shows "5678" after the fixed masked prefix, however many groups the key had.
        var visible = payload[^4..];
        return $"IXDEVIK-****-****-****-{visible}";
    }
}
