/*
 * Builds the application shell: a fixed list of navigation items, the page object for the selected
 * item, and a header showing the business name. The constructor only stores each service, which is
 * later handed to the page view model built for whichever section is selected. Selecting an item,
 * directly or through NavigateCommand, runs CreatePageFor and replaces CurrentPage with a newly
 * created view model, so a page keeps no state between visits. LoadAsync reads company settings
 * for the header and runs again whenever the settings page reports a save.
 */
using System.Collections.ObjectModel;
using MiriBex.Application.Interfaces;
using MiriBex.Desktop.Services;

namespace MiriBex.Desktop.ViewModels;

public class MainViewModel : ObservableObject
{
    /// <summary>
    /// These fields are only passed on to page view models; this class itself calls only the
    /// company settings service, in LoadAsync.
    /// </summary>
    private readonly ICompanySettingsService _companySettingsService;
    private readonly ICustomerService _customerService;
    private readonly IProductService _productService;
    private readonly IInvoiceService _invoiceService;
    private readonly IInvoiceCalculationService _invoiceCalculationService;
    private readonly IPaymentService _paymentService;
    private readonly ICustomerOutstandingService _customerOutstandingService;
    private readonly IDashboardService _dashboardService;
    private readonly IInvoiceDocumentService _documentService;
    private readonly IInvoiceDocumentRenderer _documentRenderer;
    private readonly IDialogService _dialogService;
    private readonly ICompanyLogoStorage _companyLogoStorage;
    private readonly IBackupService _backupService;
    private readonly ILicenseService _licenseService;
    private readonly ILicenseFeatureAccess _licenseFeatureAccess;
    private readonly IInvoiceReportService _invoiceReportService;
    private readonly ISalesReportService _salesReportService;
    private readonly IPaymentReportService _paymentReportService;
    private readonly IOutstandingReportService _outstandingReportService;
    private readonly IReportDocumentRenderer _reportDocumentRenderer;

    private NavItem _selectedNavItem;
    private object _currentPage;
    /// <summary>
    /// Shown until LoadAsync finds a non-blank business name in the company settings.
    /// </summary>
    private string _businessNameHeader = "Ixdevik";

    public MainViewModel(
        ICompanySettingsService companySettingsService,
        ICustomerService customerService,
        IProductService productService,
        IInvoiceService invoiceService,
        IInvoiceCalculationService invoiceCalculationService,
        IPaymentService paymentService,
        ICustomerOutstandingService customerOutstandingService,
        IDashboardService dashboardService,
        IInvoiceDocumentService documentService,
        IInvoiceDocumentRenderer documentRenderer,
        IDialogService dialogService,
        ICompanyLogoStorage companyLogoStorage,
        IBackupService backupService,
        ILicenseService licenseService,
        ILicenseFeatureAccess licenseFeatureAccess,
        IInvoiceReportService invoiceReportService,
        ISalesReportService salesReportService,
        IPaymentReportService paymentReportService,
        IOutstandingReportService outstandingReportService,
        IReportDocumentRenderer reportDocumentRenderer)
    {
        _companySettingsService = companySettingsService;
        _customerService = customerService;
        _productService = productService;
        _invoiceService = invoiceService;
        _invoiceCalculationService = invoiceCalculationService;
        _paymentService = paymentService;
        _customerOutstandingService = customerOutstandingService;
        _dashboardService = dashboardService;
        _documentService = documentService;
        _documentRenderer = documentRenderer;
        _dialogService = dialogService;
        _companyLogoStorage = companyLogoStorage;
        _backupService = backupService;
        _licenseService = licenseService;
        _licenseFeatureAccess = licenseFeatureAccess;
        _invoiceReportService = invoiceReportService;
        _salesReportService = salesReportService;
        _paymentReportService = paymentReportService;
        _outstandingReportService = outstandingReportService;
        _reportDocumentRenderer = reportDocumentRenderer;

        // Each Key picks the page in CreatePageFor, Label is the visible text and Icon is a
        // one-character string; the order here is the order of the list, and NavItems[0] below
        // makes the first entry the start page.
        NavItems = new ObservableCollection<NavItem>
        {
            new() { Key = "Dashboard", Label = "Dashboard", Icon = "\uE80F" },
            new() { Key = "Invoices", Label = "Invoices", Icon = "\uE9F9" },
            new() { Key = "Customers", Label = "Customers", Icon = "\uE77B" },
            new() { Key = "Products", Label = "Products", Icon = "\uE7B8" },
            new() { Key = "Payments", Label = "Payments", Icon = "\uE8C7" },
            new() { Key = "Reports", Label = "Reports", Icon = "\uE9D9" },
            new() { Key = "Backup", Label = "Backup", Icon = "\uE895" },
            new() { Key = "Settings", Label = "Settings", Icon = "\uE713" },
            new() { Key = "License", Label = "License", Icon = "\uE72E" }
        };

        // Written to the field, not the property, so no change event fires and no page is built
        // twice; the start page is created explicitly afterwards.
        _selectedNavItem = NavItems[0];
        // Parameters that are not a NavItem, including null, are ignored.
        NavigateCommand = new RelayCommand(param =>
        {
            if (param is NavItem item)
            {
                SelectedNavItem = item;
            }
        });

        // Done last so every service field is assigned before the first page view model is
        // constructed.
        CurrentPage = CreatePageFor(SelectedNavItem);
    }

