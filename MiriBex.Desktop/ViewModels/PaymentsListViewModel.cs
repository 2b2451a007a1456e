/*
 * Lists payments across all invoices, filtered by invoice number text, a date range and a payment
 * method. Each filter setter starts a new LoadAsync without awaiting it, and the version counter
 * lets the last-started search decide what is shown. ClearFiltersAsync resets all filters through
 * their fields so only one search runs, and PrintAsync sends the rows currently in Payments, plus
 * a line per active filter, to the shared list printer.
 */
using System.Collections.ObjectModel;
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Desktop.Converters;
using MiriBex.Desktop.Services;
using MiriBex.Domain.Entities;
using MiriBex.Shared.Constants;

namespace MiriBex.Desktop.ViewModels;

public class PaymentsListViewModel : ObservableObject
{
    private readonly IPaymentService _paymentService;
    private readonly IDialogService _dialogService;
    private readonly IReportDocumentRenderer _reportDocumentRenderer;
    private readonly ICompanySettingsService _companySettingsService;

    private string _invoiceNumberSearch = string.Empty;
    private DateTime? _fromDate;
    private DateTime? _toDate;
    private PaymentMethod? _selectedMethod;
    private bool _isLoading;
    /// <summary>
    /// Incremented by every LoadAsync; each load compares its own number against it to learn
    /// whether a newer load has started.
    /// </summary>
    private int _loadVersion;

    public PaymentsListViewModel(
        IPaymentService paymentService,
        IDialogService dialogService,
        IReportDocumentRenderer reportDocumentRenderer,
        ICompanySettingsService companySettingsService)
    {
        _paymentService = paymentService;
        _dialogService = dialogService;
        _reportDocumentRenderer = reportDocumentRenderer;
        _companySettingsService = companySettingsService;

        Payments = new ObservableCollection<PaymentDto>();
        // The leading null entry lets the user pick no method, which is passed to SearchAsync as
        // null.
        Methods = new ObservableCollection<PaymentMethod?> { null };
        foreach (var method in Enum.GetValues<PaymentMethod>())
        {
            Methods.Add(method);
        }

        RefreshCommand = new RelayCommand(async () => await LoadAsync());
        ClearFiltersCommand = new RelayCommand(async () => await ClearFiltersAsync());
        PrintCommand = new RelayCommand(async () => await PrintAsync());

        // Started without awaiting so the constructor returns at once; the list fills when the
        // search completes.
        _ = LoadAsync();
    }

    public ObservableCollection<PaymentDto> Payments { get; }

    public ObservableCollection<PaymentMethod?> Methods { get; }

    public string InvoiceNumberSearch
    {
        get => _invoiceNumberSearch;
        set
        {
            if (SetProperty(ref _invoiceNumberSearch, value))
            {
                // Each change to the text starts another search; the version check keeps only the
                // last one's results.
                _ = LoadAsync();
            }
        }
    }

    public DateTime? FromDate
    {
        get => _fromDate;
        set
        {
            if (SetProperty(ref _fromDate, value))
            {
                _ = LoadAsync();
            }
        }
    }

    public DateTime? ToDate
    {
        get => _toDate;
        set
        {
            if (SetProperty(ref _toDate, value))
            {
                _ = LoadAsync();
            }
        }
    }

    public PaymentMethod? SelectedMethod
    {
        get => _selectedMethod;
        set
        {
            if (SetProperty(ref _selectedMethod, value))
            {
                _ = LoadAsync();
            }
        }
    }

    public bool IsLoading
    {
        get => _isLoading;
        private set => SetProperty(ref _isLoading, value);
    }

    public RelayCommand RefreshCommand { get; }

    public RelayCommand ClearFiltersCommand { get; }

    public RelayCommand PrintCommand { get; }

    public async Task LoadAsync()
    {
        // Only the newest load fills in its results and clears the flag; an older one that finishes later is dropped.
        var loadVersion = ++_loadVersion;
        IsLoading = true;
        try
        {
            var results = await _paymentService.SearchAsync(
                string.IsNullOrWhiteSpace(InvoiceNumberSearch) ? null : InvoiceNumberSearch,
                FromDate,
                ToDate,
                SelectedMethod);
            if (loadVersion != _loadVersion)
            {
                return;
            }

            Payments.Clear();
            foreach (var payment in results)
            {
                Payments.Add(payment);
            }
        }
        finally
        {
            // For the newest load the flag is cleared even when the search throws.
            if (loadVersion == _loadVersion)
            {
                IsLoading = false;
            }
        }
    }

    private async Task ClearFiltersAsync()
    {
        // Fields are written directly because the property setters would each start a search, four
        // in all; notices are raised by hand and a single load follows.
        _invoiceNumberSearch = string.Empty;
        _fromDate = null;
        _toDate = null;
        _selectedMethod = null;

        OnPropertyChanged(nameof(InvoiceNumberSearch));
        OnPropertyChanged(nameof(FromDate));
        OnPropertyChanged(nameof(ToDate));
        OnPropertyChanged(nameof(SelectedMethod));

        await LoadAsync();
    }

    private async Task PrintAsync()
    {
        var filterSummary = new List<string>();
        if (!string.IsNullOrWhiteSpace(InvoiceNumberSearch))
        {
            filterSummary.Add($"Invoice: {InvoiceNumberSearch}");
        }

        if (FromDate is not null)
        {
            // Dates print as day, abbreviated month name and four-digit year, with month names
            // from the current culture.
            filterSummary.Add($"From: {FromDate:dd-MMM-yyyy}");
        }

        if (ToDate is not null)
        {
            filterSummary.Add($"To: {ToDate:dd-MMM-yyyy}");
        }

        if (SelectedMethod is not null)
        {
            filterSummary.Add($"Method: {PaymentMethodToFriendlyNameConverter.Friendly(SelectedMethod.Value)}");
        }

        var headers = new[] { "Invoice", "Date", "Method", "Reference", "Amount" };
        // Rows come from the payments already loaded, so the printout matches the list on screen
        // rather than running a fresh query; amounts use N2, so 1234.5 prints as 1,234.50 under a
        // culture with comma grouping and point decimals.
        var rows = Payments.Select(payment => (IReadOnlyList<string>)
        [
            payment.InvoiceNumber,
            payment.PaymentDate.ToString("d"),
            PaymentMethodToFriendlyNameConverter.Friendly(payment.PaymentMethod),
            payment.Reference,
            payment.Amount.ToString("N2")
        ]).ToList();

        // The Payments title, filter lines, headers and rows are passed on together; the five
        // headers line up with the five cells built for each row.
        await ListPrintService.PrintAsync(
            _reportDocumentRenderer,
            _dialogService,
            _companySettingsService,
            "Payments",
            filterSummary,
            headers,
            rows);
    }
}
