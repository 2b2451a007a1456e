/*
 * Drives the product list screen, keeping Products filled from the product service according to
 * SearchText and ShowInactive and offering commands to add, edit, activate, deactivate and print.
 * LoadAsync runs after every filter change, the refresh command, and each accepted add or edit and
 * each status change. A version counter in LoadAsync stops overlapping loads from leaving stale
 * rows or clearing the loading flag early. Adding and editing go through a ProductEditViewModel
 * shown by the dialog service, and the list reloads only when that dialog returns true. Printing
 * turns the rows currently shown into text cells and hands them to ListPrintService.
 */
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Desktop.Services;
using System.Collections.ObjectModel;
using System.Linq;

namespace MiriBex.Desktop.ViewModels;

public class ProductListViewModel : ObservableObject
{
    private readonly IProductService _productService;
    private readonly IDialogService _dialogService;
    private readonly IReportDocumentRenderer _reportDocumentRenderer;
    private readonly ICompanySettingsService _companySettingsService;

    private string _searchText = string.Empty;
    private bool _showInactive;
    private ProductDto? _selectedProduct;
    private bool _isLoading;
    /// <summary>
    /// Incremented by each LoadAsync call and compared again after the await, to tell whether a
    /// newer load has started since.
    /// </summary>
    private int _loadVersion;

    public ProductListViewModel(IProductService productService, IDialogService dialogService, IReportDocumentRenderer reportDocumentRenderer, ICompanySettingsService companySettingsService)
    {
        _productService = productService;
        _dialogService = dialogService;
        _reportDocumentRenderer = reportDocumentRenderer;
        _companySettingsService = companySettingsService;
        Products = new ObservableCollection<ProductDto>();

        AddCommand = new RelayCommand(async () => await AddAsync());
        EditCommand = new RelayCommand(async () => await EditAsync(), () => SelectedProduct != null);
        DeactivateCommand = new RelayCommand(async () => await DeactivateAsync(),
            () => SelectedProduct is { IsActive: true });
        ActivateCommand = new RelayCommand(async () => await ActivateAsync(),
            () => SelectedProduct is { IsActive: false });
        RefreshCommand = new RelayCommand(async () => await LoadAsync());
        PrintCommand = new RelayCommand(async () => await PrintAsync());

        // The first load starts from the constructor without being awaited, so Products begins
        // empty and fills in when the service returns.
        _ = LoadAsync();
    }

    public ObservableCollection<ProductDto> Products { get; }

    public string SearchText
    {
        get => _searchText;
        set
        {
            // SetProperty's result gates the reload, so assigning the same text again does not
            // query the service.
            if (SetProperty(ref _searchText, value))
                _ = LoadAsync();
        }
    }

    public bool ShowInactive
    {
        get => _showInactive;
        set
        {
            if (SetProperty(ref _showInactive, value))
                _ = LoadAsync();
        }
    }

    public ProductDto? SelectedProduct
    {
        get => _selectedProduct;
        set
        {
            if (SetProperty(ref _selectedProduct, value))
            {
                // Each of these three predicates reads the selection or its IsActive flag, so all
                // three are re-queried whenever the selection changes.
                EditCommand.RaiseCanExecuteChanged();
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
            // Reads the filter values current when this call starts.
            var products = await _productService.GetAllAsync(ShowInactive, SearchText);
            // For example, typing "ab" starts loads 1 and 2; if load 1 returns last, it sees 1 !=
            // 2 and returns without touching Products.
            if (loadVersion != _loadVersion) return;
            // The collection is cleared and refilled in place because the property is get-only, so
            // bindings keep pointing at the same instance.
            Products.Clear();
            foreach (var p in products)
                Products.Add(p);
        }
        finally
        {
            // Checked again in finally so that a failed or superseded older load cannot clear
            // IsLoading while the newest load is still running.
            if (loadVersion == _loadVersion) IsLoading = false;
        }
    }

    private async Task AddAsync()
    {
        var vm = new ProductEditViewModel(_productService, null);
        // The result is nullable, and only an explicit true triggers a reload; false or null
        // leaves the list as it is.
        var result = _dialogService.ShowProductEdit(vm);
        if (result == true) await LoadAsync();
    }

    private async Task EditAsync()
    {
        if (SelectedProduct == null) return;
        // Passing the selected DTO makes the dialog start from its values and its Id, which puts
        // it in edit mode.
        var vm = new ProductEditViewModel(_productService, SelectedProduct);
        var result = _dialogService.ShowProductEdit(vm);
        if (result == true) await LoadAsync();
    }

    private async Task PrintAsync()
    {
        // The filter lines describe the current view on the printout, and the search line appears
        // only when the search text is not blank.
        var filters = new List<string>();
        if (!string.IsNullOrWhiteSpace(SearchText))
            filters.Add("Search: " + SearchText);
        filters.Add(ShowInactive ? "Includes Inactive Products/Services" : "Active Products/Services Only");

        var headers = new[] { "Code", "Name", "Type", "Unit", "Price", "Tax %", "Status" };
        // Rows come from the loaded Products rather than a fresh query, so the printout matches
        // the screen; N2 gives two decimals with group separators, for example 1234.5 becomes
        // "1,234.50" under an en-US culture.
        var rows = Products
            .Select(product => (IReadOnlyList<string>)new[]
            {
                product.Code, product.Name, product.ItemType.ToString(), product.Unit,
                product.SellingPrice.ToString("N2"), product.TaxRate.ToString("N2"),
                product.IsActive ? "Active" : "Inactive"
            })
            .ToList();
        await ListPrintService.PrintAsync(_reportDocumentRenderer, _dialogService, _companySettingsService,
            "Products", filters, headers, rows);
    }

    private async Task DeactivateAsync()
    {
        if (SelectedProduct == null) return;
        // Deactivation asks for confirmation first and stops if the user declines, while
        // ActivateAsync does not ask.
        if (!_dialogService.Confirm($"Deactivate \"{SelectedProduct.Name}\"?", "Deactivate Product")) return;
        await _productService.DeactivateAsync(SelectedProduct.Id);
        // The reload shows the changed status, or drops the row when inactive products are hidden.
        await LoadAsync();
    }

    private async Task ActivateAsync()
    {
        if (SelectedProduct == null) return;
        await _productService.ActivateAsync(SelectedProduct.Id);
        await LoadAsync();
    }
}
