/*
 * Backs the customer list screen. LoadAsync fetches customers filtered by ShowInactive and
 * SearchText into Customers, and it runs on construction, on each filter change, on refresh and
 * after add, edit, activate or deactivate. Because these loads can overlap, a version counter lets
 * only the newest one write its results. SelectedCustomer decides which row commands are enabled,
 * and the edit and details actions open dialogs with child view models built here. Print uses the
 * rows already loaded and runs no new query.
 */
using System.Collections.ObjectModel;
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Desktop.Services;

namespace MiriBex.Desktop.ViewModels;

public class CustomerListViewModel : ObservableObject
{
    private readonly ICustomerService _customerService;
    private readonly ICustomerOutstandingService _customerOutstandingService;
    private readonly IDialogService _dialogService;
    private readonly IReportDocumentRenderer _reportDocumentRenderer;
    private readonly ICompanySettingsService _companySettingsService;
    private bool _showInactive;
    private CustomerDto? _selectedCustomer;
    private bool _isLoading;
    /// <summary>
    /// Incremented at the start of each load; after its await, a load compares its own number with
    /// this field to know whether it is still the latest.
    /// </summary>
    private int _loadVersion;
    private string _searchText = string.Empty;

    public CustomerListViewModel(
        ICustomerService customerService,
        ICustomerOutstandingService customerOutstandingService,
        IDialogService dialogService,
        IReportDocumentRenderer reportDocumentRenderer,
        ICompanySettingsService companySettingsService)
    {
        _customerService = customerService;
        _customerOutstandingService = customerOutstandingService;
        _dialogService = dialogService;
        _reportDocumentRenderer = reportDocumentRenderer;
        _companySettingsService = companySettingsService;
        Customers = new ObservableCollection<CustomerDto>();

        AddCommand = new RelayCommand(async () => await AddAsync());
        EditCommand = new RelayCommand(async () => await EditAsync(), () => SelectedCustomer is not null);
        ViewDetailsCommand = new RelayCommand(async () => await ViewDetailsAsync(), () => SelectedCustomer is not null);
        DeactivateCommand = new RelayCommand(async () => await DeactivateAsync(), () => SelectedCustomer?.IsActive == true);
        ActivateCommand = new RelayCommand(async () => await ActivateAsync(), () => SelectedCustomer?.IsActive == false);
        RefreshCommand = new RelayCommand(async () => await LoadAsync());
        PrintCommand = new RelayCommand(async () => await PrintAsync());

        _ = LoadAsync();
    }

    public ObservableCollection<CustomerDto> Customers { get; }

    public string SearchText
    {
        get => _searchText;
        set
        {
            // Every change to the text starts a new load; earlier loads keep running, but the
            // version check discards their results.
            if (SetProperty(ref _searchText, value))
            {
                _ = LoadAsync();
            }
        }
    }

    public bool ShowInactive
    {
        get => _showInactive;
        set
        {
            if (SetProperty(ref _showInactive, value))
            {
                _ = LoadAsync();
            }
        }
    }

