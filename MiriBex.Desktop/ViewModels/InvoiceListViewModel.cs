/*
 * Shows a filtered list of invoices and offers commands to create, open, void, refresh and print
 * them. Changing SearchText, FromDate or ToDate starts LoadAsync without awaiting it. LoadAsync
 * asks the invoice service for matching rows and replaces the contents of Invoices, and a version
 * counter stops an older, slower load from overwriting a newer one. Opening or creating an invoice
 * is not handled here: the OpenInvoiceRequested event hands the id, or null for a new invoice, to
 * whatever subscribed. Voiding confirms with the user, calls the service and reloads, and printing
 * turns the rows already in Invoices into text for the list print service.
 */
using System.Collections.ObjectModel;
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Desktop.Services;

namespace MiriBex.Desktop.ViewModels;

public class InvoiceListViewModel : ObservableObject
{
    private readonly IInvoiceService _invoiceService;
    private readonly IDialogService _dialogService;
    private readonly IReportDocumentRenderer _reportDocumentRenderer;
    private readonly ICompanySettingsService _companySettingsService;

    private string _searchText = string.Empty;
    private DateTime? _fromDate;
    private DateTime? _toDate;
    private InvoiceListItemDto? _selectedInvoice;
    private bool _isLoading;
    /// <summary>
    /// Counts LoadAsync calls; each load keeps the number it took and compares it after the await
    /// to know whether it is still the newest.
    /// </summary>
    private int _loadVersion;

    /// <summary>Requests that the host open an invoice edit view (null = new).</summary>
    public event Action<int?>? OpenInvoiceRequested;

    public InvoiceListViewModel(IInvoiceService invoiceService, IDialogService dialogService, IReportDocumentRenderer reportDocumentRenderer, ICompanySettingsService companySettingsService)
    {
        _invoiceService = invoiceService;
        _dialogService = dialogService;
        _reportDocumentRenderer = reportDocumentRenderer;
        _companySettingsService = companySettingsService;

        Invoices = [];

        NewInvoiceCommand = new RelayCommand(() => OpenInvoiceRequested?.Invoke(null));
        // Open and Void are enabled only with a selection; the SelectedInvoice setter re-raises
        // their CanExecute so the commands follow the selection.
        OpenInvoiceCommand = new RelayCommand(() => OpenInvoiceRequested?.Invoke(SelectedInvoice?.Id), () => SelectedInvoice is not null);
        VoidCommand = new RelayCommand(async () => await VoidAsync(), () => SelectedInvoice is not null);
        RefreshCommand = new RelayCommand(async () => await LoadAsync());
        PrintCommand = new RelayCommand(async () => await PrintAsync());

        // The first load starts from the constructor and is not awaited, so Invoices is empty when
        // construction returns and fills once the service answers.
        _ = LoadAsync();
    }

    public ObservableCollection<InvoiceListItemDto> Invoices { get; }

    public string SearchText
    {
        get => _searchText;
        set
        {
            if (SetProperty(ref _searchText, value))
            {
                // Each change starts a new load; earlier loads still running are not cancelled,
                // only ignored when they finish, through _loadVersion.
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

    public InvoiceListItemDto? SelectedInvoice
    {
        get => _selectedInvoice;
        set
        {
            if (SetProperty(ref _selectedInvoice, value))
            {
                OpenInvoiceCommand.RaiseCanExecuteChanged();
                VoidCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool IsLoading
    {
        get => _isLoading;
        private set => SetProperty(ref _isLoading, value);
    }

    public RelayCommand NewInvoiceCommand { get; }

    public RelayCommand OpenInvoiceCommand { get; }

    public RelayCommand VoidCommand { get; }

    public RelayCommand RefreshCommand { get; }

    public RelayCommand PrintCommand { get; }

    public async Task LoadAsync()
    {
        // Only the newest load fills in its results and clears the flag; an older one that finishes later is dropped.
        var loadVersion = ++_loadVersion;
        // Example: a search change starts load 1, then a date change starts load 2 while load 1 is
        // pending. If load 1 returns last, it sees 1 != 2 and leaves both Invoices and IsLoading
        // as load 2 set them.
        IsLoading = true;
        try
        {
            var invoices = await _invoiceService.GetAllAsync(FromDate, ToDate, SearchText);
            if (loadVersion != _loadVersion)
            {
                return;
            }

            // Clear then Add keeps the same ObservableCollection instance the view is bound to,
            // since Invoices has no setter.
            Invoices.Clear();
            foreach (var invoice in invoices)
            {
                Invoices.Add(invoice);
            }
        }
        finally
        {
            // If the service throws, control still passes through here, and the flag is cleared
            // only when this load is the newest.
            if (loadVersion == _loadVersion)
            {
                IsLoading = false;
            }
        }
    }

    private async Task VoidAsync()
    {
        if (SelectedInvoice is null)
        {
            return;
        }

        if (!_dialogService.Confirm(
                $"Void invoice {SelectedInvoice.InvoiceNumber}? This cannot be undone; the invoice number is never reused.",
                "Void Invoice"))
        {
            return;
        }

        // The list is reloaded after voiding, so the row shows the status the service now holds
        // instead of being edited in place.
        await _invoiceService.VoidAsync(SelectedInvoice.Id);
        await LoadAsync();
    }

    private async Task PrintAsync()
    {
        // Only the criteria actually set become filter lines for the printout; with no search text
        // and no dates the list stays empty.
        var filters = new List<string>();
        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            filters.Add($"Search: {SearchText}");
        }

        if (FromDate is not null)
        {
            // Filter dates use a fixed day-month-year pattern, while the row dates below use the
            // culture's short date format "d".
            filters.Add($"From: {FromDate.Value:dd-MMM-yyyy}");
        }

        if (ToDate is not null)
        {
            filters.Add($"To: {ToDate.Value:dd-MMM-yyyy}");
        }

        var headers = new[] { "Invoice #", "Date", "Due", "Customer", "Total", "Balance", "Status", "Payment" };
        // Rows come from the invoices already loaded, not fetched again, so the printout matches
        // the list on screen. Each row is an eight-string array in the same order as headers, cast
        // to IReadOnlyList<string>.
        var rows = Invoices
            .Select(invoice => (IReadOnlyList<string>)new[]
            {
                invoice.InvoiceNumber,
                invoice.InvoiceDate.ToString("d"),
                invoice.DueDate.ToString("d"),
                invoice.CustomerName,
                invoice.TotalAmount.ToString("N2"),
                invoice.BalanceAmount.ToString("N2"),
                invoice.Status.ToString(),
                invoice.PaymentStatus.ToString()
            })
            .ToList();

        await ListPrintService.PrintAsync(
            _reportDocumentRenderer,
            _dialogService,
            _companySettingsService,
            "Invoices",
            filters,
            headers,
            rows);
    }
}
