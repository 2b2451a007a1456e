/*
 * Backs the settings screen: it loads the company settings into bindable properties, lets the user
 * edit them and writes them all back as one DTO on save. Four values the screen doesn't edit are
 * kept from the last load or save and sent back unchanged on the next save. IsBusy gates every
 * command. The logo goes through logo storage first, and only the path that storage returns is
 * kept here until the next save. The backup, licensing and about sections are child view models
 * built in the constructor that share the same dialog service.
 */
using MiriBex.Application;
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Desktop.Services;

namespace MiriBex.Desktop.ViewModels;

public class SettingsViewModel : ObservableObject
{
    private readonly ICompanySettingsService _companySettingsService;
    private readonly ICompanyLogoStorage _companyLogoStorage;
    private readonly IDialogService _dialogService;
    /// <summary>
    /// Id, business type, owner name and next invoice number have no editable property; they hold
    /// what the service last returned so SaveAsync can send them back. _id stays 0 and
    /// _nextInvoiceNumber stays 1 until a load finds settings or a save succeeds.
    /// </summary>
    private int _id;
    private string _businessType = string.Empty;
    private string _ownerName = string.Empty;
    private int _nextInvoiceNumber = 1;
    private string _businessName = string.Empty;
    private string _addressLine1 = string.Empty;
    private string _addressLine2 = string.Empty;
    private string _city = string.Empty;
    private string _state = string.Empty;
    private string _postalCode = string.Empty;
    private string _country = string.Empty;
    private string _phone = string.Empty;
    private string _email = string.Empty;
    private string _website = string.Empty;
    private string _taxNumber = string.Empty;
    private string _taxLabel = string.Empty;
    private string _currencyCode = string.Empty;
    private string _currencySymbol = string.Empty;
    /// <summary>
    /// These starting values, such as the "INV-" prefix and zero due days, stay on screen when
    /// GetAsync returns null.
    /// </summary>
    private string _invoicePrefix = "INV-";
    private int _defaultDueDays;
    private string _defaultNotes = string.Empty;
    private string _defaultTermsAndConditions = string.Empty;
    private string _invoiceFooter = string.Empty;
    private string _logoPath = null!;
    private string? _removedLogoPath;
    private string _errorMessage = string.Empty;
    private string? _statusMessage;
    private bool _isBusy;

    public SettingsViewModel(
        ICompanySettingsService companySettingsService,
        ICompanyLogoStorage companyLogoStorage,
        IDialogService dialogService,
        IBackupService backupService,
        ILicenseService licenseService,
        ILicenseFeatureAccess licenseFeatureAccess,
        IOnlineDeviceDeactivationService deviceDeactivationService)
    {
        _companySettingsService = companySettingsService;
        _companyLogoStorage = companyLogoStorage;
        _dialogService = dialogService;
        // The child view models get the same dialog service as this one, and neither LoadAsync nor
        // SaveAsync reloads them.
        BackupRestore = new BackupRestoreViewModel(backupService, dialogService);
        Licensing = new LicenseSettingsViewModel(
            licenseService,
            licenseFeatureAccess,
            dialogService,
            deviceDeactivationService);
        About = new AboutViewModel(licenseService);

        // Every can-execute predicate reads IsBusy, and RemoveLogo also reads HasLogo; the setters
        // of IsBusy and LogoPath call RaiseCanExecuteChanged so bound buttons re-evaluate.
        SaveCommand = new RelayCommand(async () => await SaveAsync(), () => !IsBusy);
        ReloadCommand = new RelayCommand(async () => await LoadAsync(), () => !IsBusy);
        ChooseLogoCommand = new RelayCommand(ChooseLogo, () => !IsBusy);
        RemoveLogoCommand = new RelayCommand(RemoveLogo, () => !IsBusy && HasLogo);

        // Loading starts only after all four commands exist, because LoadAsync sets IsBusy, and
        // later LogoPath, and those setters call RaiseCanExecuteChanged on the commands. The task
        // is discarded, so the constructor returns before the settings arrive and the properties
        // fill in through change notifications.
        _ = LoadAsync();
    }

    public BackupRestoreViewModel BackupRestore { get; }

    public LicenseSettingsViewModel Licensing { get; }

