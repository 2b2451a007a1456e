/*
 * Collects five business settings from the first-run form and saves them through the company
 * settings service together with fixed invoice numbering defaults. SaveCommand runs SaveAsync and
 * is disabled while a save is in progress. Listeners on SetupCompleted are told only after the
 * service accepts the settings, and validation failures stay on the form as a single message.
 */
using System;
using System.Threading.Tasks;
using MiriBex.Application;
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;

namespace MiriBex.Desktop.ViewModels
{
    public class FirstRunViewModel : ObservableObject
    {
        private readonly ICompanySettingsService _companySettingsService;

        /// <summary>
        /// Raised only after a successful save, never when validation fails.
        /// </summary>
        public event Action SetupCompleted;

        public FirstRunViewModel(ICompanySettingsService companySettingsService)
        {
            _companySettingsService = companySettingsService;
            SaveCommand = new RelayCommand(async () => await SaveAsync(), () => !IsSaving);
        }

        private string _businessName = string.Empty;
        public string BusinessName
        {
            get => _businessName;
            set => SetProperty(ref _businessName, value);
        }

        private string _country = string.Empty;
        public string Country
        {
            get => _country;
            set => SetProperty(ref _country, value);
        }

        private string _currencyCode = string.Empty;
        public string CurrencyCode
        {
            get => _currencyCode;
            set => SetProperty(ref _currencyCode, value);
        }

        private string _currencySymbol = string.Empty;
        public string CurrencySymbol
        {
            get => _currencySymbol;
            set => SetProperty(ref _currencySymbol, value);
        }

        private string _taxLabel = string.Empty;
        public string TaxLabel
        {
            get => _taxLabel;
            set => SetProperty(ref _taxLabel, value);
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            private set => SetProperty(ref _errorMessage, value);
        }

        private bool _isSaving;
        public bool IsSaving
        {
            get => _isSaving;
            private set => SetProperty(ref _isSaving, value);
        }

        public RelayCommand SaveCommand { get; }

        private async Task SaveAsync()
        {
            // Clears the message left by an earlier failed attempt.
            ErrorMessage = null;
            IsSaving = true;
            try
            {
                // Every first setup starts invoice numbering with the prefix "INV-" and number 1;
                // these two values are not taken from the form.
                await _companySettingsService.SaveAsync(new CompanySettingsDto
                {
                    BusinessName = BusinessName,
                    Country = Country,
                    CurrencyCode = CurrencyCode,
                    CurrencySymbol = CurrencySymbol,
                    TaxLabel = TaxLabel,
                    InvoicePrefix = "INV-",
                    NextInvoiceNumber = 1
                });

                SetupCompleted?.Invoke();
            }
            catch (ValidationException ex)
            {
                ErrorMessage = string.Join(" ", ex.Errors);
            }
            finally
            {
                IsSaving = false;
            }
        }
    }
}
