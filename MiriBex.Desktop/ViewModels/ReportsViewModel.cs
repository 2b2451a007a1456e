/*
 * Drives a desktop reports screen: the user picks a report type and filters, and the view model
 * fetches rows from the report services, formats them into display rows and summary cards, and can
 * render the result to a PDF and print it. The constructor starts an unawaited load of company
 * settings and the customer list, so currency symbol, company name and the customer picker fill in
 * after the object exists. Changing the report type clears earlier output and raises ColumnsNeeded
 * so the view can rebuild its grid columns. Generation and printing share IsBusy, which disables
 * all three commands while either runs.
 */
using MiriBex.Application;
using MiriBex.Application.DTOs;
using MiriBex.Application.DTOs.Reports;
using MiriBex.Application.Documents;
using MiriBex.Application.Formatting;
using MiriBex.Application.Interfaces;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MiriBex.Domain.Entities;
using MiriBex.Desktop.Services;

namespace MiriBex.Desktop.ViewModels;

/// <summary>
/// Holds everything the reports screen binds to. Rows is typed as object because each report adds a
/// different display-row class; the view learns which columns to show only through the
/// ColumnsNeeded event.
/// </summary>
public class ReportsViewModel : ObservableObject
{
    private readonly IInvoiceReportService _invoiceReportService;
    private readonly ISalesReportService _salesReportService;
    private readonly IPaymentReportService _paymentReportService;
    private readonly IOutstandingReportService _outstandingReportService;
    private readonly ICustomerService _customerService;
    private readonly ICompanySettingsService _companySettingsService;
    private readonly IReportDocumentRenderer _reportDocumentRenderer;
    private readonly IDialogService _dialogService;
    private ReportType _selectedReportType;
    /// <summary>
    /// The default range runs from the first day of the current month to today, for example 1 to 17
    /// of the month when today is the 17th. ResetAsync restores these same defaults.
    /// </summary>
    private DateTime? _fromDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateTime? _toDate = DateTime.Today;
    private DateTime? _asOfDate = DateTime.Today;
    /// <summary>
    /// Either the "All Customers" entry with Id 0 or a real customer; SelectedCustomerId turns the
    /// Id 0 entry into no customer filter.
    /// </summary>
    private CustomerDto? _selectedCustomer;
    private InvoiceReportStatusFilter _selectedStatusFilter;
    private PaymentMethod? _selectedPaymentMethod;
    private bool _includeVoidInvoicePayments;
    private bool _isBusy;
    /// <summary>
    /// Separates "no report generated yet" from "generated but empty", which IsEmpty and PrintAsync
    /// both depend on.
    /// </summary>
    private bool _hasGeneratedOnce;
    /// <summary>
    /// These three are filled by InitializeAsync; until it finishes, amounts are formatted with an
    /// empty currency symbol and the printed header has an empty company name and address.
    /// </summary>
    private string _currencySymbol = string.Empty;
    private string _companyName = string.Empty;
    private string _companyAddress = string.Empty;
    private string _validationMessage = string.Empty;

    public ReportsViewModel(
        IInvoiceReportService invoiceReportService,
        ISalesReportService salesReportService,
        IPaymentReportService paymentReportService,
        IOutstandingReportService outstandingReportService,
        ICustomerService customerService,
        ICompanySettingsService companySettingsService,
        IReportDocumentRenderer reportDocumentRenderer,
        IDialogService dialogService)
    {
        _invoiceReportService = invoiceReportService;
        _salesReportService = salesReportService;
        _paymentReportService = paymentReportService;
        _outstandingReportService = outstandingReportService;
        _customerService = customerService;
        _companySettingsService = companySettingsService;
        _reportDocumentRenderer = reportDocumentRenderer;
        _dialogService = dialogService;

        // The pickers list every enum value, so adding an enum member makes it selectable without
        // changes here.
        ReportTypes = new ObservableCollection<ReportType>(Enum.GetValues<ReportType>());
        StatusFilters = new ObservableCollection<InvoiceReportStatusFilter>(Enum.GetValues<InvoiceReportStatusFilter>());

        // The leading null entry stands for "any payment method"; it is passed on to the payment
        // service as null, and BuildFilterLines prints it as "All".
        PaymentMethods = new ObservableCollection<PaymentMethod?>();
        PaymentMethods.Add(null);
        foreach (var method in Enum.GetValues<PaymentMethod>())
        {
            PaymentMethods.Add(method);
        }

        Customers = new ObservableCollection<CustomerDto>();
        Rows = new ObservableCollection<object>();
        SummaryCards = new ObservableCollection<ReportSummaryCard>();

        // Each command can run only while IsBusy is false; the IsBusy setter raises
        // CanExecuteChanged so the buttons update.
        GenerateCommand = new RelayCommand(async () => await GenerateAsync(), () => !IsBusy);
        ResetCommand = new RelayCommand(async () => await ResetAsync(), () => !IsBusy);
        PrintCommand = new RelayCommand(async () => await PrintAsync(), () => !IsBusy);

        // Not awaited, so the constructor returns before settings and customers are loaded;
        // InitializeAsync catches its own exceptions and shows them through ValidationMessage.
        _ = InitializeAsync();
    }

