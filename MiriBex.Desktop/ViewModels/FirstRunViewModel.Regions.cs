/*
 * Collects business details on first run and saves them through the company settings service,
 * together with a fixed invoice prefix and a starting invoice number of 1. SaveCommand runs the
 * save and has a can-execute condition of not IsSaving. After a successful save, SetupCompleted is
 * raised. A ValidationException instead fills ErrorMessage and skips the event. Other exceptions
 * are not caught here.
 */
using MiriBex.Application;
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;

namespace MiriBex.Desktop.ViewModels;

public class FirstRunViewModel : ObservableObject
{
    #region Fields

    private readonly ICompanySettingsService _companySettingsService;
    private string _businessName = string.Empty;
    private string _country = string.Empty;
    private string _currencyCode = string.Empty;
    private string _currencySymbol = string.Empty;
    private string _taxLabel = string.Empty;
    private string? _errorMessage;
    private bool _isSaving;

    #endregion

    #region Properties

    public string BusinessName   { get => _businessName;   set => SetProperty(ref _businessName,   value); }
    public string Country        { get => _country;        set => SetProperty(ref _country,        value); }
    public string CurrencyCode   { get => _currencyCode;   set => SetProperty(ref _currencyCode,   value); }
    public string CurrencySymbol { get => _currencySymbol; set => SetProperty(ref _currencySymbol, value); }
    public string TaxLabel       { get => _taxLabel;       set => SetProperty(ref _taxLabel,       value); }
    public string? ErrorMessage  { get => _errorMessage;   private set => SetProperty(ref _errorMessage, value); }
    public bool   IsSaving       { get => _isSaving;       private set => SetProperty(ref _isSaving,   value); }

    #endregion

    #region Commands

    public RelayCommand SaveCommand { get; }

    #endregion

    #region Constructor

    public FirstRunViewModel(ICompanySettingsService companySettingsService)
    {
        _companySettingsService = companySettingsService;
        SaveCommand = new RelayCommand(async () => await SaveAsync(), () => !IsSaving);
    }

    #endregion

    #region Events

    /// <summary>
    /// Raised only after the settings have been saved without a validation error.
    /// </summary>
    public event Action? SetupCompleted;

    #endregion

    #region Private methods

    private async Task SaveAsync()
    {
        // Clears any earlier error so a retry does not show a stale message.
        ErrorMessage = null;
        IsSaving = true;
        try
        {
            // The prefix and next number are not user inputs; every first-run save uses "INV-" and
            // starts numbering at 1.
            await _companySettingsService.SaveAsync(new CompanySettingsDto
            {
                BusinessName   = BusinessName,
                Country        = Country,
                CurrencyCode   = CurrencyCode,
                CurrencySymbol = CurrencySymbol,
                TaxLabel       = TaxLabel,
                InvoicePrefix  = "INV-",
                NextInvoiceNumber = 1
            });

            SetupCompleted?.Invoke();
        }
        catch (ValidationException ex)
        {
            // Joins the messages with single spaces, so the errors "Name required" and "Currency
            // required" become "Name required Currency required".
            ErrorMessage = string.Join(" ", ex.Errors);
        }
        finally
        {
            // Reset in every case, so the save command's condition allows another attempt.
            IsSaving = false;
        }
    }

    #endregion
}
