/*
 * Backs the company settings screen: it reads the single company profile from the settings service
 * into bindable properties, lets the user edit them, and sends them back as one DTO on save. The
 * id, business type, owner name and next invoice number have no public property; they are kept
 * from the last load so that a save writes them back unchanged. Choosing a logo stores the image
 * file at once and only changes the path, while removing a logo only clears the path and deletes
 * the old file after a later save succeeds. IsBusy disables all four commands while a load or save
 * runs, and the constructor starts the first load without awaiting it. The backup, licensing and
 * about child view models are built here and share the same dialog service.
 */
using System;
using System.Threading.Tasks;
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Application;
using MiriBex.Desktop.Services;

namespace MiriBex.Desktop.ViewModels;

public class SettingsViewModel : ObservableObject
{
    private readonly ICompanySettingsService _companySettingsService;
    private readonly ICompanyLogoStorage _companyLogoStorage;
    private readonly IDialogService _dialogService;

    private int _id;
    private int _defaultDueDays;
    private string? _logoPath;
    /// <summary>
    /// Path of a logo the user removed since the last load or save. Its file is deleted only after
    /// a successful save whose LogoPath differs from it, and a reload forgets it without deleting
    /// anything.
    /// </summary>
    private string? _removedLogoPath;
    private string? _statusMessage;
    private bool _isBusy;

    public BackupRestoreViewModel BackupRestore { get; }
    public LicenseSettingsViewModel Licensing { get; }
    public AboutViewModel About { get; }

    /// <summary>
    /// Raised only after the service accepted a save and the local id and invoice counter were
    /// refreshed; validation and other failures do not raise it.
    /// </summary>
    public event Action? SettingsSaved;

    /// <summary>
    /// These fields, like _id, are not bound to the view: LoadAsync fills them from the stored
    /// profile and SaveAsync sends them back, so editing the screen cannot change them.
    /// </summary>
    private string _businessType = string.Empty;
    private string _ownerName = string.Empty;
    /// <summary>
    /// Stays 1 until a load replaces it, so if no profile is stored a save sends 1 as the next
    /// invoice number.
    /// </summary>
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
    /// Field defaults matter when GetAsync returns null: LoadAsync then returns early and a first
    /// save sends these values, for example the prefix "INV-".
    /// </summary>
    private string _invoicePrefix = "INV-";
    private string _defaultNotes = string.Empty;
    private string _defaultTermsAndConditions = string.Empty;
    private string _invoiceFooter = string.Empty;
    private string _errorMessage = string.Empty;

    public SettingsViewModel(
        ICompanySettingsService companySettingsService,
        ICompanyLogoStorage companyLogoStorage,
        IDialogService dialogService,
        IBackupService backupService,
        ILicenseService licenseService,
        ILicenseFeatureAccess licenseFeatureAccess)
    {
        _companySettingsService = companySettingsService;
        _companyLogoStorage = companyLogoStorage;
        _dialogService = dialogService;
        BackupRestore = new BackupRestoreViewModel(backupService, dialogService);
        Licensing = new LicenseSettingsViewModel(licenseService, licenseFeatureAccess, dialogService);
        About = new AboutViewModel(licenseService);
        // Each CanExecute checks IsBusy, so a running load or save disables every command;
        // RemoveLogo also needs a logo path.
        SaveCommand = new RelayCommand(async () => await SaveAsync(), () => !IsBusy);
        ReloadCommand = new RelayCommand(async () => await LoadAsync(), () => !IsBusy);
        ChooseLogoCommand = new RelayCommand(ChooseLogo, () => !IsBusy);
        RemoveLogoCommand = new RelayCommand(RemoveLogo, () => !IsBusy && HasLogo);

        // Runs after the commands are created because the IsBusy setter calls
        // RaiseCanExecuteChanged on all four. The task is discarded, since a constructor cannot
        // await it; LoadAsync catches its own errors and reports them through ErrorMessage.
        _ = LoadAsync();
    }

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
    public string DefaultTermsAndConditions
    {
        get => _defaultTermsAndConditions;
        set => SetProperty(ref _defaultTermsAndConditions, value);
    }

    public string InvoiceFooter { get => _invoiceFooter; set => SetProperty(ref _invoiceFooter, value); }

