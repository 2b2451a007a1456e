/*
 * Backs the window that creates or edits an invoice. Construction starts an unawaited load of
 * active customers, active products and company settings, then either loads an existing invoice or
 * prefills a new one with defaults and one empty line. Any line edit, or any line being added or
 * removed, runs RecalculateTotals. That method passes every line's quantity, price, discount and
 * tax rate, plus the known paid amount, to the calculation service, and delivery commands then
 * recheck whether they can run. A plain save sends an InvoiceDto built from the form to the
 * invoice service and closes the window, while save-and-deliver reloads the saved invoice, renders
 * its PDF and opens or prints it, keeping the window open. _invoiceId, _loadedStatus and IsBusy
 * are the shared state that decide which commands are enabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using MiriBex.Application.Calculation;
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;

namespace MiriBex.Desktop.ViewModels;

/// <summary>
/// View model bound by the invoice edit view; settable properties go through SetProperty so
/// bindings are notified only when a value actually changes.
/// </summary>
public class InvoiceEditViewModel : ObservableObject
{
    /// <summary>
    /// Collaborators injected through the constructor; none of them is reassigned afterwards.
    /// </summary>
    private readonly IInvoiceService _invoiceService;
    private readonly ICustomerService _customerService;
    private readonly IProductService _productService;
    private readonly IInvoiceCalculationService _calculationService;
    private readonly IPaymentService _paymentService;
    private readonly IInvoiceDocumentService _documentService;
    private readonly IInvoiceDocumentRenderer _documentRenderer;
    private readonly Services.IDialogService _dialogService;
    private readonly ICompanySettingsService _companySettingsService;
    private readonly ILicenseService _licenseService;
    private readonly ILicenseFeatureAccess _licenseFeatureAccess;

    /// <summary>
    /// Null while the invoice is new. SaveAndDeliverAsync sets it to the saved id, so later saves
    /// update instead of create and payment or preview commands see an existing invoice.
    /// </summary>
    private int? _invoiceId;
    private MiriBex.Application.DTOs.CustomerDto? _selectedCustomer;
    private ProductDto? _selectedProductToAdd;
    /// <summary>
    /// Paid amount fed to the calculation service so BalanceAmount accounts for payments; stays
    /// zero for a new invoice, comes from the loaded invoice, and is overwritten by each payment
    /// summary refresh.
    /// </summary>
    private decimal _paidAmount;
    private decimal _subtotal;
    private decimal _discountTotal;
    private decimal _taxTotal;
    private decimal _grandTotal;
    private decimal _balanceAmount;
    private bool _isBusy;
    /// <summary>
    /// Stays Draft until LoadFrom runs, so a new invoice counts as editable; Void blocks
    /// save-and-deliver and Issued enables the payment commands.
    /// </summary>
    private InvoiceStatus _loadedStatus = InvoiceStatus.Draft;
    /// <summary>
    /// These three display fields are written only by RefreshPaymentSummaryAsync, so they keep
    /// their defaults for invoices that are not issued.
    /// </summary>
    private decimal _paidAmountDisplay;
    private decimal _outstandingAmountDisplay;
    private InvoicePaymentStatus _paymentStatusDisplay = InvoicePaymentStatus.Unpaid;

    /// <summary>
    /// Raised with true after a successful plain save and with false on cancel; save-and-deliver
    /// never raises it.
    /// </summary>
    public event Action<bool>? RequestClose;

    /// <summary>
    /// Placeholder shown for a new invoice until LoadFrom puts the stored number in its place.
    /// </summary>
    private string _invoiceNumberDisplay = "(assigned on save)";
    private DateTime _invoiceDate = DateTime.Today;
    /// <summary>
    /// A new invoice's due date is moved by the company's default due days during InitializeAsync;
    /// without settings it stays today.
    /// </summary>
    private DateTime _dueDate = DateTime.Today;
    private string _notes = string.Empty;
    private string _termsAndConditions = string.Empty;
    private string _errorMessage = string.Empty;
    private string _currencySymbol = string.Empty;

    /// <summary>
    /// A null invoiceId opens a blank invoice, any other value loads that invoice. Loading is
    /// started at the end and not awaited, so collections and commands exist before any data
    /// arrives.
    /// </summary>
    public InvoiceEditViewModel(
        IInvoiceService invoiceService,
        ICustomerService customerService,
        IProductService productService,
        IInvoiceCalculationService calculationService,
        IPaymentService paymentService,
        IInvoiceDocumentService documentService,
        IInvoiceDocumentRenderer documentRenderer,
        Services.IDialogService dialogService,
        ICompanySettingsService companySettingsService,
        ILicenseService licenseService,
        ILicenseFeatureAccess licenseFeatureAccess,
        int? invoiceId)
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
        _invoiceId = invoiceId;

        Customers = new ObservableCollection<CustomerDto>();
        Products = new ObservableCollection<ProductDto>();
        Lines = new ObservableCollection<InvoiceLineViewModel>();

        // Covers adding, removing and clearing lines; edits inside an existing line are caught by
        // the handler that AttachLine installs.
        Lines.CollectionChanged += (_, _) =>
        {
            RecalculateTotals();
            RaiseDeliveryCommandsCanExecuteChanged();
        };

        AddLineCommand = new RelayCommand(AddLine);
        // The SelectedProductToAdd setter raises CanExecuteChanged, so this button follows the
        // product picker.
        AddSelectedProductCommand = new RelayCommand(AddSelectedProduct, () => SelectedProductToAdd is not null);
        // The view passes the line as the command parameter; any other parameter is ignored.
        RemoveLineCommand = new RelayCommand(param =>
        {
            if (param is InvoiceLineViewModel line)
            {
                RemoveLine(line);
            }
        });
        SaveDraftCommand = new RelayCommand(async () => await SaveAsync(asDraft: true), () => !IsBusy);
        SaveCommand = new RelayCommand(async () => await SaveAsync(asDraft: false), () => !IsBusy);
        CancelCommand = new RelayCommand(() => RequestClose?.Invoke(false));
        // Payment commands need a loaded issued invoice; LoadFrom re-raises their
        // CanExecuteChanged once the status is known.
        AddPaymentCommand = new RelayCommand(async () => await AddPaymentAsync(), () => IsIssued);
        ViewPaymentHistoryCommand = new RelayCommand(async () => await ViewPaymentHistoryAsync(), () => IsIssued);
        // Save-and-deliver needs a customer and a usable line, whereas preview and print of the
        // stored invoice only need a saved id.
        SaveAndGeneratePdfCommand = new RelayCommand(async () => await SaveAndDeliverAsync(print: false), CanSaveAndDeliver);
        SaveAndPrintCommand = new RelayCommand(async () => await SaveAndDeliverAsync(print: true), CanSaveAndDeliver);
        PreviewInvoiceCommand = new RelayCommand(async () => await PreviewOrPrintExistingAsync(print: false), CanPreviewOrPrintExisting);
        PrintInvoiceCommand = new RelayCommand(async () => await PreviewOrPrintExistingAsync(print: true), CanPreviewOrPrintExisting);

        // The task is discarded; InitializeAsync catches its own exceptions and reports them
        // through ErrorMessage.
        _ = InitializeAsync();
    }

    public bool IsNew => _invoiceId is null;
    public bool IsExisting => !IsNew;
    /// <summary>True while the invoice is a Draft (i.e. still editable). Issued and Void
    /// invoices become read-only.</summary>
    public bool IsEditable => IsNew || _loadedStatus == InvoiceStatus.Draft;
    /// <summary>True only for a loaded, issued invoice — the only kind that can receive payments.</summary>
    public bool IsIssued => !IsNew && _loadedStatus == InvoiceStatus.Issued;

    /// <summary>
    /// Computed from number and status, so LoadFrom raises its change notification itself; a loaded
    /// draft shows "Edit Invoice " and its number, an issued or void one just "Invoice " and its
    /// number.
    /// </summary>
    public string Title => IsNew
        ? "New Invoice"
        : (IsEditable ? $"Edit Invoice {InvoiceNumberDisplay}" : $"Invoice {InvoiceNumberDisplay}");

    public ObservableCollection<CustomerDto> Customers { get; }
    public ObservableCollection<ProductDto> Products { get; }
    public ObservableCollection<InvoiceLineViewModel> Lines { get; }

    public string InvoiceNumberDisplay
    {
        get => _invoiceNumberDisplay;
        private set => SetProperty(ref _invoiceNumberDisplay, value);
    }

    public DateTime InvoiceDate
    {
        get => _invoiceDate;
        set => SetProperty(ref _invoiceDate, value);
    }

    public DateTime DueDate
    {
        get => _dueDate;
        set => SetProperty(ref _dueDate, value);
    }

    public CustomerDto? SelectedCustomer
    {
        get => _selectedCustomer;
        set
        {
            // Delivery commands require a selected customer, so they are re-evaluated whenever the
            // selection changes.
            if (SetProperty(ref _selectedCustomer, value))
            {
                RaiseDeliveryCommandsCanExecuteChanged();
            }
        }
    }

    public ProductDto? SelectedProductToAdd
    {
        get => _selectedProductToAdd;
        set
        {
            if (SetProperty(ref _selectedProductToAdd, value))
            {
                AddSelectedProductCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public string Notes
    {
        get => _notes;
        set => SetProperty(ref _notes, value);
    }

    public string TermsAndConditions
    {
        get => _termsAndConditions;
        set => SetProperty(ref _termsAndConditions, value);
    }

    /// <summary>
    /// This total and the four below are written only by RecalculateTotals; the view can read them
    /// but not set them.
    /// </summary>
    public decimal Subtotal
    {
        get => _subtotal;
        private set => SetProperty(ref _subtotal, value);
    }

    public decimal DiscountTotal
    {
        get => _discountTotal;
        private set => SetProperty(ref _discountTotal, value);
    }

    public decimal TaxTotal
    {
        get => _taxTotal;
        private set => SetProperty(ref _taxTotal, value);
    }

    public decimal GrandTotal
    {
        get => _grandTotal;
        private set => SetProperty(ref _grandTotal, value);
    }

    public decimal BalanceAmount
    {
        get => _balanceAmount;
        private set => SetProperty(ref _balanceAmount, value);
    }

    /// <summary>Total payments recorded against this invoice, from the payment summary.</summary>
    public decimal PaidAmountDisplay
    {
        get => _paidAmountDisplay;
        private set => SetProperty(ref _paidAmountDisplay, value);
    }

    /// <summary>Outstanding balance, from the payment summary.</summary>
    public decimal OutstandingAmountDisplay
    {
        get => _outstandingAmountDisplay;
        private set => SetProperty(ref _outstandingAmountDisplay, value);
    }

    /// <summary>Payment status, from the payment summary.</summary>
    public InvoicePaymentStatus PaymentStatusDisplay
    {
        get => _paymentStatusDisplay;
        private set => SetProperty(ref _paymentStatusDisplay, value);
    }

    /// <summary>
    /// Cleared at the start of every save, delivery or preview run and filled on failure.
    /// </summary>
    public string ErrorMessage
    {
        get => _errorMessage;
        private set => SetProperty(ref _errorMessage, value);
    }

    /// <summary>Currency symbol from company settings.</summary>
    public string CurrencySymbol
    {
        get => _currencySymbol;
        private set => SetProperty(ref _currencySymbol, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            // CanSaveAndDeliver and CanPreviewOrPrintExisting both test IsBusy, so their buttons
            // are refreshed on each change.
            if (SetProperty(ref _isBusy, value))
            {
                RaiseDeliveryCommandsCanExecuteChanged();
            }
        }
    }

    public RelayCommand AddLineCommand { get; }
    public RelayCommand AddSelectedProductCommand { get; }
    public RelayCommand RemoveLineCommand { get; }
    public RelayCommand SaveDraftCommand { get; }
    public RelayCommand SaveCommand { get; }
    public RelayCommand CancelCommand { get; }
    public RelayCommand AddPaymentCommand { get; }
    public RelayCommand ViewPaymentHistoryCommand { get; }
    public RelayCommand SaveAndGeneratePdfCommand { get; }
    public RelayCommand SaveAndPrintCommand { get; }
    public RelayCommand PreviewInvoiceCommand { get; }
    public RelayCommand PrintInvoiceCommand { get; }

    /// <summary>
    /// Customers are loaded before the invoice because LoadFrom picks SelectedCustomer out of the
    /// Customers list.
    /// </summary>
    private async Task InitializeAsync()
    {
        IsBusy = true;
        try
        {
            var customers = await _customerService.GetAllAsync(includeInactive: false);
            foreach (var customer in customers)
            {
                Customers.Add(customer);
            }

            var products = await _productService.GetAllAsync(includeInactive: false);
            foreach (var product in products)
            {
                Products.Add(product);
            }

            // Resolve the display currency once (empty string if no settings are available).
            var settings = await _companySettingsService.GetAsync();
            // Settings are read once; a null result leaves the symbol empty and skips the
            // new-invoice defaults below.
            CurrencySymbol = settings?.CurrencySymbol ?? string.Empty;

            if (_invoiceId is int id)
            {
                var invoice = await _invoiceService.GetByIdAsync(id);
                // When no invoice is found for the id, nothing is loaded and no line is added, so
                // the form stays empty.
                if (invoice is not null)
                {
                    // Customers list is filtered to active customers; make sure the invoice's
                    // own customer is selectable even if they have since been deactivated.
                    await EnsureCustomerLoadedAsync(invoice.CustomerId);
                    LoadFrom(invoice);
                }
            }
            else
            {
                // New invoice: prefill defaults — the due date follows the company's default
                // payment term.
                if (settings is not null)
                {
                    Notes = settings.DefaultNotes;
                    TermsAndConditions = settings.DefaultTermsAndConditions;
                    // With 30 default due days and today's invoice date, the due date becomes
                    // today plus 30 days.
                    DueDate = InvoiceDate.AddDays(settings.DefaultDueDays);
                }

                // A new invoice starts with one empty line whose quantity is 1.
                AddLine();
            }
        }
        catch (Exception ex)
        {
            // Lists filled before the failure stay filled; the message carries the exception text.
            ErrorMessage = "Could not load the invoice: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Returns at once when the customer is already listed; otherwise fetches it by id and appends
    /// it, and appends nothing if the fetch returns null, which leaves SelectedCustomer null in
    /// LoadFrom.
    /// </summary>
    private async Task EnsureCustomerLoadedAsync(int customerId)
    {
        if (Customers.Any(c => c.Id == customerId))
        {
            return;
        }

        var customer = await _customerService.GetByIdAsync(customerId);
        if (customer is not null)
        {
            if (!customer.IsActive)
            {
                // The suffix is added to the Name of the object placed in Customers, so the picker
                // marks that customer as inactive.
                customer.Name = $"{customer.Name} (Inactive)";
            }

            Customers.Add(customer);
        }
    }

    /// <summary>
    /// Used for the first load and again after save-and-deliver with the saved invoice. _paidAmount
    /// and _loadedStatus are set before the notifications and line rebuild so every computed flag
    /// and total sees the new values.
    /// </summary>
    private void LoadFrom(InvoiceDto invoice)
    {
        InvoiceNumberDisplay = invoice.InvoiceNumber;
        InvoiceDate = invoice.InvoiceDate;
        DueDate = invoice.DueDate;
        SelectedCustomer = Customers.FirstOrDefault(c => c.Id == invoice.CustomerId);
        Notes = invoice.Notes;
        TermsAndConditions = invoice.TermsAndConditions;
        _paidAmount = invoice.PaidAmount;
        _loadedStatus = invoice.Status;
        OnPropertyChanged(nameof(IsEditable));
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(IsIssued));
        OnPropertyChanged(nameof(IsNew));
        OnPropertyChanged(nameof(IsExisting));
        AddPaymentCommand.RaiseCanExecuteChanged();
        ViewPaymentHistoryCommand.RaiseCanExecuteChanged();
        RaiseDeliveryCommandsCanExecuteChanged();

        // Clear and every Add fire CollectionChanged, so totals are recomputed per line while
        // loading.
        Lines.Clear();
        foreach (var item in invoice.Items)
        {
            var line = InvoiceLineViewModel.FromDto(item, _calculationService);
            // The change handler is attached before the line joins the list so later edits to it
            // are tracked.
            AttachLine(line);
            Lines.Add(line);
        }

        // Final recomputation once every line and the paid amount are in place, which also covers
        // an invoice with no items.
        RecalculateTotals();

        // Issued invoices show the payment summary.
        if (IsIssued)
        {
            // Not awaited; the summary arrives later and recomputes totals with the payment
            // service's paid amount.
            _ = RefreshPaymentSummaryAsync();
        }
    }

    private void AddLine()
    {
        var line = new InvoiceLineViewModel(_calculationService) { Quantity = 1 };
        AttachLine(line);
        Lines.Add(line);
    }

    private void AddSelectedProduct()
    {
        if (SelectedProductToAdd is null)
        {
            return;
        }

        // Fields come from the chosen product through ApplyProduct rather than the defaults
        // AddLine uses.
        var line = new InvoiceLineViewModel(_calculationService);
        line.ApplyProduct(SelectedProductToAdd);
        AttachLine(line);
        Lines.Add(line);
        // Clearing the selection disables the command until another product is picked.
        SelectedProductToAdd = null;
    }

    private void AttachLine(InvoiceLineViewModel line)
    {
        // Every property change on the line, including its description, reruns totals and delivery
        // checks, since IsLineValid reads Description and Quantity.
        line.PropertyChanged += (_, _) =>
        {
            RecalculateTotals();
            RaiseDeliveryCommandsCanExecuteChanged();
        };
    }

    private void RemoveLine(InvoiceLineViewModel line)
    {
        Lines.Remove(line);
    }

    /// <summary>
    /// Maps each line to an InvoiceLineInput in quantity, unit price, discount percent, tax rate
    /// order, and lets the calculation service produce all five totals including the balance after
    /// _paidAmount.
    /// </summary>
    private void RecalculateTotals()
    {
        var inputs = Lines.Select(l => new InvoiceLineInput(l.Quantity, l.UnitPrice, l.DiscountPercent, l.TaxRate)).ToList();
        var result = _calculationService.CalculateTotals(inputs, _paidAmount);

        Subtotal = result.Subtotal;
        DiscountTotal = result.DiscountAmount;
        TaxTotal = result.TaxAmount;
        GrandTotal = result.TotalAmount;
        BalanceAmount = result.BalanceAmount;
    }

    private async Task SaveAsync(bool asDraft)
    {
        ErrorMessage = string.Empty;
        IsBusy = true;

        try
        {
            // Id 0 marks a new invoice and CustomerId 0 is sent when no customer is selected.
            var dto = new InvoiceDto
            {
                Id = _invoiceId ?? 0,
                CustomerId = SelectedCustomer?.Id ?? 0,
                InvoiceDate = InvoiceDate,
                DueDate = DueDate,
                Notes = Notes,
                TermsAndConditions = TermsAndConditions,
                Items = Lines.Select(l => l.ToDto()).ToList()
            };

            // asDraft is passed through unchanged to create or update; the returned invoice is not
            // used because the window closes next.
            if (IsNew)
            {
                await _invoiceService.CreateAsync(dto, asDraft);
            }
            else
            {
                await _invoiceService.UpdateAsync(dto, asDraft);
            }

            RequestClose?.Invoke(true);
        }
        catch (MiriBex.Application.ValidationException ex)
        {
            // Errors are joined with single spaces, so ["A", "B"] shows as "A B", and the window
            // stays open.
            ErrorMessage = string.Join(" ", ex.Errors);
        }
        finally
        {
            IsBusy = false;
        }
    }

    // Win32 ERROR_NO_ASSOCIATION — no application is registered/associated to open this file type.
    private const int Win32ErrorNoAssociation = 1155;

    /// <summary>
    /// Builds a friendly, app-level error message when the generated PDF was created
    /// successfully but Windows could not open/print it (as opposed to a PDF generation failure).
    /// </summary>
    private static string BuildOpenOrPrintFailureMessage(bool print, string pdfPath, Exception ex)
    {
        if (ex is System.ComponentModel.Win32Exception win32 &&
            win32.NativeErrorCode == Win32ErrorNoAssociation)
        {
            return "Ixdevik generated the PDF successfully, but Windows does not have a default PDF application associated with PDF files. " +
                   "Please install or select a PDF application and try again. The invoice PDF was saved at \"" + pdfPath + "\".";
        }

        if (!print)
        {
            return "The PDF was generated at \"" + pdfPath + "\", but it could not be opened automatically. Please open the file manually.";
        }

        return "The invoice PDF was generated successfully, but Windows could not start the print operation. " +
               "You can open the PDF and print it manually. The PDF was saved at \"" + pdfPath + "\".";
    }

    // Delivery buttons (Save & PDF / Save & Print) need a selected customer, an invoice that is
    // not void and at least one line with a non-empty description and a strictly positive
    // quantity. Everything else is left to the normal validation on save.
    private bool CanSaveAndDeliver()
    {
        if (IsBusy || _loadedStatus == InvoiceStatus.Void || SelectedCustomer is null)
        {
            return false;
        }

        // Example: lines (blank, qty 2) and ("Consulting", qty 0) give false; adding ("Setup", qty
        // 1) makes it true.
        return Lines.Any(IsLineValid);
    }

    private static bool IsLineValid(InvoiceLineViewModel line)
    {
        // A description of only spaces counts as empty.
        return !string.IsNullOrWhiteSpace(line.Description) && line.Quantity > 0;
    }

    private void RaiseDeliveryCommandsCanExecuteChanged()
    {
        // The null-conditional calls tolerate being reached before the constructor has assigned
        // these commands.
        SaveAndGeneratePdfCommand?.RaiseCanExecuteChanged();
        SaveAndPrintCommand?.RaiseCanExecuteChanged();
        PreviewInvoiceCommand?.RaiseCanExecuteChanged();
        PrintInvoiceCommand?.RaiseCanExecuteChanged();
    }

    private bool CanPreviewOrPrintExisting()
    {
        // Only needs a saved id: status and current lines are not checked, so a void invoice can
        // still be previewed.
        return !IsBusy && _invoiceId is not null;
    }

    /// <summary>
    /// Opens (or sends to the default printer) the already-saved invoice's PDF without saving
    /// the form first.
    /// </summary>
    private async Task PreviewOrPrintExistingAsync(bool print)
    {
        if (_invoiceId is not int invoiceId)
        {
            return;
        }

        ErrorMessage = string.Empty;
        IsBusy = true;

        try
        {
            if (print && !_dialogService.IsPrinterAvailable())
            {
                ErrorMessage = "No printer is currently available. You can save the invoice as PDF instead.";
                return;
            }

            var document = await _documentService.GetInvoiceDocumentAsync(invoiceId);
            var pdfPath = await _documentRenderer.RenderToFileAsync(document, null);

            // The returned path is checked before handing it to the shell, so a missing file gets
            // its own message.
            if (!_dialogService.FileExists(pdfPath))
            {
                ErrorMessage = "Ixdevik could not find the generated PDF file. Please try again.";
                return;
            }

            // Inner try keeps open or print failures apart from render failures, which reach the
            // outer catch.
            try
            {
                if (print)
                {
                    _dialogService.PrintFile(pdfPath);
                }
                else
                {
                    _dialogService.OpenFile(pdfPath);
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = BuildOpenOrPrintFailureMessage(print, pdfPath, ex);
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = "Could not generate the invoice PDF: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Saves as a non-draft, adopts the saved id and reloads the form from the saved invoice, then
    /// renders and opens or prints the PDF. The window stays open, so later clicks update the now
    /// existing invoice.
    /// </summary>
    private async Task SaveAndDeliverAsync(bool print)
    {
        ErrorMessage = string.Empty;
        IsBusy = true;

        try
        {
            var dto = new InvoiceDto
            {
                Id = _invoiceId ?? 0,
                CustomerId = SelectedCustomer?.Id ?? 0,
                InvoiceDate = InvoiceDate,
                DueDate = DueDate,
                Notes = Notes,
                TermsAndConditions = TermsAndConditions,
                Items = Lines.Select(l => l.ToDto()).ToList()
            };

            // Saved as a real (non-draft) invoice.
            var saved = _invoiceId is null
                ? await _invoiceService.CreateAsync(dto, asDraft: false)
                : await _invoiceService.UpdateAsync(dto, asDraft: false);

            // Set before LoadFrom so IsNew, IsIssued and the payment summary refresh all see the
            // saved invoice.
            _invoiceId = saved.Id;
            LoadFrom(saved);

            var document = await _documentService.GetInvoiceDocumentAsync(saved.Id);
            // Rendering happens before the printer check, so the PDF exists even when printing is
            // impossible.
            var pdfPath = await _documentRenderer.RenderToFileAsync(document, null);

            // Printer check: if the user asked to print but there is no printer, the
            // invoice and PDF are still saved.
            if (print && !_dialogService.IsPrinterAvailable())
            {
                ErrorMessage =
                    $"Invoice {saved.InvoiceNumber} was saved and the PDF was generated at \"{pdfPath}\", " +
                    "but no printer is currently available. You can open the saved PDF file instead.";
                return;
            }

            if (!_dialogService.FileExists(pdfPath))
            {
                ErrorMessage = "Invoice " + saved.InvoiceNumber + " was saved, but MiriBex could not find the generated PDF file. Please try Save & PDF again.";
                return;
            }

            try
            {
                if (print)
                {
                    _dialogService.PrintFile(pdfPath);
                }
                else
                {
                    _dialogService.OpenFile(pdfPath);
                }
            }
            catch (Exception ex)
            {
                // Invoice was saved and the PDF was generated — this is a failure to open/print
                // that PDF, not a PDF generation failure. Keep the window open so the user can retry.
                ErrorMessage =
                    "Invoice " + saved.InvoiceNumber + ": " + BuildOpenOrPrintFailureMessage(print, pdfPath, ex);
            }
        }
        catch (MiriBex.Application.ValidationException ex)
        {
            // Joined with spaces as in SaveAsync.
            ErrorMessage = string.Join(" ", ex.Errors);
        }
        catch (Exception ex)
        {
            // Any other failure, including one after the invoice was saved, is reported with this
            // PDF message.
            ErrorMessage = "Could not generate the invoice PDF: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Checks the license first and shows its message when payment creation is blocked. The
    /// outstanding amount from a fresh summary is passed to the payment editor, and the summary is
    /// refreshed only when the dialog returns true.
    /// </summary>
    private async Task AddPaymentAsync()
    {
        if (_invoiceId is not int id)
        {
            return;
        }

        // Payment creation may be blocked by the license.
        var license = await _licenseService.GetLicenseStatusAsync();
        var blocked = _licenseFeatureAccess.GetPaymentCreationBlockedMessage(license);
        if (blocked is not null)
        {
            _dialogService.ShowError(blocked);
            return;
        }

        var summary = await _paymentService.GetSummaryAsync(id);
        var viewModel = new PaymentEditViewModel(_paymentService, id, summary.OutstandingAmount, null);

        // PaymentEditView saves on OK; refresh the Paid / Outstanding / status summary afterwards.
        var saved = _dialogService.ShowPaymentEdit(viewModel);
        if (saved == true)
        {
            await RefreshPaymentSummaryAsync();
        }
    }

    private async Task ViewPaymentHistoryAsync()
    {
        if (_invoiceId is not int id)
        {
            return;
        }

        // A fresh summary is read before opening so the history window starts with current
        // figures.
        var summary = await _paymentService.GetSummaryAsync(id);
        var historyViewModel = new PaymentHistoryViewModel(
            _paymentService,
            _dialogService,
            _licenseService,
            _licenseFeatureAccess,
            summary);
        _dialogService.ShowPaymentHistory(historyViewModel);

        // Payments may have changed while the history window was open; refresh totals once it closes.
        await RefreshPaymentSummaryAsync();
    }

    /// <summary>
    /// Updates _paidAmount before recalculating so BalanceAmount uses the latest payments, while
    /// the outstanding amount and status shown come straight from the summary.
    /// </summary>
    private async Task RefreshPaymentSummaryAsync()
    {
        if (_invoiceId is not int id)
        {
            return;
        }

        var summary = await _paymentService.GetSummaryAsync(id);
        PaidAmountDisplay = summary.PaidAmount;
        _paidAmount = summary.PaidAmount;
        RecalculateTotals();
        OutstandingAmountDisplay = summary.OutstandingAmount;
        PaymentStatusDisplay = summary.PaymentStatus;
    }
}
