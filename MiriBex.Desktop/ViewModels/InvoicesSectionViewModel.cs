/*
 * Hosts the invoices area by swapping CurrentView between an invoice list and an invoice editor.
 * It holds every service both screens need and passes them on whenever it builds one. The list's
 * OpenInvoiceRequested event leads to OpenEdit, which for a new invoice checks the license first
 * and may show an error instead of the editor. The editor's RequestClose event leads to
 * ReturnToList, which builds a fresh list.
 */
using MiriBex.Application.Interfaces;
using MiriBex.Desktop.Services;

namespace MiriBex.Desktop.ViewModels;

public class InvoicesSectionViewModel : ObservableObject
{
    private readonly IInvoiceService _invoiceService;
    private readonly ICustomerService _customerService;
    private readonly IProductService _productService;
    private readonly IInvoiceCalculationService _calculationService;
    private readonly IPaymentService _paymentService;
    private readonly IInvoiceDocumentService _documentService;
    private readonly IInvoiceDocumentRenderer _documentRenderer;
    private readonly IDialogService _dialogService;
    private readonly ICompanySettingsService _companySettingsService;
    private readonly ILicenseService _licenseService;
    private readonly ILicenseFeatureAccess _licenseFeatureAccess;
    private readonly IReportDocumentRenderer _reportDocumentRenderer;

    private object? _currentView;

    public InvoicesSectionViewModel(
        IInvoiceService invoiceService,
        ICustomerService customerService,
        IProductService productService,
        IInvoiceCalculationService calculationService,
        IPaymentService paymentService,
        IInvoiceDocumentService documentService,
        IInvoiceDocumentRenderer documentRenderer,
        IDialogService dialogService,
        ICompanySettingsService companySettingsService,
        ILicenseService licenseService,
        ILicenseFeatureAccess licenseFeatureAccess,
        IReportDocumentRenderer reportDocumentRenderer)
    {
        _invoiceService = invoiceService;
        _customerService = customerService;
        _productService = productService;
        _calculationService = calculationService;
        _paymentService = paymentService;
        _documentService = documentService;
        _documentRenderer = documentRenderer;
        _dialogService = dialogService;
        _companySettingsService = companySettingsService;
        _licenseService = licenseService;
        _licenseFeatureAccess = licenseFeatureAccess;
        _reportDocumentRenderer = reportDocumentRenderer;
        // Assigned to the field rather than to CurrentView because nothing is bound during
        // construction, so no notification is needed.
        _currentView = CreateListViewModel();
    }

    public object? CurrentView
    {
        get => _currentView;
        private set => SetProperty(ref _currentView, value);
    }

    private InvoiceListViewModel CreateListViewModel()
    {
        // A new list view model starts loading its invoices in its own constructor, so each return
        // from the editor shows freshly loaded data; the old list and its filter values are
        // dropped.
        var listVm = new InvoiceListViewModel(_invoiceService, _dialogService, _reportDocumentRenderer, _companySettingsService);
        listVm.OpenInvoiceRequested += invoiceId => OpenEdit(invoiceId);
        return listVm;
    }

    /// <summary>
    /// async void because it is invoked from the event subscription, which has nothing to await it
    /// with.
    /// </summary>
    private async void OpenEdit(int? invoiceId)
    {
        // Only new invoices (null id) are checked against the license; opening an existing invoice
        // skips the check. A non-null message means creation is blocked, and the editor is not
        // shown.
        if (invoiceId is null)
        {
            var license = await _licenseService.GetLicenseStatusAsync();
            var message = _licenseFeatureAccess.GetInvoiceCreationBlockedMessage(license);
            if (message is not null)
            {
                _dialogService.ShowError(message);
                return;
            }
        }

        var editVm = new InvoiceEditViewModel(_invoiceService, _customerService, _productService, _calculationService, _paymentService, _documentService, _documentRenderer, _dialogService, _companySettingsService, _licenseService, _licenseFeatureAccess, invoiceId);
        // The close argument is ignored: every close goes back to a new list.
        editVm.RequestClose += _ => ReturnToList();
        CurrentView = editVm;
    }

    private void ReturnToList()
    {
        CurrentView = CreateListViewModel();
    }
}
