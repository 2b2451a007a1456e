/*
 * Backs the add-or-edit dialog for one payment on one invoice. The constructor copies an existing
 * payment into the editable fields, or leaves them at defaults for a new one; SaveAsync packs the
 * fields into a PaymentDto and sends it to the payment service, then raises RequestClose with
 * true, while CancelCommand raises it with false. Validation failures keep the dialog open and
 * show their messages in ErrorMessage.
 */
using MiriBex.Application;
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;

namespace MiriBex.Desktop.ViewModels;

public class PaymentEditViewModel : ObservableObject
{
    private readonly IPaymentService _paymentService;
    private readonly int _invoiceId;
    /// <summary>
    /// Null for a new payment; IsNew, the title and the choice between AddAsync and UpdateAsync all
    /// rest on it.
    /// </summary>
    private readonly int? _paymentId;

    /// <summary>
    /// A new payment starts dated today, with amount zero and the enum's default PaymentMethod
    /// value.
    /// </summary>
    private DateTime _paymentDate = DateTime.Today;
    private decimal _amount;
    private PaymentMethod _selectedPaymentMethod;
    private string _reference = string.Empty;
    private string _notes = string.Empty;
    private string _errorMessage = string.Empty;
    private bool _isBusy;

    public event Action<bool>? RequestClose;

    public IReadOnlyList<PaymentMethod> PaymentMethods { get; } = Enum.GetValues<PaymentMethod>();

    public PaymentEditViewModel(
        IPaymentService paymentService,
        int invoiceId,
        decimal outstandingAmount,
        PaymentDto? existing)
    {
        _paymentService = paymentService;
        _invoiceId = invoiceId;
        OutstandingAmount = outstandingAmount;

        if (existing is not null)
        {
            _paymentId = existing.Id;
            _paymentDate = existing.PaymentDate;
            _amount = existing.Amount;
            _selectedPaymentMethod = existing.PaymentMethod;
            _reference = existing.Reference;
            _notes = existing.Notes;
        }

        SaveCommand = new RelayCommand(async () => await SaveAsync(), () => !IsBusy);
        CancelCommand = new RelayCommand(() => RequestClose?.Invoke(false));
    }

    public bool IsNew => _paymentId is null;

    public string Title => IsNew ? "Add Payment" : "Edit Payment";

    public decimal OutstandingAmount { get; }

    public DateTime PaymentDate
    {
        get => _paymentDate;
        set => SetProperty(ref _paymentDate, value);
    }

    public decimal Amount
    {
        get => _amount;
        set => SetProperty(ref _amount, value);
    }

    public PaymentMethod SelectedPaymentMethod
    {
        get => _selectedPaymentMethod;
        set => SetProperty(ref _selectedPaymentMethod, value);
    }

    public string Reference
    {
        get => _reference;
        set => SetProperty(ref _reference, value);
    }

    public string Notes
    {
        get => _notes;
        set => SetProperty(ref _notes, value);
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        private set => SetProperty(ref _errorMessage, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set => SetProperty(ref _isBusy, value);
    }

    public RelayCommand SaveCommand { get; }

    public RelayCommand CancelCommand { get; }

    private async Task SaveAsync()
    {
        ErrorMessage = string.Empty;
        // IsBusy makes SaveCommand's can-execute condition false while the save is running.
        IsBusy = true;

        try
        {
            var dto = new PaymentDto
            {
                Id = _paymentId ?? 0,
                InvoiceId = _invoiceId,
                PaymentDate = PaymentDate,
                Amount = Amount,
                PaymentMethod = SelectedPaymentMethod,
                Reference = Reference,
                Notes = Notes
            };

            if (IsNew)
            {
                await _paymentService.AddAsync(_invoiceId, dto);
            }
            else
            {
                await _paymentService.UpdateAsync(dto);
            }

            // Raised only after the service call returns without throwing, so the caller reloads
            // only on a completed save.
            RequestClose?.Invoke(true);
        }
        catch (ValidationException ex)
        {
            // Only ValidationException is handled here; its messages are joined with single
            // spaces, so two errors show as one line and the dialog stays open.
            ErrorMessage = string.Join(" ", ex.Errors);
        }
        finally
        {
            // Cleared on success and on failure alike.
            IsBusy = false;
        }
    }
}