    public AboutViewModel About { get; }

    /// <summary>
    /// Raised only after the service's SaveAsync returns a result, so a validation failure never
    /// raises it.
    /// </summary>
    public event Action? SettingsSaved;

    public string BusinessName { get => _businessName; set => SetProperty(ref _businessName, value); }
    public string AddressLine1 { get => _addressLine1; set => SetProperty(ref _addressLine1, value); }
    public string AddressLine2 { get => _addressLine2; set => SetProperty(ref _addressLine2, value); }
    public string City { get => _city; set => SetProperty(ref _city, value); }
    public string State { get => _state; set => SetProperty(ref _state, value); }
    public string PostalCode { get => _postalCode; set => SetProperty(ref _postalCode, value); }
    public string Country { get => _country; set => SetProperty(ref _country, value); }
    public string Phone { get => _phone; set => SetProperty(ref _phone, value); }
    public string Email { get => _email; set => SetProperty(ref _email, value); }
    public string Website { get => _website; set => SetProperty(ref _website, value); }
    public string TaxNumber { get => _taxNumber; set => SetProperty(ref _taxNumber, value); }
    public string TaxLabel { get => _taxLabel; set => SetProperty(ref _taxLabel, value); }
    public string CurrencyCode { get => _currencyCode; set => SetProperty(ref _currencyCode, value); }
    public string CurrencySymbol { get => _currencySymbol; set => SetProperty(ref _currencySymbol, value); }
    public string InvoicePrefix { get => _invoicePrefix; set => SetProperty(ref _invoicePrefix, value); }
    public int DefaultDueDays { get => _defaultDueDays; set => SetProperty(ref _defaultDueDays, value); }
    public string DefaultNotes { get => _defaultNotes; set => SetProperty(ref _defaultNotes, value); }
    public string DefaultTermsAndConditions { get => _defaultTermsAndConditions; set => SetProperty(ref _defaultTermsAndConditions, value); }
    public string InvoiceFooter { get => _invoiceFooter; set => SetProperty(ref _invoiceFooter, value); }