    public ObservableCollection<ReportType> ReportTypes { get; }
    public ObservableCollection<InvoiceReportStatusFilter> StatusFilters { get; }
    public ObservableCollection<PaymentMethod?> PaymentMethods { get; }
    public ObservableCollection<CustomerDto> Customers { get; }
    public ObservableCollection<object> Rows { get; }
    public ObservableCollection<ReportSummaryCard> SummaryCards { get; }

    /// <summary>
    /// Raised with the report type whose columns the grid should show; GenerateAsync passes
    /// ColumnsReportType, which can differ from SelectedReportType.
    /// </summary>
    public event Action<ReportType>? ColumnsNeeded;

    public ReportType SelectedReportType
    {
        get => _selectedReportType;
        set
        {
            // Runs only when SetProperty reports a change, so picking the type that is already
            // selected keeps the current rows.
            if (SetProperty(ref _selectedReportType, value))
            {
                Rows.Clear();
                SummaryCards.Clear();
                ValidationMessage = string.Empty;
                // Clearing this flag keeps IsEmpty false until the new type has been generated, so
                // the screen does not claim "no results" for a report that has not been run.
                _hasGeneratedOnce = false;
                OnPropertyChanged(nameof(IsEmpty));
                RaiseFilterVisibilityChanged();
                // Uses the raw selected type; the Void status filter's column switch is applied
                // only when a report is generated.
                ColumnsNeeded?.Invoke(value);
            }
        }
    }

    public DateTime? FromDate
    {
        get => _fromDate;
        set => SetProperty(ref _fromDate, value);
    }

    public DateTime? ToDate
    {
        get => _toDate;
        set => SetProperty(ref _toDate, value);
    }

    public DateTime? AsOfDate
    {
        get => _asOfDate;
        set => SetProperty(ref _asOfDate, value);
    }

    public CustomerDto? SelectedCustomer
    {
        get => _selectedCustomer;
        set => SetProperty(ref _selectedCustomer, value);
    }

    public InvoiceReportStatusFilter SelectedStatusFilter
    {
        get => _selectedStatusFilter;
        set => SetProperty(ref _selectedStatusFilter, value);
    }

    public PaymentMethod? SelectedPaymentMethod
    {
        get => _selectedPaymentMethod;
        set => SetProperty(ref _selectedPaymentMethod, value);
    }

    public bool IncludeVoidInvoicePayments
    {
        get => _includeVoidInvoicePayments;
        set => SetProperty(ref _includeVoidInvoicePayments, value);
    }