    public ObservableCollection<NavItem> NavItems { get; }

    public RelayCommand NavigateCommand { get; }

    public string BusinessNameHeader
    {
        get => _businessNameHeader;
        // Set only by LoadAsync.
        private set => SetProperty(ref _businessNameHeader, value);
    }

    public NavItem SelectedNavItem
    {
        get => _selectedNavItem;
        set
        {
            // SetProperty returns false when the same item is selected again, so re-selecting the
            // current section keeps the existing page instead of rebuilding it.
            if (SetProperty(ref _selectedNavItem, value))
            {
                CurrentPage = CreatePageFor(value);
            }
        }
    }

    public object CurrentPage
    {
        get => _currentPage;
        private set => SetProperty(ref _currentPage, value);
    }

    /// <summary>
    /// A blank or missing name leaves the header as it is, which is the default string on first
    /// load or the last name read before a save.
    /// </summary>
    public async Task LoadAsync()
    {
        var settings = await _companySettingsService.GetAsync();
        if (settings is not null && !string.IsNullOrWhiteSpace(settings.BusinessName))
        {
            BusinessNameHeader = settings.BusinessName;
        }
    }

    /// <summary>
    /// Each call creates a new view model, so leaving and returning to a section starts it fresh.
    /// Every key listed in NavItems has an arm, so the fallback only serves an item with some other
    /// key, showing its label with a notice.
    /// </summary>
    private object CreatePageFor(NavItem item)
    {
        return item.Key switch
        {
            "Dashboard" => new DashboardViewModel(_dashboardService),
            "Customers" => new CustomerListViewModel(_customerService, _customerOutstandingService, _dialogService, _reportDocumentRenderer, _companySettingsService),
            "Products" => new ProductListViewModel(_productService, _dialogService, _reportDocumentRenderer, _companySettingsService),
            "Invoices" => new InvoicesSectionViewModel(
                _invoiceService,
                _customerService,
                _productService,
                _invoiceCalculationService,
                _paymentService,
                _documentService,
                _documentRenderer,
                _dialogService,
                _companySettingsService,
                _licenseService,
                _licenseFeatureAccess,
                _reportDocumentRenderer),
            "Payments" => new PaymentsListViewModel(_paymentService, _dialogService, _reportDocumentRenderer, _companySettingsService),
            "Reports" => CreateReportsViewModel(),
            "Settings" => CreateSettingsViewModel(),
            "Backup" => CreateBackupRestoreViewModel(),
            "License" => CreateLicenseSettingsViewModel(),
            _ => new PlaceholderPageViewModel(item.Label + " - coming in a later milestone"),
        };
    }

    private ReportsViewModel CreateReportsViewModel()
    {
        return new ReportsViewModel(
            _invoiceReportService,
            _salesReportService,
            _paymentReportService,
            _outstandingReportService,
            _customerService,
            _companySettingsService,
            _reportDocumentRenderer,
            _dialogService);
    }

    private SettingsViewModel CreateSettingsViewModel()
    {
        var settingsViewModel = new SettingsViewModel(
            _companySettingsService,
            _companyLogoStorage,
            _dialogService,
            _backupService,
            _licenseService,
            _licenseFeatureAccess);
        // Refreshes the shell header after settings are saved, so a changed business name shows
        // without restarting.
        settingsViewModel.SettingsSaved += async () => await LoadAsync();
        return settingsViewModel;
    }

    private BackupRestoreViewModel CreateBackupRestoreViewModel()
        => new(_backupService, _dialogService);

    private LicenseSettingsViewModel CreateLicenseSettingsViewModel()
        => new(_licenseService, _licenseFeatureAccess, _dialogService);
}

/// <summary>
/// Key is matched against the switch in CreatePageFor, so it must equal one of those strings
/// exactly to get a real page; required init members force all three to be set at creation and keep
/// them fixed.
/// </summary>
public class NavItem
{
    public required string Key { get; init; }
    public required string Label { get; init; }
    public required string Icon { get; init; }
}