    public string LogoPath
    {
        get => _logoPath;
        private set
        {
            // HasLogo is derived from LogoPath, so whenever SetProperty reports a new path,
            // HasLogo's notification and RemoveLogoCommand's can-execute are refreshed here.
            if (SetProperty(ref _logoPath, value))
            {
                OnPropertyChanged(nameof(HasLogo));
                RemoveLogoCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Null, empty and whitespace-only paths all count as no logo.
    /// </summary>
    public bool HasLogo => !string.IsNullOrWhiteSpace(LogoPath);

    public string ErrorMessage { get => _errorMessage; private set => SetProperty(ref _errorMessage, value); }

    public string? StatusMessage { get => _statusMessage; private set => SetProperty(ref _statusMessage, value); }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            // All four commands test !IsBusy, so each is requeried when the flag flips; only
            // LoadAsync and SaveAsync toggle it, and ChooseLogo and RemoveLogo never do.
            if (SetProperty(ref _isBusy, value))
            {
                SaveCommand.RaiseCanExecuteChanged();
                ReloadCommand.RaiseCanExecuteChanged();
                ChooseLogoCommand.RaiseCanExecuteChanged();
                RemoveLogoCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public RelayCommand SaveCommand { get; }

    public RelayCommand ReloadCommand { get; }

    public RelayCommand ChooseLogoCommand { get; }

    public RelayCommand RemoveLogoCommand { get; }

    /// <summary>
    /// Clears both messages, fetches the settings and copies every value into state. When the
    /// service returns null it returns early and leaves every current value as it was, and the
    /// finally still clears IsBusy.
    /// </summary>
    private async Task LoadAsync()
    {
        IsBusy = true;
        ErrorMessage = string.Empty;
        StatusMessage = null;
        _removedLogoPath = null;

        try
        {
            var settings = await _companySettingsService.GetAsync();
            if (settings is null)
            {
                return;
            }

            // These four are written to backing fields directly because no property exposes them,
            // so they raise no change notification.
            _id = settings.Id;
            _businessType = settings.BusinessType;
            _ownerName = settings.OwnerName;
            _nextInvoiceNumber = settings.NextInvoiceNumber;

            BusinessName = settings.BusinessName;
            AddressLine1 = settings.AddressLine1;
            AddressLine2 = settings.AddressLine2;
            City = settings.City;
            State = settings.State;
            PostalCode = settings.PostalCode;
            Country = settings.Country;
            Phone = settings.Phone;
            Email = settings.Email;
            Website = settings.Website;
            TaxNumber = settings.TaxNumber;
            TaxLabel = settings.TaxLabel;
            CurrencyCode = settings.CurrencyCode;
            CurrencySymbol = settings.CurrencySymbol;
            InvoicePrefix = settings.InvoicePrefix;
            DefaultDueDays = settings.DefaultDueDays;
            DefaultNotes = settings.DefaultNotes;
            DefaultTermsAndConditions = settings.DefaultTermsAndConditions;
            InvoiceFooter = settings.InvoiceFooter;
            // Assigned through the property so HasLogo and RemoveLogoCommand follow the loaded
            // path.
            LogoPath = settings.LogoPath;
        }
        catch (Exception ex)
        {
            ErrorMessage = "Could not load the settings: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Every value, edited or carried over, goes to the service in one DTO; nothing is saved field
    /// by field.
    /// </summary>
    private async Task SaveAsync()
    {
        ErrorMessage = string.Empty;
        StatusMessage = null;
        IsBusy = true;

        try
        {
            var dto = new CompanySettingsDto
            {
                Id = _id,
                BusinessName = BusinessName,
                BusinessType = _businessType,
                OwnerName = _ownerName,
                AddressLine1 = AddressLine1,
                AddressLine2 = AddressLine2,
                City = City,
                State = State,
                PostalCode = PostalCode,
                Country = Country,
                Phone = Phone,
                Email = Email,
                Website = Website,
                TaxNumber = TaxNumber,
                TaxLabel = TaxLabel,
                CurrencyCode = CurrencyCode,
                CurrencySymbol = CurrencySymbol,
                InvoicePrefix = InvoicePrefix,
                NextInvoiceNumber = _nextInvoiceNumber,
                LogoPath = LogoPath,
                InvoiceFooter = InvoiceFooter,
                DefaultDueDays = DefaultDueDays,
                DefaultNotes = DefaultNotes,
                DefaultTermsAndConditions = DefaultTermsAndConditions
            };

            // The returned DTO supplies only the Id and next invoice number kept for the next
            // save; the other properties keep what the user typed.
            var saved = await _companySettingsService.SaveAsync(dto);
            if (_removedLogoPath is not null && _removedLogoPath != LogoPath)
            {
                _companyLogoStorage.RemoveLogo(_removedLogoPath);
            }

            _removedLogoPath = null;
            _id = saved.Id;
            _nextInvoiceNumber = saved.NextInvoiceNumber;

            StatusMessage = "Settings saved.";
            SettingsSaved?.Invoke();
        }
        catch (ValidationException ex)
        {
            // Validation messages are joined with single spaces into one line: the errors "Name is
            // required." and "Email is invalid." become "Name is required. Email is invalid."
            ErrorMessage = string.Join(" ", ex.Errors);
        }
        catch (Exception ex)
        {
            ErrorMessage = "Could not save the settings: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Copies the picked image into logo storage and keeps the path storage returns, not the source
    /// path. A cancelled picker changes nothing, not even the error message. The new path reaches
    /// the saved settings only on the next save.
    /// </summary>
    private void ChooseLogo()
    {
        var sourcePath = _dialogService.PickImageFile();
        if (sourcePath is null)
        {
            return;
        }

        ErrorMessage = string.Empty;

        try
        {
            LogoPath = _companyLogoStorage.StoreLogo(sourcePath);
        }
        catch (ValidationException ex)
        {
            // On a validation failure LogoPath keeps its previous value.
            ErrorMessage = string.Join(" ", ex.Errors);
        }
    }

    /// <summary>
    /// Clearing the path disables RemoveLogoCommand through the LogoPath setter. The cleared path
    /// is written to the settings only when SaveAsync next runs, and storage removes the file only
    /// then.
    /// </summary>
    private void RemoveLogo()
    {
        _removedLogoPath = LogoPath;
        LogoPath = null!;
    }
}