    public string ValidationMessage
    {
        get => _validationMessage;
        private set
        {
            // IsEmpty depends on the message, so a change here must also notify it.
            if (SetProperty(ref _validationMessage, value))
            {
                OnPropertyChanged(nameof(IsEmpty));
            }
        }
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value))
            {
                // PrintCommand is tested for null because it is assigned after the other two in
                // the constructor.
                GenerateCommand.RaiseCanExecuteChanged();
                ResetCommand.RaiseCanExecuteChanged();
                PrintCommand?.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// True only after a generation attempt that produced no validation message, no rows and no
    /// cards; summary-only reports such as the sales summary add cards but no rows and so never
    /// count as empty.
    /// </summary>
    public bool IsEmpty => _hasGeneratedOnce && string.IsNullOrEmpty(ValidationMessage) && Rows.Count == 0 && SummaryCards.Count == 0;

    /// <summary>
    /// Only the two outstanding reports use a single as-of date instead of a range; these two
    /// properties are always opposites.
    /// </summary>
    public bool ShowDateRangeFilter => SelectedReportType != ReportType.CustomerOutstanding
                                       && SelectedReportType != ReportType.OutstandingAging;

    public bool ShowAsOfDateFilter => SelectedReportType == ReportType.CustomerOutstanding
                                      || SelectedReportType == ReportType.OutstandingAging;

    /// <summary>
    /// The customer picker is hidden for reports whose service calls take no customer; every other
    /// type sends SelectedCustomerId.
    /// </summary>
    public bool ShowCustomerFilter => SelectedReportType is not (
        ReportType.SalesByDate or ReportType.SalesByProduct or ReportType.PaymentMethodSummary or ReportType.FinancialSummary);

    public bool ShowStatusFilter => SelectedReportType is ReportType.InvoiceSummary or ReportType.InvoiceOutstanding;

    public bool ShowPaymentMethodFilter => SelectedReportType == ReportType.PaymentReport;

    public bool ShowIncludeVoidPaymentsOption => SelectedReportType == ReportType.PaymentReport;

    /// <summary>Invoice Summary filtered to Void lists void invoice rows, so it takes the Void Invoices columns.</summary>
    private ReportType ColumnsReportType =>
        SelectedReportType == ReportType.InvoiceSummary && SelectedStatusFilter == InvoiceReportStatusFilter.Void
            ? ReportType.VoidInvoices
            : SelectedReportType;

    public RelayCommand GenerateCommand { get; }
    public RelayCommand ResetCommand { get; }
    public RelayCommand PrintCommand { get; }

    /// <summary>
    /// Loads the company settings used for money formatting and the printed header, then builds the
    /// customer list; any exception leaves the fields at their empty defaults and shows a message.
    /// </summary>
    private async Task InitializeAsync()
    {
        try
        {
            var settings = await _companySettingsService.GetAsync();
            // A null settings object yields empty strings throughout instead of failing.
            _currencySymbol = settings?.CurrencySymbol ?? string.Empty;
            _companyName = settings?.BusinessName ?? string.Empty;
            _companyAddress = settings is null
                ? string.Empty
                : AddressFormatter.Compose(
                    settings.AddressLine1,
                    settings.AddressLine2,
                    settings.City,
                    settings.State,
                    settings.PostalCode,
                    settings.Country);

            // Inactive customers are included so reports can still be filtered by them.
            var customers = await _customerService.GetAllAsync(includeInactive: true);
            Customers.Clear();
            // The sentinel entry with Id 0 is always first and means "no customer filter"; the
            // others follow sorted by name.
            Customers.Add(new CustomerDto { Id = 0, Name = "All Customers" });
            foreach (var customer in customers.OrderBy(c => c.Name))
            {
                Customers.Add(customer);
            }

            // Selects "All Customers" and asks the view for columns, since the constructor's first
            // column request may have run before the view subscribed.
            SelectedCustomer = Customers[0];
            ColumnsNeeded?.Invoke(SelectedReportType);
        }
        catch (Exception ex)
        {
            ValidationMessage = "Could not load the report filters: " + ex.Message;
        }
    }

    /// <summary>
    /// Every Show* property is derived from SelectedReportType, so all of them are notified
    /// together whenever the type changes.
    /// </summary>
    private void RaiseFilterVisibilityChanged()
    {
        OnPropertyChanged(nameof(ShowDateRangeFilter));
        OnPropertyChanged(nameof(ShowAsOfDateFilter));
        OnPropertyChanged(nameof(ShowCustomerFilter));
        OnPropertyChanged(nameof(ShowStatusFilter));
        OnPropertyChanged(nameof(ShowPaymentMethodFilter));
        OnPropertyChanged(nameof(ShowIncludeVoidPaymentsOption));
    }

    /// <summary>
    /// Restores every filter to its default and clears the output, but leaves SelectedReportType as
    /// it is.
    /// </summary>
    private async Task ResetAsync()
    {
        FromDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        ToDate = DateTime.Today;
        AsOfDate = DateTime.Today;
        // Falls back to null when InitializeAsync has not yet filled the list or failed.
        SelectedCustomer = Customers.Count > 0 ? Customers[0] : null;
        SelectedStatusFilter = InvoiceReportStatusFilter.AllIssued;
        SelectedPaymentMethod = null;
        IncludeVoidInvoicePayments = false;
        Rows.Clear();
        SummaryCards.Clear();
        ValidationMessage = string.Empty;
        _hasGeneratedOnce = false;
        OnPropertyChanged(nameof(IsEmpty));
        // Has no asynchronous work; the awaited completed task only lets it fit the async command
        // shape.
        await Task.CompletedTask;
    }

    /// <summary>
    /// Maps both a null selection and the Id 0 "All Customers" entry to null, which the services
    /// take as no customer filter.
    /// </summary>
    private int? SelectedCustomerId => SelectedCustomer is null || SelectedCustomer.Id == 0 ? null : SelectedCustomer.Id;

    /// <summary>
    /// Every amount on screen and in the PDF goes through here, so all use the company currency
    /// symbol.
    /// </summary>
    private string Money(decimal amount) => MoneyFormatter.Format(amount, _currencySymbol);
    /// <summary>
    /// All dates are shown in one day-month-year form such as 05-Mar-2024, in both the grid and the
    /// printed filter lines.
    /// </summary>
    private static string DateStr(DateTime value) => value.ToString("dd-MMM-yyyy");

    /// <summary>
    /// Checks the filters, clears the old output, calls the service that matches the selected type
    /// and loads the result into Rows and SummaryCards. On return, _hasGeneratedOnce is set and
    /// IsBusy cleared in every case.
    /// </summary>
    private async Task GenerateAsync()
    {
        // Compares only the date parts and only when both ends are set: From 15 Mar and To 10 Mar
        // is rejected, while a missing end skips the check and is passed to the service as null.
        if (ShowDateRangeFilter && FromDate.HasValue && ToDate.HasValue && FromDate.Value.Date > ToDate.Value.Date)
        {
            ValidationMessage = "From Date cannot be later than To Date.";
            Rows.Clear();
            SummaryCards.Clear();
            _hasGeneratedOnce = false;
            OnPropertyChanged(nameof(IsEmpty));
            return;
        }

        // Outstanding reports dereference AsOfDate further down, so a missing date is stopped here
        // before the service call.
        if (ShowAsOfDateFilter && !AsOfDate.HasValue)
        {
            ValidationMessage = "As Of Date is required.";
            Rows.Clear();
            SummaryCards.Clear();
            _hasGeneratedOnce = false;
            OnPropertyChanged(nameof(IsEmpty));
            return;
        }

        // The old output is cleared before the service calls so the grid never mixes rows from two
        // runs.
        ValidationMessage = string.Empty;
        IsBusy = true;
        Rows.Clear();
        SummaryCards.Clear();
        // Columns are requested before the data arrives, so the grid has the right layout as rows
        // are added.
        ColumnsNeeded?.Invoke(ColumnsReportType);

        try
        {
            switch (SelectedReportType)
            {
                case ReportType.InvoiceSummary:
                    await LoadInvoiceSummaryAsync();
                    break;
                case ReportType.PaidInvoices:
                    // The paid, unpaid, partially paid and overdue reports all return invoice rows
                    // and share one loader, so they also share columns and summary cards.
                    await LoadInvoiceRowsAsync(await _invoiceReportService.GetPaidInvoicesAsync(FromDate, ToDate, SelectedCustomerId));
                    break;
                case ReportType.UnpaidInvoices:
                    await LoadInvoiceRowsAsync(await _invoiceReportService.GetUnpaidInvoicesAsync(FromDate, ToDate, SelectedCustomerId));
                    break;
                case ReportType.PartiallyPaidInvoices:
                    await LoadInvoiceRowsAsync(await _invoiceReportService.GetPartiallyPaidInvoicesAsync(FromDate, ToDate, SelectedCustomerId));
                    break;
                case ReportType.OverdueInvoices:
                    await LoadInvoiceRowsAsync(await _invoiceReportService.GetOverdueInvoicesAsync(FromDate, ToDate, SelectedCustomerId));
                    break;
                case ReportType.VoidInvoices:
                    // Void invoices come back as a separate row type with their own columns and
                    // cards.
                    var voidRows = await _invoiceReportService.GetVoidInvoicesAsync(FromDate, ToDate, SelectedCustomerId);
                    LoadVoidRows(voidRows);
                    break;
                case ReportType.InvoiceOutstanding:
                    // The AllIssued choice is sent as null, which this service call takes as no
                    // status filter; any other status is passed through.
                    await LoadInvoiceRowsAsync(await _invoiceReportService.GetInvoiceOutstandingAsync(
                        FromDate, ToDate, SelectedCustomerId,
                        SelectedStatusFilter == InvoiceReportStatusFilter.AllIssued ? null : SelectedStatusFilter));
                    break;
                case ReportType.SalesByDate:
                    var salesByDate = await _salesReportService.GetSalesByDateAsync(FromDate, ToDate);
                    LoadSalesSummary(salesByDate);
                    break;
                case ReportType.FinancialSummary:
                    var financial = await _salesReportService.GetFinancialSummaryAsync(FromDate, ToDate);
                    LoadSalesSummary(financial);
                    break;
                case ReportType.SalesByCustomer:
                    var customerRows = await _salesReportService.GetSalesByCustomerAsync(FromDate, ToDate, SelectedCustomerId);
                    LoadSalesByCustomer(customerRows);
                    break;
                case ReportType.SalesByProduct:
                    // Product sales are never filtered by customer, matching the hidden customer
                    // picker for this type.
                    var productRows = await _salesReportService.GetSalesByProductAsync(FromDate, ToDate, null);
                    LoadSalesByProduct(productRows);
                    break;
                case ReportType.PaymentReport:
                    var payments = await _paymentReportService.GetPaymentReportAsync(
                        FromDate, ToDate, SelectedCustomerId, SelectedPaymentMethod, IncludeVoidInvoicePayments);
                    LoadPaymentRows(payments);
                    break;
                case ReportType.PaymentMethodSummary:
                    var methodRows = await _paymentReportService.GetPaymentMethodSummaryAsync(FromDate, ToDate);
                    LoadPaymentMethodSummary(methodRows);
                    break;
                case ReportType.CustomerOutstanding:
                    var customerOutstanding = await _outstandingReportService.GetCustomerOutstandingAsync(
                        AsOfDate!.Value, SelectedCustomerId);
                    LoadCustomerOutstanding(customerOutstanding);
                    break;
                case ReportType.OutstandingAging:
                    var aging = await _outstandingReportService.GetOutstandingAgingAsync(
                        AsOfDate!.Value, SelectedCustomerId);
                    LoadAging(aging);
                    break;
            }
        }
        catch (ValidationException ex)
        {
            // Only ValidationException is turned into a message here; its error texts are joined
            // with spaces into one line.
            ValidationMessage = string.Join(" ", ex.Errors);
        }
        finally
        {
            // Runs after success and failure alike, so IsEmpty and the re-enabled commands reflect
            // the attempt.
            _hasGeneratedOnce = true;
            IsBusy = false;
            OnPropertyChanged(nameof(IsEmpty));
        }
    }

    /// <summary>
    /// The summary service returns both normal and void rows; the status filter decides which set
    /// is shown, matching the columns chosen by ColumnsReportType.
    /// </summary>
    private async Task LoadInvoiceSummaryAsync()
    {
        var (invoices, voidInvoices) = await _invoiceReportService.GetInvoiceSummaryAsync(
            FromDate, ToDate, SelectedCustomerId, SelectedStatusFilter);

        if (SelectedStatusFilter == InvoiceReportStatusFilter.Void)
        {
            LoadVoidRows(voidInvoices);
        }
        else
        {
            await LoadInvoiceRowsAsync(invoices);
        }
    }

    /// <summary>
    /// Formats invoice rows as strings for the grid and adds four cards: count plus totals of the
    /// raw decimal amounts. Empty input gives a count of 0 and zero totals. It returns a completed
    /// task though all its work runs synchronously.
    /// </summary>
    private Task LoadInvoiceRowsAsync(List<InvoiceReportRow> rows)
    {
        foreach (var row in rows)
        {
            var display = new InvoiceReportDisplayRow
            {
                InvoiceNumber = row.InvoiceNumber,
                InvoiceDate = DateStr(row.InvoiceDate),
                DueDate = DateStr(row.DueDate),
                CustomerName = row.CustomerName,
                TotalAmount = Money(row.TotalAmount),
                PaidAmount = Money(row.PaidAmount),
                OutstandingAmount = Money(row.OutstandingAmount),
                PaymentStatus = row.PaymentStatus.ToString()
            };
            Rows.Add(display);
        }

        // Totals are summed from the raw decimals before formatting, so rounding in the display
        // strings does not affect them.
        SummaryCards.Add(new ReportSummaryCard("Invoices", rows.Count.ToString()));
        SummaryCards.Add(new ReportSummaryCard("Invoice Total", Money(rows.Sum(r => r.TotalAmount))));
        SummaryCards.Add(new ReportSummaryCard("Paid", Money(rows.Sum(r => r.PaidAmount))));
        SummaryCards.Add(new ReportSummaryCard("Outstanding", Money(rows.Sum(r => r.OutstandingAmount))));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Shows void invoices with their original totals and last-modified date; the second card
    /// labels that sum as excluded from current sales.
    /// </summary>
    private void LoadVoidRows(List<VoidInvoiceReportRow> rows)
    {
        foreach (var row in rows)
        {
            var display = new VoidInvoiceReportDisplayRow
            {
                InvoiceNumber = row.InvoiceNumber,
                InvoiceDate = DateStr(row.InvoiceDate),
                CustomerName = row.CustomerName,
                OriginalInvoiceTotal = Money(row.OriginalInvoiceTotal),
                OriginalPaidAmount = Money(row.OriginalPaidAmount),
                LastModifiedAt = DateStr(row.LastModifiedAt)
            };
            Rows.Add(display);
        }

        SummaryCards.Add(new ReportSummaryCard("Void Invoices", rows.Count.ToString()));
        SummaryCards.Add(new ReportSummaryCard("Original Total (excluded from current sales)", Money(rows.Sum(r => r.OriginalInvoiceTotal))));
    }

    /// <summary>
    /// Summary-type sales reports produce eight cards and no grid rows.
    /// </summary>
    private void LoadSalesSummary(SalesSummaryReport report)
    {
        SummaryCards.Add(new ReportSummaryCard("Invoices", report.InvoiceCount.ToString()));
        SummaryCards.Add(new ReportSummaryCard("Gross Sales", Money(report.GrossSales)));
        SummaryCards.Add(new ReportSummaryCard("Discounts", Money(report.Discounts)));
        SummaryCards.Add(new ReportSummaryCard("Taxable Amount", Money(report.TaxableAmount)));
        SummaryCards.Add(new ReportSummaryCard("Tax", Money(report.Tax)));
        SummaryCards.Add(new ReportSummaryCard("Net Invoice Value", Money(report.NetInvoiceValue)));
        SummaryCards.Add(new ReportSummaryCard("Payments Received", Money(report.PaymentsReceived)));
        SummaryCards.Add(new ReportSummaryCard("Outstanding", Money(report.Outstanding)));
    }

    /// <summary>
    /// Inactive customers keep their rows but get " (Inactive)" added to the name so they stand
    /// out.
    /// </summary>
    private void LoadSalesByCustomer(List<CustomerSalesReportRow> rows)
    {
        foreach (var row in rows)
        {
            Rows.Add(new CustomerSalesReportDisplayRow
            {
                CustomerName = row.CustomerIsInactive ? row.CustomerName + " (Inactive)" : row.CustomerName,
                InvoiceCount = row.InvoiceCount.ToString(),
                GrossSales = Money(row.GrossSales),
                Discounts = Money(row.Discounts),
                Tax = Money(row.Tax),
                NetInvoiceValue = Money(row.NetInvoiceValue),
                PaymentsReceived = Money(row.PaymentsReceived),
                Outstanding = Money(row.Outstanding)
            });
        }

        // The customer count is the number of rows returned, one row per customer.
        SummaryCards.Add(new ReportSummaryCard("Customers", rows.Count.ToString()));
        SummaryCards.Add(new ReportSummaryCard("Net Sales", Money(rows.Sum(r => r.NetInvoiceValue))));
        SummaryCards.Add(new ReportSummaryCard("Paid", Money(rows.Sum(r => r.PaymentsReceived))));
        SummaryCards.Add(new ReportSummaryCard("Outstanding", Money(rows.Sum(r => r.Outstanding))));
    }

    /// <summary>
    /// Quantity is shown with two decimals through "N2", so fractional quantities display
    /// consistently.
    /// </summary>
    private void LoadSalesByProduct(List<ProductSalesReportRow> rows)
    {
        foreach (var row in rows)
        {
            // Each product row is formatted to strings like the other display rows, which
            // GetDisplayValue relies on when printing.
            Rows.Add(new ProductSalesReportDisplayRow
            {
                Description = row.Description,
                Quantity = row.Quantity.ToString("N2"),
                GrossAmount = Money(row.GrossAmount),
                Discount = Money(row.Discount),
                Tax = Money(row.Tax),
                NetAmount = Money(row.NetAmount)
            });
        }

        SummaryCards.Add(new ReportSummaryCard("Products/Services", rows.Count.ToString()));
        SummaryCards.Add(new ReportSummaryCard("Net Amount", Money(rows.Sum(r => r.NetAmount))));
    }

    /// <summary>
    /// Payments on void invoices appear only when the service returned them; they are marked "Void
    /// Invoice" in the note column.
    /// </summary>
    private void LoadPaymentRows(List<PaymentReportRow> rows)
    {
        foreach (var row in rows)
        {
            // The reference is copied as it is, without formatting.
            Rows.Add(new PaymentReportDisplayRow
            {
                PaymentDate = DateStr(row.PaymentDate),
                InvoiceNumber = row.InvoiceNumber,
                CustomerName = row.CustomerName,
                Amount = Money(row.Amount),
                PaymentMethod = row.PaymentMethod.ToString(),
                Reference = row.Reference,
                VoidNote = row.BelongsToVoidInvoice ? "Void Invoice" : string.Empty
            });
        }

        SummaryCards.Add(new ReportSummaryCard("Payments", rows.Count.ToString()));
        SummaryCards.Add(new ReportSummaryCard("Total Payments", Money(rows.Sum(r => r.Amount))));
    }

    /// <summary>
    /// One row per payment method; the count card adds the per-method counts instead of counting
    /// rows.
    /// </summary>
    private void LoadPaymentMethodSummary(List<PaymentMethodSummaryRow> rows)
    {
        foreach (var row in rows)
        {
            Rows.Add(new PaymentMethodSummaryDisplayRow
            {
                PaymentMethod = row.PaymentMethod.ToString(),
                Amount = Money(row.Amount),
                PaymentCount = row.PaymentCount.ToString()
            });
        }

        // For example, methods with 3 and 5 payments give a card of 8, while the row count would
        // be 2.
        SummaryCards.Add(new ReportSummaryCard("Payment Count", rows.Sum(r => r.PaymentCount).ToString()));
        SummaryCards.Add(new ReportSummaryCard("Total Payments Received", Money(rows.Sum(r => r.Amount))));
    }

    /// <summary>
    /// Shows per-customer invoiced, paid and outstanding amounts as of the chosen date, with
    /// inactive customers marked.
    /// </summary>
    private void LoadCustomerOutstanding(List<CustomerOutstandingReportRow> rows)
    {
        foreach (var row in rows)
        {
            Rows.Add(new CustomerOutstandingReportDisplayRow
            {
                CustomerName = row.CustomerIsInactive ? row.CustomerName + " (Inactive)" : row.CustomerName,
                TotalInvoiced = Money(row.TotalInvoiced),
                TotalPaid = Money(row.TotalPaid),
                Outstanding = Money(row.Outstanding)
            });
        }

        SummaryCards.Add(new ReportSummaryCard("Customers", rows.Count.ToString()));
        SummaryCards.Add(new ReportSummaryCard("Invoiced", Money(rows.Sum(r => r.TotalInvoiced))));
        SummaryCards.Add(new ReportSummaryCard("Paid", Money(rows.Sum(r => r.TotalPaid))));
        SummaryCards.Add(new ReportSummaryCard("Outstanding", Money(rows.Sum(r => r.Outstanding))));
    }

    /// <summary>
    /// Adds one grid row per outstanding invoice, then cards for the overall count and total and
    /// one card per aging bucket.
    /// </summary>
    private void LoadAging(List<AgingReportRow> rows)
    {
        foreach (var row in rows)
        {
            Rows.Add(new AgingReportDisplayRow
            {
                InvoiceNumber = row.InvoiceNumber,
                CustomerName = row.CustomerName,
                InvoiceDate = DateStr(row.InvoiceDate),
                DueDate = DateStr(row.DueDate),
                TotalAmount = Money(row.TotalAmount),
                OutstandingAsOf = Money(row.OutstandingAsOf),
                DaysOverdue = row.DaysOverdue.ToString(),
                Bucket = FriendlyBucket(row.Bucket)
            });
        }

        SummaryCards.Add(new ReportSummaryCard("Invoices", rows.Count.ToString()));
        SummaryCards.Add(new ReportSummaryCard("Total Outstanding", Money(rows.Sum(r => r.OutstandingAsOf))));

        // Bucket cards appear only for buckets that have rows and follow the enum order. For
        // example, 100 in Current and 200 in 31-60 Days give cards "Current" 100 and "31-60 Days"
        // 200, with no 1-30 Days card.
        foreach (var bucketGroup in rows.GroupBy(r => r.Bucket).OrderBy(g => g.Key))
        {
            SummaryCards.Add(new ReportSummaryCard(FriendlyBucket(bucketGroup.Key), Money(bucketGroup.Sum(r => r.OutstandingAsOf))));
        }
    }

    /// <summary>
    /// Any bucket value not listed falls back to its enum name.
    /// </summary>
    private static string FriendlyBucket(AgingBucket bucket) => bucket switch
    {
        AgingBucket.Current => "Current",
        AgingBucket.Days1To30 => "1-30 Days",
        AgingBucket.Days31To60 => "31-60 Days",
        AgingBucket.Days61To90 => "61-90 Days",
        AgingBucket.Over90Days => "90+ Days",
        _ => bucket.ToString()
    };

    /// <summary>
    /// Builds a document from what is on screen, renders it to a PDF file and sends that file to
    /// the printer, showing errors through the dialog service. Nothing is fetched again, so the
    /// printout matches the grid.
    /// </summary>
    private async Task PrintAsync()
    {
        // Printing needs a finished generation with some output; a report with only summary cards
        // still counts as printable.
        if (!_hasGeneratedOnce || (Rows.Count == 0 && SummaryCards.Count == 0))
        {
            ValidationMessage = "Generate a report before printing.";
            return;
        }

        // Checked before rendering so no PDF is written when there is nothing to print to.
        if (!_dialogService.IsPrinterAvailable())
        {
            _dialogService.ShowError(
                "No printer is currently available. Please configure a printer (or a virtual PDF printer) and try again.");
            return;
        }

        ValidationMessage = string.Empty;
        IsBusy = true;
        try
        {
            // The document is built from the current filters and collections, so filter changes
            // made after generating appear in the printed filter lines but not in the data.
            var document = BuildReportDocument();
            var pdfPath = await _reportDocumentRenderer.RenderToFileAsync(document);
            // The returned path is checked before printing, and a missing file ends the operation
            // with an error.
            if (!_dialogService.FileExists(pdfPath))
            {
                _dialogService.ShowError("Ixdevik could not find the generated report PDF file. Please try again.");
                return;
            }

            // Print failures get their own handler so the message can say the PDF was created and
            // give its path.
            try
            {
                _dialogService.PrintFile(pdfPath);
            }
            catch (Exception printEx)
            {
                _dialogService.ShowError(BuildPrintFailureMessage(pdfPath, printEx));
            }
        }
        catch (Exception ex)
        {
            _dialogService.ShowError($"Could not generate the report PDF: {ex.Message}");
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Chooses the wording for a failed print; both messages include the saved PDF path so the user
    /// can print it by hand.
    /// </summary>
    private static string BuildPrintFailureMessage(string pdfPath, Exception ex)
    {
        // A Win32Exception with native error code 1155 gets the message about having no PDF
        // application; every other failure gets the general message.
        if (ex is System.ComponentModel.Win32Exception { NativeErrorCode: 1155 })
        {
            return $"Ixdevik generated the report PDF successfully, but Windows does not have a default PDF application associated with PDF files. Please install or select a PDF application and try again. The report PDF was saved at \"{pdfPath}\".";
        }

        return $"The report PDF was generated successfully, but Windows could not start the print operation. You can open the PDF and print it manually. The PDF was saved at \"{pdfPath}\".";
    }

    /// <summary>
    /// Copies the screen's title, company header, filters, cards and rows into a document model,
    /// reading each row's cells through the column definitions for ColumnsReportType so the PDF
    /// columns match the grid.
    /// </summary>
    private ReportDocumentModel BuildReportDocument()
    {
        // Uses ColumnsReportType, so an Invoice Summary filtered to Void prints void-invoice
        // columns while its title still reads Invoice Summary.
        var columns = ReportColumns.For(ColumnsReportType);

        // Each row becomes a list of strings in column order, looked up by property name on
        // whatever display-row type the row holds.
        return new ReportDocumentModel
        {
            ReportTitle = FriendlyReportTypeName(SelectedReportType),
            CompanyName = _companyName ?? string.Empty,
            CompanyAddress = _companyAddress ?? string.Empty,
            GeneratedAtDisplay = DateTime.Now.ToString("dd-MMM-yyyy HH:mm"),
            FilterLines = BuildFilterLines(),
            SummaryCards = SummaryCards.Select(card => new ReportDocumentSummaryCard(card.Label, card.Value)).ToList(),
            ColumnHeaders = columns.Select(column => column.Header).ToList(),
            Rows = Rows.Select(row => columns.Select(column => GetDisplayValue(row, column.PropertyName)).ToList()).ToList()
        };
    }

    /// <summary>
    /// Reads a property by name through reflection; a missing property or a value that is not a
    /// string gives an empty cell. All display rows built here store their values as strings.
    /// </summary>
    private static string GetDisplayValue(object row, string propertyName)
    {
        var prop = row.GetType().GetProperty(propertyName);
        return (prop?.GetValue(row) as string) ?? string.Empty;
    }

    /// <summary>
    /// Lists only the filters that are visible for the current report type, so hidden settings left
    /// from another type are not printed.
    /// </summary>
    private List<string> BuildFilterLines()
    {
        var lines = new List<string>();

        if (ShowDateRangeFilter)
        {
            if (FromDate.HasValue) lines.Add($"From: {DateStr(FromDate.Value)}");
            if (ToDate.HasValue) lines.Add($"To: {DateStr(ToDate.Value)}");
        }

        if (ShowAsOfDateFilter && AsOfDate.HasValue)
        {
            lines.Add($"As Of: {DateStr(AsOfDate.Value)}");
        }

        if (ShowCustomerFilter && SelectedCustomer is not null)
        {
            lines.Add($"Customer: {SelectedCustomer.Name}");
        }

        if (ShowStatusFilter)
        {
            lines.Add($"Status: {SelectedStatusFilter}");
        }

        if (ShowPaymentMethodFilter)
        {
            // A null payment method is the "any method" entry and is printed as "All".
            lines.Add($"Payment Method: {(SelectedPaymentMethod is null ? "All" : SelectedPaymentMethod.Value.ToString())}");
        }

        if (ShowIncludeVoidPaymentsOption && IncludeVoidInvoicePayments)
        {
            lines.Add("Includes Void Invoice Payments");
        }

        return lines;
    }

    /// <summary>
    /// Gives the printed report title; any value not listed falls back to its enum name.
    /// </summary>
    private static string FriendlyReportTypeName(ReportType reportType) => reportType switch
    {
        ReportType.InvoiceSummary => "Invoice Summary",
        ReportType.SalesByDate => "Sales By Date",
        ReportType.SalesByCustomer => "Sales By Customer",
        ReportType.SalesByProduct => "Sales By Product",
        ReportType.PaidInvoices => "Paid Invoices",
        ReportType.UnpaidInvoices => "Unpaid Invoices",
        ReportType.PartiallyPaidInvoices => "Partially Paid Invoices",
        ReportType.OverdueInvoices => "Overdue Invoices",
        ReportType.VoidInvoices => "Void Invoices",
        ReportType.PaymentReport => "Payment Report",
        ReportType.PaymentMethodSummary => "Payment Method Summary",
        ReportType.CustomerOutstanding => "Customer Outstanding",
        ReportType.InvoiceOutstanding => "Invoice Outstanding",
        ReportType.OutstandingAging => "Outstanding Aging",
        ReportType.FinancialSummary => "Financial Summary",
        _ => reportType.ToString()
    };
}
