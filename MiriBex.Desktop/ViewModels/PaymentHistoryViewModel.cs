/*
 * Shows the payments and totals of a single invoice and lets the user add, edit or delete them. It
 * starts from a summary passed in, and after each successful change calls LoadAsync, which fetches
 * a fresh summary, refills Payments, raises change notices for the totals and fires Changed so the
 * owner can refresh too. The totals are read straight from the stored summary, so they only move
 * when LoadAsync replaces it.
 */
using System.Collections.ObjectModel;
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Application.Licensing;
using MiriBex.Desktop.Services;
using MiriBex.Shared.Constants;

namespace MiriBex.Desktop.ViewModels;

public class PaymentHistoryViewModel : ObservableObject
{
    private readonly IPaymentService _paymentService;
    private readonly IDialogService _dialogService;
    private readonly ILicenseService _licenseService;
    private readonly ILicenseFeatureAccess _licenseFeatureAccess;
    private readonly int _invoiceId;

    private InvoicePaymentSummaryDto _summary;
    private PaymentDto? _selectedPayment;
    private bool _isLoading;

    public event Action? Changed;

    public PaymentHistoryViewModel(
        IPaymentService paymentService,
        IDialogService dialogService,
        ILicenseService licenseService,
        ILicenseFeatureAccess licenseFeatureAccess,
        InvoicePaymentSummaryDto initialSummary)
    {
        _paymentService = paymentService;
        _dialogService = dialogService;
        _licenseService = licenseService;
        _licenseFeatureAccess = licenseFeatureAccess;
        // The invoice id is fixed here; every later reload and payment dialog uses it.
        _invoiceId = initialSummary.InvoiceId;
        _summary = initialSummary;

        Payments = new ObservableCollection<PaymentDto>(initialSummary.Payments);

        AddPaymentCommand = new RelayCommand(async () => await AddAsync());
        EditPaymentCommand = new RelayCommand(async () => await EditAsync(), () => SelectedPayment is not null);
        DeletePaymentCommand = new RelayCommand(async () => await DeleteAsync(), () => SelectedPayment is not null);
        RefreshCommand = new RelayCommand(async () => await LoadAsync());
    }

    public ObservableCollection<PaymentDto> Payments { get; }

    public string InvoiceNumber => _summary.InvoiceNumber;

    public decimal TotalAmount => _summary.TotalAmount;

    public decimal PaidAmount => _summary.PaidAmount;

    public decimal OutstandingAmount => _summary.OutstandingAmount;

    public string PaymentStatusDisplay => _summary.PaymentStatus.ToString();

    public PaymentDto? SelectedPayment
    {
        get => _selectedPayment;
        set
        {
            if (SetProperty(ref _selectedPayment, value))
            {
                EditPaymentCommand.RaiseCanExecuteChanged();
                DeletePaymentCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool IsLoading
    {
        get => _isLoading;
        private set => SetProperty(ref _isLoading, value);
    }

    public RelayCommand AddPaymentCommand { get; }

    public RelayCommand EditPaymentCommand { get; }

    public RelayCommand DeletePaymentCommand { get; }

    public RelayCommand RefreshCommand { get; }

    public async Task LoadAsync()
    {
        IsLoading = true;
        try
        {
            // The service's summary replaces the old one wholesale; the totals are not recomputed
            // locally.
            _summary = await _paymentService.GetSummaryAsync(_invoiceId);

            Payments.Clear();
            foreach (var payment in _summary.Payments)
            {
                Payments.Add(payment);
            }

            // The total properties read _summary and have no setters, so without these notices the
            // view would keep showing the old figures.
            RaiseSummaryChanged();
            Changed?.Invoke();
        }
        finally
        {
            // Reset even when the fetch throws; the exception still reaches the caller.
            IsLoading = false;
        }
    }

    private void RaiseSummaryChanged()
    {
        OnPropertyChanged(nameof(TotalAmount));
        OnPropertyChanged(nameof(PaidAmount));
        OnPropertyChanged(nameof(OutstandingAmount));
        OnPropertyChanged(nameof(PaymentStatusDisplay));
    }

    private async Task AddAsync()
    {
        var status = await _licenseService.GetLicenseStatusAsync();
        // A non-null message means payment creation is blocked for the current license status; the
        // message is shown and no dialog opens.
        var blocked = _licenseFeatureAccess.GetPaymentCreationBlockedMessage(status);
        if (blocked is not null)
        {
            _dialogService.ShowError(blocked);
            return;
        }

        var editVm = new PaymentEditViewModel(_paymentService, _invoiceId, OutstandingAmount, existing: null);
        var result = _dialogService.ShowPaymentEdit(editVm);

        // Only a true result reloads; false or no result leaves the list as it was.
        if (result == true)
        {
            await LoadAsync();
        }
    }

    private async Task EditAsync()
    {
        if (SelectedPayment is null) return;

        // The payment being edited already counts as paid, so its amount is added back. Example:
        // outstanding 400 and a selected payment of 250 give 650 available for the edited amount.
        var availableOutstanding = OutstandingAmount + SelectedPayment.Amount;

        var editVm = new PaymentEditViewModel(_paymentService, _invoiceId, availableOutstanding, SelectedPayment);
        var result = _dialogService.ShowPaymentEdit(editVm);

        if (result == true)
        {
            await LoadAsync();
        }
    }

    private async Task DeleteAsync()
    {
        if (SelectedPayment is null) return;

        // Declining the confirmation returns without touching the service.
        if (!_dialogService.Confirm("Are you sure you want to delete this payment?", "Delete Payment"))
        {
            return;
        }

        try
        {
            await _paymentService.DeleteAsync(SelectedPayment.Id);
            await LoadAsync();
        }
        catch (Exception ex)
        {
            // Failures in the delete or in the reload that follows are reported in one error
            // dialog instead of escaping the command.
            _dialogService.ShowError("Could not delete the payment: " + ex.Message);
        }
    }
}
