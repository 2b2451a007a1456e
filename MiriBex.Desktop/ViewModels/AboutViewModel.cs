/*
 * Exposes fixed product details plus a license status text for an about screen. The constructor
 * starts a background load that asks the license service for the current license and maps its
 * status to a display word, so LicenseStatusDisplay shows "-" until that load completes and raises
 * change notification.
 */
using MiriBex.Application.Interfaces;
using MiriBex.Shared;

namespace MiriBex.Desktop.ViewModels;

public class AboutViewModel : ObservableObject
{
    private readonly ILicenseService _licenseService;
    private string _licenseStatusDisplay = "-";

    public AboutViewModel(ILicenseService licenseService)
    {
        _licenseService = licenseService;
        _ = LoadAsync();
    }

    public string ProductName => "Ixdevik";

    public string ProductType => "Desktop Billing & Invoice Software";

    public string Version => ProductInfo.Version;

    public string Website => "https://ixdevik.example";

    public string Copyright => $"Copyright (c) {DateTime.Now.Year} Ixdevik. All rights reserved.";

    public string LicenseStatusDisplay
    {
        get => _licenseStatusDisplay;
        private set => SetProperty(ref _licenseStatusDisplay, value);
    }

    private async Task LoadAsync()
    {
        var license = await _licenseService.GetCurrentLicenseAsync();
        // A null license and any status not listed here both fall to "Unlicensed"; only the four
        // named statuses get their own word.
        LicenseStatusDisplay = license?.Status switch
        {
            MiriBex.Application.Licensing.LicenseStatus.Trial => "Trial",
            MiriBex.Application.Licensing.LicenseStatus.Licensed => "Licensed",
            MiriBex.Application.Licensing.LicenseStatus.Expired => "Expired",
            MiriBex.Application.Licensing.LicenseStatus.Invalid => "Invalid",
            _ => "Unlicensed",
        };
    }
}