    /// <summary>
    /// The setter is private, so the path changes only through LoadAsync, ChooseLogo or RemoveLogo;
    /// a real change also refreshes HasLogo and the enabled state of RemoveLogoCommand.
    /// </summary>
    public string? LogoPath
    {
        get => _logoPath;
        private set
        {
            if (SetProperty(ref _logoPath, value))
            {
                OnPropertyChanged(nameof(HasLogo));
                RemoveLogoCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// A whitespace-only path counts as no logo, which also disables RemoveLogoCommand.
    /// </summary>
    public bool HasLogo => !string.IsNullOrWhiteSpace(LogoPath);

    public string ErrorMessage { get => _errorMessage; private set => SetProperty(ref _errorMessage, value); }
    public string? StatusMessage { get => _statusMessage; private set => SetProperty(ref _statusMessage, value); }
    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            // Commands are re-queried only when the value actually changes, not on every
            // assignment.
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
    /// Clears the messages and forgets any pending logo removal before reading, so a reload
    /// discards unsaved edits, including a removal, and leaves the removed file on disk.
    /// </summary>
    private async Task LoadAsync()
    {
        IsBusy = true;
        ErrorMessage = string.Empty;
        StatusMessage = null;
        _removedLogoPath = null;
        try
        {
            var dto = await _companySettingsService.GetAsync();
            // With no stored profile every field keeps its current value and _id stays 0, so the
            // next save sends Id 0.
            if (dto is null)
            {
                return;
            }

            // Unbound fields are assigned directly; bound ones go through their properties so the
            // view is notified of each change.
            _id = dto.Id;
            _businessType = dto.BusinessType;
            _ownerName = dto.OwnerName;
            _nextInvoiceNumber = dto.NextInvoiceNumber;
            BusinessName = dto.BusinessName;
            AddressLine1 = dto.AddressLine1;
            AddressLine2 = dto.AddressLine2;
            City = dto.City;
            State = dto.State;
            PostalCode = dto.PostalCode;
            Country = dto.Country;
            Phone = dto.Phone;
            Email = dto.Email;
            Website = dto.Website;
            TaxNumber = dto.TaxNumber;
            TaxLabel = dto.TaxLabel;
            CurrencyCode = dto.CurrencyCode;
            CurrencySymbol = dto.CurrencySymbol;
            InvoicePrefix = dto.InvoicePrefix;
            DefaultDueDays = dto.DefaultDueDays;
            DefaultNotes = dto.DefaultNotes;
            DefaultTermsAndConditions = dto.DefaultTermsAndConditions;
            InvoiceFooter = dto.InvoiceFooter;
            LogoPath = dto.LogoPath;
        }
        catch (Exception ex)
        {
            // Any exception from the service ends up as a message here; fields assigned before the
            // failure keep their new values.
            ErrorMessage = "Could not load the settings: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Builds the DTO from the bound properties plus the unbound fields kept from the last load.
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

            // If this throws, nothing below runs: the removed logo file stays on disk and
            // _removedLogoPath stays set, so a later successful save still deletes it.
            var saved = await _companySettingsService.SaveAsync(dto);
            // The old file is deleted only when the saved path differs from it. Example: remove
            // logo A then choose B, and A is deleted after the save; if the newly chosen logo was
            // stored at A's path again, the file is in use and is kept.
            if (_removedLogoPath is not null && _removedLogoPath != LogoPath)
            {
                _companyLogoStorage.RemoveLogo(_removedLogoPath);
            }

            _removedLogoPath = null;
            // Taking the id from the result means that after a first save with Id 0 the next save
            // refers to the stored record; the invoice counter is also taken from the saved
            // result.
            _id = saved.Id;
            _nextInvoiceNumber = saved.NextInvoiceNumber;
            StatusMessage = "Settings saved.";
            SettingsSaved?.Invoke();
        }
        catch (ValidationException vex)
        {
            // Every validation error is joined with single spaces into one message line.
            ErrorMessage = string.Join(" ", vex.Errors);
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
    /// Cancelling the picker returns null and changes nothing. A picked image is stored at once,
    /// but the profile only points to it after a save.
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
            // Only ValidationException is caught here; any other exception from StoreLogo leaves
            // this method and LogoPath keeps its old value.
            LogoPath = _companyLogoStorage.StoreLogo(sourcePath);
        }
        catch (ValidationException vex)
        {
            ErrorMessage = string.Join(" ", vex.Errors);
        }
    }

    private void RemoveLogo()
    {
        // The stored file is deleted only once the cleared path is saved.
        _removedLogoPath = LogoPath;
        // Clearing the path also disables RemoveLogoCommand through the LogoPath setter.
        LogoPath = null;
    }
}