    public CustomerDto? SelectedCustomer
    {
        get => _selectedCustomer;
        set
        {
            // Deactivate and Activate test opposite IsActive values, so a selected customer
            // enables exactly one of them and no selection enables neither.
            if (SetProperty(ref _selectedCustomer, value))
            {
                EditCommand.RaiseCanExecuteChanged();
                ViewDetailsCommand.RaiseCanExecuteChanged();
                DeactivateCommand.RaiseCanExecuteChanged();
                ActivateCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool IsLoading
    {
        get => _isLoading;
        private set => SetProperty(ref _isLoading, value);
    }

    public RelayCommand AddCommand { get; }

    public RelayCommand EditCommand { get; }

    public RelayCommand ViewDetailsCommand { get; }

    public RelayCommand DeactivateCommand { get; }

    public RelayCommand ActivateCommand { get; }

    public RelayCommand RefreshCommand { get; }

    public RelayCommand PrintCommand { get; }

    public async Task LoadAsync()
    {
        // Only the newest load fills in its results and clears the flag; an older one that finishes later is dropped.
        var loadVersion = ++_loadVersion;
        IsLoading = true;
        try
        {
            var customers = await _customerService.GetAllAsync(ShowInactive, SearchText);
            // For example, typing "ab" starts load 1 and then load 2. If load 1 returns after load
            // 2, 1 != 2, so its list is ignored.
            if (loadVersion != _loadVersion)
            {
                return;
            }

            // Clearing and re-adding keeps the same collection instance that the view is bound to.
            Customers.Clear();

            foreach (var customer in customers)
            {
                Customers.Add(customer);
            }
        }
        finally
        {
            // A superseded load leaves IsLoading alone, so the flag stays true until the newest
            // load ends.
            if (loadVersion == _loadVersion)
            {
                IsLoading = false;
            }
        }
    }

    private async Task AddAsync()
    {
        var editVm = new CustomerEditViewModel(_customerService, existing: null);
        var saved = _dialogService.ShowCustomerEdit(editVm);
        // ShowCustomerEdit returns a nullable bool, and only an explicit true triggers a reload;
        // false or null skips it.
        if (saved == true)
        {
            await LoadAsync();
        }
    }

    private async Task EditAsync()
    {
        if (SelectedCustomer is null)
        {
            return;
        }

        var editVm = new CustomerEditViewModel(_customerService, SelectedCustomer);
        var saved = _dialogService.ShowCustomerEdit(editVm);
        if (saved == true)
        {
            await LoadAsync();
        }
    }

    private async Task ViewDetailsAsync()
    {
        if (SelectedCustomer is null)
        {
            return;
        }

        // Re-fetches the customer so the details show current data; if no customer is found, the
        // list's copy is used instead.
        var freshCustomer = await _customerService.GetByIdAsync(SelectedCustomer.Id);
        var customer = freshCustomer ?? SelectedCustomer;
        // Passed on as returned; a null summary becomes zero totals in the details view model.
        var outstanding = await _customerOutstandingService.GetForCustomerAsync(customer.Id);
        _dialogService.ShowCustomerDetails(new CustomerDetailsViewModel(customer, outstanding));
    }

    private async Task DeactivateAsync()
    {
        if (SelectedCustomer is null)
        {
            return;
        }

        var confirmed = _dialogService.Confirm(
            $"Deactivate \"{SelectedCustomer.Name}\"? Their invoice history is kept.",
            "Deactivate Customer");

        if (!confirmed)
        {
            return;
        }

        // Reloads afterwards so the list shows the new status, or drops the customer when inactive
        // customers are hidden.
        await _customerService.DeactivateAsync(SelectedCustomer.Id);
        await LoadAsync();
    }

    private async Task ActivateAsync()
    {
        if (SelectedCustomer is null)
        {
            return;
        }

        await _customerService.ActivateAsync(SelectedCustomer.Id);
        await LoadAsync();
    }

    private async Task PrintAsync()
    {
        // Subtitles describe the active filters: a search line only when the search text is not
        // blank, then always one line for the inactive setting.
        var customSubtitles = new List<string>();

        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            customSubtitles.Add($"Search: {SearchText}");
        }

        customSubtitles.Add(ShowInactive ? "Includes Inactive Customers" : "Active Customers Only");

        var columns = new[] { "Code", "Name", "Company", "Phone", "Email", "Status" };
        // One string per column, in the same order as the headers in columns, with the status
        // turned into text.
        var rows = Customers
            .Select(customer => (IReadOnlyList<string>)new[]
            {
                customer.CustomerCode,
                customer.Name,
                customer.CompanyName,
                customer.Phone,
                customer.Email,
                customer.IsActive ? "Active" : "Inactive",
            })
            .ToList();

        // The shared print helper receives the title, subtitles, headers and rows; rendering and
        // dialogs go through the injected services.
        await ListPrintService.PrintAsync(
            _reportDocumentRenderer,
            _dialogService,
            _companySettingsService,
            "Customers",
            customSubtitles,
            columns,
            rows);
    }
}
